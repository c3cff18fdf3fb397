/*
 * A named data field with a demographic flag and maximum length.
 */
namespace SOLRIFENEndpoints.Share.Interfaces
{
	public interface IField
	{
		string Name { get; set; }
		object Data { get; set; }
		bool IsDemographic { get; set; }
		int MaxLength { get; set; }
	}
}

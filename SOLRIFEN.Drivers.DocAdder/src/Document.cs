/*
 * Holds one document's name, folder, drawer and file path, filled by commands.
 */
namespace SOLRIFEN.Drivers.DocAdder
{
	public class Document
	{
		public string Name { get; set; }
		public string Folder { get; set; }
		public string File { get; set; }
		public string Drawer { get; set; }
	}
}

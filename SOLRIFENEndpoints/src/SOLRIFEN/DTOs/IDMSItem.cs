using Newtonsoft.Json;

namespace SOLRIFENEndpoints.SOLRIFEN.DTOs
{
    /// <summary>
    /// Provides the generic base for Folders and Projects.
    /// </summary>
    public interface IDMSItem
    {
		/// <summary>
		/// Shared members let folders and projects be listed together in one collection.
		/// </summary>
		string containerType { get; set; }
		int readUserCount { get; set; }
		bool isShared { get; set; }
		string name {get;set;}
        string id {get;set;}
        string createdDate {get; set;}
        string modifiedDate {get;set;}
        string itemType {get;set;}
    }
}

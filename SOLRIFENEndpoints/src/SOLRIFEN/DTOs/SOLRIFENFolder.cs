/*
 * A folder from the document service, implementing IDMSItem and adding folder fields such as
 * document count, type, root type and parent id. parentItem holds the parent as a full folder
 * object, so a chain of parents deserializes as nested objects.
 */
using Newtonsoft.Json;

namespace SOLRIFENEndpoints.SOLRIFEN.DTOs
{
    /// <summary>
    /// Type which represents an Solbenor SOLRIFEN Folder.
    /// </summary>
    public class SOLRIFENFolder : IDMSItem
    {
        public int documentCount{get;set;}
        public string type {get;set;}
        public string rootType {get;set;}
		public string containerType {get;set;}
		public int readUserCount { get; set; }
		public bool isShared { get; set; }
        public string parentId {get;set;}
        public SOLRIFENFolder parentItem {get;set;}
        public string name {get; set;}
        public string id {get;set;}
        public string createdDate {get;set;}
        public string modifiedDate {get;set;}
        public string itemType {get;set;}
    }
}

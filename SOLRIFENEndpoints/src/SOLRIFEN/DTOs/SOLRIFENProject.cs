/*
 * A project from the document service, implementing IDMSItem and adding a product type, a
 * processing year and a primary association given by id, type and name. The lower camel case
 * property names serve directly as the JSON keys under Json.NET's default naming.
 */
using Newtonsoft.Json;

namespace SOLRIFENEndpoints.SOLRIFEN.DTOs
{
    /// <summary>
    /// Type which represents an Solbenor SOLRIFEN Project.
    /// </summary>
    public class SOLRIFENProject : IDMSItem
    {
        public string productType { get; set; }
        public string primaryAssociationId { get; set; }
        public string primaryAssociationType { get; set; }
        public string primaryAssociationName { get; set; }
        public int processingYear { get; set; }
		public string containerType { get; set; }
		public int readUserCount { get; set; }
		public bool isShared { get; set; }
        public string name {get; set;}
        public string id {get;set;}
        public string createdDate {get;set;}
        public string modifiedDate {get;set;}
        public string itemType {get;set;}

    }
}

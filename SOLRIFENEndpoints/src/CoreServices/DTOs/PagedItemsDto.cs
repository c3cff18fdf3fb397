/*
 * Data contract for one page of core API items, with camel-case member names set by DataMember. It
 * pairs paging counters and links with an array whose element type must derive from SingleItemDto.
 * Every counter is a nullable int, so a counter missing from the payload deserializes as null
 * instead of zero.
 */
using System.Runtime.Serialization;

namespace SOLRIFENEndpoints.CoreServices.DTOs{
    /// <summary>
    /// The fixed contract name keeps the serialized name as PagedItems whatever TItem is, instead
    /// of a generated name that includes the type argument.
    /// </summary>
    [DataContract(Name = "PagedItems", Namespace = "http://solbenor.com/api/core/v1")]
    public class PagedItemsDto<TItem> where TItem : SingleItemDto
    {
        [DataMember(Name = "apiVersion")]
        public string ApiVersion { get; set; }

        [DataMember(Name = "currentItemCount")]
        public int? CurrentItemCount { get; set; }

        [DataMember(Name = "itemsPerPage")]
        public int? ItemsPerPage { get; set; }

        [DataMember(Name = "startIndex")]
        public int? StartIndex { get; set; }

        [DataMember(Name = "totalItems")]
        public int? TotalItems { get; set; }

        [DataMember(Name = "pageIndex")]
        public int? PageIndex { get; set; }

        [DataMember(Name = "totalPages")]
        public int? TotalPages { get; set; }

        [DataMember(Name = "pageLinkTemplate")]
        public string PageLinkTemplate { get; set; }

        /// <summary>
        /// EmitDefaultValue = false leaves previousLink and nextLink out of the output when they
        /// are null; the other members are written even when null.
        /// </summary>
        [DataMember(Name = "previousLink", EmitDefaultValue = false)]
        public string PreviousLink { get; set; }

        [DataMember(Name = "nextLink", EmitDefaultValue = false)]
        public string NextLink { get; set; }

        [DataMember(Name = "items")]
        public TItem[] Items { get; set; }
    }
}

/*
 * Base data contract for a single core API item: API version, language, id, and created and
 * updated stamps, all kept as strings. PagedItemsDto requires its items to derive from it.
 */
using System.Runtime.Serialization;

namespace SOLRIFENEndpoints.CoreServices.DTOs
{
    [DataContract(Namespace = "http://solbenor.com/api/core/v1")]
    public class SingleItemDto
    {
        [DataMember(Name = "apiVersion")]
        public string ApiVersion { get; set; }

        [DataMember(Name = "lang")]
        public string Lang { get; set; }

        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "created")]
        public string Created { get; set; }

        [DataMember(Name = "updated")]
        public string Updated { get; set; }
    }
}

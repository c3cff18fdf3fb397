/*
 * Request body for creating a lock; Json.NET serializes all three public properties.
 */
using Newtonsoft.Json;

namespace SOLRIFENEndpoints.SOLRIFEN.DTOs
{
    public class CreateLockDto
    {
        [JsonProperty]
        public string Type { get; set; }
        public bool IsContainer { get; set; }
        public string Context { get; set; }
    }
}

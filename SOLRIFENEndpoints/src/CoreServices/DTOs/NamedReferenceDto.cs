namespace SOLRIFENEndpoints.CoreServices.DTOs
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Named reference.
    /// </summary>
    [DataContract(Namespace = "http://core.example/api/core/v1")]
    public class NamedReferenceDto
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}

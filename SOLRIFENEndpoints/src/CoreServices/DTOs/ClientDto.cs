namespace SOLRIFENEndpoints.CoreServices.DTOs
{
    using System.Runtime.Serialization;

    #region ClientDTO

    /// <summary>
    /// Client dto.
    /// </summary>
    public class ClientDto : SingleItemDto
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SOLRIFENEndpoints.CoreServices.DTOs.ClientDto"/> class.
        /// </summary>
        public ClientDto()
        {
            // Marks this record as version 2 of the core client contract.
            ApiVersion = "2";
        }

        /// <summary>
        /// Gets or sets the company identifier.
        /// </summary>
        /// <value>The company identifier.</value>
        [DataMember(Name = "companyId", Order = 101)]
        public string CompanyId { get; set; }

        /// <summary>
        /// Gets or sets the net client identifier.
        /// </summary>
        /// <value>The net client identifier.</value>
        [DataMember(Name = "netClientId", Order = 102)]
        public int? NetClientId { get; set; }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>The code.</value>
        [DataMember(Name = "code", Order = 103)]
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [DataMember(Name = "name", Order = 104)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name format.
        /// </summary>
        /// <value>The name format.</value>
        [DataMember(Name = "nameFormat", Order = 105)]
        public NamedReferenceDto NameFormat { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        [DataMember(Name = "status", Order = 106)]
        public NamedReferenceDto Status { get; set; }

        /// <summary>
        /// Gets or sets the primary contact.
        /// </summary>
        /// <value>The primary contact.</value>
        [DataMember(Name = "primaryContact", Order = 108)]
        public NamedReferenceDto PrimaryContact { get; set; }

        /// <summary>
        /// Gets or sets the primary contact expanded.
        /// </summary>
        /// <value>The primary contact expanded.</value>
        [DataMember(Name = "primaryContactExpanded", Order = 109)]
        public ContactV2Dto PrimaryContactExpanded { get; set; }
    }
    #endregion ClientDTO
}

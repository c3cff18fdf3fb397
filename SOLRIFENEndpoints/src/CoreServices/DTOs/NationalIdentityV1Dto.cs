namespace SOLRIFENEndpoints.CoreServices.DTOs
{
    using System.Runtime.Serialization;

    /// <summary>
    /// National Identity DTO (V1)
    /// </summary>
    [DataContract(Namespace = "http://core.example/api/core/v1", Name = "NationalIdentity")]
    public class NationalIdentityV1Dto : SingleItemDto
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SOLRIFENEndpoints.CoreServices.DTOs.NationalIdentityV1Dto"/> class.
        /// </summary>
        public NationalIdentityV1Dto()
        {
            // Version 1 record. Identity and Masked are left out of the output when null, while
            // the other members are always written.
            ApiVersion = "1";
        }

        /// <summary>
        /// Gets or sets the kind of national identity.
        /// </summary>
        /// <value>The kind of national identity.</value>
        [DataMember(Name = "kind", Order = 100)]
        public NamedReferenceDto Kind { get; set; }

        /// <summary>
        /// Gets or sets the contact identifier.
        /// </summary>
        /// <value>The contact identifier.</value>
        [DataMember(Name = "contactId", Order = 101)]
        public string ContactId { get; set; }

        /// <summary>
        /// Gets or sets the company identifier.
        /// </summary>
        /// <value>The company identifier.</value>
        [DataMember(Name = "companyId", Order = 102)]
        public string CompanyId { get; set; }

        /// <summary>
        /// Gets or sets the identity.
        /// </summary>
        /// <value>The identity.</value>
        [DataMember(EmitDefaultValue = false, Name = "identity", Order = 103)]
        public string Identity { get; set; }

        /// <summary>
        /// Gets or sets the masked.
        /// </summary>
        /// <value>The masked.</value>
        [DataMember(EmitDefaultValue = false, Name = "masked", Order = 104)]
        public string Masked { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has country of registration.
        /// </summary>
        /// <value><c>true</c> if this instance has country of registration; otherwise, <c>false</c>.</value>
        [DataMember(Name = "hasCountryOfRegistration", Order = 105)]
        public bool HasCountryOfRegistration { get; set; }

        /// <summary>
        /// Gets or sets the country of registration.
        /// </summary>
        /// <value>The country of registration.</value>
        [DataMember(Name = "countryOfRegistration", Order = 106)]
        public string CountryOfRegistration { get; set; }
    }
}

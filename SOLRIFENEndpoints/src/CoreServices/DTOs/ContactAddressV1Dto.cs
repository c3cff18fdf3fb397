namespace SOLRIFENEndpoints.CoreServices.DTOs
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Contact address.
    /// </summary>
    [DataContract(Namespace = "http://core.example/api/core/v1", Name = "ContactAddress")]
    [System.Diagnostics.DebuggerDisplay("({AddressType}) {AddressLine1} {City} {StateProvince.Id} {PostalCode}")]
    public class ContactAddressV1Dto : SingleItemDto
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SOLRIFENEndpoints.CoreServices.DTOs.ContactAddressV1Dto"/> class.
        /// </summary>
        public ContactAddressV1Dto()
        {
            // Addresses are version 1 records even when they are embedded in a version 2 contact.
            ApiVersion = "1";
        }

        /// <summary>
        /// Gets or sets the type of the address.
        /// </summary>
        /// <value>The type of the address.</value>
        [DataMember(Name = "addressType", Order = 101)]
        public NamedReferenceDto AddressType { get; set; }

        /// <summary>
        /// Gets or sets the address line1.
        /// </summary>
        /// <value>The address line1.</value>
        [DataMember(Name = "addressLine1", Order = 102)]

        public string AddressLine1 { get; set; }

        /// <summary>
        /// Gets or sets the address line2.
        /// </summary>
        /// <value>The address line2.</value>
        [DataMember(Name = "addressLine2", Order = 103)]
        public string AddressLine2 { get; set; }

        /// <summary>
        /// Gets or sets the address line3.
        /// </summary>
        /// <value>The address line3.</value>
        [DataMember(Name = "addressLine3", Order = 103)]
        public string AddressLine3 { get; set; }

        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        /// <value>The city.</value>
        [DataMember(Name = "city", Order = 104)]
        public string City { get; set; }

        /// <summary>
        /// Gets or sets the state province.
        /// </summary>
        /// <value>The state province.</value>
        [DataMember(Name = "stateProvince", Order = 105)]
        public NamedReferenceDto StateProvince { get; set; }

        /// <summary>
        /// Gets or sets the postal code.
        /// </summary>
        /// <value>The postal code.</value>
        [DataMember(Name = "postalCode", Order = 106)]
        public string PostalCode { get; set; }

        /// <summary>
        /// Gets or sets the county.
        /// </summary>
        /// <value>The county.</value>
        [DataMember(Name = "county", Order = 107)]
        public string County { get; set; }

        /// <summary>
        /// Gets or sets the country.
        /// </summary>
        /// <value>The country.</value>
        [DataMember(Name = "country", Order = 108)]
        public NamedReferenceDto Country { get; set; }

        /// <summary>
        /// Gets or sets whether this address is primary.
        /// </summary>
        /// <value><c>true</c> if this address is primary; otherwise, <c>false</c>.</value>
        [DataMember(Name = "isPrimary", Order = 109)]
        public bool? IsPrimary { get; set; }

        /// <summary>
        /// Gets or sets whether this address is for taxes.
        /// </summary>
        /// <value><c>true</c> if this address is for taxes; otherwise, <c>false</c>.</value>
        [DataMember(Name = "isTax", Order = 110)]
        public bool? IsTax { get; set; }

        /// <summary>
        /// Gets or sets whether this address is for mailing.
        /// </summary>
        /// <value><c>true</c> if this address is for mailing; otherwise, <c>false</c>.</value>
        [DataMember(Name = "isMailing", Order = 109)]
        public bool? IsMailing { get; set; }

        /// <summary>
        /// Gets or sets whether this address is for payroll.
        /// </summary>
        /// <value><c>true</c> if this address is for payroll; otherwise, <c>false</c>.</value>
        [DataMember(Name = "isPayroll", Order = 109)]
        public bool? IsPayroll { get; set; }
    }
}

namespace SOLRIFENEndpoints.CoreServices.DTOs
{
    using System.Runtime.Serialization;

    #region Contact DTOV2

    /// <summary>
    /// Contact V2 DTO.
    /// </summary>
    [DataContract(Namespace = "http://core.example/api/core/v2", Name = "Contact")]
    public class ContactV2Dto : SingleItemDto, IDtoHasCompany
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SOLRIFENEndpoints.CoreServices.DTOs.ContactV2Dto"/> class.
        /// </summary>
        public ContactV2Dto()
        {
            // Version 2 contact record; it embeds version 1 addresses and national identities
            // alongside version 2 emails.
            ApiVersion = "2";
        }

        /// <summary>
        /// Gets or sets the unique identifier for the company associated with this contact.
        /// </summary>
        /// <value>The company's unique identifier.</value>
        [DataMember(Name = "companyId", Order = 101)]
        public string CompanyId { get; set; }

        /// <summary>
        /// Gets or sets the prefix.
        /// </summary>
        /// <value>The prefix.</value>
        [DataMember(Name = "prefix", Order = 102)]
        public string Prefix { get; set; }

        /// <summary>
        /// Gets or sets the given name.
        /// </summary>
        /// <value>The given name.</value>
        [DataMember(Name = "givenName", Order = 103)]
        public string GivenName { get; set; }

        /// <summary>
        /// Gets or sets the additional name.
        /// </summary>
        /// <value>The additional name.</value>
        [DataMember(Name = "additionalName", Order = 104)]
        public string AdditionalName { get; set; }

        /// <summary>
        /// Gets or sets the family name.
        /// </summary>
        /// <value>The family name.</value>
        [DataMember(Name = "familyName", Order = 105)]
        public string FamilyName { get; set; }

        /// <summary>
        /// Gets or sets the suffix.
        /// </summary>
        /// <value>The suffix.</value>
        [DataMember(Name = "suffix", Order = 106)]
        public string Suffix { get; set; }

        /// <summary>
        /// Gets or sets the full name.
        /// </summary>
        /// <value>The full name.</value>
        [DataMember(Name = "fullName", Order = 107)]
        public string FullName { get; set; }

        /// <summary>
        /// Gets or sets the job title.
        /// </summary>
        /// <value>The job title.</value>
        [DataMember(Name = "jobTitle", Order = 108)]
        public string JobTitle { get; set; }

        /// <summary>
        /// Gets or sets the name of the company.
        /// </summary>
        /// <value>The name of the company.</value>
        [DataMember(Name = "companyName", Order = 109)]
        public string CompanyName { get; set; }

        /// <summary>
        /// Gets or sets the nickname.
        /// </summary>
        /// <value>The nickname.</value>
        [DataMember(Name = "nickname", Order = 110)]
        public string Nickname { get; set; }

        /// <summary>
        /// Gets or sets the doing business as.
        /// </summary>
        /// <value>The doing business as.</value>
        [DataMember(Name = "doingBusinessAs", Order = 111)]
        public string DoingBusinessAs { get; set; }

        /// <summary>
        /// Gets or sets the display as.
        /// </summary>
        /// <value>The display as.</value>
        [DataMember(Name = "displayAs", Order = 112)]
        public string DisplayAs { get; set; }

        /// <summary>
        /// Gets or sets the display as format.
        /// </summary>
        /// <value>The display as format.</value>
        [DataMember(Name = "displayAsFormat", Order = 113)]

        public NamedReferenceDto DisplayAsFormat { get; set; }

        /// <summary>
        /// Gets or sets the type of the entity.
        /// </summary>
        /// <value>The type of the entity.</value>
        [DataMember(Name = "entityType", Order = 114)]

        public NamedReferenceDto EntityType { get; set; }

        /// <summary>
        /// Gets or sets the country.
        /// </summary>
        /// <value>The country.</value>
        [DataMember(Name = "country", Order = 116)]
        public NamedReferenceDto Country { get; set; }

        /// <summary>
        /// Gets or sets the preferred locale.
        /// </summary>
        /// <value>The preferred locale.</value>
        [DataMember(Name = "preferredLocale", Order = 118)]
        public string PreferredLocale { get; set; }

        /// <summary>
        /// Gets or sets whether the current contact has client center enabled.
        /// </summary>
        /// <value><c>true</c> if this contact is enabled for client center; otherwise, <c>false</c>.</value>
        [DataMember(Name = "isClientCenterEnabled", Order = 119)]
        public bool? IsClientCenterEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether the current contact has staff center enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this contact is enabled for Staff center; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "isStaffCenterEnabled", Order = 120)]
        public bool? IsStaffCenterEnabled { get; set; }

        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        /// <value>The user identifier.</value>
        [DataMember(Name = "userId", Order = 121)]
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the user identifier request date time.
        /// </summary>
        /// <value>The user identifier request date time.</value>
        [DataMember(Name = "userIdRequestDateTime", Order = 122)]
        public string UserIdRequestDateTime { get; set; }

        /// <summary>
        /// Gets or sets the user identifier receive date time.
        /// </summary>
        /// <value>The user identifier receive date time.</value>
        [DataMember(Name = "userIdReceiveDateTime", Order = 123)]
        public string UserIdReceiveDateTime { get; set; }

        /// <summary>
        /// Gets or sets the client code.
        /// </summary>
        /// <value>The client code.</value>
        [DataMember(Name = "clientCode", Order = 124)]
        public string ClientCode { get; set; }

        /// <summary>
        /// Gets or sets the employee code.
        /// </summary>
        /// <value>The employee code.</value>
        [DataMember(Name = "employeeCode", Order = 125)]
        public string EmployeeCode { get; set; }

        /// <summary>
        /// Gets or sets the office code.
        /// </summary>
        /// <value>The office code.</value>
        [DataMember(Name = "officeCode", Order = 126)]
        public string OfficeCode { get; set; }

        /// <summary>
        /// Gets or sets the embedded email addresses.
        /// </summary>
        /// <value>The email addresses.</value>
        [DataMember(Name = "emailAddresses", Order = 130)]
        public ContactEmailV2Dto[] EmailAddresses { get; set; }

        /// <summary>
        /// Gets or sets the embedded national identifications.
        /// </summary>
        /// <value>The national identifications.</value>
        [DataMember(Name = "nationalIdentitiesExpanded", Order = 140)]
        public NationalIdentityV1Dto[] NationalIdentitiesExpanded { get; set; }

        /// <summary>
        /// Gets or sets the addresses.
        /// </summary>
        /// <value>The addresses.</value>
        [DataMember(Name = "addresses")]
        public ContactAddressV1Dto[] Addresses { get; set; }

        /// <summary>
        /// Gets or sets the date of birth.
        /// </summary>
        /// <value>The date of birth.</value>
        [DataMember(Name = "dateOfBirth", Order = 150)]
        public string DateOfBirth { get; set; }

        /// <summary>
        /// Gets or sets the date of death.
        /// </summary>
        /// <value>The date of death.</value>
        [DataMember(Name = "dateOfDeath", Order = 151)]
        public string DateOfDeath { get; set; }
    }
    #endregion Contact DTOV2
}

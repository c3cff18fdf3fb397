namespace SOLRIFENEndpoints.CoreServices.DTOs
{
    using System.Runtime.Serialization;

    #region Contact Email DTOV2
    /// <summary>
    /// Contact email v2 dto.
    /// </summary>
    [DataContract(Namespace = "http://core.example/api/core/v2", Name = "ContactEmail")]
    public class ContactEmailV2Dto : SingleItemDto
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SOLRIFENEndpoints.CoreServices.DTOs.ContactEmailV2Dto"/> class.
        /// </summary>
        public ContactEmailV2Dto()
        {
            // Version 2 email record; Order 102 is left unused between the address and its type.
            ApiVersion = "2";
        }

        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        /// <value>The email address.</value>
        [DataMember(Name = "emailAddress", Order = 101)]
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the email type.
        /// </summary>
        /// <value>The email type.</value>
        [DataMember(Name = "emailType", Order = 103)]
        public NamedReferenceDto EmailType { get; set; }

        /// <summary>
        /// Gets or sets whether this email address is primary.
        /// </summary>
        /// <value><c>true</c> if this email address is primary; otherwise, <c>false</c>.</value>
        [DataMember(Name = "isPrimary", Order = 104)]
        public bool? IsPrimary { get; set; }
    }
    #endregion Contact Email DTOV2
}

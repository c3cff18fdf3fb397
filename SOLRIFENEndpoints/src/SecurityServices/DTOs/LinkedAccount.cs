namespace SOLRIFENEndpoints.SecurityServices.DTOs
{
    using Newtonsoft.Json;

    /// <summary>
    /// A class defining the json object of the linked logins that appear below the login details
    /// </summary>
    public class LinkedAccount
    {
        /// <summary>
        /// Gets or sets the linked account identifier.
        /// </summary>
        /// <value>The linked account identifier.</value>
        [JsonProperty]
        public string linkedAccountId { get; set; }

        /// <summary>
        /// Gets or sets the bluid.
        /// </summary>
        /// <value>The bluid.</value>
        public string bluid { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:SOLRIFENEndpoints.SecurityServices.DTOs.LinkedAccount"/> active.
        /// </summary>
        /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
        public bool active { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:SOLRIFENEndpoints.SecurityServices.DTOs.LinkedAccount"/> home.
        /// </summary>
        /// <value><c>true</c> if home; otherwise, <c>false</c>.</value>
        public bool home { get; set; }

        /// <summary>
        /// Gets or sets the displayed nickname.
        /// </summary>
        /// <value>The displayed nickname.</value>
        public string displayedNickname { get; set; }

        /// <summary>
        /// Gets or sets the contact identifier.
        /// </summary>
        /// <value>The contact identifier.</value>
        public string contactId { get; set; }

        /// <summary>
        /// Gets or sets the company identifier.
        /// </summary>
        /// <value>The company identifier.</value>
        public string companyId { get; set; }

        /// <summary>
        /// Gets or sets the name of the company.
        /// </summary>
        /// <value>The name of the company.</value>
        public string companyName { get; set; }

        /// <summary>
        /// Gets or sets the name of the account.
        /// </summary>
        /// <value>The name of the account.</value>
        public string accountName { get; set; }
    }
}

namespace SOLRIFENEndpoints.SecurityServices.DTOs
{
    /// <summary>
    /// Security response.
    /// </summary>
    public class SecurityResponse
    {
        /// <summary>
        /// Gets or sets the session identifier.
        /// </summary>
        /// <value>The session identifier.</value>
        public string SessionId { get; set; }

        /// <summary>
        /// Gets or sets the prism GUID.
        /// </summary>
        /// <value>The prism GUID.</value>
        public string PrismGuid { get; set; }

        /// <summary>
        /// Gets or sets the site.
        /// </summary>
        /// <value>The site.</value>
        public string Site { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the expires reason.
        /// </summary>
        /// <value>The expires reason.</value>
        public string ExpiresReason { get; set; }

        /// <summary>
        /// Gets or sets the orphan expires date time.
        /// </summary>
        /// <value>The orphan expires date time.</value>
        public string OrphanExpiresDateTime { get; set; }

        /// <summary>
        /// Gets or sets the session expires date time.
        /// </summary>
        /// <value>The session expires date time.</value>
        public string SessionExpiresDateTime { get; set; }

        /// <summary>
        /// Gets or sets the name of the product.
        /// </summary>
        /// <value>The name of the product.</value>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the seamless authentication token.
        /// </summary>
        /// <value>The seamless authentication token.</value>
        public string SeamlessAuthenticationToken { get; set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>The first name.</value>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>The last name.</value>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        /// <value>The email address.</value>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the long token.
        /// </summary>
        /// <value>The long token.</value>
        public string LongToken { get; set; }

        /// <summary>
        /// Gets or sets the ip address.
        /// </summary>
        /// <value>The ip address.</value>
        public string IpAddress { get; set; }

        /// <summary>
        /// Gets or sets the product view.
        /// </summary>
        /// <value>The product view.</value>
        public string ProductView { get; set; }

        /// <summary>
        /// Gets or sets the session source.
        /// </summary>
        /// <value>The session source.</value>
        public string SessionSource { get; set; }

        /// <summary>
        /// Gets or sets the created date time.
        /// </summary>
        /// <value>The created date time.</value>
        public string CreatedDateTime { get; set; }
    }
}

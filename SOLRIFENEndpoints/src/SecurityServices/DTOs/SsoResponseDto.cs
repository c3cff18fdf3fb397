namespace SOLRIFENEndpoints.SecurityServices.DTOs
{
    /// <summary>
    /// This is the DTO object that is returned from the SSO endpoint for security
    /// </summary>
    public class SsoResponseDto
    {
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string Url { get; set; }
    }
}

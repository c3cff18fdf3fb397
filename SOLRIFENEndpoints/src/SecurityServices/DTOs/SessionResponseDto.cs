namespace SOLRIFENEndpoints.SecurityServices.DTOs
{
    /// <summary>
    /// DTO Class that is received when logging in to a session endpoint
    /// </summary>
    public class SessionResponseDto
    {
        /// <summary>
        /// Gets or sets the long token.
        /// </summary>
        /// <value>The long token.</value>
        public string LongToken { get; set; }
    }
}

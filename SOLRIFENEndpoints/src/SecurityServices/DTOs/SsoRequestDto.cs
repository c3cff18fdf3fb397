namespace SOLRIFENEndpoints.SecurityServices.DTOs
{
    /// <summary>
    /// Request body for the SSO endpoint: the target path and which vertical to sign in to.
    /// </summary>
    internal class SsoRequestDto
    {
        /// <summary>
        /// Gets or sets the vertical.
        /// </summary>
        /// <value>The vertical.</value>
        public string Vertical { get; set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path { get; set; }
    }
}

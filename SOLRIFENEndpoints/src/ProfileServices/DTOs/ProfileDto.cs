namespace SOLRIFENEndpoints.ProfileServices.DTOs
{
    /// <summary>
    /// Profile dto.
    /// </summary>
    public class ProfileDto
    {
        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>The language.</value>
        public string Language { get; set; }
    }
}

namespace SOLRIFENEndpoints.SecurityServices.DTOs
{
    using Newtonsoft.Json;

    /// <summary>
    /// DTO Class that is called to login to the garrirel desktop service endpoint
    /// </summary>
    public class GarrirelDesktopLoginUser
    {
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        [JsonProperty("UserName")]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [JsonProperty("Password")]
        public string Password { get; set; }
    }
}

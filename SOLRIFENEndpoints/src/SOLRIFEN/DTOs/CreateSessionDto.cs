/*
 * Request body for creating a session, carrying a username and password.
 */
using Newtonsoft.Json;

namespace SOLRIFENEndpoints.SOLRIFEN.DTOs
{
    public class CreateSessionDto
    {
        [JsonProperty]
        public string Password { get; set; }

        public string Username { get; set; }
    }
}

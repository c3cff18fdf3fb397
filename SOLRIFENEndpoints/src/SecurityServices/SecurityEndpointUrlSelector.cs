namespace SOLRIFENEndpoints.SecurityServices
{
    /// <summary>
    /// Picks the sign-in route for a domain; SecurityEndpoints.CreateSession appends it to Domain.
    /// </summary>
    public static class SecurityEndpointUrlSelector
    {
        public static string SelectEndpoint(string domain)
        {
            // Domains ending in "uk" sign in through the desktop login route.
            return domain.EndsWith("uk") ? "/api/security/v1/sessions/desktop" : "/api/security/v1/sessions";
        }
    }
}

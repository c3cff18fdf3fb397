namespace SOLRIFENEndpoints.SecurityServices.DTOs
{
    using System.Collections.Generic;

    /// <summary>
    /// Session bindings.
    /// </summary>
    public class SessionBindings : ISessionBindings
    {
        /// <summary>
        /// Gets or sets the session identifier.
        /// </summary>
        /// <value>The session identifier.</value>
        public string SessionId { get; set; }

        /// <summary>
        /// Gets or sets the routing table.
        /// </summary>
        /// <value>The routing table.</value>
        public Dictionary<string, string> RoutingTable { get; set; }

        /// <summary>
        /// Gets or sets the infrastructure access controls.
        /// </summary>
        /// <value>The infrastructure access controls.</value>
        public string[] InfrastructureAccessControls { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is ssl enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is ssl enabled; otherwise, <c>false</c>.</value>
        public bool SslEnabled { get; set; }

        /// <summary>
        /// Gets or sets the feature resource permissions.
        /// </summary>
        /// <value>The feature resource permissions.</value>
        public FeatureResourcePermissions FeatureResourcePermissions { get; set; }

        /// <summary>
        /// Gets or sets the application configuration.
        /// </summary>
        /// <value>The application configuration.</value>
        public Dictionary<string, string> ApplicationConfiguration { get; set; }

        /// <summary>
        /// Gets the company identifier.
        /// </summary>
        /// <value>The company identifier.</value>
        public string CompanyId
        {
            // Throws if ApplicationConfiguration was not populated; a missing key yields null
            // rather than an empty string.
            get
            {
                string value = "";

                // TryGetValue overwrites the initial value, so on a miss the value is null and the
                // explicit return keeps that outcome plain.
                if (!ApplicationConfiguration.TryGetValue("CompanyId", out value))
                {
                    return null;
                }

                return value;
            }
        }

        /// <summary>
        /// Gets the contact identifier.
        /// </summary>
        /// <value>The contact identifier.</value>
        public string ContactId
        {
            // Same rule as CompanyId: requires ApplicationConfiguration to be set and returns null
            // when the key is absent.
            get
            {
                string value = "";

                if (!ApplicationConfiguration.TryGetValue("ContactId", out value))
                {
                    return null;
                }

                return value;
            }
        }

        /// <summary>
        /// Gets or sets the ems firm identifier.
        /// </summary>
        /// <value>The ems firm identifier.</value>
        public string EmsFirmId { get; set; }

        /// <summary>
        /// Gets or sets the cobalt route map.
        /// </summary>
        /// <value>The cobalt route map.</value>
        public string CobaltRouteMap { get; set; }
    }
}

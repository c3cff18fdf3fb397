namespace SOLRIFENEndpoints.SecurityServices.DTOs
{
    using System.Collections.Generic;

    /// <summary>
    /// Feature resource permissions.
    /// </summary>
    public class FeatureResourcePermissions
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:SOLRIFENEndpoints.SecurityServices.DTOs.FeatureResourcePermissions"/> empty.
        /// </summary>
        /// <value><c>true</c> if empty; otherwise, <c>false</c>.</value>
        public bool Empty { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:SOLRIFENEndpoints.SecurityServices.DTOs.FeatureResourcePermissions"/> staff enabled.
        /// </summary>
        /// <value><c>true</c> if staff enabled; otherwise, <c>false</c>.</value>
        public bool StaffEnabled { get; set; }

        /// <summary>
        /// Gets or sets the feature resource permissions map.
        /// </summary>
        /// <value>The feature resource permissions map.</value>
        public Dictionary<string, Dictionary<string, string>> FeatureResourcePermissionsMap { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:SOLRIFENEndpoints.SecurityServices.DTOs.FeatureResourcePermissions"/> client enabled.
        /// </summary>
        /// <value><c>true</c> if client enabled; otherwise, <c>false</c>.</value>
        public bool ClientEnabled { get; set; }
    }
}

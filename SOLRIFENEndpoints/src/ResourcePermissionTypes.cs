namespace SOLRIFENEndpoints
{
    public static class ResourcePermissionTypes
    {
        /// <summary>
        /// Resource names passed to IsFeatureResourcePermissionGranted with a feature from
        /// FeaturePermissionTypes.
        /// </summary>
        public const string AutoTimer = "AutoTimer";

        public const string OpenLocally = "OpenLocally";

        public const string DataSharingAvailable = "DataSharingAvailable";

        public const string Solbenor = "Solbenor";
    }
}

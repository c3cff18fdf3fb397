/*
 * String constants naming feature areas for permission checks; any comparison against them depends
 * on the exact spelling.
 */
namespace SOLRIFENEndpoints
{
    public static class FeaturePermissionTypes
    {
        public const string Applications = "Applications";

        public const string SolbenorDrive = "SolbenorDrive";
        
        public const string Solbenor = "Solbenor";

        public const string Platform = "Platform";

        public const string TimeAndBilling = "TimeAndBilling";
    }
}

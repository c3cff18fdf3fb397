/*
 * Holds the single string value that denotes a granted permission.
 */
namespace SOLRIFENEndpoints
{
    public static class FeatureResourcePermissonStrings
    {
        public const string PermissionGranted = "Granted";
    }
}

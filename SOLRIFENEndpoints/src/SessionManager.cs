/*
 * Caches the session bindings fetched from the security endpoints and answers permission and
 * routing questions from them. The first read of SessionBindings does the fetch, and later reads
 * reuse the result until ClearSessionBindings sets it back to null. A null result is not cached,
 * so the next read fetches again.
 */
using SOLRIFENEndpoints.SecurityServices.DTOs;
using System.Security.Cryptography.X509Certificates;

namespace SOLRIFENEndpoints
{
    public static class SessionManager
    {
      private static SessionBindings _sessionBindings;

      public static SessionBindings SessionBindings =>
        _sessionBindings ?? (_sessionBindings = SOLRIFENEndpoints.SecurityServices.SecurityEndpoints.GetSessionBindings());

      public static void ClearSessionBindings()
      {
        _sessionBindings = null;
      }

      public static bool IsFeatureResourcePermissionGranted(string feature, string resource)
      {
        // Checks each level in turn and returns false at the first missing map, feature or
        // resource; only an exact match with the granted string counts.
        return SessionBindings != null
               && SessionBindings.FeatureResourcePermissions != null
               && SessionBindings.FeatureResourcePermissions.FeatureResourcePermissionsMap != null
               && SessionBindings.FeatureResourcePermissions.FeatureResourcePermissionsMap.ContainsKey(feature)
               && SessionBindings.FeatureResourcePermissions.FeatureResourcePermissionsMap[feature].ContainsKey(resource)
               && SessionBindings.FeatureResourcePermissions.FeatureResourcePermissionsMap[feature][resource] == FeatureResourcePermissonStrings.PermissionGranted;
      }

      public static bool IsStaffUser
      {
            get { return IsFeatureResourcePermissionGranted(FeaturePermissionTypes.Applications, ResourcePermissionTypes.Solbenor); }
      }

      public static string Route(RoutingTableTypes routeKey)
      {
        // The enum member's name is the lookup key; a missing table or entry gives null.
        if (SessionBindings != null && SessionBindings.RoutingTable != null &&
             SessionBindings.RoutingTable.TryGetValue(routeKey.ToString(), out var routeValue)) return routeValue;
        return null;
      }
    }
}

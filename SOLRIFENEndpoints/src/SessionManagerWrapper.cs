using SOLRIFENEndpoints.SecurityServices.DTOs;

namespace SOLRIFENEndpoints
{
    /// <summary>
    /// ISessionManager over the static SessionManager.
    /// </summary>
    public class SessionManagerWrapper : ISessionManager
    {
        /// <summary>
        /// Each call goes straight to the static SessionManager, so nothing is cached in this
        /// wrapper.
        /// </summary>
        public ISessionBindings GetSessionBindings()
        {
            return SessionManager.SessionBindings;
        }

        public bool IsFeatureResourcePermissionGranted(string feature, string resource)
        {
            return SessionManager.IsFeatureResourcePermissionGranted(feature, resource);
        }
    }
}

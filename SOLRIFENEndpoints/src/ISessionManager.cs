/*
 * Session contract exposing the current company and contact bindings and a permission check per
 * feature and resource.
 */
using System.Net.Http;
using SOLRIFENEndpoints.SecurityServices.DTOs;

namespace SOLRIFENEndpoints
{
    public interface ISessionManager
    {
        ISessionBindings GetSessionBindings();

        bool IsFeatureResourcePermissionGranted(string feature, string resource);
    }
}

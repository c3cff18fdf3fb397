/*
 * Per-user preferences: the applications chosen for sharing, whether data sharing is on, and the
 * previously selected client id.
 */
using SOLRIFENEndpoints.Share;
using System.Collections.Generic;

namespace SOLRIFENEndpoints
{
    public interface IUserPreferencesFile
    {
        List<ShareApplication> ShareApplications { get; set; }
        bool EnableDataSharing { get; set; }
        string PreviouslySelectedClientId { get; set; }
    }
}

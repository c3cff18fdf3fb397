/*
 * Outcome of a security endpoint call; Success is zero, the enum's default value.
 */
namespace SOLRIFENEndpoints.SecurityServices
{
    public enum SecurityEndpointStatus
    {
        Success = 0,
        Failure,
        ContextSwitchingNotAllowed,
    }
}

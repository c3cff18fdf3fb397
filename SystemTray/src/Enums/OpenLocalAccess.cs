/*
 * Outcomes for an attempt to open something with local access.
 */
namespace SystemTray.Enums {
    public enum OpenLocalAccess {
        FullAccess,
        AccessDenied,
        LoginRequired
    }
}

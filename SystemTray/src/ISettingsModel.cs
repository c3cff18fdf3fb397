/*
 * Settings contract exposing a single data-sharing toggle.
 */
namespace SystemTray {
    public interface ISettingsModel {
        bool EnableDataSharing { get; set; }
    }
}

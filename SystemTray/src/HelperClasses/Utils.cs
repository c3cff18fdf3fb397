/*
 * Static helpers for a message box titled with the application name and for feature checks that
 * combine local conditions with session permissions.
 */
using System.Configuration;
using System.Windows;
using System.Windows.Forms;
using System.IO;
using SOLRIFENEndpoints;
using SystemTray.Properties;

namespace SystemTray.HelperClasses;
public class Utils
{
    public static MessageBoxResult ShowMessage(string message, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None)
    {
        return System.Windows.MessageBox.Show(message, Resources.ApplicationName, button, image);
    }

    public static bool ShareDllExists()
    {
        string path = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
        return path != null && System.IO.File.Exists(Path.Combine(path, "share.dll"));
    }

    public static bool HasDatasharingFrp()
    {
        // Needs share.dll beside the executable, more than one share application and the Platform
        // permission; the local checks run first and short-circuit.
        return ShareDllExists()
               && new UserPreferencesFile().ShareApplications.Count > 1
               && SessionManager.IsFeatureResourcePermissionGranted("Platform", ResourcePermissionTypes.DataSharingAvailable);
    }

    public static bool HasPassiveTimerFrp()
    {
        // A missing or unparsable setting counts as disabled, as does 'false'.
        if (!bool.TryParse(ConfigurationManager.AppSettings["PassiveTimer.Enabled"], out var enabled) || !enabled)
        {
            return false;
        }
        return SessionManager.IsFeatureResourcePermissionGranted("TimeAndBilling", ResourcePermissionTypes.AutoTimer);
    }

}

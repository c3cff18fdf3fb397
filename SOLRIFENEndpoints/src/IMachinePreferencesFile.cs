/*
 * Machine-wide preference holding the activity-log switch, obtained through its factory interface.
 */
namespace SOLRIFENEndpoints
{
    public interface IMachinePreferencesFile
    {
        bool EnableActivityLog { get; set; }
    }

    public interface IMachinePreferencesFileFactory
    {
        IMachinePreferencesFile GetPreferencesFile();
    }
}

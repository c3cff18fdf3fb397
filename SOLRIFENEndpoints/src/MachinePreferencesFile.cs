using System;
using System.IO;
using SOLRIFENEndpoints.Share;

namespace SOLRIFENEndpoints
{
    public class MachinePreferencesFileData
    {
        public bool EnableActivityLog { get; set; } = true;
    }

    /// <summary>
    /// Preferences kept for the machine rather than the user, in the common application data folder.
    /// </summary>
    public class MachinePreferencesFile : DataFile<MachinePreferencesFileData>, IMachinePreferencesFile
    {
        public MachinePreferencesFile()
            : base(DataFilePath)
        {
        }

        public static string DataFilePath
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Minerex Calleria", "Solbenor");
                Directory.CreateDirectory(path);
                return Path.Combine(path, "MachinePreferences.json");
            }
        }

        public bool EnableActivityLog
        {
            get => Data.EnableActivityLog;
            set
            {
                Data.EnableActivityLog = value;
                Save();
            }
        }
    }
}

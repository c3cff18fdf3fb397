/*
 * Describes one application whose data sits in a shared folder and works out where that data
 * lives. Most properties are plain settings carried in JSON, while DataPath, IsInstalled and
 * DefaultDataPath are ignored by the serializer and set or computed at run time. Paths are
 * resolved from the App Paths registry entry named by RegistryExe, with a two-digit year put in
 * place of a YY placeholder, or else from the parent of the DefaultSolbenorDataPath app setting.
 * DataPath raises PropertyChanged when its value changes so listeners see the new path.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace SOLRIFENEndpoints.Share
{
    public class ShareApplication : INotifyPropertyChanged
    {
        private string _datapath;

        public string Id
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string ProductChar
        {
            get;
            set;
        }

        public string ShareFolder
        {
            get;
            set;
        }

        public string DataFolder
        {
            get;
            set;
        }

        public string RegistryExe
        {
            get;
            set;
        }

        public bool DefaultDataPathUsingRegistry
        {
            get;
            set;
        }

        [JsonIgnore]
        public string DataPath
        {
            get => _datapath;
            set
            {
                // Raises PropertyChanged only on an actual change, with the name DataPath supplied
                // through CallerMemberName.
                if (value != _datapath)
                {
                    _datapath = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [JsonIgnore]
        public static string OnvioAppId => "SOLBENOR";

        /// <summary>
        /// The application with OnvioAppId counts as installed without any registry check; any
        /// other needs a non-blank RegistryExe whose registry entry yields a data path.
        /// </summary>
        [JsonIgnore]
        public bool IsInstalled => (Id == OnvioAppId) || (!string.IsNullOrWhiteSpace(RegistryExe) && !string.IsNullOrWhiteSpace(GetDataPathFromRegistry()));

        /// <summary>
        /// Reads a value under HKEY_LOCAL_MACHINE, returning an empty string when the key or value
        /// is missing or the read throws, so callers test the result with IsNullOrWhiteSpace.
        /// </summary>
        private static string GetLocalMachineKeyValue(string subKeyName, string valueName)
        {
            try
            {
                using (RegistryKey myKey = Registry.LocalMachine.OpenSubKey(subKeyName))
                {
                    if (myKey != null)
                    {
                        object val = myKey.GetValue(valueName);
                        if (val != null)
                        {
                            return val.ToString();
                        }
                    }
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteWithMethodName(string.Format("Failed to retrieve {0}\\{1} from the registry - exception:{2}", subKeyName, valueName, ex.Message));
                return string.Empty;
            }
        }

        /// <summary>
        /// RegistryExe must be non-null since Contains is called on it; both callers check it
        /// first.
        /// </summary>
        private string GetDataPathFromRegistry()
        {
            string exe = string.Empty;
            string yy = null;

            // A YY in the name marks a year-specific install; the same two digits are later put
            // into DataFolder as well.
            bool isDynamic = RegistryExe.Contains("YY");
            bool tryCurrentYear = true;

            // if exe name key is dynamic based on year try, replace YY with current year
            bool loop = true;
            while (loop)
            {     /// 
                  /// EXE registry key name are assumed to be in this format for Work <year>.  .
                  /// Widows may have load the Work version based on the year and have the HKey_Local_Machine values saved as such.
                  /// So all the other Onvio products based on data path for Work <year> would also have the promotional year in it.
                  /// 
                string regExe = RegistryExe;
                if (isDynamic)
                {
                    yy = tryCurrentYear ? DateTime.UtcNow.ToString("yy") : new DateTime(DateTime.UtcNow.Year - 1, 1, 1).ToString("yy");
                    regExe = regExe.Replace("YY", yy);
                }
                exe = GetLocalMachineKeyValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + regExe, "Path");
                if (!string.IsNullOrWhiteSpace(exe))
                {
                    break;
                }
                // A fixed name gets one lookup; a dynamic one tries the current UTC year on the
                // first pass and the previous year on the second, after which loop turns false.
                loop = isDynamic && tryCurrentYear;
                tryCurrentYear = false;   // try the current year first then the previous year   
            }

            if (string.IsNullOrWhiteSpace(exe))
            {
                return null;
            }
            // The parent of the registered path, joined with DataFolder, gives the data path; a
            // root with no parent yields null.
            var dir = Directory.GetParent(exe);
            if (dir == null)
            {
                return null;
            }

            var dataFolder = DataFolder;
            if (isDynamic)
            {
                dataFolder = DataFolder.Replace("YY", yy);
            }
            return Path.Combine(dir.ToString(), dataFolder);
        }

        [JsonIgnore]
        public string DefaultDataPath
        {
            get
            {
                var dataFolder = DataFolder;

                string dataPath = "";

                // The registry is consulted only when the flag is set and RegistryExe is present.
                if (DefaultDataPathUsingRegistry && !string.IsNullOrWhiteSpace(RegistryExe))
                {
                    dataPath = GetDataPathFromRegistry();
                }

                if (!string.IsNullOrWhiteSpace(dataPath))
                {
                    // Outside a virtual office the registry path is returned as is; inside one
                    // only its last folder name is kept and placed under the configured default
                    // location.
                    if (!IsVirtualOffice)
                    {
                        return dataPath;
                    }
                    dataFolder = Path.GetFileName(dataPath);
                }

                // Uses the parent of the configured path: a setting of C:\Data\Solbenor gives
                // C:\Data, joined with a DataFolder of SolbenorData as C:\Data\SolbenorData.
                var dir = Directory.GetParent(ConfigurationManager.AppSettings["DefaultSolbenorDataPath"]);

                if (dir == null)
                {
                    return null;
                }
                return Path.Combine(dir.ToString(), dataFolder);
            }
        }

        [JsonIgnore]
        private bool IsVirtualOffice
        {
            get
            {
                string setting = ConfigurationManager.AppSettings["IsVirtualOffice"];
                // Accepts true in any letter case; a missing or blank setting means false.
                return !string.IsNullOrWhiteSpace(setting) && setting.ToLower() == "true";
            }
        }

        /// <summary>
        /// Returns a new instance on each read; it has no RegistryExe, so IsInstalled rests on its
        /// Id alone.
        /// </summary>
        public static ShareApplication DefaultOnvioApplicaton
        {
            get
            {
                return new ShareApplication
                {
                    DataFolder = "SolbenorData",
                    Id = OnvioAppId,
                    Name = "Solbenor",
                    ProductChar = "V"
                };
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SOLRIFENEndpoints.Share;

namespace SOLRIFENEndpoints
{
    /// <summary>
    /// The per-user preferences, a plain JSON file in the user's application data folder. Other
    /// parts also read it raw, and MainController writes its "Migrations" entry into it directly.
    /// </summary>
    public class UserPreferencesFile : DataFile<UserPreferencesFileData>, IUserPreferencesFile
    {
        private const string FileName = "UserPreferences.json";
        private const string ShareApplicationsFileName = "ShareApplications.json";

        public UserPreferencesFile()
            : base(DataFilePath)
        {
            // The raw readers need the file to be there.
            if (!File.Exists(DataFilePath))
            {
                Save();
            }
        }

        public static string DataFilePath => Path.Combine(UserApplicationDataPath, FileName);

        /// <summary>
        /// The configured UserDocumentsLocation (%USERNAME% replaced by the Windows user name), or
        /// the local application data default; created when missing.
        /// </summary>
        public static string UserApplicationDataPath
        {
            get
            {
                var path = ConfigurationManager.AppSettings["UserDocumentsLocation"];
                if (string.IsNullOrWhiteSpace(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Minerex Calleria", "Solbenor");
                }
                path = path.Replace("%USERNAME%", Environment.UserName);

                if (!Directory.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.WriteWithMethodName($"Failed to create directory: {path}, exception: {ex.Message}");
                    }
                }

                return path;
            }
        }

        /// <summary>
        /// Moves each time preferences are saved, so caches know to read them again.
        /// </summary>
        public static int ChangedCounter { get; private set; }

        /// <summary>
        /// The applications listed in the data file shipped beside the programs (the default one
        /// where there is none), each with the data path chosen for it or its default.
        /// </summary>
        public List<ShareApplication> ShareApplications
        {
            get
            {
                string listPath = Path.Combine(Path.GetDirectoryName(typeof(UserPreferencesFile).Assembly.Location), ShareApplicationsFileName);
                var applications = File.Exists(listPath)
                    ? JsonConvert.DeserializeObject<List<ShareApplication>>(File.ReadAllText(listPath))
                    : new List<ShareApplication> { ShareApplication.DefaultOnvioApplicaton };
                foreach (var application in applications)
                {
                    string dataPath = null;
                    Data.ApplicationDataPaths?.TryGetValue(application.Id, out dataPath);
                    application.DataPath = dataPath ?? application.DefaultDataPath;
                }
                return applications;
            }
            set
            {
                // Only a path that differs from the default is a choice to keep, so the others
                // follow their default (e.g. the next year's registry entry).
                Data.ApplicationDataPaths = value.Where(application => application.DataPath != application.DefaultDataPath)
                    .ToDictionary(application => application.Id, application => application.DataPath);
                Save();
            }
        }

        public bool EnableDataSharing
        {
            get => Data.EnableDatasharing;
            set
            {
                Data.EnableDatasharing = value;
                Save();
            }
        }

        public string PreviouslySelectedClientId
        {
            get => Data.PreviouslySelectedClientId;
            set
            {
                Data.PreviouslySelectedClientId = value;
                Save();
            }
        }

        public bool EnableLocking => Data.EnableLocking;

        public bool ShowPrintAppDevTools => Data.ShowPrintAppDevTools;

        protected override bool Save()
        {
            ChangedCounter++;
            return base.Save();
        }
    }
}

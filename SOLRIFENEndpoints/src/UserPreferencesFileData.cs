using System.Collections.Generic;

namespace SOLRIFENEndpoints
{
    /// <summary>
    /// Plain data holder. Properties left unset stay null or false.
    /// </summary>
    public class UserPreferencesFileData
    {
        public Dictionary<string, string> ApplicationDataPaths { get; set; }
        public bool EnableDatasharing { get; set; }
        public bool EnableLocking { get; set; }
        public bool EnableNewPrintApp { get; set; }
        public bool ShowPrintAppDevTools { get; set; }
        public string PreviouslySelectedClientId { get; set; }
        /// <summary>
        /// Written by MainController.AddMigration: source folder to (migration folder, status
        /// check, file types); kept here so a save does not drop it.
        /// </summary>
        public Dictionary<string, List<string>> Migrations { get; set; }
    }
}

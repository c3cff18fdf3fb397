namespace SystemTray.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SystemTray.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Application {
            get {
                return ResourceManager.GetString("Application", resourceCulture);
            }
        }
        
        public static string ApplicationName {
            get {
                return ResourceManager.GetString("ApplicationName", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string ChooseAppDataLocation {
            get {
                return ResourceManager.GetString("ChooseAppDataLocation", resourceCulture);
            }
        }
        
        public static string Clear {
            get {
                return ResourceManager.GetString("Clear", resourceCulture);
            }
        }
        
        public static string ClientDocuments {
            get {
                return ResourceManager.GetString("ClientDocuments", resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        public static string CloseComplete {
            get {
                return ResourceManager.GetString("CloseComplete", resourceCulture);
            }
        }
        
        public static string CloseFailed {
            get {
                return ResourceManager.GetString("CloseFailed", resourceCulture);
            }
        }
        
        public static string Closing {
            get {
                return ResourceManager.GetString("Closing", resourceCulture);
            }
        }
        
        public static string DataLocation {
            get {
                return ResourceManager.GetString("DataLocation", resourceCulture);
            }
        }
        
        public static string DataLocations {
            get {
                return ResourceManager.GetString("DataLocations", resourceCulture);
            }
        }
        
        public static string DataSharingTabHeader {
            get {
                return ResourceManager.GetString("DataSharingTabHeader", resourceCulture);
            }
        }
        
        public static string DateHeader {
            get {
                return ResourceManager.GetString("DateHeader", resourceCulture);
            }
        }
        
        public static string DocumentAlreadyExists {
            get {
                return ResourceManager.GetString("DocumentAlreadyExists", resourceCulture);
            }
        }
        
        public static string DocumentAlreadyOpenedForEditing {
            get {
                return ResourceManager.GetString("DocumentAlreadyOpenedForEditing", resourceCulture);
            }
        }
        
        public static string DownloadComplete {
            get {
                return ResourceManager.GetString("DownloadComplete", resourceCulture);
            }
        }
        
        public static string DownloadFailed {
            get {
                return ResourceManager.GetString("DownloadFailed", resourceCulture);
            }
        }
        
        public static string Downloading {
            get {
                return ResourceManager.GetString("Downloading", resourceCulture);
            }
        }
        
        public static string EnableDatasharing {
            get {
                return ResourceManager.GetString("EnableDatasharing", resourceCulture);
            }
        }
        
        public static string EnableDataSharingWarning {
            get {
                return ResourceManager.GetString("EnableDataSharingWarning", resourceCulture);
            }
        }
        
        public static string EnablePassiveTimer {
            get {
                return ResourceManager.GetString("EnablePassiveTimer", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap error {
            get {
                object obj = ResourceManager.GetObject("error", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string Failed {
            get {
                return ResourceManager.GetString("Failed", resourceCulture);
            }
        }
        
        public static string FirmDocuments {
            get {
                return ResourceManager.GetString("FirmDocuments", resourceCulture);
            }
        }
        
        public static string GetFileError {
            get {
                return ResourceManager.GetString("GetFileError", resourceCulture);
            }
        }
        
        public static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap helpWhite {
            get {
                object obj = ResourceManager.GetObject("helpWhite", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string LaunchComplete {
            get {
                return ResourceManager.GetString("LaunchComplete", resourceCulture);
            }
        }
        
        public static string LaunchFailed {
            get {
                return ResourceManager.GetString("LaunchFailed", resourceCulture);
            }
        }
        
        public static string Launching {
            get {
                return ResourceManager.GetString("Launching", resourceCulture);
            }
        }
        
        public static string LinkedAccount {
            get {
                return ResourceManager.GetString("LinkedAccount", resourceCulture);
            }
        }
        
        public static string LockFailure {
            get {
                return ResourceManager.GetString("LockFailure", resourceCulture);
            }
        }
        
        public static string LockFailureSync {
            get {
                return ResourceManager.GetString("LockFailureSync", resourceCulture);
            }
        }
        
        public static string ModifyLocation {
            get {
                return ResourceManager.GetString("ModifyLocation", resourceCulture);
            }
        }
        
        public static string MyDocuments {
            get {
                return ResourceManager.GetString("MyDocuments", resourceCulture);
            }
        }
        
        public static string NameHeader {
            get {
                return ResourceManager.GetString("NameHeader", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap newTabWhite {
            get {
                object obj = ResourceManager.GetObject("newTabWhite", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string OpenComplete {
            get {
                return ResourceManager.GetString("OpenComplete", resourceCulture);
            }
        }
        
        public static string OpenFailed {
            get {
                return ResourceManager.GetString("OpenFailed", resourceCulture);
            }
        }
        
        public static string OpenFailedUserMismatch {
            get {
                return ResourceManager.GetString("OpenFailedUserMismatch", resourceCulture);
            }
        }
        
        public static string Opening {
            get {
                return ResourceManager.GetString("Opening", resourceCulture);
            }
        }
        
        public static string OpenLocallyPermissionDenied {
            get {
                return ResourceManager.GetString("OpenLocallyPermissionDenied", resourceCulture);
            }
        }
        
        public static string PassiveTimerDescription {
            get {
                return ResourceManager.GetString("PassiveTimerDescription", resourceCulture);
            }
        }
        
        public static string PassiveTimerTabHeader {
            get {
                return ResourceManager.GetString("PassiveTimerTabHeader", resourceCulture);
            }
        }
        
        public static string PassiveTimerTermsCheckbox {
            get {
                return ResourceManager.GetString("PassiveTimerTermsCheckbox", resourceCulture);
            }
        }
        
        public static string PassiveTimerTermsLinkMessage {
            get {
                return ResourceManager.GetString("PassiveTimerTermsLinkMessage", resourceCulture);
            }
        }
        
        public static string PassiveTimerTermsMessage {
            get {
                return ResourceManager.GetString("PassiveTimerTermsMessage", resourceCulture);
            }
        }
        
        public static string SaveAsNewFile {
            get {
                return ResourceManager.GetString("SaveAsNewFile", resourceCulture);
            }
        }
        
        public static string SaveLocally {
            get {
                return ResourceManager.GetString("SaveLocally", resourceCulture);
            }
        }
        
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap settingsWhite {
            get {
                object obj = ResourceManager.GetObject("settingsWhite", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string SignOut {
            get {
                return ResourceManager.GetString("SignOut", resourceCulture);
            }
        }
        
        public static string SizeBytes {
            get {
                return ResourceManager.GetString("SizeBytes", resourceCulture);
            }
        }
        
        public static string SizeGB {
            get {
                return ResourceManager.GetString("SizeGB", resourceCulture);
            }
        }
        
        public static string SizeHeader {
            get {
                return ResourceManager.GetString("SizeHeader", resourceCulture);
            }
        }
        
        public static string SizeKB {
            get {
                return ResourceManager.GetString("SizeKB", resourceCulture);
            }
        }
        
        public static string SizeMB {
            get {
                return ResourceManager.GetString("SizeMB", resourceCulture);
            }
        }
        
        public static string SizeTB {
            get {
                return ResourceManager.GetString("SizeTB", resourceCulture);
            }
        }
        
        public static string Storage {
            get {
                return ResourceManager.GetString("Storage", resourceCulture);
            }
        }
        
        public static string SyncAndClose {
            get {
                return ResourceManager.GetString("SyncAndClose", resourceCulture);
            }
        }
        
        public static string SyncChangesBeforeClose {
            get {
                return ResourceManager.GetString("SyncChangesBeforeClose", resourceCulture);
            }
        }
        
        public static string SyncComplete {
            get {
                return ResourceManager.GetString("SyncComplete", resourceCulture);
            }
        }
        
        public static string SyncFailed {
            get {
                return ResourceManager.GetString("SyncFailed", resourceCulture);
            }
        }
        
        public static string SyncFailureLock {
            get {
                return ResourceManager.GetString("SyncFailureLock", resourceCulture);
            }
        }
        
        public static string Syncing {
            get {
                return ResourceManager.GetString("Syncing", resourceCulture);
            }
        }
        
        public static string SyncToSolbenor {
            get {
                return ResourceManager.GetString("SyncToSolbenor", resourceCulture);
            }
        }
        
        public static string Templates {
            get {
                return ResourceManager.GetString("Templates", resourceCulture);
            }
        }
        
        public static string TypeHeader {
            get {
                return ResourceManager.GetString("TypeHeader", resourceCulture);
            }
        }
    }
}

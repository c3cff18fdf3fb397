namespace SOLRIFEN.Drivers.TaskManager.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SOLRIFEN.Drivers.TaskManager.Properties.Resources", typeof(Resources).Assembly);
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
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Solbenor Link.
        /// </summary>
        internal static string ApplicationName {
            get {
                return ResourceManager.GetString("ApplicationName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit.
        /// </summary>
        internal static string Exit {
            get {
                return ResourceManager.GetString("Exit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to exit {0}?.
        /// </summary>
        internal static string ExitPrompt {
            get {
                return ResourceManager.GetString("ExitPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is still finishing its work. Exit anyway?.
        /// </summary>
        internal static string ForceExitPrompt {
            get {
                return ResourceManager.GetString("ForceExitPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} - an update is available.
        /// </summary>
        internal static string NotifyIconUpdateAvailable {
            get {
                return ResourceManager.GetString("NotifyIconUpdateAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open local documents.
        /// </summary>
        internal static string OpenLocalDocuments {
            get {
                return ResourceManager.GetString("OpenLocalDocuments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pause time monitor.
        /// </summary>
        internal static string PauseTimeMonitor {
            get {
                return ResourceManager.GetString("PauseTimeMonitor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to For 15 minutes.
        /// </summary>
        internal static string PauseTimeMonitor15Min {
            get {
                return ResourceManager.GetString("PauseTimeMonitor15Min", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to For 30 minutes.
        /// </summary>
        internal static string PauseTimeMonitor30Min {
            get {
                return ResourceManager.GetString("PauseTimeMonitor30Min", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Until the end of the hour.
        /// </summary>
        internal static string PauseTimeMonitorEndOfHour {
            get {
                return ResourceManager.GetString("PauseTimeMonitorEndOfHour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to For 1 hour.
        /// </summary>
        internal static string PauseTimeMonitor1Hour {
            get {
                return ResourceManager.GetString("PauseTimeMonitor1Hour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Until tomorrow.
        /// </summary>
        internal static string PauseTimeMonitorTomorrow {
            get {
                return ResourceManager.GetString("PauseTimeMonitorTomorrow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resume time monitor.
        /// </summary>
        internal static string ResumeTimeMonitor {
            get {
                return ResourceManager.GetString("ResumeTimeMonitor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show inactivity dialog.
        /// </summary>
        internal static string ShowInactiveDialog {
            get {
                return ResourceManager.GetString("ShowInactiveDialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} time monitor is on.
        /// </summary>
        internal static string StartPassiveTimerTitle {
            get {
                return ResourceManager.GetString("StartPassiveTimerTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is now recording the time you spend in your applications..
        /// </summary>
        internal static string StartPassiveTimerBody {
            get {
                return ResourceManager.GetString("StartPassiveTimerBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} time monitor is off.
        /// </summary>
        internal static string StopPassiveTimerTitle {
            get {
                return ResourceManager.GetString("StopPassiveTimerTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is no longer recording the time you spend in your applications..
        /// </summary>
        internal static string StopPassiveTimerBody {
            get {
                return ResourceManager.GetString("StopPassiveTimerBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} update available.
        /// </summary>
        internal static string UpdateAvailable {
            get {
                return ResourceManager.GetString("UpdateAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A newer version of {0} is available. Choose Update now in the tray menu to install it..
        /// </summary>
        internal static string UpdateMessage {
            get {
                return ResourceManager.GetString("UpdateMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update now.
        /// </summary>
        internal static string UpdateNow {
            get {
                return ResourceManager.GetString("UpdateNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        internal static System.Drawing.Icon updateLogo {
            get {
                object obj = ResourceManager.GetObject("updateLogo", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
    }
}

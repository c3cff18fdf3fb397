/*
 * Installs a printer for an application by registering a port monitor, adding a port, installing a
 * driver package from an INF file and creating a printer on that port. The install framework calls
 * Install, Commit, Rollback and Uninstall, and the settings come from its context parameters.
 * Install validates those settings, refuses to run if an older install is present and resets the
 * spooler through Spooler. It then calls the Win32 helpers in dependency order, and each helper
 * records what it did in the shared state dictionary. Rollback and Uninstall pass that dictionary
 * to the matching Win32 delete helpers, and Log records every step.
 */
namespace InstallPrintDriver
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.IO;
    using System.Management;
    using System.Resources;
    using System.Security.Permissions;
    using System.ServiceProcess;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Properties;

    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Serves as both the context parameter name and the saved-state key, so Uninstall can
        /// restore the UI culture that was chosen at install time.
        /// </summary>
        private readonly string _cultureKey = "culture";

        /// <summary>
        /// Caches PortName after the first registry read; if the value is absent it stays null and
        /// the registry is read again on the next access.
        /// </summary>
        private string portname = null;

        private IContainer components = null;

        public Installer()
        {
            InitializeComponent();
        }

        #region Installation parameters

        private string DriverInstallPath
        {
            get
            {
                // "assemblypath" holds the full path of the installer assembly, and its folder is
                // used as the driver source and monitor folder. For example, "C:\X\Setup.dll"
                // gives "C:\X".
                return Context.Parameters["assemblypath"] != null ? Path.GetDirectoryName(Context.Parameters["assemblypath"]) : null;
            }
        }

        private string DriverName
        {
            get
            {
                return Context.Parameters["driverName"];
            }
        }

        private string AppName
        {
            get
            {
                return Context.Parameters["appName"];
            }
        }

        private string Culture
        {
            get
            {
                return Context.Parameters.ContainsKey(_cultureKey) ? Context.Parameters[_cultureKey] : "en-US";
            }
        }

        private string InfFileName
        {
            get
            {
                // For example, appName "abc" yields "abcdrv.inf".
                return AppName + "drv.inf";
            }
        }

        private string PortName
        {
            get
            {
                if (portname == null)
                {
                    try
                    {
                        // Registry.GetValue returns null when the key is missing and the given
                        // default (null) when the value is missing. The "as string" cast also
                        // gives null for a non-string value, so every such case leaves the port
                        // name null; only exceptions are wrapped into InstallException.
                        portname = Registry.GetValue(string.Format(@"HKEY_LOCAL_MACHINE\Software\Minerex Calleria\Port Monitors\{0} Port Monitor", AppName), "port_name", null) as string;
                    }
                    catch (Exception e)
                    {
                        throw new InstallException(string.Format(Resources.PortNameNotFoundInRegistry, e.ToString()));
                    }
                }

                return portname;
            }
        }

        private string MonitorName
        {
            get
            {
                // Falls back to the upper-cased AppName, so "abc" becomes "ABC Port Monitor".
                // VerifyParameters checks AppName before reading this, because a null AppName
                // would throw here instead of returning null.
                return Context.Parameters["monitorName"] ?? string.Format(@"{0} Port Monitor", AppName.ToUpper());
            }
        }

        private string PrinterName
        {
            get
            {
                return Context.Parameters["printerName"] ?? DriverName;
            }
        }

        /// <summary>
        /// Checks each required value in turn, and the first missing one throws an InstallException
        /// that is logged and rethrown, so a normal return is always true. PortName is checked last
        /// because its registry lookup is built from AppName.
        /// </summary>
        private bool VerifyParameters()
        {
            Log.Instance.WriteWithMethodName("Start");

            try
            {
                if (DriverInstallPath == null) throw new InstallException(string.Format(Resources.ParameterNotProvided, "DriverInstallPath"));
                if (DriverName == null) throw new InstallException(string.Format(Resources.ParameterNotProvided, "DriverName"));
                if (AppName == null) throw new InstallException(string.Format(Resources.ParameterNotProvided, "AppName"));
                if (MonitorName == null) throw new InstallException(string.Format(Resources.ParameterNotProvided, "MonitorName"));
                if (PrinterName == null) throw new InstallException(string.Format(Resources.ParameterNotProvided, "PriverName"));
                if (PortName == null) throw new InstallException(string.Format(Resources.PortNameNotFoundInRegistry, "port_name"));
            }
            catch (InstallException ex)
            {
                Log.Instance.WriteWithMethodName(ex.Message);
                throw;
            }

            Log.Instance.WriteWithMethodName("Finish");
            return true;
        }

        /// <summary>
        /// Blocks the install while either the older manager executable or its SolrifenTaskManager Run
        /// entry is present. "not found" is the default, so only an existing, non-blank entry
        /// blocks.
        /// </summary>
        private void CheckPreviousVersionInstalled()
        {
            string onvioManager = @"C:\Program Files (x86)\Thomson Calleria\Onvio Print Driver\OnvioManager.exe";
            if (File.Exists(onvioManager)) throw new InstallException(Resources.UninstallOfPreviousVersionRequired);

            // The "not found" default only covers a missing value, because a missing Run key makes
            // GetValue return null. Both cases, and a blank entry, count as not installed.
            string solrifenTaskManager = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Run", "SolrifenTaskManager", "not found") as string;
            if (!String.IsNullOrWhiteSpace(solrifenTaskManager) && solrifenTaskManager != "not found") throw new InstallException(Resources.UninstallOfPreviousVersionRequired);
        }

        private void LaunchDebugger()
        {
            // Lets someone attach a debugger at install or uninstall time by placing an empty file
            // named attach.debug in the install folder.
            string attachFile = Path.Combine(DriverInstallPath, "attach.debug");
            if (File.Exists(attachFile)) System.Diagnostics.Debugger.Launch();
        }

        #endregion

        #region Installer methods

        private void UninstallOrRollback(IDictionary savedState)
        {
            // Undoes Install in reverse order: the printer first, then the driver, then the
            // monitor. Each call reads the same dictionary that Install's Win32 calls wrote to.
            Win32.DeletePrinter(savedState);
            Win32.DeletePrinterDriverAndPackage(savedState);
            Win32.DeleteMonitor(savedState);
        }

        #region Methods called on install

        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            LaunchDebugger();
            // The UI culture is set first so that Resources messages in later exceptions and
            // dialogs use the requested language.
            var newCulture = new global::System.Globalization.CultureInfo(Culture);
            global::System.Threading.Thread.CurrentThread.CurrentUICulture = newCulture;

            // Deletes any earlier log so each install run starts a new file.
            Log.Instance.Remove();
            Log.Instance.WriteWithMethodName("Start");

            base.Install(stateSaver);

            VerifyParameters();
            CheckPreviousVersionInstalled();
            Spooler.ResetService();

            // The order matters: the port is created through the monitor, and the printer needs
            // both the port and the driver to exist.
            Win32.AddMonitor(DriverInstallPath, MonitorName, AppName, stateSaver);
            Win32.AddPort(MonitorName, PortName, stateSaver);
            Win32.AddPrinterDriverAndPackage(DriverInstallPath, DriverName, InfFileName, stateSaver);
            Win32.AddPrinter(PrinterName, PortName, DriverName, stateSaver);
            // Saves the culture so that Uninstall, which gets no install parameters, can show its
            // messages in the same language.
            stateSaver.Add(_cultureKey, Culture);

            Log.Instance.WriteWithMethodName("Finish");
        }

        public override void Commit(IDictionary savedState)
        {
            Log.Instance.WriteWithMethodName("Start");

            base.Commit(savedState);

            if (Context.Parameters.ContainsKey("run"))
            {
                Log.Instance.WriteWithMethodName(string.Format("A run command was provided with value {0}", Context.Parameters["run"]));

                string run = Context.Parameters["run"];
                string user = Context.Parameters["user"];

                // A process starts only when both run and user are non-blank; otherwise nothing
                // further happens and nothing more is logged.
                if (!string.IsNullOrWhiteSpace(run) && !string.IsNullOrWhiteSpace(user))
                {
                    if (!Win32.CreateProcessAsUser(run, "", user))
                    {
                        Log.Instance.WriteWithMethodName("Failed to create process as user");

                        // A launch failure only shows a message and does not throw, so the commit
                        // still succeeds.
                        MessageBox.Show(string.Format(Resources.CreateProcessFailed, Path.GetFileName(run), Context.Parameters["runAppName"], Path.GetDirectoryName(run), Path.GetFileName(run)),
                            string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
            else
            {
                Log.Instance.WriteWithMethodName("No run command was provided, therefore no process started.");
            }

            Log.Instance.WriteWithMethodName("Finish");
        }

        #endregion

        #region Methods called on rollback or canceling

        public override void Rollback(IDictionary savedState)
        {
            Log.Instance.WriteWithMethodName("Start");
            base.Rollback(savedState);
            // The framework undoes its own steps first, then the printer objects are removed using
            // whatever Install managed to record.
            UninstallOrRollback(savedState);
            Log.Instance.WriteWithMethodName("Finish");
        }

        #endregion

        #region Methods called on uninstall

        public override void Uninstall(IDictionary savedState)
        {
            LaunchDebugger();
            Log.Instance.WriteWithMethodName("Start");
            // Installs that saved no culture keep the current UI culture.
            if (savedState.Contains(_cultureKey))
            {
                var newCulture = new global::System.Globalization.CultureInfo(savedState[_cultureKey] as string);
                global::System.Threading.Thread.CurrentThread.CurrentUICulture = newCulture;
            }

            try
            {
                base.Uninstall(savedState);
                Spooler.ResetService();
                UninstallOrRollback(savedState);
            }
            catch (Exception ex)
            {
                // Because the exception is rethrown, the Remove call below is skipped, which keeps
                // the log for diagnosis.
                Log.Instance.WriteWithMethodName(string.Format("Uninstall failed - Exception: {0}. Log file not removed", ex.ToString()));
                throw;
            }

            // The log is deleted only after a successful uninstall.
            Log.Instance.Remove();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}

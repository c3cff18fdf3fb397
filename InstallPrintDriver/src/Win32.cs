namespace InstallPrintDriver
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;
    using Properties;

    /// <summary>
    /// The Windows calls of the installer: the print spooler for the monitor, port, driver package
    /// and printer, and the session calls that start a program for a signed-in user. Each Add
    /// records in the saved state what it added (something already there is kept and not
    /// recorded); each Delete removes only what the state records and logs a failure, so the other
    /// steps of a rollback or uninstall still run.
    /// </summary>
    public static class Win32
    {
        private const string MonitorKey = "monitorName";
        private const string PackageKey = "driverPackage";
        private const string DriverKey = "driverName";
        private const string PrinterKey = "printerName";

        #region Print spooler

        private const string Winspool = "winspool.drv";
        private const int SERVER_ACCESS_ADMINISTER = 0x1;
        private const int PRINTER_ALL_ACCESS = 0xF000C;
        private const int UPDP_SILENT_UPLOAD = 0x1;
        private const int UPDP_UPLOAD_ALWAYS = 0x2;
        private const int DPD_DELETE_UNUSED_FILES = 0x1;
        private const int ERROR_ALREADY_EXISTS = 183;
        private const int ERROR_PRINTER_ALREADY_EXISTS = 1802;
        private const int ERROR_PRINT_MONITOR_ALREADY_INSTALLED = 3006;
        private const int MAX_PATH = 260;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct MONITOR_INFO_2
        {
            public string pName;
            public string pEnvironment;
            public string pDLLName;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PRINTER_DEFAULTS
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public int DesiredAccess;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct PRINTER_INFO_2
        {
            public string pServerName, pPrinterName, pShareName, pPortName, pDriverName, pComment, pLocation;
            public IntPtr pDevMode;
            public string pSepFile, pPrintProcessor, pDatatype, pParameters;
            public IntPtr pSecurityDescriptor;
            public int Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status, cJobs, AveragePPM;
        }

        [DllImport(Winspool, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool AddMonitor(string pName, int Level, ref MONITOR_INFO_2 pMonitors);

        [DllImport(Winspool, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DeleteMonitor(string pName, string pEnvironment, string pMonitorName);

        [DllImport(Winspool, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, ref PRINTER_DEFAULTS pDefault);

        [DllImport(Winspool, SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport(Winspool, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool XcvData(IntPtr hXcv, string pszDataName, byte[] pInputData, int cbInputData, IntPtr pOutputData, int cbOutputData, out int pcbOutputNeeded, out int pdwStatus);

        [DllImport(Winspool, CharSet = CharSet.Unicode)]
        private static extern int UploadPrinterDriverPackage(string pszServer, string pszInfPath, string pszEnvironment, int dwFlags, IntPtr hwnd, StringBuilder pszDestInfPath, ref int pcchDestInfPath);

        [DllImport(Winspool, CharSet = CharSet.Unicode)]
        private static extern int InstallPrinterDriverFromPackage(string pszServer, string pszInfPath, string pszDriverName, string pszEnvironment, int dwFlags);

        [DllImport(Winspool, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DeletePrinterDriverEx(string pName, string pEnvironment, string pDriverName, int dwDeleteFlag, int dwVersionFlag);

        [DllImport(Winspool, CharSet = CharSet.Unicode)]
        private static extern int DeletePrinterDriverPackage(string pszServer, string pszInfPath, string pszEnvironment);

        [DllImport(Winspool, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr AddPrinter(string pName, int Level, ref PRINTER_INFO_2 pPrinter);

        [DllImport(Winspool, SetLastError = true)]
        private static extern bool DeletePrinter(IntPtr hPrinter);

        /// <summary>
        /// The monitor DLL, named after the application, is taken from the install folder.
        /// </summary>
        public static void AddMonitor(string driverInstallPath, string monitorName, string appName, IDictionary stateSaver)
        {
            var monitor = new MONITOR_INFO_2 { pName = monitorName, pDLLName = Path.Combine(driverInstallPath, appName + "mon.dll") };
            Log.Instance.WriteWithMethodName(string.Format("{0} ({1})", monitorName, monitor.pDLLName));

            if (AddMonitor(null, 2, ref monitor))
                stateSaver.Add(MonitorKey, monitorName);
            else
                Refuse(Marshal.GetLastWin32Error(), Resources.AddMonitorFailed, monitorName, ERROR_PRINT_MONITOR_ALREADY_INSTALLED);
        }

        /// <summary>
        /// The port is added through the monitor ("AddPort"), so it goes when its monitor is deleted
        /// and nothing is recorded for it.
        /// </summary>
        public static void AddPort(string monitorName, string portName, IDictionary stateSaver)
        {
            Log.Instance.WriteWithMethodName(string.Format("{0} on {1}", portName, monitorName));
            var defaults = new PRINTER_DEFAULTS { DesiredAccess = SERVER_ACCESS_ADMINISTER };
            IntPtr xcv;
            if (!OpenPrinter(",XcvMonitor " + monitorName, out xcv, ref defaults))
                Refuse(Marshal.GetLastWin32Error(), Resources.AddPortFailed, portName);

            try
            {
                byte[] port = Encoding.Unicode.GetBytes(portName + "\0");
                int needed, status;
                if (!XcvData(xcv, "AddPort", port, port.Length, IntPtr.Zero, 0, out needed, out status))
                    status = Marshal.GetLastWin32Error();
                if (status != 0)
                    Refuse(status, Resources.AddPortFailed, portName, ERROR_ALREADY_EXISTS);
            }
            finally
            {
                ClosePrinter(xcv);
            }
        }

        /// <summary>
        /// Uploads the driver package of the INF in the install folder to the driver store, then
        /// installs the driver from it.
        /// </summary>
        public static void AddPrinterDriverAndPackage(string driverInstallPath, string driverName, string infFileName, IDictionary stateSaver)
        {
            Log.Instance.WriteWithMethodName(string.Format("{0} from {1}", driverName, infFileName));

            using (new Wow64RedirectionDisabler())
            {
                var package = new StringBuilder(MAX_PATH);
                int size = package.Capacity;
                int result = UploadPrinterDriverPackage(null, Path.Combine(driverInstallPath, infFileName), null, UPDP_SILENT_UPLOAD | UPDP_UPLOAD_ALWAYS, IntPtr.Zero, package, ref size);
                if (result != 0) Refuse(result, Resources.AddPrinterDriverFailed, infFileName);
                stateSaver.Add(PackageKey, package.ToString());

                result = InstallPrinterDriverFromPackage(null, package.ToString(), driverName, null, 0);
                if (result != 0) Refuse(result, Resources.AddPrinterDriverFailed, driverName);
                stateSaver.Add(DriverKey, driverName);
            }
        }

        public static void AddPrinter(string printerName, string portName, string driverName, IDictionary stateSaver)
        {
            Log.Instance.WriteWithMethodName(string.Format("{0} on {1} with {2}", printerName, portName, driverName));
            var printer = new PRINTER_INFO_2 { pPrinterName = printerName, pPortName = portName, pDriverName = driverName, pPrintProcessor = "winprint", pDatatype = "RAW" };

            IntPtr handle = AddPrinter(null, 2, ref printer);
            if (handle == IntPtr.Zero)
            {
                Refuse(Marshal.GetLastWin32Error(), Resources.AddPrinterFailed, printerName, ERROR_PRINTER_ALREADY_EXISTS);
                return;
            }

            ClosePrinter(handle);
            stateSaver.Add(PrinterKey, printerName);
        }

        public static void DeletePrinter(IDictionary savedState)
        {
            string printerName = savedState[PrinterKey] as string;
            if (printerName == null) return;

            var defaults = new PRINTER_DEFAULTS { DesiredAccess = PRINTER_ALL_ACCESS };
            IntPtr printer;
            bool deleted = OpenPrinter(printerName, out printer, ref defaults) && DeletePrinter(printer);
            Logged(printerName, deleted ? 0 : Marshal.GetLastWin32Error());
            if (printer != IntPtr.Zero) ClosePrinter(printer);
        }

        public static void DeletePrinterDriverAndPackage(IDictionary savedState)
        {
            string driverName = savedState[DriverKey] as string;
            string package = savedState[PackageKey] as string;

            if (driverName != null)
                Logged(driverName, DeletePrinterDriverEx(null, null, driverName, DPD_DELETE_UNUSED_FILES, 0) ? 0 : Marshal.GetLastWin32Error());
            if (package != null)
                Logged(package, DeletePrinterDriverPackage(null, package, null));
        }

        public static void DeleteMonitor(IDictionary savedState)
        {
            string monitorName = savedState[MonitorKey] as string;
            if (monitorName != null)
                Logged(monitorName, DeleteMonitor(null, null, monitorName) ? 0 : Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// Logs and stops the install, unless the error says the item is already there: then it is
        /// kept, and not recorded, as it was not added here. The error comes first so that it is
        /// read before the resource lookup, which can overwrite the last Win32 error.
        /// </summary>
        private static void Refuse(int error, string format, string name, int alreadyThere = -1, [CallerMemberName] string caller = "")
        {
            if (error == alreadyThere)
            {
                Log.Instance.WriteWithMethodName(string.Format("{0} is already there; kept", name), caller);
                return;
            }

            string message = string.Format(format, name, error);
            Log.Instance.WriteWithMethodName(message, caller);
            throw new InstallException(message);
        }

        private static void Logged(string name, int error, [CallerMemberName] string caller = "")
        {
            Log.Instance.WriteWithMethodName(error == 0 ? string.Format("{0} removed", name) : string.Format("{0} not removed (error {1})", name, error), caller);
        }

        #endregion

        #region Process in the user's session

        private const int WTSUserName = 5;
        private const int WTSDomainName = 7;
        private const int MAXIMUM_ALLOWED = 0x2000000;
        private const int SecurityIdentification = 1;
        private const int TokenPrimary = 1;
        private const int CREATE_UNICODE_ENVIRONMENT = 0x400;

        [StructLayout(LayoutKind.Sequential)]
        private struct WTS_SESSION_INFO
        {
            public int SessionId;
            public IntPtr pWinStationName;
            public int State;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WTSEnumerateSessions(IntPtr hServer, int Reserved, int Version, out IntPtr ppSessionInfo, out int pCount);

        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, int SessionId, int WTSInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(int SessionId, out IntPtr phToken);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr hExistingToken, int dwDesiredAccess, IntPtr lpTokenAttributes, int ImpersonationLevel, int TokenType, out IntPtr phNewToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, string lpCommandLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandles, int dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr lpEnvironment, IntPtr hToken, bool bInherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Starts run on the desktop of the session that user ("name" or "domain\name") is signed
        /// in to, with the user's token and environment. Any failure is logged and gives false.
        /// </summary>
        public static bool CreateProcessAsUser(string run, string args, string user)
        {
            Log.Instance.WriteWithMethodName(string.Format("{0} {1} for {2}", run, args, user));
            IntPtr sessions = IntPtr.Zero, token = IntPtr.Zero, primary = IntPtr.Zero, environment = IntPtr.Zero;

            try
            {
                int count;
                if (!WTSEnumerateSessions(IntPtr.Zero, 0, 1, out sessions, out count)) throw new Win32Exception();

                for (int i = 0; i < count && token == IntPtr.Zero; i++)
                {
                    var session = (WTS_SESSION_INFO)Marshal.PtrToStructure(sessions + i * Marshal.SizeOf(typeof(WTS_SESSION_INFO)), typeof(WTS_SESSION_INFO));
                    string name = SessionInformation(session.SessionId, WTSUserName);
                    if (!string.IsNullOrEmpty(name) && (string.Equals(user, name, StringComparison.OrdinalIgnoreCase) || string.Equals(user, SessionInformation(session.SessionId, WTSDomainName) + @"\" + name, StringComparison.OrdinalIgnoreCase)))
                        if (!WTSQueryUserToken(session.SessionId, out token)) throw new Win32Exception();
                }

                if (token == IntPtr.Zero) throw new InvalidOperationException(string.Format("{0} has no session", user));
                if (!DuplicateTokenEx(token, MAXIMUM_ALLOWED, IntPtr.Zero, SecurityIdentification, TokenPrimary, out primary)) throw new Win32Exception();
                if (!CreateEnvironmentBlock(out environment, primary, false)) throw new Win32Exception();

                var startup = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = @"winsta0\default" };
                PROCESS_INFORMATION process;
                if (!CreateProcessAsUser(primary, run, string.Format("\"{0}\" {1}", run, args), IntPtr.Zero, IntPtr.Zero, false, CREATE_UNICODE_ENVIRONMENT, environment, Path.GetDirectoryName(run), ref startup, out process)) throw new Win32Exception();

                CloseHandle(process.hThread);
                CloseHandle(process.hProcess);
                return true;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteWithMethodName(string.Format("Exception: {0}", ex));
                return false;
            }
            finally
            {
                if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
                if (primary != IntPtr.Zero) CloseHandle(primary);
                if (token != IntPtr.Zero) CloseHandle(token);
                if (sessions != IntPtr.Zero) WTSFreeMemory(sessions);
            }
        }

        private static string SessionInformation(int sessionId, int infoClass)
        {
            IntPtr buffer;
            int bytes;
            if (!WTSQuerySessionInformation(IntPtr.Zero, sessionId, infoClass, out buffer, out bytes)) return null;

            try
            {
                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
        }

        #endregion
    }
}

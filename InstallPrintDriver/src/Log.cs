/*
 * Singleton logger that appends lines to a file beside the executing assembly, named like the
 * assembly but with a .log extension. Every Write opens the file in append mode, adds a process
 * header on the first successful write, and then writes one pipe-separated line. An IOException,
 * such as a lock held by another process, is retried for up to 15 seconds, while any other error
 * drops the message. Remove deletes the file.
 */
namespace InstallPrintDriver
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// A singleton class used to write installer activity to a log file.
    /// </summary>
    internal class Log
    {
        #region Constructors

        private Log()
        {
            // For example, "C:\X\Setup.dll" becomes "C:\X\Setup.log".
            FileName = Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, "log");
        }

        #endregion

        #region Instance

        /// <summary>
        /// The static initializer runs once per application domain, so all callers share one file
        /// name and one header flag.
        /// </summary>
        private static readonly Log instance = new Log();

        public static Log Instance
        {
            get { return instance; }
        }

        #endregion

        #region FileName

        public string FileName { get; set; }

        #endregion

        #region WroteHeader

        /// <summary>
        /// Written only through WriteHeader; since the instance is shared, the header appears once
        /// per process unless writing it fails.
        /// </summary>
        private bool WroteHeader { get; set; }

        #endregion

        public void Remove()
        {
            if (File.Exists(FileName)) File.Delete(FileName);
        }

        #region Write

        public void Write(string message)
        {
            if (!String.IsNullOrEmpty(FileName))
                if (!String.IsNullOrEmpty(message))
                {
                    int startTick = Environment.TickCount;
                    // Busy-retries without delay until a write succeeds or 15000 ms pass. The
                    // subtraction stays correct when TickCount wraps negative, because int
                    // arithmetic is unchecked by default.
                    while (Environment.TickCount - startTick < 15000) // Try for 15s
                    {
                        try
                        {
                            using (StreamWriter sw = new StreamWriter(FileName, true))
                            {
                                if (!WroteHeader) WriteHeader(sw);

                                // Produces lines such as "time | 1234 | 5 | Install: Start",
                                // matching the column row of the header.
                                string line = DateTime.Now.ToString() + " | " + Process.GetCurrentProcess().Id.ToString() + " | " + Thread.CurrentThread.ManagedThreadId.ToString() + " | " + message;
                                sw.WriteLine(line);
                                break;
                            }
                        }
                        catch (IOException) // File possibly locked or still in use by another process - queue write attempt(s).
                        {
                        }
                        catch // Any other problem; stop trying.
                        {
                            // Any error other than an IOException ends the loop, and the message
                            // is lost.
                            break;
                        }
                    }
                }
        }

        /// <summary>
        /// Write CallerMemberName automatically as prefix to message
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="callerMemberName"></param>
        public void WriteWithMethodName(string msg, [System.Runtime.CompilerServices.CallerMemberName]string callerMemberName = "")
        {
            // The compiler fills in the caller's member name, so "Start" sent from Install is
            // logged as "Install: Start".
            Write(callerMemberName + ": " + msg);
        }

        #endregion

        #region WriteHeader

        private void WriteHeader(StreamWriter sw)
        {
            if (WroteHeader) return;
            // The flag is set before writing, so a header that fails partway is never retried.
            WroteHeader = true;

            try
            {
                sw.WriteLine("##################################################################################################");
                sw.WriteLine("### Program: " + Process.GetCurrentProcess().MainModule.FileName);
                sw.WriteLine("### Commandline: " + Environment.CommandLine);
                sw.WriteLine("### Process Started: " + Process.GetCurrentProcess().StartTime.ToString());
                sw.WriteLine("### PID: " + Process.GetCurrentProcess().Id.ToString());
                sw.WriteLine("##################################################################################################");
                sw.WriteLine("Time | Process ID | Thread ID | Message");
                sw.WriteLine("----------------------------------------------------------------------------------------------------");
            }
            catch
            {
                /* Ignore non-critical activity */
            }
        }

        #endregion
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace SOLRIFENEndpoints
{
    /// <summary>
    /// The log every part writes to. The file sits beside the running exe, named "&lt;exe&gt;.&lt;user&gt;",
    /// e.g. "TaskManager.exe" run by user "bob" gives "TaskManager.bob". Logging is on when that file
    /// exists at start, or after EnableLogging; otherwise Write does nothing.
    /// </summary>
    public class Log : ILog
    {
        private Log()
        {
            string exeName = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;
            FileName = Path.Combine(Path.GetDirectoryName(exeName), Path.GetFileNameWithoutExtension(exeName)) + "." + Environment.UserName;
            IsLoggingEnabled = File.Exists(FileName);
        }

        public static Log Instance { get; } = new Log();

        public string FileName { get; set; }

        public bool IsLoggingEnabled { get; private set; }

        private bool WroteHeader { get; set; }

        public void EnableLogging(bool enable = true)
        {
            IsLoggingEnabled = enable;
        }

        public void Write(string message)
        {
            if (!IsLoggingEnabled || string.IsNullOrEmpty(FileName) || string.IsNullOrEmpty(message))
            {
                return;
            }

            int startTick = Environment.TickCount;
            // IOExceptions (usually another process holding the file) are retried for up to 15
            // seconds; any other exception drops the message.
            while (Environment.TickCount - startTick < 15 * 1000)
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(FileName, true))
                    {
                        if (!WroteHeader)
                        {
                            WriteHeader(sw);
                        }

                        sw.WriteLine(DateTime.Now.ToString() + " | " + Process.GetCurrentProcess().Id.ToString() + " | " + Thread.CurrentThread.ManagedThreadId.ToString() + " | " + message);
                        break;
                    }
                }
                catch (IOException)
                {
                    // If someone else is writing to the log, wait for a bit and then try again.
                }
                catch
                {
                    break;
                }
            }
        }

        public void WriteWithMethodName(string msg, [CallerMemberName] string callerMemberName = "")
        {
            Write(callerMemberName + ": " + msg);
        }

        public void LogException(Exception e, [CallerMemberName] string callerMemberName = "")
        {
            WriteWithMethodName("Exception: " + e, callerMemberName);
        }

        public void VerboseWrite(string msg, [CallerMemberName] string callerMemberName = "")
        {
            WriteWithMethodName(msg, callerMemberName);
        }

        public string Mask(string text, int visibleLength)
        {
            if (string.IsNullOrEmpty(text) || text.Length <= visibleLength)
            {
                return text;
            }

            return text.Substring(0, visibleLength) + new string('*', text.Length - visibleLength);
        }

        private void WriteHeader(StreamWriter sw)
        {
            // The flag is set before writing, so a header that fails partway is not attempted
            // again.
            WroteHeader = true;
            try
            {
                var p = Process.GetCurrentProcess();
                sw.WriteLine("##################################################################################################");
                sw.WriteLine("### Program: " + p.MainModule.FileName);
                sw.WriteLine("### Commandline: " + Environment.CommandLine);
                sw.WriteLine("### Process Started: " + p.StartTime.ToString());
                sw.WriteLine("### PID: " + p.Id.ToString());
                sw.WriteLine("##################################################################################################");
                sw.WriteLine("Time | Process ID | Thread ID | Message");
                sw.WriteLine("----------------------------------------------------------------------------------------------------");
            }
            catch
            {
                // just ignore
            }
        }
    }
}

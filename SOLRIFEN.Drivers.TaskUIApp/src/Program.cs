/*
 * Launches a UI component named on the command line and feeds it key/value data fetched from a
 * named pipe. Main parses colon-separated arguments and connects as a client to a pipe named after
 * the given pipe name plus this process id. It then runs a SIZE request followed by a DATA
 * request. The NUL-separated reply is split into pairs, and an AppSettings entry is copied into
 * the app settings instead of being passed on. Main then applies an optional Language setting,
 * resolves the component by ProgID or .NET type name, creates it and calls its ProcessCommand
 * method once per pair.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace SOLRIFEN.Drivers.TaskUIApp
{
    /// <summary>
    /// Process-wide singleton logger reached through Instance; writes are dropped silently when no
    /// log file was found at startup.
    /// </summary>
    class Log
    {
        private Log()
        {
            string exeName = Process.GetCurrentProcess().MainModule.FileName;
            string exeNameNoExt = Path.GetFileNameWithoutExtension(exeName);
            string exeDirectory = Path.GetDirectoryName(exeName);
            // For example, C:\app\TaskUI.exe run by user U gives C:\app\TaskUI.U, a file with no
            // extension of its own.
            string logFileName = Path.Combine(exeDirectory, exeNameNoExt) + "." + Environment.UserName;

            // Logging is opt-in: the file is never created here, so when it is absent FileName
            // stays null and Write does nothing.
            FileName = File.Exists(logFileName) ? logFileName : null;
        }

        public static Log Instance
        {
            get
            {
                return instance;
            }
        }

        public string FileName { get; set; }
        /// <summary>
        /// Each Write reopens the file in append mode, so this flag keeps the header to once per
        /// process.
        /// </summary>
        private bool WroteHeader { get; set; }

        public void Write(string message)
        {
            if (!string.IsNullOrEmpty(FileName)
                && !string.IsNullOrEmpty(message))
            {
                // Retries for up to 15 seconds without sleeping; the int subtraction still gives
                // the elapsed time if TickCount wraps past int.MaxValue.
                int startTick = Environment.TickCount;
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

                            string output = DateTime.Now.ToString() + " | " + Process.GetCurrentProcess().Id.ToString() + " | " + message;
                            sw.WriteLine(output);
                            // Leaves the loop after one successful write; without it the message
                            // would be appended again on every pass until the timeout.
                            break;
                        }
                    }
                    catch (IOException)
                    {
                        // If someone else is writing to the log, wait for a bit and then try again.
                    }
                    catch
                    {
                        // Any non-IO failure, such as UnauthorizedAccessException, ends the
                        // attempt at once, so the message is lost rather than retried.
                        break;
                    }
                }
            }
        }

        private void WriteHeader(StreamWriter sw)
        {
            if (WroteHeader)
            {
                return;
            }

            // Set before writing, so a failure inside the header block is not retried on later
            // calls.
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
                sw.WriteLine("              Time                   PID        Message");
                sw.WriteLine("--------------------------     -------     ------------------------------------------------------------------------");
            }
            catch
            {
                // just ignore
            }
        }

        /// <summary>
        /// Built once at type initialization, so the log file lookup runs once per process and a
        /// file created later is not picked up.
        /// </summary>
        private static readonly Log instance = new Log();
    }

    static class Program
    {
        /// <summary>
        /// Argument keys are matched case-sensitively against the text before the first colon, as
        /// in pipename:Foo.
        /// </summary>
        const string _pipeNameArg = "pipename";
        const string _uiComponentArg = "uicomponent";

        /// <summary>
        /// Looked up by reflection and invoked with two strings, key then value.
        /// </summary>
        const string _processCommandMethod = "ProcessCommand";

        [STAThread]
        static void Main(string[] args)
        {
            Dictionary<string, string> arguments = ParseArguments(args);

            string pipeName;
            if (!arguments.TryGetValue(_pipeNameArg, out pipeName))
            {
                Log.Instance.Write("ERROR - pipename is a required commandline argument");
                return;
            }

            string uiComponent;
            if (!arguments.TryGetValue(_uiComponentArg, out uiComponent))
            {
                Log.Instance.Write("ERROR - uicomponent is a required commandline argument");
                return;
            }

            // With pipename:P and process id 42 the client connects to P_42, so the server must
            // create one pipe per launched process.
            Dictionary<string, string> dataFromPipe = GetDataFromPipe(pipeName + "_" + Process.GetCurrentProcess().Id.ToString());
            if (dataFromPipe.Count > 0)
            {
                // Read only after the pipe data is parsed, so a Language key delivered in the
                // AppSettings entry can take effect here.
                string language = ConfigurationManager.AppSettings["Language"];
                if (!string.IsNullOrWhiteSpace(language))
                {
                    var culture = new CultureInfo(language);
                    Log.Instance.Write($"Setting thread culture to {language}.");
                    Thread.CurrentThread.CurrentUICulture = culture;
                    // Setting the default as well as the current thread gives threads started
                    // later the same UI culture.
                    CultureInfo.DefaultThreadCurrentUICulture = culture;
                }

                Log.Instance.Write("Forwarding data to UI Component: " + uiComponent);

                // A ProgID is tried first; if that fails, the name is resolved as a .NET type
                // name. Where there is no COM (Mono), GetTypeFromProgID throws instead of
                // returning null.
                Type t;
                try { t = System.Type.GetTypeFromProgID(uiComponent); }
                catch (NotImplementedException) { t = null; }
                if (null == t)
                {
                    Log.Instance.Write($"ERROR - Unable to retrieve type information (GetTypeFromProgID) for UI Component: {uiComponent}. Trying GetType()");

                    t = System.Type.GetType(uiComponent);
                    if (null == t)
                    {
                        Log.Instance.Write("ERROR - Unable to retrieve type information (GetType) for UI Component: " + uiComponent);
                        return;
                    }
                }

                // GetMethod finds only public methods with this exact name.
                var processCommandMethod = t.GetMethod(_processCommandMethod);
                if (null == processCommandMethod)
                {
                    Log.Instance.Write("ERROR - UI Component [" + uiComponent + "] does not implement required method: " + _processCommandMethod);
                    return;
                }

                // Uses the parameterless constructor; for a type obtained from a ProgID this
                // creates the COM object.
                object component = System.Activator.CreateInstance(t);
                if (component == null)
                {
                    Log.Instance.Write("ERROR - Failed to create instance of UI Component: " + uiComponent);
                    return;
                }

                // Every pair goes to the same instance, one call per pair, in the dictionary's
                // enumeration order.
                foreach (KeyValuePair<string, string> kvp in dataFromPipe)
                {
                    Log.Instance.Write("Sending data to UI component [" + uiComponent + "] data= (" + kvp.Key + "," + kvp.Value + ")");
                    processCommandMethod.Invoke(component, new object[] { kvp.Key, kvp.Value });
                }
            }
            else
            {
                Log.Instance.Write("ERROR - No data received from Pipe");
            }
        }

        private static Dictionary<string, string> ParseArguments(string[] args)
        {
            // Splits at the first colon only, so uicomponent:A.B:C gives key uicomponent and value
            // A.B:C. A repeated key makes Add throw ArgumentException, which Main does not catch.
            Dictionary<string, string> arguments = new Dictionary<string, string>(args.Count());
            foreach (string arg in args)
            {
                int index = arg.IndexOf(':');
                if (-1 == index)
                {
                    // A bare argument is stored with a null value, so TryGetValue still reports it
                    // as present.
                    arguments.Add(arg, null);
                }
                else
                {
                    arguments.Add(arg.Substring(0, index), arg.Substring(index + 1));
                }
            }
            return arguments;
        }

        private static Dictionary<string, string> GetDataFromPipe(string pipename)
        {
            // Stays empty on any failure, which Main reports as no data received.
            Dictionary<string, string> rv = new Dictionary<string, string>();
            try
            {
                string data = null;
                Log.Instance.Write("Retrieving data from pipe: " + pipename);
                using (NamedPipeClientStream namedPipeClient = new NamedPipeClientStream(".", pipename))
                {
                    try
                    {
                        // A connect timeout throws TimeoutException rather than IOException, so
                        // the outer handler logs it.
                        namedPipeClient.Connect(1000);
                        using (StreamReader sr = new StreamReader(namedPipeClient))
                        {
                            StreamWriter sw = new StreamWriter(namedPipeClient);
                            // AutoFlush sends each request to the server at once; otherwise the
                            // following blocking Read would wait for a reply to a request still
                            // sitting in the buffer.
                            sw.AutoFlush = true;

                            char[] rcvbuffer = new char[4096];
                            Log.Instance.Write("Requesting SIZE from server");
                            sw.Write("SIZE");
                            // A single Read returns whatever the server has sent so far, up to
                            // 4096 chars.
                            int charsRead = sr.Read(rcvbuffer, 0, rcvbuffer.Length);
                            Log.Instance.Write("Received SIZE from Server: " + new string(rcvbuffer, 0, charsRead));
                            // A reply of "SIZE 120" gives charsRead 8, so the size text starts at
                            // index 5 and is "120".
                            if (charsRead > 5 && new string(rcvbuffer, 0, 4) == "SIZE") // First response should be "SIZE <size>"
                            {
                                // Non-numeric size text throws FormatException and a negative size
                                // throws OverflowException; both reach the outer handler and leave
                                // the result empty.
                                rcvbuffer = new char[Convert.ToInt32(new string(rcvbuffer, 5, charsRead - 5))];
                                Log.Instance.Write("Requesting DATA from server");
                                sw.Write("DATA");
                                // ReadBlock reads until the announced size has arrived or the server
                                // closes the pipe; only the chars actually read are parsed.
                                charsRead = sr.ReadBlock(rcvbuffer, 0, rcvbuffer.Length);
                                Log.Instance.Write("Received DATA from server of size: " + charsRead.ToString());
                                data = new string(rcvbuffer, 0, charsRead);
                            }
                        }
                    }
                    catch (IOException ex)
                    {
                        Log.Instance.Write("ERROR reading from pipe: " + ex.Message);
                    }
                }

                // data stays null when the SIZE reply was missing or malformed, giving an empty
                // result.
                if (!string.IsNullOrEmpty(data))
                {
                    rv = ParseData(data);
                }
                Log.Instance.Write("Finished retrieving data from pipe: " + pipename);
            }
            catch (Exception ex)
            {
                Log.Instance.Write("ERROR Getting data from pipe: " + ex.Message);
            }

            return rv;
        }

        /// <summary>
        /// Entries are NUL-separated "key:value" texts. For example, "a:1\0\0b\0c:" yields a→"1",
        /// b→null and c→null, and the empty entry between the two NULs is skipped.
        /// </summary>
        private static Dictionary<string, string> ParseData(string data)
        {
            int offset = 0;
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            while (offset < data.Length)
            {
                int nextNull = data.IndexOf('\0', offset);
                string pair = data.Substring(offset, nextNull > -1 ? nextNull - offset : data.Length - offset);
                // When no NUL remains, the rest of the string is taken as the last entry and the
                // loop ends.
                offset = nextNull > -1 ? nextNull + 1 : data.Length;
                if (pair.Length > 0)
                {
                    int separator = pair.IndexOf(':', 0);
                    string key = pair.Substring(0, separator > -1 ? separator : pair.Length);
                    // The value is null when there is no colon or nothing follows it, and it keeps
                    // any further colons.
                    string value = separator > -1 && separator + 1 < pair.Length ? pair.Substring(separator + 1) : null;

                    if (string.Compare(key, "AppSettings", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        try
                        {
                            // The value must be a JSON object of string values; a null or invalid
                            // value is caught below, and parsing goes on with the next entry.
                            var appValues = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(value);
                            foreach (string appKey in appValues.Keys)
                            {
                                ConfigurationManager.AppSettings[appKey] = appValues[appKey];
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Instance.Write($"Failed to retrieve application settings exception: {ex.Message}");
                        }
                    }
                    else
                    {
                        // A duplicate key makes Add throw; GetDataFromPipe catches it, so the
                        // whole result is returned empty.
                        pairs.Add(key, value);
                    }
                }
            }

            return pairs;
        }
    }
}

using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Globalization;

using SOLRIFENEndpoints;

namespace SOLRIFEN.Drivers.TaskManager
{
    static class Program
    {
        private static string mutexRun = "SOLRIFEN_MUTEX_RUN";
        private static string mutexCheck = "SOLRIFEN_MUTEX_CHECK";
        private static string hideParameter = "hide";
        private static string copyOnlyParameter = "copyOnly";
        private static string typeParameter = "--type";
        private static string statusParameter = "--statusCheck";

        private static int MAX_CHECK_INTERVAL = 30000;
        private static int CHECK_INTERVAL = 5000;

        private static SystemTray.MainController _ctl;
        private static SystemTray.MainView _view;
        private static SystemTray.MainModel _model;
        private static System.Windows.Application _app;

        /// <summary>
        /// Copies the running exe into the per-user folder, clearing that folder of older entries
        /// first, then copies the files listed in the CopyFilesForceRestart and CopyFiles config
        /// sections beside it. Returns the copied exe's path, or null if anything throws.
        /// </summary>
        static private string copyFiles()
        {
            try
            {
                // Only this copy passes removeOldVersion, so the folder is cleaned before the
                // extra files are copied in; doing it later would delete them.
                string tempFile = Utils.CopyFile(Application.ExecutablePath, Utils.GetTempPath(Path.GetFileName(Application.ExecutablePath)), true);
                string exeDir = Path.GetDirectoryName(Application.ExecutablePath);

                // Any files that are specified in the exe configuration section CopyFilesForceRestart
                NameValueCollection forceRestartSection = ConfigurationManager.GetSection("CopyFilesForceRestart") as NameValueCollection;

                if (forceRestartSection != null)
                {

                    // Each entry's value is a file name relative to the install folder and is
                    // reused as the name under the per-user folder.
                    for (int i = 0; i < forceRestartSection.Count; i++)
                    {
                        Utils.CopyFile(Path.Combine(exeDir, forceRestartSection[i]), Utils.GetTempPath(forceRestartSection[i]));
                    }
                }

                // Any files that are specified in the exe configuration section CopyFiles
                NameValueCollection copyFilesSection = ConfigurationManager.GetSection("CopyFiles") as NameValueCollection;

                if (copyFilesSection != null)
                {
                    for (int i = 0; i < copyFilesSection.Count; i++)
                    {
                        Utils.CopyFile(Path.Combine(exeDir, copyFilesSection[i]), Utils.GetTempPath(copyFilesSection[i]));
                    }
                }
                return tempFile;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteWithMethodName($"Exception occurred: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Starts the copied exe with the install folder, quoted, as its first argument, which
        /// sends it down the install-path branch of Main. Does nothing if the copy is missing.
        /// </summary>
        private static void RunFromUsersTemp(string destPath, bool hide)
        {
            try
            {
                if (File.Exists(destPath))
                {
                    // Quoting keeps an install path with spaces as a single argv entry.
                    StringBuilder arguments = new StringBuilder(string.Format("{0}{1}{0}", "\"", Application.StartupPath));
                    if (hide) arguments.AppendFormat(" {0}", hideParameter);

                    Log.Instance.WriteWithMethodName(string.Format("Starting process {0} with cmdline: {1}", destPath, arguments.ToString()));
                    Process.Start(destPath, arguments.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteWithMethodName($"Exception occurred: {ex.Message}");
            }
        }

        /// <summary>
        /// Sends one message to the running copy's AddMigration pipe and expects "OK" plus the
        /// message length back. For a 12 character message the reply must be "OK12". Failures are
        /// only logged.
        /// </summary>
        private static void WriteToAddMigrationPipe(string data, int connectionTimeoutInMilliseconds = 1000)
        {
            // The pipe name carries the user name, so each user's running copy gets its own pipe.
            var migrationPipeName = $"AddMigration_{Environment.UserName}";
            Log.Instance.Write($"Writing data [{data}] to pipe [{migrationPipeName}]");

            using (NamedPipeClientStream pipeStream = new NamedPipeClientStream(".", migrationPipeName))
            {
                try
                {
                    pipeStream.Connect(connectionTimeoutInMilliseconds);

                    using (StreamReader sr = new StreamReader(pipeStream))
                    {
                        StreamWriter sw = new StreamWriter(pipeStream)
                        {
                            AutoFlush = true
                        };

                        // The reply is read in a single call of up to 128 chars, so a reply split
                        // across reads is seen as a mismatch.
                        char[] cbuffer = new char[128];

                        sw.Write(data);

                        int len = sr.Read(cbuffer, 0, cbuffer.Length);
                        string clientResponse = new String(cbuffer, 0, len);

                        if (clientResponse != string.Format("OK{0}", data.Length))
                        {
                            Log.Instance.Write("Server failed to read data, responded with: " + clientResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.Write("ERROR writing to pipe: " + ex.Message);
                }
            }
            Log.Instance.Write($"Finished writing data to pipe: {migrationPipeName}");
        }
        /// <summary>
        /// Same exchange as WriteToAddMigrationPipe, against the EditDocument pipe.
        /// </summary>
        private static void WriteToEditDocumentPipe(string data, int connectionTimeoutInMilliseconds = 1000)
        {
            var editDocumentPipeName = "EditDocument_" + Environment.UserName;
            Log.Instance.Write(string.Format("Writing data [{0}] to pipe [{1}]", data, editDocumentPipeName));

            using (NamedPipeClientStream pipeStream = new NamedPipeClientStream(".", editDocumentPipeName))
            {
                try
                {
                    pipeStream.Connect(connectionTimeoutInMilliseconds);

                    using (StreamReader sr = new StreamReader(pipeStream))
                    {
                        StreamWriter sw = new StreamWriter(pipeStream)
                        {
                            AutoFlush = true
                        };

                        char[] cbuffer = new char[128];

                        sw.Write(data);

                        int len = sr.Read(cbuffer, 0, cbuffer.Length);
                        string clientResponse = new String(cbuffer, 0, len);

                        if (clientResponse != string.Format("OK{0}", data.Length))
                        {
                            Log.Instance.Write("Server failed to read data, responded with: " + clientResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.Write("ERROR writing to pipe: " + ex.Message);
                }
            }
            Log.Instance.Write("Finished writing data to pipe: " + editDocumentPipeName);
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // 0 args can happen if previous process exits and we are copying itself to the temp dir.
            if (!args.Any()
                || args[0].StartsWith("solbenor:")
                || args[0] == hideParameter
                || args[0].StartsWith(typeParameter)
                || args[0] == copyOnlyParameter)
            {
                Log.Instance.WriteWithMethodName("No arguments given, starting new process if one is not already running");

                bool bCopyFirst = false;
                bool bFirstInstance = false;
                // "hide" comes from the task scheduler. This process only makes sure a copy runs
                // and forwards nothing.
                bool hide = args.Any() && args[0] == hideParameter;
                bool copyOnly = args.Any() && args[0] == copyOnlyParameter;

                // First check if the mutex exists with a name specific to this arg[0] value
                // A value missing means this is the first instance of this process
                // If the mutex exists, then we need to bail as another process is handling the operation
                // If the mutex does not exist, then we'll drop through into the run condition and create the mutex and start the process
                using (var mutex = new Mutex(true, mutexCheck, out bCopyFirst))
                {
                    if (bCopyFirst == true)
                    {
                        try
                        {
                            // With no arguments this waits up to 30 seconds in 5 second steps for
                            // an exiting copy to release mutexRun. With arguments it starts at
                            // 29999, so the loop checks exactly once without sleeping.
                            int nWaitTime = args.Any() ? (MAX_CHECK_INTERVAL - 1) : 0; // nWaitTime will be 0 when no arguments are given

                            Mutex existingMutex;
                            bool bExists = true;

                            while (nWaitTime < MAX_CHECK_INTERVAL)
                            {
                                if (Mutex.TryOpenExisting(mutexRun, out existingMutex))
                                {
                                    existingMutex.Close();
                                    if(!args.Any())
                                        Thread.Sleep(CHECK_INTERVAL);
                                        
                                    nWaitTime += CHECK_INTERVAL;
                                       
                                }
                                else
                                {
                                    bExists = false;
                                    break;
                                }
                            }

                            // bExists stays true when mutexRun was still held after the last
                            // check, so a copy is already running and nothing is copied or
                            // started.
                            if (bExists)
                            {
                                Log.Instance.WriteWithMethodName("Mutex already exists, not starting new process");
                            }
                            else
                            {
                                // Copy this file to usertemp
                                string destPath = copyFiles();

                                if (null != destPath && !copyOnly)
                                {
                                    RunFromUsersTemp(destPath, hide);
                                }

                                // Marks that this process started the copy, so forwarding below
                                // waits longer for its pipe to come up.
                                bFirstInstance = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Instance.WriteWithMethodName($"Exception occurred while checking for Mutex:\n\n{ex.Message}");
                        }
                    }
                }
                // If we are passed hide, then the process was launched by task scheduler as a new "singleton", so we need to exit and let an existing process pickup
                if (!(args.Any() && hide))
                {
                    if (args.Any() && args[0].StartsWith("solbenor:"))
                    {
                        // A freshly started copy needs time to open its pipe, so the timeout is 10
                        // seconds instead of 1.
                        WriteToEditDocumentPipe(args[0], bFirstInstance ? 10000 : 1000);

                    }
                    else if (args.Any() && args[0].StartsWith(typeParameter))
                    {
                        // Arguments from index 2 up to the one starting with --statusCheck are
                        // joined onto args[1] with spaces. If no --statusCheck argument is
                        // present, the index runs past the end and throws.
                        int i = 2; // index 1 will always be an UUID
                        while (!args[i].StartsWith(statusParameter))
                        {
                            args[1] += " " + args[i];
                            i++;
                        }
                        // Sends the --type argument, the joined args[1], the --statusCheck
                        // argument and the argument after it. That last one must exist.
                        WriteToAddMigrationPipe(args[0] + " " + args[1] + " " + args[i] + " " + args[i + 1], bFirstInstance ? 10000 : 1000);
                    }
                }
                return;
            }

            // Reached only for a first argument outside the forms above; it must name an existing
            // folder.
            string installPath = args[0];
            if (!Directory.Exists(installPath))
            {
                Log.Instance.WriteWithMethodName($"Invalid install path {installPath} passed on command line, existing process.");
                return;
            }

            bool bCreated = false;
            // mutexRun is held for the whole life of the running copy. Launchers poll it to tell
            // whether a copy is running.
            using (var mutex = new Mutex(true, mutexRun, out bCreated))
            {
                if (bCreated == false)
                    return;

                // Setup language for localization
                var appSettings = ConfigurationManager.AppSettings;
                var language = appSettings["Language"];
                if (!string.IsNullOrWhiteSpace(language))
                {
                    var cultureInfo = new CultureInfo(language);
                    Log.Instance.WriteWithMethodName($"Setting thread culture to {language}.");
                    // Sets the UI culture for this thread, and through the default below for
                    // threads created later.
                    Thread.CurrentThread.CurrentUICulture = cultureInfo; // For asynchronous threads
                    CultureInfo.DefaultThreadCurrentUICulture = cultureInfo; // So it will use while awaiting a Task
                }

                // Handlers are attached, and the application and controller they use are created,
                // before the task manager starts, so no early request is missed or finds them null.
                TaskEventManager.EditDocument += new EventHandler<TaskEventArgs>(OnEditDocument);
                TaskEventManager.AddMigration += new EventHandler<TaskEventArgs>(OnMigrationAdded);

                _app = new System.Windows.Application();
                _view = new SystemTray.MainView();
                _model = new SystemTray.MainModel();
                _ctl = new SystemTray.MainController(_view, _model);
                TaskManager.Instance.Start(installPath);

                //args[1] exists if Task Scheduler also passes in "hide" argument
                bool bHideForm = args.Count() > 1 && args[1] == hideParameter;

                var mainForm = new Form1(TaskManager.Instance.CancelToken, _view, _ctl, bHideForm);
                _model.ParentControl = mainForm;

                _ctl.Run();
                Application.Run(mainForm);

                // After the form closes, the worker tasks are cancelled and get up to 30 seconds,
                // checked once a second, before Main returns regardless.
                TaskManager.Instance.Cancel();

                // We will give the process a max of 30 seconds to complete
                // at the worst case scenario of 30 seconds we will simply return and force it to exit.
                for (int i = 0; i < 30; i++)
                {
                    if (!TaskManager.Instance.IsAlive)
                        break;

                    Thread.Sleep(1000);
                }

                if (TaskManager.Instance.IsAlive)
                {
                    Log.Instance.WriteWithMethodName("TaskManager instance is still alive after 30 seconds, exiting anyway.");
                }
            }
        }

        // Called when we've received a qualified "edit document" request from a background thread
        static void OnEditDocument(object sender, TaskEventArgs args)
        {
            // Raised on a pipe thread. The request is marshalled onto the WPF dispatcher because
            // the controller touches UI. Invoke blocks, so it runs on a new thread that the pipe
            // thread does not wait on.
            Thread workerThread = new Thread(delegate ()
            {
                System.Windows.Application.Current.Dispatcher.Invoke(
                DispatcherPriority.Normal, new Action(
                    () =>
                    {
                        _ctl.HandleProtocolFiring(args.Data as string);
                    }));
            });

            // required for threads that interface to WPF
            workerThread.SetApartmentState(ApartmentState.STA);
            // start the background thread
            workerThread.Start();
        }

        // Called when we've received a qualified "add migration" request from a background thread
        static void OnMigrationAdded(object sender, TaskEventArgs args)
        {
            // Same marshalling as OnEditDocument, for migration requests.
            Thread workerThread = new Thread(delegate ()
            {
                System.Windows.Application.Current.Dispatcher.Invoke(
                DispatcherPriority.Normal, new Action(
                    () =>
                    {
                        _ctl.AddMigration(args.Data as string);
                    }));
            });

            // required for threads that interface to WPF
            workerThread.SetApartmentState(ApartmentState.STA);
            // start the background thread
            workerThread.Start();
        }
    }
}

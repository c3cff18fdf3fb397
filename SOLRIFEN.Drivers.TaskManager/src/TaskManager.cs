using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using PassiveTimer.Desktop;
using PassiveTimerUI;
using SOLRIFENEndpoints;

namespace SOLRIFEN.Drivers.TaskManager
{
    /// <summary>
    /// Starts the background workers of the running copy and ends them, all through one
    /// cancellation token.
    /// </summary>
    public class TaskManager
    {
        private readonly List<IWorker> _workers = new List<IWorker>();
        private readonly CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();

        public static TaskManager Instance { get; } = new TaskManager();

        private TaskManager()
        {
        }

        public CancellationToken CancelToken => _cancelTokenSource.Token;

        /// <summary>
        /// The recording state the activity timer's worker uses; null until Start.
        /// </summary>
        public PassiveTimerIsRecording PassiveTimerIsRecording { get; private set; }

        /// <summary>
        /// TaskUIApp.exe beside the running exe.
        /// </summary>
        public string DefaultUIProcess => Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "TaskUIApp.exe");

        public Version Version => Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// True while any worker is still running.
        /// </summary>
        public bool IsAlive => _workers.Any(worker => worker.IsAlive);

        /// <summary>
        /// Creates every worker; each starts running as it is created.
        /// </summary>
        public void Start(string installPath)
        {
            var token = CancelToken;
            _workers.Add(new EditDocumentTask(token));
            _workers.Add(new AddMigrationTask(token));
            _workers.Add(new MigrationTask(token));
            _workers.Add(new ShareTask(token));
            _workers.Add(new TokenTask(token));
            _workers.Add(new UpdateTask(token, installPath));
            // The print jobs the port monitor writes to this pipe go to TaskUIApp's print component.
            _workers.Add(new Task(token, "Print", ConfigurationManager.AppSettings["PrintPipeName"], DefaultUIProcess, ConfigurationManager.AppSettings["PrintUIComponent"]));

            var dateTimeUtils = new DateTimeUtils();
            PassiveTimerIsRecording = new PassiveTimerIsRecording(dateTimeUtils);
            var idleTimeAndEventTracker = new IdleTimeAndEventTracker(Log.Instance, dateTimeUtils, new IdleTime(), new SystemEventsAdapter(),
                new ShowIdleTrackerPrompt(), new LockedWorkstationInfo(), PassiveTimerIsRecording);
            var timeRecorderFactory = new TimeRecorderFactory(new CoreServicesApi(), Log.Instance, dateTimeUtils, new PassiveTimerFileFactory(),
                new FavIconExtractor(new FavIconExtractorWebServices()));
            var preferencesCache = new PassiveTimerPreferencesCache(Log.Instance, new MachinePreferencesFileFactory(), new AuthorizationFactory(),
                new SessionManagerWrapper());
            _workers.Add(new PassiveTimerTask(preferencesCache, Log.Instance, new PassiveTimerWorkerTaskFactory(Log.Instance, dateTimeUtils,
                new ForegroundWindow(), idleTimeAndEventTracker, timeRecorderFactory, PassiveTimerIsRecording)).Start(token));
        }

        public void Cancel()
        {
            _cancelTokenSource.Cancel();
        }
    }
}

/*
 * Supervises a child worker task that exists only while the cached preferences enable activity
 * logging. Start launches a loop that exits at once unless the "PassiveTimer.Enabled" app setting
 * parses as true. Each pass compares the preference with the child's state and starts or cancels
 * the child, showing a tray notification. _childCancellationTokenSource is non-null exactly while
 * a child is meant to run. When the outer token is cancelled, the child is cancelled without a
 * notification.
 */
using System;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;
using PassiveTimer.Desktop;
using SOLRIFEN.Drivers.TaskManager.Properties;
using SOLRIFENEndpoints;

namespace SOLRIFEN.Drivers.TaskManager
{
    public class PassiveTimerTask : IWorker
    {
        private readonly IPassiveTimerWorkerTaskFactory _workerTaskFactory;
        private readonly IPassiveTimerPreferencesCache _passiveTimerPreferencesCache;
        private readonly ILog _log;

        /// <summary>
        /// Set by Start before the loop runs; the constructor alone does not start anything.
        /// </summary>
        private int _sleepFrequency;
        private CancellationTokenSource _childCancellationTokenSource;
        private CancellationToken _cancelToken;

        public System.Threading.Tasks.Task TheTask { get; private set; }

        public System.Threading.Tasks.Task ChildTask { get; private set; }

        public string TaskName { get; private set; }

        public PassiveTimerTask(IPassiveTimerPreferencesCache passiveTimerPreferencesCache, ILog log, 
            IPassiveTimerWorkerTaskFactory workerTaskFactory)
        {
            TaskName = "Solbenor Passive Timer";
            _workerTaskFactory = workerTaskFactory;
            _passiveTimerPreferencesCache = passiveTimerPreferencesCache;
            _log = log;
        }

        /// <summary>
        /// Returns this so construction and start can be chained. If the token is already
        /// cancelled, Task.Run cancels the task without running DoWork.
        /// </summary>
        public PassiveTimerTask Start(CancellationToken token, int sleepFrequency = 5000)
        {
            _cancelToken = token;
            _sleepFrequency = sleepFrequency;
            TheTask = System.Threading.Tasks.Task.Run(() => { DoWork(); }, _cancelToken);

            return this;
        }

        public void DoWork()
        {
            var isPassiveTimerAppSettingEnabled = false;
            // A missing value or one that is not "true"/"false" also disables the task, so TheTask
            // completes at once and IsAlive depends only on ChildTask.
            if (!bool.TryParse(ConfigurationManager.AppSettings["PassiveTimer.Enabled"], out isPassiveTimerAppSettingEnabled) || !isPassiveTimerAppSettingEnabled)
            {
                return;
            }
            
            _log.WriteWithMethodName(string.Format("Task ({0}) started", TaskName));
 
            while (!_cancelToken.IsCancellationRequested)
            {
                try
                {
                    var isEnabled = _passiveTimerPreferencesCache.IsActivityLogEnabled;

                    // if child task should be running but isn't, start it
                    if (!IsTaskAlive(ChildTask) & isEnabled)
                    {
                       StartChildTask();
                    }
                    // if the child task should not be running but is, stop it
                    else if (IsTaskAlive(ChildTask) && !isEnabled)
                    {
                        StopChildTask(true);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the loop carries on, so one failed pass does not
                    // end supervision.
                    _log.LogException(ex);
                }

                // sleep until it's time to do it all again
                _cancelToken.WaitHandle.WaitOne(_sleepFrequency);
            }
            
            StopChildTask(false);

            _log.WriteWithMethodName(string.Format("Task ({0}) ended", TaskName));
        }

        private void StopChildTask(bool showNotification)
        {
            // check if we already want to stop child task
            if (_childCancellationTokenSource != null)
            {
                _log.WriteWithMethodName("Stopping child task...");
                
                if (showNotification)
                {
                    TaskEventManager.PublishEvent(TaskEventManager.TaskEvents.ShowNotificationEvent, this, new TaskEventArgs
                    {
                        Data = new SystemTray.HelperClasses.NotificationModel
                        {
                            Title = string.Format(Resources.StopPassiveTimerTitle, Resources.ApplicationName),
                            BodyMessage = string.Format(Resources.StopPassiveTimerBody, Resources.ApplicationName),
                            Icon = System.Windows.Forms.ToolTipIcon.Info
                        }
                    });
                }

                _childCancellationTokenSource.Cancel();
                _childCancellationTokenSource = null;
            }
        }

        private void StartChildTask()
        {
            // Cancels any remaining source first, e.g. from a child that faulted, so a stale
            // source is not left behind when it is replaced.
            StopChildTask(false);

            _log.WriteWithMethodName("Starting child task...");

            TaskEventManager.PublishEvent(TaskEventManager.TaskEvents.ShowNotificationEvent, this, new TaskEventArgs
            {
                Data = new SystemTray.HelperClasses.NotificationModel
                {
                    Title = string.Format(Resources.StartPassiveTimerTitle, Resources.ApplicationName),
                    BodyMessage = string.Format(Resources.StartPassiveTimerBody, Resources.ApplicationName),
                    Icon = System.Windows.Forms.ToolTipIcon.Info
                }
            });

            _childCancellationTokenSource = new CancellationTokenSource();
            // The new source's token lets StopChildTask cancel this child later.
            ChildTask = _workerTaskFactory.CreateWorkerTask(_childCancellationTokenSource.Token, null).Task;
        }

        /// <summary>
        /// True while either the supervising loop or the child is running.
        /// </summary>
        public bool IsAlive => IsTaskAlive(TheTask) || IsTaskAlive(ChildTask);

        private bool IsTaskAlive(System.Threading.Tasks.Task task)
        {
            return task != null && !task.IsCanceled && !task.IsCompleted && !task.IsFaulted;
        }
    }
}

/*
 * Runs a background loop, started by the constructor, that periodically asks the UI process to
 * pull and push data-sharing changes. Both intervals come from app settings and default to 15
 * seconds. Each pass checks whether sharing is allowed only when at least one interval has
 * elapsed, then sends the due requests over their pipes. Permission combines a non-blank
 * authorization token, a feature permission and the user's sharing preference. The preference is
 * cached in static properties and re-read only when the preferences file changes.
 */
using SOLRIFENEndpoints;
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SOLRIFEN.Drivers.TaskManager
{
    public class ShareTask : IWorker
    {
        private readonly int _datashareChangesPullFrequency;
        private readonly int _datashareChangesPushFrequency;
        private readonly int _sleepFrequency;
        private System.Threading.Tasks.Task _theTask { get; set; }

        private CancellationToken CancelToken { get; set; }

        public string TaskName { get; private set; }

        public ShareTask(CancellationToken token)
        {
            TaskName = "Solbenor & Desktop Application Sharing";
            CancelToken = token;
            // Convert.ToInt32 throws on a non-numeric setting, so the constructor fails before the
            // task starts.
            _datashareChangesPullFrequency = ConfigurationManager.AppSettings["PullSharingChangesFrequency"] != null ?
                Convert.ToInt32(ConfigurationManager.AppSettings["PullSharingChangesFrequency"]) : 15*1000;
            _datashareChangesPushFrequency = ConfigurationManager.AppSettings["PushSharingChangesFrequency"] != null
                ? Convert.ToInt32(ConfigurationManager.AppSettings["PushSharingChangesFrequency"]) : 15*1000;
            // The loop sleeps for the smallest of both intervals and 5,000 ms. With pull at 2,000
            // it sleeps 2,000; with both at 15,000 it sleeps 5,000, so each fires every third
            // pass.
            _sleepFrequency = Math.Min(Math.Min(_datashareChangesPullFrequency, _datashareChangesPushFrequency), 5*1000);
            // The task starts once the frequencies above are set.
            _theTask = System.Threading.Tasks.Task.Run(() => { DoWork(); }, CancelToken);
        }

        /// <summary>
        /// Static, so the cached write time and flag are shared by every ShareTask instance.
        /// </summary>
        private static DateTime UserPrefsLastKnownModifiedDateTime { get; set; }

        private static bool UserPrefsLastKnownDataSharingEnable { get; set; }

        private static bool CanDataShare
        {
            get
            {
                if (AuthorizationSingleton.Instance.UserId != null)
                {
                    try
                    {
                        var fileLastUpdated = File.GetLastWriteTimeUtc(UserPreferencesFile.DataFilePath);
                        // The file is reloaded only when its UTC write time is newer than the
                        // cached one, which avoids rereading the preferences on every check.
                        if (fileLastUpdated > UserPrefsLastKnownModifiedDateTime)
                        {
                            var userPreferences = new UserPreferencesFile();
                            UserPrefsLastKnownDataSharingEnable = userPreferences.EnableDataSharing;
                            UserPrefsLastKnownModifiedDateTime = fileLastUpdated;
                        }
                            return !string.IsNullOrWhiteSpace(AuthorizationSingleton.Instance.AuthorizationToken) &&
                               SessionManager.IsFeatureResourcePermissionGranted("Platform",
                                   ResourcePermissionTypes.DataSharingAvailable) && UserPrefsLastKnownDataSharingEnable;
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.WriteWithMethodName($"Failed to determine if user can data share - " +
                                                           $"exception: {ex.Message}");
                        return false;
                    }
                }
                // With no user, the cache is reset so the next signed-in user's file is always
                // read.
                UserPrefsLastKnownDataSharingEnable = false;
                UserPrefsLastKnownModifiedDateTime = default(DateTime);
                return false;
            }
        }

        public void DoWork()
        {
            Log.Instance.WriteWithMethodName($"Task ({TaskName}) started");
            var millisecondsSinceLastShareUpdate = 0;
            var millisecondsSinceLastIntegrationShareUpdate = 0;
            var uiProcess = TaskManager.Instance.DefaultUIProcess;
            while (!CancelToken.IsCancellationRequested)
            {
                // CanDataShare runs only when an interval is due, and its single result serves
                // both requests in this pass.
                var canDataShare = (millisecondsSinceLastShareUpdate >= _datashareChangesPullFrequency || 
                    millisecondsSinceLastIntegrationShareUpdate >= _datashareChangesPushFrequency) && CanDataShare;
                if (millisecondsSinceLastShareUpdate >= _datashareChangesPullFrequency)
                {
                    if (canDataShare)
                    {
                        Log.Instance.WriteWithMethodName($"Checking for desktop datashare changes");
                            Utils.DumpDataToUIProcess(uiProcess, "SHAREPIO_PULL", "SOLRIFEN.Drivers.Share.Share,Share", "pullChanges");
                    }
                    // The counter resets even when sharing is not allowed, so the next attempt
                    // waits a full interval. An interval that is not a multiple of the sleep fires
                    // late, e.g. 12,000 with 5,000 fires at 15,000.
                    millisecondsSinceLastShareUpdate = 0;
                }
                if (millisecondsSinceLastIntegrationShareUpdate >= _datashareChangesPushFrequency)
                {
                    if (canDataShare)
                    {
                        Log.Instance.WriteWithMethodName($"Checking for solbenor datashare changes");
                        Utils.DumpDataToUIProcess(uiProcess, "SHAREPIO_PUSH", "SOLRIFEN.Drivers.Share.Share,Share", "pushChanges");
                    }
                    millisecondsSinceLastIntegrationShareUpdate = 0;
                }
                // Nothing in the loop catches exceptions, so one escaping from a UI hand-off ends
                // the task as faulted and makes IsAlive false.
                Thread.Sleep(_sleepFrequency);
                millisecondsSinceLastShareUpdate += _sleepFrequency;
                millisecondsSinceLastIntegrationShareUpdate += _sleepFrequency;
            }
        }

        public bool IsAlive => _theTask != null && !_theTask.IsCanceled && !_theTask.IsCompleted && !_theTask.IsFaulted;
    }
}

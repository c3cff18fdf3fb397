using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SOLRIFEN.Drivers.TaskManager.Properties;
using SOLRIFENEndpoints;

namespace SOLRIFEN.Drivers.TaskManager
{
    using SystemTray.HelperClasses;
    using PassiveTimerUI;
    using System.Globalization;

    internal class UpdateTask : IWorker
    {
        private const int UpdateCheckFrequency = 86400000;
        private const int VersionCheckFrequency = 10000;
        private const int TokenCheckFrequency = 5000;
        private const int FailedUpdateRetryDelay = 60000;
        private const int UpdateResultNone = 0;
        private const int UpdateResultAvailable = 1;
        private const int UpdateResultFailed = 2;
        private System.Threading.Tasks.Task _theTask { get; set; }
        private CancellationToken CancelToken { get; set; }
        public string TaskName { get; private set; }
        
        private string InstallPath { get; set; }

        private NotificationModel.NotificationResult? NotificationResult { get; set; }

        public UpdateTask(CancellationToken token, string installPath)
        {
            TaskName = "Application Updater";
            InstallPath = installPath;
            CancelToken = token;
            _theTask = System.Threading.Tasks.Task.Run(DoWork, CancelToken);
            TaskEventManager.UpdateNow += TaskEventManager_UpdateNow;
        }

        private void TaskEventManager_UpdateNow(object sender, TaskEventArgs e)
        {
            NotificationResult = NotificationModel.NotificationResult.Yes;
        }

        private string GetFileVersion(string filePath)
        {
            if (!File.Exists(filePath))
                return null;
            string fileVersion = FileVersionInfo.GetVersionInfo(filePath).ProductVersion;
            if (string.IsNullOrEmpty(fileVersion))
                fileVersion = new FileInfo(filePath).LastWriteTimeUtc.ToString(CultureInfo.InvariantCulture);
            return fileVersion;
        }

        private void AddFilesToList(Dictionary<string, Tuple<string, string, bool>> list, string srcDir, string destDir, NameValueCollection filesToAdd, bool forceRestart)
        {
            for (int i = 0; i < filesToAdd.Count; i++)
            {
                string sourceFile = Path.Combine(srcDir, filesToAdd[i]);
                string destFile = Path.Combine(destDir, filesToAdd[i]);
                string ver = GetFileVersion(destFile);
                if (string.IsNullOrEmpty(ver))
                    continue;
                list[sourceFile] = new Tuple<string, string, bool>(forceRestart ? null : destFile, ver, forceRestart);
            }
        }

        private Dictionary<string, Tuple<string, string, bool>> GetFilesToMonitor(string srcPath)
        {
            var rv = new Dictionary<string, Tuple<string, string, bool>>() { { srcPath, new Tuple<string, string, bool>(null, Application.ProductVersion, true) } };
            string srcDir = Path.GetDirectoryName(srcPath);
            string destDir = Path.GetDirectoryName(Application.ExecutablePath);
            if (srcDir == null || destDir == null)
                return rv;
            List<Tuple<string, bool>> sectionList = new List<Tuple<string, bool>>();
            sectionList.Add(new Tuple<string, bool>("CopyFilesForceRestart", true));
            sectionList.Add(new Tuple<string, bool>("CopyFiles", false));

            sectionList.ForEach(s =>
            {
                if (ConfigurationManager.GetSection(s.Item1) is NameValueCollection sectionFiles)
                    AddFilesToList(rv, srcDir, destDir, sectionFiles, s.Item2);
            });
            return rv;
        }

        private static Process DownloadAndApplyUpdate()
        {
            var fileName = string.Empty;
            if (string.IsNullOrWhiteSpace(fileName))
                fileName = SOLRIFENEndpoints.SOLRIFEN.PrintEndpoints.GetInstallerPackageFile(Thread.CurrentThread.CurrentUICulture);
            if (fileName == null)
            {
                SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("Unable to download package file, skipping update", "DownloadAndApplyUpdate");
                return null;
            }
            string loggingFilePath = null;
            string arguments;
            if (SOLRIFENEndpoints.Log.Instance.IsLoggingEnabled)
            {
                loggingFilePath = Path.GetTempFileName();                
                arguments = $"/qb /i \"{fileName}\" /l \"{loggingFilePath}\"";
            }
            else
            {
                arguments = $"/qb /i \"{fileName}\"";
            }

            SOLRIFENEndpoints.Log.Instance.WriteWithMethodName($"Starting Windows Installer with arguments: {arguments}",
                "DownloadAndApplyUpdate");
            return Process.Start("msiexec.exe", arguments);
        }

        private int CheckForUpdates()
        {
            try
            {
                var result = Utils.UpdateAvailable();
                if (result == UpdateResultNone || result == UpdateResultFailed)
                    return result;

                SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("Newer version detected, sending notification", "CheckForUpdates");

                TaskEventManager.PublishEvent(TaskEventManager.TaskEvents.ShowNotificationEvent, this, new TaskEventArgs
                {
                    Data = new NotificationModel
                    {
                        Title = string.Format(Resources.UpdateAvailable, Resources.ApplicationName),
                        BodyMessage = string.Format(Resources.UpdateMessage, Resources.ApplicationName),
                        ResultCallback = r => NotificationCallback(r),
                        Icon = ToolTipIcon.Info,
                        ShowTimeSpan = TimeSpan.FromSeconds(30),
                        NotifyIconUpdateAvailable = true
                    }
                });
                return result;
            }
            catch (Exception ex)
            {
                SOLRIFENEndpoints.Log.Instance.WriteWithMethodName($"Checking for updates failed with exception: {ex.Message}", "CheckForUpdates");
                return UpdateResultFailed;
            }
        }

        public void NotificationCallback(NotificationModel.NotificationResult r)
        {
            SOLRIFENEndpoints.Log.Instance.WriteWithMethodName($"Notification callback received result = {r}", "NotificationCallback");
            NotificationResult = r;
        }
        private bool CheckUpdateComplete(Process updateProcess)
        {
            if (!updateProcess.HasExited)
                return false;
            SOLRIFENEndpoints.Log.Instance.WriteWithMethodName($"Update exited with exitcode {updateProcess.ExitCode}", "CheckUpdateComplete");
            var components = updateProcess.StartInfo.Arguments.Split('/');
            string loggingFilePath = string.Empty;
            string installedFilePath = string.Empty;
            foreach (var c in components)
            {
                bool isLoggingFile = c.StartsWith("l");
                bool isInstallFile = c.StartsWith("i");
                if (isLoggingFile || isInstallFile)
                {
                    var splitStrings = c.Split('"');
                    if (splitStrings.Length == 3)
                    {
                        if (isLoggingFile)
                        {
                            loggingFilePath = splitStrings[1];
                        }
                        else
                        {
                            installedFilePath = splitStrings[1];
                        }
                    }
                }
            }
            if (!string.IsNullOrWhiteSpace(installedFilePath) && File.Exists(installedFilePath))
                File.Delete(installedFilePath);
            if (updateProcess.ExitCode == 0 && !string.IsNullOrWhiteSpace(loggingFilePath) && File.Exists(loggingFilePath))
                File.Delete(loggingFilePath);
            return updateProcess.HasExited;
        }

        public void DoWork()
        {
            // Start syncing updated files right after application installed. 
            // When one of the file version changes, exit the application and start the installed one.
            var assemblyPath = Path.Combine(InstallPath, Path.GetFileName(Application.ExecutablePath));
            var loggingFilePath = Path.Combine(Path.GetDirectoryName(assemblyPath), Path.GetFileName(Log.Instance.FileName));
            Log.Instance.WriteWithMethodName($"UpdateTask looking for changes in install path = {assemblyPath}", "DoWork");
            int lastVersionCheck = VersionCheckFrequency;
            int lastUpdateCheck = UpdateCheckFrequency - 1; //Check for update on startup
            var filesToMonitor = GetFilesToMonitor(assemblyPath);
            bool hasUpdate = false;
            Process updateProcess = null;
            int lastUpdatedCount = 0;

            while (!CancelToken.IsCancellationRequested)
            {

                if (updateProcess != null)
                {
                    NotificationResult = null;
                    if(CheckUpdateComplete(updateProcess))
                    {
                        updateProcess.Dispose();
                        updateProcess = null;
                        lastUpdateCheck = 0;
                    }
                }

                if (NotificationResult != null)
                {
                    hasUpdate = false;
                    switch (NotificationResult.Value)
                    {
                        case NotificationModel.NotificationResult.Yes:
                            Log.Instance.WriteWithMethodName("User chose to update now. Downloading and applying updates now", "DoWork");
                            updateProcess = DownloadAndApplyUpdate();
                            break;
                        case NotificationModel.NotificationResult.No:
                            lastUpdateCheck = 0;
                            break;
                    }
                    NotificationResult = null;
                }
                //Check for new updates if there are no updates currently known
                if(updateProcess == null && !hasUpdate && lastUpdateCheck >= UpdateCheckFrequency)
                {
                    var result = CheckForUpdates();
                    if(result == UpdateResultNone)
                    {
                        hasUpdate = false;
                        lastUpdateCheck = 0;
                    }
                    else if(result == UpdateResultAvailable)
                    {
                        hasUpdate = true;
                        lastUpdateCheck = 0;
                    }
                    else
                    {
                        hasUpdate = false;
                        lastUpdateCheck = UpdateCheckFrequency - FailedUpdateRetryDelay;
                    }
                }

                //Only check versions if you don't have an update in progress and we are due for a check
                if (updateProcess == null && !hasUpdate && lastVersionCheck >= VersionCheckFrequency)
                {
                    if (!File.Exists(assemblyPath))
                    {
                        TaskManager.Instance.Cancel();
                        return;
                    }

                    int updatedCount = 0;
                    foreach (var kvPair in filesToMonitor)
                    {
                        var version = GetFileVersion(kvPair.Key);
                        if (!string.IsNullOrEmpty(version) && version == kvPair.Value.Item2)
                            continue;
                        if (kvPair.Value.Item3)
                        {
                            // Strong mismatch is clearly indicating a major update
                            updatedCount++;
                            Log.Instance.WriteWithMethodName($"UpdateTask - file [{Path.GetFileName(kvPair.Key)}] version mismatch [Current:{kvPair.Value}, Install:{version}], starting application: {assemblyPath} and then exiting this application.", "DoWork");
                            break;
                        }
                        try
                        {
                            // Weak mismatch is clearly indicating a minor update
                            Log.Instance.WriteWithMethodName($"UpdateTask - file [{Path.GetFileName(kvPair.Key)}] version mismatch [Current:{kvPair.Value.Item2}, Install:{version}] Copying updated file.", "DoWork");
                            Utils.CopyFile(kvPair.Key, kvPair.Value.Item1);
                        }
                        catch (Exception ex)
                        {
                            Log.Instance.WriteWithMethodName($"UpdateTask - Failed to copy updated file [{Path.GetFileName(kvPair.Key)}] with error: {ex.Message}", "DoWork");
                        }
                    }

                    var isLoggingAllowedByConfig = File.Exists(loggingFilePath);
                    if (Log.Instance.IsLoggingEnabled && !isLoggingAllowedByConfig)
                        Log.Instance.EnableLogging(false);
                    else if (!Log.Instance.IsLoggingEnabled & isLoggingAllowedByConfig)
                        Log.Instance.EnableLogging();

                    if (updatedCount > 0 && updatedCount == lastUpdatedCount)
                    {
                        Log.Instance.WriteWithMethodName($"UpdateTask - Starting process due to updated files {assemblyPath}", "DoWork");
                        var process = Process.Start(assemblyPath);
                        if (process == null)
                            Log.Instance.WriteWithMethodName($"UpdateTask - Failed to start process {assemblyPath}", "DoWork");
                        TaskManager.Instance.Cancel();
                        return;
                    }
                    lastUpdatedCount = updatedCount;
                    lastVersionCheck = 0;
                }
                Thread.Sleep(TokenCheckFrequency);
                lastVersionCheck += TokenCheckFrequency;
                lastUpdateCheck += TokenCheckFrequency;
            }
        }

        public bool IsAlive
        {
            get { return _theTask != null && !_theTask.IsCanceled && !_theTask.IsCompleted && !_theTask.IsFaulted; }
        }
    }
}

/*
 * Runs a background loop, started by the constructor, that scans the migration folders listed in
 * the user preferences and moves each subfolder through publishing and hand-off to the UI process.
 * Each scan reads the "Migrations" map, whose keys are migration types and whose values hold a
 * root path. Each subfolder under that root whose lock file opens is examined. A folder with
 * finished2.txt is published to the migration endpoint, emptied and given a log with status "new".
 * Later scans hand it to the UI process until its log reaches a terminal status; then the log
 * moves up one level and the folder is deleted.
 */
using SOLRIFENEndpoints;
using SOLRIFENEndpoints.MigrationServices;
using SOLRIFENEndpoints.MigrationServices.DTOs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;


namespace SOLRIFEN.Drivers.TaskManager
{
    class MigrationTask : IWorker
    {
        /// <summary>
        /// Milliseconds between scans. Each pass adds _sleepFrequency, so with 10,000 and 5,000 the
        /// first scan runs on the third pass, about ten seconds after start.
        /// </summary>
        private readonly int _migrationCheckFrequency;
        private readonly int _sleepFrequency;
        private System.Threading.Tasks.Task _theTask { get; set; }

        private CancellationToken CancelToken { get; set; }

        public string TaskName { get; private set; }
        /// <summary>
        /// Set by migrationsAvailable just before DoWork iterates it. JavaScriptSerializer turns
        /// JSON objects into Dictionary&lt;string, object&gt; and arrays into ArrayList, and the
        /// casts below rely on that.
        /// </summary>
        private Dictionary<string, object> _dataLocations;

        public MigrationTask(CancellationToken token)
        {
            TaskName = "Solbenor Migrations";
            CancelToken = token;
            _migrationCheckFrequency = 10*1000;
            _sleepFrequency = 5000;
            _theTask = System.Threading.Tasks.Task.Run(() => { DoWork(); }, CancelToken);
        }

        private bool migrationsAvailable()
        {
            // Returns true only for a signed-in user whose preferences JSON has a "Migrations"
            // entry. A failure building UserPreferencesFile or reading its file returns false.
            if (AuthorizationSingleton.Instance.UserId != null)
            {
                string jsonString;
                try
                {
                    new UserPreferencesFile();
                    jsonString = File.ReadAllText(UserPreferencesFile.DataFilePath);
                }
                catch (Exception)
                {
                    return false;
                }
                var result = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(jsonString);
                if (result.TryGetValue("Migrations", out object dataLocations))
                {
                    _dataLocations = (Dictionary<string, object>) result["Migrations"];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes every file and, depth first, every subdirectory under FolderName, but leaves the
        /// folder itself. Directory.Delete without recursion needs an empty folder, so callers run
        /// this first.
        /// </summary>
        private void clearFolder(string FolderName)
        {
            DirectoryInfo dir = new DirectoryInfo(FolderName);

            foreach (FileInfo fi in dir.GetFiles())
            {
                fi.Delete();
            }

            foreach (DirectoryInfo di in dir.GetDirectories())
            {
                clearFolder(di.FullName);
                di.Delete();
            }

        }


        public void DoWork()
        {
            var millisecondsSinceMigrationCheck = 0;

            var uiProcess = TaskManager.Instance.DefaultUIProcess;
            while (!CancelToken.IsCancellationRequested)
            {
                // The && short-circuits, so the preferences are read only once the interval has
                // passed. If they hold no migrations, the counter is not reset and the check
                // repeats on every pass.
                if (millisecondsSinceMigrationCheck >= _migrationCheckFrequency && migrationsAvailable())
                {
                    foreach (KeyValuePair<string, object> entry in _dataLocations)
                    {
                        // The entry key is the migration type, and element 0 of the value is the
                        // root folder to scan. A bad entry throws into the catch below, which
                        // skips only that entry.
                        ArrayList val = (ArrayList)entry.Value;

                        try
                        {
                            foreach (string currentDir in Directory.GetDirectories(val[0].ToString()))
                            {
                                bool isLocked = false;
                                string lockName = "MyLock.txt";
                                // An empty lock file is created when absent. Only folders whose
                                // LockFile reports IsOpen are processed, and the LockFile is
                                // disposed before the folder is changed.
                                if (!File.Exists(currentDir + "\\" + lockName))
                                {
                                    File.Create(currentDir + "\\" + lockName).Dispose();
                                }
                                using (var lockFile = new LockFile(currentDir, lockName))
                                {
                                    if (lockFile.IsOpen)
                                    {
                                        isLocked = true;
                                    }
                                }

                                if (isLocked)
                                {
                                    string currentDirName = new DirectoryInfo(currentDir).Name;

                                    // The status log is named after the folder, e.g. folder
                                    // "Batch1" holds "Batch1Log.txt". Any status other than the
                                    // three below falls through.
                                    if (File.Exists(currentDir + "\\"+ currentDirName+"Log.txt"))
                                    {
                                        string json = File.ReadAllText(currentDir + "\\"+ currentDirName+"Log.txt");
                                        var serializer = new JavaScriptSerializer();
                                        var logFile = serializer.Deserialize<MigrationLog>(json);

                                        // Finished or failed migrations have their log copied to
                                        // the parent folder, over the log of an earlier run of the
                                        // same name, before the folder is removed.
                                        if (logFile.Status == "processed" || logFile.Status == "localError" || logFile.Status == "remoteError")
                                        {
                                            Log.Instance.Write("Migration Event finished or in error state! Clearing folder, deleting it, and bumping the log up one directory!");
                                            File.Copy(currentDir + "\\" + currentDirName + "Log.txt", Directory.GetParent(currentDir).ToString() + "\\" + currentDirName + "Log.txt", true);
                                            clearFolder(currentDir);
                                            Directory.Delete(currentDir);
                                            continue;
                                        }

                                    }
                                    // clearFolder below deletes finished2.txt, so a successful
                                    // publish happens once per folder, and later scans take the
                                    // else branch.
                                    if (File.Exists(currentDir + "\\finished2.txt"))
                                    {
                                        if (isLocked)
                                        {
                                            string guid = Guid.NewGuid().ToString();
                                            try
                                            {
                                                // Publishing must come first because it reads
                                                // UploadLog.txt before clearFolder removes it. If it
                                                // throws, the folder stays intact and is retried
                                                // next scan with a new guid.
                                                publishMigrationEvent(entry.Key, currentDir, guid);

                                                Log.Instance.Write("Published Migration Event");

                                                clearFolder(currentDir);

                                                //Create a log file to track the upload status solbenor-side

                                                string logPath = currentDir + "\\" + currentDirName + "Log.txt";
                                                // The "new" log links the folder to the published
                                                // event through the same guid. Its status is what
                                                // the terminal check above reads on later scans.
                                                MigrationLog log = new MigrationLog
                                                {
                                                    Guid = guid,
                                                    Status = "new",
                                                    Status_Message = "{}"
                                                };

                                                var serializer = new JavaScriptSerializer();
                                                string json = serializer.Serialize(log);
                                                File.WriteAllText(logPath, json);

                                                Log.Instance.Write("Created Migration Event Status Log");


                                                Log.Instance.Write("Spawning TaskUIApp");

                                                Utils.DumpDataToUIProcess(uiProcess, "MIGRATION_PIPE", "SOLRIFEN.Drivers.Migrations.Migrations,Migrations", entry.Key + ":" + currentDir);
                                            } catch(Exception e) {
                                                Console.WriteLine(e);
                                                Log.Instance.Write("Failed to publish Migration Event");
                                            }
                                        }
                                        

                                    } else {
                                        // Folders without finished2.txt, including published ones
                                        // whose log is not yet terminal, go to the UI process as
                                        // "type:folder path" on every scan.
                                        Log.Instance.Write("Spawning TaskUIApp");

                                        Utils.DumpDataToUIProcess(uiProcess, "MIGRATION_PIPE", "SOLRIFEN.Drivers.Migrations.Migrations,Migrations", entry.Key + ":" + currentDir);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                        
                        
                    }
                    millisecondsSinceMigrationCheck = 0;
                }
                // Thread.Sleep ignores the token, so cancellation is noticed only after the
                // current sleep ends.
                Thread.Sleep(_sleepFrequency);
                millisecondsSinceMigrationCheck += _sleepFrequency;
            }
        }

        /// <summary>
        /// Blocks until the endpoint call completes. A failure surfaces as an exception in DoWork,
        /// which then skips clearing the folder.
        /// </summary>
        private static void publishMigrationEvent(string migrationType, string migrationDir, string guid)
        {
                    MigrationEndpoints.CreateMigrationEvent(new CreateMigrationEventRequest
            {
                Payload = getMigrationPayload(migrationDir),
                Type = migrationType,
                CompanyId = SessionManager.SessionBindings.CompanyId,
                ItemId = guid
            }).Wait();
        }

        /// <summary>
        /// A missing or unreadable UploadLog.txt gives an empty payload instead of stopping the
        /// publish.
        /// </summary>
        private static string getMigrationPayload(string migrationDir)
        {
            try
            {
                return File.ReadAllText(migrationDir + "\\UploadLog.txt");
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// An exception thrown outside the per-entry catch ends the loop as faulted, which makes
        /// this false.
        /// </summary>
        public bool IsAlive => _theTask != null && !_theTask.IsCanceled && !_theTask.IsCompleted && !_theTask.IsFaulted;

    }
}

/*
 * Runs one migration step for a staged folder. ProcessCommand takes a lock file in the folder and
 * loads the status-check interval and upload extensions for the given migration type from the user
 * preferences JSON. It then branches on whether a <folder>Log.txt exists. Without it, monitorTask
 * polls the folder, and scanPath uploads matching files through sendMigrationData, records their
 * names in UploadLog.txt and deletes them, until finished.txt appears or ten minutes pass without
 * a scan that finds files. With it, statusTask polls the migration event by the Guid in that log
 * and rewrites the log with the latest status.
 */
using System;
using System.Collections.Generic;
using SOLRIFENEndpoints;
using System.IO;
using System.Web.Script.Serialization;
using System.Net.Http;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Threading;
using SOLRIFENEndpoints.MigrationServices;
using System.Collections;
using System.Linq;


namespace SOLRIFEN.Drivers.Migrations
{
    /// <summary>
    /// This driver handles commands for performing migrations by uploading staged files and tracking the migration event status
    /// </summary>
    [ComVisible(true)]
    [Guid("3BDE4B1D-EAAB-41C3-96ED-1972356BE5AE")]
    [ProgId("SOLRIFEN.Drivers.Migrations")]
    public class Migrations : IMigration
    {
        /// <summary>
        /// Key of the entry read from the "Migrations" section of the preferences; set by
        /// ProcessCommand before initializeValues runs.
        /// </summary>
        private string migrationType { get; set; }
        private string filepath { get; set; }
        /// <summary>
        /// Compared against Path.GetExtension, which includes the leading dot, so entries need it
        /// too; the comma split does not trim, so ".xml, .csv" keeps a leading space on the second
        /// entry.
        /// </summary>
        private List<string> fileTypes { get; set; }
        /// <summary>
        /// Whole seconds kept as text; statusTask converts it with int.Parse, so a non-numeric
        /// value throws there.
        /// </summary>
        private string statusCheck { get; set; }

        /// <summary>
        /// Looks the entry up by the migrationType field, not by its argument, so ProcessCommand
        /// must set migrationType first; any read or parse failure is logged and returns false.
        /// </summary>
        private bool initializeValues(string migrationtype)
        {
            string data;
            try
            {
                UserPreferencesFile preferencesFile = new UserPreferencesFile();
                data = File.ReadAllText(UserPreferencesFile.DataFilePath);
                Log.Instance.Write("Successfully read UserPreferences from " + UserPreferencesFile.DataFilePath);
                Log.Instance.Write("UserPreferences contains: " + data);
            }
            catch(Exception)
            {
                Log.Instance.Write("Failed to read in UserPreferences - exiting process");
                return false;
            }

            var config = new JavaScriptSerializer();
            try
            {
                var result = config.Deserialize<Dictionary<string, object>>(data);
                // Only the "Migrations" key is checked here; a missing migration type inside it
                // throws KeyNotFoundException, which the catch below reports as a parse failure.
                if (result.TryGetValue("Migrations", out object val))
                {
                    // The entry is a JSON array, which JavaScriptSerializer yields as an
                    // ArrayList; for an entry such as [x, "5", ".xml,.csv"], statusCheck becomes
                    // "5" and fileTypes becomes ".xml" and ".csv". Index 0 is not read, and fewer
                    // than three elements throws and is caught below.
                    ArrayList migrationEntry = (ArrayList)((Dictionary<string, object>)result["Migrations"])[migrationType];
                    statusCheck = migrationEntry[1].ToString();
                    fileTypes = migrationEntry[2].ToString().Split(',').ToList();
                    Log.Instance.Write("StatusCheck time set to: " + statusCheck);
                    Log.Instance.Write("File Types to upload: " + fileTypes.Count.ToString());
                    return true;
                }
                else
                {
                    Log.Instance.Write("Failed to grab fileTypes and statusCheck time from UserPreferences - exiting process");
                    return false;
                }
                
            }
            catch(Exception)
            {
                Log.Instance.Write("Failed to parse UserPreferences - exiting process");
                return false;
            }
        }
        /// <summary>
        /// command is the migration type and value the staged folder. Returns false when the lock
        /// is not open, preferences cannot be loaded or monitoring throws; otherwise true,
        /// including when status polling times out.
        /// </summary>
        public bool ProcessCommand(string command, string value)
        {
            migrationType = command;
            filepath = value;
            // The lock file sits inside the staged folder and is opened with no load retries; the
            // using block disposes it on every return path.
            using (LockFile lockFile = new LockFile(filepath, "MyLock.txt"))
            {
                if (!lockFile.IsOpen)
                {
                    Log.Instance.Write("Unable to acquire lock on " + filepath);
                    return false;
                }

                Log.Instance.Write("Lock acquired on " + filepath);

                // grab command and folder path if needed to monitor
                var folder = new DirectoryInfo(filepath);
                var folderName = folder.Name;
                // For the folder C:\Staging\Batch1 this gives C:\Staging\Batch1\Batch1Log.txt.
                // Whether that file exists decides between the upload phase and the status phase.
                var path = filepath + "\\" + folderName + "Log.txt";
                if(!initializeValues(filepath))
                {
                    return false;
                }
                if (!File.Exists(path))
                {
                    // beginning to monitor files
                    Log.Instance.Write("No Migration Event log found - beginning to monitor for files to upload to static files");
                    try
                    {
                        // Wait blocks until monitoring ends; a failure surfaces wrapped in an
                        // AggregateException, and its Message is what gets logged.
                        System.Threading.Tasks.Task.Run(() => monitorTask(filepath, fileTypes)).Wait();
                        return true;
                    }
                    catch (Exception e)
                    {
                        Log.Instance.Write("Monitor Task Failed");
                        Log.Instance.Write(e.Message);
                        return false;
                    }
                }
                else
                {
                    // beginning to check status of migration event
                    Log.Instance.Write("Migration Event log found - beginning to monitor for changes in migration event status");
                     // The outcome is not checked; the method returns true whether or not a status
                     // was written.
                     statusTask(filepath);

                }
            }

            return true;         
        }
        private void statusTask(string filepath)
        {
            // collect statusCheck and convert to miliseconds
            // padd by 500 to allow for tests with 1 second
            var updateFrequency = int.Parse(statusCheck) * 1000;
            var sleepFrequency = updateFrequency + 500;
            // Starting lastcheck at updateFrequency makes the first pass query at once. With
            // statusCheck "5", updateFrequency is 5000 and each sleep adds 5500, so every later
            // pass queries too.
            var lastcheck = updateFrequency;
            var startTime = DateTime.UtcNow;

            // pull guid
            var js = new JavaScriptSerializer();
            var folder = new DirectoryInfo(filepath);
            var folderName = folder.Name;
            // The Guid written into the log during the upload phase identifies which migration
            // event to poll.
            MigrationLog log = js.Deserialize<MigrationLog>(File.ReadAllText(filepath + "\\" + folderName + "Log.txt"));
            var guid = log.Guid;


            // extended timeout to account for large file uploads
            var extendedTimeout = TimeSpan.FromMinutes(10);
            while (DateTime.UtcNow - startTime < extendedTimeout)
            {
                if(lastcheck >= updateFrequency)
                {
                    lastcheck = 0;
                    try
                    {
                        bool finalized = false;
                        // If the first event is in a terminal state, the query is repeated with
                        // false and finalized is set. An empty list makes list[0] throw; the catch
                        // logs it and the next pass retries.
                        var list = MigrationEndpoints.GetMigrationTypeEventsByGuid(guid, true).ToList();
                        Log.Instance.Write("Successfully called endpoint to retrieve migration event status with exclusions");
                        if (list[0].Status == "processed" || list[0].Status == "localError" || list[0].Status == "remoteError")
                        {
                            list = MigrationEndpoints.GetMigrationTypeEventsByGuid(guid, false).ToList();
                            Log.Instance.Write("Migration in finalized state! Successfully called endpoint to retrieve migration event status with exclusions");
                            finalized = true;
                        }

                        // A single returned event ends polling whether or not its status is final.
                        // More than one event leaves the loop polling until the ten-minute limit.
                        if (list.Count == 1)
                        {
                            var statusSerializer = new JavaScriptSerializer();
                            MigrationLog statusLog = new MigrationLog
                            {
                                Guid = guid,
                                Status = list[0].Status,
                                Status_Message = list[0].StatusMessage,
                            };
                            var statusJson = statusSerializer.Serialize(statusLog);
                            // The log is overwritten, not appended, so it always holds the latest
                            // status, and a later ProcessCommand call takes the status branch
                            // again.
                            File.WriteAllText(filepath + "\\" + folderName + "Log.txt", statusJson);
                            Log.Instance.Write("Succesfully wrote Migration Status to " + filepath + "\\" + folderName + "Log.txt");
                            if(finalized)
                            {
                                Log.Instance.Write("Migration event is either processed or in error state! Finish");
                            }
                            break;
                        }
                    }
                    catch(Exception e)
                    {
                        Log.Instance.Write("Failed to get and/or write migration status");
                        Log.Instance.Write(e.Message);
                    }
                    
                }
                
                Thread.Sleep(sleepFrequency);
                lastcheck += sleepFrequency;
            }
        }
        /// <summary>
        /// lastcheck starts at 0, so the first scan happens after two 5000 ms sleeps (0, 5000,
        /// 10000). Thread.Sleep blocks the worker thread started by ProcessCommand. The scan runs
        /// on the filepath field.
        /// </summary>
        public async Task monitorTask(string path, List<string> extensions)
        {
            // check folder every 10 seconds - 10000 milliseconds
            // sleep 5 seconds to reduce uneeded computations
            // 5000 milliseconds
            var monitorCheckFrequency = 10000;
            var sleepFrequency = 5000;

            var lastcheck = 0;
            var startTime = DateTime.UtcNow;




            // extended timeout to account for large file uploads
            var extendedTimeout = TimeSpan.FromMinutes(10);
            while (DateTime.UtcNow - startTime < extendedTimeout)
            {
                if (lastcheck >= monitorCheckFrequency)
                {
                    lastcheck = 0;
                    Log.Instance.Write("Scanning Path " + filepath + " for " + extensions.Count.ToString() + " different types of files to upload to Static Files");
                    // A scan that found files resets startTime, so the ten-minute window counts
                    // from the last scan that found anything. finished.txt is only checked after a
                    // scan that found nothing, so pending files are handled before hand-off.
                    if (await scanPath(filepath, extensions))
                    {
                        // prime for async files
                        startTime = DateTime.UtcNow;
                    } else if (File.Exists(path + @"\finished.txt"))
                    {
                        Log.Instance.Write("finished.txt found! Returning control to OnvioManager to fire Migration Event");
                        // Renaming the marker keeps a later monitorTask run from treating it as a
                        // new finish signal.
                        File.Move(path + @"\finished.txt", path + @"\finished2.txt");
                        return;
                    }
                    
                }
                Thread.Sleep(sleepFrequency);
                lastcheck += sleepFrequency;
            }
        }
        /// <summary>
        /// The file name without its extension becomes the last URL segment:
        /// C:\Staging\Batch1\abc.xml is sent to .../link/file/abc. The whole file is read into
        /// memory and sent with PUT. Returns true once PutAsync completes without throwing; any
        /// exception is logged and gives false.
        /// </summary>
        public async Task<bool> sendMigrationData(string path)
        {
            try
            {
                var fileName = Path.GetFileNameWithoutExtension(path);
                var requestUri = SessionManager.Route(RoutingTableTypes.StaticFiles) + "/api/storage/v1/files/Company/application/link/file/" + fileName;

                // Read the file into memory
                var client = new HttpClientWrapper();

                FileInfo fileInfo = new FileInfo(path);
                long fileSize = fileInfo.Length;
                byte[] fileBytes;
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                using (var br = new BinaryReader(fs))
                {
                    fileBytes = br.ReadBytes((Int32)fileSize);
                }
                var body = new ByteArrayContent(fileBytes);
                var response = await client.PutAsync(requestUri, body);
                return true;
            }
            catch (Exception e)
            {
                Log.Instance.Write("Failed to upload files to static Files");
                Log.Instance.Write(e.Message);
                return false;
            }
        }
        /// <summary>
        /// Searches all subfolders and starts every upload at once. Returns true when any matching
        /// file was found, even if every upload failed.
        /// </summary>
        public async Task<bool> scanPath(string filepath, List<string> extensions)
        {
            bool found = false;
            // List.Contains uses ordinal, case-sensitive string equality, so ".XML" does not match
            // ".xml".
            var filesFound = Directory.GetFiles(filepath, "*.*", SearchOption.AllDirectories).Where(s => extensions.Contains(Path.GetExtension(s))); ;
            List<string> toUpload = filesFound.ToList();
            Log.Instance.Write("Found " + toUpload.Count.ToString() + " files to upload!");
            var postMigrationTasks = new List<Task<bool>>();
            if (toUpload.Any())
            {
                found = true;
            }
            

            foreach (var fullCvePath in toUpload)
            {
                try
                {
                    // upload file to static files
                    postMigrationTasks.Add(sendMigrationData(fullCvePath));

                }
                catch (Exception)
                {
                    Log.Instance.Write("Failed to send a file to static files or write to upload log");
                }
            }
            // Every upload must finish before the manifest is written and the source files are
            // deleted; a file whose upload failed stays for the next scan.
            bool[] uploaded = await Task.WhenAll(postMigrationTasks);
            // Task.WhenAll returns results in the same order as the tasks, so uploaded[index]
            // matches toUpload[index]. Only files whose upload succeeded are recorded and deleted.
            foreach (var fullCvePath in toUpload.Where((path, index) => uploaded[index]))
            {
                // write cvePath for uploaded files to manifest
                var cvePath = Path.GetFileNameWithoutExtension(fullCvePath);

                // The manifest sits at the top of the scanned folder and gains one line per
                // uploaded file, named without its extension.
                using (StreamWriter sw = File.AppendText(filepath + @"\UploadLog.txt"))
                {
                    sw.WriteLine(cvePath);
                    Log.Instance.Write("Files that were uploaded have been logged in the manifest for the eventual migration event");
                }
                File.Delete(fullCvePath);
            }
            return found;
        }
    }
}

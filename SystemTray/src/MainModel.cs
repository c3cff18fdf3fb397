/*
 * Holds the tray's state (recent documents, their grid rows, progress rows and menu items) and
 * runs the open, close, sync and check-in work on them. Most operations start a background Task,
 * attach it to a ProgressGridModel in ProgressItems, and marshal list changes back through the WPF
 * dispatcher. After such changes, SOLRIFENContentHandler.WriteList persists MostRecentDocuments.
 * MostRecentDocuments and Documents are kept in step by document id: the first is the stored list
 * and the second holds the grid rows built from it. Check-in chains work on one progress item:
 * PutToOnvio returns the item's id, and RemoveDocument continues after that item's last task to
 * delete the local copy.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using SOLRIFENEndpoints;
using SOLRIFENEndpoints.SecurityServices.DTOs;
using SOLRIFENEndpoints.Share;
using SystemTray.HelperClasses;
using SystemTray.Interfaces;

namespace SystemTray
{
    /// <summary>
    ///     This is the data model for the System Tray icon.
    /// </summary>
    public class MainModel : IMainModel, IModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Executable names compared against the program the shell associates with a file; when
        /// they match, the paired argument string is appended to the launch arguments.
        /// </summary>
        private const string MSExcel = "EXCEL.EXE";
        private const string MSWord = "WINWORD.EXE";
        private const string MSExcelArgs = " /x";
        private const string MSWordArgs = " /x";
        /// <summary>
        /// Extensions are matched with Contains on the description's extension, so ".xlsx" matches
        /// ".xls" and ".docx" matches ".doc".
        /// </summary>
        private const string MSExcelExtension = ".xls";
        private const string MSWordExtension = ".doc";

        /// <summary>
        ///     The User that is currently logged in.
        /// </summary>
        private string _userId;

        private string _userName;

        /// <summary>
        /// Every collection is created here so callers never see them null; LinkedUsers is the
        /// exception and stays null until assigned.
        /// </summary>
        public MainModel()
        {
            MostRecentDocuments = new List<SOLRIFENDocument>();
            Documents = new ObservableCollection<SOLRIFENGridModel>();
            ProgressItems = new SolrifenObservableCollection<ProgressGridModel>();
            PostponedDocuments = new List<OpenDocumentRequest>();
            PostponedActions = new List<Action>();
            ModifiedItems = new ConcurrentDictionary<string, int>();
            MenuItems = new ObservableCollection<MenuItem>();
            ContactToLinkedID = new Dictionary<string, LinkedAccount>();
        }

        /// <summary>
        /// Shell API that writes the path of the executable associated with lpFile into lpResult;
        /// its return code is not read by the caller.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern int FindExecutable(string lpFile, string lpDirectory,
            [Out] StringBuilder lpResult);

        /// <summary>
        ///     The current user's linked accounts.
        /// </summary>
        public List<LinkedAccount> LinkedUsers { get; set; }

        /// <summary>
        ///     The user's most recent documents.
        /// </summary>
        public List<SOLRIFENDocument> MostRecentDocuments { get; set; }

        /// <summary>
        ///     The user's most recent documents for display in the grid.
        /// </summary>
        public ObservableCollection<SOLRIFENGridModel> Documents { get; private set; }

        /// <summary>
        ///     The progress items for the progress grid.
        /// </summary>

        public SolrifenObservableCollection<ProgressGridModel> ProgressItems { get; private set; }

        /// <summary>
        ///     A list of documents to open once notifications are cleared
        /// </summary>
        public List<OpenDocumentRequest> PostponedDocuments { get; private set; }

        /// <summary>
        ///     A list of actions to execute once notifications are cleared
        /// </summary>
        public List<Action> PostponedActions { get; private set; }

        /// <summary>
        ///     A list of items modified while running in offline mode.  This is a list, to be
        ///     processed when the application comes online
        /// </summary>
        public ConcurrentDictionary<string, int> ModifiedItems { get; private set; }

        public ObservableCollection<MenuItem> MenuItems { get; private set; }

        /// <summary>
        /// Window whose handle owns the settings dialog in OpenSettings; when null, the dialog
        /// centres on the screen instead.
        /// </summary>
        public System.Windows.Forms.Control ParentControl { get; set; }

        /// <summary>
        ///     A dict that maps Contact.LinkedAccountId to Contact.LinkedAccount
        /// </summary>
        public Dictionary<string, LinkedAccount> ContactToLinkedID { get; set; }

        /// <summary>
        ///     The user who is logged in locally.
        /// </summary>
        public string UserId
        {
            get { return _userId; }
            set
            {
                // Assigning the user also rebuilds the per-user folder path, and the _docPath
                // setter creates that folder on disk if it is missing.
                _userId = value;
                _docPath = Path.Combine(DocPathConst, _userId);
            }
        }

        /// <summary>
        ///     The username of the user that is logged in.
        /// </summary>
        public string Username
        {
            get { return _userName; }
            set
            {
                // Only a real change raises PropertyChanged, so re-assigning the same name causes
                // no UI refresh.
                if (value != _userName)
                {
                    _userName = value;
                    RaisePropertyChanged("Username");
                }
            }
        }

        /// <summary>
        ///     The URI for opening help
        /// </summary>
        public Uri OpenHelpUri { get; set; }

        /// <summary>
        ///     The user's path in LocalApplicationData, which is created if not found.
        /// </summary>
        private string _docPathInner;

        private string _docPath
        {
            get { return _docPathInner; }
            set
            {
                _docPathInner = value;
                // Creation happens on every assignment, so the folder exists as soon as UserId is
                // set.
                if (!Directory.Exists(_docPathInner)) Directory.CreateDirectory(_docPathInner);
            }
        }

        /// <summary>
        ///     Path constant to the user's application data
        /// </summary>
        public string DocPathConst => UserPreferencesFile.UserApplicationDataPath;

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps the null check and the invoke on the same
            // value even if a handler unsubscribes in between.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Rewrites psi only when the associated executable's path contains the expected name. For
        /// example, with "EXCEL.EXE", FileName becomes that name and " /x" is appended to the
        /// quoted file argument. Otherwise psi keeps the shell-open defaults.
        /// </summary>
        public void initializePsi(string filePath, string application, string arguments, [Out] ProcessStartInfo psi)
        {
            // FindExecutable writes up to MAX_PATH (260) characters.
            var executable = new StringBuilder(260);
            FindExecutable(filePath, null, executable);
            if (executable.ToString().Contains(application))
            {
                psi.FileName = application;
                psi.Arguments += arguments;
            }
        }

        public void Open(string name, string description, string progressId = null)
        {

            var psi = new ProcessStartInfo
            {
                UseShellExecute = true
            };
            // The path is wrapped in quotes so that a path with spaces stays one argument if the
            // launch is switched to a named executable.
            var tempName = name.Insert(0, "\"");
            tempName += "\"";
            psi.Arguments = tempName;
            // With UseShellExecute, launching the file name itself opens it with its default
            // program; initializePsi may replace this below.
            psi.FileName = name;

            // The extension is read from description, not from name, so a remote URI with no
            // extension can still pick the specialised launch.
            if (Path.GetExtension(description).Contains(MSExcelExtension))
                initializePsi(name, MSExcel, MSExcelArgs, psi);
            else if (Path.GetExtension(description).Contains(MSWordExtension))
                initializePsi(name, MSWord, MSWordArgs, psi);

            var t = Task.Factory.StartNew(() =>
                 {
                     // Process.Start may return null when the shell hands the file to an already
                     // running process, hence the conditional Dispose.
                     Process.Start(psi)?.Dispose();
                 }
            );

            // Without a progressId a fresh row is made and added at the end; with one, the
            // existing row is reused, as when a download row becomes an opening row. An unknown id
            // leaves the launch untracked.
            var progressItem = string.IsNullOrEmpty(progressId) ? new ProgressGridModel() : ProgressItems.FirstOrDefault(i => i.Id == progressId);

            if (progressItem != null)
            {

                if (!string.IsNullOrEmpty(description)) progressItem.Description = description;

                progressItem.DisplayStatus = Properties.Resources.Opening;
                progressItem.DisplayCompleteStatus = Properties.Resources.OpenComplete;
                progressItem.ErrorMessage = string.Format(Properties.Resources.OpenFailed, progressItem.Description);
                // Adding the launch task to an existing row lets that row report the combined
                // download-and-open sequence.
                progressItem.Tasks.Add(t);
                progressItem.Status = ProgressGridModel.ProgressStatus.Processing;

                if (string.IsNullOrEmpty(progressId)) ProgressItems.Add(progressItem);
            }

           
        }

        public void OpenHelp()
        {
            if (null != OpenHelpUri)
                Task.Factory.StartNew(() => Process.Start(OpenHelpUri.ToString()));
        }

        public void OpenSolbenor()
        {
            Task.Factory.StartNew(() => Process.Start(SessionManager.Route(RoutingTableTypes.SOLRIFENDocuments)));
        }

        public void OpenSettings()
        {
            // Prevents the application from shutting down when this dialog closes, which it could
            // otherwise do when this is the last open window.
            System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            var view = new SettingsView();
            var userPrefs = new UserPreferencesFile();
            var machinePrefs = new MachinePreferencesFile();
            var model = new SettingsModel
            {
                EnableDataSharing = userPrefs.EnableDataSharing,
                // We replace the underlying data here with a copy, to prevent altering the CopyTo path 
                // in the stored preferences object
                ShareApplications = new ObservableCollection<ShareApplication>(userPrefs.ShareApplications),
                EnableActivityLog = machinePrefs.EnableActivityLog
            };
            view.SetDataContext(model);
            // Setting the owner to the WinForms handle is what makes CenterOwner position the WPF
            // dialog over ParentControl.
            var windowInteropHelper = new WindowInteropHelper(view);
            if (ParentControl != null)
            {
                view.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                windowInteropHelper.Owner = ParentControl.Handle;
            }
            else
            {
                view.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            view.ShowDialog();
            // DialogResult is null when the window closes without a choice; only an explicit true
            // copies the edited values back into the preference objects.
            if (view.DialogResult != null)
            {
                if ((bool)view.DialogResult)
                {
                    userPrefs.ShareApplications = model.ShareApplications.ToList();
                    userPrefs.EnableDataSharing = model.EnableDataSharing;
                    machinePrefs.EnableActivityLog = model.EnableActivityLog;
                }
            } 
        }

        public void AddAndOpenNewDocumentFromUrl(OpenDocumentRequest odr)
        {
            // Requests without a URL are ignored, and no progress row is created for them.
            if (odr == null || string.IsNullOrEmpty(odr.Url)) return;

            var progress =
                new ProgressGridModel
                {
                    Description = odr.Name,
                    DisplayStatus = Properties.Resources.Downloading,
                    DisplayCompleteStatus = Properties.Resources.DownloadComplete,
                    ErrorMessage = string.Format(Properties.Resources.DownloadFailed, odr.Name)
                };

            // The document is built off the UI thread, and only the list update and the launch are
            // marshalled back. Open then finds this row by progress.Id and switches its labels
            // from downloading to opening.
            var task = Task.Factory.StartNew(() =>
                                                {
                                                    var doc = new SOLRIFENDocument(odr.Url, UserId);
                                                    AddDocumentOnUIThread(doc);
                                                    OpenDocumentOnUIThread(doc.LocalFile, doc.Name, progress.Id);
                                                });

            progress.Tasks.Add(task);
            ProgressItems.Add(progress);
        }

        /// <summary>
        /// If the user has a notification attached to the toast, this contains the key to the notification
        /// </summary>
        public NotificationModel CurrentNotification { get; set; }
        
        /// <summary>
        ///     Opens the remote location of the document with the specified id.
        /// </summary>
        /// <param name="id">The id of the document.</param>
        public void OpenDocumentPath(string id)
        {
            // The document is looked up by id in MostRecentDocuments; its RemoteDisplayPath names
            // the progress row.
            var file = MostRecentDocuments.Find(i => i.Id == id);
            var progress = new ProgressGridModel(Properties.Resources.Launching,
                Properties.Resources.LaunchComplete, string.Format(Properties.Resources.LaunchFailed, file.RemoteDisplayPath))
            {
                Description = file.RemoteDisplayPath
            };

            Task task = Task.Factory.StartNew(() =>
                    {
                        // The remote URI is built and waited on inside the background task, so the
                        // UI thread is not blocked. The document is then opened through the shell
                        // by that URI.
                        file.BuildRemoteUri().Wait();
                        OpenDocumentOnUIThread(file.RemoteUri, file.RemoteDisplayPath, progress.Id);
                    }
            );

            progress.Tasks.Add(task);
            ProgressItems.Add(progress);
        }

        private void DeleteFileAndParentFolder(string file)
        {
            // File.Delete runs outside the try, so a failure to delete the file propagates to the
            // caller, while a folder failure is only logged.
            if (File.Exists(file)) File.Delete(file);

            var folder = Path.GetDirectoryName(file);
            try
            {
                // Directory.Delete without recursion fails on a non-empty folder, so a folder
                // still holding other files stays in place and the error is logged.
                if (folder != null && Directory.Exists(folder)) Directory.Delete(folder);
            }
            catch (Exception e)
            {
                Log.Instance.WriteWithMethodName(string.Format("Failed to delete folder {0}. Exception: {1}", folder, e.Message), "DeleteFileAndParentFolder");
            }
        }

        private void DeleteFileAndDocument(string file, string id)
        {
            DeleteFileAndParentFolder(file);

            // The lock is released only when LockEndpoints reports the item can be synced for this
            // user; otherwise the server lock is left as is.
            if (LockEndpoints.CanSyncItem(id, true))
                LockEndpoints.DeleteLock(id);

            // List and grid changes run on the dispatcher because Documents is an
            // ObservableCollection bound to the UI.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                var doc = MostRecentDocuments.Find(i => i.Id == id);
                if (doc != null)
                    MostRecentDocuments.Remove(doc);
                // Single requires exactly one grid row with this id and throws otherwise.
                Documents.Remove(Documents.Single(i => i.Id == id));
                SOLRIFENContentHandler.WriteList(MostRecentDocuments);
            }));
        }

        /// <summary>
        /// Close the specified document
        /// </summary>
        /// <param name="id"></param>
        /// <param name="progressId"></param>
        public void RemoveDocument(string id, string progressId = null)
        {
            // The local file name is captured before any task runs, so later list changes do not
            // affect which file is deleted.
            var match = MostRecentDocuments.Find(i => i.Id == id);
            var fileName = match.LocalFile;
            
            var progress = string.IsNullOrEmpty(progressId) ? new ProgressGridModel() : ProgressItems.FirstOrDefault(i => i.Id == progressId);

            // A progressId that names no existing row stops the close entirely.
            if (progress == null) return;

            Task task = null;

            // With a progressId, the close is chained after that row's last task, as in check-in
            // after PutToOnvio. Without one, it starts at once on a new row.
            if (!string.IsNullOrWhiteSpace(progressId))
            {
                task = progress.Tasks.Last().ContinueWith(completedTask =>
                {
                    // A failed earlier step, such as a failed upload, skips deleting the local
                    // copy, so unsynced work stays on disk.
                    if (completedTask.IsFaulted) return;

                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // Labels are switched only if the row is still in ProgressItems, for
                        // example when it has not been removed by RemoveProgressItems.
                        var itemToUpdate = ProgressItems.FirstOrDefault(i => i.Id == progressId);
                        if (itemToUpdate == null) return;
                        progress.DisplayStatus = Properties.Resources.Closing;
                        progress.DisplayCompleteStatus = Properties.Resources.CloseComplete;
                        progress.ErrorMessage = string.Format(Properties.Resources.CloseFailed, progress.Description);
                        progress.Status = ProgressGridModel.ProgressStatus.Processing;
                    }));

                    try
                    {
                        DeleteFileAndParentFolder(fileName);
                    }
                    catch (Exception e)
                    {
                        // If the local copy cannot be deleted, the lock is taken again before
                        // rethrowing, so the failure shows on the row and the server copy stays
                        // locked to this user.
                        LockEndpoints.CreateLock(id).Wait();
                        throw e;
                    }


                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        var doc = MostRecentDocuments.Find(i => i.Id == id);
                        if (doc != null)
                            MostRecentDocuments.Remove(doc);
                        Documents.Remove(Documents.Single(i => i.Id == id));
                        SOLRIFENContentHandler.WriteList(MostRecentDocuments);
                    }));
                });
            }
            else
            {
                // No server lock is re-created on failure in this branch; DeleteFileAndDocument
                // instead releases the lock after deleting the file.
                task = Task.Factory.StartNew(() => DeleteFileAndDocument(fileName, id));
                progress.Description = match.Name;
                progress.DisplayStatus = Properties.Resources.Closing;
                progress.DisplayCompleteStatus = Properties.Resources.CloseComplete;
                progress.ErrorMessage = string.Format(Properties.Resources.CloseFailed, progress.Description);
                progress.Status = ProgressGridModel.ProgressStatus.Processing;

            }

            progress.Tasks.Add(task);

            // Only a newly created row is added; a reused row is already in ProgressItems.
            if (string.IsNullOrEmpty(progressId)) ProgressItems.Add(progress);
        }

        public void LoadDocuments()
        {
            MostRecentDocuments = SOLRIFENContentHandler.ReadList();
            // A new collection replaces the old one, so bindings must re-read it through the
            // Documents change notification raised below.
            Documents = new ObservableCollection<SOLRIFENGridModel>();
            foreach (var d in MostRecentDocuments)
                Documents.Add(new SOLRIFENGridModel(d));
            RaisePropertyChanged("Documents");
        }

        public void UpdateMenuItems()
        {
            MenuItems.Clear(); 
        }
        
        /// <summary>
        /// Dispatcher.Invoke blocks the calling background task until Open has run on the UI
        /// thread, so a later step of that task sees the progress row already updated.
        /// </summary>
        public void OpenDocumentOnUIThread(string openName, string description, string progressId = null)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => Open(openName, description, progressId)));
        }

        public void UpdateLastSyncModifiedDate(string id)
        {
            var doc = MostRecentDocuments.Find(d => d.Id == id);
            if (doc == null)
                return;

            // The time of the local file's last write is taken as both the modified and
            // last-synced date. For example, a file saved at 10:05 gets both values set to 10:05,
            // so the two match after a sync.
            var info = new FileInfo(doc.LocalFile);

            doc.ModifiedDate = info.LastWriteTime;
            doc.LastSyncModifiedDate = doc.ModifiedDate;

            var docGrid = Documents.FirstOrDefault(d => d.Id == id);
            if (docGrid != null)
            {
                docGrid.ModifiedDate = info.LastWriteTime;
                docGrid.LastSyncModifiedDate = docGrid.ModifiedDate;
            }

            // The list is rewritten even when no grid row matched, so the stored dates still
            // change.
            SOLRIFENContentHandler.WriteList(MostRecentDocuments);
        }

        public void SyncFileToSolbenor(string id, bool postLockEnable)
        {
            // Passing checkingIn false makes PutToOnvio re-take the lock after uploading, so the
            // document stays checked out.
            PutToOnvio(id, false, postLockEnable);
        }

        public void CheckinFileToSolbenor(string id, bool postLockEnable)
        {
            // The returned row id lets RemoveDocument run its delete after the upload task on the
            // same row, and only if the upload succeeded.
            var syncId = PutToOnvio(id, true, postLockEnable);
            
            RemoveDocument(id, syncId);
        }

        public void CheckinNewFileToSolbenor(string name)
        {
            PostToOnvio(name); 
        }

        public void SaveFileLocally(SaveLocallyInfo saveLocInfo)
        {   
            // The lookup is by name, so with duplicate names the first match is copied. File.Copy
            // without overwrite throws if the target file already exists.
            var doc = MostRecentDocuments.Find(d => d.Name == saveLocInfo.FileToSave);
            System.IO.File.Copy(doc.LocalFile, saveLocInfo.LocationToSaveFile + "\\" + doc.Name);
        }

        /// <summary>
        /// Replaces any earlier entry with the same id in both lists and appends the new one at the
        /// end, so a re-downloaded document moves last.
        /// </summary>
        private void AddDocumentOnUIThread(SOLRIFENDocument doc)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                var prevDoc = MostRecentDocuments.Find(d => d.Id == doc.Id);
                if (prevDoc != null)
                {
                    MostRecentDocuments.Remove(prevDoc);
                }
                var prevDocGridModel = Documents.FirstOrDefault(d => d.Id == doc.Id);
                if (prevDocGridModel != null)
                {
                    Documents.Remove(prevDocGridModel);
                }

                // A freshly fetched document counts as synced, so its last-synced date is set to
                // its modified date.
                doc.LastSyncModifiedDate = doc.ModifiedDate;

                MostRecentDocuments.Add(doc);
                Documents.Add(new SOLRIFENGridModel(doc));
                SOLRIFENContentHandler.WriteList(MostRecentDocuments);
            }));
        }

        /// <summary>
        /// Ids with no matching row are skipped silently; the others get the new status.
        /// </summary>
        public void ChangeProgressItemsStatus(List<Tuple<string, ProgressGridModel.ProgressStatus>> itemsToChange)
        {
            itemsToChange.ForEach(i =>
            {
                var item = ProgressItems.FirstOrDefault(p => p.Id == i.Item1);

                if (item == null)
                    return;

                item.Status = i.Item2;
            });
        }

        /// <summary>
        /// Unknown ids are skipped, so removing the same id twice is harmless.
        /// </summary>
        public void RemoveProgressItems(List<string> itemsToRemove)
        {
            itemsToRemove.ForEach(i =>
            {
                var item = ProgressItems.FirstOrDefault(p => p.Id == i);

                if (item == null)
                    return;

                ProgressItems.Remove(item);
            });
        }

        #region UploadToOnvio
        /// <summary>
        /// Uploads the local copy as a new document in its original parent folder under a numbered
        /// name. The name is checked against the server one candidate at a time, and the new row's
        /// id is returned.
        /// </summary>
        private string PostToOnvio(string docName)
        {
            var mrd = MostRecentDocuments.Find(i => i.Name == docName);
            var progress = new ProgressGridModel(Task.Factory.StartNew(() =>
            {
                // Determine if the document name already exists in this folder...
                var extIndex = mrd.Name.LastIndexOf('.');
                // A name without an extension is numbered at its end.
                if (extIndex < 0) extIndex = mrd.Name.Length;
                // The name is split at the last dot, so "archive.tar.gz" gives "archive.tar" and
                // ".gz". The first candidate is then "archive.tar (1).gz".
                var nameNoExt = mrd.Name.Remove(extIndex);
                var ext = mrd.Name.Substring(extIndex);
                var i = 1;
                // The first candidate is already numbered, so this upload never uses the plain
                // name.
                var newName = nameNoExt + " (" + i + ")" + ext;
                var exists = DocumentsEndpoints.CheckExists(mrd.ParentId, mrd.ParentType, newName);
                exists.Wait();
                // Each existence check is waited on in turn. For example, if "(1)" and "(2)"
                // exist, the loop stops at "(3)", the first name reported absent.
                while (exists.Result)
                {
                    i++;
                    // Create a new one...
                    newName = nameNoExt + " (" + i + ")" + ext;
                    var nexists = DocumentsEndpoints.CheckExists(mrd.ParentId, mrd.ParentType, newName);
                    nexists.Wait();
                    // Does THIS one exist???
                    exists = nexists;
                }
                var newDoc = new Document
                {
                    File = mrd.LocalFile,
                    Folder = mrd.ParentId,
                    Name = newName
                };
                // The upload is waited on so that a failure faults this task and shows on the
                // progress row.
                DocumentsEndpoints.PostDocument(mrd.ParentType, mrd.ParentId, newDoc, false).Wait();
            }))
            {
                Description = mrd.Name,
                DisplayStatus = Properties.Resources.Syncing,
                DisplayCompleteStatus = Properties.Resources.SyncComplete,
                ErrorMessage = string.Format(Properties.Resources.SyncFailed, mrd.Name)
            };
            ProgressItems.Add(progress);

            return progress.Id;
        }

        /// <summary>
        /// Runs in two steps on one progress row. The first task checks that the item may be synced
        /// and faults if not. A continuation then uploads the local file over the existing document
        /// and, when not checking in, takes the lock again.
        /// </summary>
        private string PutToOnvio(string id, bool checkingIn, bool postLockEnable)
        {
            var file = MostRecentDocuments.Find(i => i.Id == id);
            var postableDoc = new Document { File = file.LocalFile, Name = file.Name };

            var progressItem = new ProgressGridModel(Task.Factory.StartNew(() =>
            {
                if (!LockEndpoints.CanSyncItem(id, postLockEnable))
                    throw new Exception();
            }))
            {
                Description = file.Name,
                DisplayStatus = Properties.Resources.Syncing,
                DisplayCompleteStatus = Properties.Resources.SyncComplete,
                ErrorMessage = string.Format(Properties.Resources.LockFailureSync, file.Name)
            };
            ProgressItems.Add(progressItem);

            var syncTask = progressItem.Tasks.Last().ContinueWith(completedTask =>
            {
                // Rethrowing here faults the continuation too, so the row and any task chained
                // after it, such as RemoveDocument's, see the failure.
                if (completedTask.IsFaulted) throw new Exception();

                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    progressItem.ErrorMessage = string.Format(Properties.Resources.SyncFailed, file.Name);
                }));

                var putDocument = DocumentsEndpoints.PutDocument(file.ParentType, file.ParentId, id, postableDoc, false);
                putDocument.Wait();
                // On check-in the lock is not re-taken, because RemoveDocument deletes the local
                // copy next and DeleteFileAndDocument-style handling follows.
                if (!checkingIn)
                {
                    var lockDocument = LockEndpoints.CreateLock(id);
                    lockDocument.Wait();
                }

                // Dates are refreshed on the UI thread because UpdateLastSyncModifiedDate also
                // edits the bound grid rows.
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    UpdateLastSyncModifiedDate(id);
                }));
            });

            progressItem.Tasks.Add(syncTask);

            // The id returned is the row that carries both the lock check and the upload, so
            // callers can chain further work after them.
            return progressItem.Id;
        }
        #endregion
    }
}

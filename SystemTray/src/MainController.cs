/*
 * Coordinates a tray application's view and model: it wires view events to handlers, gates user
 * actions on a valid authorization token, and rebuilds the display after each login or account
 * switch. Actions tried without a valid token go into the model's PostponedActions and run after
 * the next permitted login. Two one-second timers run in the background. One moves progress rows
 * to Error or Completed and drops completed rows. The other, fed by a file system watcher, pushes
 * on-disk size and write-time changes of local documents into the stored list. UI-owned
 * collections and view calls are reached through the view's ThreadDispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using SOLRIFENEndpoints;
using System.Configuration;
using SOLRIFENEndpoints.SOLRIFEN.Login;
using SOLRIFENEndpoints.SecurityServices;
using SOLRIFENEndpoints.SecurityServices.DTOs;
using Newtonsoft.Json;
using SystemTray.Enums;
using SystemTray.HelperClasses;
using SystemTray.Interfaces;
using SystemTray.Properties;

namespace SystemTray
{
    /// <summary>
    /// Constructed with a view and model, then started with Run; the constructor only wires events
    /// and the watcher and does not check the token.
    /// </summary>
    public class MainController
    {
        /// <summary>
        /// How long a progress row stays in Completed before the progress timer removes it.
        /// </summary>
        private readonly TimeSpan _fiveSecondTimeSpan = new TimeSpan(0, 0, 5);
        /// <summary>
        /// Kept in a field so the watcher object stays referenced for as long as the controller
        /// lives.
        /// </summary>
        private FileSystemWatcher _watcher;
        /// <summary>
        /// Static, so a second controller calling StartHeartbeat would replace these references.
        /// </summary>
        private static Timer _progressTimer;
        private static Timer _updateModifiedDateTimer;
        /// <summary>
        /// View and model are set once in the constructor and shared by every handler and timer
        /// callback.
        /// </summary>
        private IMainView _view;
        private IMainModel _model;

        /// <summary>
        /// URL prefix that ToOpenDocumentRequest strips before decoding a protocol request.
        /// </summary>
        private const string SolbenorHandler = "solbenor:";

        /// <summary>
        /// Re-entry flags for the two timer callbacks: a tick that starts while the previous tick
        /// of the same timer is still running returns at once.
        /// </summary>
        private static bool _sInProgressTimer;
        private static bool _sInModifiedDateTimer;

        /// <summary>
        /// The data context is set before any event is hooked, so handlers that fire early already
        /// see the model bound to the view.
        /// </summary>
        public MainController(IMainView view, IMainModel model)
        {
            _view = view;
            _model = model;
            _view.SetDataContext(_model);
            InitializeViewEvents();
            InitializeFSWatcher();
            AuthorizationSingleton.Instance.Changed += (sender, args) =>
                                                       {
                                                           // The Changed event may be raised off the UI thread,
                                                           // so the handler is marshalled onto the view's
                                                           // dispatcher.
                                                           _view.ThreadDispatcher.Invoke(HandleAuthorizationChange);
                                                       };
        }

        /// <summary>
        /// Fills ContactToLinkedID keyed by contactId; if two accounts share a contactId the later
        /// one replaces the earlier.
        /// </summary>
        private async Task initializeOtherLogins()
        {
            List<LinkedAccount> accounts = await SecurityEndpoints.getOtherLogins();
            foreach (LinkedAccount account in accounts)
            {
                _model.ContactToLinkedID[account.contactId] = account;
            }
        }

        /// <summary>
        /// The map is replaced before loading, so accounts from a previous user never remain after
        /// a switch.
        /// </summary>
        private async Task InitializeMultiusers()
        {
            _view.clearLinkedAccts();
            _model.ContactToLinkedID = new Dictionary<string, LinkedAccount>();
            await this.initializeOtherLogins();

            // With exactly one entry the only account is the signed-in user. An empty map falls
            // through, enables the menu and adds no rows.
            if (_model.ContactToLinkedID.Count() == 1) {
                // no linked accounts exist
                _view.disableMultiUser();
                return;
            }

            _view.enableMultiUser();

            // Adds a menu row for every linked account except the current user, labelled with the
            // nickname when set and the account name otherwise.
            foreach (var kvp in _model.ContactToLinkedID)
            {
                if (kvp.Value.contactId != _model.UserId) {
                    if (!string.IsNullOrEmpty(kvp.Value.displayedNickname))
                       _view.addUserLogin(kvp.Value.companyName, kvp.Value.displayedNickname, kvp.Value.contactId);
                    else
                        _view.addUserLogin(kvp.Value.companyName, kvp.Value.accountName, kvp.Value.contactId);
                }
            }
        }

        /// <summary>
        /// Async void event handler: a valid token rebuilds the logged-in display, anything else
        /// forces the login view open.
        /// </summary>
        private async void HandleAuthorizationChange()
        {
            if (!await AuthorizationSingleton.Instance.IsTokenValid())
            {
                DisplayLogin(true);
            }
            else
            {
                await handlePostLoginDisplay();
            }
        }

        /// <summary>
        /// ForceLoginDisplay always runs; OpenAccess is added only when forceShow is true, which
        /// logout passes as false.
        /// </summary>
        private void DisplayLogin(bool forceShow = false)
        {
            _view.ForceLoginDisplay();
            if (forceShow)
            {
                _view.OpenAccess();
            }
        }

        /// <summary>
        /// The heartbeat timers start only after the awaited display step finishes, and they start
        /// whether or not the user is logged in.
        /// </summary>
        public async void Run()
        {
            if (await AuthorizationSingleton.Instance.IsTokenValid())
            {
                await handlePostLoginDisplay();
            }
            else
            {
                DisplayLogin(true);
            }           

            StartHeartbeat();
        }

        /// <summary>
        /// Each view event maps to one handler. Handlers that touch the server go through
        /// CheckAuthToken; the rest act on the model directly.
        /// </summary>
        private void InitializeViewEvents()
        {
            _view.SyncClicked += View_SyncClicked;
            _view.CheckinClicked += View_CheckinClicked;
            _view.UndoCheckoutClicked += View_UndoCheckoutClicked;
            _view.HelpClicked += View_HelpClicked;
            _view.SettingsClicked += View_SettingsClicked;
            _view.VOClicked += View_VOClicked;
            _view.OnSuccessfulLogin += OnSuccessfulLogin;
            _view.LogoutClicked += View_LogoutClicked;
            _view.MenuItemClicked += View_MenuItemClicked;
            _view.CheckinNewClicked += View_CheckinNewClicked;
            _view.SaveLocallyClicked += View_SaveLocallyClicked;
            _view.OpenFileHandler += View_OpenFileHandler;
            _view.OpenPathHandler += View_OpenPathHandler;
            _view.RemoveProgressItemHandler += View_RemoveProgressItemHandler;
            _view.LinkedAcctClicked += View_LinkedAcctClickedHandler;
        }

        /// <summary>
        /// Watches the whole application data tree for write-time changes; OnFileSystemChange runs
        /// on the watcher's thread, not the UI thread.
        /// </summary>
        private void InitializeFSWatcher()
        {
            string path = UserPreferencesFile.UserApplicationDataPath;

            _watcher = new FileSystemWatcher
            {
                Path = path,
                NotifyFilter = NotifyFilters.LastWrite,
                IncludeSubdirectories = true,
                EnableRaisingEvents = true
            };

            _watcher.Changed += OnFileSystemChange;
        }

        private void StartHeartbeat()
        {
            // Both timers fire immediately (due time 0) and then every 1000 ms on thread-pool
            // threads.
            _progressTimer = new Timer(OnProgressTimerTick, null, 0, 1000);
            _updateModifiedDateTimer = new Timer(OnUpdateModifiedDateTimerTick, null, 0, 1000);
        }

        /// <summary>
        /// Gathers decisions off the UI thread, then applies removals and status changes in two
        /// separate dispatcher calls.
        /// </summary>
        private void OnProgressTimerTick(object o)
        {
            // A tick that overlaps a still-running tick is skipped, not queued.
            if (_sInProgressTimer)
            {
                return;
            }

            _sInProgressTimer = true;

            List<String> completedItemsToRemove = new List<string>();
            List<Tuple<String, ProgressGridModel.ProgressStatus>> itemsToChangeStatus =
                new List<Tuple<string, ProgressGridModel.ProgressStatus>>();
            // Items already in Error are never re-examined, so an errored item keeps that status
            // until it is removed by other means. The items are taken on the UI thread, which
            // changes the collection.
            foreach (ProgressGridModel p in _view.ThreadDispatcher.Invoke(() => _model.ProgressItems.Where(
                i => ProgressGridModel.ProgressStatus.Error != i.Status).ToList()))
            {
                // A completed row is removed once at least five seconds have passed since its
                // status changed; younger completed rows are left for a later tick.
                if (ProgressGridModel.ProgressStatus.Completed == p.Status)
                {
                    if (DateTime.UtcNow - p.StatusChangedTime >= _fiveSecondTimeSpan)
                    {
                        completedItemsToRemove.Add(p.Id);
                    }

                    continue;
                }

                // One faulted task marks the whole row Error, even if other tasks still run. Rows
                // with no tasks are never changed here.
                if (p.Tasks.Any() && p.Tasks.Any(t => t.IsFaulted))
                {
                    itemsToChangeStatus.Add(new Tuple<String, ProgressGridModel.ProgressStatus>(p.Id,
                                                                                                ProgressGridModel
                                                                                                    .ProgressStatus
                                                                                                    .Error));
                    continue;
                }

                // Completed requires a non-empty task list with every task completed; a row with
                // some tasks still running is left as it is.
                if (p.Tasks.Any() && p.Tasks.TrueForAll(t => t.IsCompleted))
                {
                    itemsToChangeStatus.Add(new Tuple<String, ProgressGridModel.ProgressStatus>(p.Id,
                                                                                                ProgressGridModel
                                                                                                    .ProgressStatus
                                                                                                    .Completed));
                }
            }

            // Removal and button refresh share one dispatcher call, so the buttons reflect the
            // removal at once.
            _view.ThreadDispatcher.Invoke(() =>
                                          {
                                              _model.RemoveProgressItems(completedItemsToRemove);
                                              _view.RefreshButtons();
                                          });
            _view.ThreadDispatcher.Invoke(() => _model.ChangeProgressItemsStatus(itemsToChangeStatus));
            _sInProgressTimer = false;
        }

        /// <summary>
        /// Follows each id put into ModifiedItems by OnFileSystemChange. The value counts ticks
        /// since the last detected change, and tracking stops after four quiet ticks.
        /// </summary>
        private void OnUpdateModifiedDateTimerTick(object o)
        {
            // Same skip-on-overlap guard as the progress timer, with its own flag.
            if (_sInModifiedDateTimer)
            {
                return;
            }

            _sInModifiedDateTimer = true;

            foreach (string id in _model.ModifiedItems.Keys)
            {
                bool stopTracking = false;
                SOLRIFENDocument mostRecentDoc =
                    _model.MostRecentDocuments.Find(i => i.Id == id);
                // A document that left the list or whose local file is gone is no longer tracked.
                if (null == mostRecentDoc || !File.Exists(mostRecentDoc.LocalFile))
                {
                    stopTracking = true;
                }
                else
                {
                    FileInfo localFileInfo = new FileInfo(mostRecentDoc.LocalFile);
                    // Size and write time both equal to the stored values mean no new write since
                    // the last tick.
                    if (mostRecentDoc.Size == localFileInfo.Length
                        && mostRecentDoc.ModifiedDate == localFileInfo.LastWriteTime)
                    {
                        int idleSeconds;
                        // Example: a write resets the count to 0. The next tick sees a difference,
                        // stores the new values and bumps the count to 1. Quiet ticks then raise
                        // it to 2, 3 and 4, and the tick after that removes the id.
                        if (!_model.ModifiedItems.TryGetValue(id, out idleSeconds) || idleSeconds >= 4)
                        {
                            stopTracking = true;
                        }
                    }
                    else
                    {
                        // The stored size and date are updated from disk and the list is
                        // persisted, so the next tick sees no change and starts counting idle
                        // time. Single requires exactly one grid row with this id. The grid rows and
                        // the view belong to the UI thread.
                        _view.ThreadDispatcher.Invoke(() =>
                        {
                            SOLRIFENGridModel matchingModel = _model.Documents.Single(i => i.Id == mostRecentDoc.Id);
                            mostRecentDoc.Size = matchingModel.Size = localFileInfo.Length;
                            mostRecentDoc.ModifiedDate = matchingModel.ModifiedDate = localFileInfo.LastWriteTime;
                            SOLRIFENContentHandler.WriteList(_model.MostRecentDocuments);
                            _view.Refresh();
                        });
                    }
                }

                // Removing an id here does not stop a later file event from adding it again with
                // 0.
                if (stopTracking)
                {
                    int value;
                    _model.ModifiedItems.TryRemove(id, out value);
                    continue;
                }

                // If the id was removed by another thread meanwhile, it is re-added at 4, so the
                // next unchanged tick stops tracking it.
                _model.ModifiedItems.AddOrUpdate(id, 4, (key, oldValue) => oldValue + 1);
            }

            _sInModifiedDateTimer = false;
        }

        /// <summary>
        /// Async void: callers return before the token check finishes. With a valid token the
        /// action runs now; otherwise it is queued and the login view is forced open.
        /// </summary>
        private async void CheckAuthToken(Action a = null)
        {
            if (await AuthorizationSingleton.Instance.IsTokenValid())
            {
                a?.Invoke();
                return;
            }

            // Calling without an action only forces the login display and queues nothing.
            if (null != a)
            {
                _model.PostponedActions.Add(a);
            }

            DisplayLogin(true);
        }

        /// <summary>
        /// ToList takes a snapshot, so changes to Documents while the caller loops do not affect
        /// which ids are visited.
        /// </summary>
        IEnumerable<string> GetCurrentlySelectedDocuments()
        {
            return _model.Documents.Where(item => item.IsChecked).Select(item => item.Id).ToList();
        }

        /// <summary>
        /// Syncs every checked document with its PostLockEnable flag, refreshing the buttons after
        /// each one and once more at the end.
        /// </summary>
        private void View_SyncClicked()
        {
            CheckAuthToken(
                async () =>
                {
                    _view.disableMultiUser();
                    // The multi-user menu is disabled before the loop and is not re-enabled here.
                    foreach (string id in this.GetCurrentlySelectedDocuments())
                    {
                        SOLRIFENDocument doc = _model.MostRecentDocuments.Find(i => i.Id == id);
                        try
                        {
                            this._model.SyncFileToSolbenor(id, doc.PostLockEnable);
                            this._view.RefreshButtons();
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    this._view.RefreshButtons();
                });
        }

        /// <summary>
        /// Checks in each checked document under the token check, refreshing the buttons after each
        /// one.
        /// </summary>
        private void View_CheckinClicked()
        {
            CheckAuthToken(() =>
            {
                foreach (string id in GetCurrentlySelectedDocuments())
                {
                    SOLRIFENDocument doc = _model.MostRecentDocuments.Find(i => i.Id == id);
                    _model.CheckinFileToSolbenor(id, doc.PostLockEnable);

                    _view.RefreshButtons();
                }
            });
        }

        /// <summary>
        /// For each checked document, either checks it in, drops it from the list, or keeps it and
        /// only refreshes its stored size and date. The user's answer decides when the file changed
        /// since the last sync.
        /// </summary>
        private void View_UndoCheckoutClicked()
        {
            _view.disableMultiUser();
            foreach (string id in GetCurrentlySelectedDocuments())
            {
                try
                {
                    // Ids with no matching document are skipped.
                    SOLRIFENDocument doc = _model.MostRecentDocuments.Find(i => i.Id == id);
                    if (null == doc)
                    {
                        continue;
                    }

                    bool checkIn = false;
                    FileInfo info = new FileInfo(doc.LocalFile);
                    // An unchanged write time since the last sync skips the prompt, so checkIn
                    // stays false and the document is removed.
                    if (doc.LastSyncModifiedDate != info.LastWriteTime)
                    {
                        MessageBoxResult result =
                            Utils.ShowMessage(
                                string.Format(Resources.SyncChangesBeforeClose, doc.Name),
                                MessageBoxButton.YesNoCancel,
                                MessageBoxImage.Question);

                        // Cancel keeps the document but stores the current size and date, so the
                        // modified-date timer does not treat this write as new.
                        if (MessageBoxResult.Cancel == result)
                        {
                            if (info.LastWriteTime != doc.ModifiedDate)
                            {
                                SOLRIFENGridModel matchingModel = _model.Documents.Single(i => i.Id == id);
                                doc.Size = matchingModel.Size = info.Length;
                                doc.ModifiedDate = matchingModel.ModifiedDate = info.LastWriteTime;
                                SOLRIFENContentHandler.WriteList(_model.MostRecentDocuments);
                                _view.Refresh();
                            }

                            continue;
                        }

                        // Yes checks the document in; No removes it and discards the local changes
                        // from tracking.
                        checkIn = MessageBoxResult.Yes == result;
                    }

                    if (checkIn)
                    {
                        SOLRIFENDocument docToCheckIn = _model.MostRecentDocuments.Find(i => i.Id == id);
                        _model.CheckinFileToSolbenor(id, docToCheckIn.PostLockEnable);
                    }
                    else
                    {
                        _model.RemoveDocument(id);
                    }

                    _view.Refresh();
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Login success from the view goes through the same rebuild as an authorization change.
        /// </summary>
        private async void OnSuccessfulLogin(string userId)
        {
            try
            {
                await handlePostLoginDisplay();
            }
            catch (Exception e)
            {
            }
        }

        private void sendMigrationData(string path)
        {
            string storageURL = SOLRIFENEndpoints.SessionManager.Route(RoutingTableTypes.Accounts) + "/api/storage/v1/files/Company/application/link/file/MigrationData";
            
            HttpClientWrapper client = new HttpClientWrapper();
            FileInfo fi = new FileInfo(path);
            long numBytes = fi.Length;
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            byte[] fileBytes = br.ReadBytes((Int32)numBytes);
            br.Close();
            fs.Close();
            HttpContent content = new ByteArrayContent(fileBytes);
            client.PutAsync(storageURL, content);
        }

        /// <summary>
        /// Fetches the profile of the user behind the current token as a string dictionary; any
        /// exception gives null.
        /// </summary>
        private Dictionary<string, string> getUserInfo()
        {
            try
            {
                HttpClientWrapper httpClient = new HttpClientWrapper();
                SecurityResponse validityResponse = SecurityEndpoints.GetCurrentTokenValidity();
                string url = SOLRIFENEndpoints.SessionManager.Route(RoutingTableTypes.Accounts) + "/api/profiles/v1/users/" + validityResponse.PrismGuid;
                return httpClient.Get<Dictionary<string, string>>(url);
            } catch (Exception e)
            {
                return null;
            }
            
        }

        /// <summary>
        /// Needs an entry for the current user id in ContactToLinkedID, loaded by
        /// InitializeMultiusers just before this call. The company line uses the nickname when set,
        /// otherwise the account name.
        /// </summary>
        private void populateDisplay() {
            _view.clearAvatar();
            if (!string.IsNullOrEmpty(_model.ContactToLinkedID[AuthorizationSingleton.Instance.UserId].displayedNickname))
                _view.UpdateCompany(_model.ContactToLinkedID[AuthorizationSingleton.Instance.UserId].displayedNickname, _model.ContactToLinkedID[AuthorizationSingleton.Instance.UserId].companyName);
            else
                _view.UpdateCompany(_model.ContactToLinkedID[AuthorizationSingleton.Instance.UserId].accountName, _model.ContactToLinkedID[AuthorizationSingleton.Instance.UserId].companyName);

            // The avatar shows the photo URL when the profile has one, otherwise initials from
            // first and last name. A null profile or a missing name key ends in the catch, leaving
            // the avatar cleared.
            try
            {
                Dictionary<string, string> user = this.getUserInfo();
                if (user.ContainsKey("photo")) {
                    string photoUrl = user["photo"];
                    _view.UpdateImage(photoUrl);
                }
                else {
                    _view.UpdateInitials(user["firstName"], user["lastName"]);
                }
            } catch (Exception e)
            {

            }
        }

        /// <summary>
        /// When a directory named by the current account's bluid exists under the application data
        /// path, its whole tree is copied into a directory named by the user id.
        /// </summary>
        private void blueMoonIdDocs()
        {
            string maindir = UserPreferencesFile.UserApplicationDataPath + "\\" + _model.ContactToLinkedID[AuthorizationSingleton.Instance.UserId].bluid;
            if (Directory.Exists(maindir))
            {
                string userDir = UserPreferencesFile.UserApplicationDataPath + "\\" + AuthorizationSingleton.Instance.UserId;
                if (!Directory.Exists(userDir)) {
                    Directory.CreateDirectory(userDir);
                }
                // Subdirectories are recreated first so every file copy below has its target
                // folder in place.
                string[] subdirs = Directory.GetDirectories(maindir, "*", SearchOption.AllDirectories);

                foreach (string dir_path in subdirs)
                {
                    if (!Directory.Exists(dir_path.Replace(maindir, userDir)))
                    {
                        Directory.CreateDirectory(dir_path.Replace(maindir, userDir));
                    }
                }

                // File.Copy with overwrite true replaces a file of the same name already in the
                // user directory.
                foreach (string f_path in Directory.GetFiles(maindir, "*.*", SearchOption.AllDirectories))
                {
                    if (!Directory.Exists(f_path.Replace(maindir, userDir))) {
                        File.Copy(f_path, f_path.Replace(maindir, userDir), true);
                    }
                }
            }
        }

        /// <summary>
        /// Settings stay enabled if either permission check passes, and are disabled only when both
        /// fail.
        /// </summary>
        private void InitializeSettings()
        {
            if (!Utils.HasDatasharingFrp() && !Utils.HasPassiveTimerFrp())
            {
                _view.disableSettings();
            }
        }

        /// <summary>
        /// Anything other than the exact string "true", including a missing setting, disables the
        /// VO entry.
        /// </summary>
        private void InitializeVO()
        {
            if (ConfigurationManager.AppSettings["IsVirtualOffice"] != "true")
            {
                _view.disableVO();
            }
        }

        /// <summary>
        /// Order matters. Metadata is switched to the new user first, so UserId is current before
        /// the linked-account list is filtered by it. The permission check at the end decides
        /// whether queued actions run.
        /// </summary>
        private async Task handlePostLoginDisplay()
        {

            // Runs on every login, including a re-login as the same user; it always clears
            // progress rows.
            changeMetadataFiles(AuthorizationSingleton.Instance.UserId);
            SessionBindings sessionBindings = SOLRIFENEndpoints.SessionManager.SessionBindings;            
            // Cleared first so a session without bindings leaves no help link from a previous
            // user.
            _model.OpenHelpUri = null;

            _model.UpdateMenuItems();
            // With no session bindings the help link, multi-user menu, avatar, settings and VO
            // steps are all skipped, but the permission check still runs.
            if (null != sessionBindings)
            {

                String actorType = SOLRIFENEndpoints.SessionManager.IsStaffUser ? "staff" : "client";
                // The language tag is flipped, so "en-us" becomes "us-en"; a tag without a region,
                // such as "en", stays as it is.
                string[] fields = (ConfigurationManager.AppSettings["Language"] ?? "en-us").ToLower().Split('-');
                // The last path segment of the help URL depends on whether the session is a staff
                // user.
                string lang = fields.Length > 1 ? string.Format("{0}-{1}", fields[1], fields[0]) : fields[0];
                _model.OpenHelpUri =
                    new Uri(string.Format("{0}/ua/help/{1}/{2}/core/documents/solbenor-link.htm", SOLRIFENEndpoints.SessionManager.Route(RoutingTableTypes.Accounts), lang, actorType));
                // The code below reads the linked-account list, so it waits for it to load.
                await InitializeMultiusers();
                blueMoonIdDocs();

                populateDisplay();
                InitializeSettings();
                InitializeVO();
            }


            // Only a grant of OpenLocally on the drive feature runs the postponed actions;
            // otherwise they stay queued.
            if (SOLRIFENEndpoints.SessionManager.IsFeatureResourcePermissionGranted("SolbenorDrive",
                                                                               ResourcePermissionTypes.OpenLocally))
            {
                handleSuccessfulLogin();
            }
            else
            {
                handleNotPermitted();
            }
        }

        /// <summary>
        /// Switches model state to another user. Progress rows are cleared for every call, but the
        /// rest runs only when the user id changes.
        /// </summary>
        private void changeMetadataFiles(string currentUserId)
        {
            _model.ProgressItems.Clear();
            if (currentUserId == _model.UserId)
            {
                return;
            }

            // Actions queued under a previous user are dropped on a switch. On the first login
            // UserId is blank, so actions queued before any login survive and run in
            // handleSuccessfulLogin.
            if (!String.IsNullOrWhiteSpace(_model.UserId))
            {
                _model.PostponedActions.Clear();
            }

            _model.UserId = currentUserId;
            _model.Username = LoginModel.CreateFromRegistry().Username;
			// The content handler's file name is set before LoadDocuments, so the list is read
			// from the new user's file.
			SOLRIFENContentHandler.SetFilename(currentUserId);
            _model.LoadDocuments();
            _view.SetInitialSort();
        }
        /// <summary>
        /// Deletes the token and shows login without forcing the access window open.
        /// </summary>
        private void View_LogoutClicked()
        {
            AuthorizationSingleton.Instance.DeleteToken();
            DisplayLogin(false);
        }
        private void View_HelpClicked()
        {
            _model.OpenHelp();
        }
        private void View_SettingsClicked()
        {
            _model.OpenSettings();
        }
        private void View_VOClicked()
        {
            _model.OpenSolbenor();
        }
        /// <summary>
        /// A menu item with no OnClicked delegate is ignored.
        /// </summary>
        private void View_MenuItemClicked(MenuItem i)
        {
            if (null != i.OnClicked)
            {
                i.OnClicked();
            }
        }

        /// <summary>
        /// Opens the local copy directly, without a token check.
        /// </summary>
        private void View_OpenFileHandler(String id)
        {
            SOLRIFENDocument doc =
                _model.MostRecentDocuments.Find(i => i.Id == id);
            _model.Open(doc.LocalFile, doc.Name);
        }

        /// <summary>
        /// Opening the document's path needs a valid token, so it may be postponed until after
        /// login.
        /// </summary>
        private void View_OpenPathHandler(String id)
        {
            CheckAuthToken(() =>
            {
                SOLRIFENDocument doc =
                    _model.MostRecentDocuments.Find(i => i.Id == id);
                _model.OpenDocumentPath(doc.Id);
            });
        }

        /// <summary>
        /// Removes one progress row immediately, regardless of its status.
        /// </summary>
        private void View_RemoveProgressItemHandler(String id)
        {
            _model.RemoveProgressItems(new List<String> { id });
        }
        private void View_CheckinNewClicked(String name)
        {
            _model.CheckinNewFileToSolbenor(name);
        }

        private void View_SaveLocallyClicked(SaveLocallyInfo info)
        {
            _model.SaveFileLocally(info);
        }

        /// <summary>
        /// Five-second wait used between polls in View_LinkedAcctClickedHandler.
        /// </summary>
        private async Task DelayTask()
        {
            await Task.Delay(5000);
        }

        /// <summary>
        /// Waits until no progress row is Processing, polling every five seconds, then switches to
        /// the chosen linked account and rebuilds the display if the token is created.
        /// </summary>
        private async void View_LinkedAcctClickedHandler(String id)
        {

            List<ProgressGridModel> tasks = _model.ProgressItems.Where(task => task.Status == ProgressGridModel.ProgressStatus.Processing).ToList();
            while (tasks.Count > 0)
            {
                await DelayTask();
                tasks = _model.ProgressItems.Where(task => task.Status == ProgressGridModel.ProgressStatus.Processing).ToList();
            }
            if (tasks.Count == 0)
            {
                // The id picks the map entry whose linkedAccountId is passed with it, so the id
                // has to be a key of ContactToLinkedID.
                if ((await AuthorizationSingleton.Instance.CreateLinkedToken(id, _model.ContactToLinkedID[id].linkedAccountId)))
                    await handlePostLoginDisplay();
            }
        }

        private void View_ExitClicked()
        {
            Application.Current.Shutdown(0);
        }

        /// <summary>
        /// Shows the message with an OK button and the Hand icon.
        /// </summary>
        private void displayError(string message)
        {
            Utils.ShowMessage(message, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Queued actions run in the order they were added, then the queue is emptied.
        /// </summary>
        private void handleSuccessfulLogin()
        {
            _view.SuccessfulLoginResponse();

            _model.PostponedActions.ForEach(a =>
            {
                a();
            });
            _model.PostponedActions.Clear();
        }

        private void handleNotPermitted()
        {
            _view.NoPermissionResponse();
        }

        /// <summary>
        /// Converts a write event into "this document changed" by taking the file's parent
        /// directory name as the document id. This expects each local file to sit in a folder named
        /// by its id.
        /// </summary>
        private void OnFileSystemChange(object sender, FileSystemEventArgs e)
        {
            // Events for directories themselves are ignored.
            if (Directory.Exists(e.FullPath))
            {
                return;
            }

            string parent = Path.GetDirectoryName(e.FullPath);
            if (null == parent || !Directory.Exists(parent))
            {
                return;
            }

            // Example: a write to ...\X\report.docx gives the id X.
            string id = Path.GetFileName(parent);
            SOLRIFENDocument doc =
                _model.MostRecentDocuments.Find(i => i.Id == id);
            if (null == doc || !File.Exists(doc.LocalFile))
            {
                return;
            }

            // Starts or restarts the idle count at 0, which the modified-date timer raises by one
            // per quiet tick.
            _model.ModifiedItems.AddOrUpdate(id, 0, (key, oldValue) => 0);
        }

        /// <summary>
        /// Drops the first occurrence of the handler prefix, then decodes the rest as Base64 UTF-8
        /// JSON into a request. On any failure the remaining text is used as the request URL.
        /// </summary>
        private static OpenDocumentRequest ToOpenDocumentRequest(string url)
        {
            int index = url.IndexOf(SolbenorHandler, StringComparison.Ordinal);
            string decoded = -1 != index ? url.Remove(index, SolbenorHandler.Length) : url;
            try
            {
                // Invalid Base64 or JSON both lead to the catch below.
                byte[] bytes = Convert.FromBase64String(decoded);
                return JsonConvert.DeserializeObject<OpenDocumentRequest>(System.Text.Encoding.UTF8.GetString(bytes));
            }
            catch
            {
                // There was some exception converting the URL so try opening it as-is
                return new OpenDocumentRequest { Url = decoded };
            }
        }

        /// <summary>
        /// Parses the argument string and saves its four paths as the only entry under "Migrations"
        /// in the preferences data file, under the token check.
        /// </summary>
        public void AddMigration(string s)
        {
            CheckAuthToken(() =>
            {
                // Example: "a=P1 b=P2 --statusCheck=P3 c=P4". The source is "a=P1", the migration
                // token "b=P2", the status token "--statusCheck=P3" and the prior token "c=P4".
                int spaceIndex = s.IndexOf(' ');
                string srcPath = s.Substring(0, spaceIndex);
                int statusCheckIndex = s.IndexOf(" --statusCheck", spaceIndex + 1, StringComparison.Ordinal);
                string migrationPath = s.Substring(spaceIndex + 1, statusCheckIndex - (spaceIndex + 1));
                int migrationIndex = s.IndexOf(' ', statusCheckIndex + 1);
                string statusCheckPath = s.Substring(statusCheckIndex + 1, migrationIndex - (statusCheckIndex + 1));
                string priorPath = s.Substring(migrationIndex + 1);
                // Each token keeps the text after its last '='; a token without '=' is kept whole,
                // since LastIndexOf gives -1 and +1 gives 0.
                srcPath = srcPath.Substring(srcPath.LastIndexOf('=') + 1);
                migrationPath = migrationPath.Substring(migrationPath.LastIndexOf('=') + 1);
                statusCheckPath = statusCheckPath.Substring(statusCheckPath.LastIndexOf('=') + 1);
                priorPath = priorPath.Substring(priorPath.LastIndexOf('=') + 1);
                UserPreferencesFile fileObj = new UserPreferencesFile();
                string json_str = File.ReadAllText(UserPreferencesFile.DataFilePath);
                Dictionary<string, object> loadMap = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json_str);
                // A new dictionary replaces any existing "Migrations" value, so earlier entries
                // are not kept.
                Dictionary<string, List<string>> migrationRecord = new Dictionary<string, List<string>>();
                migrationRecord[srcPath] = new List<string>() { migrationPath, statusCheckPath, priorPath };
                loadMap["Migrations"] = migrationRecord;
                json_str = new JavaScriptSerializer().Serialize(loadMap);
                File.WriteAllText(UserPreferencesFile.DataFilePath, json_str);
            });
        }

        /// <summary>
        /// Handles a protocol URL under the token check. It stops if access is denied or the
        /// request names a different contact. It then either opens the existing local copy or locks
        /// and downloads the document.
        /// </summary>
        public void HandleProtocolFiring(string url)
        {
            CheckAuthToken(() =>
            {
                if (OpenLocalAccess.AccessDenied == _view.OpenAccess())
                {
                    return;
                }
                OpenDocumentRequest openDocumentRequest = ToOpenDocumentRequest(url);
                // The mismatch check applies only when the request carries a non-blank UserId; it
                // compares the model's user with the request's contactId.
                if (!String.IsNullOrWhiteSpace(openDocumentRequest.UserId) && _model.UserId != openDocumentRequest.contactId)
                {
                    displayError(string.Format(Resources.OpenFailedUserMismatch, openDocumentRequest.Name,
                                               Resources.ApplicationName));
                    return;
                }

                bool cancelLock = false;
                // A blank document id ends the handler without any message.
                string docId = SOLRIFENDocument.DocumentIdFromUrl(openDocumentRequest.Url);
                SOLRIFENDocument doc = null;
                if (!string.IsNullOrWhiteSpace(docId))
                {
                    doc = _model.MostRecentDocuments.Find(i => i.Id == docId);
                    // The prompt is shown only when a local copy exists on disk; otherwise the
                    // flow goes straight to the lock attempt.
                    if (doc != null && !string.IsNullOrWhiteSpace(doc.LocalFile) && File.Exists(doc.LocalFile))
                    {
                        try
                        {
                            // Opening for write and closing at once probes whether another program
                            // holds the file; failure goes to the "already opened" message.
                            using (File.OpenWrite(doc.LocalFile))
                            {
                            }
                            MessageBoxResult result = Utils.ShowMessage(
                                string.Format(Resources.DocumentAlreadyExists, openDocumentRequest.Name ?? doc.Name,
                                              Resources.ApplicationName),
                                MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                            // Cancel stops; No sets cancelLock to open the local copy without
                            // locking; Yes goes on to take a lock and reopen from the URL.
                            if (result == MessageBoxResult.Cancel)
                            {
                                return;
                            }

                            cancelLock = MessageBoxResult.No == result;
                        }
                        catch (Exception)
                        {
                            Utils.ShowMessage(
                                string.Format(Resources.DocumentAlreadyOpenedForEditing,
                                              openDocumentRequest.Name ?? doc.Name,
                                              Resources.ApplicationName), MessageBoxButton.OK,
                                MessageBoxImage.Exclamation);
                            return;
                        }
                    }
                    // Open the doc at the local file location if it is already on user's machine.
                    if (cancelLock)
                    {
                        _model.Open(doc.LocalFile, doc.Name);
                    }
                    // Lock the document and open the file if it exists.
                    else if (LockEndpoints.CanCreateLock(docId))
                    {
                        _model.AddAndOpenNewDocumentFromUrl(openDocumentRequest);
                    }
                    // Fail if lock not successful
                    else
                    {
                        displayError(string.Format(Resources.LockFailure, openDocumentRequest.Name));
                    }
                }
            });
        }

        /// <summary>
        /// False while any progress row has tasks, none of them faulted and not all completed;
        /// errored, finished and task-less rows do not block exit.
        /// </summary>
        public bool CanExitApplication
        {
            get
            {
                return !_model.ProgressItems.Any(p => p.Tasks.Any() && !p.Tasks.Any(t => t.IsFaulted)
                                                      && !p.Tasks.TrueForAll(t => t.IsCompleted));
            }
        }
        static void PadToMultipleOf(ref byte[] src, int pad)
        {
            int len = (src.Length + pad - 1) / pad * pad;
            Array.Resize(ref src, len);
        }

        /// <summary>
        /// Forces the login display when the token is not valid; with a valid token it does
        /// nothing.
        /// </summary>
        public void DisplayLoginIfNotAuthorized()
        {
            CheckAuthToken();
        }
    }
}

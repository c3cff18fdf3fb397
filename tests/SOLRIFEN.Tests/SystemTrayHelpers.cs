using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Windows.Threading;
using SOLRIFENEndpoints;
using SOLRIFENEndpoints.SecurityServices.DTOs;
using SystemTray;
using SystemTray.Enums;
using SystemTray.HelperClasses;
using SystemTray.Interfaces;

namespace SOLRIFEN.Tests
{
    internal static class Tray
    {
        /// <summary>
        /// The real controller, less what cannot run here: it marshals AuthorizationSingleton.Changed
        /// through Dispatcher.Invoke(Action), which Mono's WindowsBase lacks, so that subscription is
        /// taken off again (later sign-ins in this process would run into it); its file watcher is
        /// stopped as the test ends with it.
        /// </summary>
        public static MainController Controller(TrayView view, TrayModel model)
        {
            // The non-public "Changed" field holds the singleton's event delegate. It is read
            // before the controller subscribes.
            FieldInfo changed = typeof(AuthorizationSingleton).GetField("Changed", BindingFlags.Instance | BindingFlags.NonPublic);
            object before = changed.GetValue(AuthorizationSingleton.Instance);
            var controller = new MainController(view, model);
            // Writing back the saved delegate drops only what the MainController constructor
            // added. Any earlier subscribers stay.
            changed.SetValue(AuthorizationSingleton.Instance, before);
            ((FileSystemWatcher)typeof(MainController).GetField("_watcher", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller)).Dispose();
            return controller;
        }
    }

    /// <summary>
    /// The controller in an AppDomain of its own whose appSettings hold the Language entry of the
    /// shipped TaskManager.exe.config (whose process hosts the tray window), if it has one;
    /// AppSettings can't be changed once a process has read them.
    /// </summary>
    public sealed class ShippedSettingsTray : MarshalByRefObject
    {
        /// <summary>Signs the user in to the controller; gives the help link and the accounts to switch to.</summary>
        public static (string Help, string[] Linked) AfterSignIn(string domain, string user)
        {
            // This starts from the test host's own config, so the child domain keeps the host's
            // other sections and only gains appSettings.
            var config = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            var shipped = XDocument.Load(Path.Combine(TaskUIAppRunner.BuildFolder, "TaskManager.exe.config")).Root.Element("appSettings").Elements("add");
            // Only the Language key is copied. With no such entry the appSettings element is left
            // empty. The shipped config must have an appSettings element, or Element returns null
            // here.
            config.Root.AddFirst(new XElement("appSettings", shipped.Where(e => (string)e.Attribute("key") == "Language")));
            // A GUID in the name gives every call its own config file.
            string file = Path.Combine(Path.GetTempPath(), "solrifen-tray-" + Guid.NewGuid().ToString("N") + ".config");
            config.Save(file);
            // ApplicationBase is the build folder, so the child domain resolves the shipped
            // assemblies from there. The config path also serves as the domain's name.
            var appDomain = AppDomain.CreateDomain(file, null, new AppDomainSetup { ApplicationBase = TaskUIAppRunner.BuildFolder, ConfigurationFile = file });
            try
            {
                // The class derives from MarshalByRefObject, so this returns a proxy and SignIn
                // runs inside the child domain.
                var tray = (ShippedSettingsTray)appDomain.CreateInstanceAndUnwrap(typeof(ShippedSettingsTray).Assembly.FullName, typeof(ShippedSettingsTray).FullName);
                return tray.SignIn(domain, user);
            }
            finally
            {
                // The domain and its temp config are removed even when the sign-in throws.
                AppDomain.Unload(appDomain);
                File.Delete(file);
            }
        }

        public (string Help, string[] Linked) SignIn(string domain, string user)
        {
            // Statics are per AppDomain, so the domain has to be set again inside the child.
            BlueMoonEndpoint.Domain = domain;
            var view = new TrayView();
            var model = new TrayModel();
            Tray.Controller(view, model);
            view.OnSuccessfulLogin(user);
            // Help is null when the controller set no help Uri.
            return (model.OpenHelpUri?.AbsoluteUri, model.ContactToLinkedID.Keys.ToArray());
        }
    }

    /// <summary>Records what the controller shows.</summary>
    internal class TrayView : IMainView
    {
        /// <summary>
        /// Each view call is recorded in order as a short string, and the tests compare these
        /// strings exactly. Changing any of them changes those assertions.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// This is filled by addUserLogin and emptied by clearLinkedAccts.
        /// </summary>
        public readonly List<(string Firm, string Account, string Id)> Logins = new List<(string, string, string)>();
        public Action SyncClicked { get; set; }
        public Action CheckinClicked { get; set; }
        public Action UndoCheckoutClicked { get; set; }
        public Action LogoutClicked { get; set; }
        public Action<MenuItem> MenuItemClicked { get; set; }
        public Action<string> OnSuccessfulLogin { get; set; }
        public Action<string> OpenFileHandler { get; set; }
        public Action<string> OpenPathHandler { get; set; }
        public Action<string> RemoveProgressItemHandler { get; set; }
        public Action<string> LinkedAcctClicked { get; set; }
        public Action<string> CheckinNewClicked { get; set; }
        public Action<SaveLocallyInfo> SaveLocallyClicked { get; set; }
        public Action HelpClicked { get; set; }
        public Action SettingsClicked { get; set; }
        public Action VOClicked { get; set; }
        public Dispatcher ThreadDispatcher => null;
        public void ForceLoginDisplay() => Calls.Add("login");
        public void SuccessfulLoginResponse() => Calls.Add("main");
        public void NoPermissionResponse() => Calls.Add("not permitted");
        public void SetInitialSort() { }
        public void Refresh() { }
        public void RefreshButtons() { }
        public void UpdateImage(string base64Avatar) => Calls.Add("image " + base64Avatar);
        public void UpdateCompany(string displayName, string companyDisplay) => Calls.Add("company " + displayName + " / " + companyDisplay);
        public void UpdateInitials(string firstName, string lastName) => Calls.Add("initials " + firstName + " " + lastName);
        public void addUserLogin(string firmName, string acctName, string userID) => Logins.Add((firmName, acctName, userID));
        public void disableMultiUser() => Calls.Add("single user");
        public void clearLinkedAccts() => Logins.Clear();
        public void disableSettings() { }
        public void disableVO() { }
        public void enableMultiUser() => Calls.Add("multi user");
        public void clearAvatar() { }
        /// <summary>
        /// Always LoginRequired.
        /// </summary>
        public OpenLocalAccess OpenAccess() => OpenLocalAccess.LoginRequired;
        public void SetDataContext(object dataContext) { }
    }

    /// <summary>
    /// Stands in for MainModel, whose constructor cannot run under Mono (its grid rows hold WPF
    /// image types); keeps the state the controller reads and writes.
    /// </summary>
    internal class TrayModel : IMainModel
    {
        private string _userId;
        public System.Windows.Forms.Control ParentControl { get; set; }
        public List<SOLRIFENDocument> MostRecentDocuments { get; } = new List<SOLRIFENDocument>();
        public Dictionary<string, LinkedAccount> ContactToLinkedID { get; set; } = new Dictionary<string, LinkedAccount>();
        /// <summary>
        /// Documents and MenuItems are null, so any caller that enumerates them gets a
        /// NullReferenceException.
        /// </summary>
        public ObservableCollection<SOLRIFENGridModel> Documents => null;
        public SolrifenObservableCollection<ProgressGridModel> ProgressItems { get; } = new SolrifenObservableCollection<ProgressGridModel>();
        public ConcurrentDictionary<string, int> ModifiedItems { get; } = new ConcurrentDictionary<string, int>();
        public List<Action> PostponedActions { get; } = new List<Action>();
        public ObservableCollection<MenuItem> MenuItems => null;
        public string Username { get; set; }
        public string DocPathConst => UserPreferencesFile.UserApplicationDataPath;
        public Uri OpenHelpUri { get; set; }
        public NotificationModel CurrentNotification { get; set; }

        /// <summary>
        /// The field is assigned inside Path.Combine before the folder is made. A null value makes
        /// Path.Combine throw.
        /// </summary>
        public string UserId
        {
            get => _userId;
            // As MainModel: the user's folder is made when the user is set.
            set => Directory.CreateDirectory(Path.Combine(DocPathConst, _userId = value));
        }

        public void UpdateMenuItems() { }
        public void LoadDocuments() { }
        /// <summary>
        /// Members the tests are not meant to reach throw, so an unexpected call fails the test
        /// instead of passing unseen.
        /// </summary>
        public void AddAndOpenNewDocumentFromUrl(OpenDocumentRequest d) => throw new NotSupportedException();
        public void SyncFileToSolbenor(string id, bool postLockEnable) => throw new NotSupportedException();
        public void CheckinFileToSolbenor(string id, bool postLockEnable) => throw new NotSupportedException();
        public void Open(string name, string description, string progressId = null) => throw new NotSupportedException();
        public void OpenDocumentPath(string id) => throw new NotSupportedException();
        public void OpenHelp() => throw new NotSupportedException();
        public void OpenSettings() => throw new NotSupportedException();
        public void OpenSolbenor() => throw new NotSupportedException();
        public void CheckinNewFileToSolbenor(string name) => throw new NotSupportedException();
        public void SaveFileLocally(SaveLocallyInfo saveLocInfo) => throw new NotSupportedException();
        public void RemoveDocument(string id, string progressId = null) => throw new NotSupportedException();
        public void ChangeProgressItemsStatus(List<Tuple<string, ProgressGridModel.ProgressStatus>> itemsToChange) => throw new NotSupportedException();
        public void RemoveProgressItems(List<string> itemsToRemove) => throw new NotSupportedException();
    }
}

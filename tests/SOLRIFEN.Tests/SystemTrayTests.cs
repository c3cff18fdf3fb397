using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using SOLRIFENEndpoints;
using SystemTray.HelperClasses;
using Xunit;

namespace SOLRIFEN.Tests
{
    /// <summary>
    /// These tests share the collection with SignInTests, because both change the stored token and
    /// users.json.
    /// </summary>
    [Collection("Service")]
    public class SystemTrayTests : IDisposable
    {
        private readonly List<string> _users = new List<string>();
        private readonly ServiceFixture _service;

        public SystemTrayTests(ServiceFixture service)
        {
            _service = service;
            BlueMoonEndpoint.Domain = _service.Service.Address;
            // The tray's users join the fixture's (the stand-in reads users.json on each request).
            string users = Path.Combine(service.DataFolder, "users.json");
            // xUnit builds a new instance per test, and Ada is fixed for the run. The check stops
            // each test from appending the users again.
            if (!File.ReadAllText(users).Contains(Ada))
                File.WriteAllText(users, JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<object>>(File.ReadAllText(users)).Concat(Users())));
            // Each test starts signed out.
            AuthorizationSingleton.Instance.DeleteToken();
        }

        private string SignIn(string username)
        {
            _service.SignIn(username, ServiceFixture.Password);
            return AuthorizationSingleton.Instance.UserId;
        }

        public void Dispose()
        {
            AuthorizationSingleton.Instance.DeleteToken();
            // The folders for Ada and Solo are made when a TrayModel's UserId is set. They are
            // removed along with the per-test folders.
            foreach (string user in _users.Concat(new[] { Ada, Solo }))
            {
                string folder = Path.Combine(UserPreferencesFile.UserApplicationDataPath, user);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }

            // Preferences are only rewritten when a Migrations entry exists.
            if (MigrationEntry() != null) RemoveMigrations();
        }

        /// <summary>
        /// The GUID in the name keeps each test's folder apart from the others and from real users.
        /// </summary>
        private string NewUserFolder()
        {
            // MainModel creates the user's folder when its UserId is set; MainModel itself cannot
            // be constructed under Mono (its grid rows hold WPF image types).
            string user = "tray-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(UserPreferencesFile.UserApplicationDataPath, user));
            _users.Add(user);
            return user;
        }

        private static SOLRIFENDocument Doc(string id, string name) => new SOLRIFENDocument
        {
            Id = id, Name = name, ParentId = "f1", ParentType = "folders", Type = "docx", Size = 1536,
            ModifiedDate = new DateTime(2026, 3, 4, 5, 6, 7), RemotePath = "|firmdocuments|/Ledgers",
            LocalFile = "/tmp/" + name, PostLockEnable = true
        };

        [Fact]
        public void ContentHandlerKeepsAUsersDocumentListAcrossAWriteAndARead()
        {
            string user = NewUserFolder();
            SOLRIFENContentHandler.SetFilename(user);
            SOLRIFENContentHandler.WriteList(new List<SOLRIFENDocument> { Doc("d1", "Calleria ledger.docx") });

            var read = Assert.Single(SOLRIFENContentHandler.ReadList());
            Assert.Equal(("d1", "Calleria ledger.docx", "f1", "folders", 1536L, true), (read.Id, read.Name, read.ParentId, read.ParentType, read.Size, read.PostLockEnable));
            Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7), read.ModifiedDate);
            // The "|firmdocuments|" marker in RemotePath must show as "Firm Documents".
            Assert.Equal("Firm Documents/Ledgers", read.RemoteDisplayPath);
        }

        [Fact]
        public void ContentHandlerStartsANewUserEmptyAndKeepsTheFirstUsersListWhenSwitchingBack()
        {
            string first = NewUserFolder(), second = NewUserFolder();
            SOLRIFENContentHandler.SetFilename(first);
            SOLRIFENContentHandler.WriteList(new List<SOLRIFENDocument> { Doc("d1", "a.docx") });

            SOLRIFENContentHandler.SetFilename(second);
            // A user with no list of their own reads an empty list, not the previous user's.
            Assert.Empty(SOLRIFENContentHandler.ReadList());

            SOLRIFENContentHandler.SetFilename(first);
            Assert.Equal("d1", Assert.Single(SOLRIFENContentHandler.ReadList()).Id);
        }

        // Ada signs in with three linked accounts (hers, one with a nickname, one without) and may
        // open documents locally; Solo has only his own account and no such permission.
        private static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Run is eight hex characters from a GUID. It makes the contact ids unique per run, so
        /// users appended to users.json by earlier runs do not match.
        /// </summary>
        private static readonly string Ada = "c-ada-" + Run, Solo = "c-solo-" + Run;

        /// <summary>
        /// These objects are serialized into users.json, so the property names must be the ones the
        /// service reads. Ada's second linked account has a nickname and her third has none.
        /// </summary>
        private static object[] Users() => new object[]
        {
            new
            {
                username = "ada.tray", password = ServiceFixture.Password, contactId = Ada, companyId = "co-1", firstName = "Ada", lastName = "Minerex",
                permissions = new Dictionary<string, object> { { "SolbenorDrive", new { OpenLocally = "Granted" } } },
                infrastructureAccessControls = new[] { "SOLRIFEN_ResourceLocking" },
                linkedAccounts = new[]
                {
                    new { linkedAccountId = "L-1", username = "ada.tray", contactId = Ada, bluid = "b-1", companyName = "Solbenor North", accountName = "Ada", displayedNickname = (string)null },
                    new { linkedAccountId = "L-2", username = "solo.tray", contactId = Solo, bluid = "b-2", companyName = "Calleria Ltd", accountName = "Ada (second)", displayedNickname = "Calleria books" },
                    new { linkedAccountId = "L-3", username = "solo.tray", contactId = "c-third-" + Run, bluid = "b-3", companyName = "Minerex", accountName = "Ada (third)", displayedNickname = (string)null }
                }
            },
            new
            {
                username = "solo.tray", password = ServiceFixture.Password, contactId = Solo, companyId = "co-2", firstName = "Solo", lastName = "Tray",
                linkedAccounts = new[] { new { linkedAccountId = "S-1", username = "solo.tray", contactId = Solo, bluid = "b-2", companyName = "Calleria Ltd", accountName = "Solo" } }
            }
        };

        [Fact]
        public void WithTheShippedLanguageSignInGivesTheHelpLinkAndTheAccountsToSwitchTo()
        {
            var shown = ShippedSettingsTray.AfterSignIn(_service.Service.Address, SignIn("ada.tray"));

            // The language segments match any lowercase pair, so the test does not depend on which
            // Language the shipped config holds.
            Assert.Matches("/ua/help/[a-z]+-[a-z]+/[a-z]+/core/documents/solbenor-link.htm$", shown.Help);
            // The map keys include the signed-in contact. Only the view's switch list leaves it
            // out.
            Assert.Equal(new[] { Ada, Solo, "c-third-" + Run }, shown.Linked);
        }

        [Fact]
        public void AfterSignInTheControllerFillsTheLinkedAccountsAndLeavesTheSignedInUserOutOfTheSwitchList()
        {
            string user = SignIn("ada.tray");
            var view = new TrayView();
            var model = new TrayModel();
            Tray.Controller(view, model);

            view.OnSuccessfulLogin(user);

            Assert.Equal(new[] { Ada, Solo, "c-third-" + Run }, model.ContactToLinkedID.Keys);
            // L-1, the signed-in contact, is left out. Each entry shows the nickname where one is
            // set, otherwise the account name.
            Assert.Equal(new[] { ("Calleria Ltd", "Calleria books", Solo), ("Minerex", "Ada (third)", "c-third-" + Run) }, view.Logins);
            // Order matters here: the multi-user switch comes first and "main" comes last.
            Assert.Equal(new[] { "multi user", "company Ada / Solbenor North", "initials Ada Minerex", "main" }, view.Calls);
        }

        [Fact]
        public void WithOnlyItsOwnAccountSwitchingIsOffAndWithoutOpenLocallyTheViewSaysNotPermitted()
        {
            string user = SignIn("solo.tray");
            var view = new TrayView();
            Tray.Controller(view, new TrayModel());

            view.OnSuccessfulLogin(user);

            Assert.Empty(view.Logins);
            // With a single linked account the view gets "single user". Without OpenLocally the
            // last call is "not permitted" instead of "main".
            Assert.Equal(new[] { "single user", "company Solo / Calleria Ltd", "initials Solo Tray", "not permitted" }, view.Calls);
        }

        private const string MigrationArguments = "--type=SolbenorLedger /srv/migrations/7f3c ledger --statusCheck=30 .pdf,.docx";

        /// <summary>The entry as MigrationTask and Migrations read it.</summary>
        private static ArrayList MigrationEntry()
        {
            new UserPreferencesFile();
            var preferences = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(UserPreferencesFile.DataFilePath));
            return preferences != null && preferences.TryGetValue("Migrations", out object migrations) && ((Dictionary<string, object>)migrations).TryGetValue("SolbenorLedger", out object entry)
                ? (ArrayList)entry : null;
        }

        private static void RemoveMigrations()
        {
            new UserPreferencesFile();
            var preferences = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(UserPreferencesFile.DataFilePath)) ?? new Dictionary<string, object>();
            preferences.Remove("Migrations");
            File.WriteAllText(UserPreferencesFile.DataFilePath, new JavaScriptSerializer().Serialize(preferences));
        }

        [Fact]
        public void AddMigrationWithTheArgumentsTaskManagerForwardsWritesTheEntryMigrationsRead()
        {
            RemoveMigrations();
            SignIn("ada.tray");
            var controller = Tray.Controller(new TrayView(), new TrayModel());

            controller.AddMigration(MigrationArguments);

            // This polls up to 100 times at 100 ms, 10 s in all, before the entry is read.
            for (int i = 0; i < 100 && MigrationEntry() == null; i++) Thread.Sleep(100);
            // The --type value selects the key, and the path containing a space stays one item.
            // The entry holds the path, "30" and the extension list, in that order.
            Assert.Equal(new[] { "/srv/migrations/7f3c ledger", "30", ".pdf,.docx" }, MigrationEntry().Cast<string>());
        }

        [Fact]
        public void AMigrationAddedBeforeSignInWaitsForTheSignInAndIsThenWritten()
        {
            RemoveMigrations();
            var view = new TrayView();
            var controller = Tray.Controller(view, new TrayModel());

            controller.AddMigration(MigrationArguments);
            // This waits the same way for the view to be asked for a login. Until then no entry
            // may exist.
            for (int i = 0; i < 100 && !view.Calls.Contains("login"); i++) Thread.Sleep(100);
            Assert.Contains("login", view.Calls);
            Assert.Null(MigrationEntry());

            // The held migration is written during OnSuccessfulLogin, so the next line reads it
            // without waiting.
            view.OnSuccessfulLogin(SignIn("ada.tray"));

            Assert.Equal("30", MigrationEntry()[1]);
        }

        [Fact]
        public void OpeningADocumentsFolderOnlineGoesThroughASignOnLinkToThatFolder()
        {
            SignIn("ada.tray");
            var inProject = new SOLRIFENDocument { ClientId = "cl-9", ProjectId = "p-4", ParentId = "f-2" };
            // A ParentId equal to ProjectId marks the project root. Its link ends at "folders"
            // with no folder id.
            var projectRoot = new SOLRIFENDocument { ClientId = "cl-9", ProjectId = "p-4", ParentId = "p-4" };
            inProject.BuildRemoteUri().Wait();
            projectRoot.BuildRemoteUri().Wait();

            using (var web = new System.Net.WebClient())
            {
                // The closing quote ties the match to the end of the URL, so a longer path would
                // not match.
                Assert.Contains(_service.Service.Address + "/#/documents/clients/cl-9/storage/p-4/folders/f-2\"", web.DownloadString(inProject.RemoteUri));
                Assert.Contains(_service.Service.Address + "/#/documents/clients/cl-9/storage/p-4/folders\"", web.DownloadString(projectRoot.RemoteUri));
            }
        }

        [Fact]
        public void ADocumentOpenedFromALinkLandsUnderTheUserAndItsIdWithItsOnlinePath()
        {
            // A project, two folders and the document, as the stand-in keeps them (see README).
            string storage = Path.Combine(_service.DataFolder, "storage"), doc = "d-" + Guid.NewGuid().ToString("N");
            void Put(string path, object value)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(storage, path)));
                // Strings are written as they are, and other values are written as JSON.
                File.WriteAllText(Path.Combine(storage, path), value as string ?? JsonConvert.SerializeObject(value));
            }
            Put("projects/p-" + Run + ".json", new { name = "Minerex 2026", primaryAssociationId = "client-7", primaryAssociationName = "Calleria Ltd" });
            Put("folders/r-" + Run + ".json", new { name = "Accounts", parentId = "p-" + Run });
            Put("folders/f-" + Run + ".json", new { name = "Budgets", parentId = "r-" + Run });
            // The document is a file under its folder and its own id. Its six bytes, "ledger",
            // give the Size of 6 checked below.
            Put("folders/f-" + Run + "/" + doc + "/Ledger 2026.xlsx", "ledger");
            string user = SignIn("ada.tray");

            // As MainModel.AddAndOpenNewDocumentFromUrl does with the link's Url.
            var document = new SOLRIFENDocument("/api/storage/v1/folders/f-" + Run + "/documents/" + doc, user);

            Assert.Equal(Path.Combine(UserPreferencesFile.UserApplicationDataPath, user, doc, "Ledger 2026.xlsx"), document.LocalFile);
            Assert.Equal("ledger", File.ReadAllText(document.LocalFile));
            Assert.Equal(("Ledger 2026.xlsx", "xlsx", 6L, "p-" + Run, "client-7"), (document.Name, document.Type, document.Size, document.ProjectId, document.ClientId));
            // The display path is the client name plus " - Storage", then the project name, then
            // the folders from the root down.
            Assert.Equal("Client Documents/Calleria Ltd - Storage/Minerex 2026/Accounts/Budgets", document.RemoteDisplayPath);
            // The session grants resource locking, so the document is locked for Ada.
            Assert.True(document.PostLockEnable);
            Assert.Contains(doc, File.ReadAllText(Path.Combine(_service.DataFolder, "locks.json")));

            // A document whose name has no extension opens too, with no type.
            Put("folders/f-" + Run + "/" + doc + "-2/Ledger", "ledger");
            // A name with no extension gives an empty type, not null.
            Assert.Equal("", new SOLRIFENDocument("/api/storage/v1/folders/f-" + Run + "/documents/" + doc + "-2", user).Type);
        }

        [Fact]
        public void ProgressItemsRefreshTheViewOnlyForTheItemsTheListHolds()
        {
            var items = new SolrifenObservableCollection<ProgressGridModel> { new ProgressGridModel() };
            ProgressGridModel replaced = items[0], added = new ProgressGridModel();
            int resets = 0;
            // Only Reset notifications are counted. A replace or add raises none here.
            items.CollectionChanged += (sender, e) => resets += e.Action == NotifyCollectionChangedAction.Reset ? 1 : 0;

            items[0] = added;
            // The replaced item is no longer held, so its change raises nothing.
            replaced.Status = ProgressGridModel.ProgressStatus.Completed;
            Assert.Equal(0, resets);
            added.Status = ProgressGridModel.ProgressStatus.Completed;
            Assert.Equal(1, resets);

            items.Clear();
            added.Status = ProgressGridModel.ProgressStatus.Error;
            // Only the Clear itself.
            Assert.Equal(2, resets);
        }
    }
}

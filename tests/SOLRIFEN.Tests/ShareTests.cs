using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLRIFENEndpoints.CoreServices.DTOs;
using Xunit;

namespace SOLRIFEN.Tests
{
    /// <summary>
    /// The data-sharing component run as ShareTask starts it, against the stand-in, for the
    /// desktop application that the shipped ShareApplications.json lists ("CALLERIAWORK",
    /// registry name CalleriaWorkYY.exe, data folder WorkYYData, share folder Share).
    /// </summary>
    [Collection("Service")]
    public class ShareTests : IDisposable
    {
        private const string Component = "SOLRIFEN.Drivers.Share.Share,Share";
        private static readonly string AppPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\CalleriaWork" + DateTime.UtcNow.ToString("yy") + ".exe";

        private readonly ServiceFixture _service;
        private readonly string _root = Path.Combine(Path.GetTempPath(), "solrifen-share-" + Guid.NewGuid().ToString("N"));
        private string Preferences => Path.Combine(_root, "preferences");
        // A change the desktop application leaves; unique, as the stand-in holds the events of every test.
        private string Change => "{\"code\":\"C1\",\"name\":\"" + Path.GetFileName(_root) + "\"}";
        // Where the registry entry below puts the application's default data folder.
        private string DefaultShareFolder => Path.Combine(_root, "Calleria", "Work" + DateTime.UtcNow.ToString("yy") + "Data", "Share");

        public ShareTests(ServiceFixture service)
        {
            _service = service;
            _service.SignIn();
            Directory.CreateDirectory(Preferences);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(AppPathsKey, false);
            Directory.Delete(_root, true);
        }

        /// <summary>Installs the application as its setup does: App Paths names its folder.</summary>
        private void Install()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(AppPathsKey))
            {
                key.SetValue("Path", Path.Combine(_root, "Calleria", "Work"));
            }
        }

        /// <summary>Runs TaskUIApp with the component and the command; dataPath is the user's choice.</summary>
        private void Run(string command, string dataPath = null, string domain = null)
        {
            File.WriteAllText(Path.Combine(Preferences, "UserPreferences.json"), JsonConvert.SerializeObject(new
            {
                EnableDatasharing = true,
                ApplicationDataPaths = dataPath == null ? null : new Dictionary<string, string> { { "CALLERIAWORK", dataPath } }
            }));
            using (new TaskUIAppConfig(("Domain", domain ?? _service.Service.Address), ("UserDocumentsLocation", Preferences)))
            {
                TaskUIAppRunner.Run(TaskUIAppRunner.PipeArguments(Component), command + "\0");
            }
        }

        private void WriteClients(int count)
        {
            var contact = new
            {
                id = "contact-1", fullName = "Ada Minerex",
                emailAddresses = new[] { new { emailAddress = "ada@calleria.example" } },
                addresses = new[] { new { addressLine1 = "1 Solbenor Road", city = "Calleria" } },
                nationalIdentitiesExpanded = new[] { new { identity = "NI-100" } }
            };
            var clients = Enumerable.Range(1, count).Select(i => (object)new { id = "client-" + i, companyId = "company-1", code = "C" + i, name = $"Client {i:D3}", primaryContactExpanded = contact })
                .Concat(new[] { new { id = "other", companyId = "company-2", name = "Other company's client" } });
            File.WriteAllText(Path.Combine(_service.DataFolder, "clients.json"), JsonConvert.SerializeObject(clients));
        }

        /// <summary>The events of this test's changes that the stand-in holds (its migration-event
        /// routes keep them in events.json of its data folder).</summary>
        private List<JObject> Events()
        {
            string path = Path.Combine(_service.DataFolder, "events.json");
            return (File.Exists(path) ? JArray.Parse(File.ReadAllText(path)) : new JArray()).OfType<JObject>().Where(e => (string)e.GetValue("payload", StringComparison.OrdinalIgnoreCase) == Change).ToList();
        }

        [Fact]
        public void PushChangesWritesAllTheCompanysClientsIntoTheInstalledApplicationsShareFolder()
        {
            Install();
            // More than one page of 100.
            WriteClients(101);

            Run("pushChanges");

            var clients = JsonConvert.DeserializeObject<List<ClientDto>>(File.ReadAllText(Path.Combine(DefaultShareFolder, "SolbenorClients.json")));
            Assert.Equal(101, clients.Count);
            Assert.All(clients, c => Assert.Equal("company-1", c.CompanyId));
            Assert.Equal("Client 001", clients[0].Name);
            var contact = clients[100].PrimaryContactExpanded;
            Assert.Equal("ada@calleria.example", contact.EmailAddresses.Single().EmailAddress);
            Assert.Equal("1 Solbenor Road", contact.Addresses.Single().AddressLine1);
            Assert.Equal("NI-100", contact.NationalIdentitiesExpanded.Single().Identity);
        }

        [Fact]
        public void PullChangesSendsEachChangeAsADataSharingEventAndRemovesIt()
        {
            Install();
            string shareFolder = Path.Combine(_root, "chosen", "Share");
            Directory.CreateDirectory(shareFolder);
            File.WriteAllText(Path.Combine(shareFolder, "change-1.json"), Change);
            File.WriteAllText(Path.Combine(shareFolder, "SolbenorClients.json"), "[]");

            Run("pullChanges", Path.Combine(_root, "chosen"));

            var sent = Assert.Single(Events());
            Assert.Equal("cs-data-sharing-desktop", (string)sent.GetValue("type", StringComparison.OrdinalIgnoreCase));
            Assert.Equal("company-1", (string)sent.GetValue("companyId", StringComparison.OrdinalIgnoreCase));
            Assert.Equal("CALLERIAWORK", (string)sent.GetValue("itemId", StringComparison.OrdinalIgnoreCase));
            Assert.False(File.Exists(Path.Combine(shareFolder, "change-1.json")));
            // What pushChanges wrote is not a change.
            Assert.True(File.Exists(Path.Combine(shareFolder, "SolbenorClients.json")));
        }

        [Fact]
        public void AnApplicationThatIsNotInstalledIsLeftAlone()
        {
            string shareFolder = Path.Combine(_root, "chosen", "Share");
            Directory.CreateDirectory(shareFolder);
            File.WriteAllText(Path.Combine(shareFolder, "change-1.json"), Change);
            WriteClients(1);

            Run("pullChanges", Path.Combine(_root, "chosen"));
            Run("pushChanges", Path.Combine(_root, "chosen"));

            Assert.Empty(Events());
            Assert.Equal(new[] { "change-1.json" }, Directory.GetFiles(shareFolder).Select(Path.GetFileName));
            // Nor is an entry that names no executable.
            Assert.False(new SOLRIFENEndpoints.Share.ShareApplication { Id = "CALLERIAWORK" }.IsInstalled);
        }

        [Fact]
        public void AChangeThatIsNotSentStaysForTheNextPull()
        {
            Install();
            Directory.CreateDirectory(DefaultShareFolder);
            File.WriteAllText(Path.Combine(DefaultShareFolder, "change-1.json"), Change);

            // Nothing answers at this address.
            Run("pullChanges", domain: "http://127.0.0.1:9");

            Assert.True(File.Exists(Path.Combine(DefaultShareFolder, "change-1.json")));
        }
    }
}

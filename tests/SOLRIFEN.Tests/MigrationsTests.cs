using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SOLRIFEN.Drivers.Migrations;
using SOLRIFENEndpoints;
using SOLRIFENEndpoints.MigrationServices;
using SOLRIFENEndpoints.MigrationServices.DTOs;
using Xunit;

namespace SOLRIFEN.Tests
{
    [Collection("Service")]
    public class MigrationsTests : IDisposable
    {
        private const string Component = "SOLRIFEN.Drivers.Migrations.Migrations,Migrations";
        private const string Type = "cs-client-migration";

        private readonly string _root = Path.Combine(Path.GetTempPath(), "solrifen-migrations-" + Guid.NewGuid().ToString("N"));
        private string Stage => Path.Combine(_root, "stage");
        private string Folder => Path.Combine(Stage, "Job1");
        private string Preferences => Path.Combine(_root, "preferences");

        private readonly ServiceFixture _service;

        public MigrationsTests(ServiceFixture service)
        {
            _service = service;
            // Migrations.cs joins its paths with backslashes; Mono maps them only with MONO_IOMAP.
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
            Directory.CreateDirectory(Path.Combine(Folder, "sub"));
            Directory.CreateDirectory(Preferences);
            File.WriteAllText(Path.Combine(Folder, "Client1.2024.cve"), "first client");
            File.WriteAllText(Path.Combine(Folder, "sub", "Client2.cve"), "second client");
            File.WriteAllText(Path.Combine(Folder, "notes.doc"), "not configured");
            File.WriteAllText(Path.Combine(Folder, "finished.txt"), "");
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>Runs TaskUIApp with the component and "type:folder", as MigrationTask starts it.</summary>
        private void RunComponent(string preferencesJson, string domain = null)
        {
            File.WriteAllText(Path.Combine(Preferences, "UserPreferences.json"), preferencesJson);
            using (new TaskUIAppConfig(("Domain", domain ?? ""), ("UserDocumentsLocation", Preferences)))
            {
                TaskUIAppRunner.Run(TaskUIAppRunner.PipeArguments(Component), Type + ":" + Folder + "\0", 120000);
            }
        }

        /// <summary>The entry MainController.AddMigration writes: folder, status interval (s), file types.</summary>
        private string Entry => JsonConvert.SerializeObject(new Dictionary<string, object> { ["Migrations"] = new Dictionary<string, string[]> { [Type] = new[] { Stage, "1", ".cve" } } });

        private string LogPath => Path.Combine(Folder, "Job1Log.txt");

        [Fact]
        public void StagedFilesAreUploadedAndThenTheEventStatusIsWrittenToTheLog()
        {
            _service.SignIn();

            RunComponent(Entry, _service.Service.Address);

            Assert.False(File.Exists(Path.Combine(Folder, "Client1.2024.cve")));
            Assert.False(File.Exists(Path.Combine(Folder, "sub", "Client2.cve")));
            // A type that is not configured is left alone.
            Assert.True(File.Exists(Path.Combine(Folder, "notes.doc")));
            Assert.Equal(new[] { "Client1.2024", "Client2" }, File.ReadAllLines(Path.Combine(Folder, "UploadLog.txt")).OrderBy(n => n));
            Assert.False(File.Exists(Path.Combine(Folder, "finished.txt")));
            Assert.True(File.Exists(Path.Combine(Folder, "finished2.txt")));

            // What MigrationTask does next: publish the event with the manifest, log its guid.
            string guid = Guid.NewGuid().ToString();
            MigrationEndpoints.CreateMigrationEvent(new CreateMigrationEventRequest
            {
                Payload = File.ReadAllText(Path.Combine(Folder, "UploadLog.txt")),
                Type = Type,
                CompanyId = SessionManager.SessionBindings.CompanyId,
                ItemId = guid
            }).Wait();
            File.WriteAllText(LogPath, JsonConvert.SerializeObject(new MigrationLog { Guid = guid, Status = "new", Status_Message = "{}" }));

            RunComponent(Entry, _service.Service.Address);

            var log = JsonConvert.DeserializeObject<MigrationLog>(File.ReadAllText(LogPath));
            Assert.Equal(guid, log.Guid);
            Assert.Equal("processed", log.Status);
            Assert.Contains("Client2", log.Status_Message);
        }

        [Fact]
        public void MigrationTaskTakesAStagedFolderToProcessedAndKeepsItsLockFileInsideTheFolder()
        {
            _service.SignIn();
            string preferences = File.Exists(UserPreferencesFile.DataFilePath) ? File.ReadAllText(UserPreferencesFile.DataFilePath) : null;
            File.WriteAllText(UserPreferencesFile.DataFilePath, Entry);
            // The log of an earlier run of a folder of the same name is replaced.
            File.WriteAllText(Path.Combine(Stage, "Job1Log.txt"), "{\"Status\":\"remoteError\"}");
            var cancel = new CancellationTokenSource();
            try
            {
                // The worker starts TaskUIApp twice: to upload, then, after publishing the event,
                // to read its status; it then moves the log up beside the folder.
                using (new TaskUIAppConfig(("Domain", _service.Service.Address), ("UserDocumentsLocation", UserPreferencesFile.UserApplicationDataPath)))
                {
                    var task = new SOLRIFEN.Drivers.TaskManager.MigrationTask(cancel.Token);
                    Assert.True(TaskManagerTests.WaitFor(() => !Directory.Exists(Folder), 180000), "the migration did not finish");
                    cancel.Cancel();
                    TaskManagerTests.WaitFor(() => !task.IsAlive, 30000);
                }
            }
            finally
            {
                cancel.Cancel();
                File.WriteAllText(UserPreferencesFile.DataFilePath, preferences ?? "{}");
            }

            Assert.Equal("processed", JsonConvert.DeserializeObject<MigrationLog>(File.ReadAllText(Path.Combine(Stage, "Job1Log.txt"))).Status);
            Assert.Empty(Directory.GetFiles(Stage, "*MyLock.txt"));
        }

        private void AssertFolderUntouched()
        {
            Assert.True(File.Exists(Path.Combine(Folder, "Client1.2024.cve")));
            Assert.True(File.Exists(Path.Combine(Folder, "finished.txt")));
            Assert.False(File.Exists(Path.Combine(Folder, "UploadLog.txt")));
        }

        [Fact]
        public void WithoutAMigrationsEntryTheComponentLeavesTheFolderAlone()
        {
            RunComponent("{\"EnableDatasharing\":false}");

            AssertFolderUntouched();
        }

        [Fact]
        public void AFolderLockedByAnotherOpenerIsRefused()
        {
            // Mono keeps file sharing per process, so the other opener is in this process.
            using (new FileStream(Path.Combine(Folder, "MyLock.txt"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                var run = Task.Run(() => new Migrations().ProcessCommand(Type, Folder));
                Assert.True(run.Wait(30000), "the component kept waiting for the locked folder");
                Assert.False(run.Result);
            }

            AssertFolderUntouched();
        }

        [Fact]
        public void AFileWhoseUploadFailsIsNeitherLoggedNorDeleted()
        {
            // Signed out, the upload is refused.
            AuthorizationSingleton.Instance.DeleteToken();

            Assert.True(new Migrations().scanPath(Folder, new List<string> { ".cve" }).Result);

            AssertFolderUntouched();
        }
    }
}

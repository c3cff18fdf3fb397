using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SOLRIFEN.Drivers.Migrations;
using Xunit;

namespace SOLRIFEN.Tests
{
    public class MigrationsTests : IDisposable
    {
        private const string Component = "SOLRIFEN.Drivers.Migrations.Migrations,Migrations";
        private const string Type = "cs-client-migration";

        private readonly string _root = Path.Combine(Path.GetTempPath(), "solrifen-migrations-" + Guid.NewGuid().ToString("N"));
        private string Stage => Path.Combine(_root, "stage");
        private string Folder => Path.Combine(Stage, "Job1");
        private string Preferences => Path.Combine(_root, "preferences");

        public MigrationsTests()
        {
            // Migrations.cs joins its paths with backslashes; Mono maps them only with MONO_IOMAP.
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
            Directory.CreateDirectory(Path.Combine(Folder, "sub"));
            Directory.CreateDirectory(Preferences);
            File.WriteAllText(Path.Combine(Folder, "Client1.cve"), "first client");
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

        private void AssertFolderUntouched()
        {
            Assert.True(File.Exists(Path.Combine(Folder, "Client1.cve")));
            Assert.True(File.Exists(Path.Combine(Folder, "finished.txt")));
            Assert.False(File.Exists(Path.Combine(Folder, "UploadLog.txt")));
        }

        [Fact]
        public void WithoutAMigrationsEntryTheFolderIsLeftAlone()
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
    }
}

using System;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using SOLRIFEN.Drivers.TaskManager;
using SOLRIFENEndpoints;
using Xunit;

namespace SOLRIFEN.Tests
{
    /// <summary>
    /// The tray program's workers and Utils (TaskManager), without its Program and Form1, which hold WPF types.
    /// </summary>
    public class TaskManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder and
        /// none sees another's files.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "solrifen-taskmanager-" + Guid.NewGuid().ToString("N"));

        public TaskManagerTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            // Recursive, so everything a test wrote under the folder goes with it after each test.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Checks before the first sleep and then every 200 ms. With 60000 it checks at 0, 200, …,
        /// 60000 ms (301 times) and returns false after about 60 s.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, int timeoutMs)
        {
            for (var elapsed = 0; !condition(); elapsed += 200)
            {
                if (elapsed >= timeoutMs)
                {
                    return false;
                }
                Thread.Sleep(200);
            }
            return true;
        }

        [Fact]
        public void DumpDataToUIProcessStartsTaskUIAppThatHandsTheDataToTheComponent()
        {
            // As MigrationTask does: the Migrations component gets "type:folder" and takes its lock
            // in that folder; with no Migrations entry in the preferences it stops there.
            string folder = Path.Combine(_root, "Job1");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(_root, "UserPreferences.json"), "{}");
            using (new TaskUIAppConfig(("UserDocumentsLocation", _root)))
            {
                Assert.True(Utils.DumpDataToUIProcess(TaskManager.Instance.DefaultUIProcess, "MIGRATION_PIPE",
                    "SOLRIFEN.Drivers.Migrations.Migrations,Migrations", "cs-client-migration:" + folder));

                // The component runs in the started UI process, so the lock file appears later and
                // has to be polled.
                Assert.True(WaitFor(() => File.Exists(Path.Combine(folder, "MyLock.txt")), 60000), "the component did not get the folder");
            }
        }

        [Fact]
        public void CopyFileCopiesOnlyAMissingOrChangedFile()
        {
            string source = Path.Combine(_root, "install", "notes.txt");
            string dest = Path.Combine(_root, "user", "notes.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllText(source, "first");

            Assert.Equal(dest, Utils.CopyFile(source, dest));
            Assert.Equal("first", File.ReadAllText(dest));

            // Without a version the write times decide: the same time means the same file.
            var stamp = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);
            File.WriteAllText(dest, "kept");
            // Both times are set equal after writing different text, so the kept content shows the
            // copy went by time and not by content.
            File.SetLastWriteTimeUtc(dest, stamp);
            File.SetLastWriteTimeUtc(source, stamp);
            Utils.CopyFile(source, dest);
            Assert.Equal("kept", File.ReadAllText(dest));

            File.WriteAllText(source, "second");
            // One minute newer than the copy, which makes the source count as changed.
            File.SetLastWriteTimeUtc(source, stamp.AddMinutes(1));
            Utils.CopyFile(source, dest);
            Assert.Equal("second", File.ReadAllText(dest));
        }

        [Fact]
        public void CopyingWithRemoveOldVersionEmptiesTheFolderButKeepsTheUsersLogFiles()
        {
            string source = Path.Combine(_root, "TaskManager.exe");
            string user = Path.Combine(_root, "user");
            string log = Path.Combine(user, "TaskManager." + Environment.UserName);
            Directory.CreateDirectory(Path.Combine(user, "old"));
            File.WriteAllText(source, "exe");
            File.WriteAllText(log, "log");
            File.WriteAllText(Path.Combine(user, "Old.dll"), "old");

            // The final true empties the target folder, subfolders included, before copying. Only
            // the user's TaskManager.<user name> log survives.
            Utils.CopyFile(source, Path.Combine(user, "TaskManager.exe"), true);

            Assert.Equal(new[] { Path.Combine(user, "TaskManager.exe"), log }, Directory.GetFileSystemEntries(user).OrderBy(e => e, StringComparer.Ordinal));
        }

        [Fact]
        public void StartRunsTheWorkersAndCancelEndsThemWithinTheProgramsWait()
        {
            // The updater ends the program when the install folder has no copy of the running exe.
            File.Copy(System.Windows.Forms.Application.ExecutablePath, Path.Combine(_root, Path.GetFileName(System.Windows.Forms.Application.ExecutablePath)));

            TaskManager.Instance.Start(_root);

            Assert.True(TaskManager.Instance.IsAlive);
            Assert.NotNull(TaskManager.Instance.PassiveTimerIsRecording);
            // Connect only returns once a server end of this pipe is listening. After 10 s it
            // throws and fails the test.
            using (var client = new NamedPipeClientStream(".", "EditDocument_" + Environment.UserName))
            {
                // The edit-document worker listens for links.
                client.Connect(10000);
            }

            TaskManager.Instance.Cancel();

            Assert.True(TaskManager.Instance.CancelToken.IsCancellationRequested);
            // Cancel only sets the token, and the workers end on their own, so this polls for up
            // to 30 s.
            Assert.True(WaitFor(() => !TaskManager.Instance.IsAlive, 30000), "a worker was still alive after 30 s");
        }
    }

    /// <summary>
    /// Tests in this collection run one at a time and share one fixture, because the token and
    /// preferences are shared state.
    /// </summary>
    [Collection("Service")]
    public class TaskManagerServiceTests
    {
        private readonly ServiceFixture _service;

        public TaskManagerServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        private string PrintApplicationFile(string name)
        {
            Directory.CreateDirectory(Path.Combine(_service.DataFolder, "PrintApplication"));
            return Path.Combine(_service.DataFolder, "PrintApplication", name);
        }

        [Fact]
        public void AnUpdateIsAvailableOnlyForANewerVersionOnTheServiceAndWithAToken()
        {
            Version installed = TaskManager.Instance.Version;
            _service.SignIn();
            File.WriteAllText(PrintApplicationFile("version.txt"), new Version(installed.Major, installed.Minor, installed.Build, installed.Revision + 1).ToString());
            Assert.Equal((int)Utils.UpdateAvailability.Available, Utils.UpdateAvailable());

            AuthorizationSingleton.Instance.DeleteToken();
            // Without a token the answer is None even though a newer version is stored.
            Assert.Equal((int)Utils.UpdateAvailability.None, Utils.UpdateAvailable());

            _service.SignIn();
            File.WriteAllText(PrintApplicationFile("version.txt"), installed.ToString());
            Assert.Equal((int)Utils.UpdateAvailability.None, Utils.UpdateAvailable());

            // No version file: the check failed, and the updater asks again sooner.
            File.Delete(PrintApplicationFile("version.txt"));
            Assert.Equal((int)Utils.UpdateAvailability.Failed, Utils.UpdateAvailable());

            // The package the updater hands to the installer comes back as stored.
            File.WriteAllText(PrintApplicationFile("solbenor_link_installer.en_us.msi"), "package 1.0.0.1");
            Assert.Equal("package 1.0.0.1", File.ReadAllText(SOLRIFENEndpoints.SOLRIFEN.PrintEndpoints.GetInstallerPackageFile(new CultureInfo("en-US"))));
        }

        /// <summary>
        /// A private static property, read by reflection with no instance.
        /// </summary>
        private static bool CanDataShare => (bool)typeof(ShareTask).GetProperty("CanDataShare", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void ShareTaskSharesOnlyWithATokenThePermissionAndSharingOn()
        {
            // Kept so the user's preferences file can be put back. It stays null when no file
            // existed, and then nothing is restored.
            string preferences = File.Exists(UserPreferencesFile.DataFilePath) ? File.ReadAllText(UserPreferencesFile.DataFilePath) : null;
            try
            {
                // Signed out: the preferences are read again at the next sign-in.
                AuthorizationSingleton.Instance.DeleteToken();
                new UserPreferencesFile().EnableDataSharing = false;
                Assert.False(CanDataShare);

                _service.SignIn();
                Assert.False(CanDataShare);

                AuthorizationSingleton.Instance.DeleteToken();
                Assert.False(CanDataShare);
                new UserPreferencesFile().EnableDataSharing = true;
                // Another account, which with sharing on still gets false.
                _service.SignIn("bob");
                Assert.False(CanDataShare);

                _service.SignIn();
                Assert.True(CanDataShare);
            }
            finally
            {
                if (preferences != null)
                {
                    File.WriteAllText(UserPreferencesFile.DataFilePath, preferences);
                }
            }
        }
    }
}

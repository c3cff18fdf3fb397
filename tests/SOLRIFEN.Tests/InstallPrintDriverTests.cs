using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using Microsoft.Win32;
using Xunit;
using Installer = InstallPrintDriver.Installer;

namespace SOLRIFEN.Tests
{
    /// <summary>
    /// The printer installer's custom action against the spooler stand-in (libwinspool.drv.so beside
    /// it), each test with its own spooler folder and its own application name, whose port name is
    /// in the registry as the port monitor's setup leaves it.
    /// </summary>
    public class InstallPrintDriverTests : IDisposable
    {
        private const string AppName = "SOLRIFENTest";
        private const string PortKey = @"Software\Minerex Calleria\Port Monitors\" + AppName + " Port Monitor";
        private readonly string spooler = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string inf = Path.Combine(TaskUIAppRunner.BuildFolder, AppName + "drv.inf");

        public InstallPrintDriverTests()
        {
            Environment.SetEnvironmentVariable("SOLRIFEN_SPOOLER_DIR", spooler);
            using (var key = Registry.LocalMachine.CreateSubKey(PortKey))
            {
                key.SetValue("port_name", "SOLRIFENTEST:");
                key.Flush(); // Mono writes its registry files later; installutil reads them now
            }
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(PortKey, false);
            File.Delete(inf);
            if (Directory.Exists(spooler)) Directory.Delete(spooler, true);
        }

        private string[] Entries(string kind) =>
            Directory.Exists(Path.Combine(spooler, kind)) ? Directory.GetFiles(Path.Combine(spooler, kind)).Select(Path.GetFileName).ToArray() : new string[0];

        private int InstallUtil(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(TaskUIAppRunner.BuildFolder, "InstallUtil.exe")}\" {arguments} \"{Path.Combine(TaskUIAppRunner.BuildFolder, "InstallPrintDriver.dll")}\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>As installutil makes it; Mono's InstallContext would lowercase the values, so the
        /// parameters are set directly. The assembly path is a folder without the driver's INF.</summary>
        private static Installer NewInstaller(params string[] parameters)
        {
            var context = new InstallContext();
            context.Parameters["assemblypath"] = Path.Combine(Path.GetTempPath(), "InstallPrintDriver.dll");
            foreach (string parameter in parameters) context.Parameters[parameter.Split('=')[0]] = parameter.Split('=')[1];
            return new Installer { Context = context };
        }

        [Fact]
        public void InstallutilInstallsMonitorPortDriverAndPrinterAndUninstallRemovesThem()
        {
            File.WriteAllText(inf, "");

            Assert.Equal(0, InstallUtil($"\"/driverName=SOLRIFEN Test Printer\" /appName={AppName}"));

            Assert.Equal(new[] { "SOLRIFENTEST Port Monitor" }, Entries("monitors"));
            Assert.Equal(new[] { "SOLRIFENTEST:" }, Entries("ports"));
            Assert.Equal(new[] { "SOLRIFEN Test Printer" }, Entries("drivers"));
            Assert.Equal(new[] { AppName + "drv.inf" }, Entries("packages"));
            Assert.Equal("SOLRIFENTEST:\nSOLRIFEN Test Printer\n", File.ReadAllText(Path.Combine(spooler, "printers", "SOLRIFEN Test Printer")));
            Assert.True(File.Exists(Path.Combine(TaskUIAppRunner.BuildFolder, "InstallPrintDriver.InstallState")));

            Assert.Equal(0, InstallUtil("/u"));

            Assert.Empty(new[] { "monitors", "ports", "drivers", "packages", "printers" }.SelectMany(Entries));
            Assert.False(File.Exists(Path.Combine(TaskUIAppRunner.BuildFolder, "InstallPrintDriver.InstallState")));
        }

        [Fact]
        public void WithoutDriverNameTheInstallStopsWithTheResourceMessageAndAddsNothing()
        {
            var installer = NewInstaller("appName=" + AppName);
            var state = new Hashtable();

            var ex = Assert.Throws<InstallException>(() => installer.Install(state));
            installer.Rollback(state);

            string format = new ResourceManager("InstallPrintDriver.Properties.Resources", typeof(Installer).Assembly).GetString("ParameterNotProvided");
            Assert.Equal(string.Format(format, "DriverName"), ex.Message);
            Assert.False(Directory.Exists(spooler));
        }

        [Fact]
        public void AFailureAfterTheMonitorWasAddedRollsBackWhatWasAdded()
        {
            var installer = NewInstaller("appName=" + AppName, "driverName=SOLRIFEN Test Printer");
            var state = new Hashtable();

            var ex = Assert.Throws<InstallException>(() => installer.Install(state));
            Assert.Contains(AppName + "drv.inf", ex.Message);
            Assert.Equal(new[] { "SOLRIFENTEST Port Monitor" }, Entries("monitors"));
            Assert.Equal(new[] { "SOLRIFENTEST:" }, Entries("ports"));

            installer.Rollback(state);

            Assert.Empty(Entries("monitors"));
            Assert.Empty(Entries("ports"));
        }
    }
}

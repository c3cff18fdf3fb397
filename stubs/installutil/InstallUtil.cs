// Stand-in for the .NET Framework's InstallUtil.exe, the host of installer custom actions, which
// these machines lack: Mono's installutil sets no Context (so no parameters), keeps no saved state
// and runs Install for /u. As InstallUtil does, it makes each [RunInstaller(true)] Installer of the
// assembly, gives it an InstallContext whose Parameters are the /name=value options (set here, as
// Mono's InstallContext keeps the "/" and lowercases the values) and "assemblypath", and
//   installutil [/name=value ...] ASSEMBLY      runs Install, then Commit, or Rollback when Install
//                                              throws, and keeps the saved state in ASSEMBLY's
//                                              folder as <name>.InstallState;
//   installutil /u [/name=value ...] ASSEMBLY   runs Uninstall with that state and deletes it.
// The exit code is 0 on success, 1 on failure (the message goes to stderr).
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace SOLRIFEN.Stubs
{
    public static class InstallUtil
    {
        public static int Main(string[] args)
        {
            // The assembly comes last (on Linux its full path starts with "/" as the options do).
            string[] options = args.Take(args.Length - 1).ToArray();
            string assembly = Path.GetFullPath(args.Last());
            bool uninstall = options.Any(o => new[] { "u", "uninstall" }.Contains(o.Substring(1).ToLowerInvariant()));
            string stateFile = Path.ChangeExtension(assembly, ".InstallState");

            var context = new InstallContext();
            foreach (string option in options.Select(o => o.Substring(1)))
                context.Parameters[option.Split('=')[0]] = option.Contains("=") ? option.Substring(option.IndexOf('=') + 1) : "true";
            context.Parameters["assemblypath"] = assembly;
            Installer[] installers = Assembly.LoadFrom(assembly).GetTypes()
                .Where(t => t.IsSubclassOf(typeof(Installer)) && t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller))
                .Select(t => (Installer)Activator.CreateInstance(t)).ToArray();
            foreach (var installer in installers) installer.Context = context;

            try
            {
                if (uninstall)
                {
                    Hashtable[] states;
                    using (var file = File.OpenRead(stateFile)) states = (Hashtable[])new BinaryFormatter().Deserialize(file);
                    for (int i = installers.Length - 1; i >= 0; i--) installers[i].Uninstall(states[i]);
                    File.Delete(stateFile);
                    return 0;
                }

                var saved = installers.Select(_ => new Hashtable()).ToArray();
                try
                {
                    for (int i = 0; i < installers.Length; i++) installers[i].Install(saved[i]);
                }
                catch
                {
                    for (int i = installers.Length - 1; i >= 0; i--) installers[i].Rollback(saved[i]);
                    throw;
                }

                for (int i = 0; i < installers.Length; i++) installers[i].Commit(saved[i]);
                using (var file = File.Create(stateFile)) new BinaryFormatter().Serialize(file, saved);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}

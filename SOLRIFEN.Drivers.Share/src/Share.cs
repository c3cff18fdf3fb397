using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SOLRIFENEndpoints;
using SOLRIFENEndpoints.CoreServices;
using SOLRIFENEndpoints.MigrationServices;
using SOLRIFENEndpoints.MigrationServices.DTOs;
using SOLRIFENEndpoints.Share;
using SOLRIFENEndpoints.Utilities;

namespace SOLRIFEN.Drivers.Share
    {
    /// <summary>
    /// The data-sharing component ShareTask starts through TaskUIApp. Each installed desktop
    /// application of the user's share applications has a share folder (its DataPath and
    /// ShareFolder): "pullChanges" sends each change file the application left there to the
    /// service as a data-sharing migration event and removes it once sent; "pushChanges" writes
    /// the company's clients there, for the application to read. Every file is plain JSON.
    /// </summary>
    public class Share
        {
        // What pushChanges writes; every other .json file in a share folder is a change to send.
        private const string ClientsFileName = "SolbenorClients.json";

        public void ProcessCommand(string command, string value)
            {
            try
                {
                switch (command)
                    {
                    case "pullChanges":
                        PullChanges();
                        break;
                    case "pushChanges":
                        PushChanges();
                        break;
                    default:
                        Log.Instance.WriteWithMethodName($"Unknown command: {command}");
                        break;
                    }
                }
            catch (Exception ex)
                {
                Log.Instance.WriteWithMethodName($"Command {command} failed - exception: {ex.Message}");
                }
            }

        /// <summary>
        /// The installed desktop applications; the default application is the online one itself.
        /// </summary>
        private static IEnumerable<ShareApplication> DesktopApplications =>
            new UserPreferencesFile().ShareApplications.Where(application => application.Id != ShareApplication.OnvioAppId && application.IsInstalled);

        private static string ShareFolderOf(ShareApplication application) => Path.Combine(application.DataPath, application.ShareFolder);

        private static void PullChanges()
            {
            foreach (var application in DesktopApplications)
                {
                string shareFolder = ShareFolderOf(application);
                if (!Directory.Exists(shareFolder))
                    {
                    continue;
                    }
                foreach (var file in Directory.GetFiles(shareFolder, "*.json").Where(file => !string.Equals(Path.GetFileName(file), ClientsFileName, StringComparison.OrdinalIgnoreCase)))
                    {
                    // Wait throws when the event is not created, and the file stays for the next pull.
                    MigrationEndpoints.CreateMigrationEvent(new CreateMigrationEventRequest
                        {
                        Payload = File.ReadAllText(file),
                        Type = MigrationTypes.DatashareFromDesktop.GetText(),
                        CompanyId = SessionManager.SessionBindings.CompanyId,
                        ItemId = application.Id
                        }).Wait();
                    File.Delete(file);
                    Log.Instance.WriteWithMethodName($"Sent {file} of {application.Name}");
                    }
                }
            }

        private static void PushChanges()
            {
            var applications = DesktopApplications.ToList();
            if (applications.Count == 0)
                {
                return;
                }
            string clients = JsonConvert.SerializeObject(CoreEndpoints.GetAllClients(SessionManager.SessionBindings.CompanyId));
            foreach (var application in applications)
                {
                string shareFolder = ShareFolderOf(application);
                Directory.CreateDirectory(shareFolder);
                File.WriteAllText(Path.Combine(shareFolder, ClientsFileName), clients);
                Log.Instance.WriteWithMethodName($"Wrote the clients for {application.Name}");
                }
            }
        }
    }

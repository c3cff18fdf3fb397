// Stand-in for the SOLRIFEN online service (not product code): migration events of any type and
// static-file uploads, kept in events.json and under staticfiles/<company id>/ of the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SOLRIFEN.Stubs
{
    public partial class OnlineService
    {
        private const string EventsFile = "events.json";
        private const string StaticFilesFolder = "staticfiles";

        private void MapMigrations()
        {
            // The body is kept as sent, under the company of the user who sends it.
            Map("PUT", "/api/storage/v1/files/(?<path>.+)", request =>
            {
                User user = FindUser(UserOf(request));
                if (user == null)
                {
                    return new Response(401);
                }

                string path = Path.Combine(DataFolder, StaticFilesFolder, user.CompanyId, request["path"]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, request.Body);
                return new Response(201);
            });
            Map("POST", "/api/migrations/v1/events", request =>
            {
                if (FindUser(UserOf(request)) == null)
                {
                    return new Response(401);
                }

                JToken json = request.Json();
                var created = new MigrationEvent
                {
                    Id = Guid.NewGuid().ToString(), Type = Field(json, "type"), CompanyId = Field(json, "companyId"),
                    ItemId = Field(json, "itemId"), Payload = Field(json, "payload"), Status = "new",
                    Created = DateTime.UtcNow.ToString("o")
                };
                var events = ReadData<List<MigrationEvent>>(EventsFile);
                events.Add(created);
                WriteData(EventsFile, events);
                return Response.Json(created, 201);
            });
            // The company's events, those of one item with ?itemId=; ?exclusions=payload leaves
            // the payloads out. Events still "new" are processed first.
            Map("GET", "/api/migrations/v1/events", request =>
            {
                User user = FindUser(UserOf(request));
                if (user == null)
                {
                    return new Response(401);
                }

                var events = ReadData<List<MigrationEvent>>(EventsFile);
                events.Where(e => e.Status == "new").ToList().ForEach(ProcessEvent);
                WriteData(EventsFile, events);
                string itemId = request.Query["itemId"];
                var found = events.Where(e => e.CompanyId == user.CompanyId && (itemId == null || e.ItemId == itemId)).ToList();
                if (request.Query["exclusions"] == "payload")
                {
                    found.ForEach(e => e.Payload = null);
                }

                return Response.Json(found);
            });
        }

        /// <summary>
        /// The payload is the upload manifest, one file name a line: each must have been uploaded to
        /// the event's company's static files, then the event is "processed", else "remoteError"
        /// naming the missing ones.
        /// </summary>
        private void ProcessEvent(MigrationEvent migrationEvent)
        {
            string folder = Path.Combine(DataFolder, StaticFilesFolder, migrationEvent.CompanyId ?? "");
            var uploaded = Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(Path.GetFileName).ToList() : new List<string>();
            var names = (migrationEvent.Payload ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).ToList();
            var missing = names.Where(n => !uploaded.Contains(n)).ToList();
            migrationEvent.Status = missing.Any() ? "remoteError" : "processed";
            migrationEvent.StatusMessage = missing.Any()
                ? "Not uploaded to static files: " + string.Join(", ", missing)
                : "Migrated " + names.Count + " file(s): " + string.Join(", ", names);
        }

        /// <summary>An entry of events.json.</summary>
        private class MigrationEvent
        {
            public string Id { get; set; }
            public string Type { get; set; }
            public string CompanyId { get; set; }
            public string ItemId { get; set; }
            public string Payload { get; set; }
            public string Status { get; set; }
            public string StatusMessage { get; set; }
            public string Created { get; set; }
        }
    }
}

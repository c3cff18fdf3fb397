// Stand-in for the SOLRIFEN online service (not product code): storage and locks. Projects and
// folders are JSON files and documents plain files under storage/ of the data folder:
//   storage/projects/<id>.json          a project (the client's SOLRIFENProject fields)
//   storage/folders/<id>.json           a folder: {"name": ..., "parentId": <folder or project id>}
//   storage/<parentType>/<parentId>/<documentId>/<file name>   a document, alone in its folder
// Locks are kept in locks.json: item id -> the lock and the contact id of the user who holds it.
// Replacing a document's content releases the lock its uploader holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace SOLRIFEN.Stubs
{
    public partial class OnlineService
    {
        private const string LocksFile = "locks.json";
        private const string StoragePath = "/api/storage/v1";
        private const string ContainerPath = StoragePath + "/(?<type>[^/]+)/(?<parent>[^/]+)";

        private void MapStorage()
        {
            Map("GET", StoragePath + "/projects/(?<id>[^/]+)", request => ForContact(request, contact =>
            {
                JObject project = ReadItem("projects", request["id"]);
                return project == null ? new Response(404) : Response.Json(project);
            }));
            Map("GET", StoragePath + "/folders/(?<id>[^/]+)/ancestors", request => ForContact(request, contact =>
            {
                // The folder, then its parents up to the project (or a folder without a parent).
                var chain = new List<JObject>();
                string id = request["id"];
                JObject item;
                while (id != null && (item = ReadItem("folders", id)) != null)
                {
                    item["itemType"] = "Folder";
                    chain.Add(item);
                    id = (string)item["parentId"];
                }

                if (chain.Count > 0 && id != null && (item = ReadItem("projects", id)) != null)
                {
                    item["itemType"] = "Project";
                    chain.Add(item);
                }

                return chain.Count == 0 ? new Response(404) : Response.Json(chain);
            }));
            Map("GET", ContainerPath + "/documents/(?<id>[^/]+)", request => ForContact(request, contact =>
            {
                string file = DocumentFile(request, request["id"]);
                return file == null ? new Response(404) : Response.Json(new { id = request["id"], name = Path.GetFileName(file) });
            }));
            Map("GET", ContainerPath + "/documents/(?<id>[^/]+)/content", request => ForContact(request, contact =>
            {
                string file = DocumentFile(request, request["id"]);
                return file == null ? new Response(404) : Response.Bytes(File.ReadAllBytes(file));
            }));
            Map("GET", ContainerPath + "/exists", request => ForContact(request, contact =>
            {
                string name = request.Query["name"];
                string id = DocumentNamed(request, name);
                return Response.Json(new { data = new[] { new { exists = id != null, id, name } } });
            }));
            Map("POST", ContainerPath + "/documents", request => ForContact(request, contact =>
            {
                if (ReadItem(request["type"], request["parent"]) == null)
                {
                    return new Response(404);
                }

                KeyValuePair<string, byte[]> upload = FilePart(request);
                if (DocumentNamed(request, upload.Key) != null)
                {
                    return Response.Text("A document named " + upload.Key + " exists here.", 409);
                }

                string id = Guid.NewGuid().ToString("N");
                Store(Path.Combine(ContainerFolder(request), id), upload);
                return Response.Json(new { id, name = upload.Key }, 201);
            }));
            Map("PUT", ContainerPath + "/documents/(?<id>[^/]+)", request => ForContact(request, contact =>
            {
                string id = request["id"];
                if (DocumentFile(request, id) == null)
                {
                    return new Response(404);
                }

                if (LockHolder(id, out string holder) && holder != contact)
                {
                    return Response.Text("Locked by " + holder + ".", 409);
                }

                KeyValuePair<string, byte[]> upload = FilePart(request);
                Store(Path.Combine(ContainerFolder(request), id), upload);
                // Replacing the content releases the uploader's own lock; a plain sync locks again.
                var locks = ReadData<Dictionary<string, ItemLock>>(LocksFile);
                if (locks.Remove(id))
                {
                    WriteData(LocksFile, locks);
                }

                return Response.Json(new { id, name = upload.Key });
            }));

            Map("GET", StoragePath + "/locks/(?<id>[^/]+)", request => ForContact(request, contact =>
            {
                ReadData<Dictionary<string, ItemLock>>(LocksFile).TryGetValue(request["id"], out ItemLock itemLock);
                return LockResponse(itemLock);
            }));
            Map("POST", StoragePath + "/locks/(?<id>[^/]+)", request => ForContact(request, contact =>
            {
                string id = request["id"];
                var locks = ReadData<Dictionary<string, ItemLock>>(LocksFile);
                if (locks.TryGetValue(id, out ItemLock held) && held.CreatedBy != contact)
                {
                    return Response.Text("Locked by " + held.CreatedBy + ".", 409);
                }

                JToken json = request.Json();
                locks[id] = new ItemLock { Type = Field(json, "type"), CreatedBy = contact, Context = Field(json, "context") };
                WriteData(LocksFile, locks);
                return LockResponse(locks[id]);
            }));
            Map("DELETE", StoragePath + "/locks/(?<id>[^/]+)", request => ForContact(request, contact =>
            {
                string id = request["id"];
                var locks = ReadData<Dictionary<string, ItemLock>>(LocksFile);
                if (locks.TryGetValue(id, out ItemLock held) && held.CreatedBy != contact)
                {
                    return Response.Text("Locked by " + held.CreatedBy + ".", 409);
                }

                locks.Remove(id);
                WriteData(LocksFile, locks);
                return new Response(204);
            }));
        }

        /// <summary>Runs handler with the contact id of the signed-in user; 401 without one.</summary>
        private Response ForContact(Request request, Func<string, Response> handler)
        {
            string contact = FindUser(UserOf(request))?.ContactId;
            return contact == null ? new Response(401) : handler(contact);
        }

        /// <summary>storage/&lt;kind&gt;/&lt;id&gt;.json with its id and containerType; null when missing.</summary>
        private JObject ReadItem(string kind, string id)
        {
            string path = Path.Combine(DataFolder, "storage", kind, id + ".json");
            if (!File.Exists(path))
            {
                return null;
            }

            JObject item = JObject.Parse(File.ReadAllText(path));
            item["id"] = id;
            item["containerType"] = kind;
            return item;
        }

        private string ContainerFolder(Request request)
        {
            return Path.Combine(DataFolder, "storage", request["type"], request["parent"]);
        }

        /// <summary>The stored file of a document of the request's container; null when missing.</summary>
        private string DocumentFile(Request request, string id)
        {
            string folder = Path.Combine(ContainerFolder(request), id);
            return Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault() : null;
        }

        /// <summary>The id of the container's document with this name (any case); null when none.</summary>
        private string DocumentNamed(Request request, string name)
        {
            string container = ContainerFolder(request);
            if (!Directory.Exists(container))
            {
                return null;
            }

            return Directory.GetDirectories(container)
                .Select(Path.GetFileName)
                .FirstOrDefault(id => string.Equals(Path.GetFileName(DocumentFile(request, id)), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Makes the upload the document's only file (a replace may rename it).</summary>
        private static void Store(string folder, KeyValuePair<string, byte[]> upload)
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }

            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, upload.Key), upload.Value);
        }

        /// <summary>
        /// The file part of a multipart/form-data body: its file name (filename*, else filename)
        /// and its bytes. The body is read as Latin-1, one char per byte, so the bytes come back
        /// unchanged.
        /// </summary>
        private static KeyValuePair<string, byte[]> FilePart(Request request)
        {
            Encoding latin1 = Encoding.GetEncoding(28591);
            string boundary = Regex.Match(request.Headers["Content-Type"] ?? "", "boundary\\s*=\\s*\"?([^\";]+)").Groups[1].Value;
            foreach (string part in latin1.GetString(request.Body).Split(new[] { "\r\n--" + boundary }, StringSplitOptions.None))
            {
                int headersEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                string headers = headersEnd < 0 ? "" : part.Substring(0, headersEnd);
                Match star = Regex.Match(headers, "filename\\*\\s*=\\s*utf-8''([^;\\r\\n]+)", RegexOptions.IgnoreCase);
                Match plain = Regex.Match(headers, "filename\\s*=\\s*\"?([^\";\\r\\n]+)", RegexOptions.IgnoreCase);
                if (star.Success || plain.Success)
                {
                    string name = star.Success ? Uri.UnescapeDataString(star.Groups[1].Value) : Encoding.UTF8.GetString(latin1.GetBytes(plain.Groups[1].Value));
                    return new KeyValuePair<string, byte[]>(name, latin1.GetBytes(part.Substring(headersEnd + 4)));
                }
            }

            throw new InvalidDataException("The upload has no file part.");
        }

        private bool LockHolder(string id, out string holder)
        {
            bool locked = ReadData<Dictionary<string, ItemLock>>(LocksFile).TryGetValue(id, out ItemLock itemLock);
            holder = itemLock?.CreatedBy;
            return locked;
        }

        /// <summary>{"data": {&lt;type&gt;: lock}}, as the client's ItemLockRoot reads it; data is empty when unlocked.</summary>
        private static Response LockResponse(ItemLock itemLock)
        {
            var data = new Dictionary<string, ItemLock>();
            if (itemLock != null)
            {
                data[itemLock.Type] = itemLock;
            }

            return Response.Json(new { data });
        }

        /// <summary>An entry of locks.json.</summary>
        private class ItemLock
        {
            public string Type { get; set; }
            public string CreatedBy { get; set; }
            public string Context { get; set; }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SOLRIFENEndpoints.SOLRIFEN.DTOs;

namespace SOLRIFENEndpoints
{
    /// <summary>
    /// Storage of the online service: documents in folders and projects, under
    /// Route(SolbenorEndpoints) + "/api/storage/v1/&lt;parentType&gt;/&lt;parentId&gt;/...".
    /// </summary>
    public class DocumentsEndpoints : BlueMoonEndpoint
    {
        private static string StorageUri => SessionManager.Route(RoutingTableTypes.SolbenorEndpoints) + "/api/storage/v1";

        /// <summary>
        /// Reads the document's name at uri and downloads its content (uri + "/content") to
        /// UserApplicationDataPath\userId\documentId\name, the folder the tray watches; returns
        /// (name, local file).
        /// </summary>
        public static Tuple<string, string> GetDocumentViaUri(string uri, string documentId, string userId)
        {
            string name = new HttpClientWrapper().Get<JObject>(uri).Value<string>("name");
            string folder = Path.Combine(UserPreferencesFile.UserApplicationDataPath, userId, documentId);
            Directory.CreateDirectory(folder);
            string localFile = Path.Combine(folder, name);
            using (HttpResponseMessage response = new HttpClientWrapper().Get(uri + "/content"))
            {
                File.WriteAllBytes(localFile, response.Content.ReadAsByteArrayAsync().Result);
            }
            return Tuple.Create(name, localFile);
        }

        /// <summary>
        /// The folder with its ancestors linked through parentItem, up to the root (a project's
        /// root has itemType "Project"). The service lists them leaf first.
        /// </summary>
        public static SOLRIFENFolder GetAncestors(string folderId)
        {
            var chain = new HttpClientWrapper().Get<List<SOLRIFENFolder>>(StorageUri + "/folders/" + Uri.EscapeDataString(folderId) + "/ancestors");
            for (int i = 0; i < chain.Count - 1; i++)
            {
                chain[i].parentItem = chain[i + 1];
            }
            return chain.First();
        }

        public static SOLRIFENProject GetProject(string projectId)
        {
            return new HttpClientWrapper().Get<SOLRIFENProject>(StorageUri + "/projects/" + Uri.EscapeDataString(projectId));
        }

        /// <summary>
        /// True when the container already holds a document with this name.
        /// </summary>
        public static Task<bool> CheckExists(string parentId, string parentType, string name)
        {
            string uri = ContainerUri(parentType, parentId) + "/exists?name=" + Uri.EscapeDataString(name);
            return Task.Run(() => new HttpClientWrapper().Get<ExistsInfo>(uri).data.Any(e => e.exists));
        }

        /// <summary>
        /// Uploads document.File as a new document named document.Name. The tray passes false
        /// for continueOnCapturedContext (it waits on a pool thread); the print window awaits
        /// on its UI thread and passes true.
        /// </summary>
        public static async Task PostDocument(string parentType, string parentId, Document document, bool continueOnCapturedContext)
        {
            await Upload(ContainerUri(parentType, parentId) + "/documents", false, document, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);
        }

        /// <summary>
        /// Replaces the content (and name) of the document documentId with document.File.
        /// </summary>
        public static async Task PutDocument(string parentType, string parentId, string documentId, Document document, bool continueOnCapturedContext)
        {
            await Upload(ContainerUri(parentType, parentId) + "/documents/" + Uri.EscapeDataString(documentId), true, document, continueOnCapturedContext).ConfigureAwait(continueOnCapturedContext);
        }

        private static string ContainerUri(string parentType, string parentId)
        {
            return StorageUri + "/" + Uri.EscapeDataString(parentType) + "/" + Uri.EscapeDataString(parentId);
        }

        /// <summary>
        /// Sends the file as the "file" part of a multipart form; a failed upload throws.
        /// </summary>
        private static async Task Upload(string uri, bool replace, Document document, bool continueOnCapturedContext)
        {
            string boundary = Guid.NewGuid().ToString("N");
            using (var fileStream = File.OpenRead(document.File))
            using (var form = new MultipartFormDataContent(boundary))
            {
                form.Add(new StreamContent(fileStream), "file", document.Name);
                using (var body = await form.ReadAsStreamAsync().ConfigureAwait(continueOnCapturedContext))
                {
                    var wrapper = new HttpClientWrapper();
                    using (var response = await (replace ? wrapper.PutStreamAsync(uri, body, boundary) : wrapper.PostStreamAsync(uri, body, boundary)).ConfigureAwait(continueOnCapturedContext))
                    {
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
        }
    }
}

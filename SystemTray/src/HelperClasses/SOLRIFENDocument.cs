/*
 * Builds a record of one remote document opened locally. The URL-and-user constructor strips the
 * marker, takes the last path segment as the id, then parses parent type and id from the storage
 * API path. It fetches the name and local file, walks folders or project to build a remote path,
 * reads file metadata and locks when enabled. Each step calls out synchronously, so construction
 * blocks. BuildRemoteUri runs separately and asynchronously from the ids found during setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SOLRIFENEndpoints;
using SOLRIFENEndpoints.SOLRIFEN.DTOs;
using SOLRIFENEndpoints.SecurityServices;
using Newtonsoft.Json;
using SystemTray.Properties;

namespace SystemTray.HelperClasses
{
    [Serializable]
    public class SOLRIFENDocument
    {
        private const string _removeString = "solbenor:";
        public string Id { get; set; }
        [JsonIgnore]
        public string Url { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
        public string ParentType { get; set; }
        public string Type { get; set; }
        public DateTime ModifiedDate { get; set; }
        public long Size { get; set; }
        public DateTime LastSyncModifiedDate { get; set; }
        public string ClientId { get; set; }
        public string ProjectId { get; set; }
        public bool PostLockEnable { get; set; }

        private string _remotePath;
        /// <summary>
        /// Also rebuilds RemoteDisplayPath, which is excluded from JSON, so documents read back
        /// from the saved list regain their display path through this setter.
        /// </summary>
        public string RemotePath
        {
            get { return _remotePath; }
            set
            {
                _remotePath = value;
                RemoteDisplayPath = translateFolderNames(RemotePath);
            }
        }

        [JsonIgnore]
        public string RemoteDisplayPath { get; private set; }
        [JsonIgnore]
        public string RemoteUri { get; private set; }
        public string LocalFile { get; set; }
        private readonly string _userId;

        /// <summary>
        /// For 'solbenor:/api/storage/v1/folders/F1/ABC' the marker is removed and 'ABC' returned;
        /// a URL with no '/' or ending in '/' gives an empty string.
        /// </summary>
        public static string DocumentIdFromUrl(string url)
        {
            var documentId = string.Empty;
            var startIndex = url.IndexOf(_removeString, StringComparison.Ordinal);
            var workingString = "";
            if (startIndex != -1)
            {
                workingString = url.Remove(startIndex, _removeString.Length);
            }
            else
            {
                workingString = url;
            }

            startIndex = workingString.LastIndexOf('/');
            if (startIndex != -1)
            {
                documentId = workingString.Substring(startIndex + 1);
            }

            return documentId;
        }

        #region constructors

        public SOLRIFENDocument() { }

        public SOLRIFENDocument(string url, string userId)
        {
            _userId = userId;
            var startIndex = url.IndexOf(_removeString, StringComparison.Ordinal);

            string workingString = "";
            if (startIndex != -1)
            {
                workingString = url.Remove(startIndex, _removeString.Length);

            }
            else
            {
                workingString = url;
            }
            // Same id rule as DocumentIdFromUrl, except that a URL without '/' gets a fresh
            // 32-digit GUID instead of an empty id.
            startIndex = workingString.LastIndexOf('/');
            if (startIndex != -1)
            {
                Id = workingString.Substring(startIndex + 1);
            }
            else
            {
                Id = Guid.NewGuid().ToString("N");
            }

            Url = SessionManager.Route(RoutingTableTypes.SolbenorEndpoints) + workingString;
            // Order matters: parent fields come from Url, getParentData needs ParentType and
            // ParentId, and setMetaData reads the LocalFile set by getFromRemote.
            configureLocalParentFields();
            getFromRemote();
            getParentData();
            setMetaData();
            lockDocument();
        }

        /// <summary>
        /// With both project and client ids it links into the client's project storage, at the
        /// folder list when the parent is the project itself, else at the parent folder; otherwise
        /// it links to the parent folder alone.
        /// </summary>
        public async Task BuildRemoteUri()
        {
            if (!string.IsNullOrWhiteSpace(ProjectId) && !string.IsNullOrWhiteSpace(ClientId))
            {
                if (ProjectId == ParentId)
                {
                    RemoteUri = await SecurityEndpoints.CreateUrlSessionToken("/#/documents/clients/" + ClientId + "/storage/" + ProjectId + "/folders");
                }
                else
                {
                    RemoteUri = await SecurityEndpoints.CreateUrlSessionToken("/#/documents/clients/" + ClientId + "/storage/" + ProjectId + "/folders/" + ParentId);
                }
            }
            else
            {
                RemoteUri = await SecurityEndpoints.CreateUrlSessionToken("/#/documents/folders/" + ParentId);
            }
        }
        #endregion

        #region configure

        private void lockDocument()
        {
            var userPrefs = new UserPreferencesFile();
            // Locking is on if the user preference allows it or the session grants the
            // SOLRIFEN_ResourceLocking control.
            var isLockingEnabled = userPrefs.EnableLocking ||
                SessionManager.SessionBindings.InfrastructureAccessControls.Contains("SOLRIFEN_ResourceLocking");
            if (isLockingEnabled)
            {
                this.PostLockEnable = true;
                // Blocks until the lock request finishes; a failed request surfaces from Wait as
                // an AggregateException and ends construction.
                var task = LockEndpoints.CreateLock(this.Id);
                task.Wait();
            }
            else
            {
                this.PostLockEnable = false;
            }
        }
        /// <summary>
        /// For Url '.../api/storage/v1/folders/F1/ABC' this gives ParentType 'folders' and ParentId
        /// 'F1'. Without the API segment both are set empty; a segment lacking a further '/' makes
        /// Substring throw.
        /// </summary>
        private void configureLocalParentFields()
        {
            const string apiString = "/api/storage/v1/";
            var index = Url.IndexOf(apiString, StringComparison.Ordinal);
            if (index == -1)
            {
                ParentId = "";
                ParentType = "";
                return;
            }
            var parentAndDocId = Url.Substring(index + apiString.Length);
            var docIdStart = parentAndDocId.IndexOf('/');
            ParentType = parentAndDocId.Substring(0, docIdStart);
            var docId = parentAndDocId.Substring(docIdStart + 1);
            var docIdEnd = docId.IndexOf('/');
            ParentId = docId.Substring(0, docIdEnd);
        }

        private void getFromRemote()
        {
            var nameAndFile = DocumentsEndpoints.GetDocumentViaUri(Url, Id, _userId);
            Name = nameAndFile.Item1;
            LocalFile = nameAndFile.Item2;
        }

        /// <summary>
        /// Any parent type other than 'folders', in any letter case, is looked up as a project.
        /// Every failure is replaced by an exception carrying only the GetFileError text.
        /// </summary>
        private void getParentData()
        {
            try
            {
                var folderNames = new List<string>();
                if (ParentType.ToLower() != "folders")
                {
                    getProjectData(ParentId, folderNames);
                }
                else
                {
                    getFolderData(folderNames);
                }
                RemotePath = buildRemotePath(folderNames);
            }
            catch
            {
                throw new Exception(Resources.GetFileError);
            }
        }
        /// <summary>
        /// Names run from nearest to root, so the project name is added only when no folder names
        /// were gathered, then the client storage and client documents markers follow.
        /// </summary>
        private void getProjectData(string projectId, List<string> folderNames)
        {
            var project = DocumentsEndpoints.GetProject(projectId);
            if (!folderNames.Any())
            {
                folderNames.Add(project.name);
            }
            folderNames.Add(string.Format("{0} - |storage|", project.primaryAssociationName));
            folderNames.Add("|clientdocuments|");
            this.ProjectId = project.id;
            this.ClientId = project.primaryAssociationId;
        }

        private void getFolderData(List<string> folderNames)
        {
            // Walks up from the parent folder through parentItem, adding each name; if several
            // ancestors are projects, the highest one's id is kept.
            var folder = DocumentsEndpoints.GetAncestors(ParentId);

            do
            {
                folderNames.Add(folder.name);
                if (folder.itemType == "Project")
                {
                    ProjectId = folder.id;
                }
                folder = folder.parentItem;
            } while (folder != null);

            if (string.IsNullOrWhiteSpace(ProjectId))
            {
                return;
            }
            getProjectData(ProjectId, folderNames);
        }

        /// <summary>
        /// Joins the names in reverse with '/', so ['Sub', 'P1', 'C1 - |storage|',
        /// '|clientdocuments|'] becomes '|clientdocuments|/C1 - |storage|/P1/Sub'; an empty list
        /// gives ''.
        /// </summary>
        private string buildRemotePath(IReadOnlyList<string> folderNames)
        {
            var folderPath = "";
            for (var index = folderNames.Count; index > 0; index--)
            {
                folderPath = folderPath + folderNames[index - 1];
                if (index - 1 != 0)
                {
                    folderPath = folderPath + "/";
                }
            }
            return folderPath;
        }

        /// <summary>
        /// Replaces each bar-wrapped marker with its localized name for display; the saved
        /// RemotePath keeps the markers.
        /// </summary>
        private string translateFolderNames(string name)
        {
            return name.Replace("|firmdocuments|", Resources.FirmDocuments)
                .Replace("|mydocuments|", Resources.MyDocuments)
                .Replace("|templates|", Resources.Templates)
                .Replace("|storage|",Resources.Storage)
                .Replace("|clientdocuments|", Resources.ClientDocuments);
        }

        private void setMetaData()
        {
            // Reads size and local-time last write time from the fetched file, which must exist by
            // now or FileInfo.Length throws.
            var fileInfo = new FileInfo(this.LocalFile);
            Size = fileInfo.Length;
            // Takes the extension without its leading dot, so '.docx' gives 'docx' and a name
            // without one gives ''.
            Type = fileInfo.Extension.TrimStart('.');
            this.ModifiedDate = fileInfo.LastWriteTime;
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using SOLRIFENEndpoints;
using SOLRIFENEndpoints.SOLRIFEN.DTOs;
using Xunit;

namespace SOLRIFEN.Tests
{
    /// <summary>
    /// Documents and locks through DocumentsEndpoints and LockEndpoints against the stand-in. Each
    /// test puts its own project, two folders and one document into the stand-in's data folder,
    /// as the README describes, and signs in as ada.
    /// </summary>
    [Collection("Service")]
    public class DocumentsTests : IDisposable
    {
        private const string Name = "Budget 2026.xlsx";
        private static readonly byte[] Original = Encoding.UTF8.GetBytes("first draft");
        private static readonly byte[] Edited = Encoding.UTF8.GetBytes("second draft, longer");

        /// <summary>
        /// The sign-in state in AuthorizationSingleton is shared, so the Service collection keeps
        /// these tests from running in parallel. Each constructor signs in again, so one test's
        /// sign-out or user switch does not carry over.
        /// </summary>
        private readonly ServiceFixture _service;
        /// <summary>
        /// Fresh ids per test keep files left in the shared data folder by earlier tests or runs
        /// from colliding.
        /// </summary>
        private readonly string _project = "project-" + Guid.NewGuid().ToString("N");
        private readonly string _root = "root-" + Guid.NewGuid().ToString("N");
        private readonly string _folder = "folder-" + Guid.NewGuid().ToString("N");
        private readonly string _doc = "doc-" + Guid.NewGuid().ToString("N");
        private readonly string _url;

        public DocumentsTests(ServiceFixture service)
        {
            _service = service;
            string storage = Path.Combine(service.DataFolder, "storage");
            // The parentId chain runs from the document's folder to the root folder to the
            // project, which is what the first test expects GetAncestors to walk.
            Write(Path.Combine(storage, "projects", _project + ".json"), new { name = "Minerex 2026", primaryAssociationId = "client-7", primaryAssociationName = "Calleria Ltd" });
            Write(Path.Combine(storage, "folders", _root + ".json"), new { name = "Accounts", parentId = _project });
            Write(Path.Combine(storage, "folders", _folder + ".json"), new { name = "Budgets", parentId = _root });
            Directory.CreateDirectory(Path.GetDirectoryName(StoredFile));
            File.WriteAllBytes(StoredFile, Original);
            service.SignIn();
            // As SOLRIFENDocument builds it from a link's path.
            _url = SessionManager.Route(RoutingTableTypes.SolbenorEndpoints) + "/api/storage/v1/folders/" + _folder + "/documents/" + _doc;
        }

        private string StoredFile => Path.Combine(_service.DataFolder, "storage", "folders", _folder, _doc, Name);

        private static void Write(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(value));
        }

        public void Dispose()
        {
            // Downloads land under the user's application data folder by contact and document id.
            // Removing them keeps a stale copy from being found later.
            string local = Path.Combine(UserPreferencesFile.UserApplicationDataPath, "contact-ada", _doc);
            if (Directory.Exists(local))
            {
                Directory.Delete(local, true);
            }
        }

        [Fact]
        public void ALinkedDocumentDownloadsIntoTheUsersFolderAndItsFoldersAndProjectResolve()
        {
            var local = DocumentsEndpoints.GetDocumentViaUri(_url, _doc, AuthorizationSingleton.Instance.UserId);

            Assert.Equal(Name, local.Item1);
            Assert.Equal(Path.Combine(UserPreferencesFile.UserApplicationDataPath, "contact-ada", _doc, Name), local.Item2);
            Assert.Equal(Original, File.ReadAllBytes(local.Item2));

            var names = new List<string>();
            SOLRIFENFolder top = null;
            for (var folder = DocumentsEndpoints.GetAncestors(_folder); folder != null; folder = folder.parentItem)
            {
                names.Add(folder.name);
                top = folder;
            }
            Assert.Equal(new[] { "Budgets", "Accounts", "Minerex 2026" }, names);
            Assert.Equal(("Project", _project), (top.itemType, top.id));
            var project = DocumentsEndpoints.GetProject(top.id);
            Assert.Equal(("client-7", "Calleria Ltd"), (project.primaryAssociationId, project.primaryAssociationName));
        }

        [Fact]
        public void ASyncedEditIsStoredAndStaysLockedAgainstAnotherUserUntilReleased()
        {
            string local = DocumentsEndpoints.GetDocumentViaUri(_url, _doc, AuthorizationSingleton.Instance.UserId).Item2;
            LockEndpoints.CreateLock(_doc).Wait();
            File.WriteAllBytes(local, Edited);

            // As MainModel.PutToOnvio: check, upload, lock again.
            Assert.True(LockEndpoints.CanSyncItem(_doc, true));
            DocumentsEndpoints.PutDocument("folders", _folder, _doc, new Document { File = local, Name = Name }, false).Wait();
            LockEndpoints.CreateLock(_doc).Wait();
            Assert.Equal(Edited, File.ReadAllBytes(StoredFile));

            _service.SignIn("bob");
            Assert.False(LockEndpoints.CanCreateLock(_doc));
            Assert.False(LockEndpoints.CanSyncItem(_doc, true));
            // Task-returning calls surface failures through Wait as AggregateException, while
            // DeleteLock throws HttpClientWrapperException directly.
            Assert.Throws<AggregateException>(() => LockEndpoints.CreateLock(_doc).Wait());
            Assert.Throws<AggregateException>(() => DocumentsEndpoints.PutDocument("folders", _folder, _doc, new Document { File = local, Name = Name }, false).Wait());
            Assert.Throws<HttpClientWrapperException>(() => LockEndpoints.DeleteLock(_doc));

            _service.SignIn("ada");
            LockEndpoints.DeleteLock(_doc);
            _service.SignIn("bob");
            Assert.True(LockEndpoints.CanCreateLock(_doc));
            Assert.True(LockEndpoints.CanSyncItem(_doc, true));
        }

        [Fact]
        public void ACheckInReplacesTheContentAndReleasesTheUploadersLockForAnotherUser()
        {
            string local = DocumentsEndpoints.GetDocumentViaUri(_url, _doc, AuthorizationSingleton.Instance.UserId).Item2;
            LockEndpoints.CreateLock(_doc).Wait();
            File.WriteAllBytes(local, Edited);

            // As MainModel.PutToOnvio when checking in: no lock is taken again.
            DocumentsEndpoints.PutDocument("folders", _folder, _doc, new Document { File = local, Name = Name }, false).Wait();

            // The upload alone released the uploader's lock, so the second user can lock the
            // document.
            _service.SignIn("bob");
            Assert.True(LockEndpoints.CanCreateLock(_doc));
            LockEndpoints.CreateLock(_doc).Wait();
            LockEndpoints.DeleteLock(_doc);
        }

        [Fact]
        public void CheckingInAsANewFileFindsTakenNamesAndASecondPostOfANameIsRefused()
        {
            string copy = Path.GetTempFileName();
            File.WriteAllBytes(copy, Edited);
            // "(1)" is the next free name beside the existing document.
            var newDoc = new Document { File = copy, Folder = _folder, Name = "Budget 2026 (1).xlsx" };

            Assert.True(DocumentsEndpoints.CheckExists(_folder, "folders", Name).Result);
            Assert.False(DocumentsEndpoints.CheckExists(_folder, "folders", newDoc.Name).Result);
            DocumentsEndpoints.PostDocument("folders", _folder, newDoc, false).Wait();
            Assert.True(DocumentsEndpoints.CheckExists(_folder, "folders", newDoc.Name).Result);
            // A second post of a name that is already present must fail rather than overwrite it.
            Assert.Throws<AggregateException>(() => DocumentsEndpoints.PostDocument("folders", _folder, newDoc, false).Wait());
            File.Delete(copy);
        }

        [Fact]
        public void SignedOutLockChecksCountAsLockedUnlessLockingIsOffAndDownloadsThrow()
        {
            AuthorizationSingleton.Instance.DeleteToken();

            Assert.False(LockEndpoints.CanCreateLock(_doc));
            Assert.False(LockEndpoints.CanSyncItem(_doc, true));
            // With lock checking off, syncing is allowed even with no session.
            Assert.True(LockEndpoints.CanSyncItem(_doc, false));
            Assert.Throws<HttpClientWrapperException>(() => DocumentsEndpoints.GetDocumentViaUri(_url, _doc, "contact-ada"));
        }
    }
}

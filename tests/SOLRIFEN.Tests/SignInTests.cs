using System;
using System.IO;
using System.Net;
using SOLRIFENEndpoints;
using SOLRIFENEndpoints.SecurityServices;
using SOLRIFENEndpoints.SOLRIFEN;
using SOLRIFENEndpoints.Share;
using Xunit;

namespace SOLRIFEN.Tests
{
    /// <summary>
    /// Every test here shares the "Service" collection, so xUnit runs them one at a time. That
    /// matters because they all change AuthorizationSingleton.Instance and its stored token.
    /// </summary>
    [Collection("Service")]
    public class SignInTests
    {
        private readonly ServiceFixture _service;

        public SignInTests(ServiceFixture service)
        {
            _service = service;
        }

        private static AuthorizationSingleton Auth => AuthorizationSingleton.Instance;

        [Fact]
        public void SigningInStoresAValidTokenThatAnotherInstanceReadsBack()
        {
            var login = _service.SignIn();

            Assert.Equal(SecurityEndpointStatus.Success, Auth.SecurityEndpointStatus);
            Assert.True(Auth.IsTokenValid().Result);
            Assert.Equal("contact-ada", Auth.UserId);
            // The accepted login is kept for TokenTask's refresh.
            Assert.True(login.Saved);
            // A second instance built through the non-public constructor has none of Instance's
            // fields. It can match only by reading the token back from storage.
            var other = (AuthorizationSingleton)Activator.CreateInstance(typeof(AuthorizationSingleton), true);
            Assert.Equal(Auth.AuthorizationToken, other.AuthorizationToken);
        }

        [Fact]
        public void AWrongPasswordGivesFailureAndNoToken()
        {
            // A successful sign-in comes first, so the failed one has to clear an existing token
            // rather than simply find none.
            _service.SignIn();
            var login = _service.SignIn("ada", "wrong");

            Assert.Equal(SecurityEndpointStatus.Failure, Auth.SecurityEndpointStatus);
            Assert.Null(Auth.AuthorizationToken);
            Assert.False(Auth.IsTokenValid().Result);
            Assert.False(login.Saved);
        }

        [Fact]
        public void DeletingTheTokenEndsTheSignIn()
        {
            _service.SignIn();
            Auth.DeleteToken();

            Assert.False(Auth.IsTokenValid().Result);
            Assert.Null(Auth.UserId);
        }

        [Fact]
        public void TheTokenIsReadBackWhileAWatcherStarts()
        {
            // Each process's AuthorizationSingleton starts a watcher as it first reads the token;
            // under Mono the watcher closes its key again at once.
            _service.SignIn();
            string token = Auth.AuthorizationToken;

            // The loop makes 200 watcher starts with 20 reads after each, 4000 reads in all. Every
            // read must still return the token signed in above.
            for (int i = 0; i < 200; i++)
            {
                new RegistryChangeWatcher(RegistryChangeWatcher.RootHKey.HKeyCurrentUser, RegistryAccessor.RootRegistryKey).Start();
                for (int read = 0; read < 20; read++)
                {
                    Assert.Equal(token, Auth.AuthorizationToken);
                }
            }
        }

        [Fact]
        public void SessionBindingsGiveRoutesAndPermissionsOfTheUser()
        {
            _service.SignIn();
            Assert.Equal(_service.Service.Address, SessionManager.Route(RoutingTableTypes.CoreServices));
            Assert.True(SessionManager.IsFeatureResourcePermissionGranted(FeaturePermissionTypes.Platform, ResourcePermissionTypes.DataSharingAvailable));
            Assert.True(SessionManager.IsFeatureResourcePermissionGranted(FeaturePermissionTypes.TimeAndBilling, ResourcePermissionTypes.AutoTimer));

            // The second sign-in is as "bob", with the same permissions checked afterwards. The
            // grants therefore have to follow the user now signed in, not the first session.
            _service.SignIn("bob");
            Assert.False(SessionManager.IsFeatureResourcePermissionGranted(FeaturePermissionTypes.Platform, ResourcePermissionTypes.DataSharingAvailable));
            Assert.False(SessionManager.IsFeatureResourcePermissionGranted(FeaturePermissionTypes.TimeAndBilling, ResourcePermissionTypes.AutoTimer));
        }

        [Fact]
        public void ALinkedTokenSwitchesTheUser()
        {
            _service.SignIn();

            Assert.True(Auth.CreateLinkedToken("contact-bob", "link-bob").Result);
            Assert.Equal("contact-bob", Auth.UserId);
            Assert.True(Auth.IsTokenValid().Result);
        }

        [Fact]
        public void AnUnauthorizedAnswerDeletesTheToken()
        {
            _service.SignIn();
            // This replaces the stored token with one the service does not accept, so the
            // following request is answered with 401.
            RegistryAccessor.WriteToRegistry("TOKEN", "stale");

            var error = Assert.Throws<HttpClientWrapperException>(() => new HttpClientWrapper().Get(BlueMoonEndpoint.Domain + "/api/security/v1/sessions"));
            Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
            // The 401 must both throw and delete the stored token.
            Assert.Null(Auth.AuthorizationToken);
        }
    }

    public class DataFileTests
    {
        public class Data
        {
            public string Value { get; set; }
        }

        [Fact]
        public void AFileHeldByAnotherOpenerIsNotOpenedAfterTheRetries()
        {
            string path = Path.GetTempFileName();
            // While this stream holds the file with FileShare.None, the DataFile cannot open it.
            // Once the stream is disposed, the same path opens.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.False(new DataFile<Data>(path, 1, false).IsOpen);
            }

            Assert.True(new DataFile<Data>(path, 1, false).IsOpen);
        }

        private class SavedFile : DataFile<Data>
        {
            public SavedFile(string path) : base(path) { }
            public bool Write() => Save();
        }

        [Fact]
        public void AMissingFolderFailsTheOpenAndTheSaveInsteadOfRetrying()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The open runs in a task limited to 10 s, so an open that keeps retrying fails the
            // test instead of hanging it.
            var open = System.Threading.Tasks.Task.Run(() => new SavedFile(Path.Combine(folder, "data.json")).IsOpen);
            Assert.True(open.Wait(10000), "the open kept retrying");
            Assert.False(open.Result);

            Directory.CreateDirectory(folder);
            var file = new SavedFile(Path.Combine(folder, "data.json"));
            // The folder is removed after the file object exists, so Save meets a missing folder.
            Directory.Delete(folder);
            var save = System.Threading.Tasks.Task.Run(() => file.Write());
            Assert.True(save.Wait(10000), "the save kept retrying");
            Assert.False(save.Result);
        }
    }
}

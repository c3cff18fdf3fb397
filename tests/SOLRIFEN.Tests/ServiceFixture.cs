using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using SOLRIFEN.Stubs;
using SOLRIFENEndpoints;
using SOLRIFENEndpoints.SOLRIFEN.Login.interfaces;
using Xunit;

namespace SOLRIFEN.Tests
{
    /// <summary>
    /// The online-service stand-in, started in-process on a free loopback port with two users:
    /// "ada" (company-1; Platform/DataSharingAvailable and TimeAndBilling/AutoTimer granted; linked
    /// to "bob" through "link-bob") and "bob" (company-2, no permissions). Domain points at it.
    /// Tests that sign in share it through the "Service" collection, as they share the registry.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public const string Password = "Calleria-1";

        public ServiceFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "solrifen-service-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(DataFolder, "users.json"), JsonConvert.SerializeObject(new object[]
            {
                new
                {
                    username = "ada", password = Password, contactId = "contact-ada", companyId = "company-1", firstName = "Ada", lastName = "Minerex",
                    permissions = new { Platform = new { DataSharingAvailable = "Granted" }, TimeAndBilling = new { AutoTimer = "Granted" } },
                    linkedAccounts = new[] { new { linkedAccountId = "link-bob", username = "bob", contactId = "contact-bob", companyId = "company-2", accountName = "Bob at Calleria" } }
                },
                new
                {
                    username = "bob", password = Password, contactId = "contact-bob", companyId = "company-2", firstName = "Bob", lastName = "Solbenor",
                    permissions = new { Platform = new { DataSharingAvailable = "Denied" } },
                    linkedAccounts = new object[0]
                }
            }));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Service = new OnlineService("http://127.0.0.1:" + port + "/", DataFolder);
            Service.Start();
            BlueMoonEndpoint.Domain = Service.Address;
        }

        public OnlineService Service { get; }

        public string DataFolder { get; }

        /// <summary>Signs in as the program does, through AuthorizationSingleton.CreateToken.</summary>
        public TestLogin SignIn(string username = "ada", string password = Password)
        {
            var login = new TestLogin { Username = username, Password = password };
            AuthorizationSingleton.Instance.CreateToken(login).Wait();
            return login;
        }

        public void Dispose()
        {
            AuthorizationSingleton.Instance.DeleteToken();
            Service.Dispose();
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    /// <summary>
    /// The login a test hands CreateToken: LoginModel keeps its password with Windows'
    /// ProtectedMemory, which Mono lacks. Saved tells whether SaveToRegistry was called.
    /// </summary>
    public class TestLogin : ILoginModel
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string userID { get; set; }
        public bool Saved { get; private set; }

        public void SaveToRegistry() => Saved = true;

        public void ReadInputFromRegistry()
        {
        }
    }
}

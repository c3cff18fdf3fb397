// Stand-in for the SOLRIFEN online service (not product code): security services (sign-in,
// session validity, session bindings, linked-account sessions) and the users and tokens behind
// them, kept in users.json and tokens.json of the data folder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace SOLRIFEN.Stubs
{
    public partial class OnlineService
    {
        private const string UsersFile = "users.json";
        private const string TokensFile = "tokens.json";

        /// <summary>Every RoutingTableTypes name; the routing table maps each one to Address.</summary>
        private static readonly string[] RoutingTableNames =
        {
            "DocumentServices", "CoreServices", "Root", "DocumentServicesPrintApplication",
            "DocumentsIntegrationApplication", "MigrationServices", "PrintApp", "StaticFiles",
            "Accounts", "SOLRIFENDocuments", "BASEURL", "SolbenorEndpoints"
        };

        private void MapSecurity()
        {
            Map("POST", "/api/security/v1/sessions(/desktop)?", SignIn);
            Map("GET", "/api/security/v1/sessions", request =>
            {
                Session session = SessionOf(request);
                User user = FindUser(session?.Username);
                if (user == null)
                {
                    return new Response(401);
                }

                return Response.Json(new
                {
                    session.SessionId, PrismGuid = user.ContactId, Status = "Active", user.FirstName, user.LastName,
                    LongToken = TokenOf(request), CreatedDateTime = session.Created
                });
            });
            Map("GET", "/api/security/v1/session-bindings", request =>
            {
                Session session = SessionOf(request);
                User user = FindUser(session?.Username);
                if (user == null)
                {
                    return new Response(401);
                }

                var permissions = user.Permissions ?? new Dictionary<string, Dictionary<string, string>>();
                return Response.Json(new
                {
                    session.SessionId,
                    RoutingTable = RoutingTableNames.ToDictionary(name => name, name => Address),
                    FeatureResourcePermissions = new { Empty = permissions.Count == 0, FeatureResourcePermissionsMap = permissions },
                    InfrastructureAccessControls = user.InfrastructureAccessControls ?? new string[0],
                    ApplicationConfiguration = new Dictionary<string, string> { { "CompanyId", user.CompanyId }, { "ContactId", user.ContactId } }
                });
            });
            Map("POST", "/api/security/v1/sessions/accounts/(?<id>[^/]+)", request =>
            {
                // The links are those of the user who signed in, whichever account is in use now.
                Session session = SessionOf(request);
                User home = FindUser(session?.Home);
                if (home == null)
                {
                    return new Response(401);
                }

                LinkedAccount link = home.LinkedAccounts?.FirstOrDefault(l => l.LinkedAccountId == request["id"]);
                if (link == null || FindUser(link.Username) == null)
                {
                    return new Response(404);
                }

                return NewSession(link.Username, home.Username, link.LinkedAccountId);
            });
        }

        /// <summary>The user the request's token stands for; null when the token is missing or unknown.</summary>
        public string UserOf(Request request)
        {
            return SessionOf(request)?.Username;
        }

        private Session SessionOf(Request request)
        {
            string token = TokenOf(request);
            return token != null && ReadData<Dictionary<string, Session>>(TokensFile).TryGetValue(token, out Session session) ? session : null;
        }

        /// <summary>The token of "Authorization: UDSLongToken &lt;token&gt;"; null without one.</summary>
        private static string TokenOf(Request request)
        {
            string[] parts = (request.Headers["Authorization"] ?? "").Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 2 && parts[0].Equals("UDSLongToken", StringComparison.OrdinalIgnoreCase) ? parts[1].Trim() : null;
        }

        private User FindUser(string username)
        {
            return username == null ? null : ReadData<List<User>>(UsersFile).FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));
        }

        private Response SignIn(Request request)
        {
            // The client sends {username,password} camelCase, or {userName,password} to /desktop.
            JToken json = request.Json();
            User user = FindUser(Field(json, "username"));
            string password = Field(json, "password");
            if (user == null || password == null || user.Password != password)
            {
                return new Response(401);
            }

            return NewSession(user.Username, user.Username, null);
        }

        private Response NewSession(string username, string home, string linkedAccountId)
        {
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            string token = BitConverter.ToString(bytes).Replace("-", "");
            var tokens = ReadData<Dictionary<string, Session>>(TokensFile);
            tokens[token] = new Session
            {
                Username = username, Home = home, LinkedAccountId = linkedAccountId,
                SessionId = Guid.NewGuid().ToString(), Created = DateTime.UtcNow.ToString("o")
            };
            WriteData(TokensFile, tokens);
            return Response.Json(new { LongToken = token });
        }

        /// <summary>An entry of users.json.</summary>
        private class User
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public string ContactId { get; set; }
            public string CompanyId { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Language { get; set; }
            public Dictionary<string, Dictionary<string, string>> Permissions { get; set; }
            public string[] InfrastructureAccessControls { get; set; }
            public List<LinkedAccount> LinkedAccounts { get; set; }
        }

        /// <summary>
        /// A linked account of a user: the fields of the client's LinkedAccount, plus the user
        /// (Username) that a session through it (POST .../sessions/accounts/{LinkedAccountId}) is for.
        /// </summary>
        private class LinkedAccount
        {
            public string LinkedAccountId { get; set; }
            public string Username { get; set; }
            public string Bluid { get; set; }
            public bool Active { get; set; }
            public bool Home { get; set; }
            public string DisplayedNickname { get; set; }
            public string ContactId { get; set; }
            public string CompanyId { get; set; }
            public string CompanyName { get; set; }
            public string AccountName { get; set; }
        }

        /// <summary>An entry of tokens.json: the user a token is for, and who signed in.</summary>
        private class Session
        {
            public string Username { get; set; }
            public string Home { get; set; }
            public string LinkedAccountId { get; set; }
            public string SessionId { get; set; }
            public string Created { get; set; }
        }
    }
}

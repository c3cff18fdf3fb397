// Stand-in for the SOLRIFEN online service (not product code): profile services (the signed-in
// user's linked accounts, user profiles with their language) and single sign-on links, from
// users.json; issued sign-on links are kept in sso.json until they are followed (GET /sso/{code}).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SOLRIFEN.Stubs
{
    public partial class OnlineService
    {
        private const string SsoFile = "sso.json";

        private void MapProfiles()
        {
            Map("GET", "/api/profiles/v1/accounts", request =>
            {
                // The links are those of the user who signed in, whichever account is in use now
                // (as for linked-account sessions); the list includes the user's own account.
                User home = FindUser(SessionOf(request)?.Home);
                if (home == null)
                {
                    return new Response(401);
                }

                return Response.Json((home.LinkedAccounts ?? new List<LinkedAccount>()).Select(l => new
                {
                    linkedAccountId = l.LinkedAccountId, bluid = l.Bluid, active = l.Active, home = l.Home,
                    displayedNickname = l.DisplayedNickname, contactId = l.ContactId, companyId = l.CompanyId,
                    companyName = l.CompanyName, accountName = l.AccountName
                }));
            });
            Map("GET", "/api/profiles/v1/users/(?<id>[^/]+)", request =>
            {
                if (UserOf(request) == null)
                {
                    return new Response(401);
                }

                // Users are looked up by contact id (the session's PrismGuid); photo (Base64) is
                // optional in users.json and left out when absent.
                JObject user = ReadData<List<JObject>>(UsersFile).FirstOrDefault(u => Field(u, "contactId") == request["id"]);
                if (user == null)
                {
                    return new Response(404);
                }

                var profile = new Dictionary<string, string>
                {
                    { "firstName", Field(user, "firstName") }, { "lastName", Field(user, "lastName") }, { "language", Field(user, "language") }
                };
                if (Field(user, "photo") != null)
                {
                    profile["photo"] = Field(user, "photo");
                }

                return Response.Json(profile);
            });
            Map("POST", "/api/security/v1/sso", request =>
            {
                string user = UserOf(request);
                JToken json = request.Json();
                string path = Field(json, "path");
                if (user == null)
                {
                    return new Response(401);
                }

                if (string.IsNullOrEmpty(path) || !path.StartsWith("/"))
                {
                    return new Response(400);
                }

                string code = Guid.NewGuid().ToString("N");
                var links = ReadData<Dictionary<string, JObject>>(SsoFile);
                links[code] = new JObject { ["username"] = user, ["vertical"] = Field(json, "vertical"), ["path"] = path };
                WriteData(SsoFile, links);
                return Response.Json(new { Url = Address + "/sso/" + code });
            });
            Map("GET", "/sso/(?<code>[^/]+)", request =>
            {
                // A sign-on link works once: it leads the browser on to the path it was issued for.
                var links = ReadData<Dictionary<string, JObject>>(SsoFile);
                if (!links.TryGetValue(request["code"], out JObject link))
                {
                    return new Response(404);
                }

                links.Remove(request["code"]);
                WriteData(SsoFile, links);
                string target = System.Net.WebUtility.HtmlEncode(Address + Field(link, "path"));
                return Response.Text("<html><head><meta http-equiv=\"refresh\" content=\"0; url=" + target + "\"></head><body><a href=\"" + target + "\">" + target + "</a></body></html>", 200, "text/html; charset=utf-8");
            });
        }
    }
}

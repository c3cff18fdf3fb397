// Stand-in for the SOLRIFEN online service (not product code): core services' client list, from
// clients.json of the data folder (a list of clients as the service sends them, each with its
// companyId and its primaryContactExpanded).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SOLRIFEN.Stubs
{
    public partial class OnlineService
    {
        private const string ClientsFile = "clients.json";

        private void MapCore()
        {
            // ?orderBy=name asc&pageIndex=1&itemsPerPage=100&expand=..., or ?searchBy=code&search=x
            Map("GET", "/v2/companies/(?<companyId>[^/]+)/clients", request =>
            {
                User user = FindUser(UserOf(request));
                if (user == null)
                {
                    return new Response(401);
                }

                if (user.CompanyId != request["companyId"])
                {
                    return new Response(403);
                }

                var clients = ReadData<JArray>(ClientsFile).OfType<JObject>().Where(c => Field(c, "companyId") == user.CompanyId);
                if (request.Query["searchBy"] == "code")
                {
                    clients = clients.Where(c => Field(c, "code") == request.Query["search"]);
                }

                if (request.Query["orderBy"] == "name asc")
                {
                    clients = clients.OrderBy(c => Field(c, "name"), StringComparer.OrdinalIgnoreCase);
                }

                // Without expand a client carries only the reference to its primary contact.
                string[] expand = (request.Query["expand"] ?? "").Split(',');
                var all = clients.Select(c => (JObject)c.DeepClone()).ToList();
                foreach (JObject client in all)
                {
                    if (!expand.Contains("primaryContactExpanded"))
                    {
                        client.Remove("primaryContactExpanded");
                    }
                    else if (!expand.Contains("primaryContactExpanded.nationalIdentitiesExpanded"))
                    {
                        (client["primaryContactExpanded"] as JObject)?.Remove("nationalIdentitiesExpanded");
                    }
                }

                int perPage = int.TryParse(request.Query["itemsPerPage"], out int n) && n > 0 ? n : 100;
                int page = int.TryParse(request.Query["pageIndex"], out int p) && p > 0 ? p : 1;
                var items = all.Skip((page - 1) * perPage).Take(perPage).ToList();
                return Response.Json(new
                {
                    apiVersion = "2", currentItemCount = items.Count, itemsPerPage = perPage, startIndex = (page - 1) * perPage + 1,
                    totalItems = all.Count, pageIndex = page, totalPages = (all.Count + perPage - 1) / perPage, items
                });
            });
        }
    }
}

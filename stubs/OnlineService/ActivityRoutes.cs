// Stand-in for the SOLRIFEN online service (not product code): core services' activity records,
// which the time monitor (PassiveTimer.Desktop's CoreServicesApi) posts, kept per company in
// activities-<companyId>.json of the data folder.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SOLRIFEN.Stubs
{
    public partial class OnlineService
    {
        private void MapActivities()
        {
            Map("POST", "/v2/companies/(?<company>[^/]+)/activities", request =>
            {
                User user = FindUser(UserOf(request));
                if (user == null)
                {
                    return new Response(401);
                }

                // Only the company of the signed-in user; that also keeps the file name to one of users.json.
                if (user.CompanyId != request["company"])
                {
                    return new Response(403);
                }

                if (!(request.Json() is JObject activity))
                {
                    return new Response(400);
                }

                string fileName = "activities-" + user.CompanyId + ".json";
                var activities = ReadData<List<JObject>>(fileName);
                activities.Add(activity);
                WriteData(fileName, activities);
                return Response.Json(activity, 201);
            });
        }
    }
}

/*
 * Fetches clients and national identities from the core services API as DTOs. The base address
 * comes from SessionManager's CoreServices route. Each method catches every exception, so a
 * failure gives back an empty or partial list, or null, instead of throwing.
 */
namespace SOLRIFENEndpoints.CoreServices
{
    using System;
    using System.Collections.Generic;
    using SOLRIFENEndpoints.CoreServices.DTOs;

    /// <summary>
    /// Core endpoints.
    /// </summary>
    public class CoreEndpoints : BlueMoonEndpoint
    {
        /// <summary>
        /// Gets all clients.
        /// </summary>
        /// <returns>The all clients.</returns>
        /// <param name="companyId">A unique identifier in the form of a company id.</param>
        public static IEnumerable<CoreServices.DTOs.ClientDto> GetAllClients(string companyId)
        {
            var retVal = new List<CoreServices.DTOs.ClientDto>();
            try
            {
                string relativeUrl = "{0}/v2/companies/{1}/clients?{2}";
                // The doubled braces leave a literal {from} in the query after formatting, and
                // each loop pass replaces it with the page number.
                string query = string.Format("orderBy=name asc&pageIndex={{from}}&itemsPerPage=100&expand=primaryContactExpanded,primaryContactExpanded.nationalIdentitiesExpanded");
                string baseUri = string.Format(relativeUrl, SessionManager.Route(RoutingTableTypes.CoreServices), companyId, query);

                // Pages start at 1 with 100 items each, and the loop stops on a null response, an
                // empty page, or the last page. For example, with TotalPages 3 it requests pages
                // 1, 2 and 3, then breaks. If TotalPages is missing it counts as 0, so only page 1
                // is read.
                for (int from = 1; ; from++)
                {
                    var uri = new Uri((baseUri.Replace("{from}", from.ToString())));
                    var result = new HttpClientWrapper().Get<PagedItemsDto<CoreServices.DTOs.ClientDto>>(uri.ToString());
                    if (result == null)
                    {
                        break;
                    }

                    if (result.CurrentItemCount.GetValueOrDefault() == 0)
                    {
                        break;
                    }

                    retVal.AddRange(result.Items);

                    if (from >= result.TotalPages.GetValueOrDefault())
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            // If a later page throws, the clients already collected from earlier pages are still
            // returned.
            return retVal;
        }

        /// <summary>
        /// Gets the client.
        /// </summary>
        /// <returns>The client.</returns>
        /// <param name="clientId">Client identifier.</param>
        /// <param name="companyId">A unique identifier in the form of a company id.</param>
        public static ClientDto GetClient(string clientId, string companyId)
        {
            try
            {
                string relativeUrl = "{0}/v2/companies/{1}/clients?searchBy=code&search={2}";
                // The client code is escaped so characters such as spaces or ampersands cannot
                // break the search query.
                var uri = new Uri(string.Format(relativeUrl, SessionManager.Route(RoutingTableTypes.CoreServices), companyId, Uri.EscapeDataString(clientId)));

                var result = new HttpClientWrapper().Get<PagedItemsDto<ClientDto>>(uri.ToString());
                if (result == null || result.CurrentItemCount.GetValueOrDefault() == 0)
                {
                    return null;
                }

                // A code search can match more than one client, but only the first match is
                // returned.
                return result.Items[0];
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Gets the national identity.
        /// </summary>
        /// <returns>The national identity.</returns>
        /// <param name="uri">URI.</param>
        public static NationalIdentityV1Dto GetNationalIdentity(String uri)
        {
            try
            {
                // The address is used exactly as passed in, with no core services route put in
                // front of it.
                return new HttpClientWrapper().Get<NationalIdentityV1Dto>(uri.ToString());
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}

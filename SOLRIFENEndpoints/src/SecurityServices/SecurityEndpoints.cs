namespace SOLRIFENEndpoints.SecurityServices
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading.Tasks;
    using SOLRIFENEndpoints.SOLRIFEN.DTOs;
    using SOLRIFENEndpoints.SOLRIFEN.Login.interfaces;
    using SOLRIFENEndpoints.ProfileServices.DTOs;
    using SOLRIFENEndpoints.SecurityServices.DTOs;
    using Newtonsoft.Json;

    /// <summary>
    /// Implimentation of the security endpoints
    /// </summary>
    public class SecurityEndpoints : BlueMoonEndpoint
    {
        /// <summary>
        /// Creates the session.
        /// </summary>
        /// <returns>The task managing creating a new session.</returns>
        /// <param name="login">Login Model.</param>
        /// <param name="httpClientWrapper">HTTP Client Wrapper.</param>
        /// <param name="authorization">Authorization Singleton.</param>
        public static async Task<KeyValuePair<SecurityEndpointStatus, string>> CreateSession(ILoginModel login, IHttpClientWrapper httpClientWrapper, IAuthorization authorization)
        {
            // The path appended to Domain is chosen from Domain itself, so the same host picks
            // both the base and the login route.
            string uri = Domain + SecurityEndpointUrlSelector.SelectEndpoint(Domain);

            // Domains ending in "uk" post to the desktop login route and read the raw response;
            // all others use the typed post and only see null on failure.
            if (Domain.EndsWith("uk"))
            {
                GarrirelDesktopLoginUser user = new GarrirelDesktopLoginUser()
                {
                    Password = login.Password,
                    Username = login.Username
                };

                var response = await httpClientWrapper.PostAsync<GarrirelDesktopLoginUser>(uri, user);

                if (!response.IsSuccessStatusCode)
                {
                    // Any failed login discards the stored token so later calls do not go out
                    // under a stale session.
                    authorization.DeleteToken();

                    // A 400 from this route is reported as ContextSwitchingNotAllowed rather than
                    // a general failure, so callers can tell the two apart.
                    if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        return new KeyValuePair<SecurityEndpointStatus, string>(SecurityEndpointStatus.ContextSwitchingNotAllowed, null);
                    }

                    return new KeyValuePair<SecurityEndpointStatus, string>(SecurityEndpointStatus.Failure, null);
                }

                string content = await(response.Content.ReadAsStringAsync());
                // Deserializing an empty body yields null, which makes the result Failure below.
                SessionResponseDto sessionResponse = JsonConvert.DeserializeObject<SessionResponseDto>(content);

                // Success needs both a body and a parsed object; the token is read from a second
                // parse of the same content.
                return new KeyValuePair<SecurityEndpointStatus, string>(content != null && sessionResponse != null ? SecurityEndpointStatus.Success : SecurityEndpointStatus.Failure, JsonConvert.DeserializeObject<SessionResponseDto>(content)?.LongToken);
            }
            else
            {
                CreateSessionDto session = new CreateSessionDto()
                {
                    Password = login.Password,
                    Username = login.Username
                };

                // A null result is the only failure signal on this route; no token is deleted
                // here.
                SessionResponseDto sessionResponse = await httpClientWrapper.PostAsync<CreateSessionDto, SessionResponseDto>(uri, session);
                return new KeyValuePair<SecurityEndpointStatus, string>(sessionResponse != null ? SecurityEndpointStatus.Success : SecurityEndpointStatus.Failure, sessionResponse?.LongToken);
            }
        }

        /// <summary>
        /// Creates the session.
        /// </summary>
        /// <returns>The task managing creating a new session.</returns>
        /// <param name="login">Login Model.</param>
        public static async Task<KeyValuePair<SecurityEndpointStatus, string>> CreateSession(ILoginModel login)
        {
            // Convenience overload that supplies a fresh wrapper and the shared authorization
            // instance.
            return await CreateSession(login, new HttpClientWrapper(), AuthorizationSingleton.Instance);
        }

        /// <summary>
        /// Creates a session for a linked account.
        /// </summary>
        /// <returns>The long token of the created session.</returns>
        /// <param name="linkedAccID">Linked account's ID.</param>
        public static async Task<string> CreateLinkedSession(string linkedAccID)
        {
            // The linked account ID is appended to the path as given, with no encoding.
            string uri = Domain + "/api/security/v1/sessions/accounts/" + linkedAccID;
            string body = "";
            HttpClientWrapper wrapper = new HttpClientWrapper();
            // Posts an empty string body; a null response is returned to the caller as a null
            // token.
            var response = await wrapper.PostAsync<string, SessionResponseDto>(uri, body);
            if (response == null)
            {
                return default(string);
            }

            return response.LongToken;
        }

        /// <summary>
        /// Gets the other logins linked to the current account.
        /// </summary>
        /// <returns>The linked accounts.</returns>
        public static async Task<System.Collections.Generic.List<LinkedAccount>> getOtherLogins()
        {
            HttpClientWrapper wrapper = new HttpClientWrapper();
            // Unlike the other calls, this URI comes from the session's routing table root instead
            // of Domain.
            string uri = SessionManager.Route(RoutingTableTypes.Root) + "/api/profiles/v1/accounts";
            return wrapper.Get<System.Collections.Generic.List<LinkedAccount>>(uri);
        }

        /// <summary>
        /// Method that queries Security Services session endpoint to see if Session is Valid or not
        /// </summary>
        /// <returns>Boolean that specifies whether Session is Valid or not</returns>
        public static bool CurrentTokenIsValid()
        {
            SecurityResponse securityResponse = GetCurrentTokenValidity();

            // A session counts as valid only when the service returns a non-empty PrismGuid; null
            // or any exception means invalid.
            return securityResponse != null && !string.IsNullOrEmpty(securityResponse.PrismGuid);
        }

        /// <summary>
        /// Gets the current token validity.
        /// </summary>
        /// <returns>The current token validity.</returns>
        public static SecurityResponse GetCurrentTokenValidity()
        {
            string uri = Domain + "/api/security/v1/sessions";

            try
            {
                // Any exception, including an absent or expired token, is reported as null rather
                // than thrown.
                return new HttpClientWrapper().Get<SecurityResponse>(uri);
            }
            catch (Exception)
            {
                // Client Token seems to be null or no longer valid. Just skip.
                return null;
            }
        }

        /// <summary>
        /// Gets the session bindings.
        /// </summary>
        /// <returns>The session bindings.</returns>
        public static SessionBindings GetSessionBindings()
        {
            // Allows exactly one retry, and only after a 401.
            bool retry = true;

            while (true)
            {
                try
                {
                    string uri = Domain + "/api/security/v1/session-bindings";
                    return new HttpClientWrapper().Get<SessionBindings>(uri);
                }
                catch (HttpClientWrapperException httpClientException)
                {
                    // The first 401 falls through to a token check and loops once more; a second
                    // 401 or any other status returns null.
                    if (httpClientException.StatusCode == System.Net.HttpStatusCode.Unauthorized && retry)
                    {
                        retry = false;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                    return null;
                }

                try
                {
                    // Blocks on the async check; if the token is not valid, or checking throws, no
                    // retry is made.
                    if (!AuthorizationSingleton.Instance.IsTokenValid(null).Result)
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the profile services user language.
        /// </summary>
        /// <returns>The profile services user language.</returns>
        /// <param name="prismGuid">A unique identifier in the form of a prism guid.</param>
        public static string GetProfileServicesUserLanguage(string prismGuid)
        {
            try
            {
                string uri = Domain + "/api/profiles/v1/users/" + prismGuid;
                // A null profile throws on .Language and is caught, so the caller gets null for
                // that case as well.
                return new HttpClientWrapper().Get<ProfileDto>(uri).Language;
            }
            catch (Exception)
            {
                // Possibly a service failure. Return null in this case.
                return null;
            }
        }

        /// <summary>
        /// Method that gets a sso url that will have a gated token on it
        /// </summary>
        /// <returns>A token that's eligible to be added to a url</returns>
        /// <param name="path">The path to go to once the user accesses the single sign-on endpoints</param>
        public static async Task<string> CreateUrlSessionToken(string path)
        {
            Uri uri = new Uri(string.Format("{0}/api/security/v1/sso", Domain));

            // Staff users request the staff vertical, all others the client vertical.
            string vertical = SessionManager.IsStaffUser ? "StaffApplication" : "ClientApplication";

            SsoRequestDto dto = new SsoRequestDto()
            {
                Path = path,
                Vertical = vertical
            };
            // This call uses a JSON formatter for the request body.
            var response = await(new HttpClientWrapper(new System.Net.Http.Formatting.JsonMediaTypeFormatter()).PostAsync<SsoRequestDto, SsoResponseDto>(uri.ToString(), dto));

            // A null response, or a null or blank URL from the service, becomes null.
            if (string.IsNullOrWhiteSpace(response?.Url))
            {
                return null;
            }

            // The returned URL is URL-decoded before it is handed back.
            return System.Web.HttpUtility.UrlDecode(response.Url);
        }
    }
}

/*
 * Sends the library's HTTP requests. Each call builds a fresh HttpClient that carries the stored
 * authorization token, a version-stamped User-Agent and any headers added through AddHeader.
 * Request bodies are serialized with the shared camel-case JSON settings, and JSON responses are
 * read back with Json.NET defaults. Several calls pass the response through
 * EnsureSuccessStatusCode, which clears the stored token on a 401 and turns a non-success status
 * into an HttpClientWrapperException carrying the code. Headers added with AddHeader stay on the
 * instance, so every later request it makes sends them too.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;

namespace SOLRIFENEndpoints
{
    public class HttpClientWrapper : IHttpClientWrapper
    {
        /// <summary>
        /// Every default-constructed instance uses these settings for request bodies. Property
        /// names become camelCase, null properties are left out, and enums are written by name
        /// rather than number. A change here reaches all such instances, because their formatter
        /// holds this same object.
        /// </summary>
        public static JsonSerializerSettings SerializerSettings { get; } = new JsonSerializerSettings
        {
            PreserveReferencesHandling = PreserveReferencesHandling.None,
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            Converters = new List<JsonConverter>
            {
                new StringEnumConverter()
            }
        };

        /// <summary>
        /// Serializes request objects in the JSON POST methods; response bodies are not read
        /// through it.
        /// </summary>
        private readonly JsonMediaTypeFormatter _jsonFormatter;
        /// <summary>
        /// Extra headers keyed by name. A repeated AddHeader call replaces the earlier value, and
        /// nothing removes entries, so each one goes out on every later request from this instance,
        /// in key order.
        /// </summary>
        private readonly SortedDictionary<string, string> _mHeaders = new SortedDictionary<string, string>();

        public HttpClientWrapper()
        {
            _jsonFormatter = new JsonMediaTypeFormatter
            {
                SerializerSettings = SerializerSettings
            };
        }

        /// <summary>
        /// The caller's formatter then decides how POST bodies are serialized, in place of
        /// SerializerSettings.
        /// </summary>
        public HttpClientWrapper(JsonMediaTypeFormatter jsonFormatter)
        {
            _jsonFormatter = jsonFormatter;
        }

        /// <summary>
        /// On a 401 the stored token is deleted before the status check throws. Any exception
        /// raised here, including one from the deletion, is rethrown as HttpClientWrapperException
        /// with the response's status code. A 2xx response is returned unchanged.
        /// </summary>
        private static HttpResponseMessage EnsureSuccessStatusCode(HttpResponseMessage response)
        {
            try
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    AuthorizationSingleton.Instance.DeleteToken();

                return response.EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                throw new HttpClientWrapperException(e, response.StatusCode);
            }
        }

        public void AddHeader(string key, string value)
        {
            _mHeaders[key] = value;
        }

        private static string AuthorizationToken => AuthorizationSingleton.Instance.AuthorizationToken;

        /// <summary>
        /// The authorization header reads the singleton's token when the client is built, so a
        /// deleted or replaced token takes effect on the next call. Setting SecurityProtocol
        /// changes the process-wide ServicePointManager value, not just this client.
        /// </summary>
        private HttpClient CreateHttpClient()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var httpClient = new HttpClient
            {
                DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("UDSLongToken", AuthorizationToken) }
            };

            var v = Assembly.GetExecutingAssembly().GetName().Version;
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", $"Onvio Link {v}");

            foreach (var kvp in _mHeaders)
            {
                // Add validates each name and value and throws on one it rejects, such as a
                // content header like Content-Type.
                httpClient.DefaultRequestHeaders.Add(kvp.Key, kvp.Value);
            }

            // Ten minutes instead of HttpClient's 100-second default, so long transfers are not
            // cut off.
            httpClient.Timeout = TimeSpan.FromMinutes(10);

            return httpClient;
        }

        public HttpResponseMessage Get(string uri)
        {
            using (var httpClient = CreateHttpClient())
            {
                // Blocks until the response arrives. GetAsync buffers the body, so the content
                // stays readable after the client is disposed.
                var response = httpClient.GetAsync(uri).Result;

                return EnsureSuccessStatusCode(response);
            }
        }

        public async Task<HttpResponseMessage> Delete(string uri)
        {
            using (var httpClient = CreateHttpClient())
            {
                // This method waits on .Result and never awaits, so it runs synchronously and
                // hands back an already finished task.
                var response = httpClient.DeleteAsync(uri).Result;

                return EnsureSuccessStatusCode(response);
            }
        }
        
        public HttpResponseMessage DeleteSync(string uri)
        {
            using (var httpClient = CreateHttpClient())
            {
                var response = httpClient.DeleteAsync(uri).Result;
                return EnsureSuccessStatusCode(response);
            }
        }

        public T Get<T>(string uri) where T : new()
        {
            // Accept joins the instance's persistent headers, so later requests send it too. The
            // body is parsed with Json.NET defaults rather than SerializerSettings, so camelCase
            // names still match properties case-insensitively.
            AddHeader("Accept", "application/json");

            using (var response = Get(uri))
            {
                return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
            }
        }

        public async Task<T> Delete<T>(string uri) where T : new()
        {
            AddHeader("Accept", "application/json");

            var response = await Delete(uri);
            return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
        }

        public Stream GetStream(string uri)
        {
            using (var httpClient = CreateHttpClient())
            {
                // The content is copied out before the client is disposed, so the caller can read
                // the returned stream after this method returns.
                var stream = new MemoryStream();
                using (var content = httpClient.GetStreamAsync(uri).Result)
                {
                    content.CopyTo(stream);
                }
                stream.Position = 0;
                return stream;
            }
        }
        public async Task<HttpResponseMessage> PutAsync(string uri, HttpContent content)
        {
            using (var httpClient = CreateHttpClient())
            {
                // Awaiting inside the using keeps the client alive until the response has arrived.
                var response = await httpClient.PutAsync(uri, content);

                return EnsureSuccessStatusCode(response);
            }
        }
        /// <summary>
        /// Serializes the request through _jsonFormatter with an explicit UTF-8 JSON content type
        /// and throws through EnsureSuccessStatusCode on a non-success status. It returns null when
        /// the response has no content; otherwise the body is parsed with Json.NET defaults.
        /// </summary>
        public async Task<TResponse> PostAsync<TRequest, TResponse>(string uri, TRequest request)
            where TRequest : class
            where TResponse : class, new()
        {
            AddHeader("Accept", "application/json");

            using (var httpClient = CreateHttpClient())
            {
                var content = new ObjectContent<TRequest>(request, _jsonFormatter);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                content.Headers.ContentType.CharSet = "utf-8";

                var response = await httpClient.PostAsync(uri, content);
                EnsureSuccessStatusCode(response);
                if (response.Content == null)
                {
                    return null;
                }

                var json = await response.Content.ReadAsStringAsync();

                // An empty body string also comes back as null from DeserializeObject.
                return JsonConvert.DeserializeObject<TResponse>(json);
            }
        }

        /// <summary>
        /// Returns the raw response without EnsureSuccessStatusCode, so the caller must check the
        /// status itself.
        /// </summary>
        public async Task<HttpResponseMessage> PostAsync<TRequest>(string uri, TRequest request) where TRequest : class
        {
            AddHeader("Accept", "application/json");

            using (var httpClient = CreateHttpClient())
            {
                var content = new ObjectContent<TRequest>(request, _jsonFormatter);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                content.Headers.ContentType.CharSet = "utf-8";

                return await httpClient.PostAsync(uri, content);
            }
        }

        /// <summary>
        /// Sends the caller's stream as it stands, from its current position. The boundary must
        /// match the one separating the parts inside the stream, and the response comes back
        /// without a status check.
        /// </summary>
        public async Task<HttpResponseMessage> PostStreamAsync(string uri, Stream requestStream, string boundary)
        {
            using (var httpClient = CreateHttpClient())
            {   
                var streamContent = new StreamContent(requestStream);
                streamContent.Headers.Add("Content-Type", "multipart/form-data; boundary =\""+boundary+"\"");
                return await httpClient.PostAsync(uri, streamContent);
            }
        }

        /// <summary>
        /// Same as PostStreamAsync, but sends a PUT.
        /// </summary>
        public async Task<HttpResponseMessage> PutStreamAsync(string uri, Stream requestStream, string boundary)
        {
            using (var httpClient = CreateHttpClient())
            {
                var streamContent = new StreamContent(requestStream);
                streamContent.Headers.Add("Content-Type", "multipart/form-data; boundary =\"" + boundary + "\"");
                return await httpClient.PutAsync(uri, streamContent);
            }
        }
        
    }

}

// Stand-in for the SOLRIFEN online service (not product code): the HTTP server, its router and
// the request/response types that the route files (one per area, MapXxx()) use.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SOLRIFEN.Stubs
{
    /// <summary>
    /// Listens on a loopback address and keeps its state under DataFolder. Handlers run one at a
    /// time (under one lock), so route files need no locking of their own.
    /// </summary>
    public partial class OnlineService : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<KeyValuePair<string, Regex>> _patterns = new List<KeyValuePair<string, Regex>>();
        private readonly List<Func<Request, Response>> _handlers = new List<Func<Request, Response>>();
        private readonly object _sync = new object();

        public OnlineService(string address, string dataFolder)
        {
            Address = address.TrimEnd('/');
            DataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
            _listener.Prefixes.Add(Address + "/");
            MapRoutes();
        }

        /// <summary>The base address, without a trailing slash (e.g. http://127.0.0.1:8123).</summary>
        public string Address { get; }

        public string DataFolder { get; }

        private void MapRoutes()
        {
            MapSecurity();
            MapPrint();
            MapActivities();
            MapStorage();
            MapProfiles();
            MapMigrations();
            MapCore();
        }

        /// <summary>
        /// Adds a route: pathPattern is a regex over the whole path (no query string); its named
        /// groups are read with request["name"].
        /// </summary>
        public void Map(string method, string pathPattern, Func<Request, Response> handler)
        {
            _patterns.Add(new KeyValuePair<string, Regex>(method, new Regex("^(?:" + pathPattern + ")$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)));
            _handlers.Add(handler);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "OnlineService" }.Start();
        }

        public void Dispose()
        {
            try
            {
                _listener.Stop();
                _listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // Stopped or closed.
                    return;
                }

                new Thread(() => Handle(context)) { IsBackground = true }.Start();
            }
        }

        private void Handle(HttpListenerContext context)
        {
            Response response;
            try
            {
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                var request = new Request
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.AbsolutePath,
                    Query = context.Request.QueryString,
                    Headers = context.Request.Headers,
                    Body = body.ToArray()
                };
                response = Dispatch(request);
            }
            catch (JsonException e)
            {
                response = Response.Text(e.Message, 400);
            }
            catch (Exception e)
            {
                response = Response.Text(e.ToString(), 500);
            }

            try
            {
                context.Response.StatusCode = response.StatusCode;
                if (response.ContentType != null)
                {
                    context.Response.ContentType = response.ContentType;
                }

                context.Response.ContentLength64 = response.Body.Length;
                context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The caller went away.
            }
        }

        private Response Dispatch(Request request)
        {
            for (int i = 0; i < _patterns.Count; i++)
            {
                Match match = _patterns[i].Value.Match(request.Path);
                if (match.Success && string.Equals(_patterns[i].Key, request.Method, StringComparison.OrdinalIgnoreCase))
                {
                    request.Groups = match.Groups;
                    lock (_sync)
                    {
                        return _handlers[i](request);
                    }
                }
            }

            return new Response(404);
        }

        /// <summary>Reads a JSON file of the data folder, or returns a new T when it is missing.</summary>
        private T ReadData<T>(string fileName) where T : new()
        {
            string path = Path.Combine(DataFolder, fileName);
            try
            {
                return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T() : new T();
            }
            catch (JsonException e)
            {
                // A broken data file is the server's fault (500), not the request's (400).
                throw new InvalidDataException(path + ": " + e.Message, e);
            }
        }

        private void WriteData(string fileName, object value)
        {
            File.WriteAllText(Path.Combine(DataFolder, fileName), JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        /// <summary>A property of a JSON object, by name in any case; null when absent.</summary>
        private static string Field(JToken json, string name)
        {
            return (json as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase)?.ToObject<string>();
        }
    }

    public class Request
    {
        public string Method { get; set; }

        /// <summary>The path as sent (still URL-escaped), without the query string.</summary>
        public string Path { get; set; }

        public NameValueCollection Query { get; set; }

        public NameValueCollection Headers { get; set; }

        public byte[] Body { get; set; }

        /// <summary>The groups of the route's pattern.</summary>
        public GroupCollection Groups { get; set; }

        /// <summary>A named group of the route's pattern, URL-unescaped.</summary>
        public string this[string group] => Uri.UnescapeDataString(Groups[group].Value);

        public string Text => Encoding.UTF8.GetString(Body);

        /// <summary>The body parsed as JSON; null when it is empty.</summary>
        public JToken Json()
        {
            return Body.Length == 0 ? null : JToken.Parse(Text);
        }
    }

    public class Response
    {
        public Response(int statusCode = 200)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; set; }

        public byte[] Body { get; set; } = new byte[0];

        public string ContentType { get; set; }

        public static Response Json(object value, int statusCode = 200)
        {
            return Text(JsonConvert.SerializeObject(value), statusCode, "application/json; charset=utf-8");
        }

        public static Response Text(string text, int statusCode = 200, string contentType = "text/plain; charset=utf-8")
        {
            return Bytes(Encoding.UTF8.GetBytes(text), contentType, statusCode);
        }

        public static Response Bytes(byte[] body, string contentType = "application/octet-stream", int statusCode = 200)
        {
            return new Response(statusCode) { Body = body, ContentType = contentType };
        }
    }
}

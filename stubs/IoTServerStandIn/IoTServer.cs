// Stand-in for the IoT data server, which can't be had here: a small HTTP server on this machine
// serving the REST calls the tray program makes (devices, process/write, process/read) and a plain
// Dashboard/ page, keeping devices and the latest values in memory.
// Usage: IoTServerStandIn.exe PORT USERNAME PASSWORD
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace IoTServerStandIn
{
    public class IoTServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _authorization;
        /// <summary>
        /// This stub keeps devices and values only in memory, so they are lost when it stops,
        /// unlike the real server, which keeps them.
        /// </summary>
        private readonly List<JObject> _devices = new List<JObject>();
        // deviceId -> datanode name -> latest value as {"v","ts"}
        private readonly Dictionary<string, Dictionary<string, JObject>> _values = new Dictionary<string, Dictionary<string, JObject>>();

        public IoTServer(int port, string username, string password)
        {
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            _listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            using (new IoTServer(int.Parse(args[0]), args[1], args[2]))
            {
                Console.WriteLine("IoT server stand-in listening on http://localhost:{0}/", args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;
            Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.PathAndQuery);

            if (path == "/Dashboard/")
            {
                var rows = _devices.Select(d => string.Format("<h2>{0} ({1})</h2><ul>{2}</ul>",
                    WebUtility.HtmlEncode((string)d["name"]), d["deviceId"],
                    string.Concat(_values[(string)d["deviceId"]].Select(v => string.Format("<li>{0}: {1}</li>", WebUtility.HtmlEncode(v.Key), WebUtility.HtmlEncode(v.Value["v"].ToString()))))));
                Write(response, 200, "text/html", "<html><body><h1>Devices</h1>" + string.Concat(rows) + "</body></html>");
                return;
            }

            if (request.Headers["Authorization"] != _authorization)
            {
                response.AddHeader("WWW-Authenticate", "Basic realm=\"IoT\"");
                Write(response, 401, "application/json", "{\"description\":\"Unauthorized\"}");
                return;
            }

            var segments = path.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (path == "/api/v1/devices/" && request.HttpMethod == "GET")
            {
                int limit = int.Parse(request.QueryString["limit"] ?? "100");
                int offset = int.Parse(request.QueryString["offset"] ?? "0");
                var page = new JObject
                {
                    ["offset"] = offset,
                    ["limit"] = limit,
                    ["fullSize"] = _devices.Count,
                    ["items"] = new JArray(_devices.Skip(offset).Take(limit)),
                };
                WriteJson(response, 200, page);
            }
            else if (path == "/api/v1/devices/" && request.HttpMethod == "POST")
            {
                var device = JObject.Parse(ReadText(request));
                var id = Guid.NewGuid().ToString("N");
                device["deviceId"] = id;
                _devices.Add(device);
                _values[id] = new Dictionary<string, JObject>();
                WriteJson(response, 201, device);
            }
            else if (segments.Length == 5 && segments[2] == "process" && !_values.ContainsKey(segments[4]))
            {
                WriteJson(response, 404, new JObject { ["description"] = "Unknown device " + segments[4] });
            }
            else if (segments.Length == 5 && segments[3] == "write" && request.HttpMethod == "POST")
            {
                var datanodes = _values[segments[4]];
                var values = JArray.Parse(ReadText(request));
                foreach (JObject value in values)
                {
                    datanodes[(string)value["name"]] = new JObject
                    {
                        ["v"] = value["v"],
                        ["ts"] = value["ts"] ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    };
                }
                WriteJson(response, 200, new JObject { ["totalWritten"] = values.Count });
            }
            else if (segments.Length == 5 && segments[3] == "read" && request.HttpMethod == "GET")
            {
                var datanodes = _values[segments[4]];
                var names = (request.QueryString["datanodes"] ?? string.Empty).Split(',');
                var reads = names.Where(datanodes.ContainsKey).Select(n => new JObject
                {
                    ["name"] = n,
                    ["values"] = new JArray(datanodes[n]),
                });
                WriteJson(response, 200, new JObject { ["datanodeReads"] = new JArray(reads) });
            }
            else
            {
                WriteJson(response, 404, new JObject { ["description"] = "Not found" });
            }
        }

        private static string ReadText(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static void WriteJson(HttpListenerResponse response, int status, JToken body)
        {
            Write(response, status, "application/json", body.ToString());
        }

        private static void Write(HttpListenerResponse response, int status, string contentType, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            response.ContentType = contentType + "; charset=utf-8";
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}

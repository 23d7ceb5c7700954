// Stand-in for the tours content service: an HTTP server on 127.0.0.1 that computes every answer
// from a data folder (service.json for users, estates, tours and the version answer; meta/N.json
// for each tour's metadata; files/ for the files it serves).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

namespace Server
{
    public sealed class ContentService : IDisposable
    {
        private const int EstateNotFound = 204;
        private readonly string dataFolder;
        private readonly HttpListener listener = new HttpListener();

        public ContentService(string dataFolder, int port)
        {
            this.dataFolder = Path.GetFullPath(dataFolder);
            Port = port;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public int Port { get; }
        public string AppDomain => $"http://127.0.0.1:{Port}/";
        public string ApiDomain => AppDomain + "api/";

        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                if (path.StartsWith("/api/"))
                {
                    var query = HttpUtility.ParseQueryString(context.Request.Url.Query);
                    if (context.Request.HasEntityBody)
                    {
                        using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                        query.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                    }
                    Write(response, 200, "application/json", Encoding.UTF8.GetBytes(Api(path.Substring(5), query).ToJsonString()));
                }
                else
                {
                    var file = Path.GetFullPath(Local(context.Request.Url));
                    if (file.StartsWith(Path.Combine(dataFolder, "files") + Path.DirectorySeparatorChar) && File.Exists(file))
                        Write(response, 200, "application/octet-stream", File.ReadAllBytes(file));
                    else
                        Write(response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try { Write(response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); }
                catch (Exception) { }
            }
        }

        private static void Write(HttpListenerResponse response, int status, string type, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = type;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private static JsonNode Error(int code, string message) =>
            new JsonObject { ["errors"] = new JsonArray(new JsonObject { ["code"] = code, ["message"] = message }) };

        private JsonObject Service() => JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "service.json"))).AsObject();

        private JsonNode Api(string method, NameValueCollection query)
        {
            if (new[] { "client", "client_version", "v", "lang" }.Any(k => string.IsNullOrEmpty(query[k])))
                return Error(400, "client, client_version, v and lang are required");

            var service = Service();
            var lang = query["lang"];
            var user = service["users"].AsArray().FirstOrDefault(u => !string.IsNullOrEmpty(query["auth_token"]) && (string)u["token"] == query["auth_token"]);
            var estates = service["estates"].AsArray();
            var tours = service["tours"].AsArray();

            bool Owns(JsonNode estate) => user != null && estate["owner"] != null && (int)estate["owner"] == (int)user["id"];
            bool IsDemo(JsonNode estate) => estate["demo"] != null && (bool)estate["demo"];
            JsonNode Estate(int id) => estates.FirstOrDefault(e => (int)e["id"] == id);
            JsonNode EstateOf(int tourId) => tours.Where(t => (int)t["id"] == tourId).Select(t => Estate((int)t["estate"])).FirstOrDefault();
            int Id(string key) => int.TryParse(query[key], out var id) ? id : -1;

            switch (method)
            {
                case "users.authorize":
                {
                    if (string.IsNullOrEmpty(query["email"]) || string.IsNullOrEmpty(query["password"]))
                        return Error(100, "Email and password are required");
                    var match = service["users"].AsArray().FirstOrDefault(u => (string)u["email"] == query["email"] && (string)u["password"] == query["password"]);
                    if (match == null) return Error(101, "Wrong email or password");
                    return new JsonObject
                    {
                        ["token"] = (string)match["token"], ["id"] = (int)match["id"], ["email"] = (string)match["email"],
                        ["name"] = (string)match["name"], ["timezone"] = (string)match["timezone"],
                    };
                }
                case "estates.getList":
                    if (user == null) return Error(401, "Invalid auth token");
                    return EstateList(estates.Where(Owns), tours);
                case "portfolio.getEstates":
                    return EstateList(estates.Where(IsDemo), tours);
                case "tours.getList":
                {
                    var estate = Estate(Id("estate_id"));
                    return estate != null && Owns(estate) ? TourList(tours, estate, lang) : Error(EstateNotFound, "Estate not found");
                }
                case "portfolio.getTours":
                {
                    var estate = Estate(Id("estate_id"));
                    return estate != null && IsDemo(estate) ? TourList(tours, estate, lang) : Error(EstateNotFound, "Estate not found");
                }
                case "tours.getMeta":
                {
                    var estate = EstateOf(Id("id"));
                    return estate != null && (IsDemo(estate) || Owns(estate)) ? Meta(Id("id")) : Error(EstateNotFound, "Tour not found");
                }
                case "tours.getFiles":
                {
                    var estate = EstateOf(Id("id"));
                    if (estate == null || !(IsDemo(estate) || Owns(estate))) return Error(EstateNotFound, "Tour not found");
                    return new JsonArray(new JsonObject { ["files"] = Files(Meta(Id("id"))[0], Id("resolution")) });
                }
                case "misc.appVersion":
                {
                    var version = service["version"];
                    return new JsonObject
                    {
                        ["current_version"] = (string)version["current_version"], ["download_url"] = (string)version["download_url"],
                        ["message"] = (string)version["message"], ["critical"] = (bool)version["critical"],
                    };
                }
                default:
                    return Error(404, $"Unknown method {method}");
            }
        }

        private JsonArray Meta(int tourId) =>
            JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "meta", $"{tourId}.json"))).AsArray();

        private static string Title(JsonNode title, string lang) =>
            title is JsonObject byLang ? (string)(byLang[lang] ?? byLang["en"] ?? byLang.First().Value) : (string)title;

        private static JsonArray EstateList(IEnumerable<JsonNode> estates, JsonArray tours) =>
            new JsonArray(estates.Select(e => (JsonNode)new JsonObject
            {
                ["id"] = (int)e["id"], ["title"] = (string)e["title"],
                ["tourCount"] = tours.Count(t => (int)t["estate"] == (int)e["id"]),
                ["preview"] = (string)e["preview"], ["created"] = (string)e["created"],
            }).ToArray());

        private JsonArray TourList(JsonArray tours, JsonNode estate, string lang) =>
            new JsonArray(tours.Where(t => (int)t["estate"] == (int)estate["id"]).Select(t =>
            {
                var meta = Meta((int)t["id"])[0];
                return (JsonNode)new JsonObject
                {
                    ["id"] = (int)t["id"], ["title"] = Title(meta["title"], lang),
                    ["preview"] = (string)meta["preview"], ["updated"] = (string)meta["updated"],
                };
            }).ToArray());

        /// <summary>
        /// Every file that launching the tour requests, as the program spells its URL, at the
        /// highest resolution of the tour not above the one asked for.
        /// </summary>
        private JsonArray Files(JsonNode meta, int resolution)
        {
            var domain = new Uri(AppDomain);
            var footage = new Uri(domain, ((string)meta["baseurl"]).Substring(1));
            var tourBase = new Uri(domain, ((string)meta["tour_baseurl"]).Substring(1));
            var resolutions = meta["resolutions"].AsArray().Select(r => (int)r).OrderBy(r => r).ToList();
            var res = resolutions.LastOrDefault(r => r <= resolution, resolutions.First());
            var urls = new List<Uri> { new Uri(footage, (string)meta["model"]) };
            var mtl = (string)meta["mtl"];
            if (!string.IsNullOrEmpty(mtl))
            {
                var mtlUrl = new Uri(footage, mtl);
                urls.Add(mtlUrl);
                urls.AddRange(File.ReadAllLines(Local(mtlUrl))
                    .Select(l => l.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    .Where(p => p.Length > 1 && p[0] == "map_Kd")
                    .Select(p => new Uri(mtlUrl, p[1])));
            }
            var eyes = (bool?)meta["binocular"] == true ? new[] { "", "left/", "right/" } : new[] { "" };
            foreach (var (id, skybox) in meta["skyboxes"].AsObject())
            {
                if ((bool?)skybox["disabled"] == true) continue;
                foreach (var eye in eyes)
                    for (var face = 0; face < 6; face++)
                        urls.Add(new Uri(footage, $"{res}/{eye}{id}-{face}.jpg?{(int)skybox["revision"]}"));
            }
            foreach (var (_, floor) in meta["floors"].AsObject())
                foreach (var image in new[] { (string)floor["big"], (string)floor["small"] }.Where(i => !string.IsNullOrEmpty(i)))
                    urls.Add(new Uri(footage, image));
            foreach (var (_, audio) in meta["audio"]?.AsObject() ?? new JsonObject())
                urls.Add(new Uri(tourBase, (string)audio["url"]));

            return new JsonArray(urls.Select(u => u.AbsoluteUri).Distinct()
                .Select(u => (JsonNode)new JsonObject { ["url"] = u, ["size"] = new FileInfo(Local(new Uri(u))).Length }).ToArray());
        }

        private string Local(Uri url) =>
            Path.Combine(dataFolder, "files", Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/'));
    }
}

// Stand-in for the cloud services Seltevik.Online talks to (auth, document and machine servers): one small
// server on 127.0.0.1 that keeps what it is sent in memory and accepts only the credentials it is started with.
using System.Text.Json.Nodes;

namespace SeltevikCloud
{
    public class CloudServer
    {
        public string Url { get; private set; }

        private object _lo = new object();
        private List<string> requests = new List<string>();
        private List<JsonObject> documents = new List<JsonObject>();
        private List<JsonObject> machines = new List<JsonObject>();
        private string user;
        private string password;
        private string app;
        private int appId = 1;
        private int lastMachineId = 0;
        private string token = Guid.NewGuid().ToString("N");
        private WebApplication web;

        public string[] Requests { get { lock (_lo) return requests.ToArray(); } }
        public JsonObject[] Documents { get { lock (_lo) return documents.ToArray(); } }
        public JsonObject[] Machines { get { lock (_lo) return machines.ToArray(); } }

        public CloudServer(string user, string password, string app)
        {
            this.user = user;
            this.password = password;
            this.app = app;
        }

        public async Task StartAsync(int port = 0)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            builder.Logging.ClearProviders();
            web = builder.Build();

            web.Use(async (context, next) =>
            {
                lock (_lo)
                    requests.Add(context.Request.Method + " " + context.Request.Path);
                await next(context);
            });

            web.MapPost("/Users/authenticate", async (HttpRequest request) =>
            {
                var login = await JsonNode.ParseAsync(request.Body);
                if ((string)login["Username"] != user || (string)login["Password"] != password || (string)login["App"] != app)
                    return Results.Json(new { message = "Username or password is incorrect" }, statusCode: 401);

                return Results.Json(new
                {
                    UserName = user,
                    Token = new[] { new { ID = appId, App = app, Token = token } },
                    ExpiresIn = DateTime.Now.AddDays(1)
                });
            });

            web.MapGet("/MachineData/{serial}", (HttpRequest request, string serial) =>
            {
                if (!IsAuthorized(request))
                    return Results.Unauthorized();
                lock (_lo)
                {
                    var machine = machines.FirstOrDefault(m => string.Equals((string)m["Serial"], serial, StringComparison.OrdinalIgnoreCase));
                    return machine == null ? Results.NotFound() : Results.Text(machine.ToJsonString(), "application/json");
                }
            });

            web.MapPost("/MachineData", async (HttpRequest request) =>
            {
                if (!IsAuthorized(request))
                    return Results.Unauthorized();
                var machine = (await JsonNode.ParseAsync(request.Body)).AsObject();
                lock (_lo)
                {
                    machine["ID"] = ++lastMachineId;
                    machines.Add(machine);
                    return Results.Text(machine.ToJsonString(), "application/json");
                }
            });

            web.MapPut("/MachineData", async (HttpRequest request) =>
            {
                if (!IsAuthorized(request))
                    return Results.Unauthorized();
                var machine = (await JsonNode.ParseAsync(request.Body)).AsObject();
                lock (_lo)
                {
                    int index = machines.FindIndex(m => (int)m["ID"] == (int)machine["ID"]);
                    if (index < 0)
                        return Results.NotFound();
                    machines[index] = machine;
                    return Results.Text(machine.ToJsonString(), "application/json");
                }
            });

            // Mango-style query over all documents of the app: selector ($and, $eq), sort and limit
            web.MapGet("/doc/{table}/query", (HttpRequest request) =>
            {
                if (!IsAuthorized(request))
                    return Results.Unauthorized();
                var query = JsonNode.Parse((string)request.Query["query"]);
                lock (_lo)
                {
                    IEnumerable<JsonObject> found = documents.Where(d => Matches(d, query["selector"])).Reverse();
                    if (query["sort"] is JsonArray sort && sort.Count > 0)
                    {
                        var (key, direction) = sort[0].AsObject().First();
                        found = (string)direction == "desc"
                            ? found.OrderByDescending(d => d[key]?.ToString(), StringComparer.Ordinal)
                            : found.OrderBy(d => d[key]?.ToString(), StringComparer.Ordinal);
                    }
                    if (query["limit"] != null)
                        found = found.Take((int)query["limit"]);
                    return Results.Text(new JsonArray(found.Select(d => d.DeepClone()).ToArray()).ToJsonString(), "application/json");
                }
            });

            web.MapPost("/doc/{table}", async (HttpRequest request) =>
            {
                if (!IsAuthorized(request))
                    return Results.Unauthorized();
                var document = (await JsonNode.ParseAsync(request.Body)).AsObject();
                lock (_lo)
                {
                    document["_id"] = Guid.NewGuid().ToString("N");
                    document["_rev"] = "1-" + Guid.NewGuid().ToString("N");
                    documents.Add(document);
                    return Results.Json(new { ok = true, id = (string)document["_id"], rev = (string)document["_rev"] });
                }
            });

            await web.StartAsync();
            Url = web.Urls.First() + "/";
        }

        public Task StopAsync()
        {
            return web.StopAsync();
        }

        public Task WaitForShutdownAsync()
        {
            return web.WaitForShutdownAsync();
        }

        private bool IsAuthorized(HttpRequest request)
        {
            return request.Headers.Authorization == "Bearer " + token && request.Query["app"] == appId.ToString();
        }

        private static bool Matches(JsonObject document, JsonNode selector)
        {
            foreach (var (field, condition) in selector.AsObject())
            {
                if (field == "$and")
                {
                    if (!condition.AsArray().All(c => Matches(document, c)))
                        return false;
                }
                else if (document[field]?.ToJsonString() != condition["$eq"]?.ToJsonString())
                    return false;
            }
            return true;
        }
    }
}

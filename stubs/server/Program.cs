// A stand-in for the game's server, not the server itself. It serves the HTTP calls and the /ws3d
// messages the client in src/ makes (see SERVER.md in the shared notes), keeps what clients send in
// memory only, relays between connected sockets and plays the users `echo` and `netbot` that the smoke
// test expects. No game rules beyond what a reply needs; it listens on 127.0.0.1 only.
//
//   dotnet run --project stubs/server -- --port 5057 [--admin a,b] [--mod c] [--stamp UNIX] [--zip FILE]
//                                        [--netbot-for smoke_online]
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using RealmServer;

var cfg = Settings.Parse(args);
if (cfg == null) return 2;
var hub = new Hub(cfg);

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
builder.Logging.ClearProviders();
builder.Logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, cfg.Port));
var app = builder.Build();
app.UseWebSockets(new WebSocketOptions { KeepAliveInterval = TimeSpan.FromSeconds(20) });
hub.MapHttp(app);
app.Map("/ws3d", async (HttpContext c) =>
{
    if (!c.WebSockets.IsWebSocketRequest) { c.Response.StatusCode = 400; return; }
    using var ws = await c.WebSockets.AcceptWebSocketAsync();
    await hub.Serve(ws, c.RequestAborted);
});
await app.StartAsync();
Console.WriteLine("RealmServer (stand-in for the game's server) listening on " + string.Join(" ", app.Urls));
hub.StartTicking(app.Lifetime.ApplicationStopping);
await app.WaitForShutdownAsync();
return 0;

namespace RealmServer
{
    /// <summary>The stand-in's own settings, from its command line.</summary>
    public sealed class Settings
    {
        public int Port = 5057;
        public readonly HashSet<string> Admins = new(), Mods = new();
        /// <summary>GET /download/info's stamp: unix seconds of the newest build (0: none newer).</summary>
        public long Stamp;
        /// <summary>The file served as /download/Realm3D.zip, if any.</summary>
        public string? Zip;
        /// <summary>netbot is in the world while one of these users is connected ("*": anyone).</summary>
        public readonly HashSet<string> NetbotFor = new() { "smoke_online" };

        const string Usage = "usage: RealmServer [--port N (0: any free port)] [--admin u1,u2] [--mod u3] [--stamp UNIXSECONDS] [--zip FILE] [--netbot-for u1,u2|*|none]";

        public static Settings? Parse(string[] a)
        {
            var s = new Settings();
            static IEnumerable<string> Names(string v) => v.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(x => x.ToLowerInvariant());
            for (int i = 0; i < a.Length; i++)
            {
                string k = a[i], v = i + 1 < a.Length ? a[i + 1] : "";
                bool ok = true;
                switch (k)
                {
                    case "--port": ok = int.TryParse(v, out s.Port) && s.Port >= 0 && s.Port < 65536; i++; break;
                    case "--admin": s.Admins.UnionWith(Names(v)); i++; break;
                    case "--mod": s.Mods.UnionWith(Names(v)); i++; break;
                    case "--stamp": ok = long.TryParse(v, out s.Stamp); i++; break;
                    case "--zip": s.Zip = v; i++; break;
                    case "--netbot-for": s.NetbotFor.Clear(); if (v != "none") s.NetbotFor.UnionWith(Names(v)); i++; break;
                    case "-h": case "--help": Console.WriteLine(Usage); return null;
                    default: ok = false; break;
                }
                if (!ok) { Console.Error.WriteLine("bad setting near " + k + "\n" + Usage); return null; }
            }
            return s;
        }
    }

    /// <summary>Small JSON helpers over System.Text.Json.Nodes.</summary>
    public static class J
    {
        public static readonly JsonSerializerOptions Opts = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public static string Text(JsonNode n) => n.ToJsonString(Opts);
        public static string? S(JsonNode? n, string k) => n is JsonObject o && o[k] is JsonValue v && v.TryGetValue(out string? s) ? s : null;
        public static double D(JsonNode? n, string k, double def = 0)
        {
            if (n is not JsonObject o || o[k] is not JsonValue v) return def;
            if (v.TryGetValue(out double d)) return d;
            return v.TryGetValue(out string? s) && double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : def;
        }
        public static bool B(JsonNode? n, string k) => n is JsonObject o && o[k] is JsonValue v && v.TryGetValue(out bool b) && b;
        public static JsonArray Arr(IEnumerable<JsonNode?> items) { var a = new JsonArray(); foreach (var i in items) a.Add(i); return a; }
        public static JsonArray Strs(IEnumerable<string> items) => Arr(items.Select(s => (JsonNode?)JsonValue.Create(s)));
        public static List<string> StrList(JsonNode? n, string k) =>
            n is JsonObject o && o[k] is JsonArray a ? a.Select(x => x is JsonValue v && v.TryGetValue(out string? s) ? s : null).OfType<string>().ToList() : new();
        public static long NowMs => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

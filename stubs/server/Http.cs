// A stand-in for the game's server, not the server itself: the HTTP half. Accounts, tokens, chat,
// presence, whispers, mail, reports, support tickets, cloud saves and the staff actions, all kept in
// memory, answered with the fields the client code reads.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace RealmServer
{
    public sealed partial class Hub
    {
        /// <summary>Every piece of state, HTTP and sockets alike, is read and changed under this one lock.</summary>
        public readonly object Gate = new();
        readonly Settings cfg;
        public Hub(Settings cfg) { this.cfg = cfg; mods.UnionWith(cfg.Mods); }

        sealed class Account { public string User = "", Name = "", Email = ""; public byte[] Salt = Array.Empty<byte>(), Hash = Array.Empty<byte>(); public string? ResetCode; public readonly Dictionary<string, (int rev, string save)> Saves = new(); }
        sealed class Line { public long Seq, At; public string User = "", Name = "", Text = "", Ch = "", Role = ""; public string[] To = Array.Empty<string>(); }
        sealed class Dm { public long Seq, At; public string From = "", Name = "", To = "", Kind = "dm", Text = ""; }
        sealed class Ticket { public string Ref = "", Owner = "", Category = "", Subject = "", Status = "open"; public long At, Updated; public readonly List<(string by, string text, long at, bool staff)> Msgs = new(); }

        readonly Dictionary<string, Account> accounts = new();
        readonly Dictionary<string, string> tokens = new();          // token -> user
        readonly HashSet<string> mods = new(), banned = new(), muted = new();
        readonly List<Line> chat = new();
        readonly List<Dm> dms = new();
        readonly Dictionary<string, List<JsonObject>> mail = new();
        readonly List<Ticket> tickets = new();
        readonly List<JsonObject> reports = new();
        readonly Dictionary<string, (string name, string where, DateTime seen)> presence = new();
        long seq;                                                    // one sequence for chat lines and whispers
        int nextRef = 1000;

        /// <summary>Users the stand-in plays itself; nobody can sign in as them.</summary>
        const string Echo = "echo", EchoName = "Echo", Netbot = "netbot", NetbotName = "NetBot";
        static readonly string[] Profanity = { "fuck", "shit", "bitch", "bastard", "asshole", "dick", "crap", "damn", "piss", "cunt", "wanker" };

        string RoleOf(string user) => cfg.Admins.Contains(user) ? "admin" : mods.Contains(user) ? "mod" : "";
        string NameOf(string user) => accounts.TryGetValue(user, out var a) ? a.Name : user == Echo ? EchoName : user == Netbot ? NetbotName : user;
        static string Low(string? s) => (s ?? "").Trim().ToLowerInvariant();
        static string Clip(string? s, int max) { s = (s ?? "").Trim(); return s.Length > max ? s[..max] : s; }

        static byte[] HashOf(string pass, byte[] salt) => Rfc2898DeriveBytes.Pbkdf2(pass, salt, 20000, HashAlgorithmName.SHA256, 32);
        static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

        // ------------------------------------------------------------------ plumbing

        record Req(JsonNode? Body, string? Me, HttpContext Http);

        static IResult Ok(JsonNode n) => Results.Text(J.Text(n), "application/json", Encoding.UTF8, 200);
        static IResult Err(int code, string msg) => Results.Text(J.Text(new JsonObject { ["error"] = msg }), "application/json", Encoding.UTF8, code);
        static IResult Done() => Ok(new JsonObject { ["ok"] = true });

        string? UserOfToken(string? token) => token != null && tokens.TryGetValue(token, out var u) ? u : null;

        void Post(WebApplication app, string path, Func<Req, IResult> f) => app.MapPost(path, async (HttpContext c) =>
        {
            JsonNode? body = null;
            try { body = JsonNode.Parse(await new StreamReader(c.Request.Body, Encoding.UTF8).ReadToEndAsync()); } catch { }
            string auth = c.Request.Headers.Authorization.ToString();
            lock (Gate)
                return f(new Req(body, UserOfToken(auth.StartsWith("Bearer ") ? auth[7..].Trim() : null), c));
        });

        /// <summary>A call that needs a signed-in account answers 401 without a good token.</summary>
        static IResult Signed(Req r, Func<string, IResult> f) => r.Me == null ? Err(401, "Sign in again.") : f(r.Me);

        public void MapHttp(WebApplication app)
        {
            app.MapGet("/", () => Results.Text("Realm server stand-in: see SERVER.md. Downloads: /download/info, /download/Realm3D.zip\n"));
            app.MapGet("/api/health", () => Ok(new JsonObject { ["ok"] = true, ["server"] = "stand-in" }));
            app.MapGet("/download/info", () => Ok(new JsonObject { ["stamp"] = cfg.Stamp }));
            app.MapGet("/download/Realm3D.zip", () => cfg.Zip != null && File.Exists(cfg.Zip)
                ? Results.File(Path.GetFullPath(cfg.Zip), "application/zip", "Realm3D.zip") : Err(404, "No build to download."));

            // ---- accounts
            Post(app, "/api/r3d/auth", r =>
            {
                string user = Low(J.S(r.Body, "user")), pass = J.S(r.Body, "pass") ?? "";
                if (user.Length == 0 || pass.Length == 0) return Err(400, "Enter a name and a password.");
                if (user == Echo || user == Netbot) return Err(403, "That name is taken.");
                if (banned.Contains(user)) return Err(403, "This account is banned from the Realm.");
                if (!accounts.TryGetValue(user, out var a))
                {
                    if (J.B(r.Body, "noclaim")) return Err(404, "No such account.");
                    a = new Account { User = user, Name = Clip(J.S(r.Body, "user"), 32), Email = J.S(r.Body, "email") ?? "", Salt = RandomNumberGenerator.GetBytes(16) };
                    a.Hash = HashOf(pass, a.Salt);
                    accounts[user] = a;
                }
                else if (!CryptographicOperations.FixedTimeEquals(HashOf(pass, a.Salt), a.Hash)) return Err(401, "Wrong password for that account.");
                string tok = NewToken();
                tokens[tok] = user;
                return Ok(new JsonObject { ["token"] = tok, ["user"] = user, ["name"] = a.Name, ["role"] = RoleOf(user) });
            });
            Post(app, "/api/r3d/signout", r => { tokens.Remove(J.S(r.Body, "token") ?? ""); return Done(); });
            Post(app, "/api/r3d/forgot", r =>
            {
                if (accounts.TryGetValue(Low(J.S(r.Body, "user")), out var a))
                {
                    a.ResetCode = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
                    Console.WriteLine($"[stand-in] reset code for {a.User}: {a.ResetCode}");   // no mail here: the log is the mailbox
                }
                return Ok(new JsonObject { ["msg"] = "If that account exists, a reset code is on its way (this stand-in writes it to its log)." });
            });
            Post(app, "/api/r3d/reset", r =>
            {
                string code = J.S(r.Body, "code") ?? "", pass = J.S(r.Body, "pass") ?? "";
                if (!accounts.TryGetValue(Low(J.S(r.Body, "user")), out var a) || a.ResetCode == null || code.Trim() != a.ResetCode) return Err(400, "That code is not right.");
                if (pass.Length == 0) return Err(400, "Choose a new password.");
                a.Hash = HashOf(pass, a.Salt); a.ResetCode = null;
                foreach (var t in tokens.Where(kv => kv.Value == a.User).Select(kv => kv.Key).ToList()) tokens.Remove(t);
                return Ok(new JsonObject { ["msg"] = "Password changed. Sign in with the new one." });
            });

            // ---- cloud saves, per account and slot (or class name, for the legacy import)
            Post(app, "/api/r3d/char/get", r => Signed(r, me =>
            {
                accounts[me].Saves.TryGetValue(J.S(r.Body, "cls") ?? "", out var s);
                return Ok(new JsonObject { ["rev"] = s.rev, ["save"] = s.save ?? "" });
            }));
            Post(app, "/api/r3d/char/put", r => Signed(r, me =>
            {
                string cls = J.S(r.Body, "cls") ?? "";
                if (cls.Length == 0 || J.S(r.Body, "save") is not string save) return Err(400, "Nothing to save.");
                var saves = accounts[me].Saves;
                int cur = saves.TryGetValue(cls, out var s) ? s.rev : 0;
                if ((int)J.D(r.Body, "base", -1) != cur) return Results.Text(J.Text(new JsonObject { ["rev"] = cur, ["error"] = "This slot was saved elsewhere since." }), "application/json", Encoding.UTF8, 409);
                saves[cls] = (cur + 1, save);
                return Ok(new JsonObject { ["rev"] = cur + 1 });
            }));
            Post(app, "/api/r3d/char/del", r => Signed(r, me => { accounts[me].Saves.Remove(J.S(r.Body, "cls") ?? ""); return Done(); }));

            // ---- staff
            Post(app, "/api/r3d/admin", r => Signed(r, Admin(r)));

            // ---- chat, presence, whispers, mail
            Post(app, "/api/realm/chat/feed", r =>
            {
                string user = Low(J.S(r.Body, "user"));
                long since = (long)J.D(r.Body, "since");
                var lines = chat.Where(l => l.Seq > since && Sees(l, user)).Select(WireLine)
                    .Concat(dms.Where(d => d.Seq > since && (d.From == user || d.To == user)).Select(d => WireLine(new Line { Seq = d.Seq, At = d.At, User = d.From, Name = d.Name, Text = d.Text, Ch = "pm", To = new[] { d.To } })))
                    .OrderBy(o => (long)J.D(o, "seq")).ToList();
                if (since == 0 && lines.Count > 100) lines = lines.Skip(lines.Count - 100).ToList();
                return Ok(new JsonObject { ["chat"] = J.Arr(lines), ["seq"] = seq, ["online"] = OnlineNow().Count });
            });
            Post(app, "/api/realm/chat", r => Signed(r, me =>
            {
                string user = Low(J.S(r.Body, "user") ?? me), ch = J.S(r.Body, "ch") ?? "world", text = Clip(J.S(r.Body, "text"), 300);
                if (text.Length == 0) return Err(400, "Nothing to say.");
                if (ch != "world" && ch != "clan") return Err(400, "No such channel.");
                if (muted.Contains(user) || muted.Contains(me)) return Err(403, "You are muted.");
                var to = J.StrList(r.Body, "to").Select(Low).ToArray();
                AddLine(user, J.S(r.Body, "name") ?? NameOf(user), text, ch, RoleOf(me), to);
                // echo repeats a Qowm line sent to it, to the sender and the other members named
                if (ch == "clan" && to.Contains(Echo))
                    AddLine(Echo, EchoName, text, "clan", "", to.Where(m => m != Echo).Append(user).Distinct().ToArray());
                return Done();
            }));
            Post(app, "/api/presence", r =>
            {
                string user = Low(J.S(r.Body, "user"));
                long since = (long)J.D(r.Body, "since");
                if (user.Length > 0) presence[user] = (J.S(r.Body, "name") ?? NameOf(user), J.S(r.Body, "where") ?? "realm", DateTime.UtcNow);
                var online = OnlineNow().Select(kv => (JsonNode?)new JsonObject { ["user"] = kv.Key, ["name"] = kv.Value.name, ["where"] = kv.Value.where });
                var pms = user.Length == 0 ? Enumerable.Empty<JsonNode?>()
                    : dms.Where(d => d.Seq > since && d.To == user && d.Kind == "dm").Select(d => (JsonNode?)WireLine(new Line { Seq = d.Seq, At = d.At, User = d.From, Name = d.Name, Text = d.Text, Ch = "pm", To = new[] { d.To } }));
                return Ok(new JsonObject { ["online"] = J.Arr(online), ["pms"] = J.Arr(pms), ["seq"] = seq });
            });
            Post(app, "/api/msg/send", r => Signed(r, me =>
            {
                string from = Low(J.S(r.Body, "from") ?? me), to = Low(J.S(r.Body, "to")), text = Clip(J.S(r.Body?["data"], "text"), 1000);
                if (to.Length == 0 || text.Length == 0) return Err(400, "Nothing to send.");
                if (muted.Contains(from)) return Err(403, "You are muted.");
                AddDm(from, J.S(r.Body, "name") ?? NameOf(from), to, J.S(r.Body, "kind") ?? "dm", text);
                if (to == Echo) AddDm(Echo, EchoName, from, "dm", text);        // echo answers with the same text
                return Done();
            }));
            Post(app, "/api/msg/poll", r =>
            {
                string user = Low(J.S(r.Body, "user") ?? r.Me);
                long since = (long)J.D(r.Body, "since");
                var items = dms.Where(d => d.Seq > since && d.To == user).Select(d => (JsonNode?)new JsonObject
                {
                    ["seq"] = d.Seq, ["from"] = d.From, ["name"] = d.Name, ["to"] = d.To, ["kind"] = d.Kind, ["at"] = d.At,
                    ["data"] = new JsonObject { ["text"] = d.Text },
                });
                return Ok(new JsonObject { ["items"] = J.Arr(items), ["seq"] = seq });
            });
            app.MapGet("/api/msg/history", (string? a, string? b) =>
            {
                string x = Low(a), y = Low(b);
                lock (Gate)
                    return Ok(new JsonObject { ["items"] = J.Arr(dms.Where(d => d.Kind == "dm" && (d.From == x && d.To == y || d.From == y && d.To == x)).OrderBy(d => d.At)
                        .Select(d => (JsonNode?)new JsonObject { ["from"] = d.From, ["text"] = d.Text, ["at"] = d.At })) });
            });
            Post(app, "/api/mail/send", r => Signed(r, me =>
            {
                string to = Low(J.S(r.Body, "to")), from = Low(J.S(r.Body, "from") ?? me), kind = J.S(r.Body, "kind") ?? "note";
                if (to.Length == 0) return Err(400, "Mail to whom?");
                var data = r.Body?["data"] as JsonObject ?? new JsonObject();
                Mail(to, from, J.S(r.Body, "name") ?? NameOf(from), kind, (JsonObject)data.DeepClone());
                if (to == Echo) EchoMail(from, kind, data);
                return Done();
            }));
            Post(app, "/api/mail/take", r =>
            {
                string user = Low(J.S(r.Body, "user") ?? r.Me);
                var box = mail.Remove(user, out var l) ? l : new List<JsonObject>();
                return Ok(J.Arr(box));
            });

            // ---- reports and support
            Post(app, "/api/realm/report", r => Signed(r, me =>
            {
                string about = Low(J.S(r.Body, "about"));
                if (about.Length == 0) return Err(400, "Report whom?");
                string reference = "R-" + ++nextRef;
                reports.Add(new JsonObject
                {
                    ["ref"] = reference, ["by"] = me, ["about"] = about, ["category"] = J.S(r.Body, "category") ?? "other",
                    ["text"] = Clip(J.S(r.Body, "text"), 1000), ["where"] = J.S(r.Body, "where") ?? "", ["at"] = J.NowMs,
                });
                Console.WriteLine($"[stand-in] report {reference}: {me} about {about}");
                return Ok(new JsonObject { ["msg"] = $"Report {reference} about {about} is with the moderators. Thank you.", ["ref"] = reference });
            }));
            Post(app, "/api/support/new", r => Signed(r, me =>
            {
                string subject = Clip(J.S(r.Body, "subject"), 120), text = Clip(J.S(r.Body, "text"), 4000);
                if (subject.Length == 0 || text.Length == 0) return Err(400, "Give your request a subject and a message.");
                long now = J.NowMs;
                var t = new Ticket { Ref = "T-" + ++nextRef, Owner = me, Category = J.S(r.Body, "category") ?? "other", Subject = subject, At = now, Updated = now };
                t.Msgs.Add((me, text, now, false));
                tickets.Add(t);
                return Ok(new JsonObject { ["ref"] = t.Ref, ["msg"] = "Request " + t.Ref + " sent." });
            }));
            Post(app, "/api/support/mine", r => Signed(r, me =>
                Ok(new JsonObject { ["tickets"] = J.Arr(tickets.Where(t => t.Owner == me).Select(t => (JsonNode?)new JsonObject
                {
                    ["ref"] = t.Ref, ["category"] = t.Category, ["subject"] = t.Subject, ["status"] = t.Status, ["at"] = t.At, ["updated"] = t.Updated,
                    ["messages"] = J.Arr(t.Msgs.Select(m => (JsonNode?)new JsonObject { ["by"] = m.by, ["text"] = m.text, ["at"] = m.at, ["staff"] = m.staff })),
                })) })));
            Post(app, "/api/support/reply", r => Signed(r, me =>
            {
                var t = tickets.Find(x => x.Ref == J.S(r.Body, "ref"));
                bool staff = RoleOf(me) != "";
                if (t == null || t.Owner != me && !staff) return Err(404, "No such request.");
                string text = Clip(J.S(r.Body, "text"), 4000);
                if (text.Length == 0) return Err(400, "Write a reply first.");
                bool asStaff = t.Owner != me;
                t.Updated = J.NowMs;
                t.Msgs.Add((me, text, t.Updated, asStaff));
                t.Status = asStaff ? "answered" : "open";
                return Done();
            }));
            Post(app, "/api/realm/filter", r => Ok(new JsonObject { ["profanity"] = J.Strs(Profanity) }));
        }

        // ------------------------------------------------------------------ helpers

        static bool Sees(Line l, string user) => l.Ch is "world" or "notice" or "event" || l.User == user || l.To.Contains(user);

        static JsonObject WireLine(Line l) => new()
        {
            ["user"] = l.User, ["name"] = l.Name, ["text"] = l.Text, ["ch"] = l.Ch, ["role"] = l.Role, ["at"] = l.At, ["seq"] = l.Seq, ["to"] = J.Strs(l.To),
        };

        void AddLine(string user, string name, string text, string ch, string role, string[] to)
        {
            chat.Add(new Line { Seq = ++seq, At = J.NowMs, User = user, Name = name, Text = text, Ch = ch, Role = role, To = to });
            if (chat.Count > 500) chat.RemoveRange(0, chat.Count - 500);
        }

        void AddDm(string from, string name, string to, string kind, string text)
        {
            dms.Add(new Dm { Seq = ++seq, At = J.NowMs, From = from, Name = name, To = to, Kind = kind, Text = text });
            if (dms.Count > 2000) dms.RemoveRange(0, dms.Count - 2000);
        }

        void Mail(string to, string from, string name, string kind, JsonObject data)
        {
            if (!mail.TryGetValue(to, out var box)) mail[to] = box = new List<JsonObject>();
            box.Add(new JsonObject { ["kind"] = kind, ["from"] = from, ["name"] = name, ["at"] = J.NowMs, ["data"] = data });
        }

        /// <summary>echo accepts a friend request and a Qowm invite the moment it gets one.</summary>
        void EchoMail(string from, string kind, JsonObject data)
        {
            if (kind == "friend_req") Mail(from, Echo, EchoName, "friend_ok", new JsonObject());
            else if (kind == "qowm_inv")
                foreach (var m in J.StrList(data, "members").Select(Low).Append(Low(J.S(data, "leader"))).Append(from).Distinct())
                    if (m.Length > 0 && m != Echo) Mail(m, Echo, EchoName, "qowm_join", new JsonObject());
        }

        /// <summary>Who counts as online: recent presence, everyone in the world, and echo.</summary>
        Dictionary<string, (string name, string where)> OnlineNow()
        {
            var now = DateTime.UtcNow;
            var d = new Dictionary<string, (string name, string where)>();
            foreach (var kv in presence) if ((now - kv.Value.seen).TotalSeconds < 20) d[kv.Key] = (kv.Value.name, kv.Value.where);
            foreach (var p in players.Values) d.TryAdd(p.User, (p.Name, "3d"));
            d[Echo] = (EchoName, "realm");
            return d;
        }

        Func<string, IResult> Admin(Req r) => me =>
        {
            string role = RoleOf(me), act = Low(J.S(r.Body, "action")), target = Low(J.S(r.Body, "target")), by = NameOf(me);
            if (role == "") return Err(403, "Only moderators and admins can do that.");
            bool adminOnly = act is "mod" or "unmod" or "notice" or "worldboss" or "staff";
            if (adminOnly && role != "admin") return Err(403, "Only admins can do that.");
            if (!adminOnly && target.Length == 0) return Err(400, "Who?");
            Player? p = players.TryGetValue(target, out var pl) && !pl.Bot ? pl : null;
            int n = (int)J.D(r.Body, "n");
            string Msg(string s) { Console.WriteLine($"[stand-in] {me}: {s}"); return s; }
            switch (act)
            {
                case "ban":
                    banned.Add(target);
                    foreach (var t in tokens.Where(kv => kv.Value == target).Select(kv => kv.Key).ToList()) tokens.Remove(t);
                    if (p != null) Remove(p, "banned", "You are banned from the 3D Realm.");
                    return Ok(new JsonObject { ["msg"] = Msg(target + " is banned.") });
                case "unban": banned.Remove(target); return Ok(new JsonObject { ["msg"] = Msg(target + " is no longer banned.") });
                case "mute": muted.Add(target); return Ok(new JsonObject { ["msg"] = Msg(target + " is muted.") });
                case "unmute": muted.Remove(target); return Ok(new JsonObject { ["msg"] = Msg(target + " can talk again.") });
                case "kick":
                    if (p == null) return Err(404, target + " isn't in the world.");
                    Remove(p, "kicked", "Removed by a moderator.");
                    return Ok(new JsonObject { ["msg"] = Msg(target + " was removed from the world.") });
                case "give":
                    string item = Low(J.S(r.Body, "item"));
                    if (item.Length == 0) return Err(400, "Give what?");
                    Mail(target, me, by, "admin_give", item == "gold" ? new JsonObject { ["gold"] = Math.Max(1, n) } : new JsonObject { ["item"] = item, ["n"] = Math.Max(1, n) });
                    return Ok(new JsonObject { ["msg"] = Msg($"Sent {Math.Max(1, n)} × {item} to {target}.") });
                case "addgold":
                    if (n <= 0) return Err(400, "How much? /addgold name amount");
                    Mail(target, me, by, "admin_give", new JsonObject { ["gold"] = n });
                    return Ok(new JsonObject { ["msg"] = Msg($"Sent {n:N0} gold to {target}.") });
                case "mod": case "unmod":
                    if (act == "mod") mods.Add(target); else mods.Remove(target);
                    p?.Send(new JsonObject { ["t"] = "hello", ["you"] = p.User, ["role"] = RoleOf(target) });
                    return Ok(new JsonObject { ["msg"] = Msg(target + (act == "mod" ? " is a moderator." : " is no longer a moderator.")) });
                case "notice":
                    string text = Clip(J.S(r.Body, "text"), 300);
                    if (text.Length == 0) return Err(400, "Notice what? /notice message");
                    AddLine(me, by, text, "notice", role, Array.Empty<string>());
                    return Ok(new JsonObject { ["msg"] = Msg("Notice sent.") });
                case "worldboss":
                    AddLine(me, by, "worldboss", "event", role, Array.Empty<string>());
                    return Ok(new JsonObject { ["msg"] = Msg("The world boss is summoned for everyone.") });
                case "staff":
                    return Ok(new JsonObject
                    {
                        ["admins"] = J.Strs(cfg.Admins.Order()), ["mods"] = J.Strs(mods.Order()),
                        ["banned"] = J.Strs(banned.Order()), ["muted"] = J.Strs(muted.Order()),
                    });
                default: return Err(400, "No such action: " + act);
            }
        };
    }
}

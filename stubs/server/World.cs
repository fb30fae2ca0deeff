// A stand-in for the game's server, not the server itself: the /ws3d half. It keeps who is in the
// world and relays between the sockets: snapshots of the clients' 10 Hz states, looks, say, emotes,
// fx, party, trade, duels, mob tags and boards, ground loot, the riddle of the hour, ping. It also
// plays `netbot`, a Dune Hunter by the castle that joins a party and, in a trade, offers 25 gold.
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace RealmServer
{
    /// <summary>One socket: what it sends goes through a queue, in order; null in the queue closes it.</summary>
    public sealed class Conn
    {
        public readonly WebSocket Ws;
        public readonly Channel<string?> Out = Channel.CreateUnbounded<string?>(new UnboundedChannelOptions { SingleReader = true });
        public Player? P;
        public Conn(WebSocket ws) { Ws = ws; }
        public void Send(string json) => Out.Writer.TryWrite(json);
        public void Close() => Out.Writer.TryWrite(null);
    }

    public sealed class Player
    {
        public string User = "", Name = "", Cls = "", Mount = "", Region = "";
        public Conn? C;
        public bool Bot, Placed, Tp;
        public double X, Y, Z, Yaw, Hp = 1;
        public int A, Lvl = 1;
        public JsonNode? Look;
        public Party? Party;
        public Trade? Trade;
        public Duel? Duel;
        public readonly HashSet<string> PartyAsks = new(), TradeAsks = new();
        public readonly Dictionary<string, double> DuelAsks = new();
        public void Send(JsonObject m) => C?.Send(J.Text(m));
    }

    public sealed class Party
    {
        public string Leader = "";
        public readonly List<Player> Members = new();
        public readonly Dictionary<string, (string name, double dmg, int kills, int bosses)> Board = new();
        public bool BoardDirty;
    }

    public sealed class Trade
    {
        public sealed class Side { public JsonArray Items = new(); public int Gold; public bool Locked, Accepted; }
        public readonly Player[] P = new Player[2];
        public readonly Side[] O = { new(), new() };
        public bool Over, BotBusy;
        public int Of(Player p) => P[0] == p ? 0 : 1;
    }

    public sealed class Duel
    {
        public readonly Player[] P = new Player[2];
        public readonly double[] Hp = new double[2], Max = new double[2];
        public double Starts, Ends;
        public int Of(Player p) => P[0] == p ? 0 : 1;
    }

    public sealed partial class Hub
    {
        readonly Dictionary<string, Player> players = new();
        readonly List<(double at, Action act)> later = new();
        readonly Dictionary<string, (string by, string byName, double until, double told)> tags = new();
        sealed class BossFight { public string Name = ""; public readonly Dictionary<string, (string name, double dealt, double taken)> Rows = new(); public bool Dirty; public double Last; }
        readonly Dictionary<string, BossFight> bosses = new();
        readonly Dictionary<string, (double x, double z, JsonNode item, double until)> ground = new();
        readonly Stopwatch clock = Stopwatch.StartNew();
        double Now => clock.Elapsed.TotalSeconds;
        int nextGround;
        double nextRoster, nextBoards;

        const double TagSeconds = 15, GroundSeconds = 60, DuelSeconds = 120;
        /// <summary>The castle spawn (Regions.CastleSpawn is 0, 0, -1028): netbot stands just north of it.</summary>
        const double BotX = 2.5, BotZ = -1016;

        void Later(double secs, Action a) => later.Add((Now + secs, a));
        static JsonObject M(string t) => new() { ["t"] = t };
        IEnumerable<Player> Live => players.Values.Where(p => p.C != null);
        void ToAll(JsonObject m, Player? except = null) { string s = J.Text(m); foreach (var p in Live) if (p != except) p.C!.Send(s); }

        // ------------------------------------------------------------------ sockets

        public async Task Serve(WebSocket ws, CancellationToken ct)
        {
            var c = new Conn(ws);
            var pump = Pump(c);
            var buf = new byte[1 << 16];
            var msg = new MemoryStream();
            try
            {
                while (ws.State == WebSocketState.Open)
                {
                    var r = await ws.ReceiveAsync(buf, ct);
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    msg.Write(buf, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    JsonObject? m = null;
                    try { m = JsonNode.Parse(Encoding.UTF8.GetString(msg.GetBuffer(), 0, (int)msg.Length)) as JsonObject; } catch { }
                    msg.SetLength(0);
                    if (m != null) lock (Gate) OnMessage(c, m);
                }
            }
            catch (Exception) { /* the client went away */ }
            lock (Gate) if (c.P != null) Leave(c.P);
            c.Close();                                            // answers a close the client began
            c.Out.Writer.TryComplete();
            await pump;
        }

        static async Task Pump(Conn c)
        {
            try
            {
                await foreach (var s in c.Out.Reader.ReadAllAsync())
                {
                    if (s == null)
                    {
                        if (c.Ws.State is not (WebSocketState.Open or WebSocketState.CloseReceived)) break;
                        _ = Task.Delay(3000).ContinueWith(_ => { try { c.Ws.Abort(); } catch { } });
                        await c.Ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
                        break;
                    }
                    await c.Ws.SendAsync(Encoding.UTF8.GetBytes(s), WebSocketMessageType.Text, true, CancellationToken.None);
                }
            }
            catch (Exception) { /* closed under us */ }
        }

        public void StartTicking(CancellationToken stop) => _ = Task.Run(async () =>
        {
            using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(100));
            while (await timer.WaitForNextTickAsync(stop).AsTask().ContinueWith(t => !t.IsCanceled && t.Result))
                lock (Gate)
                    try { Tick(); } catch (Exception e) { Console.Error.WriteLine("[stand-in] tick: " + e); }
        });

        /// <summary>Takes a player out of the world with an err first (kicked, banned, elsewhere).</summary>
        void Remove(Player p, string code, string msg)
        {
            var c = p.C;
            c?.Send(J.Text(new JsonObject { ["t"] = "err", ["code"] = code, ["msg"] = msg }));
            c?.Close();
            Leave(p);
            if (c != null) c.P = null;
        }

        void Leave(Player p)
        {
            if (!players.TryGetValue(p.User, out var cur) || cur != p) return;
            players.Remove(p.User);
            if (p.Trade != null) EndTrade(p.Trade, "cancelled");
            if (p.Duel != null) EndDuel(p.Duel, p.Duel.P[1 - p.Duel.Of(p)].User, "yielded");
            if (p.Party != null) LeaveParty(p, null);
            ToAll(new JsonObject { ["t"] = "gone", ["user"] = p.User });
            if (!p.Bot) CheckNetbot();
        }

        /// <summary>netbot is in the world while a user named by --netbot-for is (see RealmSmokeTest, -realmNetBot).</summary>
        void CheckNetbot()
        {
            bool want = players.Values.Any(p => !p.Bot && (cfg.NetbotFor.Contains("*") || cfg.NetbotFor.Contains(p.User)));
            players.TryGetValue(Netbot, out var bot);
            if (want && bot == null)
                players[Netbot] = new Player
                {
                    User = Netbot, Name = NetbotName, Bot = true, Placed = true, Cls = "DuneHunter", Lvl = 42, Hp = 1, X = BotX, Z = BotZ, Yaw = 180,
                    Region = Region(BotX, BotZ), Look = new JsonObject { ["weapon"] = 43, ["body"] = 42, ["head"] = 32, ["legs"] = 32, ["mount"] = "", ["gs"] = 160 },
                };
            else if (!want && bot != null) Leave(bot);
        }

        static string Region(double x, double z) => Math.Floor((x + 500) / 1000) + "_" + Math.Floor((z + 500) / 1000);

        // ------------------------------------------------------------------ messages

        void OnMessage(Conn c, JsonObject m)
        {
            string t = J.S(m, "t") ?? "";
            if (t == "ping") { c.Send(J.Text(new JsonObject { ["t"] = "pong", ["at"] = m["at"]?.DeepClone() })); return; }
            if (t == "join") { Join(c, m); return; }
            var me = c.P;
            if (me == null) return;                               // nothing counts before a good join
            switch (t)
            {
                case "state":
                    Place(me, m);
                    if (J.B(m, "tp")) me.Tp = true;
                    me.Yaw = J.D(m, "yaw", me.Yaw); me.A = (int)J.D(m, "a"); me.Mount = J.S(m, "m") ?? "";
                    me.Hp = J.D(m, "hp", me.Hp);
                    break;
                case "look":
                    me.Look = m["look"]?.DeepClone();
                    ToAll(new JsonObject { ["t"] = "look", ["user"] = me.User, ["look"] = me.Look?.DeepClone() }, me);
                    break;
                case "looks":
                {
                    var looks = new JsonObject();
                    foreach (var u in J.StrList(m, "users"))
                        if (players.TryGetValue(u, out var o) && o.Look != null) looks[u] = o.Look.DeepClone();
                    me.Send(new JsonObject { ["t"] = "looks", ["looks"] = looks });
                    break;
                }
                case "fx":
                    ToAll(new JsonObject { ["t"] = "fx", ["user"] = me.User, ["k"] = J.D(m, "k"), ["x"] = J.D(m, "x"), ["z"] = J.D(m, "z") }, me);
                    break;
                case "say":
                {
                    string text = Clip(J.S(m, "text"), 200);
                    if (text.Length == 0 || muted.Contains(me.User)) break;
                    ToAll(new JsonObject { ["t"] = "say", ["user"] = me.User, ["name"] = me.Name, ["text"] = text, ["w"] = (int)J.D(m, "w") });
                    break;
                }
                case "emote":
                    ToAll(new JsonObject { ["t"] = "emote", ["user"] = me.User, ["e"] = J.S(m, "e") ?? "" }, me);
                    break;

                case "party_inv": PartyInvite(me, Low(J.S(m, "to"))); break;
                case "party_ok": PartyJoin(me, Low(J.S(m, "from"))); break;
                case "party_leave": if (me.Party != null) LeaveParty(me, "You left the party."); break;
                case "party_kick":
                {
                    var who = me.Party?.Members.Find(x => x.User == Low(J.S(m, "who")));
                    if (who != null && who != me && me.Party!.Leader == me.User) LeaveParty(who, "You were removed from the party.");
                    break;
                }
                case "party_say":
                {
                    string text = Clip(J.S(m, "text"), 200);
                    if (me.Party == null || text.Length == 0 || muted.Contains(me.User)) break;
                    foreach (var p in me.Party.Members) p.Send(new JsonObject { ["t"] = "party_say", ["user"] = me.User, ["name"] = me.Name, ["text"] = text });
                    break;
                }
                case "party_kill": PartyKill(me, m); break;
                case "qowm_reset":
                    if (me.Party != null) { me.Party.Board.Clear(); me.Party.BoardDirty = true; }
                    break;

                case "trade_req": TradeAsk(me, Low(J.S(m, "to"))); break;
                case "trade_ok": TradeOpen(me, Low(J.S(m, "from"))); break;
                case "trade_cancel": if (me.Trade != null) EndTrade(me.Trade, "cancelled"); break;
                case "trade_offer":
                    if (me.Trade is { } tr)
                    {
                        var side = tr.O[tr.Of(me)];
                        side.Items = m["items"] is JsonArray items ? (JsonArray)items.DeepClone() : new JsonArray();
                        side.Gold = Math.Max(0, (int)J.D(m, "gold"));
                        tr.O[0].Accepted = tr.O[1].Accepted = false;       // a changed offer needs a fresh yes from both
                        SendTrade(tr);
                    }
                    break;
                case "trade_lock":
                    if (me.Trade is { } tl)
                    {
                        var side = tl.O[tl.Of(me)];
                        side.Locked = J.B(m, "on");
                        if (!side.Locked) tl.O[0].Accepted = tl.O[1].Accepted = false;
                        SendTrade(tl);
                    }
                    break;
                case "trade_accept": if (me.Trade != null) TradeAccept(me.Trade, me.Trade.Of(me)); break;

                case "duel_req":
                {
                    string to = Low(J.S(m, "to"));
                    if (!players.TryGetValue(to, out var o) || o == me || o.Bot) { Tell(me, "duel", to + " can't duel right now."); break; }
                    o.DuelAsks[me.User] = Math.Max(1, J.D(m, "hp", 100));
                    o.Send(new JsonObject { ["t"] = "duel_req", ["from"] = me.User, ["name"] = me.Name });
                    break;
                }
                case "duel_ok": DuelStart(me, Low(J.S(m, "from")), Math.Max(1, J.D(m, "hp", 100))); break;
                case "duel_yield": if (me.Duel is { } dy) EndDuel(dy, dy.P[1 - dy.Of(me)].User, "yielded"); break;
                case "duel_hit": if (me.Duel != null) DuelHit(me, me.Duel, J.D(m, "dmg"), J.B(m, "crit")); break;

                case "mob_hit": MobHit(me, m); break;
                case "boss_hit": BossHit(me, m); break;

                case "ground_drop":
                {
                    if (m["item"] is not JsonObject item) break;
                    string id = "g" + ++nextGround;
                    double x = J.D(m, "x"), z = J.D(m, "z");
                    ground[id] = (x, z, item.DeepClone(), Now + GroundSeconds);
                    me.Send(new JsonObject { ["t"] = "ground_id", ["lid"] = J.S(m, "lid"), ["id"] = id });
                    ToAll(new JsonObject { ["t"] = "ground_new", ["id"] = id, ["x"] = x, ["z"] = z, ["item"] = item.DeepClone(), ["s"] = GroundSeconds }, me);
                    break;
                }
                case "ground_take":
                {
                    string id = J.S(m, "id") ?? "";
                    if (ground.Remove(id, out var g))
                    {
                        me.Send(new JsonObject { ["t"] = "ground_ok", ["id"] = id, ["item"] = g.item });
                        ToAll(new JsonObject { ["t"] = "ground_gone", ["id"] = id, ["by"] = me.Name }, me);
                    }
                    else me.Send(new JsonObject { ["t"] = "ground_gone", ["id"] = id, ["by"] = "" });
                    break;
                }

                case "riddle_get": me.Send(RiddleMsg("riddle", me.User)); break;
                case "riddle_answer": RiddleAnswer(me, J.S(m, "a") ?? ""); break;
            }
        }

        /// <summary>A short word back to one player; the client shows an err's msg as a toast.</summary>
        static void Tell(Player p, string code, string msg) => p.Send(new JsonObject { ["t"] = "err", ["code"] = code, ["msg"] = msg });

        void Join(Conn c, JsonObject m)
        {
            if (c.P != null) return;
            string? user = UserOfToken(J.S(m, "token"));
            if (user == null || banned.Contains(user))
            {
                c.Send(J.Text(new JsonObject { ["t"] = "err", ["code"] = user == null ? "auth" : "banned", ["msg"] = user == null ? "Sign in again to play online." : "You are banned from the 3D Realm." }));
                c.Close();
                return;
            }
            if (players.TryGetValue(user, out var old)) Remove(old, "elsewhere", "You signed in somewhere else.");
            var p = new Player { User = user, Name = NameOf(user), C = c };
            c.P = p;
            players[user] = p;
            if (J.S(m, "cls") is string cls) { p.Cls = cls; Place(p, m); p.Tp = true; }
            p.Look = m["look"]?.DeepClone();
            p.Send(new JsonObject { ["t"] = "hello", ["you"] = user, ["role"] = RoleOf(user) });
            if (p.Look != null) ToAll(new JsonObject { ["t"] = "look", ["user"] = user, ["look"] = p.Look.DeepClone() }, p);
            CheckNetbot();
        }

        static void Place(Player p, JsonObject m)
        {
            if (J.S(m, "cls") is string cls && cls.Length > 0) p.Cls = cls;
            if (m["x"] == null) return;
            p.X = J.D(m, "x"); p.Y = J.D(m, "y"); p.Z = J.D(m, "z");
            p.Lvl = (int)J.D(m, "lvl", p.Lvl);
            p.Region = J.S(m, "region") ?? Region(p.X, p.Z);
            p.Placed = p.Cls.Length > 0;
        }

        // ------------------------------------------------------------------ party

        JsonObject Member(Player p) => new()
        {
            ["user"] = p.User, ["name"] = p.Name, ["cls"] = p.Cls, ["lvl"] = p.Lvl, ["hp"] = p.Hp, ["on"] = p.Bot || p.C != null,
            ["region"] = p.Region, ["x"] = Math.Round(p.X, 2), ["z"] = Math.Round(p.Z, 2),
        };

        void SendParty(Party party, string? note)
        {
            foreach (var p in party.Members)
            {
                var m = new JsonObject { ["t"] = "party", ["leader"] = party.Leader, ["members"] = J.Arr(party.Members.Select(x => (JsonNode?)Member(x))) };
                if (note != null) m["note"] = note;
                p.Send(m);
            }
        }

        void PartyInvite(Player me, string to)
        {
            if (!players.TryGetValue(to, out var o) || o == me) { Tell(me, "party", to + " isn't in the world."); return; }
            if (o.Party != null && o.Party == me.Party) return;
            if (o.Party != null) { Tell(me, "party", o.Name + " is already in a party."); return; }
            o.PartyAsks.Add(me.User);
            o.Send(new JsonObject { ["t"] = "party_inv", ["from"] = me.User, ["name"] = me.Name });
            if (o.Bot) Later(0.4, () => PartyJoin(o, me.User));             // netbot says yes
        }

        void PartyJoin(Player me, string from)
        {
            if (!me.PartyAsks.Remove(from) || !players.TryGetValue(from, out var host) || host == me) return;
            if (me.Party != null) { if (me.Party == host.Party) return; LeaveParty(me, null); }
            var party = host.Party;
            if (party == null) { party = new Party { Leader = host.User }; party.Members.Add(host); host.Party = party; }
            party.Members.Add(me);
            me.Party = party;
            SendParty(party, me.Name + " joined the party.");
        }

        void LeaveParty(Player p, string? note)
        {
            var party = p.Party;
            if (party == null) return;
            party.Members.Remove(p);
            p.Party = null;
            p.Send(new JsonObject { ["t"] = "party", ["leader"] = null, ["members"] = new JsonArray(), ["note"] = note });
            if (party.Members.Count <= 1)
            {
                foreach (var r in party.Members.ToList())
                {
                    r.Party = null;
                    r.Send(new JsonObject { ["t"] = "party", ["leader"] = null, ["members"] = new JsonArray(), ["note"] = "The party broke up." });
                }
                party.Members.Clear();
                return;
            }
            if (party.Leader == p.User) party.Leader = party.Members[0].User;
            SendParty(party, p.Name + " left the party.");
        }

        void PartyKill(Player me, JsonObject m)
        {
            string? id = J.S(m, "id");
            bool boss = J.B(m, "boss");
            if (id != null) tags.Remove(id);
            if (me.Party is { } party)
            {
                party.Board.TryGetValue(me.User, out var row);
                party.Board[me.User] = (me.Name, row.dmg, row.kills + 1, row.bosses + (boss ? 1 : 0));
                party.BoardDirty = true;
                foreach (var p in party.Members)
                    if (p != me) p.Send(new JsonObject { ["t"] = "party_kill", ["type"] = J.D(m, "type"), ["boss"] = boss, ["id"] = id, ["name"] = me.Name });
            }
            if (boss && id != null && bosses.Remove(id, out var fight))
            {
                SendBossBoard(fight, true);
                var top = fight.Rows.Values.OrderByDescending(r => r.dealt).FirstOrDefault();
                ToAll(new JsonObject { ["t"] = "boss_down", ["boss"] = fight.Name, ["fighters"] = fight.Rows.Count, ["top"] = top.name ?? me.Name, ["dealt"] = Math.Round(top.dealt, 1) });
            }
        }

        // ------------------------------------------------------------------ mobs and bosses

        bool SameSide(Player p, string user) => p.User == user || p.Party != null && p.Party.Members.Exists(x => x.User == user);

        void MobHit(Player me, JsonObject m)
        {
            string id = J.S(m, "id") ?? "";
            double dmg = J.D(m, "dmg"), frac = J.D(m, "frac"), now = Now;
            if (id.Length == 0) return;
            // the first blow tags the mob; the tagger's party may keep hitting it, and their hits keep the tag
            bool fresh = !tags.TryGetValue(id, out var tag) || tag.until < now;
            if (fresh || SameSide(me, tag.by))
            {
                tag = (fresh ? me.User : tag.by, fresh ? me.Name : tag.byName, now + TagSeconds, fresh ? double.NegativeInfinity : tag.told);
                if (now - tag.told > TagSeconds / 3)
                {
                    // a mob_tag never goes to the tagger or the tagger's party
                    tag.told = now;
                    var holder = players.GetValueOrDefault(tag.by);
                    var msg = new JsonObject { ["t"] = "mob_tag", ["id"] = id, ["by"] = tag.byName, ["s"] = TagSeconds };
                    foreach (var p in Live) if (p.User != tag.by && (holder == null || !SameSide(holder, p.User))) p.Send((JsonObject)msg.DeepClone());
                }
                tags[id] = tag;
            }
            if (frac > 0) ToAll(new JsonObject { ["t"] = "mob_hit", ["id"] = id, ["frac"] = frac }, me);
            if (me.Party is { } party && dmg > 0)
            {
                party.Board.TryGetValue(me.User, out var row);
                party.Board[me.User] = (me.Name, row.dmg + dmg, row.kills, row.bosses);
                party.BoardDirty = true;
            }
        }

        void BossHit(Player me, JsonObject m)
        {
            string id = J.S(m, "id") ?? "";
            if (id.Length == 0) return;
            if (!bosses.TryGetValue(id, out var f)) bosses[id] = f = new BossFight();
            f.Name = J.S(m, "name") ?? (f.Name.Length > 0 ? f.Name : id);
            f.Rows.TryGetValue(me.User, out var row);
            f.Rows[me.User] = (me.Name, row.dealt + Math.Max(0, J.D(m, "dealt")), row.taken + Math.Max(0, J.D(m, "taken")));
            f.Dirty = true;
            f.Last = Now;
            if (J.D(m, "frac") is > 0 and var frac) ToAll(new JsonObject { ["t"] = "mob_hit", ["id"] = id, ["frac"] = frac }, me);
        }

        void SendBossBoard(BossFight f, bool final)
        {
            f.Dirty = false;
            var msg = new JsonObject
            {
                ["t"] = "boss_board", ["boss"] = f.Name, ["final"] = final,
                ["rows"] = J.Arr(f.Rows.OrderByDescending(kv => kv.Value.dealt).Select(kv => (JsonNode?)new JsonObject
                    { ["user"] = kv.Key, ["name"] = kv.Value.name, ["dealt"] = Math.Round(kv.Value.dealt, 1), ["taken"] = Math.Round(kv.Value.taken, 1) })),
            };
            foreach (var u in f.Rows.Keys) if (players.TryGetValue(u, out var p)) p.Send((JsonObject)msg.DeepClone());
        }

        // ------------------------------------------------------------------ trade

        void TradeAsk(Player me, string to)
        {
            if (!players.TryGetValue(to, out var o) || o == me) { Tell(me, "trade", to + " isn't in the world."); return; }
            if (me.Trade != null || o.Trade != null) { Tell(me, "trade", o.Name + " is busy trading."); return; }
            o.TradeAsks.Add(me.User);
            o.Send(new JsonObject { ["t"] = "trade_req", ["from"] = me.User, ["name"] = me.Name });
            if (o.Bot) Later(0.4, () => TradeOpen(o, me.User));             // netbot says yes
        }

        void TradeOpen(Player me, string from)
        {
            if (!me.TradeAsks.Remove(from) || !players.TryGetValue(from, out var o) || o == me || me.Trade != null || o.Trade != null) return;
            var tr = new Trade();
            tr.P[0] = o; tr.P[1] = me;
            o.Trade = me.Trade = tr;
            SendTrade(tr);
        }

        void SendTrade(Trade tr)
        {
            for (int i = 0; i < 2; i++)
            {
                Trade.Side mine = tr.O[i], theirs = tr.O[1 - i];
                tr.P[i].Send(new JsonObject
                {
                    ["t"] = "trade", ["with"] = tr.P[1 - i].User, ["theirs"] = new JsonObject { ["items"] = theirs.Items.DeepClone(), ["gold"] = theirs.Gold },
                    ["locked"] = mine.Locked, ["theyLocked"] = theirs.Locked, ["accepted"] = mine.Accepted, ["theyAccepted"] = theirs.Accepted,
                });
            }
            BotTrade(tr);
        }

        /// <summary>netbot in a trade: offers 25 gold and locks, then accepts once both sides are locked.</summary>
        void BotTrade(Trade tr)
        {
            int b = tr.P[0].Bot ? 0 : tr.P[1].Bot ? 1 : -1;
            if (b < 0 || tr.BotBusy || tr.Over) return;
            tr.BotBusy = true;
            Later(0.4, () =>
            {
                tr.BotBusy = false;
                if (tr.Over) return;
                var o = tr.O[b];
                if (o.Gold != 25 || !o.Locked) { o.Gold = 25; o.Locked = true; SendTrade(tr); }
                else if (tr.O[1 - b].Locked && !o.Accepted) TradeAccept(tr, b);
            });
        }

        void TradeAccept(Trade tr, int i)
        {
            tr.O[i].Accepted = true;
            if (!tr.O[1 - i].Accepted) { SendTrade(tr); return; }
            tr.Over = true;
            for (int k = 0; k < 2; k++)
            {
                tr.P[k].Trade = null;
                tr.P[k].Send(new JsonObject
                {
                    ["t"] = "trade_done",
                    ["give"] = new JsonObject { ["items"] = tr.O[k].Items.DeepClone(), ["gold"] = tr.O[k].Gold },
                    ["get"] = new JsonObject { ["items"] = tr.O[1 - k].Items.DeepClone(), ["gold"] = tr.O[1 - k].Gold },
                });
            }
        }

        void EndTrade(Trade tr, string why)
        {
            tr.Over = true;
            foreach (var p in tr.P) { p.Trade = null; p.Send(new JsonObject { ["t"] = "trade_end", ["why"] = why }); }
        }

        // ------------------------------------------------------------------ duels

        void DuelStart(Player me, string from, double myMax)
        {
            if (!me.DuelAsks.Remove(from, out double theirMax) || !players.TryGetValue(from, out var o) || o == me) return;
            if (me.Duel != null || o.Duel != null) { Tell(me, "duel", "One of you is already in a duel."); return; }
            var d = new Duel { Starts = Now + 3, Ends = Now + 3 + DuelSeconds };
            d.P[0] = o; d.P[1] = me;
            d.Max[0] = d.Hp[0] = theirMax; d.Max[1] = d.Hp[1] = myMax;
            o.Duel = me.Duel = d;
            for (int i = 0; i < 2; i++)
            {
                var m = DuelHp(d, "duel_start");
                m["with"] = d.P[1 - i].User; m["name"] = d.P[1 - i].Name; m["in"] = 3;
                d.P[i].Send(m);
            }
        }

        static JsonObject DuelHp(Duel d, string t) => new()
        {
            ["t"] = t,
            ["hp"] = new JsonObject { [d.P[0].User] = Math.Round(d.Hp[0], 1), [d.P[1].User] = Math.Round(d.Hp[1], 1) },
            ["max"] = new JsonObject { [d.P[0].User] = d.Max[0], [d.P[1].User] = d.Max[1] },
        };

        void DuelHit(Player me, Duel d, double dmg, bool crit)
        {
            if (Now < d.Starts || dmg <= 0) return;
            int j = 1 - d.Of(me);
            d.Hp[j] = Math.Max(0, d.Hp[j] - dmg);
            var m = DuelHp(d, "duel_hp");
            m["by"] = me.User; m["dmg"] = Math.Round(dmg, 1); m["crit"] = crit;
            foreach (var p in d.P) p.Send((JsonObject)m.DeepClone());
            if (d.Hp[j] <= 0) EndDuel(d, me.User, "won");
        }

        void EndDuel(Duel d, string winner, string why)
        {
            foreach (var p in d.P) { p.Duel = null; p.Send(new JsonObject { ["t"] = "duel_end", ["winner"] = winner, ["why"] = why }); }
        }

        // ------------------------------------------------------------------ riddle of the hour

        static readonly (string q, string[] a)[] Riddles =
        {
            ("I have keys but open no locks. What am I?", new[] { "piano", "keyboard" }),
            ("The more you take, the more you leave behind. What are they?", new[] { "footsteps", "steps", "footprints" }),
            ("What has a neck but no head?", new[] { "bottle" }),
            ("What gets wetter the more it dries?", new[] { "towel" }),
            ("I fly without wings and cry without eyes. What am I?", new[] { "cloud" }),
            ("What has one eye but cannot see?", new[] { "needle" }),
            ("I am not alive, but I grow; I have no lungs, but I need air. What am I?", new[] { "fire" }),
            ("What runs but never walks, has a bed but never sleeps?", new[] { "river" }),
        };
        static readonly int[] Prizes = { 250000, 150000, 100000 };
        long riddleHour = -1;
        readonly List<string> riddleWinners = new();
        readonly HashSet<string> riddleSolvers = new();

        static long Hour => DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 3600;

        JsonObject RiddleMsg(string t, string user) => new()
        {
            ["t"] = t, ["q"] = Riddles[Hour % Riddles.Length].q, ["ends"] = (Hour + 1) * 3600,
            ["you"] = riddleSolvers.Contains(user), ["winners"] = J.Strs(riddleWinners),
        };

        void RiddleAnswer(Player me, string answer)
        {
            string a = Low(answer).Trim('.', '!', '?', ' ');
            foreach (var lead in new[] { "a ", "an ", "the " }) if (a.StartsWith(lead)) a = a[lead.Length..].Trim();
            if (a.EndsWith("s") && !Riddles[Hour % Riddles.Length].a.Contains(a)) a = a[..^1];
            var res = new JsonObject { ["t"] = "riddle_res", ["ok"] = false, ["place"] = 0, ["prize"] = 0 };
            if (riddleSolvers.Contains(me.User)) { res["ok"] = true; res["msg"] = "You have solved this one already."; }
            else if (!Riddles[Hour % Riddles.Length].a.Contains(a)) res["msg"] = "Not quite. Try again.";
            else
            {
                riddleSolvers.Add(me.User);
                res["ok"] = true;
                if (riddleWinners.Count < 3)
                {
                    riddleWinners.Add(me.Name);
                    int place = riddleWinners.Count;
                    res["place"] = place; res["prize"] = Prizes[place - 1]; res["msg"] = "Correct!";
                    ToAll(new JsonObject { ["t"] = "riddle_won", ["name"] = me.Name, ["place"] = place }, me);
                }
                else res["msg"] = "Correct, but three players got there first.";
            }
            me.Send(res);
        }

        // ------------------------------------------------------------------ the 10 Hz beat

        void Tick()
        {
            double now = Now;
            for (int i = 0; i < later.Count; i++)
                if (later[i].at <= now) { var a = later[i].act; later.RemoveAt(i--); a(); }

            // a snapshot of everyone placed in the world: [user, name, cls, x, y, z, yaw, a, mount, hp, lvl, region, tp]
            var p = J.Arr(players.Values.Where(x => x.Placed).Select(x => (JsonNode?)new JsonArray(
                x.User, x.Name, x.Cls, Math.Round(x.X, 2), Math.Round(x.Y, 2), Math.Round(x.Z, 2), Math.Round(x.Yaw, 1), x.A, x.Mount, Math.Round(x.Hp, 3), x.Lvl, x.Region, x.Tp)));
            foreach (var x in players.Values) x.Tp = false;
            string snap = J.Text(new JsonObject { ["t"] = "snap", ["n"] = players.Count, ["p"] = p });
            foreach (var x in Live) x.C!.Send(snap);

            if (now >= nextRoster)
            {
                nextRoster = now + 1;
                foreach (var party in players.Values.Select(x => x.Party).OfType<Party>().Distinct().ToList()) SendParty(party, null);
            }
            if (now >= nextBoards)
            {
                nextBoards = now + 0.5;
                foreach (var party in players.Values.Select(x => x.Party).OfType<Party>().Distinct().Where(y => y.BoardDirty).ToList())
                {
                    party.BoardDirty = false;
                    var rows = J.Arr(party.Board.Select(kv => (JsonNode?)new JsonObject
                        { ["user"] = kv.Key, ["name"] = kv.Value.name, ["dmg"] = Math.Round(kv.Value.dmg, 1), ["kills"] = kv.Value.kills, ["bosses"] = kv.Value.bosses }));
                    foreach (var x in party.Members) x.Send(new JsonObject { ["t"] = "qowm_board", ["rows"] = rows.DeepClone() });
                }
                foreach (var f in bosses.Values.Where(f => f.Dirty)) SendBossBoard(f, false);
                foreach (var id in bosses.Where(kv => now - kv.Value.Last > 300).Select(kv => kv.Key).ToList()) bosses.Remove(id);
                foreach (var id in ground.Where(kv => kv.Value.until < now).Select(kv => kv.Key).ToList()) ground.Remove(id);
                foreach (var id in tags.Where(kv => kv.Value.until < now).Select(kv => kv.Key).ToList()) tags.Remove(id);
            }
            foreach (var d in players.Values.Select(x => x.Duel).OfType<Duel>().Distinct().Where(d => now > d.Ends).ToList())
            {
                double f0 = d.Hp[0] / d.Max[0], f1 = d.Hp[1] / d.Max[1];
                EndDuel(d, f0 == f1 ? "" : d.P[f0 > f1 ? 0 : 1].User, "time");
            }
            if (Hour != riddleHour)
            {
                bool first = riddleHour < 0;
                riddleHour = Hour;
                riddleWinners.Clear(); riddleSolvers.Clear();
                if (!first) foreach (var x in Live) x.Send(RiddleMsg("riddle_new", x.User));
            }
        }
    }
}

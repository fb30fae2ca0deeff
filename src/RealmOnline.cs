/*
 * Runs the client's optional online session. A sign-in POST returns a token, and then a WebSocket
 * is read on a background task that only queues messages, each tagged with a connection
 * generation. Update drains that queue on Unity's main thread, retries sign-in or reconnect once
 * reconnectAt passes, and expires old prompts. While live, it sends the hero's state ten times a
 * second and its appearance when that changes. Handle routes each message by its "t" field to
 * roster, party, trade, duel, loot and chat code, which keep the shared static collections.
 * Disconnect bumps the generation, so a dead socket's late messages are dropped.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Realm
{
    /// <summary>
    /// Optional online layer for the 3D client: one place that owns the
    /// login call, the WebSocket and all the "other players" state.
    /// </summary>
    public class RealmOnline : MonoBehaviour
    {
        /// <summary>
        /// Set only by Ensure, which makes a single component that the static senders and SignIn
        /// work through; while it is null, Send drops everything.
        /// </summary>
        public static RealmOnline Instance { get; private set; }

        /// <summary>"Offline", "Online", or a reason the server gave</summary>
        public static string Status = "Offline";
        /// <summary>the live players this one can see, by username</summary>
        public static readonly Dictionary<string, RemotePlayer> Others = new Dictionary<string, RemotePlayer>();
        /// <summary>your party, the last roster the server sent</summary>
        public static readonly List<Member> Party = new List<Member>();
        /// <summary>who has asked this one for something and not answered yet</summary>
        public static readonly List<Prompt> Prompts = new List<Prompt>();
        /// <summary>how many players are online</summary>
        public static int Players;
        /// <summary>the party leader's username, or null</summary>
        public static string PartyLeader;
        /// <summary>the trade in progress, or null</summary>
        public static TradeState Trade;
        /// <summary>
        /// Non-null from a successful Auth until SignOut, SignIn, or an "auth", "elsewhere" or
        /// "banned" error. Update checks it to choose between signing in again and only
        /// reconnecting the socket.
        /// </summary>
        public static string Token { get; private set; }
        /// <summary>
        /// First taken from the auth answer, then overwritten by the "hello" message's "you". Snap
        /// skips this user, and "say" and "party_say" compare against it to spot your own lines.
        /// </summary>
        public static string Me { get; private set; }
        /// <summary>
        /// Becomes true only on the server's "hello", not when the socket opens, so senders that
        /// check it drop messages until the join is accepted; Disconnect and "_closed" reset it.
        /// </summary>
        public static bool Live { get; private set; }
        /// <summary>
        /// A roster of one is not a party; PartyMsg's "You're in a party" toast uses the same
        /// more-than-one test.
        /// </summary>
        public static bool InParty => Party.Count > 1;
        public static bool IsPartyMember(string u) => Party.Exists(m => m.user == u);

        /// <summary>
        /// Kept in memory so Update can re-run Auth after an unreachable server or an "auth" error.
        /// Clearing them (sign-out, "elsewhere", "banned") is what stops any further automatic
        /// sign-in.
        /// </summary>
        private string pass;
        private string user;

        /// <summary>
        /// One roster entry built by PartyMsg: pos carries only x and z with y left at 0, and hp
        /// defaults to 1 when the server omits it.
        /// </summary>
        public class Member
        {
            public string user, name, cls, region;
            public int lvl;
            public float hp;
            public bool on;
            public Vector3 pos;
        }

        /// <summary>
        /// A pending request shown to the player; until is in Time.time (scaled game time), unlike
        /// the unscaled reconnect timers, and Update removes the prompt once it passes.
        /// </summary>
        public class Prompt
        {
            public string kind, from, name;   // kind: party | trade | duel
            public float until;
        }

        /// <summary>socket messages, tagged with the connection generation they came from</summary>
        private readonly ConcurrentQueue<(int gen, string json)> inbox = new ConcurrentQueue<(int, string)>();

        // ---------------------------------------------------------- lifecycle

        /// <summary>Created on demand, so nothing in the scene has to be wired</summary>
        public static void Ensure()
        {
            // Idempotent, so every static entry point can call it freely.
            if (Instance != null) return;
            var go = new GameObject("Realm Online");
            // The object and its socket survive scene loads, keeping the session across level
            // changes.
            DontDestroyOnLoad(go);
            Instance = go.AddComponent<RealmOnline>();
        }

        /// <summary>Signs in with an account and, on success, joins the online world.</summary>
        public static void SignIn(string name, string password)
        {
            Ensure();
            Instance.user = name;
            Instance.pass = password;
            // Disconnect bumps generation, so an Auth still waiting from an earlier SignIn sees
            // its captured value differ and quits instead of applying a stale answer.
            Instance.Disconnect();
            Token = null;
            Me = null;
            // The credentials stay stored but no request is made, and Status explains why.
            if (!RealmNet.Enabled) { Status = "Online play is off"; return; }
            Instance.StartCoroutine(Instance.Auth());
        }

        public static void SignOut()
        {
            if (Instance == null) return;
            // Fire-and-forget notice with no callback; the body is built now, before Token is
            // cleared below, and the coroutine still runs on Instance.
            if (Token != null && RealmNet.Enabled)
                Instance.StartCoroutine(Post("/api/r3d/signout", "{\"token\":\"" + Token + "\"}", null));
            Instance.user = Instance.pass = null;
            Token = null;
            Me = null;
            // Drops any role from the last sign-in, as the "banned" error path does too.
            Admin.SetRole("");
            Instance.Disconnect();
            Status = "Offline";
        }

        private IEnumerator Auth()
        {
            Status = "Signing in to the Realm…";
            int g = generation;      // a later SignIn or SignOut makes this answer stale
            var body = MiniJson.Write(new Dictionary<string, object>
            {
                { "user", user },
                { "pass", pass },
                { "email", Accounts.EmailOf(user) },
            });
            string answer = null;
            long code = 0;
            // Waits for the POST; the callback fills code and answer, and code stays 0 when no
            // HTTP response came back at all.
            yield return Post("/api/r3d/auth", body, (c, text) => { code = c; answer = text; });
            // SignIn, SignOut or Connect moved the generation while the request was out, so this
            // answer belongs to a session that no longer exists.
            if (g != generation) yield break;

            var msg = MiniJson.Parse(answer);
            // Success needs both a 200 and a string token; a 200 without a token falls to the
            // failure branch and shows the server's error or the generic text.
            if (code == 200 && MiniJson.S(msg, "token") is string tok)
            {
                Token = tok;
                Me = MiniJson.S(msg, "user");
                Admin.SetRole(MiniJson.S(msg, "role") ?? "");
                // Cloud saves sync right after the token is set, then Connect opens the socket,
                // which bumps generation again.
                CloudSaves.Sync();
                Connect();
            }
            else
            {
                // no connection AT ALL is the only retryable case: anything
                // the server answered with (banned, wrong password, bad
                // token) will not change by retrying, so do not hammer it
                Status = code == 0 ? "Can't reach the Realm server"
                    : (MiniJson.S(msg, "error") ?? "Online sign-in failed");
                // Only the no-response case schedules a retry: ten seconds later, Update re-runs
                // Auth once, provided the credentials are still held.
                if (code == 0) reconnectAt = Time.unscaledTime + 10;
            }
        }

        // a JSON POST to the server; the request is disposed of when done
        private static IEnumerator Post(string path, string json, Action<long, string> done)
        {
            // The using block disposes the request after done runs, so the callback must read the
            // response text inside it, as it does.
            using (var req = new UnityWebRequest(RealmNet.Url + path, "POST"))
            {
                req.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
                req.downloadHandler = new DownloadHandlerBuffer();
                req.SetRequestHeader("Content-Type", "application/json");
                // Eight-second timeout, after which the request ends and the callback still fires
                // with whatever code it got.
                req.timeout = 8;
                yield return req.SendWebRequest();
                // Called for every outcome, including failures; done may be null, as SignOut
                // passes.
                done?.Invoke(req.responseCode, req.downloadHandler?.text);
            }
        }

        // ---------------------------------------------------------- socket

        private ClientWebSocket ws;
        /// <summary>
        /// Cancelled by Disconnect to stop the receive loop and any queued sends that captured its
        /// token.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// Bumped by Connect and Disconnect; Auth and inbox entries carry the value they started
        /// under, and any mismatch means they are stale.
        /// </summary>
        private int generation;
        /// <summary>
        /// All four compare with Time.unscaledTime; reconnectAt of 0 means no retry is scheduled,
        /// and holdUntil is the earliest reconnect after a kick.
        /// </summary>
        private float nextState, nextLook, reconnectAt, holdUntil;
        /// <summary>
        /// JSON of the last look sent; "hello" resets it to empty so the next look check always
        /// sends.
        /// </summary>
        private string lastLook = "";
        private Vector3 lastSent;
        /// <summary>
        /// Set by MarkTeleport and by "hello", and consumed by the next state message as its "tp"
        /// flag.
        /// </summary>
        private bool teleported;
        /// <summary>
        /// True from Connect until "_open" or "_closed", so Update does not start a second
        /// connection while one is still handshaking.
        /// </summary>
        private bool connecting;

        private static string WsUrl
        {
            get
            {
                string u = RealmNet.Url;
                if (u.StartsWith("https://")) u = "wss://" + u.Substring(8);
                else if (u.StartsWith("http://")) u = "ws://" + u.Substring(7);
                return u + "/ws3d";
            }
        }

        private void Connect()
        {
            // Only one socket at a time. Disconnect bumps generation, and the increment below
            // bumps it again, so g is newer than anything the old socket could still queue.
            Disconnect();
            connecting = true;
            Status = "Joining the world…";
            cts = new CancellationTokenSource();
            ws = new ClientWebSocket();
            // Locals are captured so the background task never reads ws, cts or the URL fields,
            // which the main thread may null or replace meanwhile.
            var socket = ws;
            var ct = cts.Token;
            var url = WsUrl;
            int g = ++generation;

            Task.Run(async () =>
            {
                // nothing in here may touch Unity: every message is queued,
                // and Update reads the queue back on the main thread
                try
                {
                    await socket.ConnectAsync(new Uri(url), ct);
                    // Synthetic message so Handle, on the main thread, sends the join once the
                    // handshake succeeds.
                    inbox.Enqueue((g, "{\"t\":\"_open\"}"));
                    // Frames larger than the 64 KiB buffer come in pieces; the builder joins them
                    // until EndOfMessage and queues one complete message.
                    var buf = new byte[65536];
                    var sb = new StringBuilder();
                    while (socket.State == WebSocketState.Open && !ct.IsCancellationRequested)
                    {
                        var r = await socket.ReceiveAsync(new ArraySegment<byte>(buf), ct);
                        // A close frame ends the loop normally, the same way a cancellation or
                        // exception does.
                        if (r.MessageType == WebSocketMessageType.Close) break;
                        sb.Append(Encoding.UTF8.GetString(buf, 0, r.Count));
                        if (r.EndOfMessage) { inbox.Enqueue((g, sb.ToString())); sb.Clear(); }
                    }
                }
                catch (Exception) { /* just reconnect below */ }
                // Queued on every exit path. After a deliberate Disconnect the generation has
                // moved on, so Update discards it and no reconnect gets scheduled.
                inbox.Enqueue((g, "{\"t\":\"_closed\"}"));
            });
        }

        private void Disconnect()
        {
            Live = false;
            connecting = false;
            generation++;            // anything still arriving from the dead socket is stale
            // Cancel, Abort and Dispose may throw on an already-broken socket; those errors are
            // swallowed so cleanup always finishes.
            try { cts?.Cancel(); } catch { }
            try { ws?.Abort(); ws?.Dispose(); } catch { }
            ws = null;
            cts = null;
            // Duel, board and boss state are cleared together with the remote avatars, so nothing
            // from the old session survives into the next connection.
            Duels.Clear();
            Qowm.Clear();
            BossBoard.Clear();
            ClearWorld();
        }

        private static void ClearWorld()
        {
            // Avatars are destroyed before the map is cleared, so no GameObject is left in the
            // scene without an entry pointing at it.
            foreach (var r in Others.Values) if (r != null) Destroy(r.gameObject);
            Others.Clear();
            Party.Clear();
            PartyLeader = null;
            Prompts.Clear();
            Trade = null;
            Players = 0;
        }

        private void OnDestroy()
        {
            // Aborts the socket and stops the background loop when this object is torn down.
            Disconnect();
        }

        // ---------------------------------------------------------- send

        private Task sendChain = Task.CompletedTask;     // ONE line on the wire, in order
        /// <summary>
        /// Guards sendChain, since Send may be called from any caller, and each call must extend
        /// the chain from its latest tail.
        /// </summary>
        private readonly object sendLock = new object();

        /// <summary>the one way out: the message is serialized and copied
        /// BEFORE the await, then chained after the previous send</summary>
        public static void Send(Dictionary<string, object> msg)
        {
            var self = Instance;
            // Silently drops the message unless a socket is open. It does not check Live, so the
            // join can go out before "hello", and unchecked senders such as Emote rely on this
            // test.
            if (self == null || self.ws == null || self.ws.State != WebSocketState.Open) return;

            // The message is serialized to bytes now, so later edits to the dictionary by the
            // caller cannot change what goes out.
            var buf = Encoding.UTF8.GetBytes(MiniJson.Write(msg));
            NetStats.Sent(buf.Length);
            var socket = self.ws;
            // Sends use the current connection's token, so Disconnect's Cancel also stops sends
            // still waiting in the chain.
            var ct = self.cts.Token;

            // a WebSocket takes ONE send at a time, so every send waits for
            // the one before it and the messages go out in the order given
            lock (self.sendLock)
            {
                // ContinueWith runs whether the previous send succeeded or failed, so one failed
                // write does not block the ones after it; the last continuation reads the
                // exception so it counts as observed.
                self.sendChain = self.sendChain
                    .ContinueWith(_ => socket.SendAsync(new ArraySegment<byte>(buf), WebSocketMessageType.Text, true, ct))
                    .Unwrap()
                    .ContinueWith(t => { var _ = t.Exception; });   // never an unobserved throw into Unity's poll
            }
        }

        /// <summary>
        /// A new outgoing message holding only its type under "t", the same key Handle switches on
        /// for incoming ones.
        /// </summary>
        private static Dictionary<string, object> M(string t) => new Dictionary<string, object> { { "t", t } };

        // ---------------------------------------------------------- receive

        private void Update()
        {
            // Drains everything that arrived since the last frame, in arrival order.
            while (inbox.TryDequeue(out var m))
            {
                if (m.gen != generation) continue;         // a dead socket's tail-end, ignore
                // Counts the received string's length, while Send counts encoded bytes.
                NetStats.Received(m.json.Length);
                Handle(MiniJson.Parse(m.json));
            }
            NetStats.Tick();

            float now = Time.unscaledTime;
            // Re-auth path: no token but stored credentials and a due retry, set by an unreachable
            // server (10 s) or an "auth" error (1 s). Clearing reconnectAt first allows exactly
            // one attempt.
            if (Token == null && user != null && pass != null && reconnectAt > 0 && now >= reconnectAt)
            {
                reconnectAt = 0;                 // one attempt per scheduled retry, not a flood
                StartCoroutine(Auth());
            }
            // Reconnect path: still signed in but the socket is gone, which "_closed" sets up
            // together with reconnectAt.
            if (Token != null && ws == null && !connecting && reconnectAt > 0 && now >= reconnectAt)
            {
                reconnectAt = 0;
                Connect();
            }

            // Iterates backwards so RemoveAt does not skip the element that slides into the freed
            // index.
            for (int i = Prompts.Count - 1; i >= 0; i--)
                if (Time.time > Prompts[i].until) Prompts.RemoveAt(i);
            Duels.Tick();
            Qowm.Tick();
            BossBoard.Tick();

            var hero = Hero.Instance;
            // State and look are only sent while live, with a hero present, and in the Playing or
            // Dead game states.
            if (!Live || hero == null) return;
            if (RealmGame.Current != RealmGame.State.Playing && RealmGame.Current != RealmGame.State.Dead) return;

            if (now >= nextState)
            {
                // At most ten state messages a second, in unscaled time.
                nextState = now + 0.1f;

                var pos = hero.transform.position;
                // A jump is flagged when marked, or when the hero moved over 4 units since the
                // last send. Sent every 0.1 s, that means more than about 40 units a second, e.g.
                // from (0,0,0) to (5,0,0).
                bool tp = teleported || (pos - lastSent).magnitude > 4f;
                teleported = false;
                lastSent = pos;

                var s = M("state");
                s["x"] = Math.Round(pos.x, 2);
                s["y"] = Math.Round(pos.y, 2);
                s["z"] = Math.Round(pos.z, 2);
                s["yaw"] = Math.Round(hero.transform.eulerAngles.y, 1);
                // Action code: 4 when dead, 1 when moving recently, otherwise 0.
                s["a"] = hero.Health.Dead ? 4 : (hero.MovedRecently ? 1 : 0);
                // The mount id is sent only while riding; Look below sends Mounts.Current even
                // when not riding.
                s["m"] = Mounts.Riding && Mounts.Current != null ? Mounts.Current.id : "";
                s["hp"] = Math.Round(hero.Health.Fraction, 3);
                s["lvl"] = Combat.CombatLevel;
                s["cls"] = hero.def.id.ToString();
                // Region example: x = -600, z = 499 gives floor(-100/1000) = -1 and
                // floor(999/1000) = 0, so "-1_0"; squares are centred on multiples of 1000.
                s["region"] = Region(pos);
                if (tp) s["tp"] = true;
                Send(s);
            }

            // The look is checked once a second but only sent when its JSON differs from the last
            // one sent.
            if (now >= nextLook)
            {
                nextLook = now + 1f;
                var look = Look(hero);
                string json = MiniJson.Write(look);
                if (json != lastLook)
                {
                    lastLook = json;
                    var l = M("look");
                    l["look"] = look;
                    Send(l);
                }
            }
        }

        /// <summary>Which 1000-unit square of the world this position is in</summary>
        public static string Region(Vector3 p) =>
            Mathf.FloorToInt((p.x + 500f) / 1000f) + "_" + Mathf.FloorToInt((p.z + 500f) / 1000f);

        /// <summary>what everyone else sees when they look at you: tier and
        /// rarity per equipped slot, the mount and the gear score</summary>
        private static Dictionary<string, object> Look(Hero hero)
        {
            // One entry per equipped slot, keyed by the lower-cased slot name, plus the mount id
            // and gear score; empty slots and GearSlot.None are left out.
            var d = new Dictionary<string, object>();
            foreach (GearSlot slot in Enum.GetValues(typeof(GearSlot)))
            {
                var it = hero.Equipped(slot);
                // Encodes tier and rarity in one number: tier 3 with rarity value 2 gives 3 * 10 +
                // 2 = 32.
                if (it != null && slot != GearSlot.None) d[slot.ToString().ToLowerInvariant()] = it.tier * 10 + (int)it.rarity;
            }
            d["mount"] = Mounts.Current != null ? Mounts.Current.id : "";
            d["gs"] = GearScore.Total(hero);
            return d;
        }

        public static void MarkTeleport()
        {
            // Only sets a flag, which the next state message sends as "tp" and clears.
            if (Instance != null) Instance.teleported = true;
        }

        // ---------------------------------------------------------- actions

        public static void OnCast(int k, Vector3 at)
        {
            // Only x and z are sent; the "fx" handler rebuilds the point with y at 0.
            if (!Live) return;
            var m = M("fx");
            m["k"] = k;
            m["x"] = Math.Round(at.x, 2);
            m["z"] = Math.Round(at.z, 2);
            Send(m);
        }

        public static void Say(string text, bool bubbleOnly = false)
        {
            if (!Live || string.IsNullOrWhiteSpace(text)) return;
            var m = M("say");
            m["text"] = text;
            if (bubbleOnly) m["w"] = 1;          // emotes: the bubble, not the chat panel
            Send(m);
        }

        public static void Emote(string e)
        {
            // No Live check here; Send still drops it when no socket is open.
            var m = M("emote");
            m["e"] = e;
            Send(m);
        }

        // ---------------------------------------------------------- social

        /// <summary>Ask someone to join your party, by their in-world name which is their username</summary>
        public static void InviteParty(string u)
        {
            // Need shows the player why nothing happened when offline.
            if (!Need()) return;
            var m = M("party_inv");
            // Recipients are lower-cased for invites, trade requests and duel requests; answers
            // pass "from" back exactly as the server sent it.
            m["to"] = u.ToLowerInvariant();
            Send(m);
            RealmGame.Toast("Party invitation sent to " + u + ".");
        }

        public static void AcceptParty(string from)
        {
            var m = M("party_ok");
            m["from"] = from;
            Send(m);
        }

        public static void LeaveParty() => Send(M("party_leave"));

        public static void Kick(string u)
        {
            var m = M("party_kick");
            m["who"] = u;
            Send(m);
        }

        public static void PartySay(string text)
        {
            if (!Need()) return;
            var m = M("party_say");
            m["text"] = text;
            Send(m);
        }

        public static void RequestTrade(string u)
        {
            if (!Need()) return;
            var m = M("trade_req");
            m["to"] = u.ToLowerInvariant();
            Send(m);
            RealmGame.Toast("Trade request sent to " + u + ".");
        }

        public static void AcceptTrade(string from)
        {
            var m = M("trade_ok");
            m["from"] = from;
            Send(m);
        }

        public static void CancelTrade() => Send(M("trade_cancel"));

        /// <summary>A duel message of the given kind: a request names who it
        /// goes to, the others whom they answer; hp is this side's max HP.</summary>
        public static void SendDuel(string kind, string who, float maxHp)
        {
            if (!Need()) return;
            var m = M(kind);
            // E.g. kind "duel_req" with who "Bob" sends to = "bob", while any other kind sends
            // from = "bob". A null who sends no name, and hp is rounded to a whole number.
            if (who != null) m[kind == "duel_req" ? "to" : "from"] = who.ToLowerInvariant();
            m["hp"] = Mathf.Round(maxHp);
            Send(m);
        }

        // ---------------------------------------------------------- boss park

        /// <summary>Your damage to a boss, the damage this client took from
        /// it, and the boss's remaining HP fraction.</summary>
        public static void SendBossHit(string id, string name, float dealt, float taken, float frac)
        {
            if (!Live) return;
            var m = M("boss_hit");
            m["id"] = id;
            m["name"] = name;
            // One decimal for damage, e.g. 12.345 becomes 12.3; the fraction keeps four, e.g.
            // 0.123456 becomes 0.1235.
            m["dealt"] = Mathf.Round(dealt * 10f) / 10f;
            m["taken"] = Mathf.Round(taken * 10f) / 10f;
            m["frac"] = Mathf.Round(frac * 10000f) / 10000f;
            Send(m);
        }

        // ---------------------------------------------------------- kills

        /// <summary>A kill that counts for the whole party's quests,
        /// slayer tasks and contracts.</summary>
        public static void SendPartyKill(EnemyType type, bool boss, string id = null)
        {
            if (!Live) return;
            Qowm.Flush();             // the progress and the kill, in one order
            BossBoard.Flush();        // same for a boss's HP and the kill
            var m = M("party_kill");
            m["type"] = (int)type;
            m["boss"] = boss;
            // The id is optional and only added when given; the "party_kill" handler passes it on
            // to Qowm.OnRemoteKill.
            if (id != null) m["id"] = id;
            Send(m);
        }

        /// <summary>A world mob's damage and its remaining HP fraction,
        /// the fraction rounded to four decimals.</summary>
        public static void SendMobHit(string id, float dmg, float frac)
        {
            if (!Live) return;
            var m = M("mob_hit");
            m["id"] = id;
            m["dmg"] = Mathf.Round(dmg * 10f) / 10f;
            m["frac"] = Mathf.Round(frac * 10000f) / 10000f;
            Send(m);
        }

        /// <summary>Announces an item dropped on the ground, by its local id</summary>
        public static void SendGroundDrop(string lid, Vector3 pos, Item item)
        {
            if (!Live) return;
            var m = M("ground_drop");
            m["lid"] = lid;
            m["x"] = Mathf.Round(pos.x * 100f) / 100f;
            m["z"] = Mathf.Round(pos.z * 100f) / 100f;
            // The item travels as embedded raw JSON from JsonUtility, which ItemOf turns back into
            // an Item on the receiving side.
            m["item"] = new MiniJson.RawJson(JsonUtility.ToJson(item));
            Send(m);
        }

        /// <summary>
        /// Re-serializes the parsed "item" value and reads it with JsonUtility. It returns null
        /// when the field is missing, when parsing throws, or when the item has no name.
        /// </summary>
        private static Item ItemOf(object msg)
        {
            try
            {
                var o = MiniJson.Get(msg, "item");
                var it = o != null ? JsonUtility.FromJson<Item>(MiniJson.Write(o)) : null;
                return it != null && !string.IsNullOrEmpty(it.name) ? it : null;
            }
            catch (Exception) { return null; }
        }

        /// <summary>Asks the server to reset the Qowm board.</summary>
        public static void ResetQowmBoard()
        {
            // Sent only while live; there is no toast when offline.
            if (Live) Send(M("qowm_reset"));
        }

        /// <summary>A generic client to server message with one string field
        /// (or none). The server's own checks are still the real bound on
        /// them; these only carry the player's intent.</summary>
        public static void SendRaw(string kind, string key = null, string value = null)
        {
            if (!Live) return;
            var m = M(kind);
            // With no key the message carries only its type; value may be null and is written as
            // given.
            if (key != null) m[key] = value;
            Send(m);
        }

        /// <summary>One hit that landed on the duel opponent</summary>
        public static void SendDuelHit(float dmg, bool crit)
        {
            // No Live check; Send drops the message when no socket is open.
            var m = M("duel_hit");
            m["dmg"] = Mathf.Round(dmg * 10f) / 10f;
            m["crit"] = crit;
            Send(m);
        }

        /// <summary>
        /// True when live; otherwise it toasts "sign in" if there is no token, or "not connected
        /// yet" if a token is held, and returns false.
        /// </summary>
        private static bool Need()
        {
            if (Live) return true;
            RealmGame.Toast(Token == null ? "Sign in with an account to play online." : "Not connected to the online world yet.");
            return false;
        }

        /// <summary>both sides of a trade in progress, as the server last sent it</summary>
        public class TradeState
        {
            /// <summary>
            /// mine and myGold are edited locally and sent by OfferChanged. theirs, theirGold and
            /// the four flags are overwritten on every "trade" message.
            /// </summary>
            public string with, withName;
            public readonly List<Item> mine = new List<Item>();
            public readonly List<Item> theirs = new List<Item>();
            public int myGold, theirGold;
            public bool locked, theyLocked, accepted, theyAccepted;
        }

        /// <summary>sends your current offer, items and gold, to the server</summary>
        public static void OfferChanged()
        {
            // Sends the whole offer every time, not a change, so the server's copy always matches
            // mine and myGold.
            if (Trade == null) return;
            var list = new List<object>();
            foreach (var it in Trade.mine)
                list.Add(new MiniJson.RawJson(JsonUtility.ToJson(it)));
            var m = M("trade_offer");
            m["items"] = list;
            m["gold"] = Trade.myGold;
            Send(m);
        }

        public static void LockTrade(bool on)
        {
            var m = M("trade_lock");
            m["on"] = on;
            Send(m);
        }

        public static void AcceptTradeFinal()
        {
            var h = Hero.Instance;
            if (Trade == null || h == null) return;
            // the bag cap and the gold check, BEFORE accepting, so a full
            // bag does not make both sides accept and the swap be refused
            int space = Hero.BagSize - h.bag.Count + Trade.mine.Count;
            // Your own offered items count as freed space. E.g. BagSize 20, 18 in the bag, 2
            // offered gives space 4, so 5 incoming items are refused while 4 are allowed.
            if (Trade.theirs.Count > space) { RealmGame.Toast("Not enough room in your bag for what they're giving."); return; }
            if (Trade.myGold > h.gold)       { RealmGame.Toast("You don't have that much gold.");                    return; }
            // Only this side's acceptance; the swap itself is applied later in TradeDone when
            // "trade_done" arrives.
            Send(M("trade_accept"));
        }

        private void Handle(object msg)
        {
            // Unknown message types match no case and are ignored.
            switch (MiniJson.S(msg, "t"))
            {
                case "_open":
                    // The join carries the token; hero class, level, region, exact position and
                    // look are added only when a hero exists.
                    connecting = false;
                    var h0 = Hero.Instance;
                    var join = M("join");
                    join["token"] = Token;
                    if (h0 != null)
                    {
                        var p = h0.transform.position;
                        join["cls"] = h0.def.id.ToString();
                        join["lvl"] = Combat.CombatLevel;
                        join["region"] = Region(p);
                        join["x"] = p.x;
                        join["y"] = p.y;
                        join["z"] = p.z;
                        join["look"] = Look(h0);
                    }
                    Send(join);
                    break;

                case "_closed":
                {
                    // Remembers whether this connection got past "hello": a live session that
                    // drops retries after 2 s, one that never went live waits 8 s.
                    bool was = Live;
                    Live = false;
                    connecting = false;
                    ws = null;
                    ClearWorld();
                    if (Token == null) break;                       // signed out, no retry
                    // During a kick hold the status keeps its "Removed by a moderator" text.
                    if (Time.unscaledTime >= holdUntil) Status = "Reconnecting…";
                    // after a kick, wait out the hold before reconnecting
                    reconnectAt = Mathf.Max(holdUntil, Time.unscaledTime + (was ? 2 : 8));
                    break;
                }

                case "hello":
                    Live = true;
                    Status = "Online";
                    // Replaces the name from the auth answer with the server's name for this
                    // connection.
                    Me = MiniJson.S(msg, "you");
                    Admin.SetRole(MiniJson.S(msg, "role") ?? "");
                    lastLook = "";                                 // tell everyone what we look like
                    teleported = true;                             // and snap us into place
                    Riddle.Ask();                                  // anything owed from last sitting
                    break;

                case "err":
                    // Every error is toasted; the codes below decide only what happens to the
                    // session afterwards.
                    string code = MiniJson.S(msg, "code");
                    RealmGame.Toast(MiniJson.S(msg, "msg") ?? "The server said no.");
                    if (code == "auth")
                    {
                        // The credentials are kept, and reconnectAt is set so Update runs Auth
                        // again for a new token.
                        Token = null;
                        Status = "Sign in again to play online";
                        reconnectAt = Time.unscaledTime + 1;       // sign in again shortly
                    }
                    // Unlike "auth", the credentials are dropped too, so Update's re-auth
                    // condition can never pass until SignIn is called again.
                    if (code == "elsewhere")
                    {
                        Token = null;                              // stay off until chosen
                        Status = "Signed in somewhere else";
                        user = pass = null;                        // do not fight back into it
                    }
                    if (code == "banned")
                    {
                        Token = null;
                        Status = "Banned from the 3D Realm";
                        user = pass = null;
                        Admin.SetRole("");
                    }
                    // The token is kept, so the coming "_closed" schedules a reconnect no earlier
                    // than holdUntil, 60 seconds from now.
                    if (code == "kicked")
                    {
                        Status = "Removed by a moderator";
                        holdUntil = Time.unscaledTime + 60;     // do not fight back straight away
                    }
                    break;

                case "snap":
                    Snap(msg);
                    break;

                case "pong":
                    NetStats.OnPong(msg);
                    break;

                case "look":
                    // A look for someone not spawned here is ignored; Snap asks for it again when
                    // that player is spawned.
                    if (Others.TryGetValue(MiniJson.S(msg, "user") ?? "", out var rp))
                        rp.ApplyLook(MiniJson.Get(msg, "look"));
                    break;

                case "looks":
                    // several players' appearance at once
                    if (MiniJson.Get(msg, "looks") is Dictionary<string, object> map)
                        foreach (var kv in map)
                            if (Others.TryGetValue(kv.Key, out var r)) r.ApplyLook(kv.Value);
                    break;

                case "gone":
                {
                    // Removes the avatar at once instead of waiting for Snap's two-second grace
                    // period.
                    var name = MiniJson.S(msg, "user") ?? "";
                    if (Others.TryGetValue(name, out var r))
                    {
                        Destroy(r.gameObject);
                        Others.Remove(name);
                    }
                    break;
                }

                case "say":
                {
                    // Other players get a bubble and, unless hidden or sent with "w", a chat line;
                    // your own message only gets the self bubble.
                    var user = MiniJson.S(msg, "user");
                    var text = MiniJson.S(msg, "text");
                    if (user != null && Others.TryGetValue(user, out var r)) r.Bubble(text);
                    else if (user == Me) RealmHUD.SelfBubble(text);     // your own words are
                                                                        // not otherwise seen
                    if (user != Me) // your own words: the bubble above is all there is
                    {
                        // "w" means "body language": show the bubble, skip the log.
                        // And a player you hid never gets to talk in the local chat.
                        if (Social.IsHidden(user ?? "") || MiniJson.N(msg, "w", 0) != 0) break;
                        // The line is stamped with the local receive time in Unix milliseconds,
                        // not a server time.
                        RealmNet.World.Add(new RealmNet.ChatLine
                        {
                            user = user,
                            name = MiniJson.S(msg, "name") + "  · nearby",
                            text = text,
                            ch = "say",
                            at = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                        });
                    }
                    break;
                }

                case "emote":
                {
                    // Emotes only change a bubble above someone else's avatar; nothing goes to the
                    // chat log here.
                    var user = MiniJson.S(msg, "user");
                    // Unity's GUI has no emoji glyph: `:)` did nothing at all
                    // (the bubble is empty), so give the bubble the same little
                    // icon the chat log already shows for the emote it hides
                    if (Others.TryGetValue(user ?? "", out var r))
                        r.Bubble("*" + RealmGame.EmoteIcon(MiniJson.S(msg, "e") ?? "") + "*");
                    break;
                }

                case "fx":
                    // The effect point gets y at 0 because OnCast sends only x and z.
                    if (Others.TryGetValue(MiniJson.S(msg, "user") ?? "", out var r2))
                        r2.ShowCast((int)MiniJson.N(msg, "k", 0), new Vector3(
                            (float)MiniJson.N(msg, "x", 0), 0, (float)MiniJson.N(msg, "z", 0)));
                    break;

                case "party":
                    PartyMsg(msg);
                    break;

                case "party_inv":
                    // A party invite waits 60 seconds, while trade and duel requests wait 30;
                    // AddPrompt replaces a repeat from the same sender.
                    AddPrompt("party", MiniJson.S(msg, "from"), MiniJson.S(msg, "name"), 60);
                    RealmAudio.Play(Sfx.Click, 1, 0.05f);
                    break;

                case "party_say":
                    // Party chat includes your own lines, marked mine, because the server echoes
                    // them back.
                    RealmNet.World.Add(new RealmNet.ChatLine
                    {
                        user = MiniJson.S(msg, "user"),
                        name = MiniJson.S(msg, "name") + "  · party",
                        text = MiniJson.S(msg, "text"),
                        ch = "party",
                        mine = MiniJson.S(msg, "user") == Me,
                        at = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                    });
                    break;

                case "trade_req":
                    AddPrompt("trade", MiniJson.S(msg, "from"), MiniJson.S(msg, "name"), 30);
                    RealmAudio.Play(Sfx.Click, 1, 0.05f);
                    break;

                case "trade":
                    TradeMsg(msg);
                    break;

                case "duel_req":
                    AddPrompt("duel", MiniJson.S(msg, "from"), MiniJson.S(msg, "name"), 30);
                    RealmAudio.Play(Sfx.Click, 1, 0.05f);
                    break;

                case "duel_start":
                    Duels.OnStart(msg);
                    break;

                case "party_kill":
                {
                    // A kill reported by the server is fed into the local quest, slayer, contract
                    // and Qowm tracking, so a party member's kill counts here. "boss" counts only
                    // if it is the boolean true.
                    var type = (EnemyType)MiniJson.N(msg, "type", 0);
                    bool boss = MiniJson.Get(msg, "boss") is bool b && b;
                    QuestLog.OnKill(type);
                    Slayer.OnPartyKill(type, boss);
                    Contracts.OnKill(type);
                    Qowm.OnRemoteKill(MiniJson.S(msg, "id"));
                    if (boss)
                        RealmGame.Toast(MiniJson.S(msg, "name") + "'s kill counts for the whole Qowm.",
                            UIKit.Accent2);
                    break;
                }

                case "mob_tag":                            // somebody's hit claims this one
                    Qowm.OnTag(msg);
                    break;

                // ---------------------------------------- the riddle tablet
                case "riddle":
                case "riddle_new":
                    // Both types share one handler; the flag tells Riddle whether this riddle is
                    // new.
                    Riddle.OnRiddle(msg, MiniJson.S(msg, "t") == "riddle_new");
                    break;
                case "riddle_res":
                    Riddle.OnResult(msg);
                    break;
                case "riddle_won":
                    Riddle.OnWon(msg);
                    break;

                case "mob_hit":                            // someone's swing, live
                    Qowm.OnRemoteHit(msg);
                    break;

                case "qowm_board":
                    Qowm.OnBoard(msg);
                    break;

                case "boss_board":
                    BossBoard.OnBoard(msg);
                    break;

                // ---------------------------------------- shared ground loot

                case "ground_id":                          // your own drop, now with its shared id
                {
                    // Links your local drop to its server id, so later "ground_ok" and
                    // "ground_gone" messages can find it through LootDrop.ByGround.
                    var ld = LootDrop.ByLocal(MiniJson.S(msg, "lid"));
                    if (ld != null) ld.groundId = MiniJson.S(msg, "id");
                    break;
                }
                case "ground_new":
                {
                    // A shared drop is spawned only when its item parses and has a name; it lands
                    // at the given x and z with y 0, and "s" is passed through as sent.
                    var it = ItemOf(msg);
                    if (it != null)
                        LootDrop.SpawnShared(MiniJson.S(msg, "id"), new Vector3(
                            (float)MiniJson.N(msg, "x", 0), 0, (float)MiniJson.N(msg, "z", 0)),
                            it, (float)MiniJson.N(msg, "s", 0));
                    break;
                }
                case "ground_ok":                          // the claim went through: it's yours
                {
                    // The server's item replaces any local copy. With no pickup for this id, one
                    // is spawned quietly at the hero, then marked granted before TryPickup.
                    var it = ItemOf(msg);
                    var h = Hero.Instance;
                    var pickup = LootDrop.ByGround(MiniJson.S(msg, "id"));
                    if (it == null || h == null) break;
                    if (pickup == null)
                        pickup = LootDrop.SpawnItem(h.transform.position, it, quiet: true);
                    pickup.item = it;                      // the authoritative roll wins
                    pickup.granted = true;
                    h.TryPickup(pickup);
                    break;
                }
                case "ground_gone":                        // someone else got to it first
                {
                    // The "took it first" toast shows only when this client was taking the drop
                    // and the server names who did; the drop is destroyed either way.
                    var ld = LootDrop.ByGround(MiniJson.S(msg, "id"));
                    if (ld == null) break;
                    if (ld.taking && !string.IsNullOrEmpty(MiniJson.S(msg, "by")))
                        RealmGame.Toast(MiniJson.S(msg, "by") + " took it first.");
                    Destroy(ld.gameObject);
                    break;
                }
                case "boss_down":
                    BossBoard.OnDown(msg);
                    break;
                case "duel_hp":
                    Duels.OnHp(msg);
                    break;
                case "duel_end":
                    Duels.OnEnd(msg);
                    break;

                case "trade_done":
                    TradeDone(msg);
                    break;

                case "trade_end":
                    // The toast appears only if a trade was open, using "why" or else "ended";
                    // Trade is cleared in every case.
                    if (Trade != null) RealmGame.Toast("Trade " + (MiniJson.S(msg, "why") ?? "ended") + ".");
                    Trade = null;
                    break;
            }
        }

        /// <summary>
        /// Ignores requests with no sender or from hidden players. A repeat of the same kind from
        /// the same sender replaces the old prompt, restarting its timer rather than stacking, and
        /// the display name falls back to the sender's username.
        /// </summary>
        private static void AddPrompt(string kind, string from, string name, float secs)
        {
            if (from == null || Social.IsHidden(from)) return;
            Prompts.RemoveAll(p => p.kind == kind && p.from == from);
            Prompts.Add(new Prompt { kind = kind, from = from, name = name ?? from,
                until = Time.time + secs });
        }

        // ---------------------------------------------------------- world

        private void Snap(object msg)
        {
            // "n" is the online count. Each "p" entry is an array of at least 12 values: user,
            // display name, class, x, y, z, then the values passed to Push. Shorter or non-array
            // entries are skipped.
            Players = (int)MiniJson.N(msg, "n", 0);
            var present = new HashSet<string>();
            // players spawned by this snapshot, whose looks are asked for
            var freshen = new List<object>();

            foreach (var entry in MiniJson.L(msg, "p"))
            {
                if (!(entry is List<object> p) || p.Count < 12) continue;
                string user = p[0] as string;
                if (user == null || user == Me) continue;
                present.Add(user);

                // An unknown or missing class name falls back to SandKnight.
                if (!Enum.TryParse(p[2] as string, out HeroClass cls)) cls = HeroClass.SandKnight;
                // A null entry or a destroyed avatar counts as absent, since Unity's == null is
                // true for destroyed objects, so it is respawned.
                bool justNow = !Others.TryGetValue(user, out var r) || r == null;
                if (!justNow && r.cls != cls)
                {
                    // walked off a boundary in another role: easier to
                    // respawn than to swap a body's skin in place
                    Destroy(r.gameObject);
                    Others.Remove(user);
                    justNow = true;
                }
                if (justNow)
                {
                    // The display name falls back to the username when field 1 is not a string.
                    r = RemotePlayer.Spawn(user, p[1] as string ?? user, cls,
                        new Vector3(D(p[3]), D(p[4]), D(p[5])));
                    Others[user] = r;
                    freshen.Add(user);
                }

                // Every present player, new or old, gets the snapshot's position, yaw and the
                // other fields. D turns any non-number into 0.
                r.Push(new Vector3(D(p[3]), D(p[4]), D(p[5])), D(p[6]),
                    (int)D(p[7]), p[8] as string ?? "", D(p[9]), (int)D(p[10]));
            }

            // All avatars spawned by this snapshot are named in one "looks" request; the answer
            // comes back as a "looks" message.
            if (freshen.Count > 0)
            {
                var m = M("looks");
                m["users"] = freshen;
                Send(m);
            }

            // Avatars missing from this snapshot are removed only once more than 2 seconds have
            // passed since their lastSeen, so a single skipped snapshot does not make them flicker
            // out.
            var gone = new List<string>();
            foreach (var kv in Others)
                if (!present.Contains(kv.Key) && Time.time - kv.Value.lastSeen > 2f)
                    gone.Add(kv.Key);
            foreach (var u in gone)
            {
                if (Others[u] != null) Destroy(Others[u].gameObject);
                Others.Remove(u);
            }
        }

        /// <summary>
        /// Parsed JSON numbers arrive as double; anything else, including null, becomes 0.
        /// </summary>
        private static float D(object o) => o is double d ? (float)d : 0;

        // ---------------------------------------------------------- party & trade

        private void PartyMsg(object msg)
        {
            // A change of leader clears the Qowm board held for the old party.
            string newLeader = MiniJson.S(msg, "leader");
            if (newLeader != PartyLeader) Qowm.Board.Clear();   // the ladder was somebody else's
            PartyLeader = newLeader;
            // Remembers whether a party existed before, so the join toast fires only on the step
            // from solo to party.
            bool before = Party.Count > 1;
            Party.Clear();
            foreach (var m in MiniJson.L(msg, "members"))
                Party.Add(new Member
                {
                    user = MiniJson.S(m, "user"),
                    name = MiniJson.S(m, "name"),
                    cls = MiniJson.S(m, "cls"),
                    lvl = (int)MiniJson.N(m, "lvl", 0),
                    hp = (float)MiniJson.N(m, "hp", 1),
                    on = MiniJson.B(m, "on"),
                    region = MiniJson.S(m, "region"),
                    pos = new Vector3((float)MiniJson.N(m, "x", 0), 0, (float)MiniJson.N(m, "z", 0))
                });
            // A roster without a leader means no party, so it is emptied even if members were
            // listed.
            if (PartyLeader == null) Party.Clear();

            var note = MiniJson.S(msg, "note");
            // A server note takes priority over the join hint. Nameplates are then re-flagged
            // through IsPartyMember for every visible avatar.
            if (note != null) RealmGame.Toast(note, UIKit.Accent2);
            else if (!before && Party.Count > 1)
                RealmGame.Toast("You're in a party. Party chat: /p message", UIKit.Accent2);

            // colour nameplates by party connection
            foreach (var kv in Others) kv.Value.inParty = IsPartyMember(kv.Key);
        }

        /// <summary>
        /// Parses the "items" list of a trade side; entries that throw or have no name are skipped,
        /// e.g. three entries with one unnamed give two items.
        /// </summary>
        private static List<Item> Items(object offer)
        {
            var list = new List<Item>();
            foreach (var o in MiniJson.L(offer, "items"))
            {
                try
                {
                    var it = JsonUtility.FromJson<Item>(MiniJson.Write(o));
                    if (it != null && !string.IsNullOrEmpty(it.name)) list.Add(it);
                }
                catch (Exception) { /* malformed item, skip it */ }
            }
            return list;
        }

        private void TradeMsg(object msg)
        {
            // A new TradeState, with an empty own offer, starts when there is no trade or the
            // partner changed. The partner's name comes from their avatar if one is visible, else
            // the username.
            var with = MiniJson.S(msg, "with");
            if (Trade == null || Trade.with != with)
            {
                Trade = new TradeState
                {
                    with = with,
                    withName = Others.TryGetValue(with ?? "", out var o) ? o.displayName : with
                };
                // Once a trade is open, every pending trade prompt is dropped, not only the one
                // from this partner.
                Prompts.RemoveAll(p => p.kind == "trade");
            }

            // The partner's side carries both their items and their gold; the four state flags are
            // replaced as the server sent them.
            var theirs = MiniJson.Get(msg, "theirs");
            Trade.theirs.Clear();
            Trade.theirs.AddRange(Items(theirs));
            Trade.theirGold = (int)MiniJson.N(theirs, "gold", 0);
            Trade.locked = MiniJson.B(msg, "locked");
            Trade.theyLocked = MiniJson.B(msg, "theyLocked");
            Trade.accepted = MiniJson.B(msg, "accepted");
            Trade.theyAccepted = MiniJson.B(msg, "theyAccepted");
        }

        private void TradeDone(object msg)
        {
            // Trade is cleared before the hero check, so the trade ends locally even when there is
            // no hero to update.
            var h = Hero.Instance;
            var t = Trade;
            Trade = null;
            if (h == null || t == null) return;

            // Your offered items leave the bag, and the gold given is taken off but never below
            // zero.
            foreach (var i in t.mine) h.bag.Remove(i);
            var give = MiniJson.Get(msg, "give");
            h.gold = Mathf.Max(0, h.gold - (int)MiniJson.N(give, "gold", 0));

            var get = MiniJson.Get(msg, "get");
            var got = Items(get);
            // Received items are added while the bag has room; AcceptTradeFinal checked that space
            // before accepting.
            foreach (var i in got) if (h.bag.Count < Hero.BagSize) h.bag.Add(i);
            int gold = (int)MiniJson.N(get, "gold", 0);
            h.gold += gold;

            RealmAudio.Play(Sfx.Coin, 1, 0.05f);
            // E.g. 1 item and 2500 gold reads "you got 1 item and 2,500 gold"; the gold part is
            // left out when none was received.
            RealmHUD.Banner("Trade complete", "With " + t.withName + ": you got " + got.Count + " item"
                + (got.Count == 1 ? "" : "s") + (gold > 0 ? $" and {gold:N0} gold" : ""), UIKit.Accent2);
            // The bag and gold just changed, so a save is requested.
            RealmGame.SaveSoon();
        }
    }
}

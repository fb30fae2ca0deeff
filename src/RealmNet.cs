/*
 * Runs the game's online layer from one persistent object. At startup it probes for a reachable
 * server. Then, each frame while the player is signed in and online play is enabled, it starts
 * timed polls for the world feed, presence, whispers and mail. Replies fill shared static
 * collections (World, QowmChat, Threads, Online) and bump the unread counters that the UI reads.
 * Chat, whispers, reports, mail and staff actions run as coroutines on the single Instance, so
 * Ensure must have run before any of them is sent. Switching account wipes that state and zeroes
 * the sequence cursors. Staff gifts that arrive by mail are queued until a hero exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Realm
{
    /// <summary>
    /// Everything online, in one place: world chat, guild chat, whispers + inbox, who’s around,
    /// and moderation.
    /// </summary>
    public class RealmNet : MonoBehaviour
    {
        public const string DefaultUrl = "https://realm-server.example";
        public const string FallbackUrl = "https://realm-backup.example";
        /// <summary>
        /// Base address that Url falls back to when there is neither a -realmServer argument nor a
        /// saved url pref. PickServer replaces it with the first host that answers, so requests
        /// made before that check finishes go to the default.
        /// </summary>
        static string active = DefaultUrl;

        /// -realmServer points the .exe at another place (ours is for testing).
        /// The smoke tests never touch the live world chat.
        public static bool Enabled
        {
            // The pref defaults to 1, so a fresh install is online. A test run forces false
            // whatever the pref says. The setter saves straight away.
            get => !TestRun && PlayerPrefs.GetInt("realm.net.on", 1) == 1;
            set { PlayerPrefs.SetInt("realm.net.on", value ? 1 : 0); PlayerPrefs.Save(); }
        }

        static bool TestRun
        {
            get
            {
                var args = Environment.GetCommandLineArgs();
                // True only when one of the four test flags is present and -realmServer is absent,
                // so a test that is given an explicit server still goes online.
                return Array.Exists(args, x => x == "-realmSmokeTest" || x == "-realmShots"
                                            || x == "-realmPerf" || x == "-realmBossTest")
                       && Array.IndexOf(args, "-realmServer") < 0;
            }
        }

        public static string Url
        {
            get
            {
                string[] a = Environment.GetCommandLineArgs();
                int i = Array.IndexOf(a, "-realmServer");
                // The command-line value wins, then the saved pref, then the probed host. A
                // -realmServer given as the last argument is ignored because there is no value
                // after it. A trailing slash is trimmed because every path starts with "/", e.g.
                // "host/" + "/api/health" would double it.
                return (i >= 0 && i + 1 < a.Length ? a[i + 1] : PlayerPrefs.GetString("realm.net.url", active))
                    .TrimEnd('/');
            }
        }

        public static RealmNet Instance { get; private set; }

        /// <summary>
        /// Global counters for the UI. They are zeroed on every account change, and OpenThread
        /// subtracts a thread's own count from UnreadWhispers.
        /// </summary>
        public static int UnreadQowm, UnreadWorld, UnreadWhispers;
        /// <summary>
        /// Connected is set by any successful Post and cleared only when no HTTP response came
        /// back. FeedMissing is set when the feed route returns 404 and cleared on the next good
        /// feed reply.
        /// </summary>
        public static bool Connected, FeedMissing;

        /// <summary>
        /// Idempotent. The first call builds a GameObject that survives scene loads, starts the
        /// server probe, and brings up Social and RealmOnline.
        /// </summary>
        public static void Ensure()
        {
            if (Instance != null) return;
            var go = new GameObject("Realm Net");
            DontDestroyOnLoad(go);
            Instance = go.AddComponent<RealmNet>();
            Instance.StartCoroutine(PickServer());
            Social.Load();
            RealmOnline.Ensure();
        }

        static IEnumerator PickServer()
        {
            // Probes the default host, then the fallback, with 6 s each, and stops at the first
            // success. If both fail, active keeps its current value. This probes the constants,
            // not Url, so a command-line or pref override is not checked here.
            foreach (string u in new[] { DefaultUrl, FallbackUrl })
            {
                using var req = UnityWebRequest.Get(u + "/api/health");
                req.timeout = 6;
                yield return req.SendWebRequest();
                if (req.result == UnityWebRequest.Result.Success)
                {
                    active = u;
                    Debug.Log("[Realm] server: " + u);
                    break;
                }
            }
        }

        /// <summary>
        /// ch holds the channel ("world", "notice", "clan" or "system"). mine marks the player's
        /// own lines and pm marks whisper lines. at is Unix milliseconds.
        /// </summary>
        [Serializable] public class ChatLine { public string user, name, text, ch, role; public long at; public int seq; public bool mine, pm; }
        [Serializable] public class Person { public string user, name, where; }
        /// <summary>
        /// One whisper conversation, stored in Threads under the other player's lowercase id.
        /// loaded records that its server history has already been requested.
        /// </summary>
        public class Thread { public string user, name; public int unread; public readonly List<ChatLine> lines = new List<ChatLine>(); public bool loaded; }

        /// <summary>
        /// Holds world lines, notices and local system lines. The feed poll keeps it to the newest
        /// 200.
        /// </summary>
        public static readonly List<ChatLine> World = new List<ChatLine>();
        public static readonly List<ChatLine> QowmChat = new List<ChatLine>();
        public static readonly Dictionary<string, Thread> Threads = new Dictionary<string, Thread>();
        public static readonly List<Person> Online = new List<Person>();
        public static string Status = "Offline";
        /// <summary>
        /// Unix ms cut-off: notices, boss events and whispers from presence or the whisper poll
        /// that are older than this are not announced or added.
        /// </summary>
        long sessionStart = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        /// <summary>
        /// Starts as "-", which no real state equals, so the first Update always runs the reset
        /// branch.
        /// </summary>
        string lastMe = "-";

        /// <summary>
        /// Null for guests and signed-out players. Otherwise it is lowercased so it compares equal
        /// to server user ids and Threads keys.
        /// </summary>
        public static string Me => !Accounts.SignedIn || Accounts.IsGuest ? null : Accounts.Current.ToLowerInvariant();
        public static string MyName => Me == null ? "Guest" : Accounts.Current;
        public static bool CanPost => Me != null && RealmOnline.Token != null;

        void Update()
        {
            // Null when signed out, "" for a guest, otherwise the id. Signing out and signing in
            // as a guest therefore each count as a change.
            string me = Accounts.SignedIn ? (Me ?? "") : null;
            if (me != lastMe)
            {
                lastMe = me;
                // Account switch: drops every list, queued gift, counter and cursor, so the next
                // polls refetch from seq 0 for the new account.
                World.Clear(); Threads.Clear(); Online.Clear(); QowmChat.Clear(); UnreadQowm = 0;
                gifts.Clear();
                UnreadWorld = UnreadWhispers = 0; worldSeq = pmSeq = presSeq = 0;
                // Set 5 s before now so messages that landed just before the switch still pass the
                // cut-off.
                sessionStart = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 5000;
                Social.Load();
            }
            // Polls stop while disabled or signed out. Status is set to Offline only once, and
            // returning here also holds queued gifts back.
            if (!Enabled || !Accounts.SignedIn) { if (Connected) { Connected = false; Status = "Offline"; } return; }
            TakeGifts();
            float t = Time.unscaledTime;
            // Timers run on unscaled time, so a paused game (timeScale 0) keeps polling. The feed
            // runs every 2 s even for guests. The other polls need CanPost and run every 6 s, 3 s
            // and 4 s. The next run is scheduled from the start of this one, and setting nextFeed
            // to 0 forces a feed poll on the next frame.
            if (t >= nextFeed) { nextFeed = t + 2f; StartCoroutine(PollFeed()); }
            if (CanPost && t >= nextPresence) { nextPresence = t + 6f; StartCoroutine(PollPresence()); }
            if (CanPost && t >= nextDm) { nextDm = t + 3f; StartCoroutine(PollWhispers()); }
            if (CanPost && t >= nextMail) { nextMail = t + 4f; StartCoroutine(PollMail()); }
        }

        /// <summary>
        /// Highest seq seen on each stream, sent as "since" so the server returns only newer items.
        /// </summary>
        int worldSeq, pmSeq, presSeq;
        float nextFeed, nextPresence, nextDm, nextMail;

        /// <summary>
        /// Sends a JSON POST and calls ok with the body on success. On failure, fail gets the HTTP
        /// code (0 when no response arrived) and the server's "error" text, or Unity's error when
        /// there is none.
        /// </summary>
        static IEnumerator Post(string path, string json, Action<string> ok, Action<long, string> fail = null)
        {
            using var req = new UnityWebRequest(Url + path, "POST");
            req.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/json");
            if (RealmOnline.Token != null) req.SetRequestHeader("Authorization", "Bearer " + RealmOnline.Token);
            req.timeout = 8;
            yield return req.SendWebRequest();
            if (req.result == UnityWebRequest.Result.Success) { Connected = true; ok?.Invoke(req.downloadHandler.text); }
            else
            {
                // Only a missing response marks the client disconnected. An HTTP error status
                // leaves Connected and Status as they were.
                if (req.responseCode == 0) { Connected = false; Status = "Can't reach the Realm server"; }
                string err = null;
                // Wrapped so that an error body that is not JSON cannot throw inside the
                // coroutine.
                try { err = MiniJson.S(MiniJson.Parse(req.downloadHandler?.text), "error"); } catch { }
                fail?.Invoke(req.responseCode, err ?? req.error);
            }
        }

        /// <summary>
        /// Unlike Post there is no failure callback, and it does not touch Connected: a failed GET
        /// is simply dropped.
        /// </summary>
        static IEnumerator Get(string path, Action<string> ok)
        {
            using var req = UnityWebRequest.Get(Url + path);
            if (RealmOnline.Token != null) req.SetRequestHeader("Authorization", "Bearer " + RealmOnline.Token);
            req.timeout = 8;
            yield return req.SendWebRequest();
            if (req.result == UnityWebRequest.Result.Success) ok?.Invoke(req.downloadHandler.text);
        }

        /// <summary>
        /// Shapes for JsonUtility. Field names must match the JSON keys exactly, and absent keys
        /// come back as null or 0.
        /// </summary>
        [Serializable] class WireChat { public string user, name, text, ch, role; public long at; public int seq; public string[] to; }
        [Serializable] class FeedWire { public WireChat[] chat; public int seq, online; }
        [Serializable] class PresWire { public Person[] online; public WireChat[] pms; public int seq; }
        [Serializable] class DmData { public string text; }
        [Serializable] class DmWire { public int seq; public string from, name, to, kind; public long at; public DmData data; }
        [Serializable] class DmResp { public DmWire[] items; public int seq; }
        [Serializable] class MailData { public string text, leader, leaderName, item; public string[] members; public int n, gold; }
        [Serializable] class MailWire { public string kind, from, name; public long at; public MailData data; }
        [Serializable] class MailBox { public MailWire[] items; }
        [Serializable] class HistItem { public string from, text; public long at; }
        [Serializable] class HistResp { public HistItem[] items; }

        /// <summary>
        /// Builds a JSON string literal by hand. Null becomes "". Backslashes are escaped first so
        /// the ones added for quotes aren't doubled again, so a"b becomes "a\"b". Line breaks
        /// become spaces.
        /// </summary>
        static string Q(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", " ").Replace("\r", " ") + "\"";

        IEnumerator PollFeed()
        {
            // Guests poll as "guest" so they can still read world chat.
            string who = "{\"user\":" + Q(Me ?? "guest") + ",\"since\":" + worldSeq + "}";
            yield return Post("/api/realm/chat/feed", who, text =>
            {
                FeedMissing = false;
                var r = JsonUtility.FromJson<FeedWire>(text);
                if (r?.chat != null)
                    foreach (var l in r.chat)
                    {
                        // Lines at or below the cursor are skipped, so a late or overlapping reply
                        // cannot add them twice. Hidden users are dropped.
                        if (l.seq <= worldSeq || Social.IsHidden(l.user)) continue;
                        // For a whisper the player sent, the thread is the first recipient (or the
                        // sender when "to" is empty); for one received, it is the sender.
                        if (l.ch == "pm") AddWhisper(l.user == Me ? (l.to != null && l.to.Length > 0 ? l.to[0] : l.user) : l.user, l.name, l.text, l.at, l.user == Me);
                        else if (l.ch == "clan") { QowmChat.Add(new ChatLine { user = l.user, name = l.name, text = l.text, ch = "clan", at = l.at, seq = l.seq, mine = l.user == Me }); if (l.user != Me) UnreadQowm++; }
                        else if (l.ch == "world") { World.Add(new ChatLine { user = l.user, name = l.name, text = l.text, ch = "world", role = l.role, at = l.at, seq = l.seq, mine = l.user == Me }); if (l.user != Me) UnreadWorld++; }
                        else if (l.ch == "notice") { World.Add(new ChatLine { user = l.user, name = "Notice  ·  " + l.name, text = l.text, ch = "notice", role = l.role, at = l.at, seq = l.seq }); if (l.at >= sessionStart) { RealmHUD.Banner("Notice", l.text, UIKit.Accent2); UnreadWorld++; } }
                        // An admin summoned the world boss for everyone; it only comes to a player
                        // who has a hero in the world.
                        else if (l.ch == "event" && l.text == "worldboss" && l.at >= sessionStart && Hero.Instance != null)
                        { WorldBoss.Summon(); SystemLine(l.name + " summoned Al-Ghoul of the Dunes for everyone."); }
                    }
                // The cursor moves to the server's seq even when every line was filtered out. Max
                // keeps a late, older reply from moving it back. After this the oldest world lines
                // are dropped down to 200.
                if (r != null) worldSeq = Mathf.Max(worldSeq, r.seq);
                while (World.Count > 200) World.RemoveAt(0);
                Status = "Online";
            }, (code, err) =>
            {
                // An older server doesn’t know this route; say so plainly instead of just going quiet.
                if (code == 404) { FeedMissing = true; Status = "World chat needs the server update"; }
            });
        }

        IEnumerator PollPresence()
        {
            var body = Me != null
                ? "{\"user\":" + Q(Me) + ",\"name\":" + Q(MyName) + ",\"where\":\"realm\",\"since\":" + presSeq + "}"
                : "{\"since\":0}";
            yield return Post("/api/presence", body, text =>
            {
                var r = JsonUtility.FromJson<PresWire>(text);
                if (r == null) return;
                // The list is replaced on each reply, not merged. Blocked players are left out
                // here, while messages are filtered with IsHidden.
                Online.Clear();
                if (r.online != null) foreach (var p in r.online) if (!Social.IsBlocked(p.user)) Online.Add(p);
                if (r.pms != null)
                    foreach (var l in r.pms)
                        if (l.at >= sessionStart && !Social.IsHidden(l.user))
                            AddWhisper(l.user, l.name, l.text, l.at, false);
                // Same cursor rule as the feed: only ever moves forward.
                presSeq = Mathf.Max(presSeq, r.seq);
            });
        }

        /// Whispers normally arrive on the presence heartbeat; this is a steadier lane for
        /// them, in case a heartbeat is the one thing that dropped.
        IEnumerator PollWhispers()
        {
            // Whispers may come in here, in presence and in the feed. AddWhisper's duplicate check
            // keeps the same message from showing more than once.
            string body = "{\"user\":" + Q(Me) + ",\"since\":" + pmSeq + "}";
            yield return Post("/api/msg/poll", body, text =>
            {
                var r = JsonUtility.FromJson<DmResp>(text);
                if (r == null) return;
                if (r.items != null)
                    foreach (var n in r.items)
                        if (n.kind == "dm" && n.data != null && n.at >= sessionStart && !Social.IsHidden(n.from))
                            AddWhisper(n.from, n.name, n.data.text, n.at, false);
                pmSeq = Mathf.Max(pmSeq, r.seq);
            });
        }

        static void AddWhisper(string user, string name, string text, long at, bool mine)
        {
            if (string.IsNullOrEmpty(user)) return;
            // The thread is created on first contact and named by the display name, or by the id
            // when no name came.
            if (!Threads.TryGetValue(user, out var th)) Threads[user] = th = new Thread { user = user, name = string.IsNullOrEmpty(name) ? user : name };
            // Only incoming messages rename the thread, so a local echo (which passes the id as
            // name) can't overwrite a real display name.
            if (!mine && !string.IsNullOrEmpty(name)) th.name = name;
            // Duplicates are the same text in the same direction less than 4000 ms apart. For
            // example, "hi" at 10 000 and again at 12 500 is added once; at 14 000 it is added
            // again.
            foreach (var c in th.lines) if (c.text == text && c.mine == mine && Math.Abs(c.at - at) < 4000) return;
            th.lines.Add(new ChatLine { user = mine ? Me : user, name = mine ? MyName : th.name, text = text, at = at, mine = mine, pm = true });
            // Only incoming lines raise the thread's and the global unread count and play the
            // click.
            if (!mine) { th.unread++; UnreadWhispers++; RealmAudio.Play(Sfx.Click, 1f, 0.05f); }
        }

        /// Says whatever is in the chat box. Commands echo as signs or do what the web game does; the
        /// rest goes to the world room. Returns why it was refused, or null when it went through.
        public static string SendWorld(string text)
        {
            // Blank input yields null, and the method returns null too: nothing is sent and no
            // refusal is shown.
            text = Clean(text, 160);
            if (text == null) return null;
            // Commands run before the sign-in check, so guests can use the ones that don't check
            // rights themselves.
            if (text.StartsWith("/")) return Command(text);
            if (Me == null) return "Sign in with an account to chat. Guests can read.";
            if (!CanPost) return RealmOnline.Status == "Online" ? "Still connecting to the 3D Realm…" : "Not connected: " + RealmOnline.Status;
            // This call happens before the Enabled check, so it still runs when online chat is
            // turned off; only the world-room POST below is skipped.
            RealmOnline.Say(text, true);
            if (!Enabled) return "Online chat is turned off in Settings.";
            // There is no local echo: success forces a feed poll so the line arrives through the
            // feed, and failure adds a system line to World.
            Instance.StartCoroutine(Post("/api/realm/chat",
                "{\"user\":" + Q(Me) + ",\"name\":" + Q(MyName) + ",\"text\":" + Q(text) + ",\"ch\":\"world\"}",
                _ => Instance.nextFeed = 0f, (code, err) => World.Add(new ChatLine { name = "Realm", text = code == 0 ? "Not sent: can't reach the server." : "Not sent (" + err + ").", ch = "system", mine = false })));
            return null;
        }

        /// <summary>
        /// Names routed to StaffCommand, which does its own rights check.
        /// </summary>
        static readonly string[] StaffCommands = { "ban", "unban", "mute", "unmute", "kick", "give", "addgold", "mod", "unmod", "notice", "worldboss", "staff" };

        static string Command(string text)
        {
            // Splits at the first space, and only the command word is lowercased: "/W Bob hi"
            // gives p "/w" and rest "Bob hi".
            int gap = text.IndexOf(' ');
            string p = (gap < 0 ? text : text.Substring(0, gap)).ToLowerInvariant();
            string rest = gap < 0 ? "" : text.Substring(gap + 1).Trim();
            switch (p)
            {
                case "/p": case "/party":
                    if (rest.Length == 0) return "Party chat: /p message";
                    RealmOnline.PartySay(rest); return null;
                case "/inv": case "/invite":
                    if (rest.Length == 0) return "Invite to your party: /invite name";
                    RealmOnline.InviteParty(rest); return null;
                case "/trade":
                    if (rest.Length == 0) return "Trade with a player next to you: /trade name";
                    RealmOnline.RequestTrade(rest); return null;
                case "/leave": RealmOnline.LeaveParty(); return null;
                case "/s": case "/say":
                    if (rest.Length == 0) return "Talk to the players around you: /s message";
                    RealmOnline.Say(rest, false); return null;
                case "/dance": case "/cheer": case "/bow": case "/wave":
                    // The emote is the command without the slash plus "s": "/wave" sends "waves".
                    RealmOnline.Emote(p.Substring(1) + "s"); return null;
                case "/w":
                    int gap2 = rest.IndexOf(' ');
                    // "/w bob hello there" calls Whisper("bob", "hello there"). With no second
                    // space, the usage text is returned.
                    return gap2 < 0 ? "Whisper: /w name message" : Whisper(rest.Substring(0, gap2), rest.Substring(gap2 + 1));
                case "/help":
                    SystemLine("Commands: /p party chat, /invite name, /trade name, /leave, /s nearby, /w name message, /wave");
                    if (Admin.IsStaff) SystemLine("Moderator: /ban name, /unban name, /mute name, /unmute name, /kick name, /give name item amount, /addgold name amount");
                    if (Admin.Role == "admin") SystemLine("Admin: /mod name, /unmod name, /notice message, /worldboss, /staff");
                    if (Admin.Unlocked) SystemLine("Owner (this PC): /god, /onehit, /nocd, /heal, /gold amount, /max, /tp place, /summon");
                    return null;
                default:
                    // Staff names are tried first, then owner commands on an unlocked PC.
                    // OwnerCommand returns "?" for names it doesn't know, and those fall through
                    // to the usage line.
                    string cmd = p.Substring(1);
                    if (Array.IndexOf(StaffCommands, cmd) >= 0) return StaffCommand(cmd, rest);
                    if (Admin.Unlocked)
                    {
                        string owner = OwnerCommand(cmd, rest);
                        if (owner != "?") return owner;
                    }
                    return "Commands: /p party chat, /invite name, /trade name, /leave, /s nearby, /w name message, /wave, /help";
            }
        }

        /// Shown to just this player — the chat feed is a record of what the world said, and a line
        /// about one teleport or one cooldown doesn’t belong in it.
        public static void SystemLine(string text) => World.Add(new ChatLine { name = "Realm", text = text, ch = "system", at = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });

        /// <summary>
        /// Turns a staff command into the admin request body and returns a refusal or null.
        /// "notice" sends the whole argument as text, "worldboss" and "staff" send no target, and
        /// every other action needs a target name.
        /// </summary>
        static string StaffCommand(string act, string arg)
        {
            if (!Admin.IsStaff) return "Only moderators and admins can use that.";
            if (!CanPost) return "Sign in online first.";
            string[] rest = arg.Length > 0 ? arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            var body = new Dictionary<string, object> { ["action"] = act };
            if (act == "notice") body["text"] = arg;
            else if (act != "worldboss" && act != "staff")
            {
                if (rest.Length == 0) return "Who? /" + act + " name";
                body["target"] = rest[0];
                // The amount is the second word with commas removed, or 0 when it is missing or
                // not a number: "bob 1,500" gives 1500.
                if (act == "addgold") body["n"] = rest.Length > 1 && int.TryParse(rest[1].Replace(",", ""), out int v) ? v : 0;
                if (act == "give")
                {
                    int n = 1, last = rest.Length;
                    // The last word is read as the amount only when there are at least three
                    // words. A failed parse leaves n at 0, so the else resets it to 1. The words
                    // between name and amount join with "_": "bob iron ore 5" gives item
                    // "iron_ore" and n 5; "bob potions" gives n 1.
                    if (rest.Length > 2 && int.TryParse(rest[rest.Length - 1], out n)) last--; else n = 1;
                    if (last < 2) return "Give what? /give name item amount (items: gold, potions, cvt, a mount or a material)";
                    body["item"] = string.Join("_", rest, 1, last - 1);
                    body["n"] = n;
                }
            }
            AdminAction(body);
            return null;
        }

        /// The Admin window's buttons, as the chat command they stand for: cmd about who, with the
        /// item and the amount where the command takes them. Returns why it was refused, or null.
        public static string Staff(string cmd, string who, object amount = null, object item = null) =>
            StaffCommand(cmd, (who + " " + item + " " + amount).Trim());

        /// Staff actions other than chat commands, for the Admin window’s buttons. `done` is told the
        /// server’s own sentence so the caller can show it in the feed or a status line.
        public static void AdminAction(Dictionary<string, object> body, Action<string> done = null)
        {
            // Needs the running object and a token; otherwise it only adds a system line. On
            // success the server's msg is shown, and a reply carrying "admins" (the staff listing)
            // is rewritten into one line of the four lists. done may receive null. nextFeed is
            // reset so effects such as notices show quickly.
            if (Instance == null || !CanPost) { SystemLine("Sign in online first."); return; }
            Instance.StartCoroutine(Post("/api/r3d/admin", MiniJson.Write(body), text =>
            {
                var r = MiniJson.Parse(text);
                string msg = MiniJson.S(r, "msg");
                if (MiniJson.Get(r, "admins") != null) msg = "Admins: " + List(r, "admins") + "  ·  Moderators: " + List(r, "mods") + "  ·  Banned: " + List(r, "banned") + "  ·  Muted: " + List(r, "muted");
                if (msg != null) SystemLine(msg);
                done?.Invoke(msg);
                Instance.nextFeed = 0f;
            }, (code, err) => SystemLine(code == 0 ? "Not sent: can't reach the server." : "Refused: " + (err ?? "the server said no"))));
        }

        /// <summary>
        /// Returns "none" when the key is missing, not a list, or empty.
        /// </summary>
        static string List(object r, string key) => MiniJson.Get(r, key) is List<object> l && l.Count > 0 ? string.Join(", ", l) : "none";

        /// <summary>
        /// Needs a hero in the world. The argument is parsed with commas removed and is 0 on
        /// failure. "/gold 2,500" adds 2500, while a bare "/gold" adds 100000.
        /// </summary>
        static string OwnerCommand(string cmd, string arg)
        {
            var hero = Hero.Instance;
            if (hero == null) return "Start a hero first.";
            int.TryParse(arg.Replace(",", ""), out int n);
            switch (cmd)
            {
                case "god": Admin.God = !Admin.God; SystemLine("God mode " + (Admin.God ? "on" : "off") + "."); return null;
                case "onehit": Admin.OneHit = !Admin.OneHit; SystemLine("One-hit kills " + (Admin.OneHit ? "on" : "off") + "."); return null;
                case "nocd": Admin.NoCooldowns = !Admin.NoCooldowns; SystemLine("No cooldowns " + (Admin.NoCooldowns ? "on" : "off") + "."); return null;
                case "heal": hero.Health.current = hero.Health.max; hero.mana = hero.MaxMana; SystemLine("Fully healed."); return null;
                case "gold":
                    hero.gold += n > 0 ? n : 100000;
                    RealmAudio.Play(Sfx.Coin, 1f, 0.05f);
                    SystemLine($"Gold: {hero.gold:N0}.");
                    return null;
                case "max": Admin.AddCombat(hero, 99); SystemLine("Combat skills set to 99."); return null;
                case "summon": WorldBoss.Summon(); return null;
                // Teleports to the first place whose name contains the typed text, ignoring case.
                // Text of one letter or none never matches, so all place names are listed instead.
                case "tele": case "tp": case "teleport":
                    string want = arg.ToLowerInvariant();
                    foreach (var p in Admin.Places)
                        if (want.Length > 1 && p.Item1.ToLowerInvariant().Contains(want))
                        { Admin.Teleport(hero, p.Item2(), p.Item1); return null; }
                    var names = new List<string>();
                    foreach (var p in Admin.Places) names.Add(p.Item1);
                    SystemLine("Places: " + string.Join(", ", names));
                    return null;
            }
            return "?";
        }

        /// <summary>
        /// Things staff sent you while you were away, held until a hero is in the world and then
        /// handed over and saved.
        /// </summary>
        static readonly List<(string what, int n, string from)> gifts = new List<(string, int, string)>();

        /// <summary>
        /// Runs every online Update and does nothing until a hero exists and gifts are queued.
        /// Checks go in order, so a mount id is matched before a material of the same id. Gifts the
        /// game doesn't recognise only get a system line, and the whole queue is cleared
        /// afterwards, then a save is scheduled.
        /// </summary>
        static void TakeGifts()
        {
            var hero = Hero.Instance;
            if (hero == null || gifts.Count == 0) return;
            foreach (var g in gifts)
            {
                string what;
                if (g.what == "gold") { hero.gold += g.n; what = g.n.ToString("N0") + " gold"; RealmAudio.Play(Sfx.Coin, 1f, 0.05f); }
                else if (g.what == "potion" || g.what == "potions") { hero.AddPotions(g.n); what = g.n + " potions"; }
                else if (g.what == "cvt" || g.what == "tokens") { RoyalSouq.Credit(g.n, "Gift from " + g.from); what = g.n + " CVT"; }
                else if (Mounts.Get(g.what) is MountDef md) { Mounts.Grant(md.id); what = md.name; }
                else if (Skills.Get(g.what) is MaterialDef mat) { Skills.Add(mat.id, g.n); what = g.n + " × " + mat.name; }
                else { SystemLine($"{g.from} sent you {g.n} × {g.what}, which this version of the game doesn't know."); continue; }
                RealmHUD.Feed(g.from + " gave you " + what, UIKit.Accent2, null);
                SystemLine(g.from + " gave you " + what + ".");
            }
            gifts.Clear();
            RealmGame.SaveSoon();
        }

        /// <summary>
        /// dataJson is inserted as it is, so it must already be valid JSON. There is no callback,
        /// and nothing happens for guests or before Ensure.
        /// </summary>
        public static void Mail(string to, string kind, string dataJson)
        {
            if (Me == null || Instance == null) return;
            Instance.StartCoroutine(Post("/api/mail/send",
                "{\"to\":" + Q(to) + ",\"from\":" + Q(Me) + ",\"name\":" + Q(MyName)
                + ",\"kind\":" + Q(kind) + ",\"data\":" + dataJson + "}", null));
        }

        IEnumerator PollMail()
        {
            yield return Post("/api/mail/take", "{\"user\":" + Q(Me) + "}", text =>
            {
                // The reply is a bare array, which JsonUtility cannot read at the top level, so it
                // is wrapped as an "items" object.
                var box = JsonUtility.FromJson<MailBox>("{\"items\":" + text + "}");
                if (box?.items == null) return;
                foreach (var m in box.items)
                {
                    // "dm" becomes a whisper (without the sessionStart cut-off the other polls
                    // use), "admin_give" is queued as a gift, and every other kind goes to the
                    // Social inbox.
                    if (m.kind == "dm") { if (m.data != null && !Social.IsHidden(m.from)) AddWhisper(m.from, m.name, m.data.text, m.at, false); }
                    else if (m.kind == "admin_give")
                    {
                        // A gift the staff sent while the player was offline. Held until a hero is
                        // in the world — there may be none yet while the account is still loading.
                        if (m.data != null)
                        {
                            // Gold takes precedence over an item. An item's amount is at least 1,
                            // and the giver's name falls back to their id.
                            if (m.data.gold > 0) gifts.Add(("gold", m.data.gold, m.name ?? m.from));
                            else if (!string.IsNullOrEmpty(m.data.item)) gifts.Add((m.data.item.ToLowerInvariant(), Mathf.Max(1, m.data.n), m.name ?? m.from));
                        }
                    }
                    else Social.Received(new Social.InboxItem
                    {
                        kind = m.kind, from = m.from, name = m.name, at = m.at,
                        text = m.data?.text, leader = m.data?.leader, leaderName = m.data?.leaderName, members = m.data?.members
                    });
                }
            });
        }

        /// <summary>
        /// A local-only line in clan chat; it is never sent.
        /// </summary>
        public static void QowmLine(string name, string text)
        {
            QowmChat.Add(new ChatLine { name = name, text = text, ch = "system", at = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });
        }

        /// <summary>
        /// Sends to every member except the player, tagged with the leader's id as the clan.
        /// Success forces a feed poll so the line comes back through the feed.
        /// </summary>
        public static string SendQowm(string text)
        {
            text = Clean(text, 160);
            if (text == null) return null;
            Social.Qowm q = Social.MyQowm;
            if (q == null) return "You are not in a Qowm.";
            if (!CanPost) return "Sign in with an account to chat.";
            var to = q.members.FindAll(m => m != Me);
            string list = string.Join(",", to.ConvertAll(m => Q(m)));
            Instance.StartCoroutine(Post("/api/realm/chat",
                "{\"user\":" + Q(Me) + ",\"name\":" + Q(MyName) + ",\"text\":" + Q(text)
                + ",\"ch\":\"clan\",\"clan\":" + Q(q.leader) + ",\"to\":[" + list + "]}",
                _ => Instance.nextFeed = 0f,
                (code, err) => QowmLine("Realm", code == 0 ? "Not sent: can't reach the server." : "Not sent (" + err + ").")));
            return null;
        }

        /// <summary>
        /// The target is trimmed and lowercased to match Threads keys. The message is echoed into
        /// the thread before sending so it shows at once; on failure a second own line explains
        /// why. Blank text or an empty name returns null and sends nothing.
        /// </summary>
        public static string Whisper(string to, string text)
        {
            text = Clean(text, 1000);
            to = (to ?? "").Trim().ToLowerInvariant();
            if (text == null || to.Length == 0) return null;
            if (!CanPost) return "Sign in with an account to send whispers.";
            if (to == Me) return "That's you.";
            if (Social.IsBlocked(to)) return "You have blocked this player. Unblock them first.";
            AddWhisper(to, to, text, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), true);
            Instance.StartCoroutine(Post("/api/msg/send",
                "{\"from\":" + Q(Me) + ",\"to\":" + Q(to) + ",\"kind\":\"dm\",\"name\":" + Q(MyName)
                + ",\"data\":{\"text\":" + Q(text) + "}}",
                null,
                (code, err) => AddWhisper(to, to, code == 0 ? "(not delivered: can't reach the server)" : "(not delivered: " + err + ")", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), true)));
            return null;
        }

        /// Asks for the whole history, to one person, so they're then shown in the same order for
        /// both of us — by the time they were sent, not the time they happened to reach each phone.
        public static void LoadHistory(string user)
        {
            // Fetches history once per thread. loaded is set before the request, so repeated opens
            // while it is pending don't request again.
            if (Me == null || !Threads.TryGetValue(user, out var th) || th.loaded) return;
            th.loaded = true;
            Instance.StartCoroutine(Get("/api/msg/history?a=" + UnityWebRequest.EscapeURL(Me) + "&b=" + UnityWebRequest.EscapeURL(user), text =>
            {
                var r = JsonUtility.FromJson<HistResp>(text);
                if (r?.items == null) return;
                var lines = new List<ChatLine>();
                foreach (var i in r.items)
                    lines.Add(new ChatLine { user = i.from, name = i.from == Me ? MyName : th.name, text = i.text, at = i.at, mine = i.from == Me, pm = true });
                // Local lines with no history match (same text within 4 s) are kept, so whispers
                // that arrived during the fetch survive. Everything is then sorted by send time.
                foreach (var mine in th.lines)
                    if (!lines.Exists(o => o.text == mine.text && Math.Abs(o.at - mine.at) < 4000)) lines.Add(mine);
                lines.Sort((a, b) => a.at.CompareTo(b.at));
                th.lines.Clear(); th.lines.AddRange(lines);
            }));
        }

        /// <summary>
        /// Creates the thread if needed, moves its unread count off the global total (never below
        /// 0), then loads its history.
        /// </summary>
        public static void OpenThread(string user, string name)
        {
            user = user.ToLowerInvariant();
            if (!Threads.TryGetValue(user, out var th)) Threads[user] = th = new Thread { user = user, name = name ?? user };
            UnreadWhispers = Mathf.Max(0, UnreadWhispers - th.unread);
            th.unread = 0;
            LoadHistory(user);
        }

        /// <summary>
        /// The report is noted locally whatever the server does. The reason is cut to 300
        /// characters, and a 404 means the server lacks the route.
        /// </summary>
        public static string Report(string about, string reason)
        {
            if (!CanPost) return "Sign in to report a player.";
            Instance.StartCoroutine(Post("/api/realm/report",
                "{\"user\":" + Q(Me) + ",\"about\":" + Q(about) + ",\"text\":" + Q(Clean(reason, 300) ?? "") + "}",
                _ => RealmGame.Toast("Report about " + about + " sent to the moderators."),
                (code, err) => RealmGame.Toast(code == 404 ? "Reports need the server update; noted on this PC." : "Report not sent: can't reach the server.")));
            Social.NoteReport(about, reason);
            return null;
        }

        /// <summary>
        /// Returns null for null or whitespace-only text; otherwise it trims, then cuts to max
        /// characters.
        /// </summary>
        static string Clean(string s, int max)
        {
            if (string.IsNullOrWhiteSpace(s)) return null;
            s = s.Trim();
            return s.Length > max ? s.Substring(0, max) : s;
        }
    }
}

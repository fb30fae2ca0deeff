/*
 * Keeps the player's social state in one static Data object that is written as JSON to social.json
 * under RealmSave.Folder: friends, blocked and muted names, local report lines, an inbox capped at
 * 60 items, pending outgoing friend requests and the current Qowm. Load replaces that object from
 * disk; before it runs, every member works on an empty one. Outgoing actions send mail through
 * RealmNet.Mail and usually add a note to the inbox. Incoming mail goes through Received, which
 * drops blocked senders and then either applies the mail at once or queues it for Accept or
 * Decline. Most changes end with Save, which rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Realm
{
    // Friends, a Qowm (your crew) and the inbox behind them, kept in a local save file;
    // requests and invites travel through the realm's mailboxes.
    public static class Social
    {
        /// <summary>
        /// A single record shape serves every mail kind; any field a kind does not use is simply
        /// left unset.
        /// </summary>
        [Serializable] public class InboxItem
        {
            public string kind;      // friend_req | friend_ok | qowm_inv | qowm_join | qowm_leave | note
            public string from;      // sender username
            public string name;      // sender name
            public string text;      // for notes
            // qowm_inv:
            public string leader;
            public string leaderName;
            public string[] members;
            /// <summary>
            /// Note stamps this with the current UTC time in Unix milliseconds.
            /// </summary>
            public long at;
            /// <summary>
            /// Finished items stay in the inbox; InboxUnread skips them, and Trim removes them only
            /// once they are the oldest.
            /// </summary>
            public bool done;        // accepted / declined / read
        }

        [Serializable] public class Qowm
        {
            public string leader;
            public string leaderName;
            public List<string> members = new List<string>();   // includes the leader
        }

        [Serializable] class Data
        {
            public List<string> friends = new List<string>();
            public Qowm qowm;
            public List<string> blocked = new List<string>();
            public List<string> muted = new List<string>();
            public List<string> reports = new List<string>();
            public List<InboxItem> inbox = new List<InboxItem>();
            /// <summary>
            /// Received accepts a friend_ok only when its sender is listed here, and it removes the
            /// sender when it does.
            /// </summary>
            public List<string> requested = new List<string>();   // friend requests sent, awaiting an answer
        }

        /// <summary>
        /// Starts empty, so every member works before Load swaps in the saved state.
        /// </summary>
        static Data d = new Data();
        static string PathFor => Path.Combine(RealmSave.Folder, "social.json");

        public static IReadOnlyList<string> Friends => d.friends;
        public static IReadOnlyList<InboxItem> Inbox => d.inbox;
        /// <summary>
        /// Returns null when no Qowm is recorded or its leader is empty, so callers test MyQowm
        /// rather than d.qowm.
        /// </summary>
        public static Qowm MyQowm => d.qowm != null && !string.IsNullOrEmpty(d.qowm.leader) ? d.qowm : null;
        public static int InboxUnread
        {
            get
            {
                // Counts only open friend requests and Qowm invites; for example, two open
                // friend_req, one accepted qowm_inv and three notes give 2.
                var n = 0; foreach (var it in d.inbox) if (!it.done && (it.kind == "friend_req" || it.kind == "qowm_inv")) n++;
                return n;
            }
        }

        public static bool IsFriend(string u) => d.friends.Contains(u);
        public static bool IsBlocked(string u) => d.blocked.Contains(u);
        public static bool IsMuted(string u) => d.muted.Contains(u);
        public static bool IsHidden(string u) => IsBlocked(u) || IsMuted(u);

        // ---- boot ------------------------------------------------------------

        public static void Load()
        {
            try
            {
                // A missing file, a null parse result or any read or parse exception leaves a
                // fresh empty Data.
                d = File.Exists(PathFor)
                    ? (JsonUtility.FromJson<Data>(File.ReadAllText(PathFor)) ?? new Data())
                    : new Data();
            }
            catch { d = new Data(); }
            // Later code calls Insert and Contains on these two lists without null checks, so both
            // must exist after loading.
            if (d.inbox == null) d.inbox = new List<InboxItem>();
            if (d.requested == null) d.requested = new List<string>();
        }
        static void Save()
        {
            // The folder is created first so the very first save can succeed; write errors are
            // swallowed and the in-memory state is kept.
            try { Directory.CreateDirectory(RealmSave.Folder); File.WriteAllText(PathFor, JsonUtility.ToJson(d, true)); } catch { }
        }

        // ---- block / report --------------------------------------------------

        static void Toggle(List<string> list, string u)
        {
            // When Remove finds nothing, the name was absent, so it is added; calling this twice
            // restores the list.
            u = u.ToLowerInvariant();
            if (!list.Remove(u)) list.Add(u);
            Save();
        }
        public static void Unfriend(string u) { d.friends.Remove(u.ToLowerInvariant()); Save(); }
        /// <summary>
        /// Unblocking leaves the friend list as it is, so a dropped friend is not restored.
        /// </summary>
        public static void ToggleBlock(string u) { Toggle(d.blocked, u); if (IsBlocked(u)) d.friends.Remove(u.ToLowerInvariant()); Save(); } // blocking drops the friendship
        public static void ToggleMute(string u) { Toggle(d.muted, u); }
        // reports are only recorded locally
        public static void NoteReport(string about, string why)
        {
            // Each report line is the local time to the minute, then the name and the reason.
            d.reports.Add(string.Format("{0:yyyy-MM-dd HH:mm} {1}: {2}", DateTime.Now, about, why));
            Save();
        }

        // ---- friends ---------------------------------------------------------

        static void Note(string text)
        {
            // Notes go to the front, so the inbox runs newest first, and they are marked done so
            // they never count as unread.
            d.inbox.Insert(0, new InboxItem { kind = "note", text = text, at = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), done = true });
            Trim(); Save();
        }
        /// <summary>
        /// Removes items from the end, which are the oldest, until at most 60 remain.
        /// </summary>
        static void Trim() { while (d.inbox.Count > 60) d.inbox.RemoveAt(d.inbox.Count - 1); }

        /// <summary>
        /// Returns an error message for the caller to show, or null on success; it also returns
        /// null without sending mail when the user is already a friend.
        /// </summary>
        public static string RequestFriend(string u, string name)
        {
            u = u.ToLowerInvariant();
            if (!RealmNet.CanPost) return "Sign in with an account to add friends.";
            if (IsFriend(u)) return null;
            RealmNet.Mail(u, "friend_req", "{}");
            // A repeated request still sends mail but keeps a single pending entry.
            if (!d.requested.Contains(u)) d.requested.Add(u);
            Note("Friend request sent to " + (name ?? u) + ".");
            return null;
        }
        /// <summary>
        /// For a friend request, the friend_ok sent here is what the sender's Received needs to add
        /// the friendship on their side.
        /// </summary>
        public static void Accept(InboxItem it)
        {
            it.done = true;
            if (it.kind == "friend_req")
            {
                if (!IsFriend(it.from)) d.friends.Add(it.from);
                RealmNet.Mail(it.from, "friend_ok", "{}");
                RealmGame.Toast("You and " + (it.name ?? it.from) + " are friends.", UIKit.Ok);
            }
            else if (it.kind == "qowm_inv") JoinQowm(it);
            Save();
        }
        public static void Decline(InboxItem it) { it.done = true; Save(); }

        // ---- my Qowm ---------------------------------------------------------

        public static string FoundQowm()
        {
            if (!RealmNet.CanPost) return "Sign in with an account to found a Qowm.";
            if (MyQowm != null) return "You are already in a Qowm.";
            // The founder is both the leader and, for now, the only member.
            d.qowm = new Qowm { leader = RealmNet.Me, leaderName = RealmNet.MyName, members = new List<string> { RealmNet.Me } };
            Save();
            RealmHUD.Banner("Qowm founded", "Qowm " + RealmNet.MyName + ": invite your people from the People tab", UIKit.Accent2);
            return null;
        }
        /// <summary>
        /// Builds the invite payload by hand; leader a, name A and members a and b give
        /// {"leader":"a","leaderName":"A","members":["a","b"]}.
        /// </summary>
        static string QowmJson(Qowm q) =>
            "{\"leader\":\"" + q.leader + "\",\"leaderName\":\"" + q.leaderName + "\",\"members\":["
            + string.Join(",", q.members.ConvertAll(m => "\"" + m + "\"")) + "]}";
        public static string InviteQowm(string u)
        {
            var q = MyQowm; if (q == null) return "Found or join a Qowm first.";
            u = u.ToLowerInvariant();
            // Only current membership is checked; the invitee does not need to be a friend.
            if (q.members.Contains(u)) return "Already in your Qowm.";
            RealmNet.Mail(u, "qowm_inv", QowmJson(q));
            Note("Qowm invite sent to " + u + ".");
            return null;
        }
        /// <summary>
        /// The current Qowm is left first, so its members get qowm_leave. This method does not
        /// save; Accept saves after calling it.
        /// </summary>
        static void JoinQowm(InboxItem it)
        {
            if (MyQowm != null) LeaveQowm();
            var members = new List<string>(it.members ?? new string[0]);
            if (!members.Contains(RealmNet.Me)) members.Add(RealmNet.Me);
            d.qowm = new Qowm { leader = it.leader, leaderName = it.leaderName, members = members };
            foreach (var m in members) if (m != RealmNet.Me) RealmNet.Mail(m, "qowm_join", "{}");
            RealmHUD.Banner("Qowm", "You joined Qowm " + it.leaderName, UIKit.Accent2);
        }
        public static void LeaveQowm()
        {
            var q = MyQowm; if (q == null) return;
            // Every member other than the player is told, and the local record is cleared no
            // matter what those calls do.
            foreach (var m in q.members) if (m != RealmNet.Me) RealmNet.Mail(m, "qowm_leave", "{}");
            d.qowm = null;
            Save();
        }

        // ---- arrivals --------------------------------------------------------

        public static void Received(InboxItem it)
        {
            // This check runs before the switch, so nothing from a blocked sender is stored,
            // played or shown.
            if (IsBlocked(it.from)) return;                    // nothing from them reaches you at all
            switch (it.kind)
            {
                case "friend_ok":
                    // Remove both checks for a pending request and uses it up, so a second
                    // friend_ok from the same sender is ignored.
                    if (it.from == null || !d.requested.Remove(it.from.ToLowerInvariant())) return;   // only answers to our own requests
                    if (!IsFriend(it.from)) d.friends.Add(it.from);
                    Note((it.name ?? it.from) + " accepted your friend request.");
                    RealmGame.Toast((it.name ?? it.from) + " is now your friend.", UIKit.Ok);
                    break;
                case "qowm_join":
                    // The membership check keeps a repeated join from adding the same name twice.
                    if (MyQowm != null && !MyQowm.members.Contains(it.from)) { MyQowm.members.Add(it.from); RealmNet.QowmLine("Qowm", (it.name ?? it.from) + " joined the Qowm."); }
                    break;
                case "qowm_leave":
                    if (MyQowm != null && MyQowm.members.Remove(it.from)) RealmNet.QowmLine("Qowm", (it.name ?? it.from) + " left the Qowm.");
                    break;
                case "friend_req":
                    // A request from an existing friend is dropped without being stored.
                    if (IsFriend(it.from)) return;
                    d.inbox.Insert(0, it); RealmAudio.Play(Sfx.Click, 1f, .05f);
                    break;
                case "qowm_inv":
                    d.inbox.Insert(0, it); RealmAudio.Play(Sfx.Click, 1f, .05f);
                    break;
                // Any other kind is stored already done, so it is shown but needs no answer.
                default: it.done = true; d.inbox.Insert(0, it); break;
            }
            // Trimming after the insert keeps the cap of 60 even when mail arrives quickly.
            Trim(); Save();
        }
    }
}

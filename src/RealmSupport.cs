/*
 * Talks to the Realm server over HTTP for account recovery, remote sign-in, player reports,
 * support tickets and the profanity word list, and applies riddle messages that arrive over the
 * live connection. Every HTTP call here starts Post as a coroutine on RealmNet's instance, and
 * Post hands the status code and body to a callback. Err turns any failure into one player-facing
 * string. Ticket state lives in the static Tickets list and TicketsNote, which are reloaded after
 * each successful new ticket or reply. Riddle keeps the question, deadline, winners and the
 * player's own result in static fields that its On methods overwrite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

namespace Realm
{
    public static class RealmSupport
    {
        public static readonly string[] ReportCategories =
        {
            "harassment", "abusive language", "hate speech", "threats", "spam",
            "scamming", "exploiting", "cheating", "impersonation", "inappropriate username", "other"
        };
        public static readonly string[] TicketCategories =
            { "account", "bug", "lost items", "gameplay", "payment", "other" };

        // Your support tickets, with the conversation so far
        [Serializable] public class Msg { public string by; public string text; public long at; public bool staff; }
        [Serializable] public class Ticket
        {
            public string @ref; public string category; public string subject;
            public string status; public long at; public long updated;
            public List<Msg> messages = new List<Msg>();
        }
        public static readonly List<Ticket> Tickets = new List<Ticket>();
        public static string TicketsNote = "";

        // Profanity: a few built-in words, replaced by the server's list once it arrives
        static readonly List<string> Words = new List<string> { "fuck", "shit", "bitch", "bastard", "asshole", "dick", "crap", "damn", "piss" };
        static Regex pattern;
        static bool fetched;

        /// <summary>
        /// Calls Ensure before returning the instance, so a coroutine can start even when nothing
        /// else has created the network host yet.
        /// </summary>
        static MonoBehaviour Runner { get { RealmNet.Ensure(); return RealmNet.Instance; } }

        /// <summary>
        /// Calls done exactly once, when the request ends, with the status code and body text; a
        /// request that got no response reports code 0, which Err relies on. Forgot, Reset,
        /// RemoteSignIn and the filter fetch pass signed as false, and a signed call adds the
        /// bearer header only when a token exists.
        /// </summary>
        static IEnumerator Post(string path, string json, Action<long, string> done, bool signed = true)
        {
            using (var req = new UnityWebRequest(RealmNet.Url + path, "POST"))
            {
                req.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(json));
                req.downloadHandler = new DownloadHandlerBuffer();
                req.SetRequestHeader("Content-Type", "application/json");
                if (signed && RealmOnline.Token != null) req.SetRequestHeader("Authorization", "Bearer " + RealmOnline.Token);
                req.timeout = 12;
                yield return req.SendWebRequest();
                // The callback runs inside the using block, so the body text is read before the
                // request is disposed.
                done(req.responseCode, req.downloadHandler != null ? req.downloadHandler.text : null);
            }
        }
        /// <summary>
        /// Returns the server's "error" field when it has one, and otherwise the caller's fallback
        /// text.
        /// </summary>
        static string Err(long code, string text, string fallback)
        {
            if (code == 0) return "Can't reach the Realm server.";
            return MiniJson.S(MiniJson.Parse(text), "error") ?? fallback;
        }
        static string J(Dictionary<string, object> d) { return MiniJson.Write(d); }

        // Recover the account - the server e-mails you a code
        public static void Forgot(string user, Action<string> done)
        {
            // A 200 gives the server's "msg" or a default hint, and anything else goes through
            // Err, so done gets a string on both success and failure.
            Runner.StartCoroutine(Post("/api/r3d/forgot", J(new Dictionary<string, object> { { "user", user } }),
                (c, t) => done(c == 200 ? (MiniJson.S(MiniJson.Parse(t), "msg") ?? "Check your e-mail for a code.")
                                        : Err(c, t, "Couldn't ask for a code.")), false));
        }
        public static void Reset(string user, string code, string pass, Action<string> done)
        {
            // done gets null on success and an error string otherwise.
            Runner.StartCoroutine(Post("/api/r3d/reset",
                J(new Dictionary<string, object> { { "user", user }, { "code", code }, { "pass", pass } }),
                (c, t) => done(c == 200 ? null : Err(c, t, "Couldn't reset the password.")), false));
        }
        // Let another device sign in to this account without claiming it
        public static void RemoteSignIn(string user, string pass, Action<string> done)
        {
            // Success needs both a 200 and a "token" in the body; a 200 without a token still
            // falls through to Err.
            Runner.StartCoroutine(Post("/api/r3d/auth",
                J(new Dictionary<string, object> { { "user", user }, { "pass", pass }, { "noclaim", true } }),
                (c, t) => done(c == 200 && MiniJson.S(MiniJson.Parse(t), "token") != null ? null : Err(c, t, "Sign-in failed.")), false));
        }

        public static void Report(string about, string category, string text, Action<string> done)
        {
            // A signed-out player gets this message at once, and nothing is stored or sent.
            if (!RealmNet.CanPost) { done("Sign in to report a player."); return; }
            // The local note is written before the post, so it is kept even when the send fails.
            Social.NoteReport(about, text);     // also keep it safe on this device
            // A null text is sent as an empty string, and "where" is the hero's zone, or empty
            // when no hero exists.
            Runner.StartCoroutine(Post("/api/realm/report", J(new Dictionary<string, object>
            {
                { "about", about }, { "category", category }, { "text", text ?? "" },
                { "where", Hero.Instance != null ? RealmGame.ZoneName(Hero.Instance.transform.position) : "" }
            }), (c, t) => done(c == 200 ? (MiniJson.S(MiniJson.Parse(t), "msg") ?? "Report sent.") : Err(c, t, "Report not sent."))));
        }

        public static void RefreshTickets()
        {
            // Without CanPost, Tickets is left as it is and only the note changes.
            if (!RealmNet.CanPost) { TicketsNote = "Sign in with an account to contact Realm support."; return; }
            Runner.StartCoroutine(Post("/api/support/mine", "{}", (c, t) =>
            {
                // On failure the tickets already loaded stay in place, and only the note shows the
                // error.
                if (c != 200) { TicketsNote = Err(c, t, "Couldn't load your requests."); return; }
                // JsonUtility reads the body into Wrap, whose "tickets" array becomes Ticket
                // objects with nested Msg lists.
                var w = JsonUtility.FromJson<Wrap>(t);
                Tickets.Clear();
                // The list is stored in the reverse of the order the server sent.
                if (w?.tickets != null) { Tickets.AddRange(w.tickets); Tickets.Reverse(); }
                TicketsNote = Tickets.Count == 0 ? "No requests yet." : "";
            }));
        }
        /// <summary>
        /// The field name must match the JSON key "tickets", or JsonUtility leaves it null and the
        /// list ends up empty.
        /// </summary>
        [Serializable] class Wrap { public List<Ticket> tickets; }

        /// <summary>
        /// On success, done(null) runs first, and RefreshTickets then replaces Tickets when its own
        /// request returns.
        /// </summary>
        public static void NewTicket(string category, string subject, string text, Action<string> done)
        {
            Runner.StartCoroutine(Post("/api/support/new", J(new Dictionary<string, object>
                { { "category", category }, { "subject", subject }, { "text", text } }),
                (c, t) => { done(c == 200 ? null : Err(c, t, "Couldn't send your request.")); if (c == 200) RefreshTickets(); }));
        }
        public static void Reply(string reference, string text, Action<string> done)
        {
            Runner.StartCoroutine(Post("/api/support/reply", J(new Dictionary<string, object>
                { { "ref", reference }, { "text", text } }),
                (c, t) => { done(c == 200 ? null : Err(c, t, "Couldn't send your reply."));
                            if (c == 200) RefreshTickets(); }));
        }

        // Profanity filter: masks all but the first letter of known words
        public static string Mask(string text)
        {
            // The text comes back unchanged when the filter is off or the text is null or empty.
            if (!RealmSettings.ProfanityFilter || string.IsNullOrEmpty(text)) return text;
            if (!fetched && RealmNet.Enabled)
            {
                // Set before the request goes out, so the server list is asked for at most once
                // per run; after a failed fetch, the built-in words stay.
                fetched = true;
                Runner.StartCoroutine(Post("/api/realm/filter", "{}", (c, t) =>
                {
                    if (c != 200) return;
                    // Only a dictionary with a "profanity" array replaces the words; non-strings
                    // and single letters are dropped.
                    if (MiniJson.Parse(t) is Dictionary<string, object> d && d.TryGetValue("profanity", out var w) && w is List<object> list)
                    {
                        Words.Clear();
                        foreach (var s in list) if (s is string str && str.Length > 1) Words.Add(str);
                        // Clearing the pattern makes the next Mask call rebuild it from the new
                        // words.
                        pattern = null;
                    }
                }, false));
            }
            // An empty server list leaves Words empty, so text then passes through unmasked.
            if (Words.Count == 0) return text;
            if (pattern == null)
                pattern = new Regex(@"\b(" + string.Join("|", Words.ConvertAll(Regex.Escape)) + @")\w*", RegexOptions.IgnoreCase);
            // Keeps the first character as written and stars the rest: "Crappy" becomes "C*****".
            return pattern.Replace(text, m => m.Value[0] + new string('*', m.Value.Length - 1));
        }
    }

    // The riddle: asked by the server, answered here
    public static class Riddle
    {
        public static readonly List<string> Winners = new List<string>();
        public static string Question, Note;
        public static long Ends;
        public static bool Solved;
        public static int[] Prizes = { 250000, 150000, 100000 };

        /// <summary>
        /// A riddle counts as active only while there is a question and the live connection is up.
        /// </summary>
        public static bool Active { get { return Question != null && RealmOnline.Live; } }
        /// <summary>
        /// Ends is in Unix seconds; with Ends 90 seconds ahead this gives 90, and once the deadline
        /// passes it stays at 0.
        /// </summary>
        public static float SecondsLeft { get { return Mathf.Max(0f, Ends - DateTimeOffset.UtcNow.ToUnixTimeSeconds()); } }

        public static void Ask() { if (RealmOnline.Live) RealmOnline.SendRaw("riddle_get", null, null); }
        /// <summary>
        /// Nothing is sent while offline, and blank answers are dropped; other answers are trimmed
        /// first.
        /// </summary>
        public static void Answer(string a) { if (RealmOnline.Live && !string.IsNullOrWhiteSpace(a)) RealmOnline.SendRaw("riddle_answer", "a", a.Trim()); }

        /// <summary>
        /// Overwrites all riddle state from the message, and a missing "q" makes Question null and
        /// Active false. The banner shows and Note clears only when the message is new and the
        /// question text changed.
        /// </summary>
        public static void OnRiddle(object m, bool isNew)
        {
            string q = MiniJson.S(m, "q"); bool changed = q != Question;
            Question = q; Ends = (long)MiniJson.N(m, "ends", 0);
            // Solved is true only when "you" is the boolean true.
            Solved = MiniJson.Get(m, "you") is bool b && b;
            Winners.Clear();
            // Winners that are not strings become empty strings, so the list keeps the server's
            // positions.
            foreach (var w in MiniJson.L(m, "winners")) Winners.Add(w as string ?? "");
            if (isNew && changed)
            {
                Note = null;
                RealmHUD.Banner("A new riddle!", "The first three to answer win gold  ·  ask Bu Rashid in Al Ain, or press the riddle button",
                    new Color(1f, 0.82f, 0.45f));
            }
        }
        public static void OnResult(object m)
        {
            // A correct answer always sets Solved, but gold is added only when the prize is
            // positive and a hero exists.
            bool ok = MiniJson.Get(m, "ok") is bool b && b;
            int place = (int)MiniJson.N(m, "place", 0), prize = (int)MiniJson.N(m, "prize", 0);
            Note = MiniJson.S(m, "msg");
            if (ok) Solved = true;
            if (ok && prize > 0 && Hero.Instance != null)
            {
                Hero.Instance.gold += prize;
                // Replaces the server's message: with place 2 and prize 150000 it reads "Correct!
                // You're number 2: +150,000 gold." in an English locale.
                Note = "Correct! You're number " + place + ": +" + prize.ToString("N0") + " gold.";
                RealmAudio.Play(Sfx.Coin, 1f, 0.05f);
                // Asks the game to save so the added gold is kept.
                RealmGame.SaveSoon();
            }
        }
        public static void OnWon(object m)
        {
            string who = MiniJson.S(m, "name"); int place = (int)MiniJson.N(m, "place", 0);
            // Adds the name only once, so a repeat announcement doesn't duplicate it.
            if (who != null && !Winners.Contains(who)) Winners.Add(who);
            // A missing or zero place leaves out the "(n of 3)" part.
            RealmGame.Toast(who + " solved the riddle" + (place > 0 ? " (" + place + " of 3)" : "") + "!", new Color(1f, 0.82f, 0.45f));
        }
    }
}

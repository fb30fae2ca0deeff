using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    // Between yourself and the mobs you share the zone with.
    //
    // Whoever deals the first blow owns the enemy, so a stranger strolling past
    // can't rob you of your kill. The tag lasts as long as the server says.
    public static class Qowm
    {
        static readonly Dictionary<string, Tag> tags = new Dictionary<string, Tag>();
        struct Tag { public string by; public float until; }

        static bool Live => RealmOnline.Live;

        // ---------- attacker side ----------

        /// <summary>May the local player hit this one? False once somebody else has it.</summary>
        public static bool MayHit(Enemy e)
        {
            // Bosses skip ownership entirely, even if a tag exists for them.
            if (e != null && e.isBoss) return true;             // bosses are free for all
            string owner = TaggedBy(e);
            if (owner == null) return true;
            // The refusal toast is rate-limited to once every 2.5 s so repeated swings don't flood
            // the screen.
            if (Time.time > nextNotice) { nextNotice = Time.time + 2.5f;
                RealmGame.Toast($"{e.displayName} is already under attack by {owner}. Join their Qowm to help.",
                                new Color(1f, .72f, .5f)); }
            return false;
        }

        static readonly Dictionary<string, UnityEngine.Vector2> pending = new Dictionary<string, UnityEngine.Vector2>();
        /// <summary>Who holds the hits on this one right now, if anybody.</summary>
        public static string TaggedBy(Enemy e)
        {
            if (!Live || e == null || e.netId == null) return null;
            // Tags expire locally by time; an expired entry is left in the map but reads as
            // unowned.
            return tags.TryGetValue(e.netId, out var t) && Time.time < t.until ? t.by : null;
        }

        /// <summary>Credit the local player's own hit. Everyone else sees it from
        /// the enemy's own report, so this must not be echoed back as well.</summary>
        public static void OnHit(Enemy e, float dealt)
        {
            // Bosses are off Qowm: nobody owns one, and their hits go to the
            // boss board instead.
            if (!Live || e.netId == null || dealt <= 0) return;
            if (e.isBoss) { BossBoard.Dealt(e, dealt); return; }
            // Hits are held and sent together, once a moment. At full speed a
            // sword was sending one message per swing, which across several
            // players was  enough to lag every one of them at once.
            pending.TryGetValue(e.netId, out var acc);
            // Per enemy, x sums the raw damage and y sums the fraction of max health; the divisor
            // is floored at 1, so 50 damage on a 200 hp enemy adds 0.25.
            pending[e.netId] = acc + new UnityEngine.Vector2(dealt, dealt / UnityEngine.Mathf.Max(1, e.Health.max));
        }
        static float nextSend;
        static float nextNotice;
        public static void Tick()
        {
            // Unscaled time keeps sends going while the game's time scale is slowed or paused.
            if (pending.Count == 0 || Time.unscaledTime < nextSend) return;
            nextSend = Time.unscaledTime + .25f;
            foreach (var kv in pending) RealmOnline.SendMobHit(kv.Key, kv.Value.x, kv.Value.y);
            pending.Clear();
        }
        /// <summary>
        /// Zeroing nextSend makes the next Tick send everything pending at once.
        /// </summary>
        public static void Flush() { nextSend = 0; Tick(); }

        // ---------- incoming ----------

        public static void OnTag(object m)
        {
            string id = MiniJson.S(m, "id");
            if (string.IsNullOrEmpty(id)) return;
            // The tag length "s" is clamped to 1–20 s, so a missing or zero value still gives one
            // second.
            tags[id] = new Tag { by = MiniJson.S(m, "by"), until = Time.time + Mathf.Clamp((float)MiniJson.N(m, "s", 0), 1, 20) };
            // Somebody else's hit on it supersedes one of your own that was still waiting.
            pending.Remove(id);
        }

        public static void OnRemoteHit(object m)
        {
            var e = Find(MiniJson.S(m, "id"));
            // The fraction is clamped to 0–1 before it reaches the enemy.
            if (e != null) e.RemoteHit(Mathf.Clamp01((float)MiniJson.N(m, "frac", 0)));
        }

        /// <summary>The enemy died to somebody else, off screen from you.</summary>
        public static void OnRemoteKill(string id)
        {
            var e = Find(id);
            // A kill is treated as a hit for the whole health fraction.
            if (e != null) e.RemoteHit(1f);
        }

        // ---------- leaderboard ----------

        public class Row { public string user, name; public float dmg; public int kills, bosses; }
        public static readonly List<Row> Board = new List<Row>();
        public static float BoardTotal { get; private set; }

        /// <summary>The standings under your nameplate.</summary>
        public static void OnBoard(object m)
        {
            // Each board message replaces the standings entirely; a missing "rows" leaves an empty
            // board.
            Board.Clear();
            BoardTotal = 0;
            if (MiniJson.Get(m, "rows") is List<object> rows)
                foreach (object r in rows)
                {
                    if (!(r is Dictionary<string, object> d)) continue;
                    var row = new Row { user = MiniJson.S(d, "user"), name = MiniJson.S(d, "name"),
                        dmg = (float)MiniJson.N(d, "dmg", 0), kills = (int)MiniJson.N(d, "kills", 0), bosses = (int)MiniJson.N(d, "bosses", 0) };
                    Board.Add(row);
                    BoardTotal += row.dmg;
                }
            // Highest damage first; the total is summed before sorting, so order doesn't affect
            // it.
            Board.Sort((a, b) => b.dmg.CompareTo(a.dmg));
        }

        public static void Clear() { tags.Clear(); pending.Clear(); Board.Clear(); BoardTotal = 0; }

        static Enemy Find(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            foreach (Enemy e in Enemy.All)
                if (e != null && e.netId == id && !e.Health.Dead) return e;
            return null;
        }
    }
}

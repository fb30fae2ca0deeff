using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// The fight's board, drawn for every fighter alike so all of them can see where they stand: running up as the fight
    /// goes, and standing once the boss falls
    /// </summary>
    public static class BossBoard
    {
        public static string Boss { get; private set; }
        public static bool Final { get; private set; }
        public static float Until { get; private set; }
        public static float TotalDealt { get; private set; }

        /// <summary>
        /// This holds the totals built up since the last send, keyed by the boss's network id, and
        /// is emptied on every send.
        /// </summary>
        static readonly Dictionary<string, Pending> pending = new Dictionary<string, Pending>();
        static float nextSend;

        public static readonly List<Row> Rows = new List<Row>();

        public class Row
        {
            public string user;
            public string name;
            public float dealt;
            public float taken;
        }

        class Pending
        {
            public float dealt;
            public float taken;
            public float frac;
            public string name;
        }

        static bool Live => RealmOnline.Live;

        /// <summary>
        /// Damage this fighter put into a boss themselves, with the share of the boss's health it amounts to
        /// </summary>
        public static void Dealt(Enemy e, float amount)
        {
            // Only boss hits in a live session that carry a network id are counted; zero and
            // negative amounts are dropped.
            if (!Live || e == null || !e.isBoss || e.netId == null || amount <= 0) return;
            var p = Get(e);
            p.dealt += amount;
            // The max health is floored at 1 so a zero or missing maximum never divides by zero.
            p.frac += amount / Mathf.Max(1f, e.Health.max);
        }

        /// <summary>
        /// Harm this fighter took from a boss, every hit, not just the one that fells them
        /// </summary>
        public static void Taken(Enemy e, float amount)
        {
            if (!Live || e == null || !e.isBoss || e.netId == null || amount <= 0) return;
            Get(e).taken += amount;
        }

        static Pending Get(Enemy e)
        {
            // The name is taken on the first hit after each send, and later renames are ignored
            // until the next one.
            if (!pending.TryGetValue(e.netId, out var p)) pending[e.netId] = p = new Pending { name = e.displayName };
            return p;
        }

        /// <summary>
        /// Every quarter of a second at most: a shotgun's pellets alone would otherwise put them all on the wire one frame at a time
        /// </summary>
        public static void Tick()
        {
            if (pending.Count == 0 || Time.unscaledTime < nextSend) return;
            // The deadline is set from unscaled time, so sends still go out while the game is
            // paused or slowed.
            nextSend = Time.unscaledTime + 0.25f;
            // Each boss's totals are sent as an increase since the last send, not as running
            // totals, because the table is cleared right afterwards.
            foreach (var kv in pending) RealmOnline.SendBossHit(kv.Key, kv.Value.name, kv.Value.dealt, kv.Value.taken, kv.Value.frac);
            pending.Clear();
        }

        /// <summary>
        /// Sent at once rather than within the next quarter second
        /// </summary>
        public static void Flush() { nextSend = 0f; Tick(); }

        public static void OnBoard(object m)
        {
            // Each message replaces the whole board rather than merging into it.
            Rows.Clear();
            TotalDealt = 0;
            Boss = MiniJson.S(m, "boss");
            Final = MiniJson.Get(m, "final") is bool f && f;
            // A final board stays up for 20 seconds and a running one for 12, counted from game
            // time, which stops when time is scaled to zero.
            Until = Time.time + (Final ? 20f : 12f);
            if (MiniJson.Get(m, "rows") is System.Collections.Generic.List<object> rs)
            {
                foreach (var o in rs)
                {
                    // Entries that are not objects are skipped, and missing fields read as null or
                    // zero.
                    if (!(o is System.Collections.Generic.Dictionary<string, object> r)) continue;
                    var row = new Row { user = MiniJson.S(r, "user"), name = MiniJson.S(r, "name"), dealt = (float)MiniJson.N(r, "dealt"), taken = (float)MiniJson.N(r, "taken") };
                    Rows.Add(row);
                    TotalDealt += row.dealt;
                }
            }
        }

        public static void OnDown(object m)
        {
            RealmGame.Toast($"{MiniJson.S(m, "boss")} has fallen to {(int)MiniJson.N(m, "fighters")} fighters. Top damage: {MiniJson.S(m, "top")} ({Num.F((float)MiniJson.N(m, "dealt"))}).", UIKit.Accent2);
        }

        public static bool Showing => Rows.Count > 0 && Time.time < Until;

        /// <summary>
        /// This does not clear Final, Until or TotalDealt; while Rows is empty, Showing is false
        /// whatever they hold.
        /// </summary>
        public static void Clear() { pending.Clear(); Rows.Clear(); Boss = null; }
    }
}

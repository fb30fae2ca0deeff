using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    // 1v1. A clean fight between two players, nobody else takes part.
    public static class Duels
    {
        /// <summary>
        /// Active depends only on Opponent, so setting Opponent to null in Clear ends the duel for
        /// every check at once.
        /// </summary>
        public static bool Active => Opponent != null;
        public static string Opponent;
        public static string OpponentName;
        /// <summary>
        /// This is measured in Time.time seconds, and Started compares against it.
        /// </summary>
        public static float StartsAt;
        public static float MyHp;
        public static float MyMax;
        public static float TheirHp;
        public static float TheirMax;
        static string Me => RealmOnline.Me;
        public static void Challenge(string user, string name)
        {
            Hero h = Hero.Instance;
            if (h == null) return;
            if (Active) { RealmGame.Toast("You're already in a duel."); return; }
            // The local max hp travels with the request.
            RealmOnline.SendDuel("duel_req", user, h.MaxHp);
            RealmGame.Toast($"You challenge {name} to a duel.");
        }
        public static void Accept(string from)
        {
            if (Hero.Instance == null) return;
            RealmOnline.SendDuel("duel_ok", from, Hero.Instance.MaxHp);
        }
        public static void Yield()
        {
            if (!Active) return;
            RealmOnline.SendDuel("duel_yield", null, 0);
        }
        public static void OnStart(object msg)
        {
            Opponent     = MiniJson.S(msg, "with");
            OpponentName = MiniJson.S(msg, "name") ?? Opponent;
            // "in" is the countdown in seconds and defaults to 3. For example, with Time.time at
            // 10 and "in" at 3, StartsAt is 13 and the banner reads "fight in 3".
            StartsAt     = Time.time + (float)MiniJson.N(msg, "in", 3);
            // The start message is run through OnHp so it can seed both tallies. If either the hp
            // map or the max map is missing, the fields keep their old values.
            OnHp(msg);
            RealmHUD.Banner("Duel!", $"You against {OpponentName}  ·  fight in {Mathf.CeilToInt(StartsAt-Time.time)}", new Color(1f, .55f, .3f));
            RealmAudio.Play(Sfx.Warning, 1f, .05f);
            SpawnProxy();
        }
        public static void OnHp(object msg)
        {
            // "hp" and "max" are maps keyed by user id, and both must be present before anything
            // changes.
            if (!(MiniJson.Get(msg, "hp") is Dictionary<string, object> hp)) return;
            if (!(MiniJson.Get(msg, "max") is Dictionary<string, object> mx)) return;
            float mine   = N(hp, Me), theirs = N(hp, Opponent);
            // who got hit, and how much, so both of us can see the numbers fly.
            string who = MiniJson.S(msg, "by");
            float dmg  = (float)MiniJson.N(msg, "dmg", 0);
            if (who != null && dmg > 0)
            {
                // When we landed the hit, the number rises over the proxy. Otherwise the opponent
                // hit us, and a reddish number rises over our own hero.
                if (who == Me && proxy != null)
                {
                    Vector3 p = proxy.transform.position + Vector3.up * 2.2f;
                    // Only a bool true counts as a crit; a missing or non-bool value shows white.
                    bool crit = MiniJson.Get(msg, "crit") is bool c0 && c0;
                    Fx.DamageNumber(p, Num.F(dmg), crit ? new Color(1f, .85f, .3f) : Color.white, 1f, Fx.Kind.Text);
                }
                else if (who != Me && Hero.Instance != null)
                {
                    Fx.DamageNumber(Hero.Instance.transform.position + Vector3.up*2.2f, Num.F(dmg), new Color(1f,.45f,.4f), 1f, Fx.Kind.Text);
                }
            }
            MyHp    = mine;
            TheirHp = theirs;
            // The floor of 1 keeps the division in Tick defined: a missing max reads as 0 and
            // becomes 1.
            MyMax   = Mathf.Max(1, N(mx, Me));
            TheirMax= Mathf.Max(1, N(mx, Opponent));
        }
        /// <summary>
        /// Only double values are read, since MiniJson parses every number as a double. A null key
        /// or a missing entry gives 0.
        /// </summary>
        static float N(Dictionary<string, object> d, string k) => k != null && d.TryGetValue(k, out var o) && o is double x ? (float)x : 0;

        public static void OnEnd(object msg)
        {
            string winner = MiniJson.S(msg, "winner");
            string how    = MiniJson.S(msg, "why");
            // An empty winner means a draw. "won" and "time" choose their own wording, and any
            // other reason is shown as a yield.
            bool i_won    = winner == Me;
            RealmHUD.Banner(i_won ? "Victory" : string.IsNullOrEmpty(winner) ? "A draw" : "Defeat",
                i_won ? $"{OpponentName} {(how=="won"?"is beaten":how=="time"?"ran out of time":"yielded")}"
                      : string.IsNullOrEmpty(winner) ? "Time ran out with both standing" : $"{OpponentName} wins the duel",
                i_won ? UIKit.Accent2 : new Color(.75f, .7f, .65f));
            RealmAudio.Play(i_won ? Sfx.RareDrop : Sfx.Hit, 1f, .05f);
            var h = Hero.Instance;
            // A full heal undoes the health that Tick had been driving during the duel.
            if (h != null) h.Health.Heal(h.Health.max, false);
            // Clear runs after the banner because the banner still needs OpponentName.
            Clear();
        }
        public static void Clear()
        {
            OpponentName = null; Opponent = null;
            if (proxy != null) Object.Destroy(proxy.gameObject);
            proxy = null;
        }

        // The other player is stood in for by an ordinary enemy that follows
        // their position. <see cref="Enemy.MakeDuelProxy"/> presents it properly.
        static Enemy proxy;
        static void SpawnProxy()
        {
            // An existing proxy is replaced rather than stacked.
            if (proxy != null) Object.Destroy(proxy.gameObject);
            // If the opponent isn't among the known remote players yet, nothing spawns; Tick keeps
            // retrying until they appear.
            if (!RealmOnline.Others.TryGetValue(Opponent ?? "", out var rp) || rp == null) return;
            // The proxy takes the hero's level, or 1 when there is no hero.
            proxy = Enemy.Spawn(EnemyType.Scorpion, rp.transform.position,
                Hero.Instance != null ? Hero.Instance.level : 1, elite: false);
            proxy.MakeDuelProxy(OpponentName);
        }
        public static void Tick()
        {
            if (!Active) return;
            if (proxy == null && RealmOnline.Others.ContainsKey(Opponent)) SpawnProxy();
            if (proxy != null && RealmOnline.Others.TryGetValue(Opponent, out var rp) && rp != null)
                proxy.transform.position = rp.transform.position;
            // Your health bar follows the duel's count of your hp, worked out
            // as a fraction of your own max.
            var h = Hero.Instance;
            // For example, with max 200, MyHp 30 and MyMax 120, current becomes 200 × 30 / 120 =
            // 50. The floor of 1 keeps the hero from reaching zero through this path.
            if (h != null && MyMax > 0) h.Health.current = Mathf.Max(1, h.Health.max * MyHp / MyMax);
        }
        public static bool Started => Active && Time.time >= StartsAt;
        public static void Hit(float dmg, bool crit)
        {
            // Hits made before the countdown ends are dropped, not queued.
            if (!Started) return;
            RealmOnline.SendDuelHit(dmg, crit);
        }
    }
}

/*
 * Runs every boss fight listed in Cases unattended and logs the outcome. Start plays each case for
 * each class, dodging and then not, by yielding to Fight. Fight rebuilds the hero from a MakeSave
 * save, isolates the boss, places the hero and calls BotStep each frame until one side dies or
 * MaxFight passes. BotStep reads the boss's windup flags and moves the hero out of the marked line
 * or circle through EvadeLine or EvadeCircle; otherwise it attacks and casts. evadeTarget is the
 * one state kept across frames, and the summaries are logged before the application quits.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Realm
{
    // Every dungeon boss once, pack or alone, with and without a good dodge, at sped-up time.
    public class RealmBossTest : MonoBehaviour
    {
        const int RunsPerCase = 1;
        const float TimeScale = 5f;
        /// <summary>
        /// Counted in scaled game time, so at 5x a capped fight takes about 60 real seconds.
        /// </summary>
        const float MaxFight = 300f;
        /// <summary>
        /// Every save starts with this many potions, and the result counts Potions minus what is
        /// left.
        /// </summary>
        const int Potions = 5;

        // spawn: where the boss waits. from: where the hero comes from, so the line-skills point at the boss.
        struct Case { public EnemyType type; public int level; public bool pack; public Vector3 spawn, from; }
        struct Result { public bool win; public float time; public int potions; public float hpLeft; }

        /// <summary>
        /// The spot the bot is running to for the current threat; null when nothing is being
        /// dodged.
        /// </summary>
        Vector3? evadeTarget;

        void Awake()
        {
            // Points saves at a temporary folder before anything loads or writes one.
            RealmSave.Folder = Path.Combine(Application.temporaryCachePath, "boss-test-saves");
        }

        static List<Case> Cases()
        {
            var list = new List<Case>
            {
                new Case { type = EnemyType.HollowKing, level = 4, pack = true, from = Regions.HollowCaveCenter + new Vector3(36f, 0f, 54f) },
                new Case { type = EnemyType.TyrantRex, level = 8, pack = true },
                new Case { type = EnemyType.GardenWyrm, level = 9, pack = true, from = Regions.ParkCenter },
                new Case { type = EnemyType.SerpentKing, level = 10, pack = true },
                new Case { type = EnemyType.Gatekeeper, level = 12, pack = true, from = Regions.TunnelsCenter }
            };
            // Each class dungeon adds its boss at level 13, spawned at its boss point and
            // approached from its start.
            foreach (var d in ClassDungeons.All)
                list.Add(new Case { type = d.boss, level = 13, spawn = d.BossPoint, from = d.Start });
            list.Add(new Case { type = EnemyType.AlGhoul, level = 14, spawn = RealmGame.QuarryCenter + Vector3.forward * 4f });
            return list;
        }

        IEnumerator Start()
        {
            // Waits one frame so the scene's own Start methods have run before testing begins.
            yield return null;
            Time.timeScale = TimeScale;
            var args = System.Environment.GetCommandLineArgs();
            int at = System.Array.IndexOf(args, "-bossOnly");
            // -bossOnly takes a comma-separated list of enum names, such as HollowKing,Gatekeeper;
            // without it every case runs.
            var only = at >= 0 && at + 1 < args.Length ? new HashSet<string>(args[at + 1].Split(',')) : null;
            var summary = new List<string>();
            foreach (var c in Cases())
            {
                if (only != null && !only.Contains(c.type.ToString())) continue;
                foreach (bool dodge in new[] { true, false })
                {
                    int wins = 0, n = 0, potions = 0;
                    float time = 0f;
                    var perClass = new List<string>();
                    foreach (var def in ClassDef.All)
                    {
                        int cw = 0; float ct = 0f, hpl = 0f;
                        for (int run = 0; run < RunsPerCase; run++)
                        {
                            // Fight reports through the callback; default here would read as a
                            // loss at time zero.
                            Result r = default;
                            yield return Fight(def, c, dodge, x => r = x);
                            n++; potions += r.potions; ct += r.time; hpl += r.hpLeft;
                            // Win time sums only wins, while potions and per-class time sum every
                            // run.
                            if (r.win) { wins++; cw++; time += r.time; }
                            Debug.Log(string.Format("[Realm] boss {0} {1} L{2} dodge={3}: {4} in {5:0}s, potions {6}, hp left {7:P0}",
                                c.type, def.name, c.level, dodge, r.win ? "WIN" : "LOSS", r.time, r.potions, r.hpLeft));
                        }
                        perClass.Add(string.Format("{0} {1}/{2} {3:0}s", def.name, cw, RunsPerCase, ct / RunsPerCase));
                    }
                    // Example: 3 wins in 5 runs with win times of 40, 50 and 60 logs win 3/5 and
                    // an average of 50s.
                    summary.Add(string.Format("{0} L{1} {2}: win {3}/{4}, avg win time {5:0}s, potions/fight {6:0.0}  [{7}]",
                        c.type, c.level, dodge ? "dodging" : "not dodging", wins, n, wins > 0 ? time / wins : 0f, (float)potions / n, string.Join(", ", perClass)));
                }
            }
            foreach (var s in summary) Debug.Log("[Realm] BOSS SUMMARY " + s);
            Time.timeScale = 1f;
            // The exit code is 0 whatever the results.
            Application.Quit(0);
        }

        // Puts one class on one level against one boss, alone or with its usual add, at a 5x clock.
        IEnumerator Fight(ClassDef def, Case c, bool dodge, System.Action<Result> done)
        {
            if (Hero.Instance != null) Destroy(Hero.Instance.gameObject);
            // Destroy takes effect at the end of the frame, so this yield lets the old hero go
            // before StartGame builds a new one.
            yield return null;
            RealmGame.Instance.StartGame(def, MakeSave(def, c.level));
            yield return null;
            var hero = Hero.Instance;
            Enemy boss = null;
            // In pack cases every enemy of the boss's type is kept and the last one found is
            // fought; all other enemies are destroyed, and in lone cases every enemy is.
            foreach (var e in Enemy.All.ToArray())
            {
                if (c.pack && e.type == c.type) boss = e;
                else Destroy(e.gameObject);
            }
            yield return null;
            if (!c.pack) boss = Enemy.Spawn(c.type, c.spawn, c.level);
            if (boss == null) { Debug.LogError("[Realm] boss test: no " + c.type); done(default); yield break; }
            var approach = Flat(c.from - boss.transform.position);
            // Puts the hero 10 units from the boss on the side of from, or behind it when from is
            // within 1 unit horizontally.
            hero.Teleport(boss.transform.position + (approach.sqrMagnitude > 1f ? approach.normalized : Vector3.back) * 10f);
            // Cleared so a hold point from the previous fight is not reused.
            evadeTarget = null;
            float t = 0f;
            while (t < MaxFight && !hero.Health.Dead && !boss.Health.Dead)
            {
                BotStep(hero, boss, dodge);
                t += Time.deltaTime;
                yield return null;
            }
            // A win needs the boss dead and the hero alive, so a timeout counts as a loss.
            done(new Result { win = boss.Health.Dead && !hero.Health.Dead, time = t, potions = Potions - hero.potions, hpLeft = hero.Health.Fraction });
        }

        // The best a class would carry here: its own, level-keyed gear at the level's tier, magic so there are affixes.
        static SaveData MakeSave(ClassDef def, int level)
        {
            Combat.SeedFromLevel(def.id, level);
            int tier = Combat.TierFor(level);
            Item G(GearSlot s) { return Combat.Create(tier, s, Rarity.Magic, def.id); }
            // Only shield classes get an offhand; the others save hasOffhand false and a null
            // offhand.
            bool off = Combat.HasShield(def.id);
            // Combat.Xp is cloned, so the save holds its own copy of the array.
            return new SaveData
            {
                heroClass = def.id, level = level, combatXp = (int[])Combat.Xp.Clone(), potions = Potions,
                hasWeapon = true, weapon = G(GearSlot.Weapon), hasArmor = true, armor = G(GearSlot.Body),
                hasHead = true, head = G(GearSlot.Head), hasLegs = true, legs = G(GearSlot.Legs),
                hasOffhand = off, offhand = off ? G(GearSlot.Offhand) : null
            };
        }

        /// <summary>
        /// Groups bosses by the windup flags BotStep reads: wyrm-like ones breathe, gust and drop
        /// embers, while keeper-like ones use the breath and gust flags for a cleave and a spin.
        /// </summary>
        static bool WyrmLike(EnemyType t) { return t == EnemyType.GardenWyrm || t == EnemyType.Saqr || t == EnemyType.StarReader || t == EnemyType.AlGhoul; }
        static bool KeeperLike(EnemyType t) { return t == EnemyType.Gatekeeper || t == EnemyType.SandChampion || t == EnemyType.Faceless; }

        // Moves the hero at an incoming line-skill and holds that spot while it lasts.
        bool EvadeLine(Hero hero, Vector3 hp, Vector3 start, Vector3 dir, float halfWidth, float length)
        {
            if (evadeTarget == null)
            {
                var toHero = hp - start;
                // along is the hero's distance down the line from start, and off is its sideways
                // offset. The danger zone runs from 2 units behind start to 1 past length, widened
                // by the hero's radius plus 0.8.
                float along = Vector3.Dot(toHero, dir);
                var off = toHero - dir * along;
                if (along > -2f && along < length + 1f && off.magnitude < halfWidth + hero.Radius + 0.8f)
                {
                    // Steps away from the line, or to one perpendicular side when standing right
                    // on it.
                    var side = off.sqrMagnitude > 0.01f ? off.normalized : Vector3.Cross(Vector3.up, dir).normalized;
                    // Ends halfWidth + 2.5 from the line: with halfWidth 2.1 and off 1.0, the hero
                    // moves 3.6 sideways.
                    evadeTarget = hp + side * (halfWidth + 2.5f - off.magnitude);
                }
            }
            // Once chosen, the target is held every frame until BotStep clears it after the windup
            // ends.
            if (evadeTarget == null) return false;
            hero.CommandMove(evadeTarget.Value);
            return true;
        }

        // Moves the hero out of a round area and holds that spot.
        bool EvadeCircle(Hero hero, Vector3 hp, Vector3 centre, float radius)
        {
            var off = hp - Flat(centre);
            if (evadeTarget == null)
            {
                // A hero more than 0.6 past the edge stays put. Otherwise it runs outward to
                // radius + hero radius + 2, which is 6.5 from the centre for radius 4 and hero
                // radius 0.5.
                if (off.magnitude > radius + hero.Radius + 0.6f) return false;
                evadeTarget = Flat(centre) + (off.sqrMagnitude > 0.01f ? off.normalized : Vector3.back) * (radius + hero.Radius + 2f);
            }
            hero.CommandMove(evadeTarget.Value);
            return true;
        }

        // The real player path: right-click the boss, keep hitting, drink, and dodge what is telegraphed.
        void BotStep(Hero hero, Enemy boss, bool dodge)
        {
            // Drinks below 35% health before any dodging, so a potion goes down even mid-evade.
            if (hero.Health.Fraction < 0.35f && hero.potions > 0) hero.DrinkPotion();
            var hp = Flat(hero.transform.position);
            var bp = Flat(boss.transform.position);
            if (dodge)
            {
                bool evaded = false;
                // During a roar windup the hero stands still and does nothing else.
                if (boss.RoarWindup) { hero.CommandStop(); return; }
                // Checked in this order, and only the first matching threat is dodged each frame.
                if (boss.StompWindup) evaded = EvadeCircle(hero, hp, bp, Enemy.RexStompRadius);
                else if (boss.ChargeWindup) evaded = EvadeLine(hero, hp, bp, boss.ChargeDirection, 2.6f, 24f);
                else if (boss.Serpent != null && boss.Serpent.BreathWarning) evaded = EvadeLine(hero, hp, Flat(boss.Serpent.BreathStart), boss.Serpent.BreathDirection, 2.1f, SerpentKing.BreathLength);
                else if (WyrmLike(boss.type))
                {
                    if (boss.BreathWindup) evaded = EvadeLine(hero, hp, bp, boss.BreathDirection, 2.1f, Enemy.WyrmBreathLength);
                    else if (boss.GustWindup) evaded = EvadeCircle(hero, hp, bp, Enemy.WyrmGustRadius);
                    else if (boss.EmberWindup)
                        foreach (var ember in boss.Embers)
                            if ((Flat(ember) - hp).magnitude < Enemy.WyrmEmberRadius + hero.Radius + 0.6f) { evaded = EvadeCircle(hero, hp, ember, Enemy.WyrmEmberRadius); break; }
                }
                else if (KeeperLike(boss.type))
                {
                    if (boss.BreathWindup) evaded = EvadeLine(hero, hp, bp, boss.BreathDirection, 3f, Enemy.KeeperCleaveLength);
                    else if (boss.GustWindup) evaded = EvadeCircle(hero, hp, bp, Enemy.KeeperSpinRadius);
                }
                else if (boss.SlamAt != null) evaded = EvadeCircle(hero, hp, boss.SlamAt.Value, 2.6f);
                if (evaded) return;
                // No threat this frame, so the next one gets a fresh target.
                evadeTarget = null;
            }
            // The attack order is repeated each frame, then at most one skill is cast: the first
            // in slot order that passes every check.
            hero.CommandAttack(boss);
            for (int i = 0; i < hero.def.skills.Length; i++)
            {
                var s = hero.def.skills[i];
                if (!Spellbook.Unlocked(hero.def, i) || hero.Cooldowns[i] > 0f || hero.mana < hero.ManaCost(s)) continue;
                // Blink is never used, and Heal waits until health is at or below 60%.
                if (s.kind == SkillKind.Blink || (s.kind == SkillKind.Heal && hero.Health.Fraction > 0.6f)) continue;
                // A melee arc waits until the boss is within the skill's radius plus the boss's
                // radius.
                if (s.kind == SkillKind.MeleeArc && (bp - hp).magnitude > s.radius + boss.Radius) continue;
                hero.UseAbility(i, boss.transform.position);
                return;
            }
        }

        /// <summary>
        /// Drops the height so distances and directions are measured on the ground plane.
        /// </summary>
        static Vector3 Flat(Vector3 v) { v.y = 0f; return v; }
    }
}

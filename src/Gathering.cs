/*
 * Runs timed work cycles, both for gathering at a GatherNode and for crafting a MaterialDef
 * recipe, with the shared state kept in statics so HUD code can read Busy, Label and Fraction
 * without a reference. Start or Cook sets Node or Recipe (clearing the other), equips a tool and
 * calls Begin on the single instance, which Ensure attaches to the RealmGame object on first use.
 * Each frame, Update counts the timer down and interrupts on orders, movement, damage or death.
 * When the timer reaches zero it resolves one attempt, granting items, xp and contract, quest and
 * achievement progress, then restarts the cycle or calls Stop. The same Update also drives
 * per-frame ticks for other systems before the busy check.
 */
using UnityEngine;

namespace Realm
{
    /// Gathering & cooking: stand still and work. Holding one action for
    /// several seconds, succeeding as often as your skill allows. Any order,
    /// movement or injury interrupts.
    ///
    /// One component handles both so the HUD can find it in one place.
    public class Gathering : MonoBehaviour
    {
        /// <summary>
        /// Per-cycle countdown and its full length; Begin sets both to the same value.
        /// </summary>
        float timer, duration;
        /// <summary>
        /// Health baseline for the hurt check; it can be lowered during work but is never raised by
        /// healing.
        /// </summary>
        float startHp;
        /// <summary>
        /// Where work began; movement is measured from here.
        /// </summary>
        Vector3 startPos;
        static GatherTools.Kind tool;
        /// <summary>
        /// Point the tool animation aims at when no node is set: 1.5 ahead of the hero for recipes.
        /// </summary>
        static Vector3 workAt;

        /// <summary>
        /// Set in Awake; Ensure relies on this to find or create the component.
        /// </summary>
        public static Gathering Instance { get; private set; }
        /// The resource being worked on, if mining/fishing/foraging.
        public static GatherNode Node { get; private set; }
        /// The recipe being cooked/smelted, if any.
        public static MaterialDef Recipe { get; private set; }
        /// <summary>
        /// Attempts still to run on the current recipe; each attempt uses one, whether it succeeds
        /// or fails.
        /// </summary>
        public static int CookLeft { get; private set; }

        /// <summary>
        /// Progress from 0 to 1 over a cycle, taken from the remaining timer; it is 0 with no
        /// instance or a zero duration, so the bar shows empty.
        /// </summary>
        public static float Fraction => Instance == null || Instance.duration <= 0 ? 0 :
            1f - Instance.timer / Instance.duration;
        /// <summary>
        /// While working, only one of Node and Recipe is set, because Start and Cook each clear the
        /// other.
        /// </summary>
        public static bool Busy => Node != null || Recipe != null;
        public static string Label
        {
            get
            {
                if (Node != null) return Skills.Names[(int)Node.skill] + "  ·  " + Node.Label;
                if (Recipe != null)
                    return (Recipe.skill == SkillId.Smithing ? "Smelting" : "Cooking") + "  ·  " +
                           Recipe.name + $"  ({CookLeft} left)";
                return "";
            }
        }

        void Awake() => Instance = this;

        static Gathering Ensure()
        {
            // Adding the component runs Awake, which sets Instance, so the return sees it; with no
            // RealmGame yet it returns null and callers give up.
            if (Instance == null && RealmGame.Instance != null)
                RealmGame.Instance.gameObject.AddComponent<Gathering>();
            return Instance;
        }

        /// ----- starting work -----

        public static void Start(GatherNode node)
        {
            var hero = Hero.Instance;
            if (hero == null || node == null) return;
            // A resting node only shows its prompt.
            if (!node.Ready) { RealmGame.Toast(node.Prompt); return; }
            if (Skills.Level(node.skill) < node.MinLevel)
            {
                RealmGame.Toast($"You need {Skills.Names[(int)node.skill]} level {node.MinLevel}");
                return;
            }
            var g = Ensure();
            if (g == null) return;
            Recipe = null;
            Node = node;
            // The tool depends on the skill; workAt keeps the node's position for later ticks.
            tool = GatherTools.For(node.skill);
            workAt = node.Position;
            GatherTools.Equip(hero, tool);
            // Cycle time shrinks by 0.03 s per level, and Begin floors it at 1.1 s: level 20 gives
            // 2.0 s, and level 50 or above gives 1.1 s.
            g.Begin(hero, 2.6f - Skills.Level(node.skill) * 0.03f);
        }

        public static void Cook(MaterialDef recipe, int count = 1)
        {
            var hero = Hero.Instance;
            // CanCook is checked here and again after each attempt, so a batch ends when the
            // ingredients run out.
            if (hero == null || recipe == null || !Skills.CanCook(recipe)) return;
            var g = Ensure();
            if (g == null) return;
            Node = null;
            Recipe = recipe;
            CookLeft = count;
            tool = GatherTools.For(recipe.skill);
            workAt = hero.transform.position + hero.transform.forward * 1.5f;
            GatherTools.Equip(hero, tool);
            // Recipes use a flat 1.6 s cycle whatever the level.
            g.Begin(hero, 1.6f);
        }

        public static void Stop()
        {
            Node = null;
            Recipe = null;
            CookLeft = 0;
            // The timer is left as it is; Busy turns false, so Update returns before touching it.
            GatherTools.Remove();
        }

        void Begin(Hero hero, float time)
        {
            // Timer and duration start equal, so Fraction begins at 0.
            duration = timer = Mathf.Max(1.1f, time);
            startPos = hero.transform.position;
            startHp = hero.Health.current;
        }

        /// ----- working -----

        void Update()
        {
            // These calls run every frame before the busy check, so they keep going while the hero
            // is idle.
            Market.Tick(Time.deltaTime);
            var heroT = Hero.Instance;
            Admin.Tick(heroT);
            PrayerTimes.Tick();
            if (heroT != null)
            {
                // Proximity visits: being within 5 m of the maze heart or 8 m of the Warriors
                // point reports a visit on every such frame.
                if ((heroT.transform.position - ParkBuilder.MazeHeart).magnitude < 5f)
                    QuestLog.OnVisit("maze");
                if ((heroT.transform.position - RealmGame.WarriorsPoint).magnitude < 8f)
                    QuestLog.OnVisit("warriors");
            }
            Achievements.Tick(Time.deltaTime);
            if (!Busy) return;
            var hero = Hero.Instance;
            if (hero == null) return;

            // Interrupt: being given an order, moving, or being hurt. Standing
            // still is the whole point.
            var moved = (hero.transform.position - startPos).WithY(0);
            bool ordered = hero.HasOrders || moved.magnitude > 2.5f;
            // A loss of more than 0.5 below the baseline counts as hurt.
            bool hurt = hero.Health.current < startHp - 0.5f;
            if (hero.Health.Dead || ordered || hurt)
            {
                if (Tutorial.TestRun)
                    Debug.Log($"[Realm] gathering stopped: orders {hero.HasOrders}, " +
                              $"moved {moved.magnitude:0.0} m, hurt {hurt}");
                Stop();
                return;
            }
            // Smaller losses move the baseline down, and healing never raises it: a baseline of
            // 100 with health at 99.7 becomes 99.7.
            startHp = Mathf.Min(startHp, hero.Health.current);
            // The tool animation aims at the node, or at workAt when crafting.
            GatherTools.Tick(hero, Node != null ? Node.Position : workAt, tool);
            timer -= Time.deltaTime;
            if (timer > 0) return;

            // One attempt completes this cycle.
            if (Node != null)
            {
                // Roll returns null when the level no longer covers any yield; stopping then
                // avoids working with a null output.
                var id = Node.Roll();
                var output = id != null ? Skills.Get(id) : null;
                if (output == null) { Stop(); return; }
                // The failure chance depends on the skill and on the rolled output's level.
                if (Random.value < Skills.FailChance(Node.skill, output.level))
                {
                    // A missed attempt on a live mark can catch. Sleight is
                    // the risk people register - it's a man fighting back.
                    if (Node.skill == SkillId.Sleight || Node.skill == SkillId.Freerunning)
                    {
                        // A Sleight failure costs 8% of max health and ends the work; a
                        // Freerunning slip costs 3% and the cycle restarts. Neither is counted in
                        // the failed stat.
                        bool caught = Node.skill == SkillId.Sleight;
                        hero.Health.TakeDamage(hero.Health.max * (caught ? 0.08f : 0.03f), false);
                        // Resetting the baseline after this self-inflicted damage keeps the hurt
                        // check from ending the work on the next frame.
                        startHp = hero.Health.current;
                        Fx.DamageNumber(Node.Position + Vector3.up * 1.8f,
                            caught ? "Caught!" : "Slipped", new Color(1, 0.55f, 0.45f), 0.8f);
                        if (caught)
                        {
                            RealmGame.Toast("The merchant caught your wrist. Lie low a moment.");
                            Stop();
                            return;
                        }
                        timer = duration;
                        return;
                    }
                    GameStats.All.failed++;
                    var miss = Node.skill == SkillId.Fishing ? "It got away" : "Nothing";
                    Fx.DamageNumber(Node.Position + Vector3.up * 1.8f, miss,
                        new Color(0.75f, 0.75f, 0.8f), 0.7f);
                    timer = duration;
                    return;
                }
                // One unit per success; contracts and quests receive the material id.
                Skills.Add(id);
                GameStats.All.gathered++;
                Skills.GainXp(Node.skill, output.xp);
                Achievements.OnMade(Node.skill);
                Contracts.OnGather(id);
                QuestLog.OnGather(id);
                Fx.DamageNumber(Node.Position + Vector3.up * 1.8f, $"+1 {output.name}",
                    new Color(0.6f, 0.95f, 1f), 0.8f);
                FxParticles.Sparkle(Node.Position + Vector3.up * 0.6f, new Color(0.7f, 0.95f, 1f), 8);
                RealmAudio.Play(Sfx.Pickup, Node.Position, 0.5f);
                // Take must follow the award; when it ends the round the node is no longer Ready,
                // and the work stops here.
                Node.Take();
                if (!Node.Ready)
                {
                    RealmGame.Toast("The " + Node.Label.ToLower() + " needs to rest. Try another.");
                    Stop();
                    return;
                }
            }
            else if (Recipe != null)
            {
                // Ingredients are used before the roll, so a failed attempt still costs them; an
                // id repeated in needs takes one unit per repeat.
                foreach (var need in Recipe.needs) Skills.Add(need, -1);
                // On failure the xp is the integer eighth of the recipe's xp, with a floor of 1:
                // xp 20 gives 2, xp 5 gives 1.
                if (Random.value < Skills.FailChance(Recipe.skill, Recipe.level))
                {
                    // Only a fraction of the xp for a failed attempt - you
                    // learn from it but it's not free skilling.
                    Skills.GainXp(Recipe.skill, Mathf.Max(1, Recipe.xp / 8));
                    GameStats.All.failed++;
                    var burn = Recipe.skill == SkillId.Cooking ? "Burnt " + Recipe.name
                             : Recipe.skill == SkillId.Kindling ? "The " + Recipe.name + " went up in smoke"
                             : Recipe.skill == SkillId.Artisanry ? "The " + Recipe.name + " came apart"
                             : Recipe.skill == SkillId.Bowcraft ? "The " + Recipe.name + " snapped"
                             : "The " + Recipe.name + " cracked";
                    Fx.DamageNumber(hero.transform.position + Vector3.up * 2.2f, burn,
                        new Color(0.8f, 0.5f, 0.4f), 0.8f);
                    // A failure uses up an attempt just like a success; the batch ends, and saves,
                    // on zero attempts left or when ingredients run short.
                    CookLeft--;
                    if (CookLeft <= 0 || !Skills.CanCook(Recipe)) { Stop(); RealmGame.SaveSoon(); return; }
                    timer = duration;
                    return;
                }
                // Success adds the product and reports the recipe id to contracts and quests.
                Skills.Add(Recipe.id);
                GameStats.All.crafted++;
                Skills.GainXp(Recipe.skill, Recipe.xp);
                Achievements.OnMade(Recipe.skill);
                Contracts.OnCook(Recipe.id);
                QuestLog.OnGather(Recipe.id);
                Fx.DamageNumber(hero.transform.position + Vector3.up * 2.2f, $"+1 {Recipe.name}",
                    new Color(1f, 0.8f, 0.45f), 0.8f);
                RealmAudio.Play(Sfx.Pickup, hero.transform.position, 0.5f);
                CookLeft--;
                if (CookLeft <= 0 || !Skills.CanCook(Recipe)) { Stop(); RealmGame.SaveSoon(); return; }
            }
            // Successful gathers and unfinished batches restart the full cycle.
            timer = duration;
        }
    }

    /// <summary>
    /// WithY changes a copy, since Vector3 is a struct; the caller's vector is left as it was.
    /// </summary>
    static class VectorExtensions
    {
        /// <summary>The same vector with its height replaced.</summary>
        public static Vector3 WithY(this Vector3 v, float y) { v.y = y; return v; }
    }
}

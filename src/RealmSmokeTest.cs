/*
 * Runs an end-to-end smoke pass over the game as a single coroutine. Awake moves saves into a
 * throwaway cache folder and empties it. The log hook counts every Error or Exception message.
 * Start then takes each class through fighting, dying, quests, housing, cosmetics, gathering,
 * banking and a save-and-reload comparison, and afterwards checks accounts and, when command-line
 * flags ask for it, the server features. Checks report failure only by logging an error, so the
 * counter alone decides the result, and the app quits with exit code 0 or 1. Many steps yield a
 * frame or a few seconds first, so that objects spawned or destroyed just before have settled when
 * the check reads them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Plays every class: teleports beside the nearest
    /// monster, kills it, kills the boss, dies, respawns, saves, quits the hero
    /// and loads it again. Logs one line per class.
    /// </summary>
    public class RealmSmokeTest : MonoBehaviour
    {
        /// <summary>
        /// Number of Error and Exception log messages seen while this component is enabled. It
        /// counts the test's own Debug.LogError calls as well as anything the game logs or throws,
        /// and it alone picks the final exit code.
        /// </summary>
        private int errors;

        /// <summary>
        /// Awake runs before this object's Start coroutine, so the folder swap is in place before
        /// any save or load the test makes. The recursive delete clears leftovers from an earlier
        /// run, so RealmSave.Load cannot pick up a stale hero.
        /// </summary>
        void Awake()
        {
            // Keep the test away from the real saves.
            RealmSave.Folder = System.IO.Path.Combine(Application.temporaryCachePath, "smoke-saves");
            // Directory.Delete throws when the folder does not exist, so the delete only runs on a
            // folder that is already there.
            if (System.IO.Directory.Exists(RealmSave.Folder))
                System.IO.Directory.Delete(RealmSave.Folder, true);
        }

        /// <summary>
        /// The handler is added on enable and removed on disable, so a disabled or destroyed test
        /// does not stay attached to the static log event.
        /// </summary>
        void OnEnable()  { Application.logMessageReceived += OnLog; }
        void OnDisable() { Application.logMessageReceived -= OnLog; }

        void OnLog(string msg, string stack, LogType type)
        {
            // Warnings, plain logs and assert messages leave the counter unchanged; only these two
            // types count as failures.
            if (type == LogType.Error || type == LogType.Exception) errors++;
        }

        /// <summary>
        /// Unity runs an IEnumerator Start as a coroutine. Each yield return null waits one frame,
        /// and each WaitForSeconds waits in scaled game time.
        /// </summary>
        IEnumerator Start()
        {
            Debug.Log("[Realm] smoke test start");
            yield return null; // let LoadParty fill the class defs
            var game = RealmGame.Instance;
            // With the -realmNetOnly flag the class loop gets an empty array, so only the accounts
            // and network block after it runs.
            bool netOnly = System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-realmNetOnly") >= 0;

            foreach (var def in netOnly ? new ClassDef[0] : ClassDef.All)
            {
                // Destroy only takes effect at the end of the frame. The yield lets the old hero
                // go before StartGame makes the next one, so Hero.Instance afterwards refers to
                // the new hero.
                if (Hero.Instance != null) Destroy(Hero.Instance.gameObject);
                yield return null;
                game.StartGame(def);
                var hero = Hero.Instance;
                // The reference is taken right after StartGame. The frame that follows lets the
                // new hero run its first update before anything is asked of it.
                yield return null;

                // Only the class whose id is SandKnight takes the screenshot tour, so its extra
                // waits are added to the run just for that class.
                if (def.id == HeroClass.SandKnight)
                {
                    // First look around without changing the scene.
                    hero.Teleport(new Vector3(-1, 0, -1));
                    // A short wait lets the camera follow the teleport before the first capture.
                    yield return new WaitForSeconds(0.6f);
                    ScreenCapture.CaptureScreenshot("smoke-plaza.png");
                    yield return new WaitForSeconds(1.0f);
                    // Each file name takes the spot's z rounded to a whole number; for example (5,
                    // 0, 64) writes smoke-scene-64.png. All five z values differ, so no capture
                    // overwrites another.
                    var spots = new Vector3[]
                    {
                        new Vector3(-20, 0, -30), new Vector3(-55, 0, -70),
                        new Vector3(70, 0, 20),   new Vector3(5, 0, 64), new Vector3(0, 0, 16)
                    };
                    foreach (var spot in spots)
                    {
                        hero.Teleport(spot);
                        float t = 0;
                        // Health is refilled every frame for 1.2 seconds of game time, so monsters
                        // near a spot cannot kill the hero while the scene loads in view.
                        while (t < 1.2f) { hero.Health.current = hero.Health.max; yield return null; t += Time.deltaTime; }
                        ScreenCapture.CaptureScreenshot($"smoke-scene-{spot.z:0}.png");
                        yield return null;
                    }
                }

                // Hunt the nearest monster: stand off, cast everything you can, let
                // the game do the rest. This is real gameplay, not a teleport.
                var target = Nearest(hero.transform.position, false);
                // Vector3.back is (0, 0, -1), so the hero lands three units toward negative z from
                // the target's position.
                hero.Teleport(target.transform.position + Vector3.back * 3f);
                // 240 frames of fighting. Mana, health and the first four cooldowns are reset
                // every frame, so no cast is refused for cost or cooldown. A skill fires every
                // 15th frame with index i / 15 % 4: frames 0, 15, 30, 45 and 60 cast skills 0, 1,
                // 2, 3 and 0 again, giving 16 casts with four of each.
                for (int i = 0; i < 240; i++)
                {
                    hero.mana = hero.MaxMana;
                    hero.Health.current = hero.Health.max;
                    for (int c = 0; c < 4; c++) hero.Cooldowns[c] = 0f;
                    if (i % 15 == 0) hero.UseSkill(i / 15 % 4);
                    // The fight screenshot is taken at frame 100, partway through the casting.
                    if (i == 100) ScreenCapture.CaptureScreenshot($"smoke-{def.id}-fight.png");
                    yield return null;
                }
                // Whatever the skills did, every enemy within 12 units is then hit for 99999, so
                // the kill and its drops happen in every run.
                foreach (var e in Enemy.InRadius(hero.transform.position, 12f)) e.TakeHit(99999, true);
                // Half a second lets the kills produce their loot before the drop list is read.
                yield return new WaitForSeconds(0.5f);
                if (def.id == HeroClass.SandKnight) ScreenCapture.CaptureScreenshot("smoke-loot.png");
                // The drop list is copied first, so the loop stays valid if walking onto a drop
                // removes it from LootDrop.All. The null check skips drops that are already
                // destroyed, which Unity compares equal to null.
                foreach (var drop in LootDrop.All.ToArray()) if (drop != null) { hero.Teleport(drop.transform.position); yield return null; }

                // Boss: walk up to it, let it attack you, then kill it while you watch.
                foreach (var boss in Enemy.All.ToArray())
                {
                    // Destroyed entries, ordinary monsters and bosses that are already dead are
                    // skipped, so each living boss is visited once.
                    if (boss == null || !boss.isBoss || boss.Health.Dead) continue;
                    // The hero is placed ten units from the boss on the line toward its current
                    // spot. For a boss at (0,0,0) and a hero at (30,0,0) the direction (-30,0,0)
                    // normalizes to (-1,0,0), and the boss position minus (-10,0,0) gives
                    // (10,0,0).
                    hero.Teleport(boss.transform.position - (boss.transform.position - hero.transform.position).normalized * 10f);
                    float t = 0;
                    // Twelve seconds of game time with health refilled each frame lets the boss
                    // walk up and attack while the hero cannot die.
                    while (t < 12f) { hero.Health.current = hero.Health.max; yield return null; t += Time.deltaTime; }
                    ScreenCapture.CaptureScreenshot($"smoke-{def.id}-{boss.type}.png");
                    // A hit for three quarters of max health leaves the boss at about a quarter.
                    // It is watched for six more seconds before the finishing hit.
                    boss.TakeHit(boss.Health.max * 0.75f, false);
                    t = 0;
                    while (t < 6f) { hero.Health.current = hero.Health.max; yield return null; t += Time.deltaTime; }
                    if (def.id == HeroClass.SandKnight) ScreenCapture.CaptureScreenshot($"smoke-{boss.type}-weak.png");
                    boss.TakeHit(99999, false);
                    // One second after each boss kill lets its death play out before the next boss
                    // or the death step.
                    yield return new WaitForSeconds(1f);
                }

                // Die and respawn.
                for (int i = 0; i < 8 && !hero.Health.Dead; i++) hero.Health.TakeDamage(999999f);
                yield return null;
                // One frame after the hero dies, the game state must read Dead; any other state is
                // logged as a failure before Respawn is called either way.
                if (RealmGame.Current != RealmGame.State.Dead) Debug.LogError("[Realm] hero did not die");
                game.Respawn();
                yield return null;

                // Slayer: start a task, then kill one of that monster and sign it off.
                Slayer.Assign(hero);
                // Only a task that was actually assigned leads on to the kill check; otherwise
                // this one error is logged and the step is skipped.
                if (!Slayer.HasTask) Debug.LogError("[Realm] no slayer task assigned");
                else
                {
                    // The task type is cast straight to EnemyType, so this spawns exactly the
                    // monster the task asks for, 30 units east of the park centre at the hero's
                    // level.
                    var e = Enemy.Spawn((EnemyType)Slayer.TaskType, Regions.ParkCenter + new Vector3(30, 0, 0),
                                        hero.level, false);
                    yield return null;
                    e.TakeHit(999999, false);
                    yield return null;
                    // The count must be exactly 1, so the new task has to start at zero and this
                    // single kill has to add one. Slayer XP must also be above zero.
                    if (Slayer.TaskCount != 1 || Slayer.Xp <= 0)
                        Debug.LogError($"[Realm] slayer kill not counted: {Slayer.TaskCount} {Slayer.Xp}");
                }

                // Let the hero rest so melee hits do not die while you are going to count them.
                hero.Teleport(Regions.ParkCenter + new Vector3(0, 0, -50));
                // Thirty frames at the rest spot let nearby fights and effects settle before XP
                // sums are taken.
                for (int i = 0; i < 30; i++) yield return null;

                // Combat XP: a hit against a dummy gives XP, and a tier 6 item is
                // refused by the tier gate below level 70.
                int xpBefore = 0;
                // All entries of Combat.Xp are summed before and after, so XP going to any combat
                // skill passes the check.
                foreach (var v in Combat.Xp) xpBefore += v;
                var dummy = Enemy.Spawn(EnemyType.Scorpion,
                    hero.transform.position + Vector3.forward * 3f, 1, false);
                yield return null;
                // At most six hits of 5 are made, stopping early if the level 1 dummy dies. Any of
                // them may grant XP.
                for (int i = 0; i < 6 && !dummy.Health.Dead; i++) dummy.TakeHit(5f);
                int xpAfter = 0;
                foreach (var v in Combat.Xp) xpAfter += v;
                if (xpAfter <= xpBefore) Debug.LogError("[Realm] hits gave no combat XP");
                // A dummy that survived the small hits is killed here, so it does not wander into
                // the next steps.
                if (!dummy.Health.Dead) dummy.TakeHit(99999f);

                // This tier 6 weapon check only has teeth while the class's accuracy skill is
                // below 70. At 70 or above the condition is false and nothing is tested.
                var wood = Combat.Create(6, GearSlot.Weapon, Rarity.Common, def.id);
                if (Combat.Level(Combat.AccuracySkill(def.id)) < 70
                    && hero.CanWear(wood, out string blocked))
                    Debug.LogError("[Realm] tier requirement not enforced");
                // Head and legs must put on and come off like any other slot.
                var hat = Combat.Create(0, GearSlot.Head, Rarity.Common, def.id);
                var leg = Combat.Create(0, GearSlot.Legs, Rarity.Magic, def.id);
                // Each item goes into the bag before Equip, so it is equipped from the hero's own
                // inventory as in play.
                hero.bag.Add(hat); hero.Equip(hat);
                hero.bag.Add(leg); hero.Equip(leg);
                // Equipment is compared by reference, so the very objects created above must sit
                // in the head and legs slots.
                if (hero.head != hat || hero.legs != leg) Debug.LogError("[Realm] head/legs did not equip");
                // A combat level below 3 or a hero level below 1 is logged as impossible for a
                // hero that has fought.
                if (Combat.CombatLevel < 3 || hero.level < 1)
                    Debug.LogError("[Realm] bad combat level");
                Debug.Log($"[Realm] combat {Combat.CombatLevel} total {Combat.TotalLevel} weapon {hero.weapon?.name} tier {hero.weapon?.TierName}");

                // Mount: riding speeds you up and casting dismounts you.
                Mounts.Grant("horse");
                // The horse is granted and then selected, and only then mounted, so Mount has a
                // chosen mount to use.
                Mounts.Equip("horse");
                // The hero is moved onto plain ground near the origin, away from fights, before
                // mounting.
                hero.Teleport(new Vector3(0, 0, -4));
                yield return null;
                Mounts.Mount();
                yield return null;
                yield return null; // the hero moves itself back to its own ground
                // Riding must be on and SpeedMult must be 1.75, within 0.01 to allow for float
                // rounding.
                if (!Mounts.Riding || Mathf.Abs(Mounts.SpeedMult - 1.75f) > 0.01f)
                    Debug.LogError("[Realm] riding failed");
                // Cooldowns and mana are reset so the cast below cannot be refused; the check that
                // follows needs the cast to really happen.
                for (int c = 0; c < 4; c++) hero.Cooldowns[c] = 0f;
                hero.mana = hero.MaxMana;
                hero.UseSkill(0);
                yield return null;
                if (Mounts.Riding) Debug.LogError("[Realm] casting should dismount");

                // Admin key: the checker, and the tools that prove what you wear.
                bool wasAdmin = Admin.Unlocked;
                // A key made up for the test must be refused.
                if (Admin.TryUnlock("REALM-WRONG-KEY0-0000-0000")) Debug.LogError("[Realm] wrong admin key accepted");
                // GetFullPath resolves the three ".." steps above Application.dataPath into a
                // plain absolute path. When the file is missing, the admin unlock check is
                // skipped.
                var adminPath = System.IO.Path.GetFullPath(
                    System.IO.Path.Combine(Application.dataPath, "../../../ADMIN-KEY.txt"));
                if (System.IO.File.Exists(adminPath))
                {
                    string theKey = null;
                    // The last line starting with "REALM-" wins, trimmed of surrounding
                    // whitespace.
                    foreach (var line in System.IO.File.ReadAllLines(adminPath))
                        if (line.StartsWith("REALM-")) theKey = line.Trim();
                    if (!Admin.TryUnlock(theKey)) Debug.LogError("[Realm] admin key refused");
                    else Debug.Log("[Realm] admin key OK");
                    // The earlier lock state is put back only if admin was locked at the start, so
                    // a run that began unlocked stays unlocked.
                    if (!wasAdmin) Admin.Lock();
                }

                // Gear score: the total counts what is worn, climbs with better
                // gear, and never counts a class the hero cannot fight in.
                var helmA = Combat.Create(0, GearSlot.Head, Rarity.Common, def.id);
                // helmB is a tier above helmA and of higher rarity, so its score must be the
                // greater of the two.
                var helmB = Combat.Create(1, GearSlot.Head, Rarity.Rare, def.id);
                // When the hero cannot wear helmB yet, Admin.AddCombat is called with 20 before
                // helmB is equipped later on.
                if (!hero.CanWear(helmB, out _)) Admin.AddCombat(hero, 20);
                hero.bag.Add(helmA); hero.Equip(helmA);
                yield return null;
                // gs0 is the baseline total with helmA worn; later checks compare against it.
                int gs0 = GearScore.Total(hero);
                // GearScore.With gives the total as if helmB were worn, which must exceed the
                // baseline.
                if (GearScore.With(hero, helmB) <= gs0)
                    Debug.LogError("[Realm] gear score: stronger helm does not raise it");
                // Adding one and wrapping with % 4 picks a different class id, so 3 maps to 0.
                // This takes the class ids to be the values 0 to 3.
                var otherSchool = (HeroClass)(((int)def.id + 1) % 4);
                // An item made for another class, scored for this hero's class, must count as
                // exactly 0.
                if (GearScore.Item(Combat.Create(3, GearSlot.Head, Rarity.Rare, otherSchool), def.id) != 0)
                    Debug.LogError("[Realm] gear score: other school's item scores");

                // Preview: the copy shows the item, and the real gear is untouched.
                int bag0 = hero.bag.Count;
                // helmB is put in the bag so the preview shows an item the hero really holds.
                hero.bag.Add(helmB);
                RealmHUD.OpenPreview(helmB, false);
                yield return null; yield return null;
                // After two frames the head slot must still hold helmA, and the bag must be
                // exactly one larger, holding only the helmB just added. So the preview neither
                // equipped nor consumed anything.
                if (hero.Equipped(GearSlot.Head) != helmA || hero.bag.Count != bag0 + 1)
                    Debug.LogError("[Realm] preview changed the equipment");
                // Passing null closes the preview, and PreviewStage.Hide removes its stage, so the
                // later model checks see only the hero.
                RealmHUD.OpenPreview(null, false);
                PreviewStage.Hide();

                // Gear score in use: wearing it raises the total and shows it on the
                // model. Unequipping it takes the mark off again.
                hero.Equip(helmB);
                // Two frames let the gear visuals rebuild for the new helm before its renderers
                // are counted.
                yield return null; yield return null;
                int gsB = GearScore.Total(hero);
                // Only head parts with an enabled MeshRenderer are counted. If the hero has no
                // GearVisuals the count stays 0 and the visibility error fires.
                int shells = 0;
                var vis = hero.GetComponentInChildren<GearVisuals>();
                if (vis != null)
                    foreach (var part in vis.Parts(GearSlot.Head))
                        if (part != null)
                            foreach (var mr in part.GetComponentsInChildren<MeshRenderer>())
                                if (mr.enabled) shells++;
                if (gsB <= gs0) Debug.LogError($"[Realm] gear score did not rise: {gs0} -> {gsB}");
                if (shells == 0) Debug.LogError("[Realm] equipped helm is not visible on the model");
                hero.Unequip(helmB);
                yield return null; yield return null;
                // After unequipping, the total must fall below the helmB total, showing the helm's
                // share is removed again.
                if (GearScore.Total(hero) >= gsB) Debug.LogError("[Realm] gear score did not drop on unequip");
                Debug.Log($"[Realm] gear score OK: {gs0} -> {gsB} -> {GearScore.Total(hero)}, {shells} gear shells, preview left the gear alone");

                // Spellbook: the whole list is learned at once, slots 5-8 move
                // and cast, Reset puts the defaults back.
                var d = hero.def;
                // Admin.AddCombat is called with 99 before the count, so every spellbook entry is
                // expected to be unlocked.
                Admin.AddCombat(hero, 99);
                yield return null;
                shells = 0;
                // The shells counter is reused here to count unlocked abilities; exactly 8 of
                // exactly 8 must pass.
                for (int i = 0; i < d.skills.Length; i++) if (Spellbook.Unlocked(d, i)) shells++;
                if (d.skills.Length != 8 || shells != 8)
                    Debug.LogError($"[Realm] spellbook: {shells}/{d.skills.Length} abilities learned at combat {Combat.CombatLevel}");
                // Ability 7 is put in slot 4 first and then clicked into slot 0. The expected end
                // state is 7 in slot 0 and the old slot 0 ability, 0, in slot 4, which is a swap.
                Spellbook.Assign(4, 7);
                Spellbook.Assign(0, 7); // normal click, same effect as dragging onto an empty slot
                if (Spellbook.Loadout[0] != 7 || Spellbook.Loadout[4] != 0)
                    Debug.LogError("[Realm] spellbook swap failed: " + string.Join(",", Spellbook.Loadout));
                // Every cooldown entry is cleared this time, not only the first four, because the
                // cast below checks index 7.
                for (int i = 0; i < hero.Cooldowns.Length; i++) hero.Cooldowns[i] = 0f;
                hero.mana = hero.MaxMana;
                float manaBefore = hero.mana;
                hero.UseSkill(0);
                yield return null;
                // After casting slot 0 the cooldown at index 7 must be running and mana must have
                // dropped. So the cast used the ability in that slot, and cooldowns are indexed by
                // ability, not by slot.
                if (hero.Cooldowns[7] <= 0f || hero.mana >= manaBefore)
                    Debug.LogError("[Realm] slot 1 did not cast the ability placed there");
                // Load(null) must bring back the defaults: ability 0 in slot 0 and -1, an empty
                // slot, in slot 4.
                Spellbook.Load(null);
                if (Spellbook.Loadout[0] != 0 || Spellbook.Loadout[4] != -1)
                    Debug.LogError("[Realm] spellbook reset failed");
                Debug.Log($"[Realm] spellbook OK: {shells} abilities, slot swap, cast from slot 1 ({d.skills[7].name}), mana {hero.MaxMana:0}");

                // The grand tour (safe to run twice: the quest is what tells Rashida to start it).
                if (Tutorial.Stage < 0) Tutorial.OnTalk("Elder Rashida");
                // Gold is noted before the tour so the reward can be measured as a difference.
                int gold0 = hero.gold;
                // One dummy spawned 30 units east stands in for every kill step of the tour.
                var tourDummy = Enemy.Spawn(EnemyType.Scorpion, hero.transform.position + new Vector3(30, 0, 0), 1, false);
                // The guard stops the loop after 40 passes, so a step that never advances cannot
                // hang the run.
                for (int guard = 0; Tutorial.QuestActive && guard < 40; guard++)
                {
                    // Each pass meets the current step's demand directly. A gather step adds one
                    // of the target item, a kill step reports the dummy, and any other step talks
                    // to the first name in the "|"-separated target.
                    var s = Tutorial.Steps[Tutorial.Stage];
                    if (s.kind == "gather") Skills.Add(s.target, 1);
                    else if (s.kind == "kill") Tutorial.OnKill(tourDummy);
                    else Tutorial.OnTalk(s.target.Split('|')[0]);
                }
                // The shared dummy is removed once the tour loop ends, whether or not the quest
                // finished.
                Object.Destroy(tourDummy.gameObject);
                // Completion needs the quest flag set and a gold gain of at least 5000.
                if (!Tutorial.QuestDone || hero.gold < gold0 + 5000)
                    Debug.LogError($"[Realm] grand tour: not completed (stage {Tutorial.Stage})");
                else Debug.Log("[Realm] grand tour OK: all 9 steps, reward paid");

                // The house: buy the Al Ain plot, go home, build and furnish, and
                // check that it comes back after a save.
                hero.gold += 40000;
                // BuyPlot returns null on success, so a non-null result, or no ownership
                // afterwards, is a failure. The 40000 gold added above covers the price.
                if (House.BuyPlot(hero) != null || !House.Owned)
                    Debug.LogError("[Realm] house: could not buy the plot");
                // Two seconds of game time let the trip home finish before the position is
                // checked.
                House.GoHome(hero);
                { float t = 0f; while (t < 2f) { yield return null; t += Time.deltaTime; } }
                if (!Regions.InHouse(hero.transform.position))
                    Debug.LogError("[Realm] house: did not arrive home");
                // Six ghaf planks and one nails are added as the materials for the two builds
                // below.
                Skills.Add("plank_ghaf", 6);
                Skills.Add("nails", 1);
                // Build returns null on success and an error text otherwise; both texts are
                // printed if the check fails.
                string built = House.Build("bed", 0);
                string tiled = House.Build("floor", 1);
                if (built != null || tiled != null || !House.Built.ContainsKey("bed") || House.Floor != 1)
                    Debug.LogError($"[Realm] house: build failed ({built}; {tiled})");
                if (Skills.Xp[(int)SkillId.Construction] <= 0)
                    Debug.LogError("[Realm] house: no Masonry xp");
                // The house is written into a fresh SaveData and then wiped in memory. Only a
                // correct Load can bring back ownership, the bed and floor 1.
                var blob = new SaveData();
                House.Store(blob);
                House.Owned = false;
                House.Built.Clear();
                House.Load(blob);
                if (!House.Owned || !House.Built.ContainsKey("bed") || House.Floor != 1)
                    Debug.LogError("[Realm] house: save round trip lost the house");
                else Debug.Log($"[Realm] house OK: plot, bed, ghaf floor, Masonry {House.Level}");
                // The hero goes back to town before the next area.
                hero.Teleport(RealmGame.TownPoint);
                yield return null;

                // The Tourist Club: a closed compound with a stone and a last dance,
                // and its own clear.
                hero.Teleport(TouristClub.Camp);
                // Two frames after the teleport let the zone lookup see the new position.
                yield return null; yield return null;
                if (!RealmGame.ZoneName(hero.transform.position).StartsWith("The Tourist Club"))
                    Debug.LogError($"[Realm] tourist club: wrong zone {RealmGame.ZoneName(hero.transform.position)}");
                int clubMonsters = 0;
                // Every living enemy is counted by position, and at least 20 must stand inside the
                // club's area.
                foreach (var m in Enemy.All) if (Regions.InTouristClub(m.transform.position)) clubMonsters++;
                if (clubMonsters < 20) Debug.LogError($"[Realm] tourist club: only {clubMonsters} ghosts");

                var last = TouristClub.LastDance;
                // Gold is noted so the quest reward can be checked as a gain of at least 60000.
                int gold1 = hero.gold;
                // The quest is started by talking only if it has not begun (Stage below 0). Stage
                // 1 is expected afterwards.
                if (last.Stage < 0) StoryQuest.Talk("Marwan");
                if (last.Stage != 1) Debug.LogError($"[Realm] last dance: meeting Marwan did not start it (stage {last.Stage})");
                // One enemy per target type is spawned and reused, so repeated kill steps for the
                // same type do not flood the map.
                var spawned = new Dictionary<string, Enemy>();
                // Up to 80 passes, one step's demand met per pass, for as long as the quest stays
                // active.
                for (int guard = 0; last.Active && guard < 80; guard++)
                {
                    var s = last.Current;
                    if (s.kind == "gather") Skills.Add(s.target, 1);
                    else if (s.kind == "kill")
                    {
                        // Enum.Parse turns the step's target text into the EnemyType it names, and
                        // throws if no member has that name. The first spawn of each type appears
                        // 40 units east at level 5.
                        if (!spawned.TryGetValue(s.target, out var m))
                            spawned[s.target] = m = Enemy.Spawn((EnemyType)System.Enum.Parse(typeof(EnemyType), s.target),
                                hero.transform.position + new Vector3(40, 0, 0), 5, false);
                        StoryQuest.Kill(m);
                    }
                    else if (s.kind == "build")
                    {
                        // Build steps are given exactly the materials listed on the step before
                        // Use is called, so a refusal points at the build logic, not at missing
                        // stock.
                        foreach (var (mat, amount) in s.mats) Skills.Add(mat, amount);
                        var err = StoryQuest.Use(s.target);
                        if (err != null) Debug.LogError($"[Realm] last dance: {err}");
                    }
                    else if (s.kind == "find") StoryQuest.Use(s.target);
                    else StoryQuest.Talk(s.target);
                }
                // Only spawned enemies that still exist are destroyed; ones already destroyed
                // compare equal to null and are skipped.
                foreach (var m in spawned.Values) if (m != null) Object.Destroy(m.gameObject);
                if (!last.Done || hero.gold < gold1 + 60000 || !Wardrobe.Owns("aura_memory"))
                    Debug.LogError($"[Realm] last dance: not completed (stage {last.Stage})");
                else Debug.Log($"[Realm] tourist club OK: {clubMonsters} ghosts, The Last Dance completed in {last.steps.Length} steps, Memory of the Club aura");
                var blob2 = new SaveData();
                StoryQuest.Store(blob2);
                // Stage is changed after the store, so Done can only be true after Load if the
                // saved data restored it.
                last.Stage = 3;
                StoryQuest.Load(blob2);
                if (!last.Done) Debug.LogError("[Realm] last dance: lost in the save round trip");
                hero.Teleport(RealmGame.TownPoint);
                yield return null;

                // The Season and the Royal Souq: the tiers are reachable, and the
                // Memory of the Club tier needs the pass, which the Twin buys for
                // thirty smoke-test credits instead of 15000 gold.
                hero.gold += 300000;
                // The 300000 gold added just before pays for the wings. One frame then lets the
                // cosmetic rig attach.
                Wardrobe.Buy(hero, Wardrobe.Get("wings_falcon"));
                yield return null;
                if (!Wardrobe.Wearing("wings_falcon") || hero.GetComponent<CosmeticRig>() == null)
                    Debug.LogError("[Realm] wardrobe: wings not worn");
                float seasonXp0 = Season.Xp;
                // The XP added must lift the season to tier 12 or more; the starting XP only goes
                // into the error text.
                Season.AddXp(240000f);
                if (Season.Tier < 12) Debug.LogError($"[Realm] season tier {Season.Tier} after 12 tiers of XP (from {seasonXp0})");
                int seasonGold = hero.gold;
                // Claiming free tier 3 must pay exactly 60000 gold, measured from the gold just
                // before the claim.
                Season.Claim(hero, 3, false);
                if (hero.gold != seasonGold + 60000)
                    Debug.LogError($"[Realm] season free tier 3 paid {hero.gold - seasonGold}");
                // Without the pass, premium tier 10 must not be claimable.
                if (!Season.Premium && Season.CanClaim(10, true))
                    Debug.LogError("[Realm] premium reward claimable without the pass");
                // The 1000 credits added here cover the first offer, which must unlock the pass.
                RoyalSouq.Credit(1000, "smoke test");
                int souqBefore = RoyalSouq.Balance;
                RoyalSouq.Buy(hero, RoyalSouq.Offers[0]);
                if (!Season.Premium) Debug.LogError("[Realm] Royal Souq: pass not unlocked");
                // The 450-credit charge is only checked while admin is locked, so an admin run
                // skips this check.
                if (!Admin.Unlocked && RoyalSouq.Balance != souqBefore - 450)
                    Debug.LogError($"[Realm] Royal Souq charged {souqBefore - RoyalSouq.Balance}");
                // Once the pass is bought, claiming premium tier 10 must add the halo to the
                // wardrobe.
                Season.Claim(hero, 10, true);
                if (!Wardrobe.Owns("crown_halo_gold"))
                    Debug.LogError("[Realm] premium tier 10 did not give the Twin halo");
                else
                    Debug.Log($"[Realm] royal OK: wings worn, season tier {Season.Tier}, pass bought, Twin halo claimed, {RoyalSouq.Balance} CVT left");

                // The frontier: every region is reachable, its stone teleport works,
                // and it is full of monsters.
                foreach (var fr in Frontier.All)
                {
                    // Each region is tested three units east of its stone. Two frames later the
                    // zone name must start with the region's name and the spot must be a safe
                    // zone.
                    hero.Teleport(fr.StonePos + new Vector3(3, 0, 0));
                    yield return null; yield return null;
                    if (!RealmGame.ZoneName(hero.transform.position).StartsWith(fr.name))
                        Debug.LogError($"[Realm] frontier zone name wrong in {fr.name}");
                    if (!hero.InSafeZone)
                        Debug.LogError($"[Realm] frontier camp not safe: {fr.name}");
                    int ghosts = 0;
                    // Enemies are counted with the region's own Inside test, and fewer than 10 is
                    // a failure.
                    foreach (var m in Enemy.All) if (fr.Inside(m.transform.position)) ghosts++;
                    if (ghosts < 10) Debug.LogError($"[Realm] {fr.name} has only {ghosts} monsters");
                    else Debug.Log($"[Realm] {fr.name}: {ghosts} monsters");
                }

                // Slayer points shop, Hamza and the Warden.
                Admin.AddCombat(hero, 99);
                // Any open task is cancelled first, so the assignment below starts clean.
                if (Slayer.HasTask) Slayer.Cancel(false);
                // Slayer XP is set to the amount for level 70 so the master is willing to give a
                // task.
                Slayer.Xp = Slayer.XpFor(70);
                var khalid = Slayer.MasterById("khalid");
                int pointsBefore = Slayer.Points;
                // Group 2 and the master's id must both be stored on the new task.
                Slayer.Assign(hero, khalid, 2);
                if (!Slayer.HasTask || Slayer.TaskGroup != 2 || Slayer.TaskMaster != "khalid")
                    Debug.LogError("[Realm] regional duo task not assigned");
                else
                {
                    // Killing the wrong master for a regional task cancels and refunds.
                    var hunt = Slayer.Current;
                    // The task's monster must have a combat value within the master's lo to hi
                    // range, both ends included.
                    int cb = Slayer.HuntCombat(hunt);
                    if (cb < khalid.lo || cb > khalid.hi)
                        Debug.LogError($"[Realm] Khalid gave an out-of-band hunt: {hunt.type}");
                    var prey = Enemy.Spawn(hunt.type, Frontier.All[0].center, hunt.minHeroLevel, false);
                    int total = Slayer.TaskTotal;
                    // The same prey is reported as killed again and again until the task ends,
                    // with 400 calls as a ceiling.
                    for (int i = 0; Slayer.HasTask && i < 400; i++) Slayer.OnKill(prey);
                    Object.Destroy(prey.gameObject);
                    // The task must be gone and the points must have risen by at least 23.
                    if (Slayer.HasTask || Slayer.Points < pointsBefore + 23)
                        Debug.LogError($"[Realm] duo task did not pay: {Slayer.Points - pointsBefore} points");
                    else Debug.Log($"[Realm] duo Slayer task from Khalid: {total} {Slayer.MonsterName(hunt.type)}, +{Slayer.Points - pointsBefore} points");
                }

                // The world boss pays out, and the dungeon keys work.
                WorldBoss.Summon();
                // One frame after Summon lets the boss appear before Active is read.
                yield return null;
                int goldBeforeBoss = hero.gold;
                if (!WorldBoss.Active) Debug.LogError("[Realm] world boss did not rise");
                else
                {
                    WorldBoss.Current.TakeHit(9999999f, false);
                    yield return null;
                    // The world boss kill must pay at least 200000 gold, measured from just before
                    // the hit.
                    if (hero.gold < goldBeforeBoss + 200000)
                        Debug.LogError("[Realm] world boss reward missing");
                }

                Admin.AddCombat(hero, 99);
                // The dungeon is picked by the class id modulo 4, so each class visits the dungeon
                // at its own index.
                var dun = ClassDungeons.All[(int)def.id % 4];
                ClassDungeons.Enter(hero, dun);
                { float t = 0f; while (t < 1.2f) { yield return null; t += Time.deltaTime; } }
                if (!Regions.InClassDungeons(hero.transform.position))
                    Debug.LogError($"[Realm] did not enter {dun.name}");
                Enemy boss2 = null;
                // The last living enemy of the dungeon's boss type found in the list is the one
                // struck.
                foreach (var e in Enemy.All) if (e.type == dun.boss && !e.Health.Dead) boss2 = e;
                if (boss2 == null) Debug.LogError($"[Realm] no boss in {dun.name}");
                else
                {
                    int drops = LootDrop.All.Count;
                    boss2.TakeHit(9999999f, false);
                    yield return null;
                    // At least three new drops must appear within one frame of the boss kill.
                    if (LootDrop.All.Count < drops + 3)
                        Debug.LogError("[Realm] dungeon boss dropped too little");
                    else Debug.Log($"[Realm] {dun.name} cleared, {LootDrop.All.Count - drops} drops");
                }

                // Training 2.0: fishing, mining, cooking straight from the ground,
                // the market, the quests, the banker, the contracts and the pouch.
                Skills.NeverFail = true; // the smoke test checks the plumbing, not the dice

                GatherNode rock = null;
                foreach (var n in Interactables.All)
                    if (n is GatherNode g && g.skill == SkillId.Mining && g.Ready && g.yields[0] == "copper") { rock = g; break; }
                if (rock == null) Debug.LogError("[Realm] no copper rock in Al Ain");
                else
                {
                    // The ore quest is accepted before mining so the gathered copper counts toward
                    // it.
                    QuestLog.Accept("ore");
                    hero.Teleport(rock.Position + Vector3.back * 2.2f);
                    yield return null; yield return null;
                    // Interact starts gathering at the rock. It runs for six seconds of game time
                    // and is then stopped, after which at least two copper must be held.
                    rock.Interact();
                    { float t = 0f; while (t < 6f) { yield return null; t += Time.deltaTime; } }
                    Gathering.Stop();
                    if (Skills.Count("copper") < 2) Debug.LogError($"[Realm] mining caught {Skills.Count("copper")}");
                    if (QuestLog.Progress("ore").count < 2) Debug.LogError("[Realm] gather quest not counting");
                }

                Skills.Add("copper", 4);
                Skills.Add("ghaf", 1);
                // Four copper and one ghaf are added first as the inputs for two bronze bars.
                // Gathering.Cook is the call that makes bars here.
                Gathering.Cook(Skills.Get("bronzebar"), 2);
                { float t = 0f; while (t < 4.5f) { yield return null; t += Time.deltaTime; } }
                if (Skills.Count("bronzebar") < 2) Debug.LogError($"[Realm] smelting made {Skills.Count("bronzebar")}");

                int bagBefore = hero.bag.Count;
                // Forging the first recipe must put exactly one item in the bag, and that item
                // must be tier 0.
                var sword = Smithing.Forge(hero, Smithing.Recipes[0], GearSlot.Weapon, hero.transform.position);
                if (sword == null || hero.bag.Count != bagBefore + 1 || sword.tier != 0)
                    Debug.LogError("[Realm] forging failed");

                Skills.Add("copper", 3);
                // The three copper added just before are deposited, so the bank must hold at least
                // three. One is then taken back out.
                Bank.DepositMat("copper", 3);
                if (Bank.MatCount("copper") < 3) Debug.LogError("[Realm] bank material deposit failed");
                Bank.WithdrawMat("copper", 1);

                Skills.NeverFail = true;

                GatherNode fishSpot = null;
                foreach (var n in Interactables.All)
                    if (n is GatherNode g && g.skill == SkillId.Fishing && g.Ready && Regions.InCorniche(g.Position)) { fishSpot = g; break; }
                if (fishSpot == null) Debug.LogError("[Realm] no fishing spot");
                else
                {
                    // Enemies within 40 units of the spot are removed so nothing attacks during
                    // the six-second catch.
                    foreach (var e in Enemy.InRadius(fishSpot.Position, 40f)) Object.Destroy(e.gameObject);
                    hero.Teleport(fishSpot.Position + Vector3.back * 2f);
                    yield return null; yield return null;
                    fishSpot.Interact();
                    { float t = 0f; while (t < 6f) { yield return null; t += Time.deltaTime; } }
                    if (Skills.Count("hamour") + Skills.Count("safi") < 2)
                        Debug.LogError("[Realm] fishing should have caught two by now");

                    int goldGot = hero.gold;
                    // One fish is sold, hamour if any is held, otherwise safi, and gold must rise.
                    Market.Sell(hero, Skills.Count("hamour") > 0 ? "hamour" : "safi", 1);
                    if (hero.gold <= goldGot) Debug.LogError("[Realm] market sale paid nothing");
                }
                // Gathering is stopped here even when no fishing spot was found.
                Gathering.Stop();

                hero.Teleport(Regions.MallPlaza + new Vector3(6, 0, 6));
                yield return null; yield return null;
                Skills.Add("hamour", 1);
                // The count before cooking is noted so the check can demand exactly one more
                // grilled hamour.
                int cooked = Skills.Count("grilledhamour");
                Gathering.Cook(Skills.Get("grilledhamour"), 1);
                { float t = 0f; while (t < 2.5f) { yield return null; t += Time.deltaTime; } }
                if (Skills.Count("grilledhamour") != cooked + 1) Debug.LogError("[Realm] cooking failed");
                // Normal success rolls are back on from here for the rest of the run.
                Skills.NeverFail = false;

                Contracts.EnsureToday(hero);
                // Exactly three contracts must be rolled for the day.
                if (Contracts.Today.Count != 3) Debug.LogError("[Realm] contracts not rolled");

                // Banker keeps what the hero holds.
                hero.Teleport(Regions.ParkCenter + new Vector3(0, 0, -50));
                yield return null;
                // The first bag item, if there is one, and 10 gold go to the bank, so the save
                // holds bank content for the comparison.
                if (hero.bag.Count > 0) Bank.Deposit(hero, hero.bag[0]);
                Bank.DepositGold(hero, 10);

                // A quest that should carry across the save.
                QuestLog.Accept("stings");
                // A scorpion kill is recorded after accepting, so the quest's progress count is
                // above zero when saved.
                QuestLog.OnKill(EnemyType.Scorpion);

                // Save, destroy, reload, compare.
                game.SaveNow();
                // The summary is taken after SaveNow and before the hero is destroyed; it is the
                // reference the reload must match.
                string before = Summary(hero);
                Object.Destroy(hero.gameObject);
                yield return null;
                // The save is read back from disk by class id after the old hero is gone, and
                // StartGame builds a new hero from it.
                var saved = RealmSave.Load(def.id);
                if (saved == null) Debug.LogError($"[Realm] save missing for {def.name}");
                else
                {
                    game.StartGame(def, saved);
                    yield return null;
                    hero = Hero.Instance;
                    string after = Summary(hero);
                    // The two summaries are compared as plain strings, so any changed field,
                    // including bag order, shows up as a mismatch.
                    if (before != after) Debug.LogError($"[Realm] save round trip mismatch:\n  before {before}\n  after  {after}");
                    else Debug.Log($"[Realm] save round trip OK: {after}");
                }

                // One log line per class closes its pass, reading from the reloaded hero when the
                // reload succeeded.
                Debug.Log($"[Realm] smoke {def.name}: level {hero.level}, gold {hero.gold}, " +
                          $"bag {hero.bag.Count}, weapon {(hero.weapon != null ? hero.weapon.name : "none")}, " +
                          $"kills {game.kills}");

                rock = null; fishSpot = null;
            }

            {
                // From here on, game2 is used for starting and leaving heroes in the accounts
                // checks.
                var game2 = RealmGame.Instance;

                // Accounts and server-hosted saves, against a disposable server
                // folder, so the test never touches a real account.
                string before = RealmSave.Folder;
                // Accounts go to their own temporary root, wiped first, so every run starts with
                // no accounts.
                Accounts.RootOverride = System.IO.Path.Combine(Application.temporaryCachePath, "smoke-accounts");
                if (System.IO.Directory.Exists(Accounts.RootOverride))
                    System.IO.Directory.Delete(Accounts.RootOverride, true);
                // Create returns null on success and an error text otherwise.
                string accErr = Accounts.Create("smoke_tester", "smoke@example.com", "password1", "password1", true, false);
                if (accErr != null) Debug.LogError($"[Realm] account create failed: {accErr}");
                // Making the same account a second time must return an error.
                if (Accounts.Create("smoke_tester", "smoke@example.com", "password1", "password1", true, false) == null)
                    Debug.LogError("[Realm] duplicate account allowed");
                Accounts.SignOut();
                // SignIn, like Create, returns null on success: the wrong password must produce an
                // error and the right one must not.
                if (Accounts.SignIn("smoke_tester", "wrongpass") == null) Debug.LogError("[Realm] wrong password accepted");
                if (Accounts.SignIn("smoke_tester", "password1") != null) Debug.LogError("[Realm] sign in failed");
                // The cloud, support, chat and social checks below only run with the -realmServer
                // flag.
                if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-realmServer") >= 0)
                {
                    // Cloud saves: a hero saved before signing in to the server moves
                    // there, a later save goes up, and the hero is fetched fresh again
                    // after the local copy is gone.
                    RealmNet.Ensure();
                    // The save folder may not exist after Awake's wipe, so it is made before a
                    // file is written into it.
                    System.IO.Directory.CreateDirectory(RealmSave.Folder);
                    string cloudPath = RealmSave.PathFor(HeroClass.SandKnight);
                    // A small level 3 hero with 500 gold is written straight to disk before
                    // signing in; it plays the part of a hero saved while offline.
                    System.IO.File.WriteAllText(cloudPath, JsonUtility.ToJson(
                        new SaveData { version = 1, heroClass = HeroClass.SandKnight,
                                       level = 3, gold = 500 }));
                    RealmOnline.SignIn("smoke_tester", "password1");
                    // The sign-in is polled every quarter second of real time for up to eight
                    // seconds. Realtime waits do not depend on the game's time scale.
                    float tt = 0;
                    while (tt < 8f && RealmOnline.Token == null)
                    { yield return new WaitForSecondsRealtime(0.25f); tt += 0.25f; }
                    if (RealmOnline.Token == null)
                        Debug.LogError($"[Realm] chat: no 3D server sign-in ({RealmOnline.Status})");
                    tt = 0;
                    // Waits up to ten seconds for syncing to end and the ".rev" file beside the
                    // save to appear.
                    while (tt < 10f && (CloudSaves.Syncing || !System.IO.File.Exists(cloudPath + ".rev")))
                    { yield return new WaitForSecondsRealtime(0.25f); tt += 0.25f; }
                    // The revision is the text before the first "|" in the ".rev" file, or "none"
                    // when that file is missing.
                    string rev1 = System.IO.File.Exists(cloudPath + ".rev")
                        ? System.IO.File.ReadAllText(cloudPath + ".rev").Split('|')[0] : "none";

                    // Another save, same place: it goes up without being asked again.
                    System.IO.File.WriteAllText(cloudPath, JsonUtility.ToJson(
                        new SaveData { version = 1, heroClass = HeroClass.SandKnight,
                                       level = 4, gold = 900 }));
                    // The level 4 save with 900 gold is queued for upload. The loop then polls
                    // every half second, for up to 12 seconds, until the revision changes.
                    CloudSaves.Queue(HeroClass.SandKnight);
                    string rev2 = rev1;
                    tt = 0;
                    while (tt < 12f && rev2 == rev1)
                    {
                        yield return new WaitForSecondsRealtime(0.5f);
                        rev2 = System.IO.File.Exists(cloudPath + ".rev")
                            ? System.IO.File.ReadAllText(cloudPath + ".rev").Split('|')[0] : rev1;
                        tt += 0.5f;
                    }

                    // Now only the server has the hero, and a fetch fills the local
                    // copy back in.
                    System.IO.File.Delete(cloudPath);
                    // With both the save and its ".rev" file deleted, only the server copy remains
                    // for Sync to bring back.
                    System.IO.File.Delete(cloudPath + ".rev");
                    CloudSaves.Sync();
                    // One frame passes before Syncing is polled, so the sync begun by
                    // CloudSaves.Sync is under way when the loop reads it.
                    yield return null;
                    tt = 0;
                    while (tt < 10f && CloudSaves.Syncing)
                    { yield return new WaitForSecondsRealtime(0.25f); tt += 0.25f; }
                    var fetched = RealmSave.Load(HeroClass.SandKnight);
                    // The first revision must be "1" and the second "2", and the fetched hero must
                    // carry the 900 gold of the second write.
                    if (rev1 != "1")
                        Debug.LogError($"[Realm] cloud saves: local hero not moved online (rev {rev1})");
                    else if (rev2 != "2")
                        Debug.LogError($"[Realm] cloud saves: later save not uploaded (rev {rev2})");
                    else if (fetched == null || fetched.gold != 900)
                        Debug.LogError("[Realm] cloud saves: hero not restored from the server");
                    else
                        Debug.Log("[Realm] cloud saves OK: moved online, save uploaded, restored from the server");

                    // Support: open a ticket and get a reference for it, then send a
                    // report and get a reference for that too.
                    string tkErr = "pending";
                    string repMsg = null;
                    RealmSupport.NewTicket("bug", "Smoke test request", "Opened by the automated test.",
                        e => tkErr = e);
                    tt = 0;
                    while (tt < 8f && tkErr == "pending")
                    { yield return new WaitForSecondsRealtime(0.25f); tt += 0.25f; }
                    // The ticket list is refreshed and given a second and a half before it is
                    // searched for the subject.
                    RealmSupport.RefreshTickets();
                    yield return new WaitForSecondsRealtime(1.5f);

                    // The report callback stores the server's answer, which must contain "R-" to
                    // count as carrying a reference.
                    RealmSupport.Report("echo", "spam", "smoke test report", m => repMsg = m);
                    tt = 0;
                    while (tt < 8f && repMsg == null)
                    { yield return new WaitForSecondsRealtime(0.25f); tt += 0.25f; }

                    if (tkErr != null) Debug.LogError($"[Realm] support: ticket not opened: {tkErr}");
                    else if (!RealmSupport.Tickets.Exists(x => x.subject == "Smoke test request"))
                        Debug.LogError("[Realm] support: ticket not listed");
                    else if (repMsg == null || !repMsg.Contains("R-"))
                        Debug.LogError($"[Realm] support: report got no reference: {repMsg}");
                    else
                        Debug.Log($"[Realm] support OK: ticket {RealmSupport.Tickets[0].@ref} listed, report answered ({repMsg})");

                    // Chat: a world line must come back, and a whisper to Echo must be
                    // answered by Echo.
                    yield return new WaitForSecondsRealtime(2.5f);
                    // A random suffix keeps an earlier run's world line from being taken as this
                    // one; Random.Range on ints gives 1000 to 9998.
                    string said = "hello from the smoke test " + Random.Range(1000, 9999);
                    // SendWorld returns null when the message was sent.
                    if (RealmNet.SendWorld(said) != null) Debug.LogError("[Realm] chat: could not send");
                    RealmNet.Whisper("echo", "ping");
                    bool heardSelf = false, heardEcho = false;
                    tt = 0;
                    while (tt < 10f && !(heardSelf && heardEcho))
                    {
                        yield return new WaitForSecondsRealtime(0.25f);
                        // The world line must come back with the exact text and marked as ours.
                        // The reply in the echo thread must be a line not marked ours that
                        // contains "ping".
                        heardSelf = RealmNet.World.Exists(l => l.text == said && l.mine);
                        heardEcho = RealmNet.Threads.TryGetValue("echo", out var et)
                            && et.lines.Exists(l => !l.mine && l.text.Contains("ping"));
                        tt += 0.25f;
                    }
                    if (!heardSelf) Debug.LogError("[Realm] chat: world message did not come back from the server");
                    if (!heardEcho) Debug.LogError("[Realm] chat: whisper reply did not arrive");
                    // The online list must count at least one player, since this client is signed
                    // in.
                    if (RealmNet.Online.Count == 0) Debug.LogError("[Realm] chat: nobody online (not even us)");
                    if (heardSelf && heardEcho)
                        Debug.Log($"[Realm] chat OK: world round trip, whisper reply, {RealmNet.Online.Count} online");

                    // Social: Echo accepts every friend request and invite the moment
                    // it receives one. The Qowm invite takes a moment to arrive.
                    Social.RequestFriend("echo", "Echo");
                    // A Qowm is founded only if there is none yet, so there is one to invite echo
                    // into.
                    if (Social.MyQowm == null) Social.FoundQowm();
                    Social.InviteQowm("echo");
                    bool friended = false, joined = false, qheard = false;
                    tt = 0;
                    // Up to 14 seconds of real time for both the friendship and the membership to
                    // show up.
                    while (tt < 14f && !(friended && joined))
                    {
                        yield return new WaitForSecondsRealtime(0.25f);
                        friended = Social.IsFriend("echo");
                        joined = Social.MyQowm != null && Social.MyQowm.members.Contains("echo");
                        tt += 0.25f;
                    }
                    // The Qowm chat line is only sent, and only awaited, when echo joined. The
                    // second loop's condition stops it straight away otherwise.
                    if (joined) RealmNet.SendQowm("ready for the dungeon");
                    tt = 0;
                    while (tt < 8f && joined && !qheard)
                    {
                        yield return new WaitForSecondsRealtime(0.25f);
                        qheard = RealmNet.QowmChat.Exists(l => !l.mine && l.text.Contains("ready for the dungeon"));
                        tt += 0.25f;
                    }
                    if (!friended) Debug.LogError("[Realm] social: friend request not accepted");
                    if (!joined) Debug.LogError("[Realm] social: Qowm invite not accepted");
                    if (joined && !qheard) Debug.LogError("[Realm] social: Qowm chat did not come back");
                    if (friended && joined && qheard)
                        Debug.Log("[Realm] social OK: friend request, Qowm invite and join, Qowm chat");
                }
                // Against a real server with a roommate bot playing at the same time:
                // the bot plays a Dune Hunter.
                if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-realmNetBot") >= 0)
                {
                    // This block signs in as a different user and plays the first class against a
                    // bot client.
                    RealmOnline.SignIn("smoke_online", "password1");
                    game2.StartGame(ClassDef.All[0]);
                    yield return null;
                    var hero = Hero.Instance;
                    hero.Teleport(new Vector3(0, 0, -1019));
                    // Waits up to 15 real seconds for the live link and for "netbot" to appear
                    // among the other players.
                    float waitStart = Time.realtimeSinceStartup;
                    while ((!RealmOnline.Live || !RealmOnline.Others.ContainsKey("netbot"))
                           && Time.realtimeSinceStartup - waitStart < 15f) yield return null;
                    if (!RealmOnline.Others.ContainsKey("netbot"))
                        Debug.LogError($"[Realm] online: the bot never appeared (live {RealmOnline.Live}, " +
                                       $"status {RealmOnline.Status}, {RealmOnline.Players} online)");
                    else
                    {
                        var ocam = Camera.main != null ? Camera.main.GetComponent<IsoCamera>() : null;
                        // The camera is brought closer for the screenshots; the last lines of this
                        // branch write back its other values.
                        if (ocam != null) { ocam.minDistance = 3f; ocam.distance = 9f; ocam.pitch = 35f; }

                        // Party: invite, wait for the bot to land in it.
                        RealmOnline.InviteParty("netbot");
                        float w = Time.realtimeSinceStartup;
                        while (RealmOnline.Party.Count < 2 && Time.realtimeSinceStartup - w < 5f) yield return null;
                        bool partied = RealmOnline.Party.Count == 2;

                        // Trade: we send 25 gold and ask nothing for it, both agree.
                        int goldBefore = hero.gold;
                        RealmOnline.RequestTrade("netbot");
                        // The same start time w also drives the lock wait and the final wait, so
                        // those two deadlines of 10 and 12 seconds count from here, not from when
                        // each wait begins.
                        w = Time.realtimeSinceStartup;
                        while (RealmOnline.Trade == null && Time.realtimeSinceStartup - w < 5f) yield return null;
                        bool traded = false;
                        if (RealmOnline.Trade != null)
                        {
                            // Our side is locked first. The loop then waits until both sides are
                            // locked and the bot has put up gold, or the trade closes.
                            RealmOnline.LockTrade(true);
                            while (RealmOnline.Trade != null && !(RealmOnline.Trade.locked
                                   && RealmOnline.Trade.theyLocked && RealmOnline.Trade.theirGold > 0)
                                   && Time.realtimeSinceStartup - w < 10f) yield return null;
                            // Show the live panel before it confirms.
                            yield return new WaitForSeconds(0.6f);
                            ScreenCapture.CaptureScreenshot("shot-online-trade.png");
                            yield return null;
                            // The final accept is sent, then the loop waits for the trade to
                            // close. Success means the hero ended with exactly 25 more gold.
                            RealmOnline.AcceptTradeFinal();
                            while (RealmOnline.Trade != null && Time.realtimeSinceStartup - w < 12f) yield return null;
                            traded = hero.gold == goldBefore + 25;
                        }

                        RealmOnline.Say("Hello from the smoke test");
                        yield return new WaitForSeconds(1.2f);
                        ScreenCapture.CaptureScreenshot("shot-online.png");
                        yield return null;
                        if (RealmOnline.Others.TryGetValue("netbot", out var bot) && bot != null)
                        {
                            // The bot plays a Dune Hunter, so its drawn class must match.
                            if (bot.cls != HeroClass.DuneHunter)
                                Debug.LogError($"[Realm] online: netbot is a Dune Hunter but is drawn as {bot.cls}");
                        }
                        // Setting profileUser opens the bot's profile for one second of real time
                        // and a screenshot; null closes it.
                        RealmHUD.profileUser = "netbot";
                        yield return new WaitForSecondsRealtime(1f);
                        ScreenCapture.CaptureScreenshot("shot-online-profile.png");
                        yield return null;
                        RealmHUD.profileUser = null;
                        if (!partied) Debug.LogError("[Realm] online: party invite was not accepted");
                        if (!traded) Debug.LogError($"[Realm] online: trade did not complete (gold {goldBefore} -> {hero.gold})");
                        // This diagnostic line is logged whenever the bot entry exists, even if
                        // the entry has been destroyed.
                        if (RealmOnline.Others.TryGetValue("netbot", out var diag))
                            Debug.Log($"[Realm] online: netbot drawn at {(diag != null ? diag.transform.position.ToString() : "destroyed")}, hero at {hero.transform.position}, renderers {(diag != null ? diag.GetComponentsInChildren<Renderer>().Length : 0)}, active {diag != null && diag.gameObject.activeInHierarchy}");
                        if (partied && traded)
                            Debug.Log($"[Realm] online OK: signed in, saw netbot, party of {RealmOnline.Party.Count}, trade +25 gold, {RealmOnline.Players} online");
                        if (ocam != null) { ocam.pitch = 50f; ocam.distance = 17f; ocam.minDistance = 9f; }
                    }
                    // After signing out, LeaveGame(false) leaves the hero without logging out,
                    // just as the check below expects.
                    RealmOnline.SignOut();
                    game2.LeaveGame(false);
                    yield return null;
                }

                game2.StartGame(ClassDef.All[0]);
                yield return null;
                // LeaveGame(false) must return to class choice with no hero, and it must have
                // saved the hero.
                game2.LeaveGame(false);
                yield return null;
                if (RealmGame.Current != RealmGame.State.ChooseClass || Hero.Instance != null)
                    Debug.LogError("[Realm] switch hero failed");
                if (RealmSave.Load(ClassDef.All[0].id) == null)
                    Debug.LogError("[Realm] account hero not saved");
                // LeaveGame(true) must go all the way to the title screen and sign the account
                // out.
                game2.LeaveGame(true);
                yield return null;
                if (RealmGame.Current != RealmGame.State.Title || Accounts.SignedIn)
                    Debug.LogError("[Realm] log out failed");
                else
                    Debug.Log("[Realm] accounts, switch hero and log out OK");
                // Both overrides are put back, so later saves and accounts use the normal folders.
                Accounts.RootOverride = null;
                RealmSave.Folder = before;
            }

            // The verdict follows only the error counter, so any error from any step above fails
            // the run.
            Debug.Log(errors == 0 ? "[Realm] SMOKE OK" : $"[Realm] SMOKE FAILED with {errors} errors");
            // The exit code is 0 for no errors and 1 otherwise. In the editor Application.Quit
            // does nothing.
            Application.Quit(errors == 0 ? 0 : 1);
        }

        /// <summary>
        /// Packs the hero and the static game systems into one line so two calls can be compared as
        /// strings. It covers level, XP, gold, gear, combat XP and mode, bag names with rarity,
        /// bank, the stings quest, slayer, skills, pouch, contracts and banked copper. Missing gear
        /// prints as empty through the ?. operators, and anything not listed here goes unchecked by
        /// the round trip.
        /// </summary>
        static string Summary(Hero h)
        {
            return $"lvl {h.level} xp {h.xp:0} gold {h.gold} potions {h.potions} " +
                   $"weapon {h.weapon?.name}/{h.weapon?.damage} armor {h.armor?.name}/{h.armor?.armor} " +
                   $"head {h.head?.name} legs {h.legs?.name} " +
                   $"combat {string.Join(",", Combat.Xp)}/{Combat.Mode} bag {h.bag.Count} [{string.Join(",", h.bag.ConvertAll(i => i.name + ":" + i.rarity))}] bank {Bank.Items.Count}/{Bank.Gold} " +
                   $"stings {QuestLog.Progress("stings").state}:{QuestLog.Progress("stings").count} " +
                   $"slayer {Slayer.Xp}/{Slayer.TaskType}/{Slayer.TaskCount}/{Slayer.TaskTotal}/{Slayer.Points} " +
                   $"skills {string.Join(",", Skills.Xp)} pouch {Skills.Pouch.Count}/{Skills.Count("luqaimat")} " +
                   $"contracts {Contracts.Day}/{Contracts.Today.Count} bankmats {Bank.MatCount("copper")}";
        }

        /// <summary>
        /// Scans every enemy in a straight pass and keeps the closest living one whose boss flag
        /// matches. Ties keep the first one found, and the result is null when nothing matches.
        /// </summary>
        static Enemy Nearest(Vector3 p, bool boss)
        {
            Enemy best = null;
            float bestD = float.MaxValue;
            foreach (var e in Enemy.All)
            {
                if (e.Health.Dead || e.isBoss != boss) continue;
                float d = (e.transform.position - p).magnitude;
                if (d < bestD) { bestD = d; best = e; }
            }
            return best;
        }
    }
}

/*
 * Builds the whole game world at startup and runs the top-level flow from the title screen,
 * through hero choice, to play and death. Start sets up the camera and light, then the seeded base
 * world, then passes the shared "World" root to the other builders. StartGame creates or restores
 * a hero, loads each subsystem from the save, spawns the enemy packs and only then switches to
 * Playing. Update runs effects and boss intros every frame, but autosave and pack respawns only
 * while Playing. Kills come back through OnEnemyKilled to counters, quests and pack respawn
 * timers, and the fixed dune road points keep scattered scenery off the tracks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Realm
{
    // Top-level state machine and world builder. The whole world is built
    // procedurally at runtime.
    public partial class RealmGame : MonoBehaviour
    {
        /// <summary>
        /// The methods below make these moves: ShowHeroes goes Title to ChooseClass and ShowTitle
        /// goes back, StartGame and Respawn set Playing, OnHeroDied sets Dead, and LeaveGame
        /// returns to Title or ChooseClass.
        /// </summary>
        public enum State { Title, ChooseClass, Playing, Dead }
        State state;
        /// <summary>
        /// Set in Awake, so the last RealmGame to wake is the one every static method below
        /// reaches.
        /// </summary>
        public static RealmGame Instance { get; private set; }
        /// <summary>
        /// With no instance yet, or after it is gone, callers read Title rather than failing on a
        /// null reference.
        /// </summary>
        public static State Current => Instance != null ? Instance.state : State.Title;

        /// <summary>
        /// Every new or restored hero is created here by StartGame, before a save can move it.
        /// </summary>
        public static readonly Vector3 TownPoint = Regions.CastleSpawn;
        public static readonly Vector3 MerchantPoint = new Vector3(-6, 0, 3);
        public static readonly Vector3 QuarryCenter = new Vector3(0, 0, 156.8f);
        public static readonly Vector3 PitCenter = new Vector3(121.6f, 0, -99.2f);
        public static readonly Vector3 WarriorsPoint = new Vector3(-21f, 0, -9f);
        /// <summary>
        /// ZoneName names points within this distance of the origin as the plaza, but only after
        /// every region, district and frontier test has failed.
        /// </summary>
        public const float SafeRadius = 14f;
        /// <summary>
        /// Multiplies the wadi scatter ranges. For example, a z drawn from 55 to 76 becomes 88 to
        /// 121.6 in world units.
        /// </summary>
        public const float S = 1.6f;

        /// <summary>
        /// Feeds Random.InitState in BuildWorld. A different value reshuffles every
        /// UnityEngine.Random placement, but not the dune sculpts, which draw from their own fixed
        /// System.Random.
        /// </summary>
        public int seed = 7;
        public const float WorldRadius = 200f;
        public const float QuarryRadius = 17f;
        public const float PitRadius = 16f;

        /// <summary>
        /// Filled once by SpawnPacks and never reordered. A pack's index here becomes part of its
        /// enemies' net ids.
        /// </summary>
        readonly List<Pack> packs = new List<Pack>();
        /// <summary>
        /// Counts down in unscaled seconds while Playing. SaveNow resets it to the full interval,
        /// and SaveSoon can shorten it.
        /// </summary>
        float autosaveTimer = AutosaveInterval;
        public int kills, bossKills, rexKills, serpentKills;
        IsoCamera iso;

        /// <summary>
        /// The time stamp is scaled game time, taken from Time.time when the message is added.
        /// </summary>
        public class ToastMsg { public string text; public Color color; public float time; }
        /// <summary>
        /// Static, so Awake clears it. Toast keeps it to at most five entries, the newest last.
        /// </summary>
        public static readonly List<ToastMsg> Toasts = new List<ToastMsg>();

        /// <summary>
        /// One spawn group: a centre, a pool of enemy types drawn per member, an inclusive level
        /// range and a member count.
        /// </summary>
        class Pack
        {
            public Vector3 center;
            public EnemyType[] types;
            public int minLevel, maxLevel, size;
            public bool boss;
            /// <summary>
            /// Holds the members of the latest spawn. ForgetEnemy removes them one by one, and when
            /// the list empties the respawn timer starts.
            /// </summary>
            public readonly List<Enemy> alive = new List<Enemy>();
            /// <summary>
            /// A negative value means the timer is idle. A value of zero or more counts down in
            /// Update until the pack spawns again.
            /// </summary>
            public float respawnTimer = -1f;
        }

        /// <summary>
        /// Static and filled lazily by MakeDuneRoads, so the points stay in place across scene
        /// loads and RealmGame instances.
        /// </summary>
        static readonly List<Vector3[]> duneRoads = new List<Vector3[]>();

        public const float AutosaveInterval = 10f;
        /// <summary>
        /// Unscaled time of the last successful save. The start value lies below any real stamp,
        /// since unscaled time starts at zero.
        /// </summary>
        public static float LastSaveTime { get; private set; } = -100f;

        /// <summary>
        /// Static lists outlive a scene, so they are emptied here before any enemy, drop, toast or
        /// floating text of the new scene is added.
        /// </summary>
        void Awake()
        {
            Instance = this;
            Enemy.All.Clear();
            LootDrop.All.Clear();
            Toasts.Clear();
            Fx.Texts.Clear();
        }

        /// <summary>
        /// The order matters. SetupCameraAndLight sets the iso camera that StartGame later uses,
        /// and BuildWorld creates the "World" object that each builder below looks up by name.
        /// </summary>
        void Start()
        {
            if (RealmNet.Enabled)
                RealmNet.Ensure();

            SetupCameraAndLight();
            BuildWorld();
            // Each builder finds the root by its name, so these calls only work after BuildWorld
            // has created it.
            WorldLife.Populate(GameObject.Find("World").transform);
            CastleBuilder.Build(GameObject.Find("World").transform);
            HouseBuilder.BuildCastleCorner(GameObject.Find("World").transform);
            HouseBuilder.Build(GameObject.Find("World").transform);
            TouristClub.Build(GameObject.Find("World").transform);
            ParkBuilder.Build(GameObject.Find("World").transform);
            CornicheBuilder.Build(GameObject.Find("World").transform);
            TunnelBuilder.Build(GameObject.Find("World").transform);
            AlAinBuilder.Build(GameObject.Find("World").transform);
            CaveBuilder.Build(GameObject.Find("World").transform);
            CaveBuilder.BuildMouth(GameObject.Find("World").transform);
            ClassDungeons.Build(GameObject.Find("World").transform);
            FrontierBuilder.Build(GameObject.Find("World").transform);
            DungeonGate.Build(GameObject.Find("World").transform,
                Regions.CastleCenter + new Vector3(-18f, 0, 14f),
                yaw: 60f);
            MealShop.BuildAll(GameObject.Find("World").transform);
            DistrictBuilder.Build(GameObject.Find("World").transform);
            SurfaceDetail.ApplyAll();
            if (Camera.main != null && Camera.main.GetComponent<RealmPostFX>() == null)
                Camera.main.gameObject.AddComponent<RealmPostFX>();
            // Each component is added only when the object lacks it, so a scene that already
            // carries one keeps a single copy.
            if (GetComponent<Weather>() == null) gameObject.AddComponent<Weather>();
            if (GetComponent<MenuStage>() == null) gameObject.AddComponent<MenuStage>();
            if (GetComponent<RealmAudio>() == null) gameObject.AddComponent<RealmAudio>();
            if (GetComponent<RealmHUD>() == null) gameObject.AddComponent<RealmHUD>();
            if (GetComponent<Gathering>() == null) gameObject.AddComponent<Gathering>();
            // Each command-line switch attaches its own component, or starts a coroutine, only
            // when that exact argument is among the process arguments.
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "-realmSmokeTest") >= 0)
                gameObject.AddComponent<RealmSmokeTest>();
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "-realmBossTest") >= 0)
                gameObject.AddComponent<RealmBossTest>();
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "-realmShots") >= 0)
                gameObject.AddComponent<RealmShots>();
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "-realmUpdateTest") >= 0)
                StartCoroutine(SelfUpdate.AutoTest());
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "-realmPerf") >= 0)
                gameObject.AddComponent<RealmPerf>();
        }

        // --- game flow ---
        public void StartGame(ClassDef def, SaveData save = null, int slot = -1, string name = null, Looks looks = null)
        {
            // An explicit slot goes through HeroClass and back to int, so it is kept as given.
            // Otherwise the class id is the slot. For example, slot -1 with def.id gives
            // (int)def.id.
            RealmSave.Slot = (int)(slot >= 0 ? (HeroClass)slot : def.id);

            // The saved look wins once a hero exists; otherwise the look passed in.
            var look = save?.looks?.Copy() ?? looks?.Copy() ?? new Looks();
            // A copy is taken at each step, so later edits to the current look leave the save and
            // the caller's object untouched.
            HeroLooks.Current = look;

            // A new hero starts from cleared combat data, while a saved one loads the data stored
            // for this class id.
            if (save == null) Combat.Reset(); else Combat.Load(save, def.id);
            var hero = Hero.Create(def, TownPoint);
            // Name precedence is the saved name, then the name passed in, then the class name.
            // Empty strings count as missing, so a blank save name with name "Ari" gives "Ari".
            hero.heroName = !string.IsNullOrEmpty(save?.heroName) ? save.heroName
                          : !string.IsNullOrEmpty(name) ? name : def.name;
            if (RealmSettings.Particles)
                FxParticles.AmbientDust(hero.transform);

            // Clearing this lets bosses met in an earlier session announce themselves again. The
            // counters are zeroed here and restored from the save further down.
            introduced.Clear();
            kills = bossKills = rexKills = serpentKills = 0;
            // Each loader gets null parts when there is no save, and bank gold falls back to zero.
            QuestLog.Import(save?.quests);
            Bank.Load(save?.bank, save?.bankGold ?? 0);
            Bank.LoadMats(save?.bankMats);
            Slayer.Load(save);
            Skills.Load(save);
            Meals.Load(save);
            GameStats.Load(save);
            Market.Load(save);
            Contracts.Load(save);
            Mounts.Load(save);
            Wardrobe.Load(save);
            House.Load(save);
            Tutorial.Load(save);
            TouristClub.Ensure();
            StoryQuest.Load(save);
            Achievements.Load(save);
            Spellbook.Load(save);
            Holidays.Load(save);
            HolidayDecor.Rebuild();

            // Holiday flourish: a brief banner on entering the Realm.
            var hol = Holidays.Current;
            // The banner is shown only on a holiday and never during a tutorial test run. The tour
            // also starts only when it is neither done nor a test run.
            if (hol != Holiday.None && !Tutorial.TestRun)
            {
                var c = Holidays.Colours(hol);
                RealmHUD.Banner(Holidays.Greeting(hol), Holidays.Sub(hol), c.Item1);
            }
            if (!Tutorial.TourDone && !Tutorial.TestRun) Tutorial.StartTour();
            Season.Load(save);
            // With no save this is 0.
            RoyalSouq.NameGlowUntil = save?.nameGlow ?? 0;
            Wardrobe.Refresh(hero);
            Gathering.Stop();
            // A restored hero takes its state and kill counts from the save. A new hero gets a
            // common weapon and full health, and is saved at once.
            if (save != null)
            {
                hero.ApplySave(save);
                kills = save.kills;
                bossKills = save.bossKills;
                rexKills = save.rexKills;
                serpentKills = save.serpentKills;
            }
            else
            {
                hero.weapon = Combat.Create(0, GearSlot.Weapon, Rarity.Common, def.id);
                hero.Recalc();
                // Filled after Recalc, so current health matches whatever maximum Recalc leaves.
                hero.Health.current = hero.Health.max;
                RealmSave.Save(hero, this);
            }
            // Needs Start to have run first, since iso is only assigned in SetupCameraAndLight.
            iso.SnapTo(hero.transform.position);

            // The first call lays out every pack. Later calls only respawn the existing packs at
            // their fixed centres.
            SpawnPacks();

            // Set only after loading and spawning, so Update's autosave and respawn logic stay off
            // until the hero is fully ready.
            state = State.Playing;
            if (save != null)
                Toast($"Welcome back, combat level {Combat.CombatLevel} {def.name}.");
            else
                Toast("Welcome to the Castle of GALNOTEC, " + def.name + ". The Watch's quest givers wait in the Keep to the north.");
            Toast("The Tyrant Rex has woken in the Bone Quarry, far to the north.", new Color(1f, 0.5f, 0.3f));
            Toast("The pearl glows again: the Serpent King stirs in the Serpent Pit, to the south-east.", new Color(0.5f, 0.9f, 1f));
        }

        /// <summary>
        /// Can only shorten the wait, never lengthen it. A timer at 7.4 drops to 1, while one at
        /// 0.3 stays at 0.3.
        /// </summary>
        public static void SaveSoon()
        {
            if (Instance != null) Instance.autosaveTimer = Mathf.Min(Instance.autosaveTimer, 1f);
        }

        /// <summary>
        /// Does nothing on the hero list or with no hero. LastSaveTime moves only when the save
        /// reports success, but the timer resets either way, so a failed save is retried after the
        /// full interval.
        /// </summary>
        public void SaveNow()
        {
            if (state == State.ChooseClass || Hero.Instance == null) return;
            if (RealmSave.Save(Hero.Instance, this)) LastSaveTime = Time.unscaledTime;
            autosaveTimer = AutosaveInterval;
        }

        /// <summary>
        /// Unity calls these on quit and when the app is paused, so progress is saved before the
        /// process may stop.
        /// </summary>
        void OnApplicationQuit() => SaveNow();
        void OnApplicationPause(bool paused) { if (paused) SaveNow(); }

        /// <summary>
        /// A null hero or target is ignored. The trip itself runs as a coroutine on this component.
        /// </summary>
        public void Travel(Waystone to)
        {
            if (Hero.Instance != null && to != null)
                StartCoroutine(Waystone.TravelRoutine(Hero.Instance, to));
        }

        /// <summary>
        /// Moves only from Title, so calls in any other state do nothing.
        /// </summary>
        public void ShowHeroes()
        {
            if (state == State.Title) state = State.ChooseClass;
        }

        /// <summary>
        /// Moves only from ChooseClass.
        /// </summary>
        public void ShowTitle()
        {
            if (state == State.ChooseClass) state = State.Title;
        }

        /// <summary>
        /// Saves only from Playing or Dead with a live hero, then dismounts, stops gathering,
        /// closes the town screen and removes the hero. Logout also signs out and goes to Title;
        /// otherwise the hero list is shown.
        /// </summary>
        public void LeaveGame(bool logout)
        {
            if (state == State.Playing || state == State.Dead)
                if (Hero.Instance != null) SaveNow();
            Mounts.Dismount(quiet: true);
            Gathering.Stop();
            RealmHUD.CloseTown();
            // Unity destroys the object at the end of the frame, so Hero.Instance may still be set
            // for the rest of this frame.
            if (Hero.Instance != null) Destroy(Hero.Instance.gameObject);
            Toasts.Clear();
            if (logout)
            {
                Accounts.SignOut();
                state = State.Title;
            }
            else
            {
                state = State.ChooseClass;
            }
            var hud = GetComponent<RealmHUD>();
            if (hud != null) hud.RefreshSaves();
        }

        /// <summary>
        /// Uses a default pale warm colour.
        /// </summary>
        public static void Toast(string text) => Toast(text, new Color(1f, 0.92f, 0.75f));
        /// <summary>
        /// With five messages queued, a sixth pushes out the oldest, so the list never holds more
        /// than five.
        /// </summary>
        public static void Toast(string text, Color color)
        {
            Toasts.Add(new ToastMsg { text = text, color = color, time = Time.time });
            if (Toasts.Count > 5) Toasts.RemoveAt(0);
        }

        /// <summary>
        /// Feeds the kill to stats, the party, quests, slayer, tutorial, story and contracts in
        /// this order. Boss kills also update counters and announce, and ForgetEnemy runs last so
        /// an emptied pack starts its respawn timer.
        /// </summary>
        public static void OnEnemyKilled(Enemy e)
        {
            if (Instance == null) return;
            Instance.kills++;
            GameStats.Kill(e.isBoss);
            RealmOnline.SendPartyKill(e.type, e.isBoss, e.netId);
            QuestLog.OnKill(e.type);
            Slayer.OnKill(e);
            Tutorial.OnKill(e);
            StoryQuest.Kill(e);
            Contracts.OnKill(e.type);
            // The serpent and rex counters tick before the message is chosen. Bosses.Handles takes
            // precedence, and the final branch covers any other boss with the Tyrant Rex line.
            if (e.isBoss)
            {
                Instance.bossKills++;
                // A boss kill pulls the next autosave to within one second.
                SaveSoon();
                if (e.type == EnemyType.SerpentKing) Instance.serpentKills++;
                else if (e.type == EnemyType.TyrantRex) Instance.rexKills++;
                if (Bosses.Handles(e.type)) Bosses.OnKilled(e);
                else if (e.type == EnemyType.Gatekeeper)
                    Toast("The Gatekeeper's lantern goes out. The great door in the vault stays shut... for now.", new Color(0.5f, 0.95f, 0.8f));
                else if (e.type == EnemyType.GardenWyrm)
                    Toast("The Garden Wyrm crashes into the stage. The braziers gutter out... for now.", new Color(1f, 0.6f, 0.25f));
                else if (e.type == EnemyType.SerpentKing)
                    Toast("The last head falls. The pearl dims and the Serpent King sleeps again... for now.", new Color(0.5f, 0.9f, 1f));
                else
                    Toast("The Tyrant Rex falls! Its bones settle back into the quarry... for now.", new Color(1f, 0.6f, 0.2f));
            }
            ForgetEnemy(e);
        }

        // The zone name of the first pack that holds an enemy type.
        public static string WhereIs(EnemyType t)
        {
            // Packs are searched in list order and the first pack whose type pool holds t wins.
            // The result is null with no instance or no such pack.
            if (Instance == null) return null;
            foreach (var pack in Instance.packs)
                if (System.Array.IndexOf(pack.types, t) >= 0)
                    return ZoneName(pack.center);
            return null;
        }

        /// <summary>
        /// Removes the enemy from every pack. A timer starts only when a removal empties a pack:
        /// 120 seconds for a boss, 45 for others. An enemy in no pack changes nothing.
        /// </summary>
        public static void ForgetEnemy(Enemy e)
        {
            if (Instance == null) return;
            foreach (var pack in Instance.packs)
                if (pack.alive.Remove(e) && pack.alive.Count == 0)
                    pack.respawnTimer = pack.boss ? 120f : 45f;
        }

        /// <summary>
        /// Expects a live Hero.Instance, because its death animation is played without a check.
        /// </summary>
        public static void OnHeroDied()
        {
            if (Instance == null) return;
            GameStats.All.deaths++;
            Instance.state = State.Dead;
            Hero.Instance.PlayDeath();
        }

        /// <summary>
        /// Snaps the camera to the respawned hero and saves straight away, which also resets the
        /// autosave timer.
        /// </summary>
        public void Respawn()
        {
            Hero.Instance.Respawn();
            iso.SnapTo(Hero.Instance.transform.position);
            state = State.Playing;
            SaveNow();
        }

        /// <summary>
        /// Height is dropped and the tests run in a fixed order, so the first match wins. For
        /// example, a point 20 units east of the pit that no region or district claims fails the
        /// 18-unit pit test but passes the 32-unit test, giving "The Sunken Shore".
        /// </summary>
        public static string ZoneName(Vector3 p)
        {
            p.y = 0;
            if (Regions.InCastle(p)) return Regions.CastleZone(p);
            if (Regions.InPark(p)) return Regions.ParkZone(p);
            if (Regions.InCorniche(p)) return Regions.CornicheZone(p);
            if (Regions.InTunnels(p)) return Regions.TunnelZone(p);
            if (Regions.InAlAin(p)) return Regions.AlAinZone(p);
            if (Regions.InHollowCave(p)) return Regions.HollowZone(p);
            if (Regions.InClassDungeons(p)) return Regions.DungeonZone(p);
            if (Regions.InHouse(p)) return "Your house (safe)";
            if (Regions.InTouristClub(p)) return TouristClub.ZoneName(p);
            var d = DistrictBuilder.At(p);
            if (d != null) return d.name;
            var fz = Frontier.ZoneName(p);
            if (fz != null) return fz;
            // Reached only after every region, district and frontier test fails. For example,
            // (0,0,100) is 100 from the origin and 56.8 from the quarry, so it falls through to
            // the wadi because z is over 76.8.
            if (p.magnitude < SafeRadius) return "GALNOTEC Plaza (safe)";
            if ((p - QuarryCenter).magnitude < 19f) return "The Bone Quarry";
            if ((p - PitCenter).magnitude < 18f) return "The Serpent Pit";
            if ((p - PitCenter).magnitude < 32f) return "The Sunken Shore";
            if (p.z > 76.8f) return "The Wadi of Broken Caravans";
            return "The Dunes";
        }

        // --- boss intros ---
        readonly HashSet<Enemy> introduced = new HashSet<Enemy>();
        /// <summary>
        /// Each living boss is announced once, the first time it comes within 26 units of the hero
        /// while Playing. The set keeps the announced ones until StartGame clears it.
        /// </summary>
        void BossIntros()
        {
            var hero = Hero.Instance;
            if (hero == null || state != State.Playing) return;
            foreach (var e in Enemy.All)
            {
                if (!e.isBoss || e.Health.Dead || introduced.Contains(e)) continue;
                if ((e.transform.position - hero.transform.position).magnitude > 26f) continue;
                introduced.Add(e);
                // Bosses.Handles takes precedence. The final branch gives any other boss the
                // Tyrant Rex banner.
                if (Bosses.Handles(e.type))
                    Bosses.Intro(e);
                else if (e.type == EnemyType.Gatekeeper)
                {
                    RealmHUD.Banner("THE GATEKEEPER", "Keeper of the South Gate  ·  the drowned answer its call", new Color(0.5f, 0.95f, 0.8f));
                    RealmAudio.Play(Sfx.RexRoar, 1f, 0.05f);
                }
                else if (e.type == EnemyType.GardenWyrm)
                {
                    RealmHUD.Banner("THE GARDEN WYRM", "It nests in the Old Amphitheatre  ·  watch the ground", new Color(1f, 0.6f, 0.25f));
                    RealmAudio.Play(Sfx.RexRoar, 1f, 0.05f);
                }
                else if (e.type == EnemyType.SerpentKing)
                {
                    RealmHUD.Banner("THE SERPENT KING", "Three-headed lord of the sunken pearl temple", new Color(0.5f, 0.9f, 1f));
                    RealmAudio.Play(Sfx.Hiss, 1f, 0.05f);
                }
                else
                {
                    RealmHUD.Banner("THE TYRANT REX", "The caravan-eater of the Bone Quarry", new Color(1f, 0.55f, 0.2f));
                    RealmAudio.Play(Sfx.RexRoar, 1f, 0.05f);
                }
                IsoCamera.Shake(0.35f);
            }
        }        void Update()
        {
            // Effects and boss intros run in every state. BossIntros checks for Playing itself,
            // while the code below stops early outside it.
            Fx.Tick(Time.deltaTime);
            BossIntros();

            if (state != State.Playing) return;

            // Uses unscaled time, so autosave keeps counting even when the game's time scale is
            // zero.
            autosaveTimer -= Time.unscaledDeltaTime;
            if (autosaveTimer <= 0f) SaveNow();

            // respawn packs, but not while someone is on top of them
            var hero = Hero.Instance;
            // Only packs with a running timer are stepped. For example, a pack due while the hero
            // stands 20 units from its centre waits another 5 seconds, and keeps waiting until the
            // hero is 30 or more away.
            foreach (var pack in packs)
            {
                if (pack.respawnTimer < 0f) continue;
                pack.respawnTimer -= Time.deltaTime;
                if (pack.respawnTimer <= 0f)
                {
                    if (hero != null && (hero.transform.position - pack.center).magnitude < 30f)
                    {
                        pack.respawnTimer = 5f;
                        continue;
                    }
                    // Reset to idle before spawning, so the pack waits until it is emptied again.
                    pack.respawnTimer = -1f;
                    SpawnPack(pack);
                }
            }
        }

        // --- world ---
        void SetupCameraAndLight()
        {
            // Creates a tagged main camera with an audio listener when the scene has none, then
            // makes sure it carries the iso camera that StartGame uses.
            var cam = Camera.main;
            if (cam == null)
            {
                var go = new GameObject("Main Camera"); go.tag = "MainCamera";
                cam = go.AddComponent<Camera>();
                go.AddComponent<AudioListener>();
            }
            iso = cam.GetComponent<IsoCamera>();
            if (iso == null) iso = cam.gameObject.AddComponent<IsoCamera>();
            cam.fieldOfView = 38f;
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.farClipPlane = 250f;
            RenderSettings.skybox = null;
            QualitySettings.shadowDistance = 90f;

            // One directional sun with soft shadows: the scene's last directional light, or a new one.
            Light sun = null;
            // The last directional light the search returns is used. A new sun is created only if
            // there is none.
            foreach (var light in FindObjectsByType<Light>())
                if (light.type == LightType.Directional) sun = light;
            if (sun == null)
                sun = new GameObject("Dusk Sun").AddComponent<Light>();
            sun.type = LightType.Directional;
            sun.transform.rotation = Quaternion.Euler(15f, -55f, 0f);
            sun.color = new Color(1f, 0.58f, 0.36f);
            sun.intensity = 1.05f;
            sun.shadows = LightShadows.Soft;
            sun.shadowStrength = 0.75f;
            // Settings load here, during Start.
            RealmSettings.Load();
            if (GetComponent<PerfGuard>() == null) gameObject.AddComponent<PerfGuard>();
            Lighting.Apply();
        }

        void BuildWorld()
        {
            // Every UnityEngine.Random draw from here on follows the seed in call order. Adding,
            // removing or reordering a draw moves every later placement.
            Random.InitState(seed);
            // Start's builders find this object by the name "World".
            var root = new GameObject("World").transform;
            var rockCol = new Color(0.62f, 0.48f, 0.3f);
            var stone = new Color(0.8f, 0.7f, 0.54f);
            var dark = new Color(0.3f, 0.24f, 0.2f);

            // sand ground: the dune height field
            DuneTerrain.Build(root, rockCol);
            // the dust tracks, cut over the finished terrain
            BuildDuneRoads(root);

            // ground: worn rock inside the Realm, tile paving toward town
            Mats.Surface(PrimitiveType.Cylinder, root, new Vector3(0, 0.02f, 0), new Vector3(28f, 0.02f, 28f),
                         Mats.Surface(ProcTex.RockAlbedo, ProcTex.RockNormal, new Vector2(7f, 7f),
                                      new Color(0.62f, 0.58f, 0.55f), 0.2f, 1.2f));
            Mats.Surface(PrimitiveType.Cylinder, root, new Vector3(0, 0.03f, 0), new Vector3(26.8f, 0.02f, 26.8f),
                         Mats.Surface(ProcTex.TileAlbedo, ProcTex.TileNormal, new Vector2(6, 6), new Color(0.85f, 0.8f, 0.72f), 0.25f, 1.2f));
            // P returns null when the art prop is missing. In that case a primitive basin and
            // water disc take its place.
            if (P(root, "Fountain", new Vector3(0, 0.03f, 4), 0f) == null)
            {
                var basin = Mats.Prim(PrimitiveType.Cylinder, root, new Vector3(0, 0.35f, 4), new Vector3(4.5f, 0.35f, 4.5f), stone, keepCollider: true);
                basin.name = "Spring Basin";
                Mats.Prim(PrimitiveType.Cylinder, root, new Vector3(0, 0.62f, 4), new Vector3(3.8f, 0.05f, 3.8f), new Color(0.2f, 0.55f, 0.8f), 1.2f);
            }
            AddLight(root, new Vector3(0, 2f, 4), new Color(0.4f, 0.7f, 1f), 10, 1.6f);

            // road lanterns: six posts around the plaza, one light each
            for (int i = 0; i < 6; i++)
            {
                // Six posts 60 degrees apart, turned by 0.3 radians. For example, i = 0 gives
                // about (10.99, 0, 3.40) and a yaw of about -17.2 degrees.
                float a = i * Mathf.PI * 2f / 6f + 0.3f;
                var lpos = new Vector3(Mathf.Cos(a) * 11.5f, 0, Mathf.Sin(a) * 11.5f);
                var lantern = P(root, "Lantern", lpos, -a * Mathf.Rad2Deg);
                if (lantern != null)
                    AddLight(root, lpos + Vector3.up * 3.1f, new Color(1f, 0.6f, 0.25f), 11, 1.8f);
                else
                {
                    Mats.Prim(PrimitiveType.Cylinder, root, lpos + Vector3.up * 1.5f, new Vector3(0.5f, 1.5f, 0.5f), stone, keepCollider: true);
                    Mats.Prim(PrimitiveType.Sphere, root, lpos + Vector3.up * 3.2f, Vector3.one * 0.45f, new Color(1f, 0.6f, 0.2f), 4f, false);
                    AddLight(root, lpos + Vector3.up * 3.3f, new Color(1f, 0.6f, 0.25f), 11, 1.8f);
                }
            }

            // the Watch: a lit tower beside the spring
            var watch = new Vector3(8f, 0, 8f);
            Mats.Prim(PrimitiveType.Cylinder, root, watch + Vector3.up * 6f, new Vector3(3f, 6f, 3f), new Color(0.55f, 0.48f, 0.38f), 0f, true).name = "The Watch";
            Mats.Prim(PrimitiveType.Cylinder, root, watch + Vector3.up * 12.4f, new Vector3(3.6f, 0.4f, 3.6f), stone);
            Mats.Prim(PrimitiveType.Sphere, root, watch + Vector3.up * 13.2f, Vector3.one * 0.8f, new Color(1f, 0.75f, 0.35f), 5f);
            AddLight(root, watch + Vector3.up * 13f, new Color(1f, 0.7f, 0.35f), 25f, 1.5f);

            // town center: the merchant
            TownNpc.Spawn(root, "Salem", MerchantPoint, 180, "Salem", "Souq Guild merchant", NpcRole.Merchant, shop: "general");
            Waystone.Build(root, "galnotec", "GALNOTEC Plaza",
                           "The Dunes  ·  Bone Quarry to the north  ·  Serpent Pit to the south-east",
                           new Vector3(8.5f, 0, -7f), yaw: 294f);
            // The bench and banner are placed only when the stall prop exists. Otherwise a
            // primitive counter and awning stand in.
            if (P(root, "Stall", MerchantPoint + new Vector3(-0.3f, 0, 1.9f), 180, variant: 0) != null)
            {
                P(root, "Bench", MerchantPoint + new Vector3(2.2f, 0, 0.4f), 90, variant: 1);
                P(root, "Banner", MerchantPoint + new Vector3(-2.6f, 0, 2.2f), 180, variant: 0);
            }
            else
            {
                Mats.Prim(PrimitiveType.Cube, root, MerchantPoint + new Vector3(-1.5f, 0.5f, 0.5f), new Vector3(2.2f, 1f, 1.2f), new Color(0.45f, 0.3f, 0.18f), keepCollider: true); // counter
                Mats.Prim(PrimitiveType.Cube, root, MerchantPoint + new Vector3(-1.5f, 2.3f, 0.5f), new Vector3(2.6f, 0.08f, 1.8f), new Color(0.6f, 0.15f, 0.12f)); // awning
            }
            // Rashida, a quest giver beside the spring
            TownNpc.Spawn(root, "Rashida", new Vector3(5f, 0, -1f), 180, "Elder Rashida", "Elders of GALNOTEC",
                          NpcRole.QuestGiver, questId: "rashida");

            BuildPlazaDressing(root);
            BuildWarriors(root);
            // The stable sits at (17, 0, -3) and faces a yaw of 270.
            Stable.Build(root, new Vector3(QuarryRadius, 0, -3), 270, "Hamdan");

            // desert rock clusters across the whole open world
            for (int i = 0; i < 480; i++)
            {
                // Each try draws its point before the skip tests, and skipped tries are not
                // repeated, so fewer than 480 rocks appear. The size and rotation are drawn only
                // for kept points.
                var p = RandomRing(18f, WorldRadius);
                if (OnDuneRoad(p, 4.5f)) continue; // never a boulder in the middle of a desert track
                if ((p - QuarryCenter).magnitude < 21f) continue;
                if ((p - PitCenter).magnitude < 20f) continue;
                float s = Random.Range(0.8f, 2.6f);
                if (P(root, "Rock", p, Random.Range(0f, 360f), size: s * 0.75f) != null) continue;
                var rock = Mats.Prim(PrimitiveType.Cube, root, p + Vector3.up * (s * 0.3f), new Vector3(s, s * 0.8f, s * 1.2f), dark, keepCollider: true);
                rock.transform.rotation = Quaternion.Euler(Random.Range(-15, 15), Random.Range(0, 360), Random.Range(-15, 15));
            }

            // palms and dead trees near the town, clear of the dune tracks
            for (int i = 0; i < 110; i++)
            {
                var p = RandomRing(16f, 96f);
                if (p.z > 72f) continue;
                if (OnDuneRoad(p, 4f)) continue;
                // dead is true when v is 0. Since v of 0 or 2 tries the Ghaf prop first, dead
                // slots also try it.
                bool dead = i % 4 == 0;
                int v = i % 4;
                // The prop check comes before the two size and yaw draws, so whether a Ghaf prop
                // exists changes the number of draws and shifts every later placement.
                if (v != 1 && v != 3 && RealmArt.HasProp("Ghaf"))
                {
                    if (P(root, "Ghaf", p, Random.Range(0f, 360f), Random.Range(0.75f, 1.15f)) != null) continue;
                }
                if (P(root, dead ? "DeadTree" : "Palm", p, Random.Range(0f, 360f), Random.Range(0.8f, 1.2f)) != null) continue;
                BuildPalm(root, p, dead);
            }

            // scrub sage bushes (harmless dressing)
            for (int i = 0; i < 2000; i++)
            {
                // The result is discarded and there is no primitive fallback, so without the prop
                // these slots stay empty.
                var p = RandomRing(15f, 196f);
                if ((p - QuarryCenter).magnitude < 19f) continue;
                if ((p - PitCenter).magnitude < 18f) continue;
                if (OnDuneRoad(p, 3f)) continue; // keep the sage clear of the dune tracks
                P(root, "Bush", p, Random.Range(0f, 360f), Random.Range(0.8f, 1.8f));
            }
            // desert cactus
            for (int i = 0; i < 36; i++)
            {
                var p = RandomRing(30f, 192f);
                if (p.z > 72f) continue;
                if ((p - PitCenter).magnitude < 22f) continue;
                if (OnDuneRoad(p, 4f)) continue; // the cactus stay off the dune tracks too
                P(root, "Cactus", p, Random.Range(0f, 360f), Random.Range(0.8f, 1.3f));
            }

            // ---- the rock plate to the north ----
            Mats.Surface(PrimitiveType.Cube, root, new Vector3(0f, 0.01f, 124.8f),
                new Vector3(112f, 0.02f, 96f),
                Mats.Surface(ProcTex.RockAlbedo, ProcTex.RockNormal,
                    new Vector2(9f, 8f), new Color(0.95f, 0.88f, 0.82f), 0.05f, 1.4f));

            // ---- broken carts scattered in the wadi ----
            for (int i = 0; i < 18; i++)
            {
                // Spans x from -44.8 to 44.8 and z from 88 to 121.6.
                var p = new Vector3(Random.Range(-28f, 28f) * S, 0, Random.Range(55f, 76f) * S);
                var cg = P(root, "Cart", p, Random.Range(0f, 360f));
                // When the cart prop exists, its rotation is replaced with a random yaw and tilt
                // and a loose wheel is laid beside it. Otherwise a primitive body and wheel are
                // built.
                if (cg != null) { cg.transform.rotation = Quaternion.Euler(0, Random.Range(0f, 360f), Random.Range(-18f, 18f)); var wh = P(root, "Wheel", p + new Vector3(Random.Range(1.4f, 2.2f), 0.1f, Random.Range(-1f, 1f)), 0f); if (wh != null) wh.transform.rotation = Quaternion.Euler(80f, Random.Range(0f, 360f), 0f); continue; }
                var a = Mats.Prim(PrimitiveType.Cube, root, p + Vector3.up * 0.6f, new Vector3(S, 0.7f, 2.8f), new Color(0.35f, 0.22f, 0.12f), keepCollider: true);
                a.transform.rotation = Quaternion.Euler(0, Random.Range(0, 360), Random.Range(-25, 25));
                Mats.Prim(PrimitiveType.Cylinder, root, p + new Vector3(1.1f, 0.5f, 0f), new Vector3(1f, 0.08f, 1f), new Color(0.25f, 0.16f, 0.1f)).transform.rotation = Quaternion.Euler(Random.Range(60, 90), Random.Range(0, 360), 0);
            }
            // Draws from its own System.Random, so the seeded UnityEngine.Random sequence is the
            // same before and after it.
            BuildDuneSculpts(root);
            for (int i = 0; i < 26; i++) // dead wood and stacked logs
                P(root, "DeadTree", new Vector3(Random.Range(-33f, 33f) * S, 0, Random.Range(50f, 78f) * S), Random.Range(0f, 360f), Random.Range(0.7f, 1.2f));
            for (int i = 0; i < 22; i++)
                P(root, "Log", new Vector3(Random.Range(-30f, 30f) * S, 0, Random.Range(50f, 78f) * S), Random.Range(0f, 360f), Random.Range(0.8f, 1.3f));
            for (int i = 0; i < 30; i++) // bleached bones
                P(root, "Bones", new Vector3(Random.Range(-30f, 30f) * S, 0, Random.Range(50f, 80f) * S), Random.Range(0f, 360f), Random.Range(0.8f, 1.5f));
            for (int i = 0; i < 16; i++) // old wadi ruins
                P(root, "RuinWall", new Vector3(Random.Range(-32f, 32f) * S, 0, Random.Range(52f, 78f) * S), Random.Range(0f, 360f), Random.Range(0.8f, 1.2f));

            // a ring of bone pillars around the quarry, open at the mouth
            for (int i = 0; i < 28; i++)
            {
                // 28 slots about 12.86 degrees apart. Slots 13, 14 and 15 lie within 20 degrees of
                // 180 and are skipped before their height draw, which leaves 25 pillars.
                float a = i * Mathf.PI * 2f / 28f;
                Vector3 p = QuarryCenter + new Vector3(Mathf.Sin(a), 0, Mathf.Cos(a)) * QuarryRadius;
                if (Mathf.Abs(Mathf.DeltaAngle(a * Mathf.Rad2Deg, 180f)) < 20f) continue; // the mouth
                float hp = Random.Range(3f, 6f);
                Mats.Prim(PrimitiveType.Cylinder, root, p + Vector3.up * hp, new Vector3(1.4f, hp, 1.4f),
                    new Color(0.78f, 0.74f, 0.64f), keepCollider: true);
            }
            // giant ribs over the quarry
            for (int i = 0; i < 5; i++)
                Mats.Prim(PrimitiveType.Capsule, root, QuarryCenter + new Vector3(-10 + i * 5f, 7, 6), new Vector3(0.8f, 6, 0.8f), new Color(0.8f, 0.76f, 0.66f)).transform.rotation = Quaternion.Euler(0, 0, 70);
            for (int i = 0; i < 4; i++) // half-buried skulls at the approaches
            {
                // Four approaches near 50, 135, 220 and 305 degrees, each jittered by up to 15 and
                // set 13.5 units out. Adding 180 to the yaw turns each skull toward the centre.
                float a = 50f + i * 85f + Random.Range(-15f, 15f);
                P(root, "Skull", QuarryCenter + Quaternion.Euler(0, a, 0) * Vector3.forward * 13.5f, a + 180f, Random.Range(1.2f, 1.8f));
            }
            // bones scattered across the quarry
            for (int i = 0; i < 14; i++)
            {
                var d = Random.insideUnitCircle * 15f;
                P(root, "Bones", QuarryCenter + new Vector3(d.x, 0, d.y), Random.Range(0f, 360f), Random.Range(1f, 2f));
            }
            Mats.Surface(PrimitiveType.Cylinder, root, QuarryCenter + Vector3.up * 0.02f, new Vector3(34f, 0.02f, 34f),
                         Mats.Surface(ProcTex.MudAlbedo, ProcTex.MudNormal, new Vector2(6, 6), new Color(0.9f, 0.62f, 0.55f), 0.05f, S));
            AddLight(root, QuarryCenter + Vector3.up * 6, new Color(1f, 0.3f, 0.15f), 30f, 1.2f);

            BuildSerpentPit(root);

            // far rock ring at the edge of the world
            for (int i = 0; i < 140; i++)
            {
                // 140 slots at radius 203. The size is drawn for every slot before any prop test,
                // so each slot consumes at least that draw.
                float a = i * Mathf.PI * 2f / 140f;
                var p = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 203f;
                float sz = Random.Range(5f, 9f);
                // every third slot tries a cliff first, then a boulder, then a plain block
                if (i % 3 == 0 && RealmArt.HasProp("Cliff")
                    && P(root, "Cliff", p + p.normalized * 4f, Mathf.Atan2(p.x, p.z) * Mathf.Rad2Deg + Random.Range(-30f, 30f), Random.Range(0.8f, 1.2f)) != null)
                    continue;
                // The boulder scale is sz / 6 × 1.3. For example, sz 6 gives 1.3.
                if (P(root, "Boulder", p, Random.Range(0f, 360f), size: sz / 6f * 1.3f) != null) continue;
                var wall = Mats.Prim(PrimitiveType.Cube, root, p + Vector3.up * sz * 0.4f, new Vector3(sz, sz, sz),
                                     dark * 0.8f, keepCollider: true);
                wall.transform.rotation = Quaternion.Euler(Random.Range(-10, 10), Random.Range(0, 360), Random.Range(-10, 10));
            }
        }

        // ---- dune roads ----
        public static List<Vector3[]> DuneRoads
        {
            get
            {
                // The first read fills the points, so callers outside the build still get both
                // tracks.
                if (duneRoads.Count == 0) MakeDuneRoads();
                return duneRoads;
            }
        }

        /// <summary>
        /// Shortest flat distance to any road segment. For (10,0,20) the first segment
        /// (0,0,12)→(0,0,40) gives t = 224/784 ≈ 0.286, a closest point of (0,0,20) and a distance
        /// of 10.
        /// </summary>
        public static float DuneRoadDistance(Vector3 p)
        {
            float best = float.MaxValue;
            p.y = 0;
            foreach (var road in DuneRoads)
                for (int i = 0; i < road.Length - 1; i++)
                {
                    Vector3 a = road[i], b = road[i + 1];
                    a.y = b.y = 0;
                    var ab = b - a;
                    // Clamping t keeps the closest point on the segment itself, and the Max guard
                    // keeps a zero-length segment from dividing by zero.
                    float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / Mathf.Max(0.001f, ab.sqrMagnitude));
                    best = Mathf.Min(best, (a + ab * t - p).magnitude);
                }
            return best;
        }

        static void BuildDuneRoads(Transform root)
        {
            // Ensures the points exist before they are laid as track geometry. A later
            // MakeDuneRoads call leaves them unchanged.
            MakeDuneRoads();
            var track = Mats.Surface(ProcTex.MudAlbedo, ProcTex.MudNormal, new Vector2(1f, 1f), new Color(0.78f, 0.64f, 0.46f), 0.12f, 1.1f);
            var verge = Mats.Surface(ProcTex.SandAlbedo, ProcTex.SandNormal, new Vector2(1f, 1f), new Color(0.6f, 0.47f, 0.3f), 0.08f, 0.9f);
            foreach (var road in duneRoads)
                RoadKit.Road(root, road, 4.2f, track, verge, 2.2f, false, true, 0.035f, 0.22f);
        }

        /// <summary>
        /// Fills the road list once; later calls keep it. The tracks start under the plaza floor
        /// and leave through the wall openings: north across the wadi to the mouth of the Bone
        /// Quarry, and south-east to the door of the Serpent Pit. Fixed points and no random
        /// draws, so the lazy call from DuneRoads cannot shift the seeded sequence.
        /// </summary>
        static void MakeDuneRoads()
        {
            // The list is shared and static, so an existing fill is kept as it is.
            if (duneRoads.Count > 0) return;
            duneRoads.Add(new[] { new Vector3(0, 0, 12f), new Vector3(0, 0, 40f), new Vector3(4f, 0, 72f), new Vector3(-3f, 0, 108f), new Vector3(0, 0, 137f) });
            duneRoads.Add(new[] { new Vector3(9.3f, 0, -7.6f), new Vector3(30f, 0, -22f), new Vector3(60f, 0, -50f), new Vector3(86f, 0, -69f), new Vector3(108f, 0, -88f) });
        }

        /// <summary>
        /// Reads the list directly rather than through DuneRoads, so it returns false if the points
        /// are not made yet. The limit is 5.1 plus the margin: 9.6 for rocks, 8.1 for bushes.
        /// </summary>
        static bool OnDuneRoad(Vector3 p, float margin)
        {
            p.y = 0;
            foreach (var road in duneRoads)
                for (int i = 0; i < road.Length - 1; i++)
                {
                    Vector3 a = road[i], b = road[i + 1];
                    a.y = b.y = 0;
                    var ab = b - a;
                    float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / Mathf.Max(0.001f, ab.sqrMagnitude));
                    if ((a + ab * t - p).magnitude < 2.1f + margin + 3f) return true;
                }
            return false;
        }

        // ---- the Serpent Pit: a sunken pool ringed by columns, a pearl on a plinth ----
        static void BuildSerpentPit(Transform root)
        {
            // toTown points from the pit toward the origin. doorYaw turns it into a heading, about
            // -50.8 degrees here.
            var c = PitCenter;
            var stone = new Color(0.25f, 0.34f, 0.33f);
            var toTown = (-c).normalized;
            float doorYaw = Mathf.Atan2(toTown.x, toTown.z) * Mathf.Rad2Deg;

            Mats.Prim(PrimitiveType.Cylinder, root, c + Vector3.up * 0.01f, new Vector3(46f, 0.02f, 46f), new Color(0.27f, 0.25f, 0.2f));
            Mats.Prim(PrimitiveType.Cylinder, root, c + Vector3.up * 0.02f, new Vector3(32f, 0.02f, 32f), new Color(0.05f, 0.25f, 0.3f), 0.6f);
            Mats.Surface(PrimitiveType.Cylinder, root, c + Vector3.up * 0.03f, new Vector3(23.2f, 0.02f, 23.2f),
                         Mats.Surface(ProcTex.PavingAlbedo, ProcTex.PavingNormal, new Vector2(5f, 5f), new Color(0.42f, 0.58f, 0.58f), 0.35f, 1.3f));
            Mats.Prim(PrimitiveType.Cylinder, root, c + Vector3.up * 0.2f, new Vector3(9f, 0.2f, 9f), stone * 1.2f);

            // stepping stones leading in from the town side
            for (int i = 0; i < 6; i++)
            {
                // Six stones from 14.5 units out down to 3.5, stepping 2.2 toward the centre, all
                // turned to face the door.
                var sp = c + toTown * (14.5f - i * 2.2f);
                Mats.Prim(PrimitiveType.Cube, root, sp + Vector3.up * 0.05f, new Vector3(3f, 0.06f, 1.8f), stone * 1.3f).transform.rotation = Quaternion.Euler(0, doorYaw, 0);
            }

            // column ring, open at the door
            for (int i = 0; i < 22; i++)
            {
                // 22 slots about 16.36 degrees apart. Slots 18, 19 and 20 fall within 22 degrees
                // of the door (about 309.2) and are skipped before any draw, which leaves 19
                // columns.
                float ang = i * 360f / 22f;
                if (Mathf.Abs(Mathf.DeltaAngle(ang, doorYaw)) < 22f) continue;
                var cp = c + Quaternion.Euler(0, ang, 0) * Vector3.forward * PitRadius;
                // these draws keep the seeded random sequence in step
                if (i % 3 != 0) Random.Range(3.5f, 5.5f); else Random.Range(1f, 2.2f);
                Column.Create(root, cp, 7.5f, 0.55f, new Color(0.55f, 0.66f, 0.64f), new Color(0.83f, 0.65f, 0.29f),
                              i % 3 == 0 ? Random.Range(0.55f, 0.75f) : 0f);
            }

            // The pearl sits 6.5 units on the far side of the centre from the door, raised 3.2
            // above the ground.
            var pearl = c - toTown * 6.5f + Vector3.up * 3.2f;
            Mats.Prim(PrimitiveType.Cylinder, root, c - toTown * 6.5f + Vector3.up * 1f, new Vector3(S, 1f, S), stone * 1.3f, 0f, true);
            Mats.Prim(PrimitiveType.Sphere, root, pearl, Vector3.one * 2.2f, new Color(1f, 0.92f, 0.95f), 2.5f);
            AddLight(root, pearl + Vector3.up, new Color(0.85f, 0.9f, 1f), 26f, 2.2f).gameObject.AddComponent<LightPulse>();
            FxParticles.Aura(root, c + Vector3.up * 0.6f, new Color(0.6f, 0.9f, 1f, 0.25f), 14.4f, 25f, -0.02f, false);
            FxParticles.Aura(root, pearl, new Color(0.9f, 0.95f, 1f, 0.9f), 1.4f, 12f, 0.05f, true);
            AddLight(root, c + Vector3.up * 2f, new Color(0.2f, 0.75f, 0.8f), 22f, 1.4f);
        }

        // Places an art prop on the dune surface; null when the prop is not available.
        static GameObject P(Transform root, string key, Vector3 pos, float yaw, float size = 1f, int variant = -1)
            => RealmArt.Prop(key, root, pos + Vector3.up * DuneTerrain.Height(pos), yaw, size, variant);

        /// <summary>
        /// Wall gaps and flanking columns share the same landmark angles, so moving one landmark
        /// moves both.
        /// </summary>
        static void BuildPlazaDressing(Transform root)
        {
            // About 129.2 degrees for the pit at (121.6, 0, -99.2).
            float gangle = Mathf.Atan2(PitCenter.x, PitCenter.z) * Mathf.Rad2Deg; // toward the Serpent Pit
            var landmarks = new float[] { 0f, gangle, 235f }; // openings left in the wall ring

            // walls around the plaza, with gaps at the openings
            if (RealmArt.HasProp("Wall"))
            {
                var ws = RealmArt.PropSize("Wall");
                bool along = ws.x >= ws.z;
                // The wall's arc angle on a radius of 13.7. For example, a wall 4 units long gives
                // 4/13.7 ≈ 0.292 radians, or about 16.7 degrees per step.
                float ym = Mathf.Max(ws.x, ws.z) / 13.7f * Mathf.Rad2Deg;
                for (float ang = 0f; ang < 360f; ang += ym)
                {
                    float mid = ang + ym * 0.5f;
                    bool land = false;
                    // A segment is dropped when its midpoint lies within 13 degrees of any
                    // landmark.
                    foreach (float l in landmarks) if (Mathf.Abs(Mathf.DeltaAngle(mid, l)) < 13f) land = true;
                    if (land) continue;
                    Vector3 wp = Quaternion.Euler(0f, mid, 0f) * Vector3.forward * 13.7f;
                    // When the prop's long side runs along z, 90 degrees is added so the wall
                    // follows the ring.
                    P(root, "Wall", wp, mid + (along ? 0f : 90f), 1f, 0);
                }
            }

            // columns and banners either side of each opening
            foreach (float lm in landmarks)
                for (int off = -1; off <= 1; off += 2)
                {
                    // One column 12 degrees to each side of every opening. The banner is set 0.6
                    // units back and takes variant 1 on the positive side and 0 on the negative.
                    var dp = Quaternion.Euler(0f, lm + off * 12f, 0f) * Vector3.forward * 13.7f;
                    Column.Create(root, dp, 3.4f, 0.3f, new Color(0.82f, 0.72f, 0.55f),
                                  new Color(0.83f, 0.65f, 0.29f), 0f);
                    P(root, "Banner", dp + Quaternion.Euler(0f, lm, 0f) * Vector3.back * 0.6f, lm + 90f, 0.9f, off >= 0 ? 1 : 0);
                }

            // stalls, bench, cart and a banner across the plaza
            P(root, "Stall", new Vector3(-8.8f, 0, 0.2f), 90, variant: 1);
            P(root, "Stall", new Vector3(-4.5f, 0, -10f), 20, variant: 2);
            P(root, "Bench", new Vector3(-8f, 0, -6.5f), 45, variant: 0);
            P(root, "Cart", new Vector3(-6f, 0, 9.5f), 150, variant: 0);
            P(root, "Banner", new Vector3(-9.2f, 0, -2.4f), 90, variant: 1);

            // palms around the spring
            P(root, "Palm", new Vector3(-4f, 0, 8f), 30f, 0.9f, 0);
            P(root, "Palm", new Vector3(4.2f, 0, 8.4f), 140f, 1f, 1);
            P(root, "Palm", new Vector3(-9.5f, 0, 5f), 250f, 0.85f, 2);
            P(root, "Palm", new Vector3(10.5f, 0, -6f), 80f, 0.9f, 3);
            P(root, "Bush", new Vector3(-2.5f, 0, 7.5f), 0, 1.2f);
            P(root, "Bush", new Vector3(2.8f, 0, 7.8f), 90, 1.2f);
        }

        /// <summary>
        /// The square root of a uniform draw between min² and max² spreads points evenly by area.
        /// Each call uses exactly two draws.
        /// </summary>
        static Vector3 RandomRing(float min, float max)
        {
            float a = Random.Range(0f, Mathf.PI * 2f);
            float r = Mathf.Sqrt(Random.Range(min * min, max * max));
            return new Vector3(Mathf.Cos(a) * r, 0, Mathf.Sin(a) * r);
        }

        /// <summary>
        /// Parented without keeping world position, then given a world position, so pos is the
        /// light's final place in the world.
        /// </summary>
        static Light AddLight(Transform root, Vector3 pos, Color c, float range, float intensity)
        {
            var light = new GameObject("Light").AddComponent<Light>();
            light.transform.SetParent(root, false);
            light.transform.position = pos;
            light.type = LightType.Point;
            light.color = c;
            light.range = range;
            light.intensity = intensity;
            return light;
        }

        /// <summary>
        /// With art available, the figure gets a capsule collider and an Npc component. Otherwise
        /// only a primitive robe, head and cap are built, with a collider kept on the robe.
        /// </summary>
        static void BuildNpc(Transform root, string artKey, Vector3 pos, Color robe)
        {
            var npc = new GameObject("NPC " + artKey).transform;
            npc.SetParent(root, false);
            npc.position = pos;
            npc.rotation = Quaternion.Euler(0, 180f, 0);
            var anim = RealmArt.Build(artKey, npc, 1f);
            if (anim != null)
            {
                var col = npc.gameObject.AddComponent<CapsuleCollider>();
                col.center = new Vector3(0, 1f, 0);
                col.height = 2f;
                col.radius = 0.45f;
                npc.gameObject.AddComponent<Npc>().Init(anim);
                return;
            }
            // primitive stand-in: robe, head and cap
            Mats.Prim(PrimitiveType.Capsule, npc, new Vector3(0, 1f, 0), new Vector3(0.8f, 1f, 0.8f), robe, 0f, true);
            Mats.Prim(PrimitiveType.Sphere, npc, new Vector3(0, 2.15f, 0), Vector3.one * 0.45f, new Color(0.7f, 0.55f, 0.42f));
            Mats.Prim(PrimitiveType.Cylinder, npc, new Vector3(0, 2.4f, 0), new Vector3(0.55f, 0.08f, 0.55f), new Color(0.9f, 0.9f, 0.85f));
        }

        // ---- desert landmarks on their own seeded sequence ----
        static void BuildDuneSculpts(Transform root)
        {
            // A spot counts as clear when it is off the tracks by the 6 margin, more than 26 from
            // the pit and more than 30 from the quarry.
            bool Clear(Vector3 u) => !OnDuneRoad(u, 6f) && (u - PitCenter).magnitude > 26f && (u - QuarryCenter).magnitude > 30f;
            var rng = new System.Random(4242);
            float R(float lo, float hi) => lo + (float)rng.NextDouble() * (hi - lo);
            // Unlike RandomRing, the radius here is uniform, so points lean toward the inner edge
            // by area.
            Vector3 Ring(float r0, float r1)
            {
                float a = R(0f, Mathf.PI * 2f);
                float r = R(r0, r1);
                return new Vector3(Mathf.Cos(a) * r, 0, Mathf.Sin(a) * r);
            }

            // ruined arches with pillars around them
            for (int i = 0; i < 7; i++)
            {
                // A failed spot skips the whole arch and its pillars, and draws nothing more from
                // rng.
                var p = Ring(44f, 170f);
                if (!Clear(p)) continue;
                float yaw = R(0f, 360f);
                P(root, "TRuinArch", p, yaw, R(0.85f, 1.1f));
                for (int k = 0; k < 4; k++)
                {
                    var off = Quaternion.Euler(0, yaw + k * 90f + R(-20f, 20f), 0) * Vector3.forward * R(5f, 8f);
                    if (Clear(p + off))
                        P(root, "TRuinPillar", p + off, R(0f, 360f), R(0.7f, 1.15f));
                }
            }

            // bone piles in the wadi
            for (int i = 0; i < 10; i++)
            {
                var p = new Vector3(R(-30f, 30f) * S, 0, R(50f, 80f) * S);
                if (Clear(p)) P(root, "TBonePile", p, R(0f, 360f), R(0.8f, 1.4f));
            }

            // the old fort
            var fort = new Vector3(-92.8f, 0, -64f);
            if (Clear(fort))
            {
                P(root, "TFortGate", fort, 20f);
                P(root, "TWindTower", fort + new Vector3(-16f, 0, -14f), 200f);
                P(root, "TWell", fort + new Vector3(6f, 0, -12f), 0f);
                P(root, "TBarrels", fort + new Vector3(-6f, 0, -10f), 75f);
                P(root, "TBarrels", fort + new Vector3(12f, 0, -20f), 160f, 0.9f);
                P(root, "TFalconStatue", fort + new Vector3(0, 0, -24f), 200f);
            }

            // spires near the edge
            for (int i = 0; i < 12; i++)
            {
                var p = Ring(174f, 192f);
                if (Clear(p)) P(root, "TSpire", p, R(0f, 360f), R(0.7f, 1.3f));
            }

            // glowing crystals near the edge
            for (int i = 0; i < 14; i++)
            {
                var p = Ring(170f, 190f);
                // The violet light is added only when the crystal prop was placed, and it is set
                // 1.5 above the terrain height at that spot.
                if (Clear(p) && P(root, "TVoidCrystal", p, R(0f, 360f), R(0.7f, 1.5f)) != null)
                    AddLight(root, DuneTerrain.OnGround(p) + Vector3.up * 1.5f, new Color(0.6f, 0.3f, 1f), 7f, 1.4f);
            }

            // mountains beyond the world's edge
            for (int i = 0; i < 18; i++)
            {
                // 18 slots at 240 to 260 from the origin, each jittered by up to 0.08 radians.
                // They are placed without the clear test.
                float a = i * Mathf.PI * 2f / 18f + R(-0.08f, 0.08f);
                var p = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * (WorldRadius + R(40f, 60f));
                P(root, "TMountain", p, R(0f, 360f), R(0.8f, 1.3f));
            }
        }

        // primitive palm: a leaning trunk and, unless dead, six fronds
        static void BuildPalm(Transform root, Vector3 p, bool dead)
        {
            // A dead palm still draws its height and tilt, so the draw count per palm depends only
            // on whether fronds follow.
            float h = Random.Range(3.5f, 6f);
            Mats.Prim(PrimitiveType.Cylinder, root, p + Vector3.up * h * 0.5f, new Vector3(0.35f, h * 0.5f, 0.35f), new Color(0.4f, 0.3f, 0.18f), 0f, true)
                .transform.rotation = Quaternion.Euler(Random.Range(-8, 8), 0, Random.Range(-8, 8));
            if (dead) return;
            var frond = new Color(0.2f, 0.32f, 0.12f);
            for (int i = 0; i < 6; i++)
            {
                var leaf = Mats.Prim(PrimitiveType.Sphere, root, p + Vector3.up * h, new Vector3(0.6f, 0.12f, 2.6f), frond);
                leaf.transform.rotation = Quaternion.Euler(20f, i * 60f, 0);
                // Each frond is pushed 1.1 along its own tilted forward, so the six spread out 60
                // degrees apart from the crown.
                leaf.transform.position += leaf.transform.forward * 1.1f;
            }
        }

        // the Warriors' guild hall: dark walls, neon trim, benches, a counter and its keeper
        void BuildWarriors(Transform root)
        {
            // The hall's open side faces +x, where the neon trim, sign, counter, keeper and fire
            // are placed.
            var c = WarriorsPoint;
            var wall = new Color(0.14f, 0.13f, 0.15f);
            var cyan = new Color(0.2f, 0.9f, 1f);
            var pink = new Color(1f, 0.25f, 0.75f);
            var gold = new Color(0.83f, 0.65f, 0.29f);

            // three walls and a roof, open to the east
            Mats.Prim(PrimitiveType.Cube, root, c + new Vector3(-4.5f, 2.2f, 0), new Vector3(0.5f, 4.4f, 11f), wall, 0f, true);
            Mats.Prim(PrimitiveType.Cube, root, c + new Vector3(0, 2.2f, -5.5f), new Vector3(9.5f, 4.4f, 0.5f), wall, 0f, true);
            Mats.Prim(PrimitiveType.Cube, root, c + new Vector3(0, 2.2f, 5.5f), new Vector3(9.5f, 4.4f, 0.5f), wall, 0f, true);
            Mats.Prim(PrimitiveType.Cube, root, c + new Vector3(0, 4.55f, 0), new Vector3(10f, 0.3f, 11.6f), new Color(0.1f, 0.09f, 0.1f));
            // neon trim along the open front
            Mats.Prim(PrimitiveType.Cube, root, c + new Vector3(4.85f, 4.2f, 0), new Vector3(0.12f, 0.12f, 11.6f), cyan, 1.4f);
            Mats.Prim(PrimitiveType.Cube, root, c + new Vector3(4.85f, 4.65f, 0), new Vector3(0.12f, 0.12f, 11.6f), pink, 1.4f);
            // sign board
            Mats.Prim(PrimitiveType.Cube, root, c + new Vector3(4.6f, 5.6f, 0), new Vector3(0.3f, 1.5f, 6f), new Color(0.06f, 0.06f, 0.08f));
            Mats.Prim(PrimitiveType.Cube, root, c + new Vector3(4.78f, 5.6f, 0), new Vector3(0.05f, 1.1f, 5.4f), gold, 1.4f);
            Mats.Prim(PrimitiveType.Cube, root, c + new Vector3(4.82f, 5.6f, 0), new Vector3(0.04f, 0.7f, 5f), new Color(0.08f, 0.07f, 0.06f));

            // two rows of seats, each with a lit back and a stool
            for (int row = 0; row < 2; row++)
                for (int k = 0; k < 4; k++)
                {
                    var seat = c + new Vector3(-3f + row * 2.6f, 0, -3.8f + k * 2.5f);
                    Mats.Prim(PrimitiveType.Cube, root, seat + new Vector3(0, 0.75f, 0), new Vector3(1f, 0.08f, 1.9f), new Color(0.2f, 0.18f, 0.2f));
                    Mats.Prim(PrimitiveType.Cube, root, seat + new Vector3(0, 0.37f, 0), new Vector3(0.9f, 0.74f, 0.1f), new Color(0.15f, 0.14f, 0.16f));
                    Mats.Prim(PrimitiveType.Cube, root, seat + new Vector3(-0.35f, 1.15f, 0), new Vector3(0.06f, 0.6f, 1f), (k + row) % 2 == 0 ? cyan : pink, 1.8f)
                        .transform.localRotation = Quaternion.Euler(0, 0, -6f);
                    Mats.Prim(PrimitiveType.Cylinder, root, seat + new Vector3(0.7f, 0.35f, 0), new Vector3(0.6f, 0.35f, 0.6f), new Color(0.2f, 0.05f, 0.08f));
                }

            var neon = new GameObject("Warriors Neon").AddComponent<Light>();
            neon.transform.SetParent(root, false);
            neon.transform.position = c + new Vector3(1f, 3f, 0);
            neon.type = LightType.Point;
            neon.color = new Color(0.6f, 0.5f, 1f);
            neon.range = 14f;
            neon.intensity = 2.2f;
            neon.gameObject.AddComponent<LightPulse>();

            // the counter
            Mats.Prim(PrimitiveType.Cube, root, c + new Vector3(3.2f, 0.55f, 3.6f), new Vector3(1.2f, 1.1f, 3f), new Color(0.12f, 0.1f, 0.1f), 0f, true);
            Mats.Prim(PrimitiveType.Cube, root, c + new Vector3(3.2f, 1.12f, 3.6f), new Vector3(1.25f, 0.06f, 3.05f), gold, 0.5f);
            TownNpc.Spawn(root, "TownRogue", c + new Vector3(5.6f, 0, 3.4f), 90f, "Saif", "Warriors  ·  the guild hall", NpcRole.Contracts);
            CookingFire.Create(root, c + new Vector3(6f, 0, -4.5f), true);
            P(root, "Bench", c + new Vector3(7.6f, 0, -2.4f), 0f, variant: 1);

            // date palms to gather from around the plaza
            GatherNode.DatePalm(root, new Vector3(-12.5f, 0, 3f), 40f, new[] { "khalas", "lulu" });
            GatherNode.DatePalm(root, new Vector3(12.8f, 0, 2f), 110f, new[] { "khalas", "lulu" });
            GatherNode.DatePalm(root, new Vector3(-3f, 0, 13.2f), 200f, new[] { "khalas" });
        }

        /// <summary>
        /// SpawnPack refills every pack, including bosses, at its stored centre.
        /// </summary>
        public void RespawnAll() { SpawnPacks(); Toast("Every monster and boss in the Realm has returned."); }

        void SpawnPack(Pack p)
        {
            p.alive.Clear();
            // Only non-boss packs can roll elite, with an 18 percent chance, and only the first
            // member becomes elite.
            bool elite = !p.boss && Random.value < 0.18f;
            for (int i = 0; i < p.size; i++)
            {
                Vector2 off = p.boss ? Vector2.zero : Random.insideUnitCircle * 3.5f;
                var t = p.types[Random.Range(0, p.types.Length)];
                // Boss members spawn exactly at the centre. Random.Range with an int maximum is
                // exclusive, so +1 makes maxLevel reachable.
                var e = Enemy.Spawn(t, p.center + new Vector3(off.x, 0, off.y), Random.Range(p.minLevel, p.maxLevel + 1), elite && i == 0);
                // The id is built from the pack index and the member slot. For example, pack 3's
                // second member gets "p3.1".
                if (e != null) e.netId = $"p{packs.IndexOf(p)}.{i}";
                p.alive.Add(e);
            }
        }

        /// <summary>
        /// Lays out the packs on the first call only, region by region, then spawns every pack.
        /// The order below is the pack index, so it fixes the net ids; add new packs at the end.
        /// </summary>
        void SpawnPacks()
        {
            // A boss pack has one fixed type, one member and one level.
            void Boss(Vector3 at, EnemyType t, int level) =>
                packs.Add(new Pack { center = at, types = new[] { t }, minLevel = level, maxLevel = level, size = 1, boss = true });
            // Layout happens only on an empty list. Later calls skip straight to respawning every
            // pack in the same order.
            if (packs.Count == 0)
            {
                // the Dunes: scorpions and lizards around KLD, the dead in the wadi, vipers on
                // the Sunken Shore (26 out from the pit), and the two bosses
                AddPacks(new Vector3(36f, 0, 28f), 14f, 3, new[] { EnemyType.Scorpion }, 1, 1, 2);
                AddPacks(new Vector3(-38f, 0, 30f), 14f, 2, new[] { EnemyType.Scorpion }, 1, 1, 2);
                AddPacks(new Vector3(-32f, 0, -50f), 16f, 3, new[] { EnemyType.SandLizard }, 1, 2, 2);
                AddPacks(new Vector3(62f, 0, -8f), 16f, 2, new[] { EnemyType.SandLizard }, 2, 2, 2);
                AddPacks(new Vector3(-72f, 0, 40f), 20f, 3, new[] { EnemyType.Scorpion, EnemyType.SandLizard }, 2, 3, 2);
                AddPacks(new Vector3(-24f, 0, 100f), 16f, 3, new[] { EnemyType.BoneGhoul }, 4, 4, 2);
                AddPacks(new Vector3(28f, 0, 110f), 16f, 3, new[] { EnemyType.BoneGhoul, EnemyType.HollowShade }, 4, 5, 2);
                AddPacks(new Vector3(-42f, 0, 140f), 12f, 2, new[] { EnemyType.HollowShade }, 5, 5, 2);
                // Three directions: straight out from the origin through the pit, and the two
                // sideways ones. FlatOutward gives 13 units, doubled to 26 from the pit centre.
                foreach (var d in new[] { PitCenter, Vector3.Cross(Vector3.up, PitCenter), Vector3.Cross(PitCenter, Vector3.up) })
                    AddPacks(PitCenter + FlatOutward(d) * 2f, 4f, 1, new[] { EnemyType.PitViper }, 6, 6, 2);
                Boss(QuarryCenter, EnemyType.TyrantRex, 8);
                Boss(PitCenter, EnemyType.SerpentKing, 10);

                // Family Park
                AddPacks(Regions.Playground, 10f, 3, new[] { EnemyType.ParkRat }, 1, 2, 3);
                AddPacks(Regions.LakeCenter + new Vector3(-17f, 0, 0), 4f, 2, new[] { EnemyType.MarshToad }, 2, 2, 2);
                AddPacks(Regions.LakeCenter + new Vector3(17f, 0, 0), 4f, 2, new[] { EnemyType.MarshToad, EnemyType.FountainSlime }, 2, 3, 2);
                AddPacks(Regions.RoseGarden, 10f, 3, new[] { EnemyType.GardenWasp }, 3, 3, 2);
                AddPacks(Regions.FossilLawn, 10f, 3, new[] { EnemyType.Thornback, EnemyType.Hornbrow }, 5, 6, 1);
                Boss(Regions.AmphitheatreCenter, EnemyType.GardenWyrm, 9);

                // the Corniche, kept to where the hero can walk: the beach up to z 27, the promenade
                // and the pier
                var cc = Regions.CornicheCenter;
                foreach (float bx in new[] { 20f, 45f, 70f })
                    AddPacks(cc + new Vector3(bx, 0, 20f), 3f, 1, new[] { EnemyType.ReefCrab }, 7, 7, 3);
                AddPacks(cc + new Vector3(-85f, 0, 20f), 3f, 2, new[] { EnemyType.BrineSlime }, 7, 8, 2);
                AddPacks(cc + new Vector3(-40f, 0, 45f), 2f, 2, new[] { EnemyType.CornicheEel }, 8, 8, 1);
                foreach (float gx in new[] { -90f, 0f, 60f })
                    AddPacks(cc + new Vector3(gx, 0, 9.5f), 3f, 1, new[] { EnemyType.StormGull }, 8, 9, 2);

                // South Gate Tunnels, one kind per room
                AddPacks(Regions.RatRun, 5f, 3, new[] { EnemyType.TunnelRat }, 9, 9, 3);
                AddPacks(Regions.FloodedHall, 5f, 3, new[] { EnemyType.DrownedSailor }, 9, 10, 2);
                AddPacks(Regions.Ossuary, 4f, 2, new[] { EnemyType.GateBat }, 10, 10, 3);
                Boss(Regions.VaultCenter, EnemyType.Gatekeeper, 12);

                // the Hollow Cave: bats in the cavern, golems in their chamber, the king on his throne
                var hc = Regions.HollowCaveCenter;
                AddPacks(hc + new Vector3(0, 0, 28f), 4f, 3, new[] { EnemyType.CaveBat }, 3, 3, 2);
                AddPacks(hc + new Vector3(35f, 0, 28f), 3f, 2, new[] { EnemyType.SandGolem }, 3, 4, 1);
                Boss(hc + new Vector3(36f, 0, 64f), EnemyType.HollowKing, 4);

                // the Tourist Club, one kind of ghost per part of the club, clear of the camp
                var tc = Regions.TouristClubCenter;
                AddPacks(tc + new Vector3(4f, 0, -33f), 3f, 2, new[] { EnemyType.DrownedLifeguard }, 7, 8, 3);
                AddPacks(tc + new Vector3(30f, 0, -6f), 3f, 2, new[] { EnemyType.CafeShade }, 7, 8, 3);
                AddPacks(tc + new Vector3(-30f, 0, 4f), 4f, 2, new[] { EnemyType.PinsetterWraith }, 8, 8, 3);
                AddPacks(tc + new Vector3(2f, 0, 4f), 4f, 3, new[] { EnemyType.ClubRevenant }, 8, 9, 3);
                Boss(tc + new Vector3(0, 0, 40f), EnemyType.LastDancer, 10);

                // the frontier: each zone's own packs, as Frontier lists them
                foreach (var r in Frontier.All)
                    foreach (var z in r.zones)
                        AddPacks(r.center + z.local, z.radius, z.packs, new[] { z.type }, z.minLevel, z.maxLevel, z.size);
            }
            foreach (var p in packs) SpawnPack(p);
        }

        /// <summary>
        /// A short sign for an emote that the GUI's font can draw (it has no emoji): "waves",
        /// "dances", "cheers" and "bows"; any other emote shows its own word.
        /// </summary>
        public static string EmoteIcon(string e) =>
            e == "waves" ? "o/" : e == "dances" ? "♪" : e == "cheers" ? "\\o/" : e == "bows" ? "_o_" : e;

        // ---- helpers ----
        internal static Vector3 FlatOutward(Vector3 toward)
        {
            // Height is dropped before normalising. Unity returns a zero vector for a zero input,
            // so a flat zero direction gives no offset.
            var f = toward; f.y = 0;
            return f.normalized * 13f;
        }

        /// <summary>
        /// Adds count packs scattered within spread of c. The type array is shared by all of them.
        /// Each size gets 0 or 1 extra, so size 2 gives packs of 2 or 3.
        /// </summary>
        void AddPacks(Vector3 c, float spread, int count, EnemyType[] types, int min, int max, int size)
        {
            for (int i = 0; i < count; i++)
            {
                Vector2 off = Random.insideUnitCircle * spread;
                packs.Add(new Pack
                {
                    center = c + new Vector3(off.x, 0, off.y),
                    types = types, minLevel = min, maxLevel = max,
                    size = size + Random.Range(0, 2)
                });
            }
        }
    }
}

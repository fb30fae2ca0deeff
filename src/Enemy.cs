/*
 * Drives every hostile creature and boss. Spawn builds the GameObject with its controller, model
 * or primitive figure, per-type stats, level scaling and a Health component, and hooks Health.Died
 * and Health.Damaged to this class. Each frame Update either plays the death sink or, while the
 * hero is in aggro range, hands control to SerpentKing.Tick, BossUpdate or Chase. Otherwise the
 * enemy wanders near its spawn point. Hits arrive through TakeHit or RemoteHit, and each damage
 * event starts a brief white flash that UpdateFlash draws by swapping materials. The boss routines
 * share one bossState, one bossTimer and several cooldown fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Spawn adds the CharacterController before the Enemy, so Awake's GetComponent call finds it
    /// when AddComponent&lt;Enemy&gt; runs Awake immediately.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    public class Enemy : MonoBehaviour
    {
        /// <summary>
        /// These are defaults only. Spawn's per-type switch overwrites some of them, so a Scorpion
        /// keeps attackRange 1.8 and attackCooldown 1.4. Spawn then scales damage and xpReward by
        /// level, and the elite flag scales them further.
        /// </summary>
        public EnemyType type;
        public string displayName;
        public int level = 1;
        public float speed = 3.5f;
        public float damage = 6f;
        public float attackRange = 1.8f;
        public float attackCooldown = 1.4f;
        public float aggroRange = 11f;
        public int xpReward = 10;
        /// <summary>
        /// Assigned only at the end of Spawn. Until then it is null, which is why Update returns
        /// early when Health is null.
        /// </summary>
        public Health Health { get; private set; }
        /// <summary>
        /// Overwritten in Spawn with the controller radius after elite scaling. InRadius adds it to
        /// the query radius, and Chase adds it to the boss stop distance.
        /// </summary>
        public float Radius { get; private set; } = 0.6f;
        public string netId;
        /// <summary>
        /// True only while RemoteHit's TakeDamage call is running. If that hit kills, it stays
        /// true, and OnDied forgets the enemy instead of crediting the kill locally.
        /// </summary>
        private bool remoteKill;
        public bool isBoss;
        public bool isElite;
        /// <summary>
        /// Spawn copies this from the ground-snapped spawn position. Wander picks its targets
        /// within 5 units of it.
        /// </summary>
        public Vector3 home;

        private CharacterController cc;
        private Transform body;
        /// <summary>
        /// Decremented every frame in Update whether or not the enemy is attacking. Chase strikes
        /// once it is at or below zero, then resets it to attackCooldown.
        /// </summary>
        private float attackTimer;
        /// <summary>
        /// Remaining slow time. MoveSpeed multiplies speed by 0.45 while this is positive.
        /// </summary>
        private float slowTimer;
        private float wanderTimer;
        /// <summary>
        /// Set to 0.1 s by every Health.Damaged event. UpdateFlash shows the flash material until
        /// it runs out.
        /// </summary>
        private float flashTimer;
        /// <summary>
        /// Seconds since death. The three death branches in Update use it for tipping, sinking and
        /// the Destroy time.
        /// </summary>
        private float deathTimer;
        private Vector3 wanderTarget;

        /// <summary>
        /// Starting cooldowns for the boss moves. They tick down only inside the boss routines,
        /// which run only while the hero is engaged. So the Rex's first roar comes no sooner than
        /// 11 s into a fight, and the Wyrm's first breath no sooner than 3 s.
        /// </summary>
        private float stompCd = 4f;
        private float chargeCd = 6f;
        private float roarCd = 11f;
        private float breathCd = 3f;
        private float gustCd = 5f;
        private float emberCd = 8f;
        /// <summary>
        /// Impact points for the Wyrm's ember rain. They are filled when the windup starts, read
        /// again when it resolves, and cleared afterwards.
        /// </summary>
        private readonly List<Vector3> embers = new List<Vector3>();
        /// <summary>
        /// Hollow King slam cooldown. Its first slam comes 5 s after the king engages.
        /// </summary>
        private float slamCd = 5f;
        /// <summary>
        /// Set by any damage event. It stretches the aggro radius to 2.5 times aggroRange and
        /// speeds the animated move loop. Update clears it once the hero is out of that range.
        /// </summary>
        private bool provoked;
        /// <summary>
        /// renderers and originalMats are parallel arrays: originalMats[i] holds the shared
        /// materials of renderers[i]. The flash restores them, and the enrage branch and DressRex
        /// overwrite the snapshot.
        /// </summary>
        private Renderer[] renderers;
        private Material[][] originalMats;
        private ModelAnimator anim;
        private SerpentKing serpent;
        /// <summary>
        /// Set by Spawn's default case. Start reads it to run DressRex once the hierarchy is
        /// complete.
        /// </summary>
        private bool rexDressing;
        /// <summary>
        /// The aura that BossUpdate's enrage branch boosts. Only boss auras are stored here; elite
        /// and spectral auras are fire-and-forget.
        /// </summary>
        private ParticleSystem rexAura;
        /// <summary>
        /// Shared by the Rex's walking footstep puffs in Chase and by its charge dust in the
        /// Charging state.
        /// </summary>
        private float stepTimer;

        // HD-2D anim (creatures only, not bosses): strike lunge, hit flinch, motionless corpse.
        private float lungeT;
        /// <summary>
        /// Seconds left of the flinch pose. TakeHit sets it only when the model has no "hit" clip,
        /// and Motion counts it down.
        /// </summary>
        private float flinchT;
        private const float LungeTime = 0.38f;
        private const float FlinchTime = 0.25f;

        /// <summary>
        /// A global factor on enemy damage. With 0.85, a base damage of 10 at level 1 becomes 8.5.
        /// </summary>
        public const float Leniency = 0.85f;

        /// <summary>
        /// Every enabled Enemy, kept by OnEnable and OnDisable. It includes dead ones still
        /// sinking, which InRadius skips.
        /// </summary>
        public static readonly List<Enemy> All = new List<Enemy>();
        /// <summary>
        /// Cache of flash material arrays keyed by slot count. The arrays are shared across all
        /// enemies, so they are only ever handed out and never modified.
        /// </summary>
        private static readonly Dictionary<int, Material[]> FlashSets = new Dictionary<int, Material[]>();
        /// <summary>
        /// One flash material shared by all enemies, created by the first Awake.
        /// </summary>
        private static Material flashMat;

        /// <summary>
        /// Multipliers on damage for the Rex's charge, roar and stomp. RexStompRadius is both the
        /// stomp trigger distance and its hit radius.
        /// </summary>
        private const float RexChargeMult = 2.3f;
        private const float RexRoarMult = 3.6f;
        private const float RexStompMult = 2.4f;
        public const float RexStompRadius = 6.5f;

        /// <summary>
        /// The four Wyrm-like and the four Keeper-like bosses reuse the BreathWindup and GustWindup
        /// slots: for the keepers these mean cleave and spin. ChargeWindup, Charging, RoarWindup
        /// and StompWindup are used only by the Rex path.
        /// </summary>
        private enum BossState { Normal, ChargeWindup, Charging, RoarWindup, StompWindup, BreathWindup, GustWindup, EmberWindup }

        /// <summary>
        /// AddComponent in Spawn enables the component at once, so the enemy is already in All
        /// before Spawn finishes setting it up.
        /// </summary>
        private void OnEnable() { All.Add(this); }
        private void OnDisable() { All.Remove(this); }

        // Duel mode (Duels.cs): a proxy the REAL Hero fights back — her normal attack connects when
        // she's facing it, with its actual stats and her buffs. Immortal, inert, hidden from the
        // world: the duel is a test of the character, not of the monster.
        public bool DuelProxy { get; private set; }
        /// <summary>
        /// Call only after Spawn, because it writes Health. A max and current of 1e9 keep it alive
        /// through any normal hit. Update returns at once for a proxy, and TakeHit forwards its
        /// hits to Duels.Hit.
        /// </summary>
        public void MakeDuelProxy(string name)
        {
            DuelProxy = true;
            displayName = name;
            isBoss = false;
            Health.max = Health.current = 1e9f;
            // Only renderers that exist now are hidden. The CharacterController stays enabled.
            foreach (var r in GetComponentsInChildren<Renderer>()) r.enabled = false;
        }

        /// <summary>
        /// Read-only views of the boss state and aim vectors, so code outside this class can react
        /// to telegraphs.
        /// </summary>
        public bool ChargeWindup => bossState == BossState.ChargeWindup;
        public bool RoarWindup => bossState == BossState.RoarWindup;
        public bool StompWindup => bossState == BossState.StompWindup;
        public Vector3 ChargeDirection => chargeDir;
        public SerpentKing Serpent => serpent;

        /// <summary>
        /// These four types go to WyrmUpdate from BossUpdate, and the four in KeeperLike go to
        /// GatekeeperUpdate.
        /// </summary>
        bool WyrmLike => type == EnemyType.GardenWyrm || type == EnemyType.Saqr || type == EnemyType.StarReader || type == EnemyType.AlGhoul;
        bool KeeperLike => type == EnemyType.Gatekeeper || type == EnemyType.SandChampion || type == EnemyType.Faceless || type == EnemyType.LastDancer;
        public bool BreathWindup => bossState == BossState.BreathWindup;
        public bool GustWindup => bossState == BossState.GustWindup;
        public bool EmberWindup => bossState == BossState.EmberWindup;
        public Vector3 BreathDirection => breathDir;
        public IReadOnlyList<Vector3> Embers => embers;
        /// <summary>
        /// Each multiplier scales the level-scaled damage together with hero.DamageTakenMult. The
        /// public constants give the size of the breath strip, the gust circle and each ember
        /// circle.
        /// </summary>
        const float WyrmBreathMult = 2.6f, WyrmGustMult = 1.8f, WyrmEmberMult = 2.1f;
        public const float WyrmBreathLength = 16f, WyrmBreathWidth = 4.2f, WyrmGustRadius = 7.5f, WyrmEmberRadius = 2.6f;
        /// <summary>
        /// Direction locked when a breath or cleave windup starts, so the strike lands along the
        /// telegraphed line even if the hero moves.
        /// </summary>
        Vector3 breathDir;

        /// <summary>
        /// Set to the ground point when a Hollow King slam is announced, and cleared by the Slam
        /// coroutine after its 1 s delay. Non-null means a slam is pending.
        /// </summary>
        public Vector3? SlamAt { get; private set; }

        /// <summary>
        /// Every other type, including the Garden Wyrm and the Rex, falls to the orange default.
        /// </summary>
        Color BossTint => type == EnemyType.Saqr ? new Color(0.6f, 1f, 0.75f, 0.45f)
            : type == EnemyType.StarReader ? new Color(0.75f, 0.55f, 1f, 0.45f)
            : type == EnemyType.AlGhoul ? new Color(1f, 0.15f, 0.2f, 0.5f)
            : type == EnemyType.SandChampion ? new Color(1f, 0.82f, 0.4f, 0.4f)
            : type == EnemyType.Faceless ? new Color(0.6f, 0.3f, 0.9f, 0.45f)
            : type == EnemyType.LastDancer ? new Color(0.6f, 0.95f, 1f, 0.5f)
            : type == EnemyType.Gatekeeper ? new Color(0.4f, 0.95f, 0.8f, 0.4f)
            : new Color(1f, 0.45f, 0.1f, 0.45f);

        // Who the keeper-like bosses call for help as their health drops.
        EnemyType AddType => type == EnemyType.SandChampion ? EnemyType.SandGolem
            : type == EnemyType.Faceless ? EnemyType.CaveBat
            : type == EnemyType.LastDancer ? EnemyType.ClubRevenant : EnemyType.DrownedSailor;
        /// <summary>
        /// Cleave and spin multipliers and geometry for GatekeeperUpdate. The cleave strip is 9
        /// long and 6 wide, and the spin circle has radius 6.
        /// </summary>
        const float KeeperCleaveMult = 2.8f, KeeperSpinMult = 2f;
        public const float KeeperCleaveLength = 9f, KeeperCleaveWidth = 6f, KeeperSpinRadius = 6f;
        /// <summary>
        /// How many of the 75/50/25% summon thresholds have fired so far, from 0 to 3.
        /// </summary>
        int summonStage;
        /// <summary>
        /// Makes the Hollow King call its bats only once, the first frame its health is below half.
        /// </summary>
        bool kingCalled;
        /// <summary>
        /// Only the Gatekeeper reports these, although the other KeeperLike bosses enter the same
        /// states.
        /// </summary>
        public bool CleaveWindup => type == EnemyType.Gatekeeper && bossState == BossState.BreathWindup;
        public bool SpinWindup => type == EnemyType.Gatekeeper && bossState == BossState.GustWindup;

        // Qowm — enemies within a dome (all enemies, not only bosses).
        public static List<Enemy> InRadius(Vector3 pos, float radius)
        {
            var list = new List<Enemy>();
            foreach (var e in All)
            {
                if (e.Health.Dead) continue;
                // Dropping the height makes a tall boss on a slope count the same as one on flat
                // ground.
                var d = e.transform.position - pos; d.y = 0;
                if (d.magnitude <= radius + e.Radius) list.Add(e);
            }
            return list;
        }

        // Who keeps strict eyes on whom: boss weak-line focus.
        public Combat.Line? focus;

        // HD-2D creature design: dedicated Rig_ model + its pack animations (bosses keep their
        // authored ModelSculpts, beams and custom state machines — they're the one-offs that earn
        // hand work).
        static (string rig, string sculpt, Color tint) Design(EnemyType t)
        {
            Color w = Color.white;
            switch (t)
            {
                case EnemyType.Scorpion: return ("mon_scorpion", null, w);
                case EnemyType.SandLizard: return ("mon_lizard", null, w);
                case EnemyType.BoneGhoul: return ("mon_ghoul", null, w);
                case EnemyType.HollowShade: return ("mon_shade", null, w);
                case EnemyType.CafeShade: return ("mon_shade", null, new Color(0.7f, 1.15f, 1.1f));
                case EnemyType.PitViper: return ("mon_viper", null, w);
                case EnemyType.ParkRat: case EnemyType.TunnelRat: return ("mon_rat", null, w);
                case EnemyType.MarshToad: return ("mon_toad", null, w);
                case EnemyType.GardenWasp: return (null, "TMonHornet", w);
                case EnemyType.FountainSlime: return (null, "TMonSlime", w);
                case EnemyType.BrineSlime: return (null, "TMonSlime", w);
                case EnemyType.Thornback: return ("mon_thornback", null, w);
                case EnemyType.Hornbrow: return ("mon_hornbrow", null, w);
                case EnemyType.ReefCrab: return ("mon_crab", null, w);
                case EnemyType.CornicheEel: return ("mon_eel", null, w);
                case EnemyType.StormGull: return (null, "TMonGull", w);
                case EnemyType.GateBat: case EnemyType.CaveBat: return (null, "TMonBat", w);
                case EnemyType.DrownedSailor: return ("mon_sailor", null, w);
                case EnemyType.DrownedLifeguard: return ("mon_sailor", null, new Color(1.1f, 0.85f, 0.75f));
                case EnemyType.SandGolem: return ("mon_golem", null, w);
                case EnemyType.RockGolem: return ("mon_golem", null, new Color(0.7f, 0.72f, 0.78f));
                case EnemyType.WadiRaider: return ("mon_raider", null, w);
                case EnemyType.Hyena: return ("mon_hyena", null, w);
                case EnemyType.WadiWolf: return ("mon_wolf", null, w);
                case EnemyType.FrostWolf: return ("mon_wolf", null, new Color(0.85f, 0.95f, 1.25f));
                case EnemyType.HajarTroll: return ("mon_troll", null, w);
                case EnemyType.Wyvern: return ("mon_wyvern", null, w);
                case EnemyType.SandDrake: return ("mon_wyvern", null, new Color(1.25f, 1.05f, 0.7f));
                case EnemyType.Yeti: return ("mon_yeti", null, w);
                case EnemyType.FrostGiant: return ("mon_giant", null, w);
                case EnemyType.Scarab: return ("mon_scarab", null, w);
                case EnemyType.SandSpirit: return (null, "TMonSpirit", w);
                case EnemyType.Mummy: return ("mon_mummy", null, w);
                case EnemyType.PinsetterWraith: case EnemyType.ClubRevenant: return ("mon_wraith", null, w);
                case EnemyType.LastDancer: return ("boss_lastdancer", null, w);
                case EnemyType.Saqr: return ("boss_saqr", null, w);
                case EnemyType.SandChampion: return ("boss_champion", null, w);
                case EnemyType.StarReader: return ("boss_starreader", null, w);
                case EnemyType.Faceless: return ("boss_faceless", null, w);
                case EnemyType.HollowKing: return ("boss_hollow_king", null, w);
                case EnemyType.AlGhoul: return ("boss_al_ghoul", null, w);
                case EnemyType.Gatekeeper: return ("boss_gatekeeper", null, w);
                case EnemyType.GardenWyrm: return ("boss_garden_wyrm", null, w);
                default: return (null, null, w);
            }
        }

        /// <summary>
        /// Steps run in order: ground snap, controller, Enemy component, model, per-type stats and
        /// primitives, level and elite scaling, then Health and the flash snapshot. Health is added
        /// last and must exist before the first Update. Start runs later, so rexDressing and type
        /// are already set when it reads them.
        /// </summary>
        public static Enemy Spawn(EnemyType type, Vector3 pos, int level, bool elite = false)
        {
            var go = new GameObject(type.ToString());
            // Spawn snaps the given point to the terrain and stores it as home, so wandering stays
            // centred on the snapped point.
            go.transform.position = DuneTerrain.OnGround(pos);
            var cc = go.AddComponent<CharacterController>();
            var e = go.AddComponent<Enemy>();
            e.type = type; e.level = level; e.isElite = elite;
            e.home = go.transform.position;

            // All visuals hang under this "Body" child (the body field). Death tipping, sinking,
            // bobbing, lunges and the flash act on it, so the root transform and controller stay
            // put.
            var head = new GameObject("Body").transform;
            head.SetParent(go.transform, false);
            e.body = head;
            // Hand-made sculpt names for four bosses, tried only after the Design rig and the
            // Design sculpt both come up empty.
            string rexModel = type == EnemyType.HollowKing ? "THollowKing"
                : type == EnemyType.AlGhoul ? "TAlGhoul"
                : type == EnemyType.Gatekeeper ? "TGatekeeper"
                : type == EnemyType.GardenWyrm ? "TGardenWyrm" : null;
            var design = Design(type);
            // The model is tried in order: the Design rig with its tint, the Design sculpt, the
            // rexModel sculpt, and finally a build by type name. The first non-null result becomes
            // anim.
            var anim = design.rig != null
                ? RealmArt.Build("Rig_" + design.rig, head, 1f, design.tint)
                : null;
            // Bosses keep their authored ModelSculpts (the authored Tyrant Rex is even static) —
            // and hand-BUILT bosses (beams, turrets, states) without a model keep their build too.
            e.anim = anim ?? RealmArt.BuildSculpt(design.sculpt, head, 1f)
                ?? RealmArt.BuildSculpt(rexModel, head, 1f)
                ?? RealmArt.Build(type.ToString(), head);
            // Container for the primitive figure built in the switch. It is thrown away at the end
            // if a model loaded.
            var art = new GameObject("Primitive").transform;
            art.SetParent(head, false);

            // Each case sets name, base HP, damage, speed and XP, sometimes range and cooldown,
            // then the primitive parts and the controller capsule. Centre is half the height, so
            // the capsule's bottom rests on the pivot: height 1 and centre 0.5 for the Scorpion.
            float baseHp;
            switch (type)
            {
                case EnemyType.Scorpion:
                    e.displayName = "Dune Scorpion"; baseHp = 30; e.damage = 5; e.speed = 4.0f; e.xpReward = 12;
                    Mats.Prim(PrimitiveType.Cube, art, new Vector3(0, 0.35f, 0), new Vector3(1f, 0.4f, 1.3f), new Color(0.55f, 0.32f, 0.15f));
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0, 0.8f, -0.6f), Vector3.one * 0.35f, new Color(0.5f, 0.28f, 0.12f));
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0, 1.2f, -0.3f), Vector3.one * 0.3f, new Color(0.5f, 0.28f, 0.12f));
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0, 1.3f, 0.1f), Vector3.one * 0.25f, new Color(0.9f, 0.2f, 0.1f), 1.5f);
                    Mats.Prim(PrimitiveType.Cube, art, new Vector3(0.5f, 0.35f, 0.8f), new Vector3(0.25f, 0.2f, 0.5f), new Color(0.45f, 0.25f, 0.1f));
                    Mats.Prim(PrimitiveType.Cube, art, new Vector3(-0.5f, 0.35f, 0.8f), new Vector3(0.25f, 0.2f, 0.5f), new Color(0.45f, 0.25f, 0.1f));
                    cc.height = 1f; cc.radius = 0.6f; cc.center = new Vector3(0, 0.5f, 0); break;
                case EnemyType.SandLizard:
                    e.displayName = "Sand Lizard"; baseHp = 42; e.damage = 7; e.speed = 5.0f; e.xpReward = 15;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 0.4f, 0), new Vector3(0.6f, 0.9f, 0.6f), new Color(0.6f, 0.55f, 0.3f)).transform.localRotation = Quaternion.Euler(90, 0, 0);
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0, 0.5f, 0.9f), new Vector3(0.45f, 0.35f, 0.55f), new Color(0.55f, 0.5f, 0.25f));
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0.15f, 0.6f, 1.1f), Vector3.one * 0.1f, new Color(1f, 0.8f, 0.1f), 2f);
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(-0.15f, 0.6f, 1.1f), Vector3.one * 0.1f, new Color(1f, 0.8f, 0.1f), 2f);
                    cc.height = 1f; cc.radius = 0.6f; cc.center = new Vector3(0, 0.5f, 0); break;
                case EnemyType.BoneGhoul:
                    e.displayName = "Bone Ghoul"; baseHp = 60; e.damage = 10; e.speed = 3.2f; e.xpReward = 22;
                    e.attackCooldown = 1.6f;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 1.0f, 0), new Vector3(0.6f, 1.0f, 0.5f), new Color(0.8f, 0.78f, 0.7f));
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0, 2.1f, 0.1f), Vector3.one * 0.5f, new Color(0.85f, 0.83f, 0.75f));
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0.1f, 2.15f, 0.33f), Vector3.one * 0.1f, new Color(0.3f, 1f, 0.8f), 3f);
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(-0.1f, 2.15f, 0.33f), Vector3.one * 0.1f, new Color(0.3f, 1f, 0.8f), 3f);
                    cc.height = 2.2f; cc.radius = 0.45f; cc.center = new Vector3(0, 1.1f, 0); break;
                case EnemyType.HollowShade:
                    e.displayName = "Hollow Shade"; baseHp = 45; e.damage = 13; e.speed = 4.5f; e.xpReward = 26;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 1.2f, 0), new Vector3(0.7f, 1.1f, 0.7f), new Color(0.12f, 0.1f, 0.18f));
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0, 2.0f, 0.3f), Vector3.one * 0.18f, new Color(0.7f, 0.3f, 1f), 4f);
                    cc.height = 2.2f; cc.radius = 0.5f; cc.center = new Vector3(0, 1.1f, 0); break;
                case EnemyType.PitViper:
                    e.displayName = "Pit Viper"; baseHp = 55; e.damage = 12; e.speed = 4.6f; e.xpReward = 28;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 0.6f, 0), new Vector3(0.5f, 0.6f, 0.5f), new Color(0.2f, 0.4f, 0.25f));
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0, 1.2f, 0.3f), new Vector3(0.45f, 0.35f, 0.6f), new Color(0.25f, 0.45f, 0.28f));
                    cc.height = 1.4f; cc.radius = 0.5f; cc.center = new Vector3(0, 0.7f, 0); break;
                case EnemyType.ParkRat:
                    e.displayName = "Gutter Rat"; baseHp = 26; e.damage = 5f; e.speed = 5.2f; e.xpReward = 12;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 0.35f, 0), new Vector3(0.5f, 0.45f, 0.5f), new Color(0.35f, 0.3f, 0.28f)).transform.localRotation = Quaternion.Euler(90, 0, 0);
                    cc.height = 0.9f; cc.radius = 0.5f; cc.center = new Vector3(0, 0.45f, 0); break;
                case EnemyType.MarshToad:
                    e.displayName = "Marsh Toad"; baseHp = 40; e.damage = 7; e.speed = 3.6f; e.xpReward = 16;
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0, 0.5f, 0), new Vector3(1.0f, 0.8f, 1.1f), new Color(0.3f, 0.45f, 0.2f));
                    cc.height = 1.1f; cc.radius = 0.6f; cc.center = new Vector3(0, 0.55f, 0); break;
                case EnemyType.GardenWasp:
                    e.displayName = "Garden Hornet"; baseHp = 30; e.damage = 8; e.speed = 5.4f; e.xpReward = 17;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 1.3f, 0), new Vector3(0.45f, 0.5f, 0.45f), new Color(0.9f, 0.7f, 0.1f)).transform.localRotation = Quaternion.Euler(90, 0, 0);
                    cc.height = 1.6f; cc.radius = 0.5f; cc.center = new Vector3(0, 0.8f, 0); break;
                case EnemyType.FountainSlime:
                    e.displayName = "Fountain Slime"; baseHp = 58; e.damage = 6; e.speed = 2.6f; e.xpReward = 17;
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0, 0.55f, 0), new Vector3(1.2f, 1.0f, 1.2f), new Color(0.35f, 0.75f, 0.85f), 0.4f);
                    cc.height = 1.2f; cc.radius = 0.65f; cc.center = new Vector3(0, 0.6f, 0); break;
                case EnemyType.Thornback:
                    e.displayName = "Thornback"; baseHp = 115; e.damage = 13; e.speed = 3.2f; e.xpReward = 40;
                    e.attackRange = 2.4f; e.attackCooldown = 1.8f;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 1.2f, 0), new Vector3(1.4f, 1.6f, 1.4f), new Color(0.4f, 0.5f, 0.3f)).transform.localRotation = Quaternion.Euler(90, 0, 0);
                    cc.height = 2.6f; cc.radius = 1.0f; cc.center = new Vector3(0, 1.3f, 0); break;
                case EnemyType.Hornbrow:
                    e.displayName = "Hornbrow"; baseHp = 100; e.damage = 15; e.speed = 4.2f; e.xpReward = 42;
                    e.attackRange = 2.4f; e.attackCooldown = 1.7f;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 1.1f, 0), new Vector3(1.3f, 1.5f, 1.3f), new Color(0.55f, 0.45f, 0.35f)).transform.localRotation = Quaternion.Euler(90, 0, 0);
                    cc.height = 2.4f; cc.radius = 1.0f; cc.center = new Vector3(0, 1.2f, 0); break;
                // Bosses raise aggroRange and attackRange well above the defaults and set isBoss,
                // which sends them to BossUpdate instead of Chase. The Glow light is later moved
                // or brightened by DressRex and the enrage branch.
                case EnemyType.GardenWyrm:
                    e.displayName = "The Garden Wyrm"; baseHp = 3000; e.damage = 13; e.speed = 3.4f; e.xpReward = 700;
                    e.isBoss = true;
                    e.attackRange = 4.2f; e.aggroRange = 20f; e.attackCooldown = 2f;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 2.4f, 0), new Vector3(2.2f, 2.4f, 2.2f), new Color(0.3f, 0.5f, 0.25f)).transform.localRotation = Quaternion.Euler(70, 0, 0);
                    var wyrmGlow = new GameObject("Glow").AddComponent<Light>();
                    wyrmGlow.transform.SetParent(head, false);
                    wyrmGlow.transform.localPosition = new Vector3(0, 4.5f, 2.5f);
                    wyrmGlow.color = new Color(1f, 0.5f, 0.15f); wyrmGlow.range = 10; wyrmGlow.intensity = 2.2f;
                    cc.height = 5f; cc.radius = 2.2f; cc.center = new Vector3(0, 2.5f, 0); break;
                case EnemyType.ReefCrab:
                    e.displayName = "Reef Crab"; baseHp = 70; e.damage = 13; e.speed = 3.8f; e.xpReward = 34;
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0, 0.45f, 0), new Vector3(1.3f, 0.6f, 1.0f), new Color(0.85f, 0.35f, 0.25f));
                    cc.height = 1.0f; cc.radius = 0.65f; cc.center = new Vector3(0, 0.5f, 0); break;
                case EnemyType.CornicheEel:
                    e.displayName = "Corniche Eel"; baseHp = 65; e.damage = 15; e.speed = 4.8f; e.xpReward = 36;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 0.6f, 0), new Vector3(0.5f, 0.6f, 0.5f), new Color(0.2f, 0.35f, 0.55f));
                    cc.height = 1.4f; cc.radius = 0.5f; cc.center = new Vector3(0, 0.7f, 0); break;
                case EnemyType.BrineSlime:
                    e.displayName = "Brine Slime"; baseHp = 85; e.damage = 11; e.speed = 2.6f; e.xpReward = 34;
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0, 0.6f, 0), new Vector3(1.3f, 1.1f, 1.3f), new Color(0.3f, 0.6f, 0.8f), 0.4f);
                    cc.height = 1.3f; cc.radius = 0.7f; cc.center = new Vector3(0, 0.65f, 0); break;
                case EnemyType.StormGull:
                    e.displayName = "Storm Gull"; baseHp = 50; e.damage = 14; e.speed = 6.0f; e.xpReward = 34;
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0, 1.4f, 0), new Vector3(0.9f, 0.4f, 0.6f), new Color(0.9f, 0.9f, 0.92f));
                    cc.height = 1.8f; cc.radius = 0.5f; cc.center = new Vector3(0, 0.9f, 0); break;
                case EnemyType.TunnelRat:
                    e.displayName = "Tunnel Rat"; baseHp = 55; e.damage = 13; e.speed = 5.4f; e.xpReward = 36;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 0.45f, 0), new Vector3(0.6f, 0.55f, 0.6f), new Color(0.3f, 0.28f, 0.32f)).transform.localRotation = Quaternion.Euler(90, 0, 0);
                    cc.height = 1.1f; cc.radius = 0.55f; cc.center = new Vector3(0, 0.55f, 0); break;
                case EnemyType.DrownedSailor:
                    e.displayName = "Drowned Sailor"; baseHp = 95; e.damage = 18; e.speed = 3.4f; e.xpReward = 48;
                    e.attackCooldown = 1.6f;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 1.0f, 0), new Vector3(0.6f, 1.0f, 0.5f), new Color(0.55f, 0.7f, 0.62f));
                    cc.height = 2.2f; cc.radius = 0.45f; cc.center = new Vector3(0, 1.1f, 0); break;
                case EnemyType.GateBat:
                    e.displayName = "Gate Bat"; baseHp = 60; e.damage = 17; e.speed = 5.4f; e.xpReward = 44;
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0, 1.4f, 0), new Vector3(1.0f, 0.5f, 0.6f), new Color(0.25f, 0.15f, 0.3f));
                    cc.height = 2.0f; cc.radius = 0.55f; cc.center = new Vector3(0, 1.0f, 0); break;
                case EnemyType.Gatekeeper:
                    e.displayName = "The Gatekeeper"; baseHp = 3400; e.damage = 11; e.speed = 3.2f; e.xpReward = 1000;
                    e.isBoss = true;
                    e.attackRange = 3.8f; e.aggroRange = 18f; e.attackCooldown = 2f;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 3.0f, 0), new Vector3(1.8f, 3.0f, 1.4f), new Color(0.75f, 0.6f, 0.35f));
                    var keepGlow = new GameObject("Glow").AddComponent<Light>();
                    keepGlow.transform.SetParent(head, false);
                    keepGlow.transform.localPosition = new Vector3(0, 5.5f, 1.5f);
                    keepGlow.color = new Color(0.45f, 0.95f, 0.8f); keepGlow.range = 12; keepGlow.intensity = 2.4f;
                    cc.height = 6f; cc.radius = 1.6f; cc.center = new Vector3(0, 3f, 0); break;
                case EnemyType.SandGolem:
                    e.displayName = "Sandstone Golem"; baseHp = 160; e.damage = 16; e.speed = 2.6f; e.xpReward = 70;
                    e.attackRange = 2.2f; e.attackCooldown = 1.9f;
                    Mats.Prim(PrimitiveType.Cube, art, new Vector3(0, 1.4f, 0), new Vector3(1.6f, 2.6f, 1.2f), new Color(0.8f, 0.66f, 0.46f));
                    cc.height = 3f; cc.radius = 0.9f; cc.center = new Vector3(0, 1.5f, 0); break;
                case EnemyType.WadiRaider:
                    e.displayName = "Wadi Raider"; baseHp = 70; e.damage = 10; e.speed = 4.2f; e.xpReward = 30;
                    cc.height = 2f; cc.radius = 0.5f; cc.center = new Vector3(0, 1f, 0); break;
                case EnemyType.Hyena:
                    e.displayName = "Striped Hyena"; baseHp = 55; e.damage = 9; e.speed = 5.4f; e.xpReward = 26;
                    cc.height = 1.3f; cc.radius = 0.6f; cc.center = new Vector3(0, 0.65f, 0); break;
                case EnemyType.WadiWolf:
                    e.displayName = "Wadi Wolf"; baseHp = 66; e.damage = 11; e.speed = 5.2f; e.xpReward = 30;
                    cc.height = 1.4f; cc.radius = 0.65f; cc.center = new Vector3(0, 0.7f, 0); break;
                case EnemyType.HajarTroll:
                    e.displayName = "Hajar Troll"; baseHp = 140; e.damage = 15; e.speed = 3.0f; e.xpReward = 55;
                    e.attackRange = 2.6f; e.attackCooldown = 1.9f;
                    cc.height = 3.4f; cc.radius = 0.9f; cc.center = new Vector3(0, 1.7f, 0); break;
                case EnemyType.RockGolem:
                    e.displayName = "Rock Golem"; baseHp = 170; e.damage = 14; e.speed = 2.4f; e.xpReward = 60;
                    e.attackRange = 2.4f; e.attackCooldown = 2.0f;
                    cc.height = 3.4f; cc.radius = 1.0f; cc.center = new Vector3(0, 1.7f, 0); break;
                case EnemyType.Wyvern:
                    e.displayName = "Hajar Wyvern"; baseHp = 95; e.damage = 13; e.speed = 4.6f; e.xpReward = 48;
                    e.attackRange = 2.6f;
                    cc.height = 2.6f; cc.radius = 1.1f; cc.center = new Vector3(0, 1.3f, 0); break;
                case EnemyType.FrostWolf:
                    e.displayName = "Frost Wolf"; baseHp = 75; e.damage = 12; e.speed = 5.2f; e.xpReward = 36;
                    cc.height = 1.5f; cc.radius = 0.7f; cc.center = new Vector3(0, 0.75f, 0); break;
                case EnemyType.Yeti:
                    e.displayName = "Jais Yeti"; baseHp = 150; e.damage = 16; e.speed = 3.4f; e.xpReward = 60;
                    e.attackRange = 2.4f; e.attackCooldown = 1.8f;
                    cc.height = 3.2f; cc.radius = 0.9f; cc.center = new Vector3(0, 1.6f, 0); break;
                case EnemyType.FrostGiant:
                    e.displayName = "Frost Giant"; baseHp = 230; e.damage = 18; e.speed = 2.8f; e.xpReward = 85;
                    e.attackRange = 3.0f; e.attackCooldown = 2.2f;
                    cc.height = 4.6f; cc.radius = 1.2f; cc.center = new Vector3(0, 2.3f, 0); break;
                case EnemyType.Scarab:
                    e.displayName = "Golden Scarab"; baseHp = 52; e.damage = 10; e.speed = 5.0f; e.xpReward = 28;
                    cc.height = 1f; cc.radius = 0.7f; cc.center = new Vector3(0, 0.5f, 0); break;
                case EnemyType.SandSpirit:
                    e.displayName = "Sand Spirit"; baseHp = 72; e.damage = 14; e.speed = 5.0f; e.xpReward = 40;
                    cc.height = 2.4f; cc.radius = 0.6f; cc.center = new Vector3(0, 1.2f, 0); break;
                case EnemyType.Mummy:
                    e.displayName = "Souq Mummy"; baseHp = 115; e.damage = 13; e.speed = 3.0f; e.xpReward = 46;
                    e.attackCooldown = 1.7f;
                    cc.height = 2.4f; cc.radius = 0.5f; cc.center = new Vector3(0, 1.2f, 0); break;
                case EnemyType.SandDrake:
                    e.displayName = "Sand Drake"; baseHp = 160; e.damage = 17; e.speed = 4.2f; e.xpReward = 70;
                    e.attackRange = 3.0f; e.attackCooldown = 2f;
                    cc.height = 3f; cc.radius = 1.4f; cc.center = new Vector3(0, 1.5f, 0); break;
                case EnemyType.DrownedLifeguard:
                    e.displayName = "Drowned Lifeguard"; baseHp = 110; e.damage = 13; e.speed = 3.4f; e.xpReward = 48;
                    cc.height = 2.1f; cc.radius = 0.5f; cc.center = new Vector3(0, 1.05f, 0); break;
                case EnemyType.CafeShade:
                    e.displayName = "Café Shade"; baseHp = 80; e.damage = 15; e.speed = 5.0f; e.xpReward = 46;
                    cc.height = 2.2f; cc.radius = 0.55f; cc.center = new Vector3(0, 1.1f, 0); break;
                case EnemyType.PinsetterWraith:
                    e.displayName = "Pinsetter Wraith"; baseHp = 140; e.damage = 16; e.speed = 3.2f; e.xpReward = 60;
                    e.attackRange = 2.4f;
                    cc.height = 2.6f; cc.radius = 0.6f; cc.center = new Vector3(0, 1.3f, 0); break;
                case EnemyType.ClubRevenant:
                    e.displayName = "Club Revenant"; baseHp = 120; e.damage = 17; e.speed = 4.4f; e.xpReward = 62;
                    cc.height = 2f; cc.radius = 0.5f; cc.center = new Vector3(0, 1.0f, 0); break;
                case EnemyType.LastDancer:
                    e.displayName = "The Last Dancer"; baseHp = 3600; e.damage = 13; e.speed = 3.8f; e.xpReward = 2200;
                    e.isBoss = true;
                    e.attackRange = 3.6f; e.aggroRange = 20f; e.attackCooldown = 1.7f;
                    cc.height = 4.2f; cc.radius = 1.1f; cc.center = new Vector3(0, 2.1f, 0); break;
                case EnemyType.CaveBat:
                    e.displayName = "Cave Bat"; baseHp = 45; e.damage = 10; e.speed = 5.2f; e.xpReward = 30;
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0, 1.3f, 0), new Vector3(0.9f, 0.45f, 0.6f), new Color(0.4f, 0.3f, 0.25f));
                    cc.height = 1.8f; cc.radius = 0.5f; cc.center = new Vector3(0, 0.9f, 0); break;
                case EnemyType.HollowKing:
                    e.displayName = "The Hollow King"; baseHp = 2600; e.damage = 10; e.speed = 3.0f; e.xpReward = 900;
                    e.isBoss = true;
                    e.attackRange = 3.4f; e.aggroRange = 18f; e.attackCooldown = 1.8f;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 2.0f, 0), new Vector3(1.4f, 2.0f, 1.2f), new Color(0.85f, 0.7f, 0.3f));
                    cc.height = 4.2f; cc.radius = 1.2f; cc.center = new Vector3(0, 2.1f, 0); break;
                case EnemyType.AlGhoul:
                    e.displayName = "Al-Ghoul of the Dunes"; baseHp = 8000; e.damage = 13; e.speed = 3.0f; e.xpReward = 3000;
                    e.isBoss = true;
                    e.attackRange = 5f; e.aggroRange = 26f; e.attackCooldown = 2f;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 4.0f, 0), new Vector3(3.5f, 4.0f, 3.5f), new Color(0.55f, 0.08f, 0.12f));
                    cc.height = 7f; cc.radius = 3f; cc.center = new Vector3(0, 3.5f, 0); break;
                case EnemyType.Saqr:
                case EnemyType.StarReader:
                    e.displayName = type == EnemyType.Saqr ? "Saqr the Windborne" : "The Star-Reader";
                    baseHp = 3400; e.damage = 12; e.speed = type == EnemyType.Saqr ? 3.6f : 3.0f;
                    e.xpReward = 2500; e.isBoss = true; e.attackRange = 4.5f; e.aggroRange = 24f; e.attackCooldown = 2f;
                    // Only these four bosses get a focus line, which TakeHit uses to favour or
                    // penalise the hero's line.
                    e.focus = type == EnemyType.Saqr ? Combat.Line.Ranged : Combat.Line.Magic;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 2.6f, 0), new Vector3(2f, 2.4f, 2f),
                        type == EnemyType.Saqr ? new Color(0.5f, 0.85f, 0.6f) : new Color(0.6f, 0.4f, 0.9f));
                    cc.height = 5f; cc.radius = 2f; cc.center = new Vector3(0, 2.5f, 0); break;
                case EnemyType.SandChampion:
                case EnemyType.Faceless:
                    e.displayName = type == EnemyType.SandChampion ? "The Sand Champion" : "The Faceless";
                    baseHp = 3400; e.damage = 12; e.speed = type == EnemyType.Faceless ? 4.0f : 3.2f;
                    e.xpReward = 2500; e.isBoss = true; e.attackRange = 3.8f; e.aggroRange = 22f; e.attackCooldown = 1.8f;
                    e.focus = type == EnemyType.SandChampion ? Combat.Line.Melee : Combat.Line.Assassin;
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 2.6f, 0), new Vector3(1.6f, 2.6f, 1.3f),
                        type == EnemyType.SandChampion ? new Color(0.9f, 0.75f, 0.4f) : new Color(0.3f, 0.18f, 0.4f));
                    cc.height = 5.2f; cc.radius = 1.5f; cc.center = new Vector3(0, 2.6f, 0); break;
                // Speed 0 keeps it from moving if anything falls back to movement. Update hands
                // the attached SerpentKing all of its combat and idle behaviour, and never calls
                // BossUpdate for it.
                case EnemyType.SerpentKing:
                    e.displayName = "The Serpent King"; baseHp = 3200; e.damage = 13; e.speed = 0; e.xpReward = 800;
                    e.isBoss = true; e.attackRange = 6f; e.aggroRange = 22f; e.attackCooldown = 2f;
                    cc.height = 4f; cc.radius = 3f; cc.center = new Vector3(0, 2f, 0);
                    e.serpent = SerpentKing.Attach(e, head);
                    break;
                // The Tyrant Rex and any type not matched above end up here. rexDressing makes
                // Start call DressRex.
                default:
                    e.displayName = "The Tyrant Rex"; baseHp = 3000; e.damage = 14.5f; e.speed = 3.6f; e.xpReward = 600;
                    e.isBoss = true; e.attackRange = 3.8f; e.aggroRange = 20f; e.attackCooldown = 2.2f;
                    // a tyrannosaur: horizontal huge body, head jutting forward, raised tail
                    var rex = new Color(0.82f, 0.78f, 0.66f);
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 2.6f, 0), new Vector3(2.4f, 2.2f, 2.4f), rex).transform.localRotation = Quaternion.Euler(70, 0, 0);
                    Mats.Prim(PrimitiveType.Cube, art, new Vector3(0, 4.0f, 2.6f), new Vector3(1.6f, 1.3f, 2.4f), rex);
                    Mats.Prim(PrimitiveType.Cube, art, new Vector3(0, 3.4f, 3.0f), new Vector3(1.4f, 0.4f, 2.0f), new Color(0.5f, 0.1f, 0.08f));
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(0.55f, 4.4f, 3.4f), Vector3.one * 0.3f, new Color(1f, 0.3f, 0.05f), 4f);
                    Mats.Prim(PrimitiveType.Sphere, art, new Vector3(-0.55f, 4.4f, 3.4f), Vector3.one * 0.3f, new Color(1f, 0.3f, 0.05f), 4f);
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0.9f, 1.0f, -0.2f), new Vector3(0.9f, 1.1f, 0.9f), rex);
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(-0.9f, 1.0f, -0.2f), new Vector3(0.9f, 1.1f, 0.9f), rex);
                    Mats.Prim(PrimitiveType.Capsule, art, new Vector3(0, 2f, -3.0f), new Vector3(0.9f, 2.2f, 0.9f), rex).transform.localRotation = Quaternion.Euler(-60, 0, 0);
                    var glow = new GameObject("Glow").AddComponent<Light>();
                    glow.transform.SetParent(head, false);
                    glow.transform.localPosition = new Vector3(0, 4.5f, 4.0f);
                    glow.color = new Color(1f, 0.35f, 0.1f); glow.range = 9; glow.intensity = 2f;
                    e.rexDressing = true;
                    cc.height = 4.5f; cc.radius = 1.6f; cc.center = new Vector3(0, 2.25f, 0);
                    // With a loaded model the capsule is enlarged to height 7, radius 2.2, and the
                    // glow is raised to match the model.
                    if (e.anim != null) { cc.height = 7f; cc.radius = 2.2f; cc.center = new Vector3(0, 3.5f, 0);
                        glow.transform.localPosition = new Vector3(0, 6.5f, 4.5f); }
                    break;
            }
            // The authored primitive figure goes once a sculpt is in — same body, no custom
            // state machine, no floating one-offs. Keep the hand build only if a sculpt failed.
            if (e.anim != null) { art.gameObject.SetActive(false); Object.Destroy(art.gameObject); }

            // Each level above 1 adds 28%. Level 5 gives 1 + 4 × 0.28 = 2.12, which scales HP,
            // damage and XP. Elite HP gets a further 2.6 times.
            float lvl = 1f + (level - 1) * 0.28f;
            float et = elite ? 2.6f : 1f;
            if (elite)
            {
                e.displayName = "Champion " + e.displayName;
                head.localScale = Vector3.one * 1.3f;
                // The capsule grows with the 1.3 times visual scale, so hit reach and stop
                // distances stay in line with the bigger body.
                cc.radius *= 1.3f; cc.height *= 1.3f; cc.center *= 1.3f;
                e.xpReward *= 3;
            }
            // Taken after elite scaling. An elite Scorpion with radius 0.6 ends with Radius 0.78.
            e.Radius = cc.radius;
            // Example: a level-5 elite Scorpion deals 5 × 2.12 × 1.4 × 0.85 ≈ 12.6 per hit before
            // Chase's random spread.
            e.damage *= lvl * (elite ? 1.4f : 1f) * Leniency;
            // HD-2D motion on the placed art (bosses manage their own lunges/states).
            if (e.anim != null && !e.isBoss) CharacterLife.Attach(go, e.anim.transform, 6f);
            // Holiday/costume dress rides on the Body so it animates with the creature.
            HolidayDecor.Dress(e, head);

            // Elite XP is tripled first, then scaled by level. The Scorpion's 12 becomes 36, and
            // 36 × 2.12 = 76.32, which rounds to 76.
            e.xpReward = Mathf.RoundToInt(e.xpReward * lvl);

            var hp = go.AddComponent<Health>();
            // A level-5 elite Scorpion starts with 30 × 2.12 × 2.6 ≈ 165 HP.
            hp.max = hp.current = baseHp * lvl * et;
            e.Health = hp;
            // Death and damage reach this class only through these handlers. Damage sets provoked,
            // which widens aggro, and starts the 0.1 s flash.
            hp.Died += e.OnDied;
            hp.Damaged += _ => { e.provoked = true; e.flashTimer = 0.1f; };

            // The flash swaps materials on exactly these renderers. Anything added to the body
            // later is left out unless the snapshot is retaken, as DressRex does.
            e.renderers = head.GetComponentsInChildren<Renderer>();
            e.originalMats = new Material[e.renderers.Length][];
            for (int i = 0; i < e.renderers.Length; i++) e.originalMats[i] = e.renderers[i].sharedMaterials;

            // Random facing so that packs spawned together don't all look the same way.
            go.transform.rotation = Quaternion.Euler(0, Random.Range(0, 360f), 0);
            return e;
        }

        /// <summary>
        /// Only bosses assign rexAura. The elite and spectral auras are not stored, so the enrage
        /// boost never touches them.
        /// </summary>
        void Start()
        {
            if (rexDressing) DressRex();
            // HDRP-2D style: bosses carry a continuous magic emission — a breathing aura that
            // pulses up further once enraged.
            if (type == EnemyType.HollowKing || type == EnemyType.AlGhoul
                || type == EnemyType.Saqr || type == EnemyType.StarReader
                || type == EnemyType.SandChampion || type == EnemyType.Faceless)
                rexAura = FxParticles.Aura(body, Vector3.up * 3f, BossTint,
                    type == EnemyType.AlGhoul ? 3.5f : 2.2f, 12f);
            if (type == EnemyType.Gatekeeper)
                rexAura = FxParticles.Aura(body, Vector3.up * 3f, new Color(0.4f, 0.95f, 0.8f, 0.5f), 2f, 10f);
            if (type == EnemyType.GardenWyrm)
                rexAura = FxParticles.Aura(body, Vector3.up * 3f, new Color(1f, 0.55f, 0.15f, 0.55f), 2.4f, 10f);
            if (isElite) FxParticles.Aura(transform, Vector3.up * 1f, new Color(0.8f, 0.5f, 1f, 0.7f), 0.8f, 10f, 0.15f);
            if (type == EnemyType.DrownedLifeguard || type == EnemyType.CafeShade
                || type == EnemyType.PinsetterWraith || type == EnemyType.ClubRevenant)
                FxParticles.Aura(transform, Vector3.up * 1.2f, new Color(0.6f, 0.95f, 1f, 0.45f), 0.7f, 8f, 0.25f);
            if (type == EnemyType.LastDancer)
                rexAura = FxParticles.Aura(body, Vector3.up * 2.5f, BossTint, 2.2f, 12f);
        }

        /// <summary>
        /// Finds the shortest-named transform whose name contains "head" in any case, so "Head"
        /// wins over "HeadTop". It adds two glowing ember spheres in front of it, one on each side.
        /// The model's first Light is reparented to the head, and the renderer snapshot is retaken.
        /// With no head, the embers sit on the body instead.
        /// </summary>
        void DressRex()
        {
            Transform head = null;
            foreach (var t in body.GetComponentsInChildren<Transform>())
                if (t.name.ToLower().Contains("head") && (head == null || t.name.Length < head.name.Length)) head = t;
            var anchor = head != null ? head : body;

            for (int side = -1; side <= 1; side += 2)
            {
                var ember = Mats.Prim(PrimitiveType.Sphere, anchor, Vector3.zero, Vector3.one, new Color(1f, 0.45f, 0.1f), 6f);
                ember.transform.position = anchor.position + anchor.forward * 0.6f + anchor.right * side * 0.45f + Vector3.up * 0.25f;
                // Dividing by the anchor's world scale keeps each ember about 0.22 units wide. For
                // a scale of 2, the local scale becomes 0.11. The Max keeps a zero scale from
                // dividing by zero.
                ember.transform.localScale = Vector3.one * (0.22f / Mathf.Max(0.01f, anchor.lossyScale.x));
                ember.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }

            if (head != null)
            {
                // Only the first Light found is moved, which for the Rex is the Glow made in
                // Spawn. It keeps its world position on reparenting, then goes 0.4 above the head.
                var eyeLight = GetComponentInChildren<Light>();
                if (eyeLight != null)
                {
                    eyeLight.transform.SetParent(head, true);
                    eyeLight.transform.position = head.position + Vector3.up * 0.4f;
                }
            }

            // Reading r.materials gives each renderer its own material copies. The snapshot below
            // is taken afterwards, so the flash restores these adjusted copies and not the
            // originals.
            foreach (var r in body.GetComponentsInChildren<Renderer>())
                foreach (var m in r.materials)
                    if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", 0.38f);

            // Retaken so that the ember spheres and the new material copies are flashed and
            // restored too.
            renderers = body.GetComponentsInChildren<Renderer>();
            originalMats = new Material[renderers.Length][];
            for (int i = 0; i < renderers.Length; i++) originalMats[i] = renderers[i].sharedMaterials;
            rexAura = FxParticles.Aura(body, Vector3.up * 3f, new Color(1f, 0.45f, 0.1f, 0.6f), 2.2f, 8f, 0.25f);
        }

        /// <summary>
        /// Runs inside AddComponent in Spawn, before type or any stats are set, so it does only
        /// type-independent setup.
        /// </summary>
        void Awake()
        {
            cc = GetComponent<CharacterController>();
            if (flashMat == null) flashMat = Mats.Solid(Color.white, 1.5f);
        }

        /// <summary>
        /// The order is: duel routing, the Qowm.MayHit gate, slayer and admin boosts, the focus
        /// multiplier, the miss roll, GapDealt, then crediting and damage. The focus, miss and
        /// GapDealt steps all skip hits of at least 1.5 times max HP. So an Admin.OneHit blow,
        /// which is raised to at least twice max, is never reduced or missed.
        /// </summary>
        public void TakeHit(float amount, bool crit = false)
        {
            if (DuelProxy)
            {
                FxParticles.HitSparks(transform.position + Vector3.up * 1.2f,
                    crit ? new Color(1f, 0.85f, 0.3f, 1f) : new Color(1f, 0.95f, 0.8f, 1f), crit);
                Duels.Hit(amount, crit);
                return;
            }
            // The gate applies only to living targets. A hit on a corpse still falls through to
            // Health.TakeDamage.
            if (!Health.Dead && !Qowm.MayHit(this)) return;
            if (!Health.Dead)
            {
                FxParticles.HitSparks(transform.position + Vector3.up * Mathf.Min(1.4f, cc.height * 0.6f),
                    crit ? new Color(1f, 0.85f, 0.3f, 1f) : new Color(1f, 0.95f, 0.8f, 1f), crit);
                if (crit) IsoCamera.Shake(0.12f);
            }
            if (Slayer.IsTask(type)) amount *= Slayer.EdgeMult;
            if (Admin.OneHit) amount = Mathf.Max(amount, Health.max * 2f);
            if (focus.HasValue && Hero.Instance != null && amount < Health.max * 1.5f)
                amount *= Combat.LineOf(Hero.Instance.def.id) == focus.Value ? 1.4f : 0.6f;
            var hero = Hero.Instance;
            // A miss happens when a random value from 0 to 1 exceeds the hit chance. A chance of
            // 0.9 misses about one time in ten. A miss returns before any damage, credit or flash.
            if (hero != null && !Health.Dead && amount < Health.max * 1.5f && Random.value > Combat.HitChance(hero, this))
            {
                Fx.DamageNumber(transform.position + Vector3.up * Mathf.Min(2.2f, cc.height + 0.3f), "miss", new Color(0.6f, 0.75f, 1f), 0.8f, Fx.Kind.Text);
                return;
            }
            if (hero != null && amount < Health.max * 1.5f) amount *= Combat.GapDealt(hero, this);
            // Credit is capped at the health left. An 80 hit on an enemy with 50 HP credits 50.
            // The capped amount is taken before damageReduction.
            if (hero != null && !Health.Dead) Combat.AwardDamage(hero.def.id, Mathf.Min(amount, Health.current));
            float before = Health.current;
            // Qowm is told the damage after damageReduction, capped at the HP held before the hit.
            // With 0.2 reduction and an amount of 100 on a 60-HP enemy, it receives 60.
            if (!Health.Dead) Qowm.OnHit(this, Mathf.Min(before, amount * (1f - Health.damageReduction)));
            Health.TakeDamage(amount, crit);
            if (!Health.Dead)
            {
                // Models with a hit clip play it and skip the procedural flinch; others set
                // flinchT, and Motion runs it.
                if (anim != null && anim.Has("hit")) { anim.OneShot("hit", 1.2f); return; }
                flinchT = FlinchTime;
            }
        }

        // A party member's hit, as a share of max health; the kill (if it is one) is theirs.
        public void RemoteHit(float share)
        {
            if (Health.Dead || DuelProxy || share <= 0f) return;
            FxParticles.HitSparks(transform.position + Vector3.up * Mathf.Min(1.4f, cc.height * 0.6f), new Color(0.75f, 0.9f, 1f, 1f), false);
            remoteKill = true;
            Health.TakeDamage(Mathf.Max(1f, share * Health.max) / Mathf.Max(0.05f, 1f - Health.damageReduction), false);
            // Cleared only if the enemy survives, so a kill from this call leaves the flag set for
            // OnDied.
            if (!Health.Dead) remoteKill = false;
        }

        /// <summary>
        /// Keeps the longer of the current and new slow. With 2 s left, Slow(1) changes nothing.
        /// </summary>
        public void Slow(float seconds) => slowTimer = Mathf.Max(slowTimer, seconds);

        /// <summary>
        /// Zeroes height so distances and facing use the ground plane only.
        /// </summary>
        static Vector3 Flat(Vector3 v) { v.y = 0; return v; }

        /// <summary>
        /// Flash first, then either the death animation or, while alive, timers, aggro and
        /// behaviour dispatch, then terrain following. The dead branches return before terrain
        /// following, so corpses can sink below the ground.
        /// </summary>
        void Update()
        {
            if (Health == null) return;
            if (DuelProxy) return;
            UpdateFlash();

            if (Health.Dead)
            {
                deathTimer += Time.deltaTime;
                // Three death looks. The serpent, and models without a death clip, tip over (the
                // serpent excepted) and sink after 1.5 s. Models with a death clip sink after 2.2
                // s. Primitive figures sink and tip at once. Tipping reaches 90° after 0.45 s at
                // 200°/s.
                if (serpent != null || (anim != null && !anim.Has("death")))
                {
                    if (serpent == null) body.localRotation = Quaternion.Euler(0, 0, Mathf.Min(90f, deathTimer * 200f));
                    if (deathTimer > 1.5f) body.localPosition = Vector3.down * (deathTimer - 1.5f) * 1.2f;
                    if (deathTimer > 4.5f) Destroy(gameObject);
                    return;
                }
                if (anim != null)
                {
                    // Rig deaths play their clip, then sink into the sand.
                    if (deathTimer > 2.2f)
                        body.localPosition = Vector3.down * (deathTimer - 2.2f) * 0.8f * Mathf.Max(1f, cc.height * 0.4f);
                    if (deathTimer > 4.5f) Destroy(gameObject);
                    return;
                }
                // Primitive figures sink from the first frame and reach 90° tilt in 0.3 s; they
                // are destroyed after 2.5 s.
                body.localPosition = Vector3.down * deathTimer * 0.8f;
                body.localRotation = Quaternion.Euler(0, 0, Mathf.Min(90f, deathTimer * 300f));
                if (deathTimer > 2.5f) Destroy(gameObject);
                return;
            }

            var hero = Hero.Instance;
            // A dead hero or one in a safe zone counts as unseen. dist then becomes
            // float.MaxValue, which fails every range test.
            bool canSee = hero != null && !hero.Health.Dead && !hero.InSafeZone;
            float dist = canSee ? Flat(hero.transform.position - transform.position).magnitude : float.MaxValue;

            if (slowTimer > 0) slowTimer -= Time.deltaTime;
            attackTimer -= Time.deltaTime;

            // Provoked enemies chase much farther. An aggroRange of 11 grows to 27.5 once damaged.
            if (canSee && (dist < aggroRange || (provoked && dist < aggroRange * 2.5f)))
            {
                // The serpent isn't sword-shaped: it cycles strikes, lashes and slam waves.
                if (serpent != null) serpent.Tick(hero, dist);
                else if (isBoss) BossUpdate(hero, dist);
                else Chase(hero, dist);
            }
            else
            {
                // Losing the hero cancels any windup in progress, because bossState goes back to
                // Normal. Cooldowns keep their values, so a boss resumes where they left off.
                provoked = false;
                if (isBoss) bossState = BossState.Normal;
                if (serpent != null) serpent.Idle(); else Wander();
            }
            // Keep the controller on the terrain surface.
            float drift = DuneTerrain.Height(transform.position) - transform.position.y;
            if (Mathf.Abs(drift) > 0.001f && cc.enabled) cc.Move(Vector3.up * drift);
        }

        /// <summary>
        /// Slow and enrage stack. A Rex with speed 3.6, slowed and enraged, moves at 3.6 × 0.45 ×
        /// 1.4 ≈ 2.27.
        /// </summary>
        float MoveSpeed => speed * (slowTimer > 0 ? 0.45f : 1f) * (enraged ? 1.4f : 1f);

        /// <summary>
        /// Turns toward the hero, then walks until within stop distance, then attacks when the
        /// timer allows. BossUpdate also calls it as the fallback when no special move is ready.
        /// </summary>
        void Chase(Hero hero, float dist)
        {
            var toHero = Flat(hero.transform.position - transform.position);
            Face(toHero);
            // Bosses add their own radius because their bodies are wide. For the Rex, 3.8 + Radius
            // 2.2 + the hero's radius means it stops short of touching.
            float stop = attackRange + hero.Radius + (isBoss ? Radius : 0f);
            if (dist > stop)
            {
                cc.Move(toHero.normalized * MoveSpeed * Time.deltaTime);
                if (isBoss && type == EnemyType.TyrantRex)
                {
                    stepTimer -= Time.deltaTime;
                    if (stepTimer <= 0f)
                    {
                        // Rex footstep puffs and camera shake every 0.6 s while walking, or every
                        // 0.45 s when enraged.
                        stepTimer = enraged ? 0.45f : 0.6f;
                        var side = base.transform.right * (Random.value < 0.5f ? -1f : 1f) * 0.9f;
                        FxParticles.Puff(transform.position + side, new Color(0.8f, 0.68f, 0.5f, 0.5f), 1.6f, 8);
                        IsoCamera.ShakeAt(transform.position, 0.12f, 25f);
                    }
                }
                Bob(true);
            }
            else
            {
                Bob(false);
                // CanBeAttackedBy can refuse the strike, and the cooldown is not spent then, so
                // the enemy keeps trying each frame.
                if (attackTimer <= 0f && hero.CanBeAttackedBy(this))
                {
                    attackTimer = attackCooldown;
                    Lunge();
                    // Damage varies by ±15%: a damage of 10 with neutral multipliers lands between
                    // 8.5 and 11.5. BossBoard gets the same product without the random factor.
                    float dmg = damage * Random.Range(0.85f, 1.15f) * hero.DamageTakenMult * Combat.GapTaken(hero, this);
                    hero.Health.TakeDamage(dmg);
                    BossBoard.Taken(this, damage * hero.DamageTakenMult * Combat.GapTaken(hero, this));
                    // Extra status effects on melee hits for certain types. The venomous types
                    // poison for a quarter of their damage over 3.
                    if (type == EnemyType.FountainSlime) hero.Chill(1.5f);
                    else if (type == EnemyType.GardenWasp || type == EnemyType.TunnelRat || type == EnemyType.Scarab || type == EnemyType.Wyvern) hero.Poison(damage * 0.25f, 3);
                    else if (type == EnemyType.FrostWolf || type == EnemyType.FrostGiant) hero.Chill(1.2f);
                    else if (type == EnemyType.BrineSlime || type == EnemyType.CornicheEel) hero.Chill(1.2f);
                }
            }
        }

        /// <summary>
        /// Picks a new point within 5 units of home every 2 to 5 s and walks to it at 35% of base
        /// speed, ignoring slow and enrage. It idles once within 0.5 units.
        /// </summary>
        void Wander()
        {
            wanderTimer -= Time.deltaTime;
            if (wanderTimer <= 0)
            {
                wanderTimer = Random.Range(2f, 5f);
                var off = Random.insideUnitCircle * 5f;
                wanderTarget = home + new Vector3(off.x, 0, off.y);
            }
            var toTarget = Flat(wanderTarget - transform.position);
            if (toTarget.magnitude > 0.5f)
            {
                Face(toTarget);
                cc.Move(toTarget.normalized * speed * 0.35f * Time.deltaTime);
                Bob(true);
            }
            else Bob(false);
        }

        // ── BOSSES ──────────────────────────────────────────────────────────────────

        private BossState bossState;
        private float bossTimer;
        private Vector3 chargeDir;
        private bool chargeHit;
        private bool enraged;

        /// <summary>
        /// Runs the one-time enrage below 30% HP, which boosts the stored aura, lights and speed
        /// and shortens cooldowns. Then it routes Wyrm-like, Keeper-like and Hollow King bosses to
        /// their own routines; the rest fall through to the Rex charge, roar and stomp cycle. The
        /// Serpent King never arrives here, so it never enrages through this path.
        /// </summary>
        void BossUpdate(Hero hero, float dist)
        {
            if (!enraged && Health.Fraction < 0.3f)
            {
                enraged = true;
                RealmAudio.Play(Sfx.RexRoar, transform.position, 1f, 0f);
                IsoCamera.ShakeAt(transform.position, 0.45f, 35f);
                if (rexAura != null)
                {
                    var em = rexAura.emission; em.rateOverTime = 60f * RealmSettings.ParticleDensity;
                    var mm = rexAura.main; mm.startSize = new ParticleSystem.MinMaxCurve(0.15f, 0.45f);
                }
                FxParticles.Aura(body, Vector3.up * 1f, new Color(1f, 0.3f, 0.05f, 0.7f), 2.6f, 30f, 0.6f);
                Fx.DamageNumber(transform.position + Vector3.up * 6f, "ENRAGED", new Color(1f, 0.2f, 0.1f), 1.8f, Fx.Kind.Text);
                RealmGame.Toast(displayName + " is enraged!");
                if (anim == null)
                {
                    // Only primitive-built bosses change colour. The snapshot is retaken so the
                    // flash restores the enraged colour and not the original.
                    foreach (var r in renderers) r.sharedMaterial = Mats.Solid(new Color(0.85f, 0.4f, 0.3f), 0f);
                    for (int i = 0; i < renderers.Length; i++) originalMats[i] = renderers[i].sharedMaterials;
                }
                // Every child light goes red and brighter. For the Rex this includes the eye light
                // that DressRex moved onto the head.
                foreach (var l in GetComponentsInChildren<Light>()) { l.intensity = 4f; l.range = 14f; l.color = new Color(1f, 0.15f, 0.05f); }
            }
            if (WyrmLike) { WyrmUpdate(hero, dist); return; }
            if (KeeperLike) { GatekeeperUpdate(hero, dist); return; }
            if (type == EnemyType.HollowKing) { HollowKingUpdate(hero, dist); return; }

            // The Rex's timers tick only on this path, so other bosses never use chargeCd, roarCd
            // or stompCd.
            chargeCd -= Time.deltaTime; roarCd -= Time.deltaTime; stompCd -= Time.deltaTime;
            bossTimer -= Time.deltaTime;

            switch (bossState)
            {
                case BossState.Normal:
                {
                    // Priority order is roar when ready, then charge if the hero is farther than
                    // 5, then stomp if within 6.5, otherwise chase. The checks happen only in
                    // Normal, so one move finishes before the next can start.
                    if (roarCd <= 0f)
                    {
                        bossState = BossState.RoarWindup; bossTimer = 1.6f;
                        if (anim != null) anim.OneShot("roar", 0.9f);
                        Fx.TelegraphCircle(transform.position, 16f, new Color(1f, 0.15f, 0.1f, 0.35f), 1.6f);
                        RealmGame.Toast("The Rex draws breath... STAND STILL!");
                        RealmAudio.Play(Sfx.Warning, transform.position);
                    }
                    else if (chargeCd <= 0f && dist > 5f)
                    {
                        bossState = BossState.ChargeWindup; bossTimer = 1.1f;
                        chargeDir = Flat(hero.transform.position - transform.position).normalized;
                        Face(chargeDir);
                        // The telegraph is centred 11 ahead and 22 long, which matches the charge:
                        // 29 units/s for 0.75 s covers about 21.75.
                        var markPos = transform.position + chargeDir * 11f;
                        RealmAudio.Play(Sfx.Warning, transform.position);
                        Fx.Telegraph(markPos, new Vector3(3.6f, 0f, 22f), Quaternion.LookRotation(chargeDir), new Color(1f, 0.2f, 0.1f, 0.5f), 1.1f);
                    }
                    else if (stompCd <= 0f && dist < RexStompRadius)
                    {
                        bossState = BossState.StompWindup; bossTimer = 1.0f;
                        RealmAudio.Play(Sfx.Warning, transform.position, 0.8f);
                        Fx.TelegraphCircle(transform.position, RexStompRadius, new Color(1f, 0.25f, 0.1f, 0.45f), 1.0f);
                        if (anim != null) anim.OneShot("attack", 0.9f);
                    }
                    else Chase(hero, dist);
                    break;
                }
                case BossState.StompWindup:
                {
                    // Damage is checked once, on the frame the timer runs out, using the hero's
                    // distance at that moment. Leaving the 6.5 + hero radius circle in time avoids
                    // it.
                    Bob(false);
                    if (bossTimer <= 0f)
                    {
                        bossState = BossState.Normal; stompCd = enraged ? 4.5f : RexStompRadius;
                        Fx.Pulse(transform.position + Vector3.up * 0.5f, new Color(1f, 0.5f, 0.2f, 0.5f), 1f, RexStompRadius, 0.35f);
                        RealmAudio.Play(Sfx.RexStomp, transform.position, 1f, 0.03f);
                        FxParticles.Shockwave(transform.position, RexStompRadius, new Color(0.8f, 0.66f, 0.48f, 0.7f));
                        IsoCamera.ShakeAt(transform.position, 0.55f, 30f);
                        if (dist < RexStompRadius + hero.Radius)
                        {
                            hero.Health.TakeDamage(damage * RexStompMult * hero.DamageTakenMult);
                            hero.Knockback((hero.transform.position - transform.position).normalized * 3f);
                        }
                    }
                    break;
                }
                case BossState.ChargeWindup:
                {
                    Bob(false);
                    // grind in place — dust starts to kick up
                    body.localPosition = new Vector3(Mathf.Sin(Time.time * 60f) * 0.08f, 0, 0);
                    // chargeHit is reset as the charge begins, so each charge can hit the hero at
                    // most once.
                    if (bossTimer <= 0f) { bossState = BossState.Charging; RealmAudio.Play(Sfx.RexCharge, transform.position, 1f, 0.03f); bossTimer = 0.75f; if (anim != null) anim.Loop("run", 2f); chargeHit = false; }
                    break;
                }
                case BossState.Charging:
                {
                    // The charge keeps the direction locked at windup and does not steer toward
                    // the hero.
                    cc.Move(chargeDir * 29f * Time.deltaTime);
                    stepTimer -= Time.deltaTime;
                    if (stepTimer <= 0f)
                    {
                        stepTimer = 0.08f;
                        FxParticles.Puff(transform.position, new Color(0.8f, 0.66f, 0.48f, 0.55f), 1.8f, 6);
                        IsoCamera.ShakeAt(transform.position, 0.2f, 25f);
                    }
                    // The contact distance is the controller radius plus the hero's radius plus
                    // 0.8 slack.
                    if (!chargeHit && Flat(hero.transform.position - transform.position).magnitude < cc.radius + hero.Radius + 0.8f)
                    {
                        chargeHit = true;
                        hero.Health.TakeDamage(damage * RexChargeMult * hero.DamageTakenMult);
                        hero.Knockback(chargeDir * 6f);
                    }
                    // Clears the windup shake offset. The next charge is 7 s away, or 4.5 when
                    // enraged.
                    if (bossTimer <= 0f) { bossState = BossState.Normal; chargeCd = enraged ? 4.5f : 7f; body.localPosition = Vector3.zero; }
                    break;
                }
                case BossState.RoarWindup:
                {
                    Bob(false);
                    if (bossTimer <= 0f)
                    {
                        bossState = BossState.Normal; roarCd = enraged ? 8f : 12f;
                        Fx.Pulse(transform.position + Vector3.up, new Color(1f, 0.4f, 0.2f, 0.5f), 2f, 16f, 0.5f);
                        RealmAudio.Play(Sfx.RexRoar, transform.position, 1f, 0.03f);
                        IsoCamera.ShakeAt(transform.position, 0.4f, 30f);
                        FxParticles.Shockwave(transform.position + transform.forward * 3f, 10f, new Color(1f, 0.6f, 0.35f, 0.35f));
                        // The roar punishes movement, not position: a hero within 16 who stood
                        // still takes nothing, while one who moved recently takes 3.6 times
                        // damage.
                        if (dist < 16f && hero.MovedRecently)
                        {
                            hero.Health.TakeDamage(damage * RexRoarMult * hero.DamageTakenMult);
                            RealmGame.Toast("The roar found you. It hunts by sound!");
                        }
                    }
                    break;
                }
            }
        }

        // Wyrm of the Garden: every move is telegraphed first — ember rain, a gust around it,
        // and a line of fire breath.
        void WyrmUpdate(Hero hero, float dist)
        {
            // Priority is ember rain when ready, then gust if the hero is within 7.5, then breath
            // if within 16, otherwise chase. The starting cooldowns of 8, 5 and 3 mean the breath
            // usually comes first.
            float dt = Time.deltaTime;
            breathCd -= dt; gustCd -= dt; emberCd -= dt; bossTimer -= dt;
            var c = BossTint;

            switch (bossState)
            {
                case BossState.Normal:
                    if (emberCd <= 0f)
                    {
                        bossState = BossState.EmberWindup; bossTimer = 1.4f;
                        embers.Clear();
                        // The first ember lands on the hero's ground position at the wyrm's
                        // height. The 3 extras (5 when enraged) fall within 5 of it, giving 4 or 6
                        // circles.
                        embers.Add(Flat(hero.transform.position) + Vector3.up * transform.position.y);
                        int extra = enraged ? 5 : 3;
                        for (int i = 0; i < extra; i++)
                        {
                            var off = Random.insideUnitCircle * 5f;
                            embers.Add(embers[0] + new Vector3(off.x, 0, off.y));
                        }
                        foreach (var em in embers) Fx.TelegraphCircle(em, WyrmEmberRadius, c, bossTimer);
                        if (anim != null) anim.OneShot("attack2", 0.8f);
                        RealmAudio.Play(Sfx.Warning, transform.position, 0.8f);
                    }
                    else if (gustCd <= 0f && dist < WyrmGustRadius)
                    {
                        bossState = BossState.GustWindup; bossTimer = 1.0f;
                        Fx.TelegraphCircle(transform.position, WyrmGustRadius, new Color(0.9f, 0.85f, 0.6f, 0.4f), bossTimer);
                        if (anim != null) anim.OneShot("hit", 0.7f);
                        RealmAudio.Play(Sfx.Warning, transform.position, 0.8f);
                    }
                    else if (breathCd <= 0f && dist < WyrmBreathLength)
                    {
                        bossState = BossState.BreathWindup; bossTimer = 1.2f;
                        breathDir = Flat(hero.transform.position - transform.position).normalized;
                        // If the hero stands at the wyrm's centre the direction would be zero.
                        // Current facing is used instead, so LookRotation gets a valid vector.
                        if (breathDir.sqrMagnitude < 0.01f) breathDir = transform.forward;
                        Fx.Telegraph(transform.position + breathDir * WyrmBreathLength * 0.5f,
                            new Vector3(WyrmBreathWidth, 0f, WyrmBreathLength), Quaternion.LookRotation(breathDir), c, bossTimer);
                        RealmAudio.Play(Sfx.Warning, transform.position);
                    }
                    else Chase(hero, dist);
                    break;

                case BossState.BreathWindup:
                {
                    Bob(false);
                    Face(breathDir);
                    if (bossTimer <= 0f)
                    {
                        bossState = BossState.Normal;
                        breathCd = enraged ? 3.5f : 5.5f;
                        if (anim != null) anim.OneShot("attack", 0.9f);
                        RealmAudio.Play(Sfx.FireBreath, transform.position, 1f, 0.03f);
                        FxParticles.Breath(transform.position + Vector3.up * 2.5f, breathDir, WyrmBreathLength,
                            new Color(1f, 0.5f, 0.15f, 0.85f));
                        IsoCamera.ShakeAt(transform.position, 0.2f, 25f);
                        // the breath hits along the line it was aimed — step off the line and it misses
                        var local = Quaternion.Inverse(Quaternion.LookRotation(breathDir)) * Flat(hero.transform.position - transform.position);
                        if (Mathf.Abs(local.x) < WyrmEmberMult + hero.Radius && local.z > -1f && local.z < WyrmBreathLength)
                        {
                            hero.Health.TakeDamage(damage * WyrmBreathMult * hero.DamageTakenMult);
                            // Adds a burn of 0.4 times damage over 3 on top of the hit.
                            hero.Poison(damage * 0.4f, 3f);
                            RealmGame.Toast("Wyrm fire: you are burning (a potion puts it out)", new Color(1f, 0.55f, 0.2f));
                        }
                    }
                    break;
                }
                case BossState.GustWindup:
                    Bob(false);
                    if (bossTimer <= 0f)
                    {
                        bossState = BossState.Normal;
                        gustCd = enraged ? 5f : 7.5f;
                        FxParticles.Shockwave(transform.position, WyrmGustRadius, new Color(0.85f, 0.85f, 0.75f, 0.6f));
                        Fx.Pulse(transform.position + Vector3.up * 0.5f, new Color(1f, 0.95f, 0.8f, 0.4f), 1f, WyrmGustRadius, 0.35f);
                        RealmAudio.Play(Sfx.RexStomp, transform.position, 0.8f);
                        IsoCamera.ShakeAt(transform.position, 0.35f, 30f);
                        if (dist < WyrmGustRadius + hero.Radius)
                        {
                            hero.Health.TakeDamage(damage * WyrmGustMult * hero.DamageTakenMult);
                            hero.Knockback(Flat(hero.transform.position - transform.position).normalized * 5f);
                        }
                    }
                    break;

                // This is the only wyrm windup that keeps chasing, so the wyrm keeps moving while
                // the embers fall. The hero takes at most one ember hit however many circles
                // overlap them.
                case BossState.EmberWindup:
                    if (bossTimer <= 0f)
                    {
                        bossState = BossState.Normal;
                        emberCd = enraged ? 7f : 10f;
                        bool struck = false;
                        foreach (var em in embers)
                        {
                            FxParticles.Puff(em + Vector3.up * 0.5f, new Color(1f, 0.5f, 0.15f, 0.8f), 1.6f, 18);
                            Fx.Pulse(em + Vector3.up * 0.3f, new Color(1f, 0.5f, 0.1f, 0.5f), 0.4f, WyrmEmberRadius, 0.3f);
                            if (!struck && Flat(hero.transform.position - em).magnitude < WyrmEmberRadius + hero.Radius) struck = true;
                        }
                        RealmAudio.Play(Sfx.FireBreath, embers.Count > 0 ? embers[0] : transform.position, 0.7f);
                        if (struck) hero.Health.TakeDamage(damage * WyrmEmberMult * hero.DamageTakenMult);
                        embers.Clear();
                    }
                    else Chase(hero, dist);
                    break;

                // States the wyrm never enters, such as the Rex charge states, are reset to Normal
                // here.
                default:
                    bossState = BossState.Normal;
                    break;
            }
        }

        // The Hollow King — open-air archnemesis. Sand slams on the hero, summons bats at half HP.
        void HollowKingUpdate(Hero hero, float dist)
        {
            slamCd -= Time.deltaTime;
            if (!kingCalled && Health.Fraction < 0.5f)
            {
                kingCalled = true;
                RealmGame.Toast("The Hollow King calls his bats!", new Color(1f, 0.6f, 0.3f));
                for (int i = 0; i < 2; i++)
                    Spawn(EnemyType.CaveBat, transform.position + new Vector3(i == 0 ? -3f : 3f, 0, 2f),
                          Mathf.Max(1, level - 1)).provoked = true;
            }
            if (slamCd <= 0f)
            {
                slamCd = enraged ? 5.5f : 8f;
                var at = hero.transform.position;
                Fx.TelegraphCircle(at, 2.6f, new Color(1f, 0.25f, 0.2f, 0.45f), 1f);
                RealmAudio.Play(Sfx.Warning, at, 0.8f);
                if (anim != null) anim.OneShot("attack", 0.7f);
                SlamAt = at;
                StartCoroutine(Slam(at, 2.6f));
            }
            Chase(hero, dist);
        }

        /// <summary>
        /// Waits 1 s, clears SlamAt, and does nothing more if the king died meanwhile. Otherwise it
        /// checks the hero against radius r plus the hero's radius at the fixed point. Unity stops
        /// the coroutine if the king's GameObject is destroyed or deactivated.
        /// </summary>
        System.Collections.IEnumerator Slam(Vector3 at, float r)
        {
            yield return new WaitForSeconds(1f);
            SlamAt = null;
            if (Health.Dead) yield break;
            FxParticles.Shockwave(at, r, new Color(0.85f, 0.7f, 0.45f, 0.7f));
            RealmAudio.Play(Sfx.RexStomp, at, 0.8f);
            IsoCamera.ShakeAt(at, 0.3f, 25f);
            var hero = Hero.Instance;
            if (hero != null && !hero.Health.Dead && Flat(hero.transform.position - at).magnitude < r + hero.Radius)
            {
                hero.Health.TakeDamage(damage * RexStompMult * hero.DamageTakenMult);
                RealmGame.Toast("The Hollow King's sand slam hits you!", new Color(1f, 0.5f, 0.4f));
            }
        }

        // The Gatekeeper and its kin — two telegraphed moves: a cleave (a wide strip in front)
        // and a spin around itself. Under 75/50/25% HP it calls for help.
        void GatekeeperUpdate(Hero hero, float dist)
        {
            float dt = Time.deltaTime;
            breathCd -= dt; gustCd -= dt; bossTimer -= dt;

            float[] thresholds = { 0.75f, 0.5f, 0.25f };
            if (summonStage < thresholds.Length && Health.Fraction < thresholds[summonStage])
            {
                summonStage++;
                RealmGame.Toast(type == EnemyType.Gatekeeper ? "The Gatekeeper strikes the floor: the drowned rise!" : displayName + " calls for help!", BossTint);
                RealmAudio.Play(Sfx.RexRoar, transform.position, 0.8f, 0.1f);
                IsoCamera.ShakeAt(transform.position, 0.35f, 30f);
                for (int i = 0; i < 3; i++)
                {
                    var off = Quaternion.Euler(0, i * 120 + Random.Range(-20f, 20f), 0) * Vector3.forward * 5f;
                    Spawn(AddType, transform.position + off, Mathf.Max(1, level - (AddType == EnemyType.SandGolem ? 4 : 2))).provoked = true;
                    FxParticles.Puff(transform.position + off + Vector3.up * 0.4f, new Color(0.4f, 0.9f, 0.75f, 0.7f), 1.4f, 16);
                }
            }

            var c = BossTint;
            switch (bossState)
            {
                case BossState.Normal:
                    // Spin when the hero is within 6, otherwise cleave when within 9, otherwise
                    // chase. The cooldowns start at 5 and 3, so the first cleave can come before
                    // the first spin.
                    if (gustCd <= 0f && dist < KeeperSpinRadius)
                    {
                        bossState = BossState.GustWindup; bossTimer = 1.1f;
                        Fx.TelegraphCircle(transform.position, KeeperSpinRadius, c, bossTimer);
                        RealmAudio.Play(Sfx.Warning, transform.position, 0.8f);
                    }
                    else if (breathCd <= 0f && dist < KeeperCleaveLength)
                    {
                        bossState = BossState.BreathWindup; bossTimer = 1.0f;
                        breathDir = Flat(hero.transform.position - transform.position).normalized;
                        if (breathDir.sqrMagnitude < 0.01f) breathDir = transform.forward;
                        Fx.Telegraph(transform.position + breathDir * KeeperCleaveLength * 0.5f, new Vector3(KeeperCleaveWidth, 0f, KeeperCleaveLength),
                            Quaternion.LookRotation(breathDir), c, bossTimer);
                        RealmAudio.Play(Sfx.Warning, transform.position);
                        if (anim != null) anim.OneShot("attack", 0.6f);
                    }
                    else Chase(hero, dist);
                    break;

                case BossState.BreathWindup:
                {
                    Bob(false);
                    Face(breathDir);
                    if (bossTimer <= 0f)
                    {
                        bossState = BossState.Normal; breathCd = enraged ? 3.5f : 5f;
                        RealmAudio.Play(Sfx.RexStomp, transform.position, 0.9f);
                        FxParticles.Shockwave(transform.position + breathDir * (KeeperCleaveLength * 0.5f), 3.6f, new Color(0.5f, 0.6f, 0.55f, 0.6f));
                        IsoCamera.ShakeAt(transform.position, 0.3f, 25f);
                        var local = Quaternion.Inverse(Quaternion.LookRotation(breathDir)) * Flat(hero.transform.position - transform.position);
                        // The half-width here is a literal equal to KeeperCleaveWidth / 2;
                        // changing KeeperCleaveWidth alone will not change how wide the hit area is.
                        if (Mathf.Abs(local.x) < 3f + hero.Radius && local.z > -1f && local.z < KeeperCleaveLength)
                        {
                            hero.Health.TakeDamage(damage * KeeperCleaveMult * hero.DamageTakenMult);
                            hero.Knockback(breathDir * 4f);
                        }
                    }
                    break;
                }
                case BossState.GustWindup:
                    Bob(false);
                    // The body spins through about (1.1 − 0) × 400 = 440° over the 1.1 s windup,
                    // which relies on bossTimer starting at 1.1.
                    body.localRotation = Quaternion.Euler(0, ((1.1f - bossTimer) * 400f), 0);
                    if (bossTimer <= 0f)
                    {
                        // Resets the spin rotation before the hit is checked. The hit uses the
                        // hero's distance on this frame.
                        bossState = BossState.Normal; gustCd = enraged ? 4.5f : 7f; body.localRotation = Quaternion.identity;
                        if (anim != null) anim.OneShot("attack", 1.4f);
                        Fx.Pulse(transform.position + Vector3.up * 0.5f, new Color(0.5f, 1f, 0.85f, 0.4f), 1f, KeeperSpinRadius, 0.3f);
                        RealmAudio.Play(Sfx.Bite, transform.position, 1f);
                        if (dist < KeeperSpinRadius + hero.Radius)
                            hero.Health.TakeDamage(damage * KeeperSpinMult * hero.DamageTakenMult);
                    }
                    break;

                default:
                    bossState = BossState.Normal;
                    break;
            }
        }

        /// <summary>
        /// Sound, a slash arc whose width is the larger of 0.8 and 2.2 times the controller radius
        /// (radius 0.6 gives 1.32), and then either a model attack clip or the procedural lunge.
        /// Models with an "attack2" clip use it about 40% of the time.
        /// </summary>
        void Lunge()
        {
            RealmAudio.Play(Sfx.Bite, transform.position, isBoss ? 1f : 0.55f);
            float fw = Mathf.Max(0.8f, cc != null ? cc.radius * 2.2f : 1f);
            FxParticles.SlashArc(transform.position, transform.forward, fw,
                isElite ? new Color(0.8f, 0.55f, 1f) : isBoss ? new Color(1f, 0.45f, 0.2f) : new Color(1f, 0.85f, 0.7f));
            if (anim != null && anim.Has("attack"))
            {
                anim.OneShot(anim.Has("attack2") && UnityEngine.Random.value < 0.4f ? "attack2" : "attack", isBoss ? 1f : 1.3f);
            }
            else lungeT = LungeTime; // shaped creatures: the old forward drive + counter-tilt
        }

        // HD-2D turnover: a strike recoils (sine out-and-back), a hit flinches (shrinking
        // backward lean that rocks), and the body settles home between beats.
        private void Motion()
        {
            if (body == null) return;
            float dt = Time.deltaTime;
            if (lungeT > 0f) // velocity-driven shaped bodies
            {
                lungeT -= dt;
                float p = Mathf.Sin(Mathf.Clamp01(1f - lungeT / LungeTime) * Mathf.PI);
                // Radius 0.6 gives a peak push of 6 units/s. Bob keeps easing the body back toward
                // rest, which makes the motion go out and back.
                body.localPosition += Vector3.forward * p * 0.5f * Mathf.Max(1f, cc.radius * 1.5f) * dt * 12f;
                body.localRotation = Quaternion.Euler(p * 16f, 0f, 0f);
                return;
            }
            if (flinchT > 0f)
            {
                flinchT -= dt;
                float k = Mathf.Clamp01(flinchT / FlinchTime);
                body.localRotation = Quaternion.Euler(-k * 13f, 0f, Mathf.Sin(flinchT * 60f) * k * 4f);
                return;
            }
            // Between beats the rotation eases back upright, closing most of the gap within about
            // a tenth of a second.
            body.localRotation = Quaternion.Slerp(body.localRotation, Quaternion.identity, dt * 10f);
        }

        /// <summary>
        /// For models it picks the move or idle loop and returns, except that the Charging state
        /// keeps its run loop. Move loop speed is MoveSpeed / speed, at least 0.6, times 1.2 once
        /// hurt or provoked, else 0.6. A slowed, hurt enemy gets 0.6 × 1.2 = 0.72.
        /// </summary>
        void Bob(bool moving)
        {
            if (anim != null)
            {
                if (bossState == BossState.Charging) return;
                anim.Loop(moving ? "move" : "idle", moving
                    ? Mathf.Max(0.6f, MoveSpeed / speed) * (Health.Fraction < 1f || provoked ? 1.2f : 0.6f)
                    : 1f);
                // Shaped creatures with no attack/hit anim keep the HD-2D lunge + flinch.
                if (!anim.Has("attack") || !anim.Has("hit"))
                {
                    body.localPosition = Vector3.Lerp(body.localPosition, Vector3.zero, Time.deltaTime * 10f);
                    Motion();
                }
                return;
            }
            // Can't touch localPosition while the windup is animating it — the shake would get
            // overwritten every frame and the "grind in place" telegraph becomes invisible.
            if (bossState == BossState.ChargeWindup) return;
            // The bob height is 0 to 0.12, at a rate tied to speed, so faster creatures bounce
            // faster.
            float bob = moving ? Mathf.Abs(Mathf.Sin(Time.time * speed * 2.2f)) * 0.12f : 0f;
            body.localPosition = Vector3.Lerp(body.localPosition, new Vector3(0, bob, 0), Time.deltaTime * 12f);
            Motion();
        }

        /// <summary>
        /// Turns gradually rather than snapping. Vectors that are nearly zero are ignored, so
        /// LookRotation never gets a zero vector.
        /// </summary>
        void Face(Vector3 dir)
        {
            dir.y = 0;
            if (dir.sqrMagnitude < 0.0001f) return;
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dir), Time.deltaTime * 10f);
        }

        // One shared flash array per slot count, so flashing allocates nothing per hit.
        static Material[] Flash(int count)
        {
            // With one shared material, the slot count alone decides the array's contents. Two
            // renderers with three slots each get the same cached array.
            if (!FlashSets.TryGetValue(count, out var set))
            {
                set = new Material[count];
                for (int i = 0; i < count; i++) set[i] = flashMat;
                FlashSets[count] = set; // flashMat is static, so the slot count is the only key
            }
            return set;
        }

        /// <summary>
        /// The frame the timer crosses zero writes the originals back; after that it returns at
        /// once until the next hit. Renderers destroyed since the snapshot are skipped.
        /// </summary>
        void UpdateFlash()
        {
            if (flashTimer <= 0) return;
            flashTimer -= Time.deltaTime;
            bool on = flashTimer > 0;
            for (int i = 0; i < renderers.Length; i++)
                if (renderers[i] != null)
                    renderers[i].sharedMaterials = on ? Flash(originalMats[i].Length) : originalMats[i];
        }

        void OnDied()
        {
            // CLEAR the flash first: any enemy dying inside 100 ms had its whole body stuck
            // on the flash material until Destroy — sometimes forever.
            flashTimer = 0f;
            for (int i = 0; i < renderers.Length; i++) renderers[i].sharedMaterials = originalMats[i];
            if (anim != null) anim.Die();
            // Disabling the controller stops collisions with the corpse and stops Update's terrain
            // following while the death animation sinks the body.
            cc.enabled = false;
            FxParticles.Puff(transform.position + Vector3.up * 0.6f, new Color(0.75f, 0.62f, 0.45f, 0.6f), isBoss ? 3f : 1f, isBoss ? 40 : 14);
            FxParticles.Eruption(transform.position, isBoss ? 3f : 1.2f,
                isBoss ? new Color(1f, 0.5f, 0.2f) : new Color(0.9f, 0.75f, 0.5f));
            FxParticles.Flash(transform.position + Vector3.up, isBoss ? new Color(1f, 0.6f, 0.3f) : new Color(1f, 0.85f, 0.6f), isBoss ? 6f : 2.5f, isBoss ? 14f : 6f, 0.25f);
            // Bosses get a global camera shake and a screen flash. Ordinary deaths get a
            // positional sound only.
            if (isBoss)
            {
                RealmAudio.Play(Sfx.BossDie);
                IsoCamera.Shake(0.8f);
                RealmPostFX.Flash = 0.5f;
            }
            else RealmAudio.Play(Sfx.MonsterDie, transform.position, 0.7f);
            // Loot drops for every death, whether the final hit was local or remote.
            LootDrop.DropFor(this);
            // Killed by a party member's remote hit: the kill is credited on their side, so only
            // forget the enemy here.
            if (remoteKill) RealmGame.ForgetEnemy(this);
            else { Holidays.OnKill(this); RealmGame.OnEnemyKilled(this); }
        }
    }
}

/*
 * Runs the player's hero: builds its body, controller, health and torch, then each frame turns
 * mouse and key input into movement, melee and ranged attacks, class abilities, potions and a
 * portal home. Update drives a fixed chain: buff and damage-over-time clocks, mana and health
 * regeneration, cursor hover detection, input, portal channel, cast completion, movement with
 * region clamping, then animation. Shared target fields (moveTarget, attackTarget, lootTarget,
 * interactTarget) carry orders from input or scene commands into UpdateMovement, which chases,
 * attacks, picks up or interacts. Combat numbers read through to the Combat skill levels, worn
 * gear and Meals multipliers, so stats are derived on demand rather than stored.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// The player's hero. Click-to-move and click-to-attack in the
    /// WoW / move-toward-cursor style. Builds its own body, weapon and light at
    /// spawn, so the scene only has to place and configure it.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    public class Hero : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only while it still points at this hero, so a
        /// newer hero is never unset by an old one being destroyed.
        /// </summary>
        public static Hero Instance { get; private set; }

        // --- state ----------------------------------------------------------
        public ClassDef def;
        public string heroName;
        public int level = 1;
        public float xp;
        public int gold;
        /// <summary>
        /// Integer division raises the cap by one per ten levels, clamped to the bag size. For
        /// example, level 35 gives 8 + 3 = 11, and level 200 would give 28 but is held at 20.
        /// </summary>
        public int MaxPotions => Mathf.Clamp(8 + level / 10, 8, BagSize);
        public const float PotionCooldown = 12f;
        /// <summary>
        /// Absolute Time.time at which the next potion may be drunk; zero at start, so the first
        /// potion is never blocked.
        /// </summary>
        float potionReadyAt;
        /// <summary>
        /// Seconds left on the potion cooldown, never negative, for the HUD.
        /// </summary>
        public float PotionReady => Mathf.Max(0f, potionReadyAt - Time.time);
        /// <summary>
        /// Caps the pouch at MaxPotions. A count already above the cap drops to the cap when this
        /// is called.
        /// </summary>
        public void AddPotions(int n) { potions = Mathf.Min(MaxPotions, potions + n); }
        public float mana;
        public float LastHurtAt => lastHurtAt;
        /// <summary>
        /// Starts far in the past so out-of-combat regeneration, which waits 6 s after the last
        /// hit, is active from the first frame.
        /// </summary>
        float lastHurtAt = -99f;

        /// <summary>Worn gear: weapon + armour + head + legs + off-hand (a shield, say).</summary>
        public Item weapon, armor, head, legs, offhand;
        /// <summary>
        /// Unworn items; TryPickup, Equip and Unequip keep it at or under BagSize, and an equip
        /// swap removes one item and adds at most one back.
        /// </summary>
        public readonly List<Item> bag = new List<Item>();
        public int potions = 3;
        public const int BagSize = 20;

        /// <summary>
        /// Remaining cooldown seconds per ability index into def.skills; Update counts each
        /// positive entry down by the frame time.
        /// </summary>
        public float[] Cooldowns { get; } = new float[8];
        /// <summary>
        /// Index of the ability whose cast bar is running, or -1 when nothing is being cast;
        /// Casting is simply this being non-negative.
        /// </summary>
        public int CastingAbility { get; private set; } = -1;

        CharacterController cc;
        Transform body;
        Transform weaponPivot;
        ModelAnimator anim;
        /// <summary>
        /// Null means no walk order; UpdateMovement clears it on arrival, pickup or interaction.
        /// </summary>
        Vector3? moveTarget;
        Enemy attackTarget;
        LootDrop lootTarget;
        IInteractable interactTarget;
        /// <summary>
        /// poisonTick counts down to the next half-second poison hit; it starts at zero, so the
        /// first hit lands on the first frame a poison is active.
        /// </summary>
        float chillTimer, poisonTimer, poisonDps, poisonTick;
        float stepTimer, attackTimer, swingTimer, oathTimer, portalTimer;
        Vector3 knockback;
        Vector3 velocity;
        bool dashing;
        float lastMoveTime = -10f;
        /// <summary>
        /// Screen position and pressed flag of a right-button press, compared on release to tell a
        /// click from a camera drag.
        /// </summary>
        Vector2 rightDownAt;
        bool rightDown;
        /// <summary>
        /// Aim point, mana paid and a flag used while a spell resolves: castAim and castMana are
        /// kept for a delayed cast and its refund, and castingNow lets RollDamage apply the magic
        /// meal bonus.
        /// </summary>
        Vector3 castAim;
        float castMana;
        bool castingNow;

        // combat numbers come from skill levels (Combat.PowerLevel); these
        // read through so every older caller keeps working
        public Health Health { get; private set; }
        /// <summary>
        /// Reads the CharacterController's radius, so it is only valid after Awake has cached cc.
        /// </summary>
        public float Radius => cc.radius;
        /// <summary>
        /// Yields worn items in weapon, head, armour, legs, off-hand order, skipping empty slots,
        /// so an unarmed hero yields nothing and every Sum over it is zero.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Item> Gear
        {
            get
            {
                if (weapon != null) yield return weapon;
                if (head != null) yield return head;
                if (armor != null) yield return armor;
                if (legs != null) yield return legs;
                if (offhand != null) yield return offhand;
            }
        }
        /// <summary>
        /// Adds one per-item stat across all worn gear; used by every derived stat below.
        /// </summary>
        float Sum(System.Func<Item, float> f) { float s = 0f; foreach (var g in Gear) s += f(g); return s; }

        /// <summary>
        /// For example, base mana 50 at combat level 3 with no gear gives 50 × 1.4 + 0 = 70, then
        /// times the meal multiplier; each combat level above 3 adds 1.1.
        /// </summary>
        public float MaxMana => (def.baseMana * 1.4f + (Combat.CombatLevel - 3) * 1.1f + Sum(g => g.bonusMana)) * Meals.ManaMult;
        public const float ManaCostMult = 0.8f;
        public float ManaCost(SkillDef s) { return s.manaCost * ManaCostMult; }
        /// <summary>
        /// Hitpoints level 10 is the neutral point: each level above adds 2.6 to the class base,
        /// and each level below removes 2.6.
        /// </summary>
        public float MaxHp => def.baseHp + (Combat.Level(CombatSkill.Hitpoints) - 10) * 2.6f + Sum(g => g.bonusHp);
        /// <summary>
        /// Rounded 100 × level^1.5; level 4 needs 100 × 8 = 800.
        /// </summary>
        public float XpToNext => Mathf.Round(100f * Mathf.Pow(level, 1.5f));

        /// <summary>
        /// Defence contributes half a point of armour per level on top of summed gear armour.
        /// </summary>
        public float Armor => Sum(g => g.armor) + Combat.Level(CombatSkill.Defence) * 0.5f;
        public float Accuracy => Sum(g => g.accuracy) + Meals.AccuracyBonus;
        public int CombatLevel => Combat.CombatLevel;
        /// <summary>
        /// Any slot value other than the four named ones resolves to the armour slot; SetSlot below
        /// uses the same mapping, so the two stay symmetric.
        /// </summary>
        public Item Equipped(GearSlot s) { return s == GearSlot.Offhand ? offhand : s == GearSlot.Legs ? legs : s == GearSlot.Head ? head : s == GearSlot.Weapon ? weapon : armor; }
        void SetSlot(GearSlot s, Item it) { if (s == GearSlot.Weapon) weapon = it; else if (s == GearSlot.Head) head = it; else if (s == GearSlot.Legs) legs = it; else if (s == GearSlot.Offhand) offhand = it; else armor = it; }
        /// <summary>
        /// Checks, in order, class binding, shield permission for off-hand items, then the required
        /// level in the skill Combat.ReqSkill picks; the first failure fills why and returns false,
        /// and why stays null on success.
        /// </summary>
        public bool CanWear(Item it, out string why)
        {
            why = null;
            if (!it.CanEquip(def.id)) { why = ClassDef.Get(it.bindClass).name + " only"; return false; }
            if (it.Slot == GearSlot.Offhand && !Combat.HasShield(def.id)) { why = "Your school can't use a shield"; return false; }
            var need = Combat.ReqSkill(it);
            if (it.reqLevel > 0 && Combat.Level(need) < it.reqLevel) { why = "Needs " + Combat.Names[(int)need] + " " + it.reqLevel; return false; }
            return true;
        }
        /// <summary>Keep the cached level and hit points in step with skill XP.</summary>
        public void Recalc()
        {
            // Level mirrors the combat power level rather than the xp field.
            level = Combat.PowerLevel;
            if (Health != null)
            {
                // Keeps the same health fraction across a max change and adds one point, clamped
                // between 1 and max. For example, 50/100 becoming max 120 gives 0.5 × 120 + 1 =
                // 61.
                float frac = Health.Fraction;
                Health.max = MaxHp;
                Health.current = Mathf.Clamp(Health.max * frac + 1f, 1f, Health.max);
            }
        }
        // the Oath halves the damage you take while it lasts;
        // Defence still wears the hit down on top of whatever armour says
        public float DamageTakenMult => (1f - Armor / (Armor + 40f + level * 4f)) * (oathTimer > 0f ? 0.5f : 1f) * def.damageTaken * Meals.DefenceMult;

        // untouchable on the ground: the town centre, the Castle, the gates, the plaza,
        // the Warriors' Point, the camps and the house. Outside them everyone kills everyone.
        public bool InSafeZone
        {
            // The union of several town, camp and home areas plus fixed-radius circles around two
            // points; while true, mana regenerates three times faster, health regenerates at 4% of
            // max per second and footstep dust is skipped.
            get
            {
                var p = transform.position;
                return p.magnitude < RealmGame.SafeRadius || Regions.InCastle(p) || Regions.InParkGate(p) || Regions.InMallPlaza(p) || Regions.InGateHall(p)
                    || (p - RealmGame.WarriorsPoint).magnitude < 9f || Regions.InAlAin(p) || Regions.InCaveMouthHall(p)
                    || Frontier.InCamp(p) || Regions.InHouse(p) || (p - TouristClub.Camp).magnitude < 12f;
            }
        }
        /// <summary>
        /// True for 0.3 s after any real movement; a running portal channel and the fallback body
        /// bob both read it.
        /// </summary>
        public bool MovedRecently => Time.time - lastMoveTime < 0.3f;

        // live buff/debuff clocks (read by the HUD strip)
        public float OathTimer => oathTimer;
        public float ChillTimer => chillTimer;
        public float PoisonTimer => poisonTimer;
        /// <summary>
        /// Goes from 0 to 1 over the channel. For example, after 0.6 s of the 1.5 s channel, the
        /// timer reads 0.9 and progress is 1 − 0.9/1.5 = 0.4.
        /// </summary>
        public float PortalProgress => portalTimer > 0f ? 1f - portalTimer / PortalChannel : 0f;
        public Enemy HoverEnemy { get; private set; }
        public LootDrop HoverLoot { get; private set; }
        public IInteractable HoverInteract { get; private set; }
        /// <summary>
        /// Horizontal speed only, so falls and steps don't count; it also sets the run animation's
        /// playback rate.
        /// </summary>
        public float Speed => new Vector2(velocity.x, velocity.z).magnitude;

        // --- construction ---------------------------------------------------
        public static Hero Create(ClassDef def, Vector3 pos)
        {
            // Builds the hero from scratch: controller first, then the Hero component, then model
            // and looks, then Health, then a torch.
            var go = new GameObject("Hero - " + def.name);
            go.transform.position = pos;
            // The controller is added before the Hero so Awake, which runs inside AddComponent,
            // caches this configured controller.
            var cc = go.AddComponent<CharacterController>();
            cc.height = 2f; cc.radius = 0.45f; cc.center = new Vector3(0f, 1f, 0f);
            cc.stepOffset = 0.2f;
            var h = go.AddComponent<Hero>();
            // def must be set before BuildModel and before MaxHp and MaxMana are read, since all
            // of them use it.
            h.def = def;
            h.BuildModel();
            HeroLooks.Attach(go, HeroLooks.Current);   // face + empty hands; bare-head classes wear their hat
            var health = go.AddComponent<Health>();
            health.isPlayer = true;
            h.Health = health;
            // Health starts full at the computed maximum; Update then re-reads MaxHp every frame.
            health.max = health.current = h.MaxHp;
            h.mana = h.MaxMana;
            health.Died += () => RealmGame.OnHeroDied();
            // Each damage event stamps lastHurtAt, which pauses out-of-zone regeneration for 6 s.
            health.Damaged += d => { h.lastHurtAt = Time.time; GameStats.Taken(d); };

            // torch glow, so the player carries their own light through the dunes
            var torchGo = new GameObject("Torch");
            // Parented without keeping world position, so the local offset puts the light 4 units
            // above the hero's origin.
            torchGo.transform.SetParent(go.transform, false);
            torchGo.transform.localPosition = new Vector3(0f, 4f, 0f);
            var torch = torchGo.AddComponent<Light>();
            torch.type = LightType.Point; torch.range = 12f; torch.intensity = 1.15f;
            torch.color = new Color(1f, 0.82f, 0.6f); torch.shadows = LightShadows.Soft;
            torchGo.AddComponent<Flicker>();
            return h;
        }

        void Awake()
        {
            // Runs during AddComponent in Create, before def is assigned, so only def-independent
            // setup belongs here.
            Instance = this;
            cc = GetComponent<CharacterController>();
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// A model from RealmArt wins and returns early with gear, cloth and trail effects
        /// attached; only when it yields nothing is a primitive rig with a per-class weapon built
        /// on weaponPivot. Animate and PlayDeath branch on which one exists.
        /// </summary>
        void BuildModel()
        {
            body = new GameObject("Body").transform;
            body.SetParent(transform, false);
            // The animated model is the look; the primitive rig below is only the fallback.
            anim = RealmArt.Build(def.id.ToString(), body, 1f);
            GearVisuals.Attach(body.gameObject, def.id, Equipped);   // the gear you've won is on you
            if (anim != null) CharacterLife.Attach(gameObject, anim.transform, 9f);   // cloth drifts, cape floats
            if (anim != null) WeaponTrail.Attach(this, anim, def.color);  // a coloured arc on every swing
            if (anim != null) return;

            var skin = new Color(0.78f, 0.6f, 0.45f);
            var cloth = def.color * 0.55f; cloth.a = 1f;
            // a fallback rig, kept for classes without a model
            Mats.Prim(PrimitiveType.Capsule, body, new Vector3(0, 1f, 0), new Vector3(0.75f, 0.8f, 0.6f), def.color);
            // Named so gear and looks code can find the head by name.
            Mats.Prim(PrimitiveType.Sphere, body, new Vector3(0, 2f, 0), Vector3.one * 0.45f, skin).name = "Head";   // the anchor gear and looks dress
            Mats.Prim(PrimitiveType.Cube, body, new Vector3(0, 1.35f, -0.2f), new Vector3(0.8f, 0.9f, 0.15f), cloth);
            Mats.Prim(PrimitiveType.Capsule, body, new Vector3(0.2f, 0.35f, 0), new Vector3(0.25f, 0.35f, 0.25f), cloth);
            Mats.Prim(PrimitiveType.Capsule, body, new Vector3(-0.2f, 0.35f, 0), new Vector3(0.25f, 0.35f, 0.25f), cloth);

            // Only the fallback rig creates this pivot; Animate swings it only when anim is null.
            weaponPivot = new GameObject("WeaponPivot").transform;
            weaponPivot.SetParent(body, false);
            weaponPivot.localPosition = new Vector3(0.45f, 1.2f, 0.1f);
            // Per-class fallback blade
            var steel = new Color(0.75f, 0.75f, 0.8f);
            // Each case adds a weapon on the pivot and sometimes a second piece fixed to the body;
            // any class not listed gets the staff.
            switch (def.id)
            {
                case HeroClass.SandKnight:
                    Mats.Prim(PrimitiveType.Cube, weaponPivot, new Vector3(0, 0, 0.6f), new Vector3(0.12f, 0.08f, 1.3f), steel);
                    Mats.Prim(PrimitiveType.Cylinder, body, new Vector3(-0.5f, 1.2f, 0.2f), new Vector3(0.8f, 0.05f, 0.8f), new Color(0.7f, 0.55f, 0.2f)).transform.localRotation = Quaternion.Euler(0, 0, 90);
                    break;
                case HeroClass.NightViper:
                    Mats.Prim(PrimitiveType.Cube, weaponPivot, new Vector3(0, 0, 0.35f), new Vector3(0.08f, 0.05f, 0.7f), new Color(0.6f, 0.9f, 0.5f), 0.6f);
                    Mats.Prim(PrimitiveType.Cube, body, new Vector3(-0.45f, 1.2f, 0.45f), new Vector3(0.08f, 0.05f, 0.7f), new Color(0.6f, 0.9f, 0.5f), 0.6f);
                    break;
                case HeroClass.DuneHunter:
                    Mats.Prim(PrimitiveType.Cylinder, body, new Vector3(-0.45f, 1.3f, 0.3f), new Vector3(0.06f, 0.8f, 0.06f), new Color(0.45f, 0.3f, 0.15f));
                    Mats.Prim(PrimitiveType.Cube, weaponPivot, new Vector3(0, 0, 0.2f), new Vector3(0.05f, 0.05f, 0.4f), steel);
                    break;
                default: // Falcon Sage staff
                    Mats.Prim(PrimitiveType.Cylinder, weaponPivot, new Vector3(0, 0.3f, 0.2f), new Vector3(0.07f, 1.1f, 0.07f), new Color(0.4f, 0.28f, 0.15f));
                    Mats.Prim(PrimitiveType.Sphere, weaponPivot, new Vector3(0, 1.45f, 0.2f), Vector3.one * 0.25f, new Color(0.4f, 0.75f, 1f), 3f);
                    break;
            }
        }

        // --- input ----------------------------------------------------------
        void Update()
        {
            // A dead hero freezes all timers, regeneration and input until Respawn revives Health.
            if (Health.Dead) return;
            float dt = Time.deltaTime;
            // Cooldowns can end slightly negative; UseAbility only tests for greater than zero.
            for (int i = 0; i < Cooldowns.Length; i++) if (Cooldowns[i] > 0f) Cooldowns[i] -= dt;
            attackTimer -= dt;
            if (oathTimer > 0f) oathTimer -= dt;
            if (chillTimer > 0f) chillTimer -= dt;
            if (poisonTimer > 0f)
            {
                poisonTimer -= dt;
                // Poison lands in half-second ticks of half the dps, so four damage per second at
                // dps 4 arrives as 2 every 0.5 s, reduced by DamageTakenMult.
                poisonTick -= dt;
                if (poisonTick <= 0f)
                {
                    poisonTick = 0.5f;
                    Health.TakeDamage(poisonDps * 0.5f * DamageTakenMult, false);
                    // The tick may kill; stopping here keeps the rest of the frame from acting on
                    // a dead hero.
                    if (Health.Dead) return;
                }
            }
            // Refreshing max every frame lets gear, meal or level changes take effect without
            // clamping current.
            Health.max = MaxHp;
            // For example, max mana 100 at level 10 gives 4 + 3.5 + 3 = 10.5 per second, or 31.5
            // inside a safe zone, times the meal regen multiplier, capped at max.
            mana = Mathf.Min(MaxMana, mana + (4f + MaxMana * 0.035f + level * 0.3f) * (InSafeZone ? 3f : 1f) * Meals.RegenMult * dt);
            Meals.Tick(dt);
            GameStats.Tick(this, dt);
            // Regeneration runs at all times in a safe zone (4% of max per second), elsewhere only
            // after 6 s without damage (0.6% per second).
            if (InSafeZone || Time.time - lastHurtAt > 6f)
                Health.Heal(Health.max * (InSafeZone ? 0.04f : 0.006f) * dt, false);

            // Hover runs before input so a click acts on what is under the cursor this frame.
            UpdateHover();
            if (!RealmHUD.BlocksGameInput) HandleInput();
            if (portalTimer > 0f) UpdatePortal(dt);
            UpdateCast(dt);
            // Dashing and casting own the hero's position, so ordinary movement, knockback and
            // ground clamping pause meanwhile.
            if (!dashing && !Casting) UpdateMovement(dt);
            Animate(dt);
        }

        /// <summary>
        /// Sets at most one of the three hover values: the nearest living enemy if any, else the
        /// first loot drop, else the first interactable. The last two follow the order RaycastAll
        /// returns, which is not sorted by distance.
        /// </summary>
        void UpdateHover()
        {
            HoverEnemy = null; HoverLoot = null; HoverInteract = null;
            var cam = Camera.main;
            // With no camera, or the cursor over a HUD panel, nothing counts as hovered.
            if (cam == null || RealmHUD.MouseOverPanel) return;
            // a hostile beast under the cursor takes attack priority over a shopkeeper behind it
            var hits = Physics.RaycastAll(cam.ScreenPointToRay(Input.mousePosition), 200f);
            float best = float.MaxValue;
            foreach (var hit in hits)
            {
                var e = hit.collider.GetComponentInParent<Enemy>();
                if (e != null && !e.Health.Dead && hit.distance < best) { best = hit.distance; HoverEnemy = e; }
            }
            if (HoverEnemy != null) return;
            foreach (var hit in hits)
            {
                var l = hit.collider.GetComponentInParent<LootDrop>();
                if (l != null) { HoverLoot = l; return; }
            }
            foreach (var hit in hits)
            {
                var it = hit.collider.GetComponentInParent<IInteractable>();
                if (it != null) { HoverInteract = it; return; }
            }
        }

        /// <summary>Where on the dune the cursor is.</summary>
        public Vector3 CursorGround()
        {
            var cam = Camera.main;
            if (cam == null) return transform.position;
            // Ground under the cursor from the terrain's own raycast, ignoring colliders in front
            // of it.
            return DuneTerrain.Raycast(cam.ScreenPointToRay(Input.mousePosition));
        }

        /// <summary>What the cursor is aimed at: a beast, or the ground under it.</summary>
        Vector3 AimPoint()
        {
            // Locks onto the hovered enemy's position, so abilities fired while hovering aim at it
            // even when the cursor is on its upper body.
            if (HoverEnemy != null) return HoverEnemy.transform.position;
            return CursorGround();
        }

        void HandleInput()
        {
            // A panel under the cursor suppresses left clicks and new right-click presses, but a
            // right release already in progress still resolves.
            bool blocked = RealmHUD.MouseOverPanel;
            // Left click: attack / interact / pick up / move
            if (Input.GetMouseButtonDown(0) && !blocked)
            {
                // Any left click cancels the portal channel. Clicking away from an enemy also
                // breaks an unfinished cast with a full refund, while clicking an enemy lets the
                // cast continue.
                CancelPortal();
                if (Casting && HoverEnemy == null) InterruptCast(refund: true);
                interactTarget = null;
                // Priority is enemy, then interactable, then loot, then bare ground; the two
                // middle branches never both apply, since UpdateHover sets only one.
                if (HoverEnemy != null)
                {
                    attackTarget = HoverEnemy; lootTarget = null; moveTarget = null;
                }
                else if (HoverInteract != null)
                {
                    interactTarget = HoverInteract; attackTarget = null; lootTarget = null;
                    // Interaction is deferred: the hero walks there and UpdateMovement calls
                    // Interact within 2.8 units.
                    moveTarget = HoverInteract.Position;
                }
                else if (HoverLoot != null)
                {
                    lootTarget = HoverLoot; attackTarget = null;
                    moveTarget = lootTarget.transform.position;
                }
                else
                {
                    attackTarget = null; lootTarget = null;
                    moveTarget = CursorGround();
                    Fx.Ring(moveTarget.Value, new Color(1f, 0.9f, 0.5f, 0.6f), 0.5f, 0.3f);
                }
            }
            else if (Input.GetMouseButton(0) && !blocked)
            {
                // dragging walks the hero along the dune toward the cursor (WoW feel),
                // unless we're mid-attack on a monster
                if (attackTarget == null && lootTarget == null && interactTarget == null) moveTarget = CursorGround();
            }
            // Shift + left: attack-in-place toward cursor
            if (Input.GetKey(KeyCode.LeftShift) && Input.GetMouseButton(0) && !blocked)
            {
                // Shift-attack clears orders and swings toward the cursor every time the attack
                // timer allows; an enemy only counts as struck directly when inside reach plus
                // both radii.
                moveTarget = null; attackTarget = null;
                FaceTowards(CursorGround());
                var inReach = HoverEnemy != null && Flat(HoverEnemy.transform.position - transform.position).magnitude <= Reach + HoverEnemy.Radius + Radius ? HoverEnemy : null;
                if (attackTimer <= 0f) BasicAttack(inReach, CursorGround());
            }

            // A right click that isn't a camera drag opens the player menu under the
            // cursor, or else fires the first spellbook slot.
            if (Input.GetMouseButtonDown(1) && !blocked) { rightDownAt = Input.mousePosition; rightDown = true; }
            if (rightDown && Input.GetMouseButtonUp(1))
            {
                rightDown = false;
                // A release within 8 pixels of the press, with no camera drag, first offers the
                // player menu; only if no menu opens does slot 0 fire.
                if (((Vector2)Input.mousePosition - rightDownAt).magnitude < 8f && !IsoCamera.Dragged
                    && !RealmHUD.OpenPlayerMenuAtMouse())
                    UseSkill(0);
            }

            // the spellbook keys use their slots
            for (int key = 0; key < 10; key++)
                if (Input.GetKeyDown(Spellbook.Keys[key])) UseSkill(key);
            if (Input.GetKeyDown(KeyCode.Q)) DrinkPotion();
            if (Input.GetKeyDown(KeyCode.T)) StartPortal();
            // Mounting is refused in the tunnels, matching Animate, which dismounts a rider who
            // enters them.
            if (Input.GetKeyDown(KeyCode.R))
            {
                if (Regions.InTunnels(transform.position))
                    RealmGame.Toast("No room to ride down here.");
                else Mounts.Toggle();
            }
        }

        /// <summary>
        /// Works out a unit walking direction from the current order, turns it into a smoothed
        /// velocity, moves the controller, then clamps the result to the region and the terrain.
        /// </summary>
        void UpdateMovement(float dt)
        {
            var flat = Vector3.zero;
            if (attackTarget != null)
            {
                // A dead target is dropped and the hero stands still this frame.
                if (attackTarget.Health.Dead) attackTarget = null;
                else
                {
                    var away = Flat(attackTarget.transform.position - transform.position);
                    float range = Reach + attackTarget.Radius + Radius;
                    // Out of reach, the hero walks straight at the target; in reach, it stops and
                    // attacks whenever the attack timer is ready.
                    if (away.magnitude > range) flat = away.normalized;
                    else
                    {
                        FaceTowards(attackTarget.transform.position);
                        if (attackTimer <= 0f) BasicAttack(attackTarget, attackTarget.transform.position);
                        // Without the button held, the target is released once a swing has
                        // finished but the attack timer is still running, so a single click gives
                        // one strike and holding gives repeated strikes.
                        if (!Input.GetMouseButton(0) && attackTimer > 0f && swingTimer <= 0f) attackTarget = null;
                    }
                }
            }
            else if (moveTarget != null)
            {
                var toTarget = Flat(moveTarget.Value - transform.position);
                // Pickup reaches farther than the 0.25 stop distance but less than the 2.8
                // interaction reach.
                if (lootTarget != null && toTarget.magnitude < 1.6f) { TryPickup(lootTarget); lootTarget = null; moveTarget = null; }
                else if (interactTarget != null && toTarget.magnitude < 2.8f)
                {
                    FaceTowards(interactTarget.Position);
                    // Targets are cleared before Interact runs, so an interaction that issues new
                    // orders is not overwritten.
                    var it = interactTarget; interactTarget = null; moveTarget = null;
                    it.Interact();
                }
                else if (toTarget.magnitude > 0.25f) flat = toTarget.normalized;
                else moveTarget = null;
            }

            // A chill halves speed on top of the mount multiplier.
            float spd = def.moveSpeed * Mounts.SpeedMult * (chillTimer > 0f ? 0.5f : 1f);
            var desired = flat * spd;
            // arriving slows down so the hero doesn't slide past the cursor
            if (attackTarget == null && moveTarget != null)
            {
                var toT = Flat(moveTarget.Value - transform.position);
                // Caps speed at 7 × the remaining distance, but never below 2.2. For example, at
                // 0.5 units away the cap is 3.5, so the hero eases in instead of overshooting.
                desired = Vector3.ClampMagnitude(desired, Mathf.Max(2.2f, toT.magnitude * 7f));
            }
            // accelerate / decelerate toward the desired velocity
            float accel = desired.sqrMagnitude >= velocity.sqrMagnitude ? spd * 7f : spd * 10f;
            velocity = Vector3.MoveTowards(velocity, desired, accel * dt);
            // Below 0.2 units per second with no input, velocity snaps to zero rather than
            // creeping.
            if (flat.sqrMagnitude == 0f && velocity.sqrMagnitude < 0.04f) velocity = Vector3.zero;

            var delta = velocity * dt + knockback * dt;
            // Knockback decays by a frame-rate-scaled lerp; it is applied only while this method
            // runs, not during a dash or cast.
            knockback = Vector3.Lerp(knockback, Vector3.zero, dt * 6f);
            if (delta.sqrMagnitude > 1e-6f)
            {
                var before = transform.position;
                cc.Move(delta);
                // When we bump a wall, bleed the slide off so you don't coast
                // into the geometry.
                var actual = Flat(transform.position - before);
                // If the controller moved less than half the intended distance, the hero was
                // blocked, so velocity becomes what was actually achieved.
                if (dt > 0f && actual.magnitude < Flat(velocity * dt).magnitude * 0.5f) velocity = actual / dt;
                if (velocity.sqrMagnitude > 0.09f) lastMoveTime = Time.time;
                // face direction of intended travel
                var faceDir = flat.sqrMagnitude > 0f ? flat : velocity;
                if (faceDir.sqrMagnitude > 0.01f)
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(Flat(faceDir)), dt * 14f);
            }
            KeepOnGround();
            // Runs after the ground clamp so the pickup distance is measured from the final
            // position.
            if (RealmSettings.AutoPickupGold) AutoPickupGold();
            if (flat.sqrMagnitude > 0f)
            {
                // Footstep dust every 0.32 s while walking, skipped inside safe zones.
                stepTimer -= dt;
                if (stepTimer <= 0f)
                {
                    stepTimer = 0.32f;
                    if (!InSafeZone) FxParticles.Footstep(transform.position);
                }
            }
        }

        /// <summary>
        /// Clamps the horizontal position to the walkable box of whichever region holds the hero,
        /// then lowers or raises it onto the terrain. The first matching branch wins. Tunnels, the
        /// hollow cave and class dungeons have no horizontal clamp, and open country is held inside
        /// a circle of world radius around the origin.
        /// </summary>
        void KeepOnGround()
        {
            var p = transform.position;
            var flat = Flat(p);
            bool snapped = false;
            if (Regions.InCastle(p))
            {
                // keep the walk on the ruins, not off the rim of the mound
                var c = Regions.CastleCenter;
                const float limit = Regions.CastleWalkHalf;
                float nx = Mathf.Clamp(p.x, c.x - limit, c.x + limit);
                float nz = Mathf.Clamp(p.z, c.z - limit, c.z + limit);
                if (nx != p.x || nz != p.z) { p.x = nx; p.z = nz; snapped = true; }
            }
            else if (Regions.InPark(p))
            {
                var c = Regions.ParkCenter;
                const float limit = Regions.ParkWalkHalf;   // the walled beds
                float nx = Mathf.Clamp(p.x, c.x - limit, c.x + limit);
                float nz = Mathf.Clamp(p.z, c.z - limit, c.z + limit);
                if (nx != p.x || nz != p.z) { p.x = nx; p.z = nz; snapped = true; }
            }
            else if (Regions.InCorniche(p))
            {
                // the road runs along x; a crossing street lets you walk further inland
                var c = Regions.CornicheCenter;
                float lx = p.x - c.x, lz = p.z - c.z;
                // Local x within 2.6 of −40 with local z past 15 counts as the crossing street,
                // whose inland limit is 61 instead of CornicheMaxZ.
                bool intersection = Mathf.Abs(lx - -40f) < 2.6f && lz > 15f;
                float clx = Mathf.Clamp(lx, -Regions.CornicheHalfX, Regions.CornicheHalfX);
                float clz = Mathf.Clamp(lz, Regions.CornicheMinZ, intersection ? 61f : Regions.CornicheMaxZ);
                if (clx != lx || clz != lz)
                {
                    p.x = c.x + clx; p.z = c.z + clz; snapped = true;
                }
            }
            else if (!Regions.InTunnels(p) && !Regions.InHollowCave(p) && !Regions.InClassDungeons(p))
            {
                // Far beyond everything known, stop walking.
                if (Regions.InAlAin(p))
                {
                    // the city reaches further out past -x, so the stop stretches that way
                    var c = Regions.AlAinCenter;
                    // The box is lopsided: 125 units out on −x against 72 on +x, and 104 on −z
                    // against 64 on +z.
                    float nx = Mathf.Clamp(p.x, c.x - 125f, c.x + 72f);
                    float nz = Mathf.Clamp(p.z, c.z - 104f, c.z + 64f);
                    if (nx != p.x || nz != p.z) { p.x = nx; p.z = nz; snapped = true; }
                }
                else if (Regions.InTouristClub(p))
                {
                    // the arrival terrace; stop at its edges
                    var c = Regions.TouristClubCenter;
                    float nx = Mathf.Clamp(p.x, c.x - 62f, c.x + 64f);
                    float nz = Mathf.Clamp(p.z, c.z - 62f, c.z + 56f);
                    if (nx != p.x || nz != p.z) { p.x = nx; p.z = nz; snapped = true; }
                }
                else if (Regions.InHouse(p))
                {
                    // walk the pavement and the driveway, not into the lawn forever
                    var c = Regions.HouseCenter;
                    float nx = Mathf.Clamp(p.x, c.x - 28f, c.x + 28f);
                    float nz = Mathf.Clamp(p.z, c.z - 23f, c.z + 23f);
                    if (nx != p.x || nz != p.z) { p.x = nx; p.z = nz; snapped = true; }
                }
                else if (Frontier.At(p) != null)
                {
                    // the frontier's own acre; a wall still stops the walk
                    var f = Frontier.At(p);
                    var c = f.center;
                    const float frontierLimit = Frontier.Half;
                    float nx = Mathf.Clamp(p.x, c.x - frontierLimit, c.x + frontierLimit);
                    float nz = Mathf.Clamp(p.z, c.z - frontierLimit, c.z + frontierLimit);
                    if (nx != p.x || nz != p.z) { p.x = nx; p.z = nz; snapped = true; }
                }
                else if (DistrictBuilder.At(p) != null)
                {
                    // a district's own acre; walk the walled boundary, stop at a wall
                    var d = DistrictBuilder.At(p);
                    var c = d.center;
                    float limit = 130f;
                    // The district named "bateen" stops 66 units out on +x; every other district
                    // uses a square box of 130 units.
                    float maxx = d.id == "bateen" ? c.x + 66f : c.x + 130f;
                    float nx = Mathf.Clamp(p.x, c.x - limit, maxx);
                    float nz = Mathf.Clamp(p.z, c.z - limit, c.z + limit);
                    if (nx != p.x || nz != p.z) { p.x = nx; p.z = nz; snapped = true; }
                }
                else
                {
                    // Clamps only the distance from the world origin, keeping the direction, so
                    // the hero slides along the circle's edge.
                    const float limit = RealmGame.WorldRadius;
                    if (flat.magnitude > limit)
                    {
                        flat = flat.normalized * limit;
                        p.x = flat.x; p.z = flat.z;
                        snapped = true;
                    }
                }
            }
            if (snapped)
            {
                transform.position = p;
                // The CharacterController keeps its own collider cache and only
                // resyncs after Move(), so it would otherwise reason against the old
                // position on the next sweep and undo the clamp we just did.
                Physics.SyncTransforms();
            }

            // The zone you are walking has a floor of its own, and it's the one you see.
            float floor = DuneTerrain.Height(p);
            // The vertical snap goes through the controller rather than the transform, so it stays
            // in sync and still collides.
            float dy = floor - transform.position.y;
            if (Mathf.Abs(dy) > 0.001f) cc.Move(Vector3.up * dy);
        }

        /// <summary>
        /// Picks up at most one coin or potion drop per call, the first within 1.4 units in
        /// LootDrop.All order; drops that carry an item are skipped.
        /// </summary>
        void AutoPickupGold()
        {
            foreach (var l in LootDrop.All)
            {
                // Auto-pickup is for gold and potions only. Never force-vacuum
                // gear off the ground, it's bad UX and an exploit surface.
                if (l.item != null) continue;
                if (Flat(l.transform.position - transform.position).magnitude < 1.4f) { TryPickup(l); break; }
            }
        }

        void FaceTowards(Vector3 point)
        {
            var dir = Flat(point - transform.position);
            // Very small offsets are ignored so LookRotation never gets a near-zero vector.
            if (dir.sqrMagnitude > 0.001f) transform.rotation = Quaternion.LookRotation(dir);
        }

        // --- combat ---------------------------------------------------------
        public float RollDamage(out bool crit)
        {
            // 12% crit chance; a crit doubles the final number.
            crit = Random.value < 0.12f;
            // Damage comes from the combat skill you train, plus your gear.
            var line = Combat.PowerSkill(def.id);
            float lineLv = Combat.Level(line);
            // For example, base 10 with the trained line at level 51 and no gear gives 10 + 50 ×
            // 0.32 = 26, then ±15% and the class damage multiplier.
            float baseDmg = (def.baseDamage + (lineLv - 1) * 0.32f + Sum(g => g.damage)) * Random.Range(0.85f, 1.15f) * def.damageDealt;
            // A Meal in the belly makes you hit a little harder (and spells more so)
            baseDmg *= Meals.DamageMult * (castingNow ? Meals.MagicMult : 1f);
            if (!crit) return baseDmg;
            return baseDmg * 2f;
        }

        /// <summary>Ride higher while mounted so the figure sits in the saddle. Zero puts you back on both feet.</summary>
        public void SetSeat(float height)
        {
            // Moves the whole body up and resets any tilt; the mount code uses it, and a height of
            // 0 stands the hero up again.
            if (body != null) { body.localPosition = Vector3.up * height; body.localRotation = Quaternion.identity; }
        }
        /// <summary>Sit on a seat, tilted with the ground underneath: nose down when the road goes down.</summary>
        public void SetSeatPose(Vector3 local, Quaternion tilt)
        {
            if (body != null) { body.localPosition = local; body.localRotation = tilt; }
        }

        /// <summary>Inside the KLD castle you're a guest: no one fights here, unless in a duel.</summary>
        public bool Haven => Regions.InCastle(transform.position) && !Duels.Active;

        float havenNoteAt;
        void HavenNote()
        {
            // Shows the message at most once every 3 s, however often attacks are tried.
            if (Time.time < havenNoteAt) return;
            havenNoteAt = Time.time + 3f;
            RealmGame.Toast("The Castle of KLD is a safe haven: no fighting here, only dash and blink.");
        }

        /// <summary>
        /// One swing or shot: a haven refuses it; otherwise the hero dismounts, reports the swing
        /// online, starts the attack and swing timers, rolls damage once, then fires a projectile
        /// (ranged classes), hits the given target, or sweeps the ground ahead.
        /// </summary>
        void BasicAttack(Enemy target, Vector3 point)
        {
            if (Haven) { HavenNote(); return; }
            if (Mounts.Riding) Mounts.Dismount(quiet: true);
            RealmOnline.OnCast(15, point);
            // For example, attack speed 1.25 gives 0.8 s between swings.
            attackTimer = 1f / def.attackSpeed;
            swingTimer = 0.25f;
            PlayAttack(Random.value < 0.5f ? "attack" : "attack2", def.attackSpeed);
            RealmAudio.Play(def.rangedBasic ? (def.id == HeroClass.FalconSage ? Sfx.Fireball : Sfx.Arrow) : Sfx.Swing, transform.position, 0.7f);
            bool crit;
            float dmg = RollDamage(out crit);
            var mid = transform.position + Vector3.up * 1.2f;
            Color flash = crit ? new Color(1f, 0.82f, 0.35f) : StrikeColor();
            // Falls back to the hero's forward direction when the point is nearly underfoot.
            var dir = Flat(point - transform.position).sqrMagnitude > 0.01f ? Flat(point - transform.position).normalized : transform.forward;
            if (def.rangedBasic) FxParticles.Muzzle(mid + dir * 0.7f, dir, flash);
            else FxParticles.SlashArc(transform.position, dir, crit ? 2.1f : 1.5f + 0.1f * (weapon != null ? (int)weapon.rarity : 0), flash);
            if (crit) { IsoCamera.Shake(0.08f); FxParticles.Flash(transform.position + dir * 1.5f + Vector3.up, flash, 3.5f, 6f, 0.2f); }

            if (def.rangedBasic)
            {
                var col = def.id == HeroClass.FalconSage
                    ? new Color(1f, 0.55f, 0.2f)   // fireball bolt
                    : new Color(0.95f, 0.9f, 0.7f);  // arrow
                // a splash shot bursts where it lands
                Projectile.NextSplash = Combat.Splashes(weapon);
                // Basic shots travel 3 units past melee reach and never home or explode.
                Projectile.Fire(mid + transform.forward * 0.6f, Flat(point - transform.position), col, dmg, crit, Reach + 3f,
                    size: 0.25f, explodeRadius: 0f, homing: null);
                Projectile.NextSplash = false;
            }
            else if (target != null)
            {
                target.TakeHit(dmg, crit);
                Fx.Pulse(target.transform.position + Vector3.up, new Color(1f, 0.9f, 0.7f, 0.7f), 0.2f, 0.9f, 0.15f);
                // Only a direct melee hit on a target splashes and grants life on hit; the
                // empty-ground sweep below does neither.
                Splash(target, dmg);
                LifeOnHit();
            }
            else
            {
                // swing at empty ground: clip the nearest thing
                foreach (var e in Enemy.InRadius(transform.position + transform.forward * 1.5f, 1.4f))
                    e.TakeHit(dmg, crit);
            }
        }

        /// <summary>Blade colour by class, upgraded by weapon rarity.</summary>
        Color StrikeColor()
        {
            var basis = def.id == HeroClass.SandKnight ? new Color(1f, 0.85f, 0.55f)   // paladin gold
                       : def.id == HeroClass.NightViper ? new Color(0.55f, 1f, 0.55f)  // ranger green
                       : def.id == HeroClass.DuneHunter ? new Color(1f, 0.95f, 0.8f)   // steel
                       : new Color(1f, 0.55f, 0.25f);                                   // magic fire
            // Rarity as an int moves the colour toward 1.35 × the base: rarity 0 keeps the base,
            // and each step adds a fifth of the way.
            int r = weapon != null ? (int)weapon.rarity : 0;
            return Color.Lerp(basis, basis * 1.35f, r / 5f);
        }

        /// <summary>A splashing weapon catches nearby beasts in a burst of gold for half the hit.</summary>
        public void Splash(Enemy target, float dmg)
        {
            // Skips when the weapon has no splash property; enemies within 3 units of the target
            // take half damage and never crit.
            if (target == null || !Combat.Splashes(weapon)) return;
            foreach (var e in Enemy.InRadius(target.transform.position, 3f))
                if (e != target) e.TakeHit(dmg * 0.5f, false);
            Fx.Pulse(target.transform.position + Vector3.up * 0.5f, new Color(1f, 0.85f, 0.45f, 0.5f), 0.4f, 3f, 0.25f);
        }

        void LifeOnHit()
        {
            // lifeOnHit is a fraction of max health per hit; zero turns it off.
            if (def.lifeOnHit > 0f) Health.Heal(Health.max * def.lifeOnHit, true);
        }

        // direct commands so the top-down scene view can drive attacks/moves
        public void CommandAttack(Enemy e) { attackTarget = e; lootTarget = null; moveTarget = null; }
        public void CommandMove(Vector3 p) { attackTarget = null; lootTarget = null; moveTarget = p; }
        public void CommandStop() { attackTarget = null; lootTarget = null; moveTarget = null; }
        /// <summary>
        /// A loot pickup alone does not count as an order here.
        /// </summary>
        public bool HasOrders => moveTarget != null || attackTarget != null;
        public void FaceToward(Vector3 point) { FaceTowards(point); }

        /// <summary>Work animation for the scene view: lift, pray, mine, whatever this body knows.</summary>
        public void PlayWork(string role, float speed)
        {
            // Does not cut into a one-shot already playing; a model without the named clip plays
            // its attack instead.
            if (anim != null && !anim.InOneShot) anim.OneShot(anim.Has(role) ? role : "attack", speed);
        }

        /// <summary>Hide the held weapon while you work; put it back in your hand to fight.</summary>
        public void ShowWeapon(bool on)
        {
            var gear = GetComponentInChildren<GearVisuals>();
            var w = gear != null ? gear.WeaponRenderer : null;
            // Only works when a GearVisuals with a weapon renderer exists among the children; the
            // fallback pivot is not touched.
            if (w != null) w.enabled = on;
        }

        // --- skills ---------------------------------------------------------
        /// <summary>Use whatever ability sits in the given spellbook slot (0..9).</summary>
        public void UseSkill(int slot) { UseSkill(slot, AimPoint()); }

        /// <summary>The same, aimed at a point on the ground.</summary>
        public void UseSkill(int slot, Vector3 aim)
        {
            // Out-of-range slots and empty loadout entries both become −1 and do nothing.
            int ability = slot >= 0 && slot < Spellbook.Slots ? Spellbook.Loadout[slot] : -1;
            if (ability < 0) return; // an empty slot
            UseAbility(ability, aim);
        }

        /// <summary>Cast a specific class ability.</summary>
        public void UseAbility(int ability, Vector3 aim)
        {
            // Checks run in a fixed order: valid index, unlocked, off cooldown, haven (Dash and
            // Blink pass), dismount, enough mana. Only then is the portal cancelled, any running
            // cast broken without refund, mana paid and the cooldown started.
            if (ability < 0 || ability >= def.skills.Length) return;
            var s = def.skills[ability];
            if (!Spellbook.Unlocked(def, ability))
            {
                RealmGame.Toast(s.name + " is learned at combat level " + s.unlock);
                return;
            }
            // The cooldown starts when casting begins, so an ability that is still casting can't
            // be pressed again to restart itself.
            if (Cooldowns[ability] > 0f) return;
            if (Haven && s.kind != SkillKind.Dash && s.kind != SkillKind.Blink)
            {
                HavenNote(); return;
            }
            if (Mounts.Riding) Mounts.Dismount(quiet: true);
            if (mana < ManaCost(s)) { RealmGame.Toast("Not enough mana"); return; }
            CancelPortal();
            if (Casting) InterruptCast(refund: false);
            mana -= ManaCost(s);
            Cooldowns[ability] = s.cooldown;
            float cast = CastTime(s);
            // With a cast time, the aim and cost are stored and UpdateCast fires it later; walking
            // orders are cleared because movement is suspended while casting.
            if (cast > 0f)
            {
                CastingAbility = ability;
                castAim = aim;
                CastT = 0f;
                CastTotal = cast;
                castMana = ManaCost(s);
                moveTarget = null; attackTarget = null;
                var dirp = Flat(aim - transform.position);
                if (dirp.sqrMagnitude > 0.01f) FaceTowards(transform.position + dirp);
                PlayAttack(anim != null && anim.Has("cast2") && s.kind == SkillKind.Heal ? "cast2" : "cast", 0.85f);
                // Particle count scales with cast length: 30 plus 30 per second, rounded.
                FxParticles.Spiral(transform, s.color, cast, 0.9f, Mathf.RoundToInt(30f + cast * 30f));
            }
            else ExecuteAbility(ability, aim);
        }

        /// <summary>How far your strikes carry: the line you actually train. Ranged and magic
        /// start shorter and grow more with level; melee barely changes.</summary>
        public float RangeScale
        {
            get
            {
                // Levels 1 to 99 map to 0 to 1. For example, a ranged hero at level 50 gets t =
                // 0.5 and a scale of 0.8, while melee at the same level gets 1.0.
                float t = Mathf.Clamp01((Combat.Level(Combat.PowerSkill(def.id)) - 1) / 98f);
                var line = Combat.LineOf(def.id);
                return line == Combat.Line.Ranged || line == Combat.Line.Magic
                    ? Mathf.Lerp(0.6f, 1.0f, t) : Mathf.Lerp(0.9f, 1.1f, t);
            }
        }
        /// <summary>
        /// Basic attack reach; ability ranges use RangeScale separately in ExecuteAbilityNow.
        /// </summary>
        public float Reach => def.attackRange * RangeScale;

        public bool Casting => CastingAbility >= 0;
        public float CastT { get; private set; }
        public float CastTotal { get; private set; }

        /// <summary>How long a spell takes to cast, by what it does; the late-unlocking
        /// ones take longer.</summary>
        public static float CastTime(SkillDef s)
        {
            // Base time depends on the skill kind, plus 0.25 s per tier, where unlock 65 or higher
            // is tier 1 and 90 or higher is tier 2, all times 0.6. For example, a Heal unlocking
            // at 90 takes (1 + 0.5) × 0.6 = 0.9 s.
            float baseT;
            switch (s.kind)
            {
                case SkillKind.Dash:
                case SkillKind.Blink:
                    return 0f;                 // those go at once, that's their point.
                case SkillKind.MeleeArc: baseT = 0.2f; break;
                case SkillKind.Buff: baseT = 0.35f; break;
                case SkillKind.Volley: baseT = 0.45f; break;
                case SkillKind.Projectile: baseT = 0.55f; break;
                case SkillKind.Nova: baseT = 0.6f; break;
                case SkillKind.GroundBurst: baseT = 0.75f; break;
                case SkillKind.Heal: baseT = 1f; break;
                default: baseT = 0.4f; break;
            }
            int tier = s.unlock >= 90 ? 2 : s.unlock >= 65 ? 1 : 0;
            return (baseT + tier * 0.25f) * 0.6f;
        }

        // --- cast timing ------------------------------------------------------
        void UpdateCast(float dt)
        {
            // CastingAbility is cleared before the ability runs, so anything it triggers sees no
            // cast in progress.
            if (!Casting) return;
            CastT += dt;
            if (CastT < CastTotal) return;
            int ab = CastingAbility;
            CastingAbility = -1;
            ExecuteAbility(ab, castAim);
        }

        /// <summary>Break an unfinished cast. With a refund the mana and the cooldown come
        /// back; without one the cost of the try is kept.</summary>
        public void InterruptCast(bool refund = true)
        {
            // A refund returns the stored mana (capped at max) and clears the cooldown; without
            // one, both stay spent.
            if (!Casting) return;
            if (refund)
            {
                mana = Mathf.Min(MaxMana, mana + castMana);
                Cooldowns[CastingAbility] = 0f;
                RealmGame.Toast("Cast interrupted");
            }
            CastingAbility = -1;
            if (anim != null) anim.Interrupt();
        }

        void ExecuteAbility(int ability, Vector3 aim)
        {
            // try/finally resets the magic-damage flag even if the ability throws.
            castingNow = true;
            try { ExecuteAbilityNow(ability, aim); }
            finally { castingNow = false; }
        }

        void ExecuteAbilityNow(int ability, Vector3 aim)
        {
            var s = def.skills[ability];
            // The ability's effect needs no target; it is resolved from the aim point and the
            // enemies found by radius.
            swingTimer = 0.3f;
            switch (s.kind)
            {
                case SkillKind.Dash: PlayAttack("roll", 1.3f); break;
                case SkillKind.MeleeArc: PlayAttack("attack2", 1f); break;
                case SkillKind.Nova: case SkillKind.Heal: case SkillKind.Buff:
                    PlayAttack(anim != null && anim.Has("cast2") ? "cast2" : "cast", 0.95f); break;
                default: PlayAttack("cast", 1.05f); break;
            }
            RealmAudio.Play(SkillSound(s), transform.position, 0.85f);
            var dir = Flat(aim - transform.position);
            // Aiming at the hero's own feet uses the facing direction instead.
            if (dir.sqrMagnitude < 0.01f) dir = transform.forward;
            dir.Normalize();
            FaceTowards(transform.position + dir);
            // spells carry further the more you've trained
            float range = s.range * RangeScale;
            // The landing point stops at the aim if that is closer than the scaled range. For
            // example, range 10 with the aim 4 away lands 4 units out, and an aim 15 away lands at
            // 10.
            var to = transform.position + dir * Mathf.Min(range, Flat(aim - transform.position).magnitude);
            // Kinds with no range report the hero's own position.
            RealmOnline.OnCast(ability, s.range > 0f ? to : transform.position);

            switch (s.kind)
            {
                case SkillKind.MeleeArc:
                    Fx.Pulse(transform.position + Vector3.up + dir * s.radius * 0.5f, WithAlpha(s.color, 0.3f), 0.5f, s.radius, 0.25f);
                    FxParticles.SlashArc(transform.position, dir, s.radius, s.color);
                    bool any = false;
                    // Hits in a 150° cone (75° either side) within radius plus 0.5; each enemy
                    // rolls its own damage, and life on hit triggers once however many were
                    // struck.
                    foreach (var e in Enemy.InRadius(transform.position, s.radius + 0.5f))
                    {
                        var to2 = Flat(e.transform.position - transform.position);
                        if (Vector3.Angle(dir, to2) > 75f) continue;
                        bool c; float d = RollDamage(out c) * s.damageMult;
                        e.TakeHit(d, c);
                        any = true;
                    }
                    if (any) LifeOnHit();
                    break;

                case SkillKind.Dash:
                    // The dash runs as a coroutine; UseAbility never gives it a cast time.
                    StartCoroutine(Dash(to, s));
                    break;

                case SkillKind.Projectile:
                    {
                        bool c; float d = RollDamage(out c) * s.damageMult;
                        // A radius of 2 or more marks an exploding bolt. It is bigger and doesn't
                        // home; the narrow bolt homes on the hovered enemy.
                        bool splashSpell = s.radius >= 2f;
                        FxParticles.Muzzle(transform.position + Vector3.up * 1.2f + dir * 0.6f, dir, s.color);
                        Projectile.Fire(transform.position + Vector3.up * 1.2f + dir * 0.6f, dir, s.color, d, c, range,
                            size: splashSpell ? 0.55f : 0.4f, explodeRadius: splashSpell ? s.radius : 0f,
                            homing: splashSpell ? null : HoverEnemy);
                        break;
                    }

                case SkillKind.Volley:
                    {
                        bool star = def.id == HeroClass.NightViper;
                        // Night Viper fires 12 bolts every 30° around the hero; other classes fire
                        // 5 in a fan from −20° to +20° at 10° steps, each rolling separately.
                        int n = star ? 12 : 5;
                        if (star) FxParticles.Bloom(transform.position, 3f, s.color, false);
                        else FxParticles.Muzzle(transform.position + Vector3.up * 1.2f + dir * 0.6f, dir, s.color);
                        for (int i = 0; i < n; i++)
                        {
                            float ang = star ? i * 360f / n : Mathf.Lerp(-20f, 20f, (float)i / (n - 1));
                            var shot = Quaternion.Euler(0, ang, 0) * dir;
                            bool c; float d = RollDamage(out c) * s.damageMult;
                            Projectile.Fire(transform.position + Vector3.up * 1.2f + shot * 0.5f, shot, s.color, d, c, range, size: 0.22f, explodeRadius: 0f);
                        }
                        break;
                    }

                case SkillKind.Nova:
                    Fx.Pulse(transform.position + Vector3.up * 0.5f, WithAlpha(s.color, 0.35f), 0.5f, s.radius, 0.4f);
                    Fx.Ring(transform.position, WithAlpha(s.color, 0.7f), s.radius, 0.5f);
                    // Visual style follows the skill name: names containing "Sand" get a sand
                    // bloom and no eruption.
                    FxParticles.Bloom(transform.position, s.radius, s.color, sand: s.name.Contains("Sand"));
                    if (!s.name.Contains("Sand")) FxParticles.Eruption(transform.position, s.radius * 0.5f, s.color);
                    if (s.unlock >= 90) FxParticles.Spiral(transform, s.color, 0.8f, 1.4f, 80); // the late-game nova
                    foreach (var e in Enemy.InRadius(transform.position, s.radius))
                    {
                        bool c; float d = RollDamage(out c) * s.damageMult;
                        e.TakeHit(d, c);
                        // Every enemy in the radius is also slowed for 3 s.
                        e.Slow(3f);
                    }
                    break;

                case SkillKind.GroundBurst:
                    StartCoroutine(GroundBurst(to, s));
                    break;

                case SkillKind.Heal:
                    // For heals, damageMult is read as the fraction of max health restored.
                    Health.Heal(Health.max * s.damageMult, true);
                    Fx.Pulse(transform.position + Vector3.up, WithAlpha(s.color, 0.3f), 0.5f, 2.5f, 0.6f);
                    FxParticles.Spiral(transform, s.color, 0.9f, 1.1f, 60);
                    break;

                case SkillKind.Buff:
                    // Sets the timer to 6 s rather than adding to it, so recasting refreshes it
                    // without stacking.
                    oathTimer = 6f; // halves damage taken for 6s
                    Fx.Pulse(transform.position + Vector3.up, WithAlpha(s.color, 0.3f), 0.5f, 2.2f, 0.5f);
                    FxParticles.Ward(transform, s.color, 6f);
                    RealmGame.Toast(s.name + ": damage taken halved");
                    break;

                case SkillKind.Blink:
                    Fx.Pulse(transform.position + Vector3.up, WithAlpha(s.color, 0.4f), 1f, 0.2f, 0.3f);
                    FxParticles.Implode(transform.position, s.color);
                    // Teleport clears every order, so moveTarget below is already null.
                    Teleport(to);
                    Fx.Pulse(transform.position + Vector3.up, WithAlpha(s.color, 0.4f), 0.2f, 1.5f, 0.3f);
                    FxParticles.Appear(transform.position, s.color);
                    moveTarget = null;
                    break;
            }
        }

        /// <summary>
        /// Sweeps the controller from start to end over 0.22 s, clamping to the ground each frame
        /// and hitting each enemy within the skill radius once, tracked by the set. The dashing
        /// flag keeps normal movement off meanwhile, and death ends the loop early.
        /// </summary>
        System.Collections.IEnumerator Dash(Vector3 to, SkillDef s)
        {
            dashing = true;
            moveTarget = null; attackTarget = null;
            var hit = new HashSet<Enemy>();
            var from = transform.position;
            float duration = 0.22f;
            float t = 0f;
            while (t < duration && !Health.Dead)
            {
                t += Time.deltaTime;
                var p = Vector3.Lerp(from, to, t / duration);
                // Moves by the difference from the current position, so a wall that stops the
                // controller is not passed through on the next frame.
                cc.Move(p - transform.position);   // controller follows us, no separate lerp to fight
                KeepOnGround();
                Fx.Pulse(transform.position + Vector3.up, WithAlpha(s.color, 0.3f), 0.6f, 0.2f, 0.25f);
                foreach (var e in Enemy.InRadius(transform.position, s.radius))
                {
                    if (hit.Add(e))
                    {
                        bool crit; float d = RollDamage(out crit) * s.damageMult;
                        e.TakeHit(d, crit);
                        e.Slow(1f);
                    }
                }
                yield return null;
            }
            // Marks the dash as movement so a portal channel started right after it is cancelled.
            lastMoveTime = Time.time;
            dashing = false;
            FxParticles.DashTrail(from, transform.position, s.color);
            // Only dashes with radius 2.5 or more end in an eruption.
            if (s.radius >= 2.5f) FxParticles.Eruption(transform.position, s.radius, s.color);
        }

        /// <summary>The sound a spell makes you hear, by what it does.</summary>
        Sfx SkillSound(SkillDef s)
        {
            switch (s.kind)
            {
                case SkillKind.Dash: return Sfx.Dash;
                case SkillKind.Projectile: return s.radius >= 2f ? Sfx.Fireball : Sfx.Arrow;
                case SkillKind.Volley: return def.id == HeroClass.NightViper ? Sfx.Swing : Sfx.Arrow;
                case SkillKind.Nova: return Sfx.Frost;
                case SkillKind.Heal: return Sfx.Heal;
                case SkillKind.Buff: return Sfx.Buff;
                case SkillKind.Blink: return Sfx.Blink;
                case SkillKind.GroundBurst: return Sfx.Bolt;
                default: return Sfx.Swing;
            }
        }

        /// <summary>
        /// Telegraphs the circle, waits 0.35 s, then deals damage to enemies inside at that moment,
        /// so targets can walk out during the wait. The falling effect follows the skill name.
        /// </summary>
        System.Collections.IEnumerator GroundBurst(Vector3 at, SkillDef s)
        {
            Fx.TelegraphCircle(at, s.radius, WithAlpha(s.color, 0.35f), 0.35f);
            // the burst falls with what it does: a volley of arrows, falcons stooping, or a meteor
            if (s.name.Contains("Arrows")) FxParticles.Rain(at, s.radius * 0.8f, s.color, 0.35f, 46, 0.12f);
            else if (s.name.Contains("Falcons")) FxParticles.Rain(at, s.radius * 0.8f, s.color, 0.35f, 26, 0.45f);
            else if (s.name.Contains("Meteor")) FxParticles.Rain(at, 0.3f, s.color, 0.25f, 8, 1.4f);
            yield return new WaitForSeconds(0.35f);
            Fx.Pulse(at + Vector3.up * 0.5f, WithAlpha(s.color, 0.35f), 0.5f, s.radius, 0.35f);
            FxParticles.Eruption(at, s.radius, s.color);
            if (def.id == HeroClass.NightViper) FxParticles.Puff(at + Vector3.up * 0.5f, new Color(0.25f, 0.8f, 0.25f, 0.5f), s.radius * 0.5f, 18);
            RealmAudio.Play(def.id == HeroClass.NightViper ? Sfx.Bite : Sfx.Explosion, at, 0.8f);
            foreach (var e in Enemy.InRadius(at, s.radius))
            {
                bool crit; float d = RollDamage(out crit) * s.damageMult;
                e.TakeHit(d, crit);
            }
        }

        public void Teleport(Vector3 to)
        {
            // Lands on the terrain height at the target, whatever the given y.
            to.y = DuneTerrain.Height(to);
            RealmOnline.MarkTeleport(); // position-only move: let other clients snap instead of interpolating a fake path
            moveTarget = null; attackTarget = null; lootTarget = null;
            interactTarget = null;
            knockback = Vector3.zero;
            velocity = Vector3.zero; // a blink lands without sliding off somewhere
            // The controller is disabled around the direct position write so it doesn't overwrite
            // or fight the jump.
            cc.enabled = false;
            transform.position = to;
            cc.enabled = true;
        }

        /// <summary>
        /// Adds to any knockback already pending, scaled by 3; UpdateMovement applies it and lets
        /// it decay.
        /// </summary>
        public void Knockback(Vector3 v) { knockback += v * 3f; }

        /// <summary>Halves movement speed for a while.</summary>
        public void Chill(float seconds) { chillTimer = Mathf.Max(chillTimer, seconds); }
        /// <summary>
        /// A new poison keeps the stronger dps only while an old one is still running; once
        /// expired, the old dps is ignored. For example, 5 dps running then 3 dps applied stays at
        /// 5, but 3 after expiry gives 3. Duration takes the longer of the two.
        /// </summary>
        public void Poison(float dps, float seconds) { poisonDps = Mathf.Max(poisonDps * (poisonTimer > 0f ? 1f : 0f), dps); poisonTimer = Mathf.Max(poisonTimer, seconds); }

        // pack inefficiency: you can't be mobbed by the whole colony at once
        readonly Dictionary<Enemy, float> recentAttackers = new Dictionary<Enemy, float>();
        /// <summary>
        /// Limits non-boss attackers to three at once. Entries older than 2.5 s, dead or destroyed
        /// are purged first. Bosses and enemies already on the list are always allowed and
        /// refreshed, and a boss also takes up one of the three places.
        /// </summary>
        public bool CanBeAttackedBy(Enemy e)
        {
            float now = Time.time;
            var stale = new List<Enemy>();
            foreach (var kv in recentAttackers) if (kv.Key == null || kv.Key.Health.Dead || now - kv.Value > 2.5f) stale.Add(kv.Key);
            foreach (var s in stale) recentAttackers.Remove(s);
            if (e.isBoss || recentAttackers.ContainsKey(e)) { recentAttackers[e] = now; return true; }
            if (recentAttackers.Count >= MaxAttackers) return false;
            recentAttackers[e] = now; return true;
        }
        public const int MaxAttackers = 3;

        public void DrinkPotion()
        {
            if (potions <= 0) { RealmGame.Toast("No potions left"); return; }
            // Drinking at full health with no poison does nothing and starts no cooldown.
            if (Health.current >= Health.max && poisonTimer <= 0f) return;
            // Knock the spam: potions share a 12s cooldown, not free HP printers
            if (Time.time < potionReadyAt)
            {
                RealmGame.Toast("Potion ready in " + (potionReadyAt - Time.time).ToString("0.0") + "s");
                return;
            }
            potionReadyAt = Time.time + PotionCooldown;
            potions--;
            GameStats.All.potions++;
            RealmAudio.Play(Sfx.Potion);
            FxParticles.Sparkle(transform.position + Vector3.up, new Color(1f, 0.35f, 0.35f, 1f));
            // A potion also cures poison, then heals 30% of max health.
            poisonTimer = 0f;
            // a modest heal so potions are a real resource choice
            Health.Heal(Health.max * 0.3f, true);
            Fx.Pulse(transform.position + Vector3.up, new Color(1f, 0.2f, 0.2f, 0.5f), 0.4f, 1.6f, 0.4f);
        }

        // Portal home: a 1.5s channel that moving breaks
        const float PortalChannel = 1.5f;
        /// <summary>
        /// Refused inside the Castle; otherwise it starts a 1.5 s channel and clears walk and
        /// attack orders so the hero stands still.
        /// </summary>
        void StartPortal()
        {
            if (Regions.InCastle(transform.position)) { RealmGame.Toast("You are already home in the Castle of KLD"); return; }
            portalTimer = PortalChannel;
            RealmAudio.Play(Sfx.Portal);
            moveTarget = null; attackTarget = null;
            RealmGame.Toast("Opening a portal to the Castle of KLD...");
        }
        void CancelPortal()
        {
            portalTimer = 0f;
        }
        void UpdatePortal(float dt)
        {
            // Any movement in the last 0.3 s breaks the channel, so starting it right after
            // walking cancels it on the first update.
            if (MovedRecently) { CancelPortal(); return; }
            portalTimer -= dt;
            Fx.Pulse(transform.position + Vector3.up, new Color(0.4f, 0.6f, 1f, 0.15f), 1.2f, 0.4f, 0.3f);
            if (portalTimer <= 0f)
            {
                // Teleport clears orders and velocity on arrival.
                Teleport(RealmGame.TownPoint);
                RealmAudio.Play(Sfx.Blink);
                RealmGame.Toast("Welcome home to the Castle of KLD");
            }
        }

        public void GainXp(float amount)
        {
            if (amount <= 0f) return;
            // The floating number shows six times the amount; the amount itself goes to Combat.
            Fx.DamageNumber(transform.position + Vector3.up * 2.6f, $"+{amount * 6f:N0} XP", new Color(0.7f, 0.6f, 1f));
            // XP goes to the combat skill you're fighting with
            Combat.AwardFlat(def.id, amount);
            // Recalc turns new skill XP into level and max health, keeping the current health
            // fraction.
            Recalc();
        }

        internal void TryPickup(LootDrop l)
        {
            if (l == null) return;
            // shared drops online: ask the server for the item; first claimer wins
            if (l.item != null && l.open && !l.granted && RealmOnline.Live)
            {
                if (bag.Count >= BagSize) { RealmGame.Toast("Your bag is full"); return; }
                if (l.groundId == null || l.taking) return;
                l.taking = true;
                RealmOnline.SendRaw("ground_take", "id", l.groundId);
                return;
            }
            // Drops without an item are coin or potion drops: a full pouch leaves the potion on
            // the ground, and gold is always taken.
            if (l.item == null)
            {
                if (l.potion)
                {
                    if (potions >= MaxPotions) { RealmGame.Toast("Your potion pouch is full (" + MaxPotions + ")"); return; }
                    potions++;
                    RealmAudio.Play(Sfx.Pickup);
                    RealmGame.Toast("Picked up a healing potion");
                }
                else
                {
                    gold += l.gold;
                    GameStats.Gold(l.gold);
                    RealmAudio.Play(Sfx.Coin, 0.7f, 0.12f);
                    Fx.DamageNumber(transform.position + Vector3.up * 2.4f, $"+{l.gold} gold", new Color(1f, 0.85f, 0.2f));
                }
                Destroy(l.gameObject);
                return;
            }
            if (bag.Count >= BagSize) { RealmGame.Toast("Your bag is full"); return; }
            bag.Add(l.item);
            GameStats.All.looted++;
            RealmAudio.Play(Sfx.Pickup);
            RealmGame.Toast("Picked up " + l.item.name, l.item.Color);
            // auto-equip if it's an upgrade in its slot
            var cur = Equipped(l.item.Slot);
            // Auto-equips only when the item is wearable and scores higher than the current piece
            // or fills an empty slot; Equip then moves it out of the bag it was just added to.
            if (CanWear(l.item, out _) && (cur == null || l.item.Score > cur.Score)) Equip(l.item);
            Destroy(l.gameObject);
        }
        /// <summary>
        /// Puts an item straight into its slot with no bag or wearability checks, and the previous
        /// piece is not returned to the bag.
        /// </summary>
        internal void ForceEquip(Item item) { SetSlot(item.Slot, item); }
        public void Equip(Item item)
        {
            // Only bag items can be equipped; the old piece swaps back into the bag, so the bag
            // count never grows.
            if (!bag.Contains(item)) return;
            if (!CanWear(item, out var why))
            {
                RealmGame.Toast(item.name + ": " + why, new Color(1f, 0.5f, 0.45f));
                return;
            }
            bag.Remove(item);
            var slot = item.Slot;
            var old = Equipped(slot);
            if (old != null) bag.Add(old);
            SetSlot(slot, item);
            Health.max = MaxHp;
            // Max health is refreshed and current clamped down if the new gear lowers it; a higher
            // maximum leaves current as it was.
            Health.current = Mathf.Min(Health.current, Health.max);
            RealmGame.Toast("Equipped " + item.name, item.Color);
            RealmGame.SaveSoon();
        }
        /// <summary>Take off whatever is worn in that slot, back into the pack, if the pack has room.</summary>
        public void Unequip(Item item)
        {
            // Needs a free bag slot and the item to be the one actually worn there; otherwise
            // nothing happens.
            if (item == null || bag.Count >= BagSize) return;
            if (Equipped(item.Slot) != item) return;
            SetSlot(item.Slot, null);
            bag.Add(item);
            Recalc();
            RealmGame.SaveSoon();
        }
        public void Sell(Item item)
        {
            if (!bag.Remove(item)) return;
            // Single-gold sink: give < mob/quest yield so selling can't print wealth faster than play
            int g = Mathf.RoundToInt(item.Score * (1 + (int)item.rarity)) + 1;
            gold += g;
            RealmAudio.Play(Sfx.Coin);
            RealmGame.Toast($"Sold {item.name} for {g} gold");
        }
        public void ApplySave(SaveData s)
        {
            // The saved level is overwritten a few lines down from the loaded skills; Combat.Load
            // must run before MaxHp and MaxMana are read, because both depend on skill levels.
            level = s.level; xp = s.xp; gold = s.gold; potions = s.potions;
            weapon = s.weapon; armor = s.armor;
            head = s.hasHead ? s.head : null;
            legs = s.hasLegs ? s.legs : null;
            offhand = s.hasOffhand ? s.offhand : null;
            Combat.Load(s, def.id);
            level = Combat.PowerLevel;
            // The bag is replaced wholesale by the saved list, and health and mana start full.
            bag.Clear(); bag.AddRange(s.bag);
            Health.max = MaxHp;
            Health.current = Health.max;
            mana = MaxMana;
        }

        public void Respawn()
        {
            // teleport back to the Castle of KLD, restore, take a gold penalty
            Teleport(RealmGame.TownPoint);
            Health.Revive();
            mana = MaxMana;
            // Costs a tenth of gold, rounded; for example, 157 becomes 141.
            gold = Mathf.RoundToInt(gold * 0.9f);
            moveTarget = null; attackTarget = null; knockback = Vector3.zero;
            chillTimer = poisonTimer = 0f;
            // back on their feet untouched
            body.localRotation = Quaternion.identity;
            body.localPosition = Vector3.zero;
            if (anim != null) anim.Revive();
        }

        void PlayAttack(string role, float speed)
        {
            // Clip speed never drops below 0.75.
            if (anim != null) anim.OneShot(role, Mathf.Max(0.75f, speed));
        }

        void Animate(float dt)
        {
            // swingTimer is counted down here rather than in Update, so it only runs while Animate
            // is called.
            if (swingTimer > 0f) swingTimer -= dt;
            // A rider without a model (the capsule) is carried by the mount all the same.
            if (anim != null || Mounts.Riding)
            {
                // Counts as moving for 0.1 s after the last real move, or for the whole of a dash.
                bool moving = Time.time - lastMoveTime < 0.1f || dashing;
                if (Mounts.Riding)
                {
                    // no riding down in the tunnels
                    if (Regions.InTunnels(transform.position)) { Mounts.Dismount(quiet: true); return; }
                    if (anim != null) anim.Loop("idle", 1f);
                    // the model has an idle, not a ride: keep it still between strides
                    Mounts.Animate(moving, def.moveSpeed * Mounts.SpeedMult);
                }
                else
                {
                    if (moving && !dashing) anim.Interrupt();
                    // Run playback rate is horizontal speed over 6.5, with a floor of 0.55; for
                    // example, 6.5 units per second plays at normal rate.
                    anim.Loop(moving ? "move" : "idle", moving ? Mathf.Max(0.55f, Speed) / 6.5f : 1f);
                }
            }
            else
            {
                // Fallback swing follows a half sine over 0.3 s. For example, with 0.15 s left the
                // swing is at its peak: pitch −40°, yaw 40°.
                float sw = swingTimer > 0f ? Mathf.Sin((1f - swingTimer / 0.3f) * Mathf.PI) : 0f;
                weaponPivot.localRotation = Quaternion.Euler(-60f * sw + 20f, 40f * sw, 0f);
                // A 0.1-unit hop at 11 radians per second while MovedRecently.
                float bob = MovedRecently ? Mathf.Abs(Mathf.Sin(Time.time * 11f)) * 0.1f : 0f;
                body.localPosition = new Vector3(0f, bob, 0f);
            }
        }

        public void PlayDeath()
        {
            // Dismounts before the death pose so the body doesn't fall while seated.
            Mounts.Dismount(quiet: true); // let go first, so the rider lands with him
            if (anim != null) anim.Die();
            else { body.localRotation = Quaternion.Euler(90f, 0f, 0f); body.localPosition = new Vector3(0, 0.3f, 0); }
        }

        /// <summary>
        /// Drops the vertical component so distances and facing are measured on the ground plane.
        /// </summary>
        static Vector3 Flat(Vector3 v) { v.y = 0; return v; }
        static Color WithAlpha(Color c, float a) { c.a = a; return c; }
    }
}

/*
 * Runs a three-headed boss on top of an Enemy. Attach builds the heads: either three copies of the
 * sculpted prop, or a primitive body with modelled or primitive necks. Each head gets an element
 * light and a particle aura. The owner calls Tick each frame; it turns the body, breaks heads as
 * health falls, and starts breath or bite attacks from one shared round-robin over unbroken heads.
 * Breath is a coroutine that telegraphs a ground rectangle, publishes it through the Breath
 * properties, then tests the hero against it, while Update animates sculpted heads and topples
 * broken ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>The three-headed serpent's boss behaviour: three heads breathe in turn, one head
    /// bites when the hero is close, each head breaks at 66/33/0%, and breath does the head's element.</summary>
    public class SerpentKing : MonoBehaviour
    {
        /// <summary>
        /// Read by AddHead as each sculpted prop's local yaw inside its anchor, so it only affects
        /// heads built after it is set.
        /// </summary>
        public static float SculptYaw; // yaw of the sculpted heads' model

        /// <summary>
        /// Per-head state; broken is set once and never cleared here, and both the breath and bite
        /// choosers skip broken heads.
        /// </summary>
        private class Head
        {
            public string name;
            public Color color;
            public Transform root;
            public ModelAnimator anim;
            public Light light;
            public ParticleSystem aura;
            public bool broken;
            /// <summary>
            /// Seconds since this head started toppling; once past 2 the fall loop in Update leaves
            /// it alone.
            /// </summary>
            public float fallTimer;

            // Sculpted heads (TSerpentKing prop)
            public bool sculpt;
            /// <summary>
            /// Rest yaw of the anchor in degrees; Update also adds it to the sway phase so the
            /// heads don't move in step.
            /// </summary>
            public float yaw;
            /// <summary>
            /// Lunge progress, set to 1 by a bite or breath and decayed to 0 by Update in about
            /// 0.45 s (1 / 2.2).
            /// </summary>
            public float strike;
        }

        private readonly List<Head> heads = new List<Head>();
        private Enemy enemy;
        private Transform body;
        private float biteTimer;
        private float breathTimer = 3f;
        /// <summary>
        /// Index in heads where NextHead starts its search.
        /// </summary>
        private int turn;
        /// <summary>
        /// True from the first step of Breath until it ends or aborts; while set, the body doesn't
        /// turn and no breath or bite starts.
        /// </summary>
        private bool breathing;
        private bool deathHandled;

        /// <summary>
        /// BreathWarning is true only during the 1.25 s wind-up; BreathStart and BreathDirection
        /// keep the last breath's ground origin and unit direction after it ends.
        /// </summary>
        public bool BreathWarning { get; private set; }
        public Vector3 BreathStart { get; private set; }
        public Vector3 BreathDirection { get; private set; }
        /// <summary>
        /// Size of the breath rectangle in world units, used by the telegraph, the six pulses and
        /// the hit test.
        /// </summary>
        public const float BreathWidth = 4.2f;
        public const float BreathLength = 18f;
        private const float BreathInterval = 5f;
        /// <summary>
        /// Each broken head takes this many seconds off BreathInterval: 5 s with three heads, 4 s
        /// with two, 3 s with one.
        /// </summary>
        private const float BreathSpeedupPerBrokenHead = 1f;
        private const float BiteInterval = 2f;
        private const float BiteMult = 0.8f;
        /// <summary>
        /// Multipliers on enemy.damage per breath element; PoisonMult scales the poison amount
        /// rather than the hit.
        /// </summary>
        private const float FireMult = 3.8f;
        private const float FrostMult = 2.2f;
        private const float VenomMult = 1.2f;
        private const float PoisonMult = 0.5f;

        /// <summary>
        /// Adds the component and builds the heads under body. List order differs by branch (Fire,
        /// Frost, Venom sculpted; Fire, Venom, Frost primitive), which sets the breath rotation but
        /// not the break order.
        /// </summary>
        public static SerpentKing Attach(Enemy e, Transform body)
        {
            var boss = e.gameObject.AddComponent<SerpentKing>();
            boss.enemy = e;
            boss.body = body;
            // A non-zero size argument marks sculpted heads; the centre one is full size and the
            // side ones 0.78.
            if (RealmArt.HasProp("TSerpentKing")) // the sculpted serpent: heads = three of the model
            {
                boss.AddHead("Fire head", new Color(1f, 0.35f, 0.1f), new Vector3(-2.6f, 0f, -0.2f), -24f, 0.78f);
                boss.AddHead("Frost head", new Color(.45f, .8f, 1f), new Vector3(2.6f, 0f, -0.2f), 24f, 0.78f);
                boss.AddHead("Venom head", new Color(.35f, .95f, .25f), new Vector3(0f, 0f, 0.4f), 0f, 1f);
                return boss;
            }
            // Body
            Mats.Prim(PrimitiveType.Sphere, body, new Vector3(0f, 0.5f, -0.6f), new Vector3(7f, 1.6f, 5.5f), new Color(0.12f, 0.2f, 0.17f), 0f, false);
            Mats.Prim(PrimitiveType.Sphere, body, new Vector3(0f, 1.3f, -0.8f), new Vector3(5f, 1.4f, 4f), new Color(0.12f, 0.2f, 0.17f) * 1.2f, 0f, false);
            Mats.Prim(PrimitiveType.Sphere, body, new Vector3(0f, 2.0f, -0.9f), new Vector3(3.2f, 1.2f, 2.8f), new Color(0.12f, 0.2f, 0.17f) * 1.4f, 0f, false);
            // No size argument, so these heads take the modelled or primitive path in AddHead.
            boss.AddHead("Fire head", new Color(1f, 0.35f, 0.1f), new Vector3(-2.3f, 0.6f, 0.6f), -28f);
            boss.AddHead("Venom head", new Color(.35f, .95f, .25f), new Vector3(0f, 1.0f, 1.0f), 0f);
            boss.AddHead("Frost head", new Color(.45f, .8f, 1f), new Vector3(2.3f, 0.6f, 0.6f), 28f);
            return boss;
        }

        /// <summary>
        /// Creates an anchor under body at pos turned by yaw, puts a model in it, tints it, adds
        /// the glow light and aura, and appends the head; sculptSize 0 means not sculpted.
        /// </summary>
        private void AddHead(string name, Color color, Vector3 pos, float yaw, float sculptSize = 0f)
        {
            var anchor = new GameObject(name).transform;
            anchor.SetParent(body, false);
            anchor.localPosition = pos;
            anchor.localRotation = Quaternion.Euler(0f, yaw, 0f);
            bool sculpt = sculptSize > 0f;
            ModelAnimator anim = null;
            float glowHeight = 4.5f;
            if (sculpt)
            {
                var prop = RealmArt.Prop("TSerpentKing", anchor, anchor.position, 0f, sculptSize);
                prop.isStatic = false; // the strike gesture animates it
                // Reset after creation so the prop sits at the anchor origin and turns with the
                // anchor.
                prop.transform.localPosition = Vector3.zero;
                prop.transform.localRotation = Quaternion.Euler(0f, SerpentKing.SculptYaw, 0f);
                // Glow and aura heights follow the scaled prop height instead of the fixed 4.5.
                glowHeight = RealmArt.PropSize("TSerpentKing").y * sculptSize;
                if (sculptSize < 1f) // the smaller heads get the element's hue
                {
                    foreach (var r in prop.GetComponentsInChildren<Renderer>())
                    {
                        var mats = r.sharedMaterials;
                        for (int i = 0; i < mats.Length; i++)
                        {
                            // Each material is copied before tinting, so the originals, and the
                            // full-size head that uses them, keep their colours.
                            var m = new Material(mats[i]);
                            // An 18% blend towards the element colour, plus a faint emission where
                            // the shader has that property.
                            m.color = Color.Lerp(m.color, color, 0.18f);
                            if (m.HasProperty("_EmissionColor"))
                            {
                                m.EnableKeyword("_EMISSION");
                                m.SetColor("_EmissionColor", color * 0.08f);
                            }
                            mats[i] = m;
                        }
                        r.sharedMaterials = mats;
                    }
                }
            }
            else
            {
                anim = RealmArt.Build("SerpentHead", anchor);
            }
            // Modelled heads get a stronger 55% tint; if Build returned null, a capsule neck and
            // sphere muzzle are built instead.
            if (!sculpt)
            {
                if (anim != null)
                {
                    foreach (var r in anchor.GetComponentsInChildren<Renderer>())
                    {
                        var mats = r.sharedMaterials;
                        for (int i = 0; i < mats.Length; i++)
                        {
                            var m = new Material(mats[i]);
                            m.color = Color.Lerp(mats[i].color, color, 0.55f);
                            mats[i] = m;
                        }
                        r.sharedMaterials = mats;
                    }
                }
                else
                {
                    // Snake-head stack: a neck and muzzle tinted to the element
                    Mats.Prim(PrimitiveType.Capsule, anchor, new Vector3(0f, 2.0f, 0f), new Vector3(0.9f, 2f, 0.9f), color * 0.6f, 0f, false);
                    Mats.Prim(PrimitiveType.Sphere, anchor, new Vector3(0f, 4.1f, 0.4f), new Vector3(1.3f, 1f, 1.8f), color * 0.7f, 0f, false);
                }
            }

            // Element glow
            var glow = new GameObject("Glow").AddComponent<Light>();
            glow.transform.SetParent(anchor, false);
            // Sculpted heads put the light at the prop's top, pushed forward by 15% of its height;
            // the others at 4.5 up and 1 forward.
            glow.transform.localPosition = new Vector3(0f, glowHeight, sculpt ? glowHeight * 0.15f : 1f);
            glow.color = color;
            glow.range = 8f;
            glow.intensity = 2f;

            var head = new Head { name = name, color = color, root = anchor, anim = anim, light = glow, sculpt = sculpt, yaw = yaw };
            // Aura settings are picked by name prefix, so any name not starting with Fire or Frost
            // gets the third set.
            bool fire = name.StartsWith("Fire"), frost = name.StartsWith("Frost");
            head.aura = FxParticles.Aura(anchor, sculpt ? new Vector3(0f, glowHeight * 0.9f, glowHeight * 0.12f)
                : new Vector3(0f, 4f, 0.8f), new Color(color.r, color.g, color.b, 0.75f), 0.8f, fire ? 22f : 14f, fire ? 0.35f : frost ? -0.15f : -0.5f, !frost);
            heads.Add(head);
        }

        /// <summary>
        /// Counts unbroken heads by scanning the list on every read.
        /// </summary>
        private int Alive { get { var n = 0; foreach (var h in heads) if (!h.broken) n++; return n; } }

        /// <summary>
        /// Head breaks run before attack choice, so a head broken this frame cannot be picked for a
        /// breath or bite.
        /// </summary>
        public void Tick(Hero hero, float dist)
        {
            var to = hero.transform.position - transform.position; to.y = 0f;
            // The body turns towards the hero at up to 40 degrees per second and holds its facing
            // while breathing.
            if (to.sqrMagnitude > 0.01f && !breathing)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(to), 40f * Time.deltaTime);

            // Heads health allows: ceil(fraction × 3 − 0.001) clamped to 1..3, so 1.0 gives 3,
            // exactly 2/3 gives 2, 0.5 gives 2, 0.3 gives 1. The last head is only broken by the
            // death check in Update. The loop can break several heads in one frame after a large
            // hit, and it ends because BreakNextHead finds a head whenever more than one is alive.
            int shouldAlive = Mathf.Clamp(Mathf.CeilToInt(enemy.Health.Fraction * 3f - 0.001f), 1, 3);
            while (Alive > shouldAlive) BreakNextHead();

            breathTimer -= Time.deltaTime;
            biteTimer -= Time.deltaTime;
            if (!breathing && breathTimer <= 0f)
            {
                var next = NextHead();
                // StartCoroutine runs Breath up to its first yield at once, so breathing is
                // already true for the bite check below.
                if (next != null) StartCoroutine(Breath(next, hero));
                breathTimer = BreathInterval - (3 - Alive) * BreathSpeedupPerBrokenHead; // fewer heads breathe slightly faster
            }
            // Bites draw from the same NextHead rotation as breaths; biteTimer keeps counting
            // during a breath, so a bite can follow as soon as it ends.
            if (!breathing && dist < 6.5f && biteTimer <= 0f)
            {
                biteTimer = BiteInterval;
                var head = NextHead();
                if (head?.anim != null) head.anim.OneShot("attack", 1.2f);
                if (head != null) head.strike = 1f;
                RealmAudio.Play(Sfx.Bite, transform.position, 1f, 0.05f);
                // Damage is 0.8 of enemy damage with ±15% spread, times the hero's taken-damage
                // multiplier, with no check on facing.
                hero.Health.TakeDamage(enemy.damage * BiteMult * Random.Range(0.85f, 1.15f) * hero.DamageTakenMult);
            }
        }

        /// <summary>Holds off the next breath for at least two seconds.</summary>
        public void Idle() => breathTimer = Mathf.Max(breathTimer, 2f);

        /// <summary>
        /// Round-robin: scans from turn, returns the first unbroken head and moves turn just past
        /// it. With three heads, turn 1 and head 1 broken, it returns head 2 and sets turn to 0.
        /// Returns null only when every head is broken.
        /// </summary>
        private Head NextHead()
        {
            for (int i = 0; i < heads.Count; i++)
            {
                var h = heads[(turn + i) % heads.Count];
                if (!h.broken) { turn = (turn + i + 1) % heads.Count; return h; }
            }
            return null;
        }

        /// <summary>
        /// Aims at the hero's ground position, warns for 1.25 s, then tests where the hero is at
        /// that moment against the fixed rectangle, so leaving it during the warning avoids the
        /// hit.
        /// </summary>
        private System.Collections.IEnumerator Breath(Head head, Hero hero)
        {
            breathing = true;
            var start = head.root.position;
            start.y = 0f; // the cone lies on the ground, like every other telegraph
            var dir = hero.transform.position - start; dir.y = 0f;
            // Falls back to the body's facing when the hero stands on the origin, avoiding a zero
            // direction.
            dir = dir.sqrMagnitude > 0.01f ? dir.normalized : transform.forward;
            var rot = Quaternion.LookRotation(dir);
            var tc = head.color; tc.a = 0.45f;
            // The telegraph is centred half a length along dir so its near edge lies at start.
            Fx.Telegraph(start + dir * (BreathLength * 0.5f), new Vector3(BreathWidth, 0f, BreathLength), rot, tc, 1.25f);
            BreathStart = start; BreathDirection = dir; BreathWarning = true;
            if (head.anim != null) head.anim.OneShot("hit", 0.8f);
            RealmAudio.Play(Sfx.Hiss, start, 1f, 0.05f);
            RealmAudio.Play(Sfx.Warning, start, 0.7f, 0.05f);
            head.light.intensity = 5f;
            yield return new WaitForSeconds(1.25f);
            BreathWarning = false;
            // A head broken during the wind-up, or a dead boss, cancels the breath; breathing must
            // be cleared here or Tick would never start another attack.
            if (head.broken || enemy.Health.Dead) { breathing = false; yield break; }
            if (head.anim != null) head.anim.OneShot("attack", 0.9f);
            head.strike = 1f;
            // Sound and damage go by exact name; any head not named Fire or Frost is treated as
            // venom.
            RealmAudio.Play(head.name == "Fire head" ? Sfx.FireBreath : head.name == "Frost head" ? Sfx.Frost : Sfx.VenomBreath, start, 1f, 0.03f);
            FxParticles.Breath(start, dir, BreathLength, new Color(head.color.r, head.color.g, head.color.b, 0.8f));
            IsoCamera.ShakeAt(start, 0.15f, 25f);
            for (int i = 1; i <= 6; i++)
            {
                var c = head.color; c.a = 0.6f;
                // Six pulses spaced evenly from a sixth of the length to its end, 1.2 above the
                // ground.
                Fx.Pulse(start + dir * (BreathLength * i / 6f) + Vector3.up * 1.2f, c, 0.6f, 2.31f, 0.45f);
            }
            // The hero's offset is turned into the breath's frame: x sideways, z along it. A hit
            // needs |x| < 2.1 + hero radius and −1 < z < 18; with radius 0.5, a hero at x 2.5, z
            // 10 is hit, one at x 2.7 is not.
            var local = Quaternion.Inverse(rot) * (hero.transform.position - start);
            if (!hero.Health.Dead && Mathf.Abs(local.x) < BreathWidth * 0.5f + hero.Radius && local.z > -1f && local.z < BreathLength)
            {
                float baseDmg = enemy.damage * hero.DamageTakenMult;
                switch (head.name)
                {
                    case "Fire head": hero.Health.TakeDamage(baseDmg * FireMult); break;
                    case "Frost head":
                        hero.Health.TakeDamage(baseDmg * FrostMult);
                        hero.Chill(3f);
                        RealmGame.Toast("Frost breath: you are chilled", head.color);
                        break;
                    default:
                        hero.Health.TakeDamage(baseDmg * VenomMult);
                        hero.Poison(enemy.damage * PoisonMult, 5f);
                        RealmGame.Toast("Venom breath: you are poisoned", head.color);
                        break;
                }
            }
            // Back to the resting level after the wind-up raised it to 5.
            head.light.intensity = 2f;
            breathing = false;
        }

        /// <summary>
        /// The first unbroken head is taken, then any later unbroken head not named Venom replaces
        /// it. In either list order this breaks Frost, then Fire, leaving Venom last. Does nothing
        /// when all are broken.
        /// </summary>
        private void BreakNextHead()
        {
            Head pick = null;
            foreach (var h in heads)
                if (!h.broken && (pick == null || h.name != "Venom head")) pick = h;
            if (pick == null) return;
            pick.broken = true;
            pick.light.enabled = false;
            RealmAudio.Play(Sfx.HeadBreak, pick.root.position, 1f, 0.05f);
            FxParticles.Puff(pick.root.position + Vector3.up * 3f, new Color(pick.color.r, pick.color.g, pick.color.b, 0.6f), 2.5f, 30);
            FxParticles.Sparkle(pick.root.position + Vector3.up * 3f, pick.color, 30);
            if (pick.aura != null) pick.aura.Stop(); // the bound flame goes out
            IsoCamera.ShakeAt(pick.root.position, 0.5f, 30f);
            Fx.Pulse(pick.root.position + Vector3.up * 3f, new Color(pick.color.r, pick.color.g, pick.color.b, 0.6f), 1f, 4f, 0.6f);
            // Alive is read after broken is set, so the toast counts the heads that remain.
            RealmGame.Toast($"The {pick.name.ToLower()} breaks! {Alive} left.", pick.color);
        }

        // Sculpted heads: an idle sway, a strike lunge when one bites or breathes, a draw-back while breath is warned,
        // and every broken head falls forward.
        private void Update()
        {
            // Skips all work while enemy is unset.
            if (enemy == null) return;
            if (enemy.Health.Dead && !deathHandled) // the killing hit takes the remaining heads with it
            {
                // deathHandled makes this run once; these heads get no break effects, only the
                // flag and a dark light, then fall in the loop below.
                deathHandled = true;
                foreach (var h in heads)
                    if (!h.broken) { h.broken = true; h.light.enabled = false; }
            }
            foreach (var h in heads)
            {
                // Broken heads are left to the fall loop so sway and fall don't both set the
                // rotation.
                if (!h.sculpt || h.broken) continue;
                h.strike = Mathf.Max(0f, h.strike - Time.deltaTime * 2.2f);
                float sway = Mathf.Sin(Time.time * 0.9f + h.yaw) * 6f;
                // sin(strike × π) rises to 16 degrees at strike 0.5 and back to 0, a nod forward
                // and back; during a breath warning without a strike the head draws back 8
                // degrees.
                float pitch = h.strike > 0f ? Mathf.Sin(h.strike * Mathf.PI) * 16f : (breathing && BreathWarning) ? -8f : 0f;
                var target = Quaternion.Euler(pitch, h.yaw + sway, Mathf.Sin(Time.time * 0.6f + h.yaw) * 2f);
                // Slerping at 6 per second eases towards the target instead of snapping.
                h.root.localRotation = Quaternion.Slerp(h.root.localRotation, target, Time.deltaTime * 6f);
            }
            foreach (var h in heads)
            {
                if (!h.broken || h.fallTimer > 2f) continue; // spent: holds the toppled pose
                h.fallTimer += Time.deltaTime;
                // Tips to 80 degrees over 1.2 s with t² easing, keeping the current yaw; fallTimer
                // runs on to 2 with the pose held before the loop stops touching it.
                float t = Mathf.Clamp01(h.fallTimer / 1.2f);
                var e = h.root.localEulerAngles;
                h.root.localRotation = Quaternion.Euler(Mathf.Lerp(0f, 80f, t * t), e.y, 0f);
                if (h.anim != null) h.anim.Die(); // the modelled death pose, where there is one
            }
        }
    }
}

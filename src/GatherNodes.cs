/*
 * Builds and runs the world's work spots. A GatherNode holds a skill, a list of yield ids and a
 * charge count, and registers itself in Interactables.All while enabled. Interacting hands it to
 * Gathering.Start, which later calls Roll for each attempt and Take after each success. Take
 * counts the charges down and, on the last one, puts the node to rest for respawn seconds; Ready,
 * Prompt and Update all read that rest time against Time.time. Static builders on GatherNode and
 * GatherNodes assemble each kind of node with its own charges, respawn and a child visual that
 * Update hides while resting, and CookingFire is a separate interactable that opens the cooking
 * window.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>A spot or node you can work — fishing spots, ore rocks, trees, pearl beds, and palms.</summary>
    public class GatherNode : MonoBehaviour, IInteractable
    {
        public SkillId skill;
        public string[] yields;
        /// <summary>
        /// Successes allowed before the node rests; builders override the default 6 (pearl beds and
        /// ore 4, palms and trees 5), while fishing spots keep it.
        /// </summary>
        public int charges = 6;
        /// <summary>
        /// Rest length in seconds once the charges run out: fishing spots keep 45, pearl beds 60,
        /// palms 50, ore 40, trees 45.
        /// </summary>
        public float respawn = 45f;

        /// <summary>
        /// Charges left in the current round; refilled from charges when a round ends.
        /// </summary>
        int left;
        /// <summary>
        /// Time.time at which resting ends; it starts at 0, so a new node is ready at once.
        /// </summary>
        float restUntil;
        public Transform visual;   // flotsam / cluster — hidden while resting
        public string label;

        public bool Ready => Time.time >= restUntil;
        /// <summary>
        /// An explicit label wins; otherwise the text follows the skill, and Harvesting or any
        /// skill not listed falls through to the palm.
        /// </summary>
        public string Label => label ?? (skill == SkillId.Fishing ? "Fishing spot"
            : skill == SkillId.Mining ? "Ore rock"
            : skill == SkillId.Woodcutting ? "Tree"
            : skill == SkillId.PearlDiving ? "Pearl bed"
            : skill == SkillId.Freerunning ? "Obstacle"
            : skill == SkillId.Sleight ? "Souq stall" : "Date palm");
        /// <summary>
        /// Action word for the prompt, picked by skill the same way as Label, with the same
        /// fallthrough.
        /// </summary>
        string Verb => skill == SkillId.Fishing ? "Fish" : skill == SkillId.Mining ? "Mine"
            : skill == SkillId.Woodcutting ? "Chop"
            : skill == SkillId.PearlDiving ? "Dive" : skill == SkillId.Freerunning ? "Run"
            : skill == SkillId.Sleight ? "Lift from" : "Harvest";

        /// <summary>The lowest tier any yield needs — for the level check.</summary>
        public int MinLevel { get { int m = 99; foreach (string id in yields) m = Mathf.Min(m, Skills.Get(id).level); return m; } }

        /// <summary>
        /// Three cases: while resting it shows the seconds left, rounded up (12.3 s away reads
        /// "back in 13s"); when ready but under MinLevel it names the level needed; otherwise it
        /// shows the verb and label.
        /// </summary>
        public string Prompt => Ready
            ? (Skills.Level(skill) >= MinLevel ? Verb + "  ·  " + Label : Label + "  ·  needs " + Skills.Names[(int)skill] + " " + MinLevel)
            : Label + "  ·  resting, back in " + Mathf.CeilToInt(restUntil - Time.time) + "s";
        public Vector3 Position => transform.position;

        /// <summary>
        /// Registration is what makes the node reachable through Interactables; OnDisable undoes
        /// it, so disabled or destroyed nodes drop out.
        /// </summary>
        void OnEnable()
        {
            Interactables.All.Add(this);
            left = charges;
        }
        // OnEnable runs inside AddComponent, before the builders set `charges`: the first round starts here.
        void Start() => left = charges;
        void OnDisable() => Interactables.All.Remove(this);

        /// <summary>
        /// The rest and level checks happen in Gathering.Start, not here.
        /// </summary>
        public void Interact() => Gathering.Start(this);

        /// <summary>Each yield has its own level — the highest one you can work comes up most often.</summary>
        public string Roll()
        {
            // Collects the yields the current level allows, keeping their order in yields; when
            // none qualify it returns null, and Gathering then stops.
            int lvl = Skills.Level(skill);
            List<string> usable = new List<string>();
            foreach (string id in yields) if (Skills.Get(id).level <= lvl) usable.Add(id);
            if (usable.Count == 0) return null;
            // 65% of the time, or whenever only one yield qualifies, the last usable entry is
            // taken; otherwise Random.Range with its exclusive upper bound picks evenly among the
            // others. Example: yields [a(1), b(10), c(20)] at level 15 leave usable [a, b], so b
            // comes up 65% and a 35%.
            return Random.value < 0.65f || usable.Count == 1 ? usable[usable.Count - 1]
                : usable[Random.Range(0, usable.Count - 1)];
        }

        public void Take()
        {
            // Pre-decrement: with charges 4, the fourth call reaches 0 and falls through.
            if (--left > 0) return;
            // Refills for the next round and starts the rest; Gathering checks Ready right after
            // Take and stops when it has turned false.
            left = charges;
            restUntil = Time.time + respawn;
        }

        void Update()
        {
            // Nodes without a visual skip both the hide-while-resting and the bob.
            if (visual == null) return;
            bool ready = Ready;
            // Toggled only on a change, not every frame.
            if (visual.gameObject.activeSelf != ready) visual.gameObject.SetActive(ready);
            // Water nodes bob their visual by 0.05 around a 0.05 lift; adding position.x to the
            // phase keeps neighbouring spots out of step.
            if (ready && (skill == SkillId.Fishing || skill == SkillId.PearlDiving))
                visual.localPosition = new Vector3(0f, 0.05f + Mathf.Sin(Time.time * 2.4f + transform.position.x) * 0.05f, 0f);
        }

        // ---------- builders ----------

        public static GatherNode FishingSpot(Transform parent, Vector3 pos, params string[] yields)
        {
            // Holder places the root at the world position; this node keeps the default charges
            // and respawn.
            Transform root = Holder(parent, pos, "Fishing Spot");
            GatherNode n = root.gameObject.AddComponent<GatherNode>();
            n.skill = SkillId.Fishing;
            n.yields = yields;
            // Everything built under visual disappears while the node rests.
            n.visual = new GameObject("Ripples").transform;
            n.visual.SetParent(root, false);
            Mats.Prim(PrimitiveType.Cylinder, n.visual, Vector3.zero, new Vector3(2.2f, 0.01f, 2.2f), new Color(0.70f, 0.90f, 1f), 0.6f, false);
            Mats.Prim(PrimitiveType.Cylinder, n.visual, Vector3.up * 0.005f, new Vector3(1.7f, 0.01f, 1.7f), new Color(0.20f, 0.45f, 0.55f), 0f, false);
            Mats.Prim(PrimitiveType.Sphere, n.visual, new Vector3(0.3f, 0.12f, 0.2f), Vector3.one * 0.22f, new Color(1f, 0.3f, 0.2f), 0.8f, false); // a float
            FxParticles.Aura(n.visual, Vector3.up * 0.2f, new Color(0.8f, 0.95f, 1f, 0.6f), 0.8f, 6f, 0.10f, true);
            return n;
        }

        public static GatherNode PearlBed(Transform parent, Vector3 pos, params string[] yields)
        {
            Transform root = Holder(parent, pos, "Pearl Bed");
            GatherNode n = root.gameObject.AddComponent<GatherNode>();
            n.skill = SkillId.PearlDiving;
            n.yields = yields;
            n.charges = 4;
            n.respawn = 60f;
            n.visual = new GameObject("Shimmer").transform;
            n.visual.SetParent(root, false);
            for (int i = 0; i < 3; i++)
                Mats.Prim(PrimitiveType.Sphere, n.visual, new Vector3((i - 1) * 0.5f, 0.05f, (i % 2) * 0.4f), new Vector3(0.45f, 0.12f, 0.35f), new Color(0.75f, 0.72f, 0.68f), 0f, false).transform.localRotation = Quaternion.Euler(0f, i * 50f, 0f);
            Mats.Prim(PrimitiveType.Sphere, n.visual, new Vector3(0f, 0.14f, 0f), Vector3.one * 0.14f, new Color(1f, 0.97f, 0.92f), 1.6f, false);
            FxParticles.Aura(n.visual, Vector3.up * 0.3f, new Color(1f, 1f, 1f, 0.7f), 0.7f, 8f, 0.15f, true);
            return n;
        }

        public static GatherNode DatePalm(Transform parent, Vector3 pos, float yaw, params string[] yields)
        {
            Transform root = Holder(parent, pos, "Date Palm");
            // The palm prop sits on the root, not on the visual, so the trunk stays while only the
            // dates hide. The variant is |(int)x| mod 4: x = -13.7 gives 13 % 4 = 1.
            RealmArt.Prop("Palm", root, pos, yaw, 0.9f, Mathf.Abs((int)pos.x) % 4);
            GatherNode n = root.gameObject.AddComponent<GatherNode>();
            n.skill = SkillId.Harvesting;
            n.yields = yields;
            n.charges = 5;
            n.respawn = 50f;
            n.visual = new GameObject("Dates").transform;
            n.visual.SetParent(root, false);
            // fruit cluster
            Color dates = new Color(0.55f, 0.30f, 0.12f);
            // Four fruit clumps 90° apart on a 0.5 ring at height 5.3, alternating dark and light.
            for (int i = 0; i < 4; i++)
            {
                float a = i * 90f * Mathf.Deg2Rad;
                Mats.Prim(PrimitiveType.Sphere, n.visual, new Vector3(Mathf.Sin(a) * 0.5f, 5.3f, Mathf.Cos(a) * 0.5f), new Vector3(0.45f, 0.7f, 0.45f), i % 2 == 0 ? dates : new Color(0.85f, 0.6f, 0.2f), 0f, false);
            }
            // A trunk collider 4 tall, centred 2 up, added to the root.
            CapsuleCollider cap = root.gameObject.AddComponent<CapsuleCollider>();
            cap.center = new Vector3(0f, 2f, 0f); cap.height = 4f; cap.radius = 0.5f;
            return n;
        }

        /// <summary>
        /// SetParent with worldPositionStays false, followed by a world-space position, so pos is a
        /// world point whatever the parent's transform.
        /// </summary>
        static Transform Holder(Transform parent, Vector3 pos, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            return go.transform;
        }
    }

    /// <summary>Builders for ore rocks and trees.</summary>
    public static class GatherNodes
    {
        public static GatherNode OreRock(Transform parent, Vector3 pos, string label, Color vein, params string[] yields)
        {
            // Built in place rather than through Holder; the two rock spheres go on the root and
            // stay while resting, and only the veins hide.
            var go = new GameObject("Ore Rock");
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            GatherNode n = go.AddComponent<GatherNode>();
            n.skill = SkillId.Mining;
            n.yields = yields;
            n.charges = 4;
            n.respawn = 40f;
            n.label = label;
            Color rock = new Color(0.52f, 0.42f, 0.36f);
            Mats.Prim(PrimitiveType.Sphere, go.transform, new Vector3(0f, 0.55f, 0f), new Vector3(1.9f, 1.2f, 1.6f), rock, 0f, true);
            Mats.Prim(PrimitiveType.Sphere, go.transform, new Vector3(0.6f, 0.35f, 0.5f), new Vector3(1.0f, 0.8f, 0.9f), rock * 0.9f, 0f, false);
            n.visual = new GameObject("Veins").transform;
            n.visual.SetParent(go.transform, false);
            // Five veins 72° apart on an elliptical ring, alternating between 0.55 and 0.9 high,
            // each turned differently.
            for (int i = 0; i < 5; i++)
            {
                float a = i * 72f * Mathf.Deg2Rad;
                Mats.Prim(PrimitiveType.Cube, n.visual, new Vector3(Mathf.Sin(a) * 0.75f, 0.55f + (i % 2) * 0.35f, Mathf.Cos(a) * 0.62f), new Vector3(0.28f, 0.16f, 0.12f), vein, 0.9f, false).transform.localRotation = Quaternion.Euler(i * 31f, i * 72f, i * 17f);
            }
            return n;
        }

        public static GatherNode Tree(Transform parent, Vector3 pos, string prop, float size, string label, params string[] yields)
        {
            // The label is used both in the object name and as the node label.
            var go = new GameObject("Tree " + label);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            GatherNode n = go.AddComponent<GatherNode>();
            n.skill = SkillId.Woodcutting;
            n.yields = yields;
            n.charges = 5;
            n.respawn = 45f;
            n.label = label;
            n.visual = new GameObject("Crown").transform;
            n.visual.SetParent(go.transform, false);
            // The crown goes under visual so it hides while resting, and its yaw is random for
            // each tree; when the prop comes back null, a green sphere is built instead.
            if (RealmArt.Prop(prop, n.visual, pos, Random.Range(0f, 360f), size) == null)
                Mats.Prim(PrimitiveType.Sphere, n.visual, new Vector3(0f, 3.5f, 0f), new Vector3(3.0f, 2.4f, 3.0f), new Color(0.30f, 0.45f, 0.20f), 0f, false);
            // The stump is on the root and stays while the crown is hidden.
            Mats.Prim(PrimitiveType.Cylinder, go.transform, new Vector3(0f, 0.35f, 0f), new Vector3(0.7f, 0.35f, 0.7f), new Color(0.45f, 0.32f, 0.20f), 0f, true);
            return n;
        }
    }

    /// <summary>A cooking fire — a ring of stones, flames and a pot. Interact to open the recipes.</summary>
    public class CookingFire : MonoBehaviour, IInteractable
    {
        public string Prompt => "Cook  ·  open the recipes";
        public Vector3 Position => transform.position;
        public void Interact() => RealmHUD.OpenCooking(this);

        /// <summary>
        /// Registered the same way as GatherNode, so the interaction system finds fires too.
        /// </summary>
        void OnEnable() => Interactables.All.Add(this);
        void OnDisable() => Interactables.All.Remove(this);

        public static CookingFire Create(Transform parent, Vector3 pos, bool withFire = true)
        {
            var root = new GameObject("Culinary Fire");
            root.transform.SetParent(parent, false);
            root.transform.position = pos;
            // Without fire, only the pot is built.
            if (withFire)
            {
                // Six stones 60° apart on a 0.7 ring.
                for (int i = 0; i < 6; i++)
                {
                    float a = i * 60f * Mathf.Deg2Rad;
                    Mats.Prim(PrimitiveType.Sphere, root.transform, new Vector3(Mathf.Sin(a) * 0.7f, 0.12f, Mathf.Cos(a) * 0.7f), new Vector3(0.4f, 0.25f, 0.4f), new Color(0.35f, 0.32f, 0.3f), 0f, false);
                }
                // The campfire particles get pos and parent, not the root.
                FxParticles.Campfire(pos, parent);
                var lg = new GameObject("Fire Light");
                lg.transform.SetParent(root.transform, false);
                lg.transform.localPosition = Vector3.up * 1.2f;
                Light l = lg.AddComponent<Light>();
                l.color = new Color(1f, 0.55f, 0.2f); l.range = 9f; l.intensity = 2f;
                lg.AddComponent<Flicker>();
            }
            Mats.Prim(PrimitiveType.Cylinder, root.transform, new Vector3(0.9f, 0.3f, -0.6f), new Vector3(0.28f, 0.22f, 0.28f), new Color(0.83f, 0.65f, 0.29f), 0.3f, false); // pot
            // Added last, after all the pieces exist; its OnEnable runs here and registers the
            // fire.
            return root.AddComponent<CookingFire>();
        }
    }
}

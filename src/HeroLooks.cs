/*
 * Describes a hero's appearance as a set of option indices and dresses a character model to match.
 * Attach gets or adds the component, stores a private copy of the looks and calls Rebuild. Rebuild
 * rescales the model, finds the "Head" bone and builds a "Looks" holder there, which it fills with
 * beard, hair and headwear made from primitives, or with a headwear prop when one exists.
 * LateUpdate moves the holder onto the head every frame and hides the "Hat" children while head
 * gear is active. Part reads the hatMode flag that Rebuild sets to decide how each piece is named.
 */
using UnityEngine;

namespace Realm
{
    [System.Serializable]
    public class Looks
    {
        /// <summary>
        /// Each of these is an index into the static tables below. Rebuild clamps hair and cloth
        /// into range, while beard, headwear and hairStyle only take effect for values their switch
        /// cases handle; any other value adds nothing.
        /// </summary>
        public int beard, hair, headwear, cloth, hairStyle;

        /// <summary>
        /// Every field is an int, so the memberwise clone is fully independent of the source.
        /// </summary>
        public Looks Copy() { return (Looks)MemberwiseClone(); }
        /// <summary>
        /// Both default to 1, the middle entry, which gives a scale factor of 1 in Rebuild.
        /// </summary>
        public int build = 1;
        public int height = 1;

        public static readonly string[] HairStyles = { "Natural", "Cropped", "Swept", "Long", "Tied" };
        public static readonly string[] Builds = { "Lean", "Standard", "Broad" };
        public static readonly string[] Heights = { "Shorter", "Average", "Taller" };
        public static readonly string[] Beards = { "None", "Stubble", "Short", "Full", "Goatee" };
        public static readonly string[] Headwear = { "None", "Ghutra & agal", "Shemagh", "Turban" };
        /// <summary>
        /// Indexed by hair and cloth after clamping; the shemagh always uses ClothColours[1],
        /// whatever cloth is set to.
        /// </summary>
        public static readonly Color[] HairColours = { new Color(.06f,.05f,.04f), new Color(.20f,.12f,.07f),
            new Color(.38f,.24f,.13f), new Color(.55f,.45f,.30f), new Color(.62f,.60f,.58f), new Color(.35f,.08f,.05f) };
        public static readonly Color[] ClothColours = { new Color(.96f,.95f,.92f), new Color(.75f,.12f,.12f),
            new Color(.10f,.10f,.12f), new Color(.82f,.70f,.48f), new Color(.15f,.30f,.55f), new Color(.20f,.40f,.25f) };
    }

    public class HeroLooks : MonoBehaviour
    {
        /// <summary>
        /// These are static, so a single value is shared by every HeroLooks.
        /// </summary>
        public static int PreviewVersion;
        public static Looks Current = new Looks();
        public static Looks Preview = new Looks();

        /// <summary>
        /// This is a private copy made by Attach, so later edits to the caller's Looks do not show
        /// until Attach runs again.
        /// </summary>
        Looks looks;
        /// <summary>
        /// This is true while Rebuild builds hair and headwear, so Part names those pieces "Hat"
        /// and LateUpdate can hide them; hair therefore counts as a hat too.
        /// </summary>
        bool hatMode;
        Transform head; Transform worn;
        GearVisuals gear;
        /// <summary>
        /// The scale is captured only on the first Rebuild, so repeated rebuilds scale from the
        /// original size instead of compounding.
        /// </summary>
        Vector3 baseScale;
        bool baseSet;
        /// <summary>
        /// This is the head frame's rotation relative to the model root, and LateUpdate reapplies
        /// it as the root turns.
        /// </summary>
        Quaternion headOffset = Quaternion.identity;

        /// <summary>
        /// In each entry, x is the scale passed to RealmArt.Prop, y is the local height and z is
        /// the yaw in degrees; props with no entry use (1, -0.14, -90).
        /// </summary>
        internal static readonly System.Collections.Generic.Dictionary<string, UnityEngine.Vector3> HeadwearFit =
            new System.Collections.Generic.Dictionary<string, UnityEngine.Vector3>
        {
            ["SLookGhutra"] = new UnityEngine.Vector3(1f, -0.24f, 0f),
            ["SLookShemagh"] = new UnityEngine.Vector3(1f, -0.24f, 0f),
            ["SLookTurban"] = new UnityEngine.Vector3(1.3f, -0.02f, -90f)
        };

        /// <summary>
        /// This is the local z offset of the prop; props with no entry use -0.01.
        /// </summary>
        internal static readonly System.Collections.Generic.Dictionary<string, float> HeadwearBack =
            new System.Collections.Generic.Dictionary<string, float>
        {
            ["SLookGhutra"] = -0.03f,
            ["SLookShemagh"] = -0.03f
        };

        public static HeroLooks Attach(GameObject model, Looks l)
        {
            var h = model.GetComponent<HeroLooks>();
            if (h == null) h = model.AddComponent<HeroLooks>();
            // A null looks argument gives a default Looks.
            h.looks = l?.Copy() ?? new Looks();
            h.Rebuild();
            return h;
        }

        static Transform Find(Transform under, string name)
        {
            // The search includes the root and inactive children, and returns the first transform
            // whose name matches exactly.
            foreach (var t in under.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t;
            return null;
        }

        public void Rebuild()
        {
            // The old holder goes first so that a rebuild never stacks two sets of parts.
            if (worn != null) Destroy(worn.gameObject);
            if (!baseSet) { baseScale = transform.localScale; baseSet = true; }

            // For example, height 2 and build 0 give frame 1.05 and girth 0.94, so the scale
            // becomes base × (0.987, 1.05, 0.987).
            float frame = new float[] { .95f, 1f, 1.05f }[Mathf.Clamp(looks.height, 0, 2)];
            float girth = new float[] { .94f, 1f, 1.07f }[Mathf.Clamp(looks.build, 0, 2)];
            transform.localScale = Vector3.Scale(baseScale, new Vector3(girth * frame, frame, girth * frame));

            head = Find(transform, "Head");
            // Without a head bone only the scaling applies, and LateUpdate then does nothing.
            if (head == null) return;
            var topOfHead = Find(transform, "Head_end");
            Vector3 up = topOfHead != null ? (topOfHead.position - head.position).normalized : transform.up;
            // The radius is the distance from Head to Head_end with a floor of 0.12, so a distance
            // of 0.09 becomes 0.12; without Head_end it is 0.25.
            float headR = topOfHead != null ? Mathf.Max(.12f, (topOfHead.position - head.position).magnitude) : .25f;
            if (BoneAlias.IsAliased(this) || GetComponentInChildren<BoneAlias>() != null) headR = .2f;
            // The forward direction is flattened onto the plane perpendicular to the head's up, so
            // the holder faces the model's forward.
            Vector3 forward = Vector3.ProjectOnPlane(transform.forward, up).normalized;

            worn = new GameObject("Looks").transform;
            worn.SetParent(transform, false);
            headOffset = Quaternion.Inverse(transform.rotation)
                       * Quaternion.LookRotation(forward, up);
            // The holder sits at the head in a frame where local y is head-up and z is forward,
            // which is the frame every offset below uses.
            worn.SetPositionAndRotation(head.position, transform.rotation * headOffset);

            Color hair = Looks.HairColours[Mathf.Clamp(looks.hair, 0, Looks.HairColours.Length - 1)];
            Color cloth = Looks.ClothColours[Mathf.Clamp(looks.cloth, 0, Looks.ClothColours.Length - 1)];
            // Models that have a BoneAlias get neither a beard nor hair.
            bool bodyPainted = BoneAlias.IsAliased(this) || GetComponentInChildren<BoneAlias>() != null;
            Vector3 upOnHead = new Vector3(0f, -headR * .05f, headR * .36f);
            // A beard value of 0 or outside 1–4 adds no beard.
            switch (bodyPainted ? 0 : looks.beard)
            {
                case 1: Part(PrimitiveType.Sphere, upOnHead, new Vector3(.62f, .4f, .42f) * headR, Color.Lerp(hair, Color.black, .3f) * .9f); break;
                case 2: Part(PrimitiveType.Sphere, upOnHead + new Vector3(0, -.04f, .03f) * headR, new Vector3(.64f, .5f, .46f) * headR, hair); Moustache(headR, hair); break;
                case 3: Part(PrimitiveType.Sphere, upOnHead + new Vector3(0, -.14f, .06f) * headR, new Vector3(.68f, .78f, .52f) * headR, hair); Moustache(headR, hair); break;
                case 4: Part(PrimitiveType.Sphere, upOnHead + new Vector3(0, -.12f, .10f) * headR, new Vector3(.26f, .42f, .28f) * headR, hair); Moustache(headR, hair); break;
            }

            hatMode = true;
            var above = new Vector3(0f, headR * .86f, -headR * .02f);
            string prop = looks.headwear == 1 ? "SLookGhutra"
                        : looks.headwear == 2 ? "SLookShemagh"
                        : looks.headwear == 3 ? "SLookTurban" : null;
            // When the prop succeeds, Rebuild returns early and skips hair and the primitive
            // headwear; when the prop is missing or returns null, it falls through to the
            // primitives.
            if (prop != null && RealmArt.HasProp(prop))
            {
                var fit = HeadwearFit.TryGetValue(prop, out var f) ? f : new Vector3(1f, -.14f, -90f);
                var piece = RealmArt.Prop(prop, worn, worn.position, 0f, fit.x, -1);
                if (piece != null)
                {
                    piece.name = "Hat";
                    piece.transform.localPosition = new Vector3(0, fit.y,
                        HeadwearBack.TryGetValue(prop, out float back) ? back : -.01f);
                    piece.transform.localRotation = Quaternion.Euler(0, fit.z, 0);
                    // Each renderer takes the model's layer and casts no shadow, matching what
                    // Part does.
                    foreach (var r in piece.GetComponentsInChildren<Renderer>())
                    {
                        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        r.gameObject.layer = gameObject.layer;
                    }
                    hatMode = false;
                    // Head gear is looked for in the parents first, then in the children.
                    gear = GetComponentInParent<GearVisuals>() ?? GetComponentInChildren<GearVisuals>();
                    return;
                }
            }
            // Hair is built only when there is no headwear and no BoneAlias; hairStyle 1 gets just
            // the base cap.
            if (!bodyPainted && looks.headwear == 0 && looks.hairStyle > 0)
            {
                var low = new Vector3(0f, headR * .66f, -headR * .05f);
                Part(PrimitiveType.Sphere, low, new Vector3(.94f, .5f, .98f) * headR, hair);
                switch (looks.hairStyle)
                {
                    case 2: Part(PrimitiveType.Sphere, new Vector3(0f, headR * .56f, -headR * .30f),
                        new Vector3(.88f, .55f, .66f) * headR, hair); break;                 // swept
                    case 3: Part(PrimitiveType.Sphere, new Vector3(0f, headR * .08f, -headR * .38f),
                        new Vector3(.92f, 1.35f, .34f) * headR, hair); break;                 // long
                    case 4:                         // back bun
                        Part(PrimitiveType.Sphere, new Vector3(0, headR*.62f, -headR*.56f), Vector3.one*.30f*headR, hair); break;
                }
            }
            // Primitive headwear covers the case where no prop was placed.
            switch (looks.headwear)
            {
                case 1: case 2:                 // ghutra / shemagh — flattened turban
                    var cloth1 = looks.headwear == 2 ? Looks.ClothColours[1] : cloth;
                    Part(PrimitiveType.Sphere, above, new Vector3(.98f, .72f, 1.02f) * headR, cloth1);
                    Part(PrimitiveType.Sphere, new Vector3(0, headR*.2f, -headR*.42f), new Vector3(1, 1.5f, .32f) * headR, cloth1);     // tail
                    Part(PrimitiveType.Sphere, new Vector3(-headR*.43f, headR*.22f, -headR*.10f), new Vector3(.10f,1.10f,.62f)*headR, cloth1);
                    Part(PrimitiveType.Sphere, new Vector3( headR*.43f, headR*.22f, -headR*.10f), new Vector3(.10f,1.10f,.62f)*headR, cloth1);
                    // Only the ghutra gets the two dark bands, set 0.09·headR apart.
                    if (looks.headwear == 1) foreach (float by in new[] { 0f, .09f })
                    {
                        var bnd = Part(PrimitiveType.Capsule, above + new Vector3(0, (.12f + by)*headR, 0),
                            new Vector3(1.02f, .025f, 1.04f) * headR, new Color(.05f, .05f, .06f));
                        if (bnd != null) bnd.transform.localScale = new Vector3(1.02f*headR, .025f*headR, 1.04f*headR);
                    }
                    break;
                case 3:                         // turban — stacked discs
                    // There are four discs; each one sits 0.08·headR higher, is 0.08·headR
                    // narrower and is 6% lighter. The top disc, at i=3, sits at +0.30·headR with
                    // width 0.81·headR.
                    for (int i = 0; i < 4; i++)
                        Part(PrimitiveType.Sphere, above + new Vector3(0, (.06f + i*.08f)*headR, 0),
                            new Vector3(1.05f - i*.08f, .32f, 1.08f - i*.08f) * headR,
                            Color.Lerp(cloth, Color.white, i*.06f));
                    break;
            }
            hatMode = false;
            gear = GetComponentInParent<GearVisuals>() ?? GetComponentInChildren<GearVisuals>();
        }

        /// <summary>
        /// This is called only from the beard cases, where hatMode is false, so the piece is named
        /// "Beard".
        /// </summary>
        void Moustache(float hh, Color hair) =>
            Part(PrimitiveType.Capsule, new Vector3(0, hh*.14f, hh*.47f), new Vector3(.10f, .17f, .08f) * hh,
                hair, Quaternion.Euler(0, 0, 90));

        GameObject Part(PrimitiveType type, Vector3 local, Vector3 scale, Color c, Quaternion? rot = null)
        {
            var g = GameObject.CreatePrimitive(type);
            // The collider is removed so the piece cannot interfere with physics.
            Destroy(g.GetComponent<Collider>());
            g.name = hatMode ? "Hat" : "Beard";
            g.transform.SetParent(worn, false);
            g.transform.localPosition = local;
            g.transform.localRotation = rot ?? Quaternion.identity;
            g.transform.localScale = scale;
            var mr = g.GetComponent<Renderer>();
            mr.sharedMaterial = Mats.Solid(c, 0f);
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            g.layer = gameObject.layer;
            return g;
        }

        /// <summary>
        /// This runs after animation each frame, so the holder follows the animated head.
        /// </summary>
        void LateUpdate()
        {
            if (worn == null || head == null) return;
            worn.SetPositionAndRotation(head.position, transform.rotation * headOffset);
            // With no headwear and no hair style there is nothing to hide, and beards are never
            // hidden.
            if (looks == null || (looks.headwear == 0 && looks.hairStyle == 0)) return;
            // Armour worn on the head hides the hat.
            bool gearedHead = false;
            if (gear != null)
                foreach (var p in gear.Parts(GearSlot.Head))
                    if (p != null && p.activeInHierarchy) { gearedHead = true; break; }
            for (int i = 0; i < worn.childCount; i++)
            {
                var w = worn.GetChild(i);
                // The active state is changed only when it differs from the wanted one, which
                // avoids calling SetActive every frame.
                if (w.name == "Hat" && w.gameObject.activeSelf == gearedHead)
                    w.gameObject.SetActive(!gearedHead);
            }
        }
    }
}

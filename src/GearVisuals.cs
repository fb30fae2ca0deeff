/*
 * Dresses a character model with gear-dependent pieces attached to its bones. Every LateUpdate,
 * Refresh asks the slot callback for each slot's item and rebuilds only the slots whose item
 * reference changed, then retints the worn skinned meshes when the outfit tier changes. Build
 * sends each slot either to authored props looked up by string key (the Sculpt paths) or to
 * procedural meshes placed under per-bone "Gear Frame" objects, using materials and recoloured
 * textures from static caches that every instance shares. The weapon slot has its own path:
 * FindWeapon finds a stock weapon renderer by name suffix, SwapWeapon fits a prop to the hand by
 * measuring its long axis, and TintWeapon then restores or repaints its materials. The nested
 * WeaponRest keeps a dressed weapon in a rest pose when the model has no stock weapon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Dresses a hero model with inventory-driven parts attached to skeleton bones,
    /// so swapping gear visibly changes the character.
    /// </summary>
    public class GearVisuals : MonoBehaviour
    {
        /// <summary>
        /// Hero class; Combat.LineOf turns it into the line that picks helm, shoulder and weapon
        /// art.
        /// </summary>
        public HeroClass cls;
        /// <summary>
        /// Slot-to-item callback. Refresh does nothing while it is null. Each Refresh calls it once
        /// per slot and up to three more times to pick the outfit tier.
        /// </summary>
        public Func<GearSlot, Item> source;
        /// <summary>
        /// Render layer for generated parts. A negative value leaves them on the default layer,
        /// because Part, Ball and SetLayer all check for values of zero or more.
        /// </summary>
        public int layer = -1;

        /// <summary>
        /// The order here sets the index into shown, so both arrays must keep the same length
        /// (five).
        /// </summary>
        static readonly GearSlot[] Slots = {
            GearSlot.Weapon, GearSlot.Head, GearSlot.Body, GearSlot.Legs, GearSlot.Offhand
        };

        /// <summary>
        /// Last item built for each slot, at the same index as in Slots. Refresh compares it by
        /// reference to spot a changed slot.
        /// </summary>
        readonly Item[] shown = new Item[5];
        /// <summary>
        /// Every frame object created for a slot. Parts and balls sit under these frames, so Clear
        /// only has to destroy the listed objects.
        /// </summary>
        readonly Dictionary<GearSlot, List<GameObject>> parts = new Dictionary<GearSlot, List<GameObject>>();
        /// <summary>
        /// Starts at -2, which Refresh never computes (its tier is always -1 or more), so the first
        /// Refresh always runs RecolorOutfit.
        /// </summary>
        int outfitTier = -2;
        /// <summary>
        /// Stock shared materials of each skinned renderer, saved the first time RecolorOutfit sees
        /// it. Every recolour therefore starts from stock, and tier -1 can restore it exactly.
        /// </summary>
        readonly Dictionary<Renderer, Material[]> originalMats = new Dictionary<Renderer, Material[]>();
        /// <summary>
        /// Stock weapon renderer found by FindWeapon. weaponOriginal is what TintWeapon restores
        /// when de-tiering: the stock materials, or those of the current prop.
        /// </summary>
        Renderer weapon;
        Material[] weaponOriginal;
        /// <summary>
        /// False makes the next Refresh rebuild every slot whether or not its item changed; Attach
        /// sets it back to false.
        /// </summary>
        bool built;
        /// <summary>
        /// Prop key currently dressed in the hand; SwapWeapon does nothing when asked for the same
        /// key again.
        /// </summary>
        string weaponKey;
        /// <summary>
        /// The stock weapon's own materials, saved once by FindWeapon, so a failed swap can fall
        /// back to them.
        /// </summary>
        Material[] stockMats;

        /// <summary>
        /// The weapon prop built by SwapWeapon, and the first renderer under it, which can be on a
        /// child.
        /// </summary>
        GameObject weaponModel;
        Renderer weaponModelRenderer;
        /// <summary>
        /// Recoloured textures keyed by source texture id, tier and an optional "|metal" suffix.
        /// The cache is static, so all instances reuse one texture per key, and nothing here
        /// removes entries.
        /// </summary>
        static readonly Dictionary<string, Texture2D> recoloured = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Materials keyed by colour, emission, gloss and metallic written together as one string,
        /// so equal inputs share one material across all instances.
        /// </summary>
        static readonly Dictionary<string, Material> MatCache = new Dictionary<string, Material>();
        /// <summary>
        /// Procedural meshes built lazily by the properties below, on first use, and shared by
        /// every frame and every instance.
        /// </summary>
        static Mesh helmDome, hoodDome, capDome, capBrim, nasal, cheek, crest, pauldron, lame,
                    breast, kneeCop, roundShield, kiteShield, roundBack, kiteBack, spike, breastLow;

        // Sculpted heads: anchor is Head at its centre.
        // Fit = (scale, vertical offset, facing).
        public static readonly Dictionary<string, Vector3> Fit = new Dictionary<string, Vector3> {
            ["TKnightHelm"]    = new Vector3(2.0f, 0.30f, -90),
            ["TKnightHelmEnd"] = new Vector3(2.1f, 0.30f, -90),
            ["TViperMask"]     = new Vector3(2.6f, 0.95f,  90),
            ["TViperMaskEnd"]  = new Vector3(2.2f, 0.35f, -90),
            ["THunterHood"]    = new Vector3(2.2f, 0.40f, -90),
            ["THunterHoodEnd"] = new Vector3(2.4f, 0.50f, -90),
            ["TSageHood"]      = new Vector3(2.2f, 0.40f, -90),
            ["TSageHoodEnd"]   = new Vector3(2.4f, 0.40f, -90),
            ["TKnightShield"]  = new Vector3(1.7f, 0.00f, -90),
            ["TKnightHelmMid"]  = new Vector3(2.0f, 0.30f, -90),
            ["TViperMaskMid"]   = new Vector3(2.3f, 0.50f, -90),
            ["THunterHoodMid"]  = new Vector3(2.3f, 0.45f, -90),
            ["TSageHoodMid"]    = new Vector3(2.3f, 0.40f, -90),
            // Stylized variants, fitted by measurement against the Head bone.
            ["SViperHead0"]    = new Vector3(1.4f, 0.3f, -90),
            ["SViperHead1"]    = new Vector3(1.4f, 0.3f, -90),
            ["SViperHead2"]    = new Vector3(1.4f, 0.3f, -90),
            ["SViperHead3"]    = new Vector3(1.45f, 0.3f, -90),
            ["SKnightHead0"]   = new Vector3(1.25f, 0.45f, -90),
            ["SKnightHead1"]   = new Vector3(1.3f, 0.45f, -90),
            ["SKnightHead3"]   = new Vector3(1.6f, 0.45f, -90),
            ["SHunterHead0"]   = new Vector3(1.35f, 0.25f, -90),
        };

        /// <summary>Fit (scale, vertical offset, facing) for the classic pauldron props.</summary>
        static readonly Vector3 PauldronFit = new Vector3(1.25f, 0.25f, -90);
        /// <summary>Scale applied to sculpted props on aliased hero prefabs.</summary>
        public static float RealScale = 0.6f;

        /// <summary>Per-line fit (scale, vertical offset, outward roll) for authored shoulder props.</summary>
        internal static readonly Dictionary<Combat.Line, Vector3> ShoulderFits = new Dictionary<Combat.Line, Vector3> {
            [Combat.Line.Melee]    = new Vector3(0.9f, -0.04f, 32f),
            [Combat.Line.Assassin] = new Vector3(0.8f, -0.15f, 28f),
            [Combat.Line.Ranged]   = new Vector3(0.95f, -0.08f, 30f),
            [Combat.Line.Magic]    = new Vector3(1.15f, 0.02f, 22f),
        };

        /// <summary>
        /// Weapons authored grip forward. Everything else is measured: the end
        /// vertices either side of the grip centre decide which way is heavy.
        /// </summary>
        static readonly HashSet<string> FlipGrip = new HashSet<string> {
            "TGreatswordEarly",        // authored grip-forward
        };

        /// <summary>
        /// Returns the slot's list, frames included, or an empty array when the slot has never been
        /// built.
        /// </summary>
        public IEnumerable<GameObject> Parts(GearSlot s)
            => parts.TryGetValue(s, out var l) ? (IEnumerable<GameObject>)l : new GameObject[0];
        /// <summary>
        /// Calls FindWeapon on every read so the stock weapon is found lazily. A dressed prop's
        /// renderer takes priority over the stock one.
        /// </summary>
        public Renderer WeaponRenderer
        {
            get
            {
                FindWeapon();
                return weaponModelRenderer != null ? weaponModelRenderer : weapon;
            }
        }

        /// <summary>
        /// Reuses an existing component, so a second Attach updates class and callback in place.
        /// Resetting built makes the next Refresh rebuild every slot against the new callback.
        /// </summary>
        public static GearVisuals Attach(GameObject model, HeroClass cls,
                                         Func<GearSlot, Item> source)
        {
            var gv = model.GetComponent<GearVisuals>();
            if (gv == null) gv = model.AddComponent<GearVisuals>();
            gv.cls = cls;
            gv.source = source;
            gv.built = false;
            return gv;
        }

        /// <summary>
        /// Polling every frame stays cheap because unchanged slots cost only a reference
        /// comparison.
        /// </summary>
        void LateUpdate() => Refresh();

        /// <summary>
        /// force rebuilds every slot and recolours the outfit even when nothing changed.
        /// </summary>
        public void Refresh(bool force = false)
        {
            if (source == null) return;
            for (int i = 0; i < Slots.Length; i++)
            {
                var it = source(Slots[i]);
                // Slots are compared by reference, so an item edited in place (for example a tier
                // change on the same object) is only rebuilt on a forced refresh.
                if (force || !built || it != shown[i])
                {
                    shown[i] = it;
                    Build(Slots[i], it);
                }
            }
            // Set only after the loop, so every slot is built once before change detection takes
            // over.
            built = true;
            // The outfit tier comes from the first non-null of Body, Legs, Head. For example, with
            // no body item and legs at tier 4, the outfit recolours to tier 4.
            var body = source(GearSlot.Body) ?? source(GearSlot.Legs) ?? source(GearSlot.Head);
            int tier = body == null || body.tier < 0 ? -1 : body.tier;
            // The non-short-circuit | evaluates both sides; with bools the result is the same as
            // ||.
            if (tier != outfitTier | force)
            {
                outfitTier = tier;
                RecolorOutfit(tier);
            }
        }

        /// <summary>
        /// Tints the worn outfit renderers (skinned meshes, not the weapon)
        /// toward the resolved tier colour. Runs when the outfit tier changes or
        /// a refresh is forced. tier < 0 restores the stock material exactly.
        /// </summary>
        void RecolorOutfit(int tier)
        {
            // Aliased heroes get the metal-only recolour, so their cloth keeps its stock colours.
            bool aliased = BoneAlias.IsAliased(this);
            foreach (var r in GetComponentsInChildren<Renderer>(true))
            {
                if (r == WeaponRenderer) continue;                 // the weapon slot owns this
                if (r.name.StartsWith("Gear")) continue;           // our own dressing parts keep their materials
                if (r is ParticleSystemRenderer) continue;           // never recolour particles

                // Skips renderers parented directly under an object named "Cosmetics" inside a
                // CosmeticRig, so cosmetic attachments keep their own look.
                if (r.GetComponentInParent<CosmeticRig>() != null &&
                    r.transform.parent != null && r.transform.parent.name == "Cosmetics")
                    continue;

                // Only skinned meshes are tinted; gear parts are plain MeshRenderers and are
                // skipped here anyway.
                if (!(r is SkinnedMeshRenderer)) continue;

                // The first sighting saves stock materials. Later calls reuse that entry even
                // though sharedMaterials has since been replaced with tinted copies.
                if (!originalMats.TryGetValue(r, out var stock))
                    originalMats[r] = stock = r.sharedMaterials;

                if (tier < 0) { r.sharedMaterials = stock; continue; }

                // The tier is clamped into the Combat.Tiers table so high tiers reuse the last
                // entry.
                Color tierCol = Combat.Tiers[Mathf.Clamp(tier, 0, Combat.Tiers.Length - 1)].col;
                bool metalOnly = aliased;                        // class armour is metal; cloth stays
                var mats = new Material[stock.Length];
                for (int mi = 0; mi < stock.Length; mi++)
                {
                    var src = stock[mi] != null ? stock[mi].mainTexture : null;
                    // Each recolour makes fresh material copies per renderer; only textures are
                    // cached, not these materials.
                    mats[mi] = stock[mi] == null ? null : new Material(stock[mi]);
                    if (src == null || mats[mi] == null) continue;
                    // For example, a texture whose id is 42, at tier 5 in metal-only mode, is
                    // stored under "42|5|metal"; cloth mode drops the suffix.
                    var key = src.GetEntityId() + "|" + tier + (metalOnly ? "|metal" : "");
                    // The null check also catches a cached texture that has since been destroyed,
                    // so it is rebuilt.
                    if (!recoloured.TryGetValue(key, out var tex) || tex == null)
                        recoloured[key] = tex = metalOnly ? Recolour(src, tierCol, 0.92f, true)
                                                          : Recolour(src, tierCol);
                    mats[mi].mainTexture = tex;
                    // Gloss and metallic are set to fixed values wherever the shader has those
                    // properties, whatever the stock values were.
                    if (mats[mi].HasProperty("_Glossiness")) mats[mi].SetFloat("_Glossiness", 0.45f);
                    if (mats[mi].HasProperty("_Metallic"))   mats[mi].SetFloat("_Metallic", 0.25f);
                }
                r.sharedMaterials = mats;
            }
        }
        /// <summary>
        /// Cloth-mode default: strength 0.9, skipping saturated reds.
        /// </summary>
        static Texture2D Recolour(Texture src, Color tierCol) => Recolour(src, tierCol, 0.9f, false);

        /// <summary>
        /// Per pixel recolour toward the tier colour. When metalOnly is true, hue-selective:
        /// it recolours only steel/bronze greys and gold; otherwise it skips the saturated
        /// red embroidery and trim so cloth keeps its design.
        /// </summary>
        static Texture2D Recolour(Texture src, Color tierCol, float strength, bool metalOnly)
        {
            // Blitting into a temporary render texture and reading it back lets the pixels be read
            // even when the source texture is not CPU-readable. ReadPixels reads from
            // RenderTexture.active, which is why active is swapped and then restored.
            var rt = RenderTexture.GetTemporary(src.width, src.height, 0, RenderTextureFormat.ARGB32);
            Graphics.Blit(src, rt);
            var prev = RenderTexture.active;
            RenderTexture.active = rt;
            // The copy is created with mipmaps; Apply(true) rebuilds them after the pixels change.
            var tex = new Texture2D(src.width, src.height, TextureFormat.RGBA32, true) { name = src.name + " (tier)" };
            tex.wrapMode = src.wrapMode; tex.filterMode = src.filterMode;
            tex.ReadPixels(new Rect(0, 0, src.width, src.height), 0, 0);
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);

            var px = tex.GetPixels();
            // Target hue, saturation and value of the tier colour, used for every pixel.
            Color.RGBToHSV(tierCol, out float th, out float ts, out float tv);
            for (int i = 0; i < px.Length; i++)
            {
                var c = px[i];
                Color.RGBToHSV(c, out float h, out float s, out float v);
                // Red wraps around hue 0, so both ends of the hue range count; weakly saturated
                // pixels are not treated as red.
                bool isRed = (h <= 0.14f || h >= 0.95f) && s > 0.18f;   // embroidery/trim
                // Very dark pixels are left as they are in both modes, so shading and outlines
                // survive.
                if (v < 0.12f) continue;                              // keep shading/blacks near-black
                if (metalOnly)
                {
                    // Metal mode recolours only low-saturation greys and saturated bright golds;
                    // every other pixel stays.
                    bool steel = s < 0.22f && v > 0.18f;              // steel/bronze greys
                    bool bronze = h > 0.09f && h < 0.17f && s > 0.3f && v > 0.45f;  // gold
                    if (!steel && !bronze) continue;                  // skips colour embroidery
                }
                else if (isRed) continue;
                // Each changed pixel takes the tier hue, moves 85% of the way toward a saturation
                // of max(ts, 0.35), and scales value by lerp(1, tv*1.35, 0.7). For example, s 0.1
                // and ts 0.2 give 0.1 + 0.25*0.85 = 0.3125; v 0.5 and tv 0.8 give 0.5*1.056 =
                // 0.528.
                var target = Color.HSVToRGB(th, Mathf.Lerp(s, Mathf.Max(ts, 0.35f), 0.85f),
                                            Mathf.Clamp01(v * Mathf.Lerp(1f, tv * 1.35f, 0.7f)));
                // Alpha is kept from the source pixel so cutouts and transparency are unchanged.
                target.a = c.a;
                // strength controls how far the pixel moves toward the target: 0.9 for cloth, 0.92
                // for outfit metal, 0.8 for painted props.
                px[i] = Color.Lerp(c, target, strength);
            }
            // SetPixels alone does not reach the GPU; Apply(true) uploads the pixels and
            // regenerates mips.
            tex.SetPixels(px);
            tex.Apply(true);
            return tex;
        }


        /// <summary>Band of a piece on the arc: 0 plain .. 3 legendary/relic.</summary>
        public static int Band(Item it)
        {
            // null gives band 0, relic or tier 8+ gives 3, tier 6-7 gives 2, tier 3-5 gives 1, and
            // anything lower, negatives included, gives 0. A tier-7 item is band 2.
            if (it == null) return 0;
            if (it.relic || it.tier >= 8) return 3;
            if (it.tier >= 6) return 2;
            if (it.tier >= 3) return 1;
            return 0;
        }

        Transform Bone(string name)
        {
            // Searches every descendant, inactive ones included, and returns the first name match
            // in hierarchy order. It is a linear walk per call, and Build calls it several times.
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t;
            return null;
        }

        /// <summary>Cached material for a colour: brushed metal above 0.3 metallic,
        /// plain solid otherwise, with optional emission.</summary>
        static Material Mat(Color c, float emission, float gloss, float metallic)
        {
            // All four values are written into one string with string.Format. Colours that format
            // to the same text share one cached material.
            var key = string.Format("{0}{1}{2}{3}", c, emission, gloss, metallic);
            // A destroyed cached material fails the null check and is rebuilt.
            if (MatCache.TryGetValue(key, out var cached) && cached != null) return cached;

            // Above 0.3 metallic it uses the procedural brushed-metal surface tinted by the
            // colour; otherwise it uses a copy of a plain solid material.
            Material m = metallic > 0.3f
                ? Mats.Surface(ProcTex.MetalAlbedo, ProcTex.MetalNormal,
                    new Vector2(2, 2), c, gloss, 0.8f)
                : new Material(Mats.Solid(c, 0f));
            if (emission > 0)
            {
                m.EnableKeyword("_EMISSION");
                m.SetColor("_EmissionColor", c * emission);
            }
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", gloss);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", gloss);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metallic);
            MatCache[key] = m;
            return m;
        }

        Transform Frame(Transform bone, Vector3 worldPos, Quaternion worldRot, List<GameObject> list)
        {
            // A frame is placed in world space first, so its children are laid out in head- or
            // arm-relative axes that do not depend on the bone's own rotation.
            var f = new GameObject("Gear Frame").transform;
            f.SetPositionAndRotation(worldPos, worldRot);
            f.SetParent(bone, true);   // keep world placement; bone scale divides out
            // Frames are the only objects added to the slot list; parts die with them because
            // destroying a parent destroys its children.
            list.Add(f.gameObject);
            return f;
        }

        GameObject Part(Transform frame, Mesh mesh, Material mat,
                        Vector3 localPos, Quaternion localRot, Vector3 localScale)
        {
            // Parts are not added to the slot list; they live and die under their frame.
            var go = new GameObject("Gear Part");
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = mat;
            go.transform.SetParent(frame, false);
            go.transform.localPosition = localPos;
            go.transform.localRotation = localRot;
            go.transform.localScale = localScale;
            if (layer >= 0) go.layer = layer;
            return go;
        }

        /// <summary>A primitive without its collider, for rivets, studs and gems.</summary>
        GameObject Ball(Transform frame, Material mat, Vector3 localPos, Vector3 size)
        {
            // CreatePrimitive adds a collider, which is removed so gear never collides. Destroy
            // takes effect at the end of the frame.
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Destroy(go.GetComponent<Collider>());
            go.name = "Gear Part";
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
            go.transform.SetParent(frame, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = size;
            if (layer >= 0) go.layer = layer;
            return go;
        }

        /// <summary>
        /// After this call parts[slot] always holds an empty list, which Build relies on when it
        /// reads parts[slot] without checking.
        /// </summary>
        void Clear(GearSlot slot)
        {
            if (parts.TryGetValue(slot, out var list))
                foreach (var go in list)
                    if (go != null)
                    {
                        go.SetActive(false);        // snap off this frame...
                        Destroy(go);                // ...and really free meshes when reequipping
                    }
            // A new list rather than Clear() on the old one, so anyone still holding the old list
            // from Parts keeps a separate list.
            parts[slot] = new List<GameObject>();
        }

        /// <summary>
        /// Set by Build before it dispatches, so the Sculpt methods can pass the item to
        /// PaintSculpt without a parameter.
        /// </summary>
        Item building;   // piece under construction, for tier-authored sculpts

        void Build(GearSlot slot, Item it)
        {
            Clear(slot);
            building = it;

            // The weapon slot is handled even for a null item, so unequipping can restore the
            // stock look.
            if (slot == GearSlot.Weapon) { TintWeapon(it); return; }
            if (it == null) return;
            bool aliased = BoneAlias.IsAliased(this);   // hero mesh already reads the slot
            if (aliased && slot == GearSlot.Legs) return;   // aliased heroes already render legs

            var head = Bone("Head");
            var headEnd = Bone("Head_end");
            // Without a Head bone no head, body, leg or shield gear is built, because hh and the
            // facing are measured from it.
            if (head == null) return;

            var list = parts[slot];
            var line = Combat.LineOf(cls);
            // Negative tiers are drawn as tier 0, and high tiers are clamped to the last table
            // entry.
            int tier = Mathf.Clamp(it.tier < 0 ? 0 : it.tier, 0, Combat.Tiers.Length - 1);
            int band = Band(it);
            var ct = Combat.Tiers[tier];

            // Three materials per build: bright metal (emissive on glowing tiers), a darker
            // version at 45% toward black, and darker trim at 62%, which glows from band 3.
            var metal  = Mat(ct.col, ct.glow ? 0.25f : 0f, 0.72f, 0.7f);
            var dark   = Mat(Color.Lerp(ct.col, Color.black, 0.45f), 0f, 0.6f, 0.6f);
            var trim   = Mat(Color.Lerp(ct.col, Color.black, 0.62f), band >= 3 ? 0.25f : 0f, 0.8f, 0.7f);

            var root = transform;
            // up runs from Head toward Head_end. hh is the head length, at least 0.3 and 0.6 when
            // there is no Head_end; every part scales by it. A Head_end 0.25 away gives hh 0.3.
            Vector3 up = headEnd != null ? (headEnd.position - head.position).normalized : root.up;
            float hh = headEnd != null ? Mathf.Max(0.3f, (headEnd.position - head.position).magnitude) : 0.6f;
            // The model's forward is flattened against the head axis, so a tilted head still gives
            // a level facing for frames.
            Vector3 facing = Vector3.ProjectOnPlane(root.forward, up).normalized;
            var face = Quaternion.LookRotation(facing, up);
            var unit = Vector3.one * hh;

            switch (slot)
            {
                case GearSlot.Head:
                    // Aliased heroes always try a sculpt with their real band. Others try one from
                    // band 1 up, with the band floored at 1. If an aliased hero has no sculpt, the
                    // helm is simply left off.
                    if (band >= 1 || aliased)
                        if (SculptHead(list, head, up, face, hh, line, aliased ? band : Mathf.Max(1, band))) break;
                    if (!aliased)
                        BuildHead(list, head, head.position + up * hh * 0.64f, face, hh, line, band, metal, dark, trim, ct.col);
                    break;
                case GearSlot.Body:
                    // SculptPauldrons returns false when no prop exists, and the result is not
                    // checked, so an aliased body with no matching prop gets no shoulder gear.
                    if (aliased)
                        SculptPauldrons(list, face, hh, line, band);   // authored; legacy shoulders bury into the mesh
                    else
                        BuildBody(list, root, face, hh, line, band, metal, dark, trim, ct.col);
                    break;
                case GearSlot.Legs:
                    // One knee cop per lower-leg bone that exists; a missing side is skipped.
                    foreach (var side in new[] { "L", "R" })
                    {
                        var shin = Bone("LowerLeg." + side);
                        if (shin == null) continue;
                        // The frame sits 0.07 hh in front of the shin so the cop rests over the
                        // knee.
                        var f = Frame(shin, shin.position + facing * hh * 0.07f, face, list);
                        Part(f, KneeCop, metal, Vector3.zero, Quaternion.identity, unit);
                        if (band >= 1)
                            Part(f, KneeCop, dark, new Vector3(0, hh * 0.2f, -hh * 0.02f),
                                 Quaternion.Euler(-10, 0, 0), unit * 0.85f);
                        if (band >= 2)
                            Ball(f, trim, new Vector3(0, 0, hh * 0.15f), unit * 0.07f);  // kneecap boss
                    }
                    break;
                case GearSlot.Offhand:
                    // Aliased heroes get at least band 1, which makes BuildShield try the sculpted
                    // shield first.
                    BuildShield(list, root, face, hh, aliased ? Mathf.Max(1, band) : band, metal, dark, trim);
                    break;
            }
        }

        // ---- sculpted domes (procedural; shared across every frame) ---------
        // Lat/long patches with a shaped lower edge and a face opening.

        static Mesh HelmDome => helmDome ?? (helmDome = MeshGen.Patch((u, v) => {
            // u runs once around the head in longitude. Where |lon| goes from 80° to 170°, the
            // lower edge eases from -22° latitude down to -55°, so the dome hangs lower on that
            // side.
            float lon = Mathf.Lerp(-180f, 180f, u);
            float front = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(80f, 170f, Mathf.Abs(lon)));
            float latMax = Mathf.Lerp(Mathf.Lerp(-22f, -55f, front), 90f, v);
            return MeshGen.Ell(lon, latMax, new Vector3(0.72f, 0.72f, 0.74f));
        }, 64, 22, true, (u, v) => {
            float lon = Mathf.Lerp(-180f, 180f, u);
            float front = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(80f, 170f, Mathf.Abs(lon)));
            float lat = Mathf.Lerp(Mathf.Lerp(-22f, -55f, front), 90f, v);
            float limit = 26f - Mathf.Pow(Mathf.Abs(lon) / 66f, 4f) * 22f;   // removed front segment
            return Mathf.Abs(lon) < 66f && lat < limit;
        }));

        /// <summary>
        /// Hood version: the lower edge eases from -25° to -85° as |lon| goes from 70° to 170°,
        /// hanging much deeper there.
        /// </summary>
        static Mesh HoodDome => hoodDome ?? (hoodDome = MeshGen.Patch((u, v) => {
            float lon = Mathf.Lerp(-180f, 180f, u);
            float back = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(70f, 170f, Mathf.Abs(lon)));
            float latMax = Mathf.Lerp(Mathf.Lerp(-25f, -85f, back), 90f, v);
            var p = MeshGen.Ell(lon, latMax, new Vector3(0.74f, 0.80f, 0.76f));
            // Points above 45° latitude are pushed back up to 0.22 along -z and lifted up to 0.08,
            // which stretches the crown back into a hood.
            float behind = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(45f, 90f, latMax));
            p.z -= behind * 0.22f;
            p.y += behind * 0.08f;
            return p;
        }, 56, 22, true, (u, v) => {
            float lon = Mathf.Lerp(-180f, 180f, u);
            float back = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(70f, 170f, Mathf.Abs(lon)));
            float lat = Mathf.Lerp(Mathf.Lerp(-25f, -85f, back), 90f, v);
            // The face opening is a flat-bottomed cut: |lon| < 64° below 36° latitude.
            return Mathf.Abs(lon) < 64f && lat < 36f;
        }));

        // ---- ranged hats (whole-circle caps; no aperture: a hat has edges) ----

        /// <summary>Peaked cap: a domed crown (not a round ball) sitting on a short forward brim.</summary>
        static Mesh CapDome => capDome ?? (capDome = MeshGen.Patch((u, v) => {
            // Latitude starts at 6°, not 0°, so the crown sits low; the null mask keeps every
            // cell.
            float az = Mathf.Lerp(-180f, 180f, u);                          // full circle: no gap
            float lat = Mathf.Lerp(6f, 90f, v);                             // 6° base .. 90° apex
            return MeshGen.Ell(az, lat, new Vector3(0.67f, 0.62f, 0.69f));  // wider, lower, keeps the head's depth
        }, 48, 14, true, null));

        /// <summary>Cap brim: a short forward visor, a flat shelf at the dome rim.</summary>
        static Mesh CapBrim => capBrim ?? (capBrim = MeshGen.Patch((u, v) => {
            float az = Mathf.Lerp(-80f, 80f, u);
            // Each rim point is pushed outward with v, to 1.32 + 0.18*cos(az) times the rim
            // radius: 1.5 at the front centre and about 1.35 at ±80°.
            var p = MeshGen.Ell(az, 6f, new Vector3(0.67f, 0.62f, 0.69f)) * Mathf.Lerp(1f, 1.32f + 0.18f * Mathf.Cos(az * Mathf.Deg2Rad), v);
            // The brim's inner edge is pinned to the cap rim height, sin 6° * 0.62, and its outer
            // edge drops 0.08 to give a slight downward slope.
            p.y = Mathf.Sin(6f * Mathf.Deg2Rad) * 0.62f - v * 0.08f;        // base at the dome rim
            return p;
        }, 24, 4, true, null));

        // ---- knight helm trim, anchored to Head ----

        /// <summary>Nasal guard: a thin strip narrowing down the face.</summary>
        static Mesh Nasal => nasal ?? (nasal = MeshGen.Patch((u, v) => {
            // The strip spans ±6° longitude at the top and narrows to 45% of that at the bottom,
            // while latitude runs from 26° down to -4°.
            return MeshGen.Ell(Mathf.Lerp(-6f, 6f, u) * (1f - v * 0.55f), Mathf.Lerp(26f, -4f, v),
                               new Vector3(0.75f, 0.74f, 0.77f));
        }, 4, 10, true, null));

        /// <summary>Cheek plates: one in front of each ear, side-on lobes.</summary>
        static Mesh Cheek => cheek ?? (cheek = MeshGen.Patch((u, v) => {
            // Spans 52° to 86° longitude. The lower edge is -34° at the ends and bulges up to -24°
            // in the middle, because of the sine term.
            float lon = Mathf.Lerp(52f, 86f, u);
            float lat = Mathf.Lerp(20f, -34f + 10f * Mathf.Sin(u * Mathf.PI), v);
            return MeshGen.Ell(lon, lat, new Vector3(0.74f, 0.74f, 0.76f));
        }, 10, 10, true, null));

        /// <summary>Crest: a tall fin over the crown.</summary>
        static Mesh Crest => crest ?? (crest = MeshGen.Fin(0.73f, 40f, 165f, 0.22f, 0.045f));

        /// <summary>Shoulder cap: a modest dome, low enough it can't ride up to the neck.</summary>
        static Mesh Pauldron => pauldron ?? (pauldron = MeshGen.Patch((u, v) => {
            // Wider than it is tall, sitting across the shoulder: a flattened pad
            // rather than a head-sized ball.
            float az = Mathf.Lerp(-90f, 90f, u) * Mathf.Deg2Rad;
            // Half a shell: azimuth ±90°, elevation from -30° to 88°, with radii 0.30 and 0.32
            // across and only 0.24 high.
            float el = Mathf.Lerp(-30f, 88f, v) * Mathf.Deg2Rad;
            return new Vector3(Mathf.Cos(el) * Mathf.Cos(az) * 0.30f,
                               Mathf.Sin(el) * 0.24f,
                               Mathf.Cos(el) * Mathf.Sin(az) * 0.32f);
        }, 24, 14, true, null));

        /// <summary>Curved lame: a low band hanging below the shoulder cap
        /// so the plates wrap the upper arm.</summary>
        static Mesh Lame => lame ?? (lame = MeshGen.Patch((u, v) => {
            // A narrower band in elevation, -30° to 25°, slightly wider than the cap (0.34 and
            // 0.35), so it sits outside and below it.
            float az = Mathf.Lerp(-80f, 80f, u) * Mathf.Deg2Rad;
            float el = Mathf.Lerp(-30f, 25f, v) * Mathf.Deg2Rad;
            return new Vector3(Mathf.Cos(el) * Mathf.Cos(az) * 0.34f,
                               Mathf.Sin(el) * 0.20f,
                               Mathf.Cos(el) * Mathf.Sin(az) * 0.35f);
        }, 20, 6, true, null));

        // ---- chest plate: a swell across the torso, fading at the sides so the arms stay clear ----

        static Mesh Breast => breast ?? (breast = MeshGen.Patch(
            (u, v) => {
                // Half width grows from 0.36 at the bottom to 0.46 by y = 0.12, then shrinks
                // toward 82% between y = 0.20 and the top at 0.30.
                float x = Mathf.Lerp(-1f, 1f, u), y = Mathf.Lerp(-0.22f, 0.30f, v);
                float halfW = Mathf.Lerp(0.36f, 0.46f, Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(-0.22f, 0.12f, y)))
                              * (y > 0.20f ? Mathf.Lerp(1f, 0.82f, (y - 0.20f) / 0.10f) : 1f);
                float X = x * halfW;
                // pitches only in the middle of the patch, never up at the shoulders
                float Z = 0.26f * Mathf.Cos(x * 1.2f) + 0.035f * Mathf.Exp(-x * x * 30f)
                          - 0.040f * Mathf.Pow(Mathf.Abs(y - 0.05f) * 2.4f, 2f);
                // Depth is a cosine falloff toward the sides, plus a narrow centre ridge, minus a
                // term that grows away from y = 0.05. At x 0 and y 0.05 it is 0.26 + 0.035 =
                // 0.295.
                return new Vector3(X, y, Z);
            }, 28, 14, true, null));

        static Mesh BreastLow => breastLow ?? (breastLow = MeshGen.Patch(
            (u, v) => {
                // Spans y -0.36 to -0.20, overlapping Breast's lower edge at -0.22 by 0.02 so no
                // gap shows, and sits 0.02 further out.
                float x = Mathf.Lerp(-1f, 1f, u), y = Mathf.Lerp(-0.36f, -0.20f, v);
                return new Vector3(x * 0.38f, y, 0.25f * Mathf.Cos(x * 1.2f) + 0.02f);
            }, 20, 4, true, null));

        static Mesh KneeCop => kneeCop ?? (kneeCop = MeshGen.Patch((u, v) => {
            // A front-facing ellipsoid patch, ±75° wide and -55° to 65° tall, much shallower in
            // depth (0.12) than in height (0.2).
            return MeshGen.Ell(Mathf.Lerp(-75f, 75f, u), Mathf.Lerp(-55f, 65f, v),
                               new Vector3(0.17f, 0.2f, 0.12f));
        }, 16, 12, true, null));

        /// <summary>
        /// u sweeps the angle and v the radius from centre (0) to rim (1). Kite mode stretches the
        /// lower half by 1.55 and narrows it by up to 45% toward the point, and flattens the top to
        /// 0.9.
        /// </summary>
        static Mesh ShieldFace(bool kite, float scale)
        {
            return MeshGen.Patch((u, v) => {
                float a = u * Mathf.PI * 2f, r = v;
                float X = Mathf.Cos(a), Y = Mathf.Sin(a), Z = 0f;
                if (kite)
                {
                    // lower silhouette tapers to a point
                    if (Y < 0f) { Y *= 1.55f; X *= 1f - 0.45f * (-Y / 1.55f); }
                    else Y *= 0.9f;                                  // flat-topped upper arc
                }
                // Depth is not multiplied by scale, so the 1.1 back plates are wider but no
                // thicker than the face.
                Z = 0.1f * (1f - r * r);                             // shallow dome: thick centre, thin rim
                return new Vector3(X * r * 0.5f * scale, Y * r * 0.5f * scale, Z);
            }, 40, 8, true, null);
        }

        /// <summary>
        /// The back versions are 1.1 times wider, so a rim of the back shows around the face.
        /// </summary>
        static Mesh RoundShield => roundShield ?? (roundShield = ShieldFace(false, 1f));
        static Mesh KiteShield  => kiteShield  ?? (kiteShield  = ShieldFace(true, 1f));
        static Mesh RoundBack   => roundBack   ?? (roundBack   = ShieldFace(false, 1.1f));
        static Mesh KiteBack    => kiteBack    ?? (kiteBack    = ShieldFace(true, 1.1f));
        /// <summary>
        /// One shared cone for every spike on helm, shoulder and shield.
        /// </summary>
        static Mesh Spike       => spike       ?? (spike       = MeshGen.Cone(0.2f, 0.05f, 16));


        void BuildHead(List<GameObject> list, Transform head, Vector3 centre,
                       Quaternion face, float hh, Combat.Line line, int band,
                       Material metal, Material dark, Material trim, Color tierCol)
        {
            // A single frame at the head centre holds every helm piece, so they all move with the
            // Head bone.
            var f = Frame(head, centre, face, list);
            var unit = Vector3.one * hh;
            // cy and cz are the height and horizontal radius of the dome at 26° latitude (about
            // 0.32 hh and 0.665 hh). The rim rings use them so they sit on the dome surface.
            float cy = Mathf.Sin(26f * Mathf.Deg2Rad) * 0.72f * hh;
            float cz = Mathf.Cos(26f * Mathf.Deg2Rad) * 0.74f * hh;

            switch (line)
            {
                case Combat.Line.Melee:
                    Part(f, HelmDome, metal, Vector3.zero, Quaternion.identity, unit);
                    // The torus is scaled to cz in x and z, so the band meets the helm at 26°
                    // latitude.
                    Part(f, CosmeticRig.Torus(1f, 0.05f, 48, 10, 0.8f), trim,
                         new Vector3(0, cy, 0), Quaternion.identity, new Vector3(cz, hh, cz));
                    if (band >= 1)
                    {
                        Part(f, Nasal, trim, Vector3.zero, Quaternion.identity, unit);
                        Part(f, Cheek, metal, Vector3.zero, Quaternion.identity, unit);
                        // A negative x scale mirrors the cheek plate to the other side; the mesh
                        // itself only covers one side.
                        Part(f, Cheek, metal, Vector3.zero, Quaternion.identity,
                             new Vector3(-hh, hh, hh));      // mirrored across the face
                        Part(f, Crest, trim, Vector3.zero, Quaternion.identity, unit);
                    }
                    break;
                case Combat.Line.Assassin:
                    // The mask is the tier colour pulled 68% toward a near-black violet with no
                    // metallic, so it reads as cloth.
                    Material maskMat = Mat(Color.Lerp(tierCol, new Color(0.10f, 0.08f, 0.12f), 0.68f), 0f, 0.25f, 0f);
                    Part(f, HoodDome, maskMat, new Vector3(0, -hh * 0.02f, -hh * 0.03f), Quaternion.identity, unit);
                    Part(f, CosmeticRig.Torus(1f, 0.035f, 48, 8, 0.8f), trim,
                         new Vector3(0, hh * 0.22f, hh * 0.02f), Quaternion.Euler(-14f, 0, 0),
                         new Vector3(cz * 1.05f, hh, cz * 1.05f));
                    if (band >= 1)
                        Ball(f, trim, new Vector3(0, hh * 0.3f, hh * 0.74f), unit * 0.08f);
                    break;
                case Combat.Line.Ranged:
                    // Leather is the tier colour 60% toward brown with almost no metallic.
                    Material leather = Mat(Color.Lerp(tierCol, new Color(0.42f, 0.28f, 0.16f), 0.60f), 0f, 0.35f, 0.05f);
                    Part(f, CapDome,  leather, new Vector3(0, hh * 0.06f, 0),  Quaternion.identity, unit);
                    Part(f, CapBrim,  leather, new Vector3(0, hh * 0.06f, 0),  Quaternion.identity, unit);
                    Part(f, CosmeticRig.Torus(1f, 0.03f, 48, 8, 0.8f), trim,
                         new Vector3(0, hh * 0.12f, 0), Quaternion.identity,
                         new Vector3(hh * 0.68f, hh, hh * 0.7f));
                    // One feather per band level, up to three; band 0 caps have none.
                    int tufts = band >= 3 ? 3 : band;
                    for (int j = 0; j < tufts; j++)
                        Part(f, CosmeticRig.FeatherMesh(0.75f, 0.09f), j == 0 ? trim : metal,
                             new Vector3(hh * 0.5f, hh * 0.30f, -hh * (0.1f + j * 0.08f)),
                             Quaternion.Euler(-40f - j * 12f, 15f, -30f + j * 8f), unit);
                    break;
                default:
                    // Every other line, Magic included, gets a circlet with a glowing front gem.
                    Part(f, CosmeticRig.Torus(1f, 0.045f, 56, 10, 0.75f), metal,
                         new Vector3(0, hh * 0.08f, 0), Quaternion.Euler(-6, 0, 0),
                         new Vector3(0.7f * hh, hh, 0.71f * hh));
                    // The gem takes the Legendary rarity colour at emission 1.8 regardless of item
                    // tier.
                    Ball(f, Mat(Item.RarityColor(Rarity.Legendary), 1.8f, 0.9f, 0.2f), new Vector3(0, hh * 0.12f, hh * 0.72f),
                         new Vector3(0.12f, 0.16f, 0.07f) * hh);
                    if (band >= 1)
                        Part(f, MeshGen.Fin(0.66f, 70f, 110f, 0.16f, 0.04f), trim, new Vector3(0, hh * 0.04f, 0),
                             Quaternion.identity, unit);
                    break;
            }

            // Side fringe: not for ranged (the brim already frames the head).
            if (band >= 2 && line != Combat.Line.Ranged)
                foreach (float side in new[] { -1f, 1f })
                    for (int j = 0; j < 3; j++)
                        Part(f, CosmeticRig.FeatherMesh(0.55f - j * 0.1f, 0.08f),
                             j == 0 ? trim : metal,
                             new Vector3(side * hh * 0.62f, hh * 0.2f, -hh * 0.05f),
                             Quaternion.Euler(-20f - j * 18f, side * 20f, side * (-60f + j * 6f)),
                             new Vector3(hh * side, hh, hh));

            // Crown of spikes on the top band.
            if (band >= 3)
                for (int j = 0; j < 7; j++)
                {
                    // Seven spikes from -66° to +66° in 22° steps, set on the ellipsoid at 30°
                    // latitude. The centre one (index 3) is 1.4 times larger.
                    float az = (j - 3) * 22f;
                    Vector3 p = MeshGen.Ell(az, 30f, new Vector3(0.7f, 0.72f, 0.71f)) * hh;
                    Part(f, Spike, trim, p, Quaternion.Euler(0, az, 0) * Quaternion.Euler(-12, 0, 0),
                         unit * (j == 3 ? 1.4f : 1f));
                }
        }

        void BuildBody(List<GameObject> list, Transform root, Quaternion face, float hh,
                       Combat.Line line, int band, Material metal, Material dark, Material trim, Color tierCol)
        {
            // Magic and Assassin lines count as cloth: their caps take a violet-shifted cloth
            // material instead of metal.
            var unit = Vector3.one * hh;
            bool cloth = line == Combat.Line.Magic || line == Combat.Line.Assassin;
            var capMat = cloth ? Mat(Color.Lerp(tierCol, new Color(0.18f, 0.12f, 0.22f), 0.45f), 0f, 0.3f, 0f) : metal;
            // Non-melee shoulders are drawn at 80% size.
            float scale = line == Combat.Line.Melee ? 1f : 0.8f;

            foreach (float side in new[] { -1f, 1f })
            {
                // Uses the upper-arm bone when there is one, otherwise the shoulder bone; a side
                // with neither gets no shoulder gear.
                var arm = Bone(side < 0 ? "UpperArm.L" : "UpperArm.R") ?? Bone(side < 0 ? "Shoulder.L" : "Shoulder.R");
                if (arm == null) continue;

                // The frame is lifted 0.06 hh along the facing's up so the cap sits on top of the
                // arm.
                var f = Frame(arm, arm.position + face * Vector3.up * hh * 0.06f, face, list);
                // A negative x scale on the left side mirrors the cap so both sides face outward.
                var u = new Vector3(side * hh * scale, hh * scale, hh * scale);

                Part(f, Pauldron, capMat, Vector3.zero, Quaternion.identity, u);
                if (band >= 1)
                    Part(f, Lame, cloth ? trim : dark, new Vector3(side * hh * 0.02f, -hh * 0.10f * scale, 0),
                         Quaternion.identity, u);
                if (band >= 2)
                    Part(f, Lame, capMat, new Vector3(side * hh * 0.04f, -hh * 0.19f * scale, 0),
                         Quaternion.identity, u * 1.08f);
                if (band >= 2 && line == Combat.Line.Melee)
                    Part(f, Spike, trim, new Vector3(side * hh * 0.12f, hh * 0.20f, 0),
                         Quaternion.Euler(0, 0, -side * 35f), unit);
                if (cloth)
                    Ball(f, trim, new Vector3(side * hh * 0.28f * scale, hh * 0.02f, 0), unit * 0.06f);
            }

            // chest piece for the knight line; a gem on its outward face from band 2
            if (line == Combat.Line.Melee)
            {
                // The chest piece needs a Torso bone; without one, melee heroes only get
                // shoulders.
                var chest = Bone("Torso");
                if (chest != null)
                {
                    // The frame sits 0.02 hh forward of the torso along the facing, so the plate
                    // clears the body.
                    var f = Frame(chest, chest.position + face * Vector3.forward * hh * 0.02f, face, list);
                    Part(f, Breast, metal, Vector3.zero, Quaternion.identity, unit);
                    Part(f, BreastLow, dark, Vector3.zero, Quaternion.identity, unit);   // lower rib step
                    Part(f, CosmeticRig.Torus(1f, 0.03f, 48, 8, 0.7f), trim,
                         new Vector3(0, hh * 0.30f, -hh * 0.02f), Quaternion.identity,
                         new Vector3(0.36f * hh, hh, 0.24f * hh));
                    if (band >= 2)
                    {
                        var gem = Mat(Item.RarityColor(Rarity.Legendary), 1.6f, 0.9f, 0.2f);   // standard gold read
                        Ball(f, gem, new Vector3(0, hh * 0.12f, hh * 0.47f), unit * 0.08f);
                    }
                }
            }
        }

        void BuildShield(List<GameObject> list, Transform root, Quaternion face, float hh,
                         int band, Material metal, Material dark, Material trim)
        {
            // The shield always goes on the left forearm; without that bone no shield is built.
            var arm = Bone("LowerArm.L");
            if (arm == null) return;

            // fwd is the facing's left, so the shield faces out from the left arm rather than
            // forward.
            var fwd = -(face * Vector3.right);
            var f = Frame(arm, arm.position + fwd * hh * 0.2f,
                          Quaternion.LookRotation(fwd, face * Vector3.up), list);
            // When the sculpted shield exists it replaces all procedural pieces; the frame is
            // already in the list, so Clear still removes it.
            if (band >= 1 && SculptShield(list, f, hh)) return;
            var unit = Vector3.one * hh * 1.05f;
            // From band 2 the shield turns from round to kite.
            bool kite = band >= 2;

            // back of the shield wears the trim
            Part(f, kite ? KiteBack : RoundBack, trim, new Vector3(0, 0, -hh * 0.015f),
                 Quaternion.identity, unit);
            // The face is drawn at the frame origin, just in front of the trim back.
            Part(f, kite ? KiteShield : RoundShield, metal, Vector3.zero, Quaternion.identity, unit);
            // The central boss is flattened in depth (0.12 against 0.2).
            Ball(f, trim, new Vector3(0, 0, hh * 0.1f), new Vector3(0.2f, 0.2f, 0.12f) * hh); // central boss

            if (band >= 1)
                for (int j = 0; j < 8; j++)
                {
                    // Eight rivets every 45° at radius 0.43 hh. On a kite shield the lower ones
                    // move out by 1.3 to follow the point; all others use 0.9.
                    float a = j * Mathf.PI * 2f / 8;
                    Ball(f, trim, new Vector3(Mathf.Cos(a), Mathf.Sin(a) * (kite && Mathf.Sin(a) < 0 ? 1.3f : 0.9f), 0) * hh * 0.43f
                               + Vector3.forward * hh * 0.03f,   // standing proud of the plate
                         Vector3.one * hh * 0.045f);
                }
            if (band >= 2)
                Part(f, Spike, trim, new Vector3(0, 0, hh * 0.14f), Quaternion.Euler(90, 0, 0), Vector3.one * hh);
            if (band >= 3)
                Ball(f, Mat(new Color(1f, 0.55f, 0.15f), 2f, 0.9f, 0.2f), new Vector3(0, hh * 0.22f, hh * 0.09f), Vector3.one * hh * 0.08f);
        }

        // ---- authored props: painted by tier -------

        /// <summary>Repaints one sculpted prefab to its item: metal parts take
        /// the tier hue like the worn outfit does, and the legendary/relic
        /// gets its emission. Non-destructive (copies on write) and
        /// memoised per texture through the same recolour cache.</summary>
        void PaintSculpt(GameObject go, Item it)
        {
            // A null item or negative tier leaves the prop's materials as they were.
            if (go == null || it == null || it.tier < 0) return;
            var ct = Combat.Tiers[Mathf.Clamp(it.tier, 0, Combat.Tiers.Length - 1)];
            // Relics glow at 1.2; glowing tiers at 0.25 plus 0.12 per tier above 3, so a glowing
            // tier-6 item gets 0.61; other items get no emission.
            float emission = it.relic ? 1.2f : (ct.glow ? 0.25f + 0.12f * Mathf.Max(0, it.tier - 3) : 0f);
            foreach (var r in go.GetComponentsInChildren<Renderer>())
            {
                var ms = r.sharedMaterials;
                for (int i = 0; i < ms.Length; i++)
                {
                    // Outline materials are left out so the rim hull keeps its colour.
                    if (ms[i] == null || RealmArt.IsOutline(ms[i])) continue;
                    var m = new Material(ms[i]);
                    var src = m.mainTexture;
                    if (src != null)
                    {
                        // The key has the same form as the outfit's metal-only key, so both paths
                        // reuse one texture per source and tier, at whichever strength first
                        // created it.
                        var key = src.GetEntityId() + "|" + it.tier + "|metal";
                        if (!recoloured.TryGetValue(key, out var tex) || tex == null)
                            recoloured[key] = tex = Recolour(src, ct.col, 0.8f, true);
                        m.mainTexture = tex;
                    }
                    if (emission > 0 && m.HasProperty("_EmissionColor"))
                    {
                        m.EnableKeyword("_EMISSION");
                        Color ec = it.relic ? new Color(1f, 0.55f, 0.15f) : ct.col;
                        m.SetColor("_EmissionColor", ec * emission);
                    }
                    // Material copies go into a fresh array, so the prop's original shared
                    // materials are never edited.
                    ms[i] = m;
                }
                r.sharedMaterials = ms;
            }
        }

        /// <summary>Bottom and top centre of the prop's renderer bounds,
        /// in the prop's local space.</summary>
        static (Vector3 anchor, Vector3 extent) Upright(GameObject go)
        {
            // Starts with a huge inverted box, so the first corner sets both ends.
            var lo = Vector3.one * 1e9f; var hi = -Vector3.one * 1e9f;
            foreach (var r in go.GetComponentsInChildren<Renderer>())
            {
                var b = r.bounds;
                // The bits of k pick min or max on each axis, covering all eight corners of the
                // world box. Each corner is then brought into the prop's local space.
                for (int k = 0; k < 8; k++)
                {
                    var p = go.transform.InverseTransformPoint(new Vector3(
                        (k & 1) == 0 ? b.min.x : b.max.x, (k & 2) == 0 ? b.min.y : b.max.y,
                        (k & 4) == 0 ? b.min.z : b.max.z));
                    lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p);
                }
            }
            // Both returned points use the box's x and z centre, at its lowest and highest local
            // y.
            var c = (lo + hi) * 0.5f;
            return (new Vector3(c.x, lo.y, c.z), new Vector3(c.x, hi.y, c.z));
        }

        /// <summary>Tiered key (Early / plain / Mid / End) when that prop
        /// exists, otherwise the plain key.</summary>
        static string Tiered(string key, int band)
        {
            // Band 0 maps to Early, 1 to the plain key, 2 to Mid and 3 or more to End. THunterHood
            // at band 2 becomes THunterHoodMid if that prop exists.
            string spec = band == 0 ? key + "Early" : band >= 3 ? key + "End"
                        : band == 2 ? key + "Mid" : key;
            return RealmArt.HasProp(spec) ? spec : key;
        }

        /// <summary>Pauldron pair for a line: the authored
        /// SXShoulderN token first, then the hand-made sculpted
        /// TXPauldronTier, else null so the caller can fall back.</summary>
        static string PauldronProp(Combat.Line line, int band)
        {
            // Maps the line to a school name; any line other than the three named ones counts as
            // Sage.
            string school = line == Combat.Line.Melee ? "Knight" :
                            line == Combat.Line.Assassin ? "Viper" :
                            line == Combat.Line.Ranged ? "Hunter" : "Sage";
            // For example, Ranged at band 2 looks for SHunterShoulder2 first.
            var auth = "S" + school + "Shoulder" + Mathf.Clamp(band, 0, 3);
            if (RealmArt.HasProp(auth)) return auth;
            // Unlike Tiered, band 1 maps to Mid here, and the plain key is never tried.
            var hand = "T" + school + "Pauldron" +
                       (band == 0 ? "Early" : band >= 3 ? "End" : "Mid");
            return RealmArt.HasProp(hand) ? hand : null;
        }

        bool SculptPauldrons(List<GameObject> list, Quaternion face, float hh,
                             Combat.Line line, int band)
        {
            string spec = PauldronProp(line, band);
            if (spec == null) return false;
            // Shoulder props on aliased heroes are scaled by RealScale, with melee 10% larger
            // (0.66 at the default 0.6).
            float realUp = RealScale * (line == Combat.Line.Melee ? 1.1f : 1f);
            foreach (float side in new[] { -1f, 1f })
            {
                var arm = Bone(side < 0 ? "UpperArm.L" : "UpperArm.R")
                       ?? Bone(side < 0 ? "Shoulder.L" : "Shoulder.R");
                if (arm == null) continue;
                bool authored = spec.StartsWith("S");
                // Authored pairs use the per-line fit, hand-made ones the classic fit.
                var fit = ShoulderFits.TryGetValue(line, out var sf) ? sf : new Vector3(0.9f, 0f, 30f);
                // Authored pairs use the line's scale and offset with no yaw. Hand-made ones use
                // PauldronFit, which includes its -90° yaw.
                var pUp = authored ? new Vector3(fit.x, fit.y, 0f) : PauldronFit;
                // The frame moves along the facing's up by hh*offset*realUp. For Melee authored at
                // hh 0.5: 0.5 * -0.04 * 0.66 = -0.0132, slightly below the bone.
                var f = Frame(arm, arm.position + face * Vector3.up * hh * pUp.y * realUp, face, list);
                var go = RealmArt.Prop(spec, f, f.position, 0, hh * pUp.x * realUp, 0);
                if (go == null) continue;
                go.isStatic = false;
                // A small outward nudge of 0.05 hh along the frame's x, negative on the left.
                go.transform.localPosition = new Vector3(side * hh * 0.05f, 0, 0);
                // Authored pairs roll outward by the line's angle; hand-made ones only yaw.
                go.transform.localRotation = Quaternion.Euler(0, pUp.z, authored ? -fit.z : 0);
                if (side > 0)   // mesh faces +X: -x mirrors it into the right cap
                { var sc = go.transform.localScale; sc.x = -sc.x; go.transform.localScale = sc; }
                SetLayer(go);
                // Only hand-made sculpts are repainted to the tier; authored S props keep their
                // own art.
                if (!authored) PaintSculpt(go, building);
            }
            return true;
        }

        static string HeadProp(Combat.Line line) => line == Combat.Line.Melee ? "TKnightHelm" :
            line == Combat.Line.Assassin ? "TViperMask" :
            line == Combat.Line.Ranged ? "THunterHood" : "TSageHood";

        bool SculptHead(List<GameObject> list, Transform head, Vector3 up, Quaternion face,
                        float hh, Combat.Line line, int band)
        {
            // Authored line first (token SXHeadN), then the hand-made tiered sculpts, then legacy.
            var auth = "S" + School(line) + "Head" + Mathf.Clamp(band, 0, 3);
            // Authored SXHeadN is tried first, then the tiered hand-made key for the line.
            string spec = RealmArt.HasProp(auth) ? auth : Tiered(HeadProp(line), band);
            // An authored head without a Fit entry gets a default fit written into the static
            // table, which every later call then shares.
            if (spec == auth && !Fit.ContainsKey(auth))
                Fit[auth] = new Vector3(1.75f, 0.35f, -90);
            // Needs both the prop and a Fit entry; otherwise the caller can fall back to the
            // procedural helm.
            if (!RealmArt.HasProp(spec) || !Fit.TryGetValue(spec, out var pose)) return false;
            float realUp = BoneAlias.IsAliased(this) ? RealScale : 1f;
            // The frame sits below the head centre by hh*pose.y along the head axis; pose.x sets
            // the prop size and pose.z its yaw.
            var f = Frame(head, head.position - up * hh * pose.y * realUp, face, list);
            var go = RealmArt.Prop(spec, f, f.position, 0, hh * pose.x * realUp, 0);
            go.isStatic = false;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.Euler(0, pose.z, 0);
            SetLayer(go);
            // Stylized S heads keep their authored materials; hand-made ones are tinted to the
            // building item.
            if (!spec.StartsWith("S")) PaintSculpt(go, building);
            return true;
        }

        /// <summary>Adds a soft emission to every emissive material of a prop
        /// (copies on write).</summary>
        static void Glow(GameObject go, Color c)
        {
            // Only materials that have an emission property get one, at a fixed quarter of the
            // colour; the copies leave shared materials untouched.
            foreach (var r in go.GetComponentsInChildren<Renderer>())
            {
                var ms = r.sharedMaterials;
                for (int i = 0; i < ms.Length; i++)
                {
                    if (ms[i] == null || !ms[i].HasProperty("_EmissionColor")) continue;
                    var m = new Material(ms[i]);
                    m.EnableKeyword("_EMISSION");
                    m.SetColor("_EmissionColor", c * 0.25f);
                    ms[i] = m;
                }
                r.sharedMaterials = ms;
            }
        }

        /// <summary>Shield facing: the sculpted knight shield when it exists.</summary>
        bool SculptShield(List<GameObject> list, Transform f, float hh)
        {
            // Reuses the frame BuildShield made on the forearm, so this method only places the
            // prop.
            if (!RealmArt.HasProp("TKnightShield")) return false;
            var fit = Fit["TKnightShield"];
            var go = RealmArt.Prop("TKnightShield", f, f.position, 0, hh * fit.x, 0);
            go.isStatic = false;
            // Shifted down by half its scaled size along the frame's up axis.
            go.transform.localPosition = new Vector3(0, -hh * fit.x * 0.5f, 0);
            go.transform.localRotation = Quaternion.Euler(0, fit.z, 0);
            SetLayer(go);
            PaintSculpt(go, building);
            return true;
        }

        void SetLayer(GameObject go)
        {
            // A negative layer leaves the prop's own layers alone; otherwise every descendant,
            // inactive ones included, moves to it.
            if (layer < 0) return;
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = layer;
        }

        /// <summary>Weapon school of a class line, for line-exclusive art.</summary>
        static string School(Combat.Line l)
            => l == Combat.Line.Melee ? "Knight" : l == Combat.Line.Assassin ? "Viper"
             : l == Combat.Line.Ranged ? "Hunter" : "Sage";

        /// <summary>The held sculpt: class-line weapon first (token
        /// SXWeaponN), then the hand-made tiered class sculpt.</summary>
        static string WeaponProp(HeroClass c, int band)
        {
            // Authored SXWeaponN comes first, with the band clamped to 0-3.
            var line = Combat.LineOf(c);
            var auth = "S" + School(line) + "Weapon" + Mathf.Clamp(band, 0, 3);
            if (RealmArt.HasProp(auth)) return auth;
            var hand = line == Combat.Line.Melee ? "TGreatsword" :
                       line == Combat.Line.Assassin ? "TViperBlade" :
                       line == Combat.Line.Ranged ? "THunterBow" : "TSageStaff";
            // For example, Magic at band 3 with no authored weapon asks for TSageStaffEnd and
            // falls back to TSageStaff.
            return Tiered(hand, band);
        }

        /// <summary>Designed hand weapon length and grip position per line,
        /// used when the model has no stock weapon to measure.</summary>
        static float HandLength(Combat.Line l) => l == Combat.Line.Ranged ? 1.45f
            : l == Combat.Line.Assassin ? 0.6f : l == Combat.Line.Melee ? 1.35f : 1.9f;
        /// <summary>
        /// Grip fraction measured from the heavy end along the weapon. Melee 0.10 means the hand
        /// holds the weapon one tenth of the way from its heavy end.
        /// </summary>
        static float GripAt(Combat.Line l) => l == Combat.Line.Ranged ? 0.50f
            : l == Combat.Line.Assassin ? 0.15f : l == Combat.Line.Melee ? 0.10f : 0.42f;

        void SwapWeapon(string key)
        {
            if (key == weaponKey) return;
            // The prop goes on the stock weapon's transform when there is one, otherwise on the
            // Weapon.R bone.
            var hand = weapon != null ? weapon.transform : Bone("Weapon.R");
            if (hand == null) return;
            if (weaponModel != null)
            {
                weaponModel.SetActive(false);   // destroyed items must not keep rendering
                Destroy(weaponModel);
                weaponModel = null; weaponModelRenderer = null;
            }
            // The key is recorded before the checks below can return early, so a failed swap is
            // not retried until the key changes.
            weaponKey = key;

            // Stock grip for this prop, so the grip can be pinned to the hand
            // no matter how long the sculpted blade grows.
            Vector3 gripStock;     // weapon-local axis, hand bone at origin
            Vector3 stockGrip;     // weapon-local grip point
            float length;          // rest length along the hand
            if (weapon != null)
            {
                var sm = weapon as SkinnedMeshRenderer;
                // A skinned stock weapon supplies its shared mesh; otherwise the mesh comes from a
                // MeshFilter on the same object.
                var stock = sm ? sm.sharedMesh
                    : weapon.GetComponent<MeshFilter>()?.sharedMesh;
                // Without a stock mesh or the prop, the stock weapon stays visible and its own
                // materials become the restore target.
                if (stock == null || !RealmArt.HasProp(key)) { weapon.enabled = true;
                    weaponOriginal = stockMats; return; }
                var b = stock.bounds;
                // Longest span is the blade; the mesh centre is its grip.
                int k = b.size.x > b.size.y ? (b.size.x > b.size.z ? 0 : 2) : (b.size.y > b.size.z ? 1 : 2);
                gripStock = k == 1 ? Vector3.up : (k == 0 ? Vector3.right : Vector3.forward);
                // If the bounds centre lies on the negative side of that axis, the blade points
                // that way, so the axis is flipped.
                if (b.center[k] < 0) gripStock = -gripStock;   // bind pose points the blade down
                // The prop is fitted 12% longer than the stock blade's span.
                length = b.size[k] * 1.12f;
                // The stock bounds centre is where the fitted prop's midpoint will sit.
                stockGrip = b.center;
            }
            else
            {
                // With no stock weapon, nothing is dressed unless the prop exists.
                if (!RealmArt.HasProp(key)) return;
                // No stock weapon: dress the authored class
                // implement as the hand weapon, placed like the stock grips.
                var l = Combat.LineOf(cls);
                gripStock = Vector3.up;
                // Bone-local lengths are divided by the hand's world scale.
                length = HandLength(l) / Mathf.Max(0.0001f, hand.lossyScale.y);
                // Puts the weapon's midpoint (0.5 - grip) of its length along the axis. With melee
                // grip 0.10 that is 0.4 of the length, which leaves the hand 0.1 of the length
                // from the heavy end.
                stockGrip = gripStock * length * (0.5f - GripAt(l)); // bake the grip into the fit
            }

            // The prop is parented to the hand and its local transform reset before measuring, so
            // its ends come out in unscaled prop space.
            var g = RealmArt.Prop(key, hand, hand.position, 0, 1f, 0);
            g.isStatic = false;
            g.transform.localPosition = Vector3.zero;
            g.transform.localRotation = Quaternion.identity;
            g.transform.localScale = Vector3.one;
            (Vector3 heavy, Vector3 tip) ends = key.StartsWith("S") ? Upright(g) : LongAxis(g, false);
            // Authored weapons that grip forward would otherwise be measured backwards.
            if (!key.StartsWith("S") && (FlipGrip.Contains(key) ||
                (weapon == null && key.StartsWith("TSageStaff"))))
                (ends.heavy, ends.tip) = (ends.tip, ends.heavy);
            // The ends come from Upright (bottom to top) for stylized S props, otherwise from
            // LongAxis. The minimum length guards the divisions below against a zero span.
            const float tiny = 1e-3f;
            float cur = Mathf.Max(tiny, (ends.tip - ends.heavy).magnitude);
            // Uniform scale that makes the measured span equal the target length; a 0.5 span
            // fitted to 1.5 gives 3.
            float fit = length / cur;
            // Rotates the measured heavy-to-tip direction onto the grip axis.
            var align = Quaternion.FromToRotation((ends.tip - ends.heavy) / cur, gripStock);
            g.transform.localScale = Vector3.one * fit;
            g.transform.localRotation = align;
            // Places the midpoint of the rotated, scaled span on stockGrip, which pins the grip
            // regardless of the prop's own origin.
            g.transform.localPosition = stockGrip - align * ((ends.heavy + ends.tip) * 0.5f * fit);
            weaponModel = g;
            weaponModelRenderer = g.GetComponentInChildren<Renderer>();  // mesh may live on a child
            SetLayer(g);
            // A stock weapon is hidden under the prop. Without one, WeaponRest gets the tip
            // direction in the prop's local space and holds the pose each frame.
            if (weapon != null) weapon.enabled = false;
            else g.AddComponent<WeaponRest>().Init(hand, transform.parent,
                g.transform.InverseTransformDirection(g.transform.rotation * ends.tip - g.transform.rotation * ends.heavy),
                Combat.LineOf(cls));
            // The prop's untinted materials are saved so TintWeapon can restore them exactly.
            weaponOriginal = weaponModelRenderer.sharedMaterials;   // keep for de-tier
        }

        /// <summary>Ray of mesh samples (every vertex when the mesh is small,
        /// decimated above a cap so big meshes stay O(n)) between the two
        /// farthest points. Grip is measured, never assumed: the end whose
        /// cap region holds more vertices is compared against heavyTip to
        /// decide which end is returned first.</summary>
        static (Vector3 heavy, Vector3 tip) LongAxis(GameObject go, bool heavyTip)
        {
            // Samples are collected in the prop root's local space; meshes that are not readable
            // are skipped.
            var root = go.transform;
            var pts = new List<Vector3>();
            foreach (var mf in go.GetComponentsInChildren<MeshFilter>())
            {
                var mesh = mf.sharedMesh;
                if (mesh == null || !mesh.isReadable) continue;
                var src = mesh.vertices;
                var m = root.worldToLocalMatrix * mf.transform.localToWorldMatrix;
                // Samples at most about 3000 vertices per mesh: 9000 vertices gives a step of 3.
                int step = Mathf.Max(1, src.Length / 3000);
                for (int i = 0; i < src.Length; i += step) pts.Add(m.MultiplyPoint3x4(src[i]));
            }
            // With fewer than two samples the axis defaults to local up from the origin.
            if (pts.Count < 2) return (Vector3.zero, Vector3.up);
            Vector3 c = Vector3.zero; foreach (var p in pts) c += p; c /= pts.Count;
            // far1 is the sample farthest from the centroid and far2 the one farthest from far1,
            // which approximates the longest span.
            var far1 = Far(pts, c); var far2 = Far(pts, far1);
            // 0.04 of the squared span is a radius of 20% of the span around each end.
            float band = (far2 - far1).sqrMagnitude * 0.04f;   // within 20% of the span of an end
            int n1 = 0, n2 = 0;
            // The else-if counts a sample near both ends only for far1.
            foreach (var p in pts) { if ((p - far1).sqrMagnitude < band) n1++;
                else if ((p - far2).sqrMagnitude < band) n2++; }
            bool first = n1 >= n2;                              // more vertices near the first end
            // With heavyTip false, as SwapWeapon passes, the end with more nearby samples is
            // returned first as the heavy end.
            return first != heavyTip ? (far1, far2) : (far2, far1);
        }
        static Vector3 Far(List<Vector3> pts, Vector3 from)
        {
            var best = from; float bd = -1f;
            // Squared distances are enough for picking the farthest point, so no square root is
            // taken.
            foreach (var p in pts) { float d = (p - from).sqrMagnitude; if (d > bd) { bd = d; best = p; } }
            return best;
        }

        void FindWeapon()
        {
            // Only searches until a weapon is found; while none exists, each call walks the
            // renderers again.
            if (weapon != null) return;
            foreach (var r in GetComponentsInChildren<Renderer>(true))
            {
                var n = r.name;
                // The first renderer whose name ends with one of these weapon suffixes becomes the
                // stock weapon.
                if (n.EndsWith("_Sword") || n.EndsWith("_Dagger") || n.EndsWith("_Bow") ||
                    n.EndsWith("_Staff") || n.EndsWith("_Axe") || n.EndsWith("_Hammer"))
                { weapon = r; break; }
            }
            // Stock materials are saved once, so later tinting always starts from them.
            if (weapon != null) weaponOriginal = stockMats = weapon.sharedMaterials;
        }

        /// <summary>
        /// Weapon slot drives the hand prop and its tint. Relics, glowing tiers
        /// and tier 7 and above take emission. Restore must be exact (tier -1).
        /// </summary>
        void TintWeapon(Item it)
        {
            FindWeapon();
            // The prop is swapped first, so host and weaponOriginal below refer to the current
            // weapon.
            SwapWeapon(WeaponProp(cls, Band(it)));
            var host = weaponModelRenderer != null ? weaponModelRenderer : weapon;
            if (host == null) return;
            // sculpted means a prop is dressed, as opposed to the stock weapon.
            bool sculpted = host != weapon;
            // Unequipped or untiered weapons go back to the saved materials unchanged.
            if (it == null || it.tier < 0)
            {
                host.sharedMaterials = weaponOriginal;   // back to stock material, exactly
                return;
            }
            // Stylized S props keep their authored materials; only band-3 items (relic or tier 8+)
            // add an orange glow.
            if (sculpted && weaponKey != null && weaponKey.StartsWith("S"))
            {
                // Stylized props are self-contained models: the tier
                // registers through the art itself, not an overlay.
                host.sharedMaterials = weaponOriginal;
                if (it.relic || it.tier >= 8) Glow(weaponModel, new Color(1f, 0.55f, 0.2f));
                return;
            }
            // Hand-made props are reset first, then painted like other sculpts, so repeat tints do
            // not stack.
            if (sculpted)
            {
                host.sharedMaterials = weaponOriginal;
                PaintSculpt(weaponModel, it);
                return;
            }
            var ct = Combat.Tiers[Mathf.Clamp(it.tier, 0, Combat.Tiers.Length - 1)];
            // Emission is on for relics, glowing tiers, and any tier from 7 up.
            bool glow = it.relic || ct.glow || it.tier >= 7;
            var mats = new Material[weaponOriginal.Length];
            for (int i = 0; i < mats.Length; i++)
            {
                if (RealmArt.IsOutline(weaponOriginal[i])) { mats[i] = weaponOriginal[i]; continue; } // keep rim hull
                var m = new Material(weaponOriginal[i]);
                // The colour is 70% of the way from white to the tier colour boosted by 1.25.
                m.color = Color.Lerp(Color.white, ct.col * 1.25f, 0.7f);
                if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", 0.65f);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0.6f);
                // Relic emission is orange; others glow in the tier colour, both at 0.9.
                if (glow && m.HasProperty("_EmissionColor"))
                { m.EnableKeyword("_EMISSION"); m.SetColor("_EmissionColor", (it.relic ? new Color(1f, 0.55f, 0.15f) : ct.col) * 0.9f); }
                mats[i] = m;
            }
            // Stock weapons get new copies on every tint; the saved originals are never changed.
            host.sharedMaterials = mats;
        }

        /// <summary>
        /// Holds a dressed weapon in a rest pose: melee and assassin blades point
        /// down and forward, other implements up, while the grip stays pinned to
        /// the hand. During a one-shot animation the rest pose eases out.
        /// </summary>
        public class WeaponRest : MonoBehaviour
        {
            /// <summary>
            /// facing is the model's parent transform, used for world up and forward. w is the
            /// rest-pose weight, from 0 to 1.
            /// </summary>
            Transform hand, facing;
            Vector3 tipLocal, gripLocal, restPos;   // weapon-local
            Quaternion restRot;
            float w = 1f;
            Combat.Line line;
            ModelAnimator anim;
            /// <summary>
            /// Called right after the prop is placed: gripLocal records where the hand sits in
            /// weapon space, and restPos and restRot record the fitted transform to return to each
            /// frame.
            /// </summary>
            public void Init(Transform hand, Transform facing, Vector3 tipDirLocal, Combat.Line line)
            {
                this.hand = hand; this.facing = facing; this.line = line;
                tipLocal = tipDirLocal.normalized;
                gripLocal = transform.InverseTransformPoint(hand.position);  // grip point, weapon-local
                restPos = transform.localPosition; restRot = transform.localRotation;
                anim = GetComponentInParent<ModelAnimator>();
            }
            void LateUpdate()
            {
                // Does nothing until Init has run or if either transform is gone.
                if (hand == null || facing == null) return;
                // Ease out during a one-shot so the pose plays out, then back
                // toward the rest pose.
                bool hold = anim != null && anim.InOneShot;
                // w moves at 6 per second, so the rest pose fades out or in over about a sixth of
                // a second.
                w = Mathf.MoveTowards(w, hold ? 0f : 1f, Time.deltaTime * 6f);
                // Resetting to the fitted pose every frame keeps each frame's rotation from
                // building on the last.
                transform.localPosition = restPos; transform.localRotation = restRot;
                if (w <= 0f) return;
                Vector3 up = facing.up, fwd = facing.forward;
                // Melee and assassin blades point mostly down and a little forward; other
                // implements point mostly up.
                Vector3 restDir = line == Combat.Line.Melee || line == Combat.Line.Assassin
                    ? (-up * 0.88f + fwd * 0.45f).normalized : (up * 0.97f + fwd * 0.15f).normalized;
                var wq = transform.rotation;
                // A world rotation that turns the current tip direction onto the rest direction,
                // applied on top of the current rotation.
                var solved = Quaternion.FromToRotation(wq * tipLocal, restDir) * wq;
                transform.rotation = Quaternion.Slerp(wq, solved, w);
                // After rotating, the weapon is shifted so its recorded grip point sits back on
                // the hand.
                transform.position += hand.position - transform.TransformPoint(gripLocal);  // re-grip pinned
            }
        }
    }
}

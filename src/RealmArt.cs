using System;
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// The art bundle: models with their animation clips and textures, saved as assets so there is no
    /// runtime import. Entities look themselves up by key; anything without a model falls back to the
    /// procedural primitives, so a partial bundle never breaks the game.
    /// </summary>
    public class RealmArt : ScriptableObject
    {
        [Serializable]
        public class Entry
        {
            public string key;                 // "Hero", "RigEnemySlime", "Cinder", ...
            public GameObject model;
            public float yOffset;              // raise/lower to ground the feet
            public float yaw;                  // turn to face +Z
            public float scale = 1f;
            public Texture2D texture;          // applied to every material of the model
            public Color tint = Color.white;   // multiplied over the materials when not white
            public List<Texture2D> extraTextures = new List<Texture2D>();  // others, matched by material name
            public List<string> roles = new List<string>();       // signature roles this rig knows, parallel ...
            public List<AnimationClip> clips = new List<AnimationClip>();  // ... to these semantic clips
            public AnimationClip Clip(string role)
            {
                // Roles and clips are parallel lists; a role found past the end of clips would
                // throw.
                int i = roles.IndexOf(role);
                return i < 0 ? null : clips[i];
            }
        }

        public enum PropCollider { None, Box, Trunk }

        [Serializable]
        public class PropSet
        {
            public string key;            // "Oak", "Pine", "Willow", ...
            public PropCollider collider; // what it blocks: nothing, a full box, or a thin trunk
            public Texture2D texture;     // replaces every material of the model when set
            public Color tint = Color.white;
            public List<PropModel> models = new List<PropModel>();
        }

        [Serializable]
        public class PropModel
        {
            public GameObject model;
            public float yOffset, scale = 1f;
            public Vector3 size, center;  // measured from the mesh, so Prop can centre models and size
                                          // colliders without measuring an instance
        }

        public List<Entry> entries = new List<Entry>();
        public List<PropSet> props = new List<PropSet>();

        public static PropSet FindProp(string key)
        {
            var a = Library; if (a == null) return null;
            // Sets with no models are skipped, so a later set with the same key can still match.
            foreach (var p in a.props) if (p.key == key && p.models.Count > 0) return p;
            return null;
        }

        public static bool HasProp(string key) => FindProp(key) != null;

        public static Vector3 PropSize(string key, int variant = 0)
        {
            var p = FindProp(key);
            // Abs keeps a negative variant in range; an unknown key gives zero size.
            return p != null ? p.models[Mathf.Abs(variant) % p.models.Count].size : Vector3.zero;
        }

        /// <summary>
        /// A scenery model from the bundle, parented where asked. Variant -1 picks one model at random;
        /// any other number pins it. Colliders come from the set: nothing, a blocking box, or a trunk.
        /// </summary>
        public static GameObject Prop(string key, Transform parent, Vector3 pos, float yaw = 0f,
            float sizeMul = 1f, int variant = -1)
        {
            var set = FindProp(key);
            if (set == null) return null;
            // Any non-negative variant wraps by modulo, so it never falls out of range.
            var m = set.models[variant < 0 ? UnityEngine.Random.Range(0, set.models.Count) : variant % set.models.Count];
            var go = new GameObject(key);
            go.transform.SetParent(parent, false);
            go.transform.SetPositionAndRotation(pos, Quaternion.Euler(0f, yaw, 0f));
            go.isStatic = true;      // built once, never moved
            var mdl = UnityEngine.Object.Instantiate(m.model, go.transform, false);
            // With a model whose centre is measured at (0.5, ?, 0.2) and sizeMul 2, it moves to
            // (-1, yOffset*2, -0.4), putting the footprint centre on the origin.
            mdl.transform.localPosition = new Vector3(
                -m.center.x * sizeMul, m.yOffset * sizeMul, -m.center.z * sizeMul);   // base on, centred
            mdl.transform.localScale = m.model.transform.localScale * m.scale * sizeMul;
            // Colliders from the model are dropped so that only the set's own collider below
            // blocks movement.
            foreach (var c in mdl.GetComponentsInChildren<Collider>()) UnityEngine.Object.Destroy(c);
            foreach (var a in mdl.GetComponentsInChildren<Animator>()) UnityEngine.Object.Destroy(a);
            // The set's own texture or tint, applied to every slot of the model.
            if (set.texture != null || set.tint != Color.white)
                foreach (var r in mdl.GetComponentsInChildren<Renderer>())
                {
                    var mats = r.sharedMaterials;
                    for (int i = 0; i < mats.Length; i++) mats[i] = PropMaterial(mats[i], set);
                    r.sharedMaterials = mats;
                }
            var size = m.size * sizeMul;
            var center = m.center * sizeMul;
            switch (set.collider)
            {
                case PropCollider.Box:
                    var box = go.AddComponent<BoxCollider>();
                    // The box is 80% of the footprint so characters can brush past the edges, and
                    // it stays full height.
                    box.size = new Vector3(size.x * 0.8f, size.y, size.z * 0.8f);
                    box.center = new Vector3(0f, center.y, 0f);
                    break;
                case PropCollider.Trunk:
                    var c = go.AddComponent<BoxCollider>();
                    // A trunk is capped at 0.7 per unit of sizeMul and at half the narrower side;
                    // with size 4 by 2 at sizeMul 1 that gives min(0.7, 1) = 0.7.
                    float t = Mathf.Min(0.7f * sizeMul, Mathf.Min(size.x, size.z) * 0.5f);
                    c.size = new Vector3(t, size.y, t);
                    c.center = new Vector3(0f, size.y * 0.5f, 0f);
                    break;
            }
            return go;
        }

        /// <summary>A set's texture replaces the material outright; a tint gets a shared tinted copy,
        /// cached per source material and set.</summary>
        static Material PropMaterial(Material src, PropSet set)
        {
            if (set.texture != null) return Mats.Textured(set.texture);
            // No separator is put between name and key, so two pairs that join to the same text
            // share one cached copy.
            string tk = (src != null ? src.name : "null") + set.key;
            Material mat;
            // A cached material that has since been destroyed compares equal to null and is
            // rebuilt.
            if (TintCache.TryGetValue(tk, out mat) && mat != null) return mat;
            mat = new Material(src != null ? src : Mats.Solid(Color.white, 0f));
            mat.color = mat.color * set.tint;
            mat.enableInstancing = true;    // props are almost all plain MeshRenderers: batch the multiply
            TintCache[tk] = mat;
            return mat;
        }

        /// <summary>A prop model used as a figure: colliders removed, not static, turned by SculptYaw and
        /// driven by a ModelAnimator sized from the mesh.</summary>
        public static ModelAnimator BuildSculpt(string propKey, Transform parent, float sizeMul = 1f)
        {
            if (string.IsNullOrEmpty(propKey) || !HasProp(propKey)) return null;   // bundle ships no model under this key
            var go = Prop(propKey, parent, parent.position, 0f, sizeMul, 0);       // 0, not random: the figure must read the same every time
            go.name = "Model";
            go.isStatic = false;                                // posed every frame
            // Prop may have added a blocking collider from its set; a figure must not block
            // anything.
            foreach (var c in go.GetComponentsInChildren<Collider>()) UnityEngine.Object.Destroy(c);
            // Prop placed it at the parent's world position but with SetParent keeping local
            // values, so it is reset here to sit on the parent.
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.Euler(0f, SculptYaw, 0f);
            foreach (var r in go.GetComponentsInChildren<Renderer>()) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            var ma = go.AddComponent<ModelAnimator>();
            ma.InitSculpt(PropSize(propKey).y * sizeMul);       // measured from the mesh, not the hero's height
            return ma;
        }

        public static float SculptYaw = -90f;

        /// <summary>Townsfolk keys mapped to the rigged character they wear. Build falls through to the
        /// key itself when the mapped rig has no art.</summary>
        static readonly Dictionary<string, string> Townsfolk = new Dictionary<string, string>
        {
            { "TownMonk", "RigNpcMerchant" },
            { "TownCleric", "RigNpcElder" },
            { "TownRogue", "RigNpcDiver" },
            { "TownRanger", "RigNpcFalconer" },
            { "Rashida", "RigNpcElder" }, { "Salem", "RigNpcMerchant" },
        };

        static RealmArt instance;
        static bool loaded;
        static readonly Dictionary<string, Material> TintCache = new Dictionary<string, Material>();
        public static RealmArt Library
        {
            get
            {
                if (!loaded)
                {
                    loaded = true;
                    instance = Resources.Load<RealmArt>("RealmArt");
                }
                return instance;
            }
        }

        public static Entry Find(string key)
        {
            var lib = Library;
            if (lib == null) return null;
            foreach (var e in lib.entries)
                if (e.key == key && e.model != null) return e;
            return null;
        }

        /// <summary>Renderer.sharedMaterials replacements have to be tinted copies: never scribble on a
        /// material someone else's mesh also uses. Copies are cached per source material and key, so
        /// they are shared and batch.</summary>
        static Material Tinted(Material src, string key, Color tint)
        {
            // Outline materials are passed through unchanged so a tint never lightens the ink.
            if (IsOutline(src)) return src;     // a hull stays dark
            // The separator keeps the material name and key apart in the cache key.
            string tk = (src != null ? src.name : "null") + "|" + key;
            Material mat;
            if (TintCache.TryGetValue(tk, out mat) && mat != null) return mat;
            mat = new Material(src != null ? src : Mats.Solid(Color.white, 0f));
            mat.color = mat.color * tint;
            mat.enableInstancing = true;
            TintCache[tk] = mat;
            return mat;
        }

        /// <summary>Builds the model and tints every material of it with a single tint for this
        /// instance; untouched when white.</summary>
        public static ModelAnimator Build(string key, Transform parent, float extraScale, Color tint)
        {
            var ma = Build(key, parent, extraScale);
            if (ma == null || tint == Color.white) return ma;
            foreach (var r in ((Component)ma).GetComponentsInChildren<Renderer>())
            {
                var mats = r.sharedMaterials;
                // The hex colour is part of the key, so each distinct tint gets its own cached
                // copy and instances sharing one tint share materials.
                for (int i = 0; i < mats.Length; i++) mats[i] = Tinted(mats[i], key + ColorUtility.ToHtmlStringRGB(tint), tint);
                r.sharedMaterials = mats;
            }
            return ma;
        }

        /// <summary>Builds the rigged model under a parent (feet at its origin), or returns null if this key
        /// has no art yet (the procedural capsule takes over). extraScale multiplies the per-model fit
        /// scale.</summary>
        public static ModelAnimator Build(string key, Transform parent, float extraScale = 1f)
        {
            string rig;
            // A townsfolk key swaps to its rig only when that rig has art; otherwise the key
            // itself is looked up.
            if (key != null && Townsfolk.TryGetValue(key, out rig) && Find(rig) != null) key = rig;
            var entry = Find(key);
            if (entry == null) return null;
            var go = UnityEngine.Object.Instantiate(entry.model, parent, false);
            go.name = "Model";
            // The offset scales with extraScale so that feet stay grounded at any size.
            go.transform.localPosition = new Vector3(0f, entry.yOffset * extraScale, 0f);
            // The yaw is applied on top of the model's own import rotation, not in place of it.
            go.transform.localRotation = Quaternion.Euler(0f, entry.yaw, 0f) * entry.model.transform.localRotation;
            go.transform.localScale = entry.model.transform.localScale * entry.scale * extraScale;
            foreach (var c in go.GetComponentsInChildren<Collider>()) UnityEngine.Object.Destroy(c);
            BoneAlias.AddMixamo(go.transform, parent);
            if (entry.texture != null)
                foreach (var r in go.GetComponentsInChildren<Renderer>())
                {
                    var mats = r.sharedMaterials;
                    for (int i = 0; i < mats.Length; i++)
                    {
                        string matName = mats[i] != null ? mats[i].name : "";
                        var tex = entry.texture;
                        foreach (var extra in entry.extraTextures)
                            if (extra != null && matName.Length > 0 && extra.name.EndsWith(matName)) tex = extra;
                        mats[i] = Mats.Textured(tex);
                    }
                    r.sharedMaterials = mats;
                }
            // Tinting runs after texturing so it multiplies over the new textured materials.
            if (entry.tint != Color.white)
                foreach (var r in go.GetComponentsInChildren<Renderer>())
                {
                    var mats = r.sharedMaterials;
                    for (int i = 0; i < mats.Length; i++) mats[i] = Tinted(mats[i], entry.key, entry.tint);
                    r.sharedMaterials = mats;
                }
            foreach (var r in go.GetComponentsInChildren<Renderer>()) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            var animator = go.GetComponent<Animator>();
            if (animator == null) animator = go.AddComponent<Animator>();
            animator.applyRootMotion = false;
            // Keeps animating while off screen, so poses stay current when the model comes back
            // into view.
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            var ma = go.AddComponent<ModelAnimator>();
            ma.Init(entry, animator);
            return ma;
        }

        /// <summary>The shared outline pass in a dark ink colour; null when the shader is missing.</summary>
        public static Material OutlineMat
        {
            get
            {
                if (outline == null)
                {
                    var s = Shader.Find("Realm/Outline");
                    if (s != null)
                    {
                        outline = new Material(s) { enableInstancing = true };
                        outline.SetColor("_Color", new Color(0.07f, 0.055f, 0.05f));
                    }
                }
                return outline;
            }
        }
        static Material outline;

        public static bool IsOutline(Material m)
        {
            return m != null && m.shader != null && m.shader.name == "Realm/Outline";
        }

        /// <summary>Adds the outline pass as an extra material to every mesh renderer under root that does
        /// not have one yet. A width other than the default gets its own copy of the outline material.</summary>
        public static void AddOutline(GameObject root, float width = 0.0028f)
        {
            var shared = OutlineMat;
            if (shared == null || root == null) return;
            // An exact float compare; any other width creates a new, uncached material on every
            // call.
            if (width != 0.0028f)
            {
                shared = new Material(shared);
                shared.SetFloat("_Width", width);
            }
            foreach (var r in root.GetComponentsInChildren<Renderer>(true))
            {
                // Trail, line and particle renderers are left alone.
                if (!(r is MeshRenderer || r is SkinnedMeshRenderer)) continue;
                var mats = r.sharedMaterials;
                bool hasOutline = false;
                foreach (var m in mats) if (IsOutline(m)) hasOutline = true;
                // This skip makes repeat calls harmless: a renderer is outlined at most once.
                if (hasOutline) continue;
                var withOutline = new Material[mats.Length + 1];
                mats.CopyTo(withOutline, 0);
                // Appended last, so the outline draws as one extra pass over the mesh's final
                // submesh.
                withOutline[mats.Length] = shared;
                r.sharedMaterials = withOutline;
            }
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Detail shading for flat-coloured surfaces. Eligible Standard materials are swapped for a twin using the detail shader,
    /// which blends a paving texture and a rock texture over the original colour, normalised by each texture's mean brightness.
    /// Everything else is left alone, and toggling off restores the exact originals.
    /// </summary>
    public static class SurfaceDetail
    {
        static Shader shader;
        static readonly Dictionary<Material, Material> toDetail = new Dictionary<Material, Material>();   // original to its detail twin
        static readonly Dictionary<Material, Material> toPlain = new Dictionary<Material, Material>();    // twin back to original

        static float topMean = 0.5f, sideMean = 0.5f;

        public static bool On => RealmSettings.DetailTextures && RealmSettings.Quality > 0;

        static bool Init()
        {
            if (shader == null) shader = Resources.Load<Shader>("RealmDetail");
            if (shader == null || !shader.isSupported) return false;
            // 0.5 marks not yet measured; a texture whose mean really is 0.5 gets measured again
            // on every call.
            if (topMean == 0.5f)
            {
                topMean = Mean(ProcTex.PavingAlbedo); sideMean = Mean(ProcTex.RockAlbedo);
            }
            return true;
        }

        static float Mean(Texture2D t)
        {
            // Reads the smallest mip, which holds the average colour in very few pixels; Rec. 601
            // luma weights, floored at 0.05 so a black texture cannot divide to infinity.
            // Unreadable textures fall back to 0.5.
            try { var px = t.GetPixels(t.mipmapCount - 1); float s = 0; foreach (var q in px) s += q.r * 0.3f + q.g * 0.59f + q.b * 0.11f; return Mathf.Max(0.05f, s / px.Length); }
            catch { return 0.5f; }
        }

        public static void ApplyAll()
        {
            if (!Init()) return;
            bool on = On;
            int n = 0;
            foreach (var r in Object.FindObjectsByType<MeshRenderer>())
            {
                if (r.GetComponent<TextMesh>() != null) continue;   // text meshes keep their own shaders
                var mats = r.sharedMaterials; bool dirty = false;
                for (int i = 0; i < mats.Length; i++)
                {
                    var m = mats[i]; if (m == null) continue;
                    // Switching off only reverts materials found in toPlain; anything this class
                    // never swapped is left as it is.
                    Material src = on ? Detail(m) : (toPlain.TryGetValue(m, out var p) ? p : m);
                    // Unchanged slots are skipped, so renderers are only reassigned, and counted,
                    // when a material actually changed.
                    if (src == m) continue;
                    mats[i] = src; dirty = true;
                }
                if (dirty) { r.sharedMaterials = mats; n++; }
            }
            Debug.Log($"[Realm] detailed textures {(on ? "on" : "off")}: {n} meshes changed");
        }

        static Material Detail(Material m)
        {
            // Guards against a twin being twinned again when ApplyAll runs twice while on.
            if (toPlain.ContainsKey(m)) return m;   // already the twin
            if (toDetail.TryGetValue(m, out var d)) return d;
            d = Eligible(m) ? Make(m) : m;
            // Ineligible materials map to themselves, so Eligible is checked only once per
            // material.
            toDetail[m] = d;                        // a result cache even when it is the original
            if (d != m) toPlain[d] = m;
            return d;
        }

        // Only opaque Standard materials qualify; normal-mapped or large-textured ones already have detail of their own, and
        // strongly emissive surfaces are left as they are.
        static bool Eligible(Material m)
            => m.shader != null && m.shader.name == "Standard"
               && m.renderQueue <= 2450
               && !m.IsKeywordEnabled("_NORMALMAP")
               && (m.mainTexture == null || (m.mainTexture.width <= 512 && m.mainTexture.height <= 512))
               && !(m.IsKeywordEnabled("_EMISSION") && m.HasProperty("_EmissionColor") && m.GetColor("_EmissionColor").maxColorComponent > 0.25f);

        static Material Make(Material m)
        {
            var d = new Material(shader) { name = m.name + " (detail)" };
            d.enableInstancing = true;
            // Defaults to white when the original has no _Color, leaving any texture unchanged by
            // the tint.
            d.color = m.HasProperty("_Color") ? m.color : Color.white;
            if (m.mainTexture != null) { d.mainTexture = m.mainTexture; d.mainTextureScale = m.mainTextureScale; d.mainTextureOffset = m.mainTextureOffset; }
            d.SetTexture("_TopTex", ProcTex.PavingAlbedo); d.SetTexture("_SideTex", ProcTex.RockAlbedo); d.SetFloat("_TopMean", topMean); d.SetFloat("_SideMean", sideMean);
            Color.RGBToHSV(d.color, out var hue, out var sat, out var val);
            // Hue is 0 to 1, so 0.2 to 0.45 spans roughly yellow-green to green; the saturation
            // floor keeps greyish tones out.
            bool green = hue > 0.2f && hue < 0.45f && sat > 0.25f;
            // Greens and very dark or very bright colours take a lighter touch.
            d.SetFloat("_Strength", green ? 0.3f : val < 0.15f || val > 0.95f ? 0.35f : 0.55f);
            d.SetFloat("_Scale", 2.5f);
            if (m.HasProperty("_Glossiness")) d.SetFloat("_Glossiness", m.GetFloat("_Glossiness"));
            if (m.HasProperty("_Metallic")) d.SetFloat("_Metallic", m.GetFloat("_Metallic"));
            if (m.IsKeywordEnabled("_EMISSION") && m.HasProperty("_EmissionColor")) d.SetColor("_EmissionColor", m.GetColor("_EmissionColor"));
            return d;
        }
    }
}

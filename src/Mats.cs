using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Realm
{
    /// <summary>
    /// Shared materials and primitives, built from the project's template materials where they exist
    /// </summary>
    public static class Mats
    {
        static readonly Dictionary<string, Material> Cache = new Dictionary<string, Material>();
        static readonly Dictionary<string, Material> Templates = new Dictionary<string, Material>();

        /// <summary>
        /// A copy of the project's own template material first; without one, the pipeline's Lit shader stands in for Standard,
        /// and otherwise the named fallback shader is used
        /// </summary>
        static Material Template(string resource, string fallbackShader)
        {
            // The lookup result is cached even when it is null, so a missing template is looked
            // for only once; every caller still gets a fresh copy it may change freely.
            if (!Templates.TryGetValue(resource, out var t)) Templates[resource] = t = Resources.Load<Material>(resource);
            if (t != null) return new Material(t);
            // The Lit shader is swapped in only when a scriptable pipeline is active and the
            // caller asked for Standard; under the built-in pipeline, and for any other fallback,
            // the named shader is found as given.
            var s = GraphicsSettings.currentRenderPipeline != null && fallbackShader == "Standard" ? Shader.Find("Universal Render Pipeline/Lit") : null;
            return new Material(s ?? Shader.Find(fallbackShader));
        }

        public static Material Solid(Color c, float emission = 0f)
        {
            // The key is built from the colour's and the emission's text forms, so two colours
            // that print the same share one material.
            string key = $"s{c}{emission}";
            // A cached entry that Unity has since destroyed compares equal to null, and is rebuilt
            // here rather than handed back.
            if (Cache.TryGetValue(key, out var m) && m != null) return m;
            m = Template(emission > 0 ? "RealmLitEmissive" : "RealmLit", "Standard");
            m.color = c;
            // Both smoothness names are set because the built-in Standard shader reads _Glossiness
            // and the pipeline's Lit shader reads _Smoothness.
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", 0.15f);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", 0.15f);

            if (emission > 0)
            {
                m.EnableKeyword("_EMISSION");
                // The emission colour scales with the tint, so an emission of 2 on mid grey (0.5)
                // glows at 1.0 in each channel.
                m.SetColor("_EmissionColor", c * emission);
            }
            Cache[key] = m;
            return m;
        }

        /// <summary>
        /// A tinted copy for one object, so recolouring it for a banner, a confirm prompt or a scry pillar cannot repaint every other object
        /// that happens to share its material
        /// </summary>
        public static Material Surface(Texture2D albedo, Texture2D normal, Vector2 tiling, Color tint, float smoothness = 0.12f, float bump = 1f)
        {
            // Nothing here is cached, so every call makes a material of its own; recolouring one
            // object never reaches another.
            var m = Template("RealmLitNormal", "Standard");
            m.color = tint;
            m.mainTexture = albedo;
            m.mainTextureScale = tiling;
            if (m.HasProperty("_BumpMap"))
            {
                m.SetTexture("_BumpMap", normal);
                m.SetTextureScale("_BumpMap", tiling);
                m.SetFloat("_BumpScale", bump);
                m.EnableKeyword("_NORMALMAP");
            }
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smoothness);
            // Instancing lets objects that share this material draw in fewer batches.
            m.enableInstancing = true;
            return m;
        }

        /// <summary>
        /// The procedural lit windows as a surface they belong to: their own texture and emission map rather than the checker in the tint
        /// </summary>
        public static Material Facade(Vector2 tiling, Color tint, float glow = 1.4f)
        {
            var m = Template("RealmLitEmissive", "Standard");
            m.color = tint;
            m.mainTexture = ProcTex.FacadeAlbedo;
            m.mainTextureScale = tiling;
            // The glow map is used only when the material has a slot for it; without one the
            // facade is drawn with its albedo alone.
            if (m.HasProperty("_EmissionMap"))
            {
                m.EnableKeyword("_EMISSION");
                m.SetTexture("_EmissionMap", ProcTex.FacadeEmission);
                m.SetColor("_EmissionColor", Color.white * glow);
            }
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", 0.6f);
            m.enableInstancing = true;
            return m;
        }

        /// <summary>
        /// A primitive wearing a shared surface material rather than one of the flat tinted ones; its collider stays only when asked for
        /// </summary>
        public static GameObject Surface(PrimitiveType type, Transform parent, Vector3 pos, Vector3 scale, Material mat, bool keepCollider = false)
        {
            // The primitive is first made with the cached white material, and that is then
            // replaced with the given one.
            var go = Prim(type, parent, pos, scale, Color.white, keepCollider: keepCollider);
            go.GetComponent<Renderer>().sharedMaterial = mat;
            return go;
        }

        public static Material Textured(Texture2D tex)
        {
            // The key is the texture's name alone, so two different textures with the same name
            // share the first one's material.
            string key = "t" + tex.name;
            if (Cache.TryGetValue(key, out var m) && m != null) return m;
            m = Template("RealmLit", "Standard");
            m.color = Color.white;
            m.mainTexture = tex;
            Cache[key] = m;
            return m;
        }

        public static Material Fx(Color c)
        {
            // Fx materials are never cached, so each effect may change its own colour or fade
            // without touching any other.
            var m = Template("RealmFx", "Sprites/Default");
            m.color = c;
            return m;
        }

        public static GameObject Prim(PrimitiveType type, Transform parent, Vector3 localPos, Vector3 scale, Color color, float glow = 0f, bool keepCollider = false)
        {
            var go = GameObject.CreatePrimitive(type);
            // Destroy takes effect only at the end of the frame, so physics queries made in the
            // same frame can still hit this collider.
            if (!keepCollider) Object.Destroy(go.GetComponent<Collider>());
            // Passing false keeps the given position and scale local to the parent rather than to
            // the world.
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = scale;
            go.GetComponent<Renderer>().sharedMaterial = Solid(color, glow);
            return go;
        }
    }

    public static class MeshGen
    {
        /// <summary>
        /// A parametric surface, sampled on a grid; skip filters triangles out, for a mountain's ridge
        /// between inward folds
        /// </summary>
        public static Mesh Patch(System.Func<float, float, Vector3> f, int nu, int nv, bool doubleSided = true,
                                 System.Func<float, float, bool> skip = null)
        {
            var vs = new List<Vector3>();
            var uv = new List<Vector2>();
            var tris = new List<int>();
            // The grid holds (nu+1) × (nv+1) vertices, laid out row by row; with nu = 24 and nv =
            // 4 that is 125.
            for (int j = 0; j <= nv; j++)
                for (int i = 0; i <= nu; i++)
                {
                    vs.Add(f(i / (float)nu, j / (float)nv));
                    uv.Add(new Vector2(i / (float)nu, j / (float)nv));
                }
            int row = nu + 1;
            for (int j = 0; j < nv; j++)
                for (int i = 0; i < nu; i++)
                {
                    // The skip test is made at the middle of the cell, so a whole quad is dropped
                    // or kept, never half of one.
                    if (skip != null && skip((i + 0.5f) / nu, (j + 0.5f) / nv)) continue;
                    int a = j * row + i, b = a + 1, c = a + row, d = c + 1;
                    // Both triangles take the same winding, which sets the side the front faces.
                    tris.Add(a); tris.Add(c); tris.Add(b);
                    tris.Add(b); tris.Add(c); tris.Add(d);
                }
            if (doubleSided)
            {
                int n = vs.Count, t = tris.Count;
                // The back side gets copied vertices of its own rather than shared ones, so that
                // RecalculateNormals gives each side its own facing normals.
                for (int i = 0; i < n; i++) { vs.Add(vs[i]); uv.Add(uv[i]); }
                // Swapping the second and third index flips the winding for the back copy.
                for (int i = 0; i < t; i += 3) { tris.Add(tris[i] + n); tris.Add(tris[i + 2] + n); tris.Add(tris[i + 1] + n); }
            }
            var m = new Mesh { name = "Patch" };
            // Over 65000 vertices a mesh needs 32-bit indices, because the default 16-bit format
            // stops at 65535.
            if (vs.Count > 65000) m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            m.SetVertices(vs);
            m.SetUVs(0, uv);
            m.SetTriangles(tris, 0);
            // Normals come before tangents, since the tangents are worked out from the normals and
            // UVs.
            m.RecalculateNormals();
            m.RecalculateTangents();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Latitude and longitude to a point on an ellipsoid, for the star's corona
        /// </summary>
        public static Vector3 Ell(float a, float e, Vector3 radii)
            => new Vector3(Mathf.Sin(a * Mathf.Deg2Rad) * Mathf.Cos(e * Mathf.Deg2Rad) * radii.x,
                           Mathf.Sin(e * Mathf.Deg2Rad) * radii.y,
                           Mathf.Cos(a * Mathf.Deg2Rad) * Mathf.Cos(e * Mathf.Deg2Rad) * radii.z);

        /// <summary>
        /// A cone, open at its foot, one seam from apex to edge so the tangents run around it
        /// </summary>
        public static Mesh Cone(float height, float radius, int seg = 16)
            => Patch((u, v) => { float a = u * Mathf.PI * 2, r = radius * (1f - v); return new Vector3(Mathf.Sin(a) * r, v * height, Mathf.Cos(a) * r); }, seg, 4, false);

        /// <summary>
        /// A fin along an arc around a body at a radius, leaning and bowing outward
        /// </summary>
        public static Mesh Fin(float radius, float fromDeg, float toDeg, float height, float thickness)
            => Patch((u, v) =>
            {
                float a = Mathf.Lerp(fromDeg, toDeg, u) * Mathf.Deg2Rad;
                // The bulge is 0 at both ends of the arc and 1 at its middle.
                float sh = Mathf.Sin(u * Mathf.PI);
                float side = (v * 2 - 1) * thickness * (0.3f + 0.7f * sh);
                // The height falls off toward both faces: at the middle of the thickness (v = 0.5)
                // it is full, and at either face it is 40% less.
                float rr = radius + height * sh * (1f - Mathf.Abs(v * 2 - 1) * 0.6f);
                return new Vector3(side, Mathf.Sin(a) * rr, Mathf.Cos(a) * rr);
            }, 24, 4);
    }
}

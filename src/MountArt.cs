/*
 * Builds grayscale coat textures procedurally, wraps them in coat materials, and builds the extra
 * parts some mounts wear: a saddle, a camel hump, horns and a whole falcon. Each texture comes
 * from Make sampling a per-pixel function built on Hash and Noise; it is made on first use, kept
 * in a static field and shared by every material that uses it afterwards. Coat is the one place
 * that makes coat materials, and CoatFor, LeatherMat, Dress, Saddle and Falcon all go through it.
 * Sheet and Tube build meshes from vertex grids, and Obj and Smooth place those meshes or Unity
 * primitives under a parent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Procedural textures for mount coats. A texture changes shape; a flat color doesn't.
    /// </summary>
    public static class MountArt
    {
        /// <summary>
        /// Coat uses Feathers and Scales to pick their own textures and gives Fur to any other
        /// value.
        /// </summary>
        public enum Pattern
        {
            Fur, // soft coarse hairs
            Scales, // overlapping plates
            Feathers, // barbed, overlapping vanes
        }

        /// <summary>
        /// Each field stays null until its property is first read, so each texture is built at most
        /// once per run and then shared.
        /// </summary>
        private static Texture2D fur, scales, feathers, leather;
        /// <summary>
        /// Filled by the first Coat call that finds the shader; while the lookup fails it stays
        /// null and every later call tries again.
        /// </summary>
        private static Shader shader;

        /// <summary>
        /// Hashes a lattice point to a value in [0,1]. The products wrap around on overflow, and
        /// masking to 16 bits keeps the result non-negative even when h is negative.
        /// </summary>
        private static float Hash(int x, int y)
        {
            int n = x * 374761393 + y * 668265263;
            int h = (n ^ (n >> 13)) * 1274126177;
            return ((h ^ (h >> 16)) & 0xffff) / 65535f;
        }

        /// <summary>Tileable value noise.</summary>
        private static float Noise(float x, float y, int px, int py)
        {
            // Wraps a lattice coordinate into [0,px) even when it is negative; with px = 10, v =
            // -1 gives -1 % 10 = -1, then +10 = 9, then 9 % 10 = 9. A period of zero would divide
            // by zero.
            int Wx(int v) =>
                ((v % px) + px) % px;
            int Wy(int v) =>
                ((v % py) + py) % py;
            int x0 = Mathf.FloorToInt(x);
            int y0 = Mathf.FloorToInt(y);
            float fx = x - x0;
            float fy = y - y0;
            // Applies the smoothstep 3t²−2t³ to the fractions, so the blend has zero slope at
            // lattice points and cell edges show no creases; 0.5 stays 0.5 and 0.25 becomes 0.156.
            fx = fx * fx * (3 - 2 * fx);
            fy = fy * fy * (3 - 2 * fy);
            // The four corners are hashed at wrapped coordinates, so cell px−1 blends into cell 0
            // and the noise repeats every px by py cells.
            float a = Hash(Wx(x0), Wy(y0));
            float b = Hash(Wx(x0 + 1), Wy(y0));
            float c = Hash(Wx(x0), Wy(y0 + 1));
            float d = Hash(Wx(x0 + 1), Wy(y0 + 1));
            // A bilinear blend never leaves the range of its four corners, so the result stays in
            // [0,1].
            return Mathf.Lerp(Mathf.Lerp(a, b, fx), Mathf.Lerp(c, d, fx), fy);
        }

        /// <summary>
        /// Calls f once per pixel with u = x/size, which runs from 0 up to (size−1)/size and never
        /// reaches 1. If f repeats with period 1, as the noise terms do when their frequency equals
        /// their period, the texture tiles with no seam under Repeat wrapping.
        /// </summary>
        private static Texture2D Make(string name, Func<float, float, float> f, int size = 256)
        {
            var t = new Texture2D(size, size, TextureFormat.RGBA32, true)
            {
                name = name,
                wrapMode = TextureWrapMode.Repeat,
                filterMode = FilterMode.Trilinear,
                anisoLevel = 4,
            };
            var px = new Color[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // Clamps the value to [0,1] and writes it as opaque gray, row by row from y =
                    // 0, which is the order SetPixels expects.
                    float v = Mathf.Clamp01(f(x / (float)size, y / (float)size));
                    px[y * size + x] = new Color(v, v, v, 1);
                }
            t.SetPixels(px);
            // The texture was created with a mip chain, so Apply(true) rebuilds the mips from the
            // new pixels; trilinear filtering reads them.
            t.Apply(true);
            return t;
        }

        /// <summary>
        /// Noise stretched to 96 cells across u but only 10 along v gives streaks that run along v.
        /// The sum lies between 0.72−0.06−0.10 = 0.56 and 0.72+0.22+0.06 = 1.0.
        /// </summary>
        private static Texture2D Fur =>
            fur != null ? fur : (fur = Make(
                "Fur",
                (u, v) =>
                {
                    // long soft strokes plus a finer mottle
                    return 0.72f
                        + 0.22f * Noise(u * 96, v * 10, 96, 10)
                        + 0.12f * (Noise(u * 12, v * 6, 12, 6) - 0.5f)
                        - 0.10f * Noise(u * 160, v * 24, 160, 24);
                }
            ));

        private static Texture2D Scales =>
            scales != null ? scales : (scales = Make(
                "Scales",
                (u, v) =>
                {
                    // overlapping plates offset like fish scales
                    float uu = u * 14f;
                    float vv = v * 14f;
                    int row = Mathf.FloorToInt(vv);
                    // Odd rows shift half a cell. With 14 rows, an even count, the odd/even
                    // alternation carries on across the v seam.
                    float offs = (row & 1) * 0.5f;
                    float fu = uu + offs;
                    // cu is the distance from the cell's centre across the row, in [−0.5,0.5).
                    float cu = fu - Mathf.Floor(fu) - 0.5f;
                    // The plate centre sits 0.35 up its row, so cv runs from −0.35 to 0.65.
                    float cv = vv - row - 0.35f;
                    // Weighting cu² by 1.4 makes each plate narrower than it is tall.
                    float d = Mathf.Sqrt(cu * cu * 1.4f + cv * cv);
                    // The plate fades to zero once d reaches 0.625. At the centre plate = 1, so the
                    // value is about 0.95 plus a little noise.
                    float plate = Mathf.Clamp01(1f - d * 1.6f);
                    // Raising plate to the 0.6 power widens the bright middle. Where plate is 0
                    // only 0.45 plus noise is left, which gives the dark gaps. Example: cu = 0, cv
                    // = 0.3 gives d = 0.3, plate = 0.52, 0.52^0.6 ≈ 0.68, value ≈ 0.79 plus noise.
                    return 0.45f + 0.5f * Mathf.Pow(plate, 0.6f) + 0.06f * Noise(u * 64, v * 64, 64, 64);
                }
            ));

        private static Texture2D Feathers =>
            feathers != null ? feathers : (feathers = Make(
                "Feathers",
                (u, v) =>
                {
                    // pointed vanes overlapping upward, with a rachis shading each
                    float vv = v * 10f;
                    // There are 10 rows and 8 columns per tile, with odd rows shifted half a
                    // column. The even row count keeps the shift pattern unbroken across the v
                    // seam.
                    int row = Mathf.FloorToInt(vv);
                    float fu = u * 8f + (row & 1) * 0.5f;
                    float cu = fu - Mathf.Floor(fu) - 0.5f;
                    float cv = vv - row;
                    // the tip narrows toward the top of each row
                    float tip = 0.75f - cu * cu * 1.6f;
                    // Above the outline the next row's vane shows through at 0.55 brightness.
                    float inVane = cv < tip ? 1f : 0.55f;
                    // barbs spaced along the vane
                    float barb = Mathf.Abs(Mathf.Sin((cv - tip) * Mathf.PI * 2.2f)) < 0.25f ? 0.7f : 1f;
                    // Stripes on a diagonal coordinate modulate brightness between 0.8 and 1.0.
                    float quill = 0.9f + 0.1f * Mathf.Sin((cu * 40f + cv * 6f) * Mathf.PI);
                    // The result runs from about 0.85·0.55·0.7·0.8 ≈ 0.26 up to 0.85. Example: cu
                    // = 0, cv = 0.5 gives tip 0.75, inVane 1, |sin(−0.55π)| ≈ 0.99 so barb = 1,
                    // and quill = 0.9, for 0.765.
                    return 0.85f * inVane * barb * quill;
                }
            ));

        /// <summary>
        /// Cubing the second noise keeps the pits sparse: n = 0.5 subtracts only 0.015, while n = 1
        /// subtracts 0.12. Values stay within about 0.66–0.94.
        /// </summary>
        private static Texture2D Leather =>
            leather != null ? leather : (leather = Make(
                "Leather",
                (u, v) =>
                {
                    // pebbled grain for sewn leather (saddles and tack)
                    return 0.78f + 0.16f * Noise(u * 48, v * 48, 48, 48) - 0.12f * Mathf.Pow(Noise(u * 20, v * 20, 20, 20), 3f);
                }
            ));

        /// <summary>
        /// Each call returns a new Material. If the shader can't be found, the result is
        /// Mats.Solid(c), which ignores every argument except c.
        /// </summary>
        public static Material Coat(
            Color c,
            Pattern p,
            float scale,
            float strength,
            Color belly,
            Color legs,
            float legHeight,
            Color sheen,
            float gloss,
            float metallic = 0f,
            Color emission = default
        )
        {
            if (shader == null)
                shader = Resources.Load<Shader>("RealmFur") ?? Shader.Find("Realm/Fur");
            if (shader == null)
                return Mats.Solid(c); // still usable, just flat

            var m = new Material(shader) { name = "Coat" };
            // Clamps the base colour per channel and forces its alpha to 1. Belly, leg, sheen and
            // emission colours are passed through unclamped, alpha included.
            m.SetColor("_Color", new Color(Mathf.Clamp01(c.r), Mathf.Clamp01(c.g), Mathf.Clamp01(c.b), 1));
            m.SetTexture(
                "_MainTex",
                p == Pattern.Feathers ? Feathers
                : p == Pattern.Scales ? Scales
                : Fur
            );
            m.SetFloat("_Scale", scale);
            m.SetFloat("_Strength", strength);
            m.SetColor("_BellyColor", belly);
            m.SetColor("_LegColor", legs);
            m.SetFloat("_LegHeight", legHeight);
            m.SetColor("_Sheen", sheen);
            m.SetFloat("_Glossiness", gloss);
            m.SetFloat("_Metallic", metallic);
            m.SetColor("_EmissionColor", emission);
            return m;
        }

        /// <summary>A material for stitched leather (saddles, tack): a soft sheen over a pebbled grain.</summary>
        private static Material LeatherMat(Color c, float gloss = 0.4f)
        {
            // A Fur coat with clear belly and leg colours and zero leg height, so only the base
            // colour, a warm faint sheen and gloss apply. The Fur texture is then replaced with
            // the leather grain.
            var m = Coat(c, Pattern.Fur, 4f, 0.5f, Color.clear, Color.clear, 0, new Color(1f, 0.9f, 0.7f, 0.15f), gloss);
            // Coat may have returned the flat fallback material, so the property is checked before
            // the grain texture is set.
            if (m.HasProperty("_MainTex"))
                m.SetTexture("_MainTex", Leather);
            return m;
        }

        /// <summary>
        /// Tints the ProcTex metal albedo and normal maps with c through Mats.Surface.
        /// </summary>
        private static Material Metal(Color c) =>
            Mats.Surface(ProcTex.MetalAlbedo, ProcTex.MetalNormal, new Vector2(2, 2), c, 0.75f, 0.6f);

        /// <summary>The coat a mount should wear, from its definition.</summary>
        public static Material CoatFor(MountDef m)
        {
            // Emission applies only when the glow alpha is positive, at 8% of the glow colour.
            // Multiplying a Color scales alpha too: a glow of (1,0.5,0,1) gives
            // (0.08,0.04,0,0.08). Otherwise emission is all zeros.
            var emc = m.glow.a > 0 ? new Color(m.glow.r, m.glow.g, m.glow.b) * 0.08f : default;
            return Coat(
                m.coat,
                m.pattern,
                m.pattern == Pattern.Fur ? 3.2f : 2.2f,
                m.pattern == Pattern.Fur ? 0.5f : 0.6f,
                m.belly,
                m.legs,
                m.legHeight,
                m.sheen,
                m.gloss,
                m.metallic,
                emc
            );
        }

        /// <summary>Replaces every coloured coat on a model with the mount's coat, keeping the eyes.</summary>
        public static void Dress(Transform model, MountDef m)
        {
            // One coat material is built per call and shared by every slot it replaces. The dark
            // material is built only when the first dark slot is found, and at most once.
            var coat = CoatFor(m);
            Material dark = null;
            foreach (var r in model.GetComponentsInChildren<Renderer>())
            {
                // Particle renderers keep their own materials.
                if (r is ParticleSystemRenderer)
                    continue;
                // The array is edited in place and assigned back at the end of the loop; edits
                // reach the renderer only through that assignment.
                var mats = r.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    var o = mats[i];
                    if (o == null)
                        continue;
                    // The name check ignores case, so any material whose name contains "eye" keeps
                    // its look.
                    if (o.name.ToLowerInvariant().Contains("eye"))
                        continue; // keep the gaze
                    // A material without _Color counts as white, so it is never treated as dark.
                    var col = o.HasProperty("_Color") ? o.color : Color.white;
                    // Weighted luminance; a colour of (0.05,0.05,0.05) gives 0.05, under the 0.08
                    // limit, so with keepDark set it gets the dark coat.
                    float lum = col.r * 0.3f + col.g * 0.59f + col.b * 0.11f;
                    if (m.keepDark && lum < 0.08f)
                    {
                        if (dark == null)
                        {
                            // Uses the leg colour when its alpha is positive, otherwise the coat
                            // at a quarter brightness. The next step rebuilds the colour from RGB,
                            // which drops the alpha either way.
                            var lg = m.legs.a > 0 ? m.legs : m.coat * 0.25f;
                            dark = Coat(
                                new Color(lg.r, lg.g, lg.b),
                                Pattern.Fur,
                                5f,
                                0.6f,
                                Color.clear,
                                Color.clear,
                                0,
                                m.sheen,
                                Mathf.Max(0.4f, m.gloss)
                            );
                        }
                        mats[i] = dark;
                    }
                    else
                        mats[i] = coat;
                }
                r.sharedMaterials = mats;
                // Shadows are switched on for every renderer that was dressed, whatever it had
                // before.
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            }
        }

        private static Transform Find(Transform under, string name)
        {
            // Searches the root and all descendants, inactive ones included, and returns the first
            // match, or null if none matches.
            foreach (var t in under.GetComponentsInChildren<Transform>(true))
                if (t.name == name)
                    return t;
            return null;
        }

        /// <summary>
        /// A thin sheet over a u,v grid: every primitive parts at its seam, this does not.
        /// `trim(u, v)` marks parts drawn in the trim colour.
        /// </summary>
        private static Mesh Sheet(
            string name,
            int nu,
            int nv,
            Func<float, float, Vector3> f,
            Func<float, float, bool> trim = null
        )
        {
            // Lays out (nu+1)×(nv+1) vertices row by row with i fastest, calling f at u,v from 0
            // to 1 inclusive. Neighbouring cells share their edge vertices, so normals blend
            // smoothly across the sheet.
            var v = new List<Vector3>();
            var a = new List<int>();
            var b = new List<int>();
            for (int j = 0; j <= nv; j++)
                for (int i = 0; i <= nu; i++)
                    v.Add(f(i / (float)nu, j / (float)nv));
            for (int j = 0; j < nv; j++)
                for (int i = 0; i < nu; i++)
                {
                    // p is a cell's lower-left vertex, q the one to its right, r the one a row
                    // above, and s the diagonal corner.
                    int p = j * (nu + 1) + i;
                    int q = p + 1;
                    int r = p + nu + 1;
                    int s = r + 1;
                    // The trim test runs at each cell's centre; cells that pass go to submesh 1,
                    // all others to submesh 0. With no trim function, submesh 1 stays empty.
                    var tris = trim != null && trim((i + 0.5f) / nu, (j + 0.5f) / nv) ? b : a;
                    tris.Add(p);
                    tris.Add(r);
                    tris.Add(q);
                    tris.Add(q);
                    tris.Add(r);
                    tris.Add(s);
                }
            // back faces too, so the sheet shows from both sides
            int n = v.Count;
            // The vertices are duplicated so RecalculateNormals gives the back faces their own,
            // opposite normals instead of averaging each pair to zero.
            for (int i = 0; i < n; i++)
                v.Add(v[i]);
            foreach (var set in new[] { a, b })
            {
                // The count is taken before appending, so the loop mirrors only front triangles.
                // Swapping each triangle's second and third index reverses its winding.
                int half = set.Count;
                for (int i = 0; i < half; i += 3)
                {
                    set.Add(set[i] + n);
                    set.Add(set[i + 2] + n);
                    set.Add(set[i + 1] + n);
                }
            }
            var mesh = new Mesh
            {
                name = name,
                subMeshCount = 2,
            };
            // Example: the 24×16 blanket has 25·17 = 425 vertices, doubled to 850, and 384 cells,
            // giving 768 front and 768 back triangles.
            mesh.SetVertices(v);
            mesh.SetTriangles(a, 0);
            mesh.SetTriangles(b, 1);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// A single tapered tube: horn, beak, talon. One shell, no sphere constrictions.
        /// `curve` bows it back; `rings` adds soft ribs (a goat's); `r0`/`r1` taper.
        /// </summary>
        public static Mesh Tube(float length, float r0, float r1, float curve, int rings = 0, int seg = 16, int sides = 12)
        {
            var v = new List<Vector3>();
            var t = new List<int>();
            for (int i = 0; i <= seg; i++)
            {
                float u = i / (float)seg;
                // The radius tapers linearly from r0 at the base to r1 at the tip.
                float r = Mathf.Lerp(r0, r1, u);
                if (rings > 0)
                    r *= 1f + 0.12f * Mathf.Max(0, Mathf.Sin(u * rings * Mathf.PI * 2)) * (1 - u);
                // The axis climbs along y and bows toward −z as u², reaching −curve at the tip.
                var centre = new Vector3(0, u * length, -curve * u * u);
                for (int j = 0; j <= sides; j++)
                {
                    float a = j * Mathf.PI * 2 / sides;
                    v.Add(centre + new Vector3(Mathf.Cos(a) * r, 0, Mathf.Sin(a) * r));
                }
            }
            // Each ring holds sides+1 vertices; the last one repeats the first at angle 2π, so the
            // stride between rings is sides+1.
            int ring = sides + 1;
            for (int i = 0; i < seg; i++)
                for (int j = 0; j < sides; j++)
                {
                    int q = i * ring + j;
                    t.Add(q);
                    t.Add(q + ring);
                    t.Add(q + 1);
                    t.Add(q + 1);
                    t.Add(q + ring);
                    t.Add(q + ring + 1);
                }
            var mesh = new Mesh { name = "Tube" };
            mesh.SetVertices(v);
            mesh.SetTriangles(t, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        private static GameObject Obj(string name, Transform parent, Mesh mesh, params Material[] mats)
        {
            var g = new GameObject(name);
            // The last argument is false, so the new object keeps its zero local pose under the
            // parent. Material order follows submesh index.
            g.transform.SetParent(parent, false);
            g.AddComponent<MeshFilter>().sharedMesh = mesh;
            g.AddComponent<MeshRenderer>().sharedMaterials = mats;
            return g;
        }

        private static GameObject Smooth(
            PrimitiveType t,
            Transform parent,
            Vector3 pos,
            Vector3 scale,
            Material m,
            Vector3 euler = default
        )
        {
            var g = GameObject.CreatePrimitive(t);
            // The collider is removed with Destroy, which takes effect at the end of the frame.
            UnityEngine.Object.Destroy(g.GetComponent<Collider>());
            g.transform.SetParent(parent, false);
            g.transform.localPosition = pos;
            g.transform.localScale = scale;
            g.transform.localRotation = Quaternion.Euler(euler);
            g.GetComponent<Renderer>().sharedMaterial = m;
            return g;
        }

        /// <summary>A real saddle: a leather tree with a horn and cantle, and a trimmed blanket under it.</summary>
        public static Transform Saddle(Transform parent, Vector3 at, float halfWidth, Color leatherCol, Color blanketCol, Color trimCol)
        {
            var t = new GameObject("Saddle").transform;
            t.SetParent(parent, false);
            t.localPosition = at;
            var leather = LeatherMat(leatherCol, 0.45f);
            var leatherDark = LeatherMat(leatherCol * 0.55f, 0.35f);
            // The blanket reuses the fur coat with a finer tiling and a weaker strength.
            var blanket = Coat(blanketCol, Pattern.Fur, 9f, 0.35f, Color.clear, Color.clear, 0, new Color(1, 0.9f, 0.7f, 0.2f), 0.2f);
            var metal = Metal(trimCol);

            // the blanket spreads for the whole width
            float bw = halfWidth * 1.25f;
            float bl = 0.50f;
            var blanketMesh = Sheet(
                "Blanket",
                24,
                16,
                (u, v) =>
                {
                    // a spans ±1.35 rad, so at the edge x = sin(1.35)·bw ≈ 0.98bw and the edge
                    // drops (1−cos 1.35)·0.95·bw ≈ 0.74bw below the top: a drape over the back.
                    float a = (u - 0.5f) * 2 * 1.35f;
                    float y = (v - 0.5f) * 2 * bl;
                    return new Vector3(Mathf.Sin(a) * bw, -0.07f - (1 - Mathf.Cos(a)) * bw * 0.95f, y);
                },
                (u, v) => u < 0.06f || u > 0.94f || v < 0.08f || v > 0.92f
            );
            Obj("Blanket", t, blanketMesh, blanket, metal);

            // the tree is narrower, with a horn and cantle
            float sw = halfWidth * 0.62f;
            float sl = 0.34f;
            var seat = Sheet(
                "Seat",
                20,
                20,
                (u, v) =>
                {
                    // a and y both run from −1 to 1. Horn and cantle rise only past y = 0.45 and
                    // below y = −0.5, and are strongest at the centre line: at a = 0, y = 1 the
                    // horn adds 0.13, for a height of 0.11.
                    float a = (u - 0.5f) * 2;
                    float y = (v - 0.5f) * 2;
                    float ac = a * 1.1f;
                    float drop = -(1 - Mathf.Cos(ac)) * sw * 0.8f; // arched over the withers
                    drop += 0.13f * Mathf.Pow(Mathf.Max(0, y - 0.45f) / 0.55f, 2f) * (1 - a * a * 0.7f); // the horn
                    drop += 0.11f * Mathf.Pow(Mathf.Max(0, -y - 0.50f) / 0.50f, 2f) * (1 - a * a * 0.5f); // the cantle
                    drop -= 0.03f * (1 - y * y); // settles along its length
                    return new Vector3(Mathf.Sin(ac) * sw, drop - 0.02f, y * sl);
                },
                (u, v) => u < 0.07f || u > 0.93f
            );
            Obj("Seat", t, seat, leather, leatherDark);

            // a metal knob at the cantle
            float cantleY = sl * 0.95f;
            Smooth(PrimitiveType.Sphere, t, new Vector3(0, 0.11f, cantleY), new Vector3(0.07f, 0.07f, 0.07f), metal);

            // stirrups on leathers
            foreach (float s in new float[] { -1f, 1f })
            {
                // The strap hangs at the blanket's edge and tilts 12° by side, in mirror image on
                // each side.
                Smooth(PrimitiveType.Cylinder, t, new Vector3(s * bw * 0.98f, -bw * 0.95f, 0.02f), new Vector3(0.025f, bw * 0.55f, 0.012f), leatherDark, new Vector3(0, 0, s * -12)).name =
                    "Stirrup strap";
                var ring = Obj("Stirrup", t, CosmeticRig.Torus(0.06f, 0.012f, 24, 8), metal);
                ring.transform.localPosition = new Vector3(s * bw * 1.08f, -bw * 1.55f, 0.02f);
                ring.transform.localRotation = Quaternion.Euler(0, 0, 90);
            }
            return t;
        }

        /// <summary>A hump that turns with the gait, so it wobbles like a camel's.</summary>
        public static void Camel(Transform visual, Transform model, MountDef m)
        {
            // Both hump spheres use the mount's own coat and are placed relative to its saddle
            // height; MountPose on the visual is given the model to work with.
            var coat = CoatFor(m);
            Smooth(PrimitiveType.Sphere, visual, new Vector3(0, m.saddle - 0.26f, -0.12f), new Vector3(0.62f, 0.5f, 0.8f), coat).name =
                "Hump";
            Smooth(PrimitiveType.Sphere, visual, new Vector3(0, m.saddle - 0.30f, -0.05f), new Vector3(0.7f, 0.42f, 1.05f), coat).name =
                "Hump base";
            visual.gameObject.AddComponent<MountPose>().Setup(model, 2.1f, 16f);
        }

        /// <summary>Horns swept back from the head, laid over the model.</summary>
        public static void Horns(Transform model)
        {
            var head = Find(model, "Head");
            // Without a bone named "Head", no horns are added.
            if (head == null)
                return;
            var end = Find(model, "Head_end");
            var mat = Metal(new Color(0.12f, 0.10f, 0.09f));
            if (mat.HasProperty("_Glossiness"))
                mat.SetFloat("_Glossiness", 0.55f);
            // tapered tube, long upward sweep and a tight inward hook
            var mesh = Tube(0.85f, 0.035f, 0.004f, 0.12f, 9, 16, 12);
            // Places the horn root 55% of the way from Head toward Head_end, or 0.2 above Head
            // when there is no end bone.
            var at = end != null ? Vector3.Lerp(head.position, end.position, 0.55f) : head.position + Vector3.up * 0.2f;
            // horns keep facing the model's own way even after it turns to face the world
            var parent = model.parent != null ? model.parent : model;
            var fwd = parent.forward;
            foreach (float s in new float[] { -1f, 1f })
            {
                // Each horn is posed in world space first, then parented to the head with its
                // world pose kept, so it follows the head bone from then on.
                var h = Obj("Horn", null, mesh, mat);
                h.transform.position = at + parent.right * s * 0.045f + Vector3.up * 0.05f;
                h.transform.rotation = Quaternion.LookRotation(fwd, Vector3.up) * Quaternion.Euler(-28, s * 5, s * -8);
                h.transform.SetParent(head, true);
            }
        }

        /// <summary>
        /// The falcon: a slate back over a pale breast, a darker cap on top of the head,
        /// a gold beak and talons, a fanned tail and wings of layered feathers.
        /// </summary>
        public static FalconRig Falcon(Transform visual, MountDef m)
        {
            var rig = new GameObject("Falcon").transform;
            rig.SetParent(visual, false);
            // Every falcon part is placed relative to this body height.
            float by = m.saddle - 0.32f;
            var back = Coat(m.coat, Pattern.Feathers, 2.4f, 0.55f, new Color(0.93f, 0.86f, 0.72f, 0.95f), Color.clear, 0, new Color(1, 0.9f, 0.7f, 0.3f), 0.3f);
            var breast = Coat(new Color(0.94f, 0.88f, 0.76f), Pattern.Feathers, 3.2f, 0.6f, Color.clear, Color.clear, 0, new Color(1, 0.95f, 0.85f, 0.25f), 0.25f);
            var cap = Coat(m.coat * 0.45f, Pattern.Feathers, 2.6f, 0.5f, Color.clear, Color.clear, 0, new Color(1, 0.9f, 0.7f, 0.2f), 0.3f);
            var gold = Metal(new Color(0.95f, 0.75f, 0.25f));
            var black = Metal(new Color(0.15f, 0.13f, 0.12f));
            var eye = Metal(new Color(0.05f, 0.04f, 0.04f));

            // the body with a pale chest in front
            var body = Smooth(PrimitiveType.Sphere, rig, new Vector3(0, by, 0), new Vector3(0.78f, 0.72f, 1.55f), back);
            body.name = "Body";
            var chest = Smooth(PrimitiveType.Sphere, rig, new Vector3(0, by - 0.10f, 0.30f), new Vector3(0.66f, 0.62f, 0.9f), breast);
            chest.name = "Chest";

            var head = new GameObject("Head").transform;
            head.SetParent(rig, false);
            head.localPosition = new Vector3(0, by + 0.30f, 0.82f);
            Smooth(PrimitiveType.Sphere, head, Vector3.zero, new Vector3(0.46f, 0.44f, 0.50f), back);
            Smooth(PrimitiveType.Sphere, head, new Vector3(0, -0.06f, 0.06f), new Vector3(0.40f, 0.32f, 0.42f), breast);
            var dark = Smooth(PrimitiveType.Sphere, head, new Vector3(0, 0.08f, -0.02f), new Vector3(0.44f, 0.30f, 0.46f), cap);
            dark.name = "Cap";
            foreach (float s in new float[] { -1f, 1f })
            {
                Smooth(PrimitiveType.Sphere, head, new Vector3(s * 0.17f, 0.03f, 0.12f), Vector3.one * 0.085f, eye); // dark eyes
                Smooth(PrimitiveType.Sphere, head, new Vector3(s * 0.165f, 0.03f, 0.11f), Vector3.one * 0.11f, gold); // gold wattle
                Smooth(PrimitiveType.Cylinder, head, new Vector3(s * 0.16f, -0.08f, 0.1f), new Vector3(0.05f, 0.08f, 0.05f), cap, new Vector3(0, 0, s * 8));
            }
            var beak = Obj("Beak", head, Tube(0.20f, 0.07f, 0.008f, 0.09f, 0, 10, 10), gold);
            beak.transform.localPosition = new Vector3(0, 0, 0.2f);
            beak.transform.localRotation = Quaternion.Euler(95, 0, 0);
            // the hooked tip, darker
            var tip = Obj("Beak tip", head, Tube(0.06f, 0.02f, 0.004f, 0.03f, 0, 6, 8), black);
            tip.transform.localPosition = new Vector3(0, -0.13f, 0.33f);
            tip.transform.localRotation = Quaternion.Euler(150, 0, 0);

            var fan = CosmeticRig.FeatherMesh(0.95f, 0.13f);
            var fanList = new List<CombineInstance>();
            for (int i = 0; i < 9; i++)
            {
                // Nine feathers fan from −36° to +36° in 9° steps, spread ±0.08 across, and the
                // outer ones tilt 1.5° more per step away from the centre.
                float a = (i - 4) * 9f;
                fanList.Add(
                    new CombineInstance
                    {
                        mesh = fan,
                        transform = Matrix4x4.TRS(
                            new Vector3((i - 4) * 0.02f, by + 0.05f, -0.70f),
                            Quaternion.Euler(-92 + Mathf.Abs(i - 4) * 1.5f, a, 0),
                            Vector3.one
                        ),
                    }
                );
            }
            var tail = new Mesh { name = "Tail" };
            // All tail feathers are merged into one mesh using their matrices, so the tail draws
            // with a single material.
            tail.CombineMeshes(fanList.ToArray(), true, true);
            Obj("Tail", rig, tail, back);

            // legs with yellow talons
            foreach (float s in new float[] { -1f, 1f })
            {
                Smooth(PrimitiveType.Cylinder, rig, new Vector3(s * 0.18f, by - 0.42f, 0.10f), new Vector3(0.09f, 0.12f, 0.09f), gold, new Vector3(70, 0, 0));
            }

            var rigScript = rig.gameObject.AddComponent<FalconRig>();
            // feathers pointed along the flight line
            var barb = CosmeticRig.FeatherMesh(1.5f, 0.15f); // the long main feather
            var mid = CosmeticRig.FeatherMesh(1.0f, 0.14f); // inner arm feathers
            var fine = CosmeticRig.FeatherMesh(0.5f, 0.12f); // the layered inner vanes
            // layer batching: every feather of a colour shares one draw
            var sides = new[] { -1f, 1f };
            foreach (var s in sides)
            {
                var wing = new GameObject(s < 0 ? "Wing L" : "Wing R").transform;
                wing.SetParent(rig, false);
                wing.localPosition = new Vector3(s * 0.3f, by + 0.22f, 0.2f);
                // Feathers are grouped by material; each group becomes one combined mesh below, so
                // each material draws once per wing.
                var batches = new Dictionary<Material, List<CombineInstance>>();
                for (int i = 0; i < 10; i++)
                    Add(barb, i % 3 == 0 ? cap : back, 0.62f + i * 0.04f, 4 + i * 9f, 0.85f + i * 0.03f, 0);
                for (int i = 0; i < 11; i++)
                    Add(mid, back, 0.04f + i * 0.055f, -6 + i * 1.5f, 1f, 0.005f);
                for (int i = 0; i < 12; i++)
                    Add(fine, i % 2 == 0 ? back : breast, 0.02f + i * 0.075f, -4 + i * 2f, 1f, 0.02f);
                // the arm bone the feathers bunch along
                var arm = Obj("Arm", wing, Tube(2.1f, 0.12f, 0.04f, 0, 0, 10, 10), back);
                // Turning the tube, which is built along +y, by −90° about z for the right wing
                // points it along +x, out to 2.1, where t = 1 places the outermost feathers; the
                // left wing mirrors it.
                arm.transform.localRotation = Quaternion.Euler(0, 0, s * -90);
                arm.transform.localPosition = new Vector3(0, 0.02f, 0.02f);
                foreach (var kv in batches)
                {
                    var mesh = new Mesh { name = "Wing" };
                    mesh.CombineMeshes(kv.Value.ToArray(), true, true);
                    Obj("Feathers", wing, mesh, kv.Key);
                }

                // A local function, so it captures this wing's side s and its batches; declaring
                // it after the calls is allowed.
                void Add(Mesh mesh, Material mat, float t, float back, float scale, float lift)
                {
                    // quadratic fan: far more area far from the body
                    var outward = new Vector3(
                        s * t * 2.1f,
                        lift + Mathf.Sin(t * Mathf.PI) * 0.12f,
                        -t * 0.25f
                    );
                    var rot =
                        Quaternion.Euler(0, s * back, 0)
                        * Quaternion.Euler(-90, 0, 0) // point along the wing
                        * Quaternion.Euler(0, 0, 0); // quill outward
                    // Starts a new list the first time a material is seen on this wing.
                    if (
                        !batches.TryGetValue(mat, out var list)
                    )
                        batches[mat] = list = new List<CombineInstance>();
                    list.Add(new CombineInstance { mesh = mesh, transform = Matrix4x4.TRS(outward, rot, Vector3.one * scale) });
                }
                rigScript.wings.Add(wing);
            }
            rigScript.head = head;
            rigScript.body = rig;
            return rigScript;
        }
    }
}

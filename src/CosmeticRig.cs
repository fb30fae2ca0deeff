/*
 * Builds the player's equipped cosmetics (wings, bisht, aura and crown) on the body and animates
 * them each frame. Rebuild destroys the previous cosmetics and measures the head top and the back
 * from the current pose. It then builds each equipped slot from a sculpted prop through Place, or
 * from procedural meshes when no prop is available. Finally it moves the back and head holders
 * onto skeleton bones so they follow the animation. The measured backZ, shoulderX, shoulderY,
 * headTop and real values feed every builder, so measuring must come first. Update reads what the
 * builders left (wingPivots, halos, cloth, auraRing, sculptWings), derives a smoothed speed, and
 * drives the wing beat, cloth flutter, halo spin and aura pulse; it hides everything while riding.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Realm
{
    // Cosmetics are built once, from sculpted props where the art has them and from
    // primitives otherwise, and handed to the player's skeleton so they follow it.
    public class CosmeticRig : MonoBehaviour
    {
        /// <summary>
        /// Holds the aura and stays under the body. backRoot and headRoot are siblings rather than
        /// children and are later moved onto bones, so each of the three is destroyed and hidden
        /// separately.
        /// </summary>
        Transform root;
        Transform backRoot;         // wings, bisht
        Transform headRoot;         // halos
        /// <summary>
        /// These three are defaults used until MeasureBack accepts a value in range. After that,
        /// each keeps its last accepted value across Rebuilds.
        /// </summary>
        float backZ = -0.2f;        // how far the back sticks out behind
        float shoulderX = 0.3f;     // shoulder width, half span
        float shoulderY = 1.55f;
        /// <summary>
        /// Set in Rebuild from BoneAlias. Each builder reads it to pick its own smaller sizes, for
        /// example halo rings at half size and a wing fit of 0.36.
        /// </summary>
        bool real;

        Transform sculptWings;
        /// <summary>
        /// Filled only for code-built wings, left (side -1) at index 0 and right at index 1. Update
        /// derives each wing's side from its index.
        /// </summary>
        readonly List<Transform> wingPivots = new List<Transform>();
        /// <summary>
        /// Index i sets each halo's spin rate and height in Update, using the same offsets the
        /// builders used.
        /// </summary>
        readonly List<Transform> halos = new List<Transform>();

        Mesh cloth;                 // the bisht's fabric
        /// <summary>
        /// After DoubleSide both arrays hold 2 × clothVerts entries: the front copies, then the
        /// back copies in the same order.
        /// </summary>
        Vector3[] clothRest, clothNow;   // rest positions; v: 0 at the shoulders, 1 at the hem
        /// <summary>
        /// One entry per front vertex, holding the u and v that ClothRest was called with.
        /// </summary>
        float[] clothU, clothV;
        /// <summary>
        /// The front vertex count before doubling; it is also the offset from a vertex to its
        /// back-side copy.
        /// </summary>
        int clothVerts;
        Transform auraRing;
        Vector3 lastPos;
        /// <summary>
        /// Smoothed horizontal speed from 0 to 1, shared by the wing, cloth and sculpted-wing
        /// animation.
        /// </summary>
        float speed01;
        /// <summary>
        /// Height of the head top above this object's origin. Rebuild overwrites it only when its
        /// measurement exceeds 0.8.
        /// </summary>
        float headTop = 2.2f;

        // The sculpted prop for a cosmetic, or null where it is only built from code.
        static string Sculpt(string id)
        {
            switch (id)
            {
                case "wings_falcon": return "SCosWingsFalcon";
                case "wings_shadow": return "SCosWingsShadow";
                case "wings_neon": return "SCosWingsSandstorm";
                case "wings_union": return "SCosWingsUnion";
                case "bisht_royal": return "SCosBishtRoyal";
                case "bisht_pearl": return "SCosBishtPearl";
                case "bisht_emerald": return "SCosBishtEmerald";
                case "crown_halo": return "SCosHalo";
                case "crown_star": return "SCosStar";
                case "crown_crescent": return "SCosCrescent";
                // Any id not listed, such as crown_halo_gold, gets no prop and falls back to a
                // code-built mesh.
                default: return null;
            }
        }

        /// <summary>
        /// Returns null when no prop name maps, when the art lacks the prop, or when creating it
        /// fails; each builder then uses its code-built fallback.
        /// </summary>
        GameObject Place(string id, Transform parent, Vector3 local, float yaw, float size)
        {
            string prop = Sculpt(id);
            if (prop == null || !RealmArt.HasProp(prop)) return null;
            GameObject go = RealmArt.Prop(prop, parent, parent.TransformPoint(local), 0f, size, -1);
            if (go == null) return null;
            // Position and yaw are set in parent space after creation, so the prop ends up at
            // local with only a yaw turn, whatever placement Prop applied.
            go.transform.localPosition = local;
            go.transform.localRotation = Quaternion.Euler(0, yaw, 0);
            // Every renderer of the prop stops casting shadows.
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>()) r.shadowCastingMode = ShadowCastingMode.Off;
            return go;
        }

        /// <summary>
        /// Clears every list and reference before building, so repeated calls replace the cosmetics
        /// rather than stacking them.
        /// </summary>
        public void Rebuild()
        {
            // Captured before the Destroy calls. Destroy is deferred to the end of the frame, so
            // the old renderers are still found by the scan below and must be skipped; otherwise
            // an old halo would raise the measured head height.
            List<Transform> own = new List<Transform> { root, backRoot, headRoot };
            if (root != null) Destroy(root.gameObject);
            if (backRoot != null) Destroy(backRoot.gameObject);
            if (headRoot != null) Destroy(headRoot.gameObject);
            backRoot = headRoot = null;
            wingPivots.Clear(); halos.Clear(); sculptWings = null; cloth = null; auraRing = null;

            // Falls back to this object itself when there is no child named Body.
            Transform body = transform.Find("Body") ?? transform;
            root = new GameObject("Cosmetics").transform;
            // This local shadows the field. It starts at 0 and takes the highest renderer top
            // above this object's origin. The field changes only when the result exceeds 0.8 and
            // is then capped at 2.18: a measurement of 2.4 gives 2.18, and 0.5 leaves the field as
            // it was.
            float headTop = 0;
            foreach (Renderer r in body.GetComponentsInChildren<Renderer>())
            {
                // Particle renderers are left out of the head-height scan.
                if (r is ParticleSystemRenderer) continue;
                if (own.Exists(o => o != null && r.transform.IsChildOf(o))) continue;
                headTop = Mathf.Max(headTop, r.bounds.max.y - transform.position.y);
            }
            // The top of the head above the body's origin, capped so a tall hat
            // doesn't float the crown away.
            if (headTop > 0.8f) this.headTop = Mathf.Min(headTop, 2.18f);
            // Read once here; the builders below and Update's halo height use it.
            real = BoneAlias.IsAliased(this) || GetComponentInChildren<BoneAlias>() != null;
            root.SetParent(body, false);
            // Resetting lastPos keeps the first speed sample after a rebuild from measuring a jump
            // from an older position.
            lastPos = transform.position;
            // Must run before the builders, which read backZ, shoulderX and shoulderY.
            MeasureBack(body);

            // Created with identity local transforms under the body, so the builders place
            // everything in body space.
            backRoot = new GameObject("Cosmetics (back)").transform; backRoot.SetParent(body, false);
            headRoot = new GameObject("Cosmetics (head)").transform; headRoot.SetParent(body, false);

            // The slot order is 0 wings, 1 bisht, 2 aura, 3 crown. A null from Wardrobe.Get skips
            // that builder.
            Wardrobe.Cosmetic wings = Wardrobe.Get(Wardrobe.On[0]);
            if (wings != null) BuildWings(wings);
            Wardrobe.Cosmetic bisht = Wardrobe.Get(Wardrobe.On[1]);
            if (bisht != null) BuildBisht(bisht);
            Wardrobe.Cosmetic aura = Wardrobe.Get(Wardrobe.On[2]);
            if (aura != null) BuildAura(aura);
            Wardrobe.Cosmetic crown = Wardrobe.Get(Wardrobe.On[3]);
            if (crown != null) BuildHalo(crown);

            // Uses the first bone found among Torso, Chest and Spine. Keeping the world pose holds
            // the body-space placement built above, and the back then follows that bone. With no
            // bone found, backRoot stays under the body.
            Transform chest = FindBone(body, "Torso") ?? FindBone(body, "Chest") ?? FindBone(body, "Spine");
            if (chest != null) backRoot.SetParent(chest, true);
            Transform head = FindBone(body, "Head");
            if (head != null)
            {
                Transform top = FindBone(body, "Head_end") ?? head;
                // Takes the head top's x and z in body space but keeps y at 0, because the halo
                // heights add headTop, which is measured from the origin.
                Vector3 p = body.InverseTransformPoint(top.position);
                headRoot.localPosition = new Vector3(p.x, 0, p.z);
                headRoot.SetParent(head, true);
            }
        }

        static Transform FindBone(Transform under, string name)
        {
            // Searches inactive objects and the starting transform itself and returns the first
            // exact name match in traversal order, or null.
            foreach (Transform t in under.GetComponentsInChildren<Transform>(true)) if (t.name == name) return t;
            return null;
        }

        // The back of the body, from the current pose: how far it sticks out, how
        // wide it is, and the shoulder height. Each skinned mesh is read whichever
        // way gives it a body-sized height, so no mesh's own layout is assumed.
        void MeasureBack(Transform body)
        {
            // back starts at MaxValue, so a band with no vertices fails the back < 0 check below.
            // lo and hi only feed the log line.
            float back = float.MaxValue, width = 0, topShoulder = 0;
            Vector3 lo = Vector3.one * 1e9f, hi = -Vector3.one * 1e9f;
            int baked = 0;
            // One scratch mesh is reused for every bake and destroyed at the end.
            Mesh bake = new Mesh();
            List<Vector3> verts = new List<Vector3>();
            foreach (SkinnedMeshRenderer skin in body.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                skin.BakeMesh(bake);
                baked++;
                bake.GetVertices(verts);
                Transform t = skin.transform;

                // which reading gives the mesh a height close to 2
                float spanA = 0, spanB = 0;
                float minA = 1e9f, maxA = -1e9f, minB = 1e9f, maxB = -1e9f;
                foreach (Vector3 v in verts)
                {
                    // Reading A uses TransformPoint, which applies the skin transform's scale.
                    // Reading B applies only its position and rotation.
                    float a = body.InverseTransformPoint(t.TransformPoint(v)).y;
                    float b = body.InverseTransformPoint(t.position + t.rotation * v).y;
                    minA = Mathf.Min(minA, a); maxA = Mathf.Max(maxA, a);
                    minB = Mathf.Min(minB, b); maxB = Mathf.Max(maxB, b);
                }
                spanA = maxA - minA; spanB = maxB - minB;
                // Picks the reading whose height span is closer to 2. For example, with spanA 1.9
                // and spanB 190, A differs by 0.1 and B by 188, so posed is true and reading A is
                // used.
                bool posed = Mathf.Abs(spanA - 2f) < Mathf.Abs(spanB - 2f);

                foreach (Vector3 v in verts)
                {
                    Vector3 p = body.InverseTransformPoint(posed ? t.TransformPoint(v) : t.position + t.rotation * v);
                    lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p);
                    // back is the most negative z in a narrow central strip at chest height. width
                    // is the widest |x| in a band from y 1.25 to 1.65 within 0.25 of z 0.
                    if (p.y > 1.1f && p.y < 1.5f && Mathf.Abs(p.x) < 0.14f) back = Mathf.Min(back, p.z);
                    if (p.y > 1.25f && p.y < 1.65f && Mathf.Abs(p.z) < 0.25f) width = Mathf.Max(width, Mathf.Abs(p.x));
                    // the highest shoulder point below the head
                    if (Mathf.Abs(p.x) > 0.12f && Mathf.Abs(p.x) < 0.3f && p.y < 1.8f)
                        topShoulder = Mathf.Max(topShoulder, p.y);
                }
            }
            Destroy(bake);
            // Each value is accepted only inside its range; otherwise the previous value stays. A
            // back of -0.8 is rejected and backZ stays -0.2 on a first build. With no skinned
            // meshes, all three stay unchanged.
            if (back < 0 && back > -0.6f) backZ = back;
            if (width > 0.15f && width < 0.6f) shoulderX = width;
            if (topShoulder > 1.2f && topShoulder < 1.8f) shoulderY = topShoulder;
            if (Tutorial.TestRun)
                Debug.Log($"[Realm] cosmetics fit: back z {backZ:0.00}, shoulder x {shoulderX:0.00}, " +
                    $"shoulder y {shoulderY:0.00} ({baked} skinned meshes, body space {lo} to {hi})");
        }

        // One “silk” material, shared by the code-built fits.
        static Material Silk(Color c, float emission = 0, float gloss = 0.45f)
        {
            // A new Material is made on every call, so the settings below apply only to this one.
            Material m = new Material(Mats.Solid(c, emission));
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", gloss);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", gloss);
            // Metallic is 0.6 only when gloss is above 0.6. The collar trim at 0.8 gets 0.6; the
            // bisht fabric at 0.35 gets 0.
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", gloss > 0.6f ? 0.6f : 0f);
            return m;
        }
        static Material Glow(Color c, float alpha) { return Mats.Fx(new Color(c.r, c.g, c.b, alpha)); }

        static GameObject MeshObj(string name, Transform parent, Mesh mesh, params Material[] mats)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            // The order of the materials maps to submesh indices; the bisht passes fabric then
            // trim for submeshes 0 and 1.
            go.AddComponent<MeshRenderer>().sharedMaterials = mats;
            return go;
        }

        // Doubles a mesh's triangles so both sides of a thin shell are solid.
        static void DoubleSide(List<Vector3> v, List<int>[] subs)
        {
            // Front vertices occupy 0..n-1 and their copies n..2n-1. Only positions are copied;
            // callers recalculate normals afterward, and the reversed winding gives the copies
            // opposite normals.
            int n = v.Count;
            for (int i = 0; i < n; i++) v.Add(v[i]);
            foreach (List<int> t in subs)
            {
                int count = t.Count;
                // count is captured first so the loop covers only the original triangles. Swapping
                // the last two indices reverses the winding, so the copy faces the other way.
                for (int i = 0; i < count; i += 3) { t.Add(t[i] + n); t.Add(t[i + 2] + n); t.Add(t[i + 1] + n); }
            }
        }

        public static Mesh Torus(float R, float r, int seg = 64, int side = 16, float flatten = 1)
        {
            List<Vector3> v = new List<Vector3>(), nrm = new List<Vector3>();
            List<int> t = new List<int>();
            List<Vector2> uv = new List<Vector2>();
            // Builds a (seg+1) × (side+1) grid in which the seam vertices are repeated so UVs can
            // wrap. The defaults 64 and 16 give 1105 vertices and 2048 triangles.
            for (int i = 0; i <= seg; i++)
            {
                float a = i * Mathf.PI * 2 / seg;
                Vector3 ring = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
                for (int j = 0; j <= side; j++)
                {
                    float b = j * Mathf.PI * 2 / side;
                    Vector3 n = ring * Mathf.Cos(b) + Vector3.up * Mathf.Sin(b);
                    // flatten scales only the tube's height, while the normal keeps the
                    // unflattened direction.
                    v.Add(ring * R + new Vector3(n.x * r, n.y * r * flatten, n.z * r));
                    nrm.Add(n);
                    // u wraps four times around the ring.
                    uv.Add(new Vector2((float)i / seg * 4, (float)j / side));
                }
            }
            int row = side + 1;
            for (int i = 0; i < seg; i++)
                for (int j = 0; j < side; j++)
                {
                    // k and k1 are neighbours around the tube; k2 and k3 are the same spots on the
                    // next ring.
                    int k = i * row + j, k1 = k + 1, k2 = k + row, k3 = k2 + 1;
                    t.Add(k); t.Add(k1); t.Add(k2); t.Add(k1); t.Add(k3); t.Add(k2);
                }
            Mesh m = new Mesh { name = "Torus" };
            m.SetVertices(v); m.SetNormals(nrm); m.SetUVs(0, uv); m.SetTriangles(t, 0);
            m.RecalculateBounds();
            return m;
        }

        // The halo turns and bobs in Update, with a light under it. A sculpted
        // crown is used as itself; otherwise one or two rings are built.
        void BuildHalo(Wardrobe.Cosmetic crown)
        {
            float sz = real ? 0.5f : 1f;
            Transform holder = new GameObject("Crown").transform;
            holder.SetParent(headRoot, false);
            // Just above the skull in either skeleton
            holder.localPosition = new Vector3(0, headTop + 0.16f * sz, -0.02f);

            // The prop is placed at the holder's origin at size 1, or 1.8 when not real.
            GameObject sculpted = Place(crown.id, holder, Vector3.zero, 0, real ? 1 : 1.8f);
            if (sculpted == null)
            {
                // The holder is discarded, and the method falls through to the code-built rings
                // below.
                Destroy(holder.gameObject);
            }
            else
            {
                // Only crown_halo is turned 90° about z.
                if (crown.id == "crown_halo") sculpted.transform.localRotation = Quaternion.Euler(0, 0, 90);
                // Centre it on the holder instead of trusting the mesh's own origin.
                MeshFilter[] parts = sculpted.GetComponentsInChildren<MeshFilter>();
                if (parts.Length > 0)
                {
                    Vector3 centre = Vector3.zero;
                    // Averages each part's world-space bounds centre, unweighted, then shifts the
                    // prop so that average lands on the holder.
                    foreach (MeshFilter mf in parts) centre += mf.transform.TransformPoint(mf.sharedMesh.bounds.center);
                    sculpted.transform.position += holder.position - centre / parts.Length;
                }
                // The holder sits at index 0 of halos, so Update's height formula with i = 0
                // reproduces headTop + 0.16 × sz and adds the bob.
                halos.Add(holder);
                // The light is parented to headRoot rather than the holder, so it does not spin
                // with the crown.
                Light l = new GameObject("Halo Light").AddComponent<Light>();
                l.transform.SetParent(headRoot, false);
                l.transform.localPosition = new Vector3(0, headTop + 0.2f, 0);
                l.type = LightType.Point; l.color = crown.col; l.range = 2.5f; l.intensity = 0.8f;
                return;
            }

            // Two rings are built only for crown_halo_gold; every other id gets one.
            int count = crown.id == "crown_halo_gold" ? 2 : 1;
            Material metal = Silk(crown.col, 1.6f, 0.85f);
            for (int n = 0; n < count; n++)
            {
                Transform ho = new GameObject("Halo").transform;
                ho.SetParent(headRoot, false);
                float half = real ? 0.5f : 1f;
                // For ring n = 1 when not real, y is headTop + 0.27 and R is 0.21; when real, y is
                // headTop + 0.135 and R is 0.105. Update recomputes y with the same formula.
                ho.localPosition = new Vector3(0, headTop + (0.16f + n * 0.11f) * half, -0.02f);
                float R = (0.27f - n * 0.06f) * half;
                MeshObj("Ring", ho, Torus(R, 0.022f * half, 72, 14), metal);
                // The glow tube is wider and flattened to 0.35 of its height. Each ring gets its
                // own glow material, while metal is shared.
                MeshObj("Glow", ho, Torus(R, 0.07f * half, 72, 10, 0.35f), Glow(crown.col, 0.22f));
                halos.Add(ho);
            }
            Light hl = new GameObject("Halo Light").AddComponent<Light>();
            hl.transform.SetParent(headRoot, false);
            hl.transform.localPosition = new Vector3(0, headTop + 0.2f, 0);
            hl.type = LightType.Point; hl.color = crown.col; hl.range = 2.5f; hl.intensity = 0.8f;
        }

        // The aura is a stack of rings on the player's floor, with rising particles
        // and a light; all off the root, so it reads the same on either skeleton.
        void BuildAura(Wardrobe.Cosmetic aura)
        {
            auraRing = new GameObject("Aura").transform;
            // Placed under root, which stays on the body and is never moved onto a bone.
            auraRing.SetParent(root, false);
            auraRing.localPosition = new Vector3(0, 0.04f, 0);
            float sz = real ? 0.5f : 1f;
            MeshObj("Ring", auraRing, Torus(0.85f * sz, 0.035f * sz, 72, 10, 0.4f), Silk(aura.col, 2.2f, 0.6f));
            // A flatten of 0.08 squashes the glow tube into a thin band lying on the floor.
            MeshObj("Glow", auraRing, Torus(0.85f * sz, 0.12f * sz, 72, 10, 0.08f), Glow(aura.col, 0.14f));
            MeshObj("Inner", auraRing, Torus(0.55f * sz, 0.012f * sz, 64, 8, 0.4f), Silk(aura.col, 1.4f, 0.6f));
            // The particles and light hang from root, not auraRing, so Update's spin and pulse do
            // not move them.
            FxParticles.Aura(root, new Vector3(0, 0.2f, 0), aura.col, 0.7f, 14f, 0.8f);
            Light l = new GameObject("Aura Light").AddComponent<Light>();
            l.transform.SetParent(root, false);
            l.transform.localPosition = new Vector3(0, 0.8f, 0);
            l.type = LightType.Point; l.color = aura.col;
            l.range = 4; l.intensity = 0.9f;
        }

        // The sculpted bisht where the art has it; a code-built cloth otherwise.
        void BuildBisht(Wardrobe.Cosmetic c)
        {
            // With shoulderY 1.55 and backZ -0.2, not real, the prop lands at (0, 0.40, -0.23) at
            // size 1.
            GameObject sculpted = Place(c.id, backRoot, new Vector3(0, shoulderY - (real ? 0.98f : 1.15f), backZ - 0.03f), BishtYaw, real ? 0.74f : 1f);
            if (sculpted != null)
            {
                // A touch narrower and flatter than the mesh's own drape.
                Vector3 s = sculpted.transform.localScale;
                // After this early return cloth stays null, so AnimateCloth does nothing.
                sculpted.transform.localScale = new Vector3(s.x * 0.66f, s.y, s.z * 0.6f);
                return;
            }
            // 13 columns by 13 rows give 169 front vertices.
            float[] ringU = { 0, 0.035f, 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 0.965f, 1 };
            float[] ringV = { 0, 0.04f, 0.12f, 0.22f, 0.32f, 0.42f, 0.52f, 0.62f, 0.72f, 0.82f, 0.9f, 0.96f, 1 };
            // Denser at the edges, so the cloth's borders stay smooth.
            int rings = ringV.Length, cols = ringU.Length;
            List<Vector3> v = new List<Vector3>();
            // Indexed j × cols + i, matching the order in which vertices are added.
            clothU = new float[rings * cols]; clothV = new float[rings * cols];
            for (int j = 0; j < rings; j++)
                for (int i = 0; i < cols; i++)
                {
                    float u = ringU[i], vv = ringV[j];
                    clothU[j * cols + i] = u; clothV[j * cols + i] = vv;
                    v.Add(ClothRest(u, vv));
                }
            List<int> tris = new List<int>(), smooth = new List<int>();
            for (int j = 0; j < rings - 1; j++)
                for (int i = 0; i < cols - 1; i++)
                {
                    int k = j * cols + i, k1 = k + 1, k2 = k + cols, k3 = k2 + 1;
                    // The border quads take the trim material.
                    bool seam = i == 0 || i == cols - 2 || j == 0 || j == rings - 2;
                    // Quads in the first or last column or row go to submesh 1 (trim). That is 44
                    // of the 144 quads; the other 100 go to submesh 0.
                    List<int> into = seam ? smooth : tris;
                    into.Add(k); into.Add(k2); into.Add(k1);
                    into.Add(k1); into.Add(k2); into.Add(k3);
                }
            // Recorded before DoubleSide appends 169 copies, for 338 in total.
            clothVerts = v.Count;
            DoubleSide(v, new List<int>[] { tris, smooth });
            cloth = new Mesh { name = "Bisht" };
            // Marked dynamic because AnimateCloth rewrites the vertices every frame.
            cloth.MarkDynamic();
            cloth.subMeshCount = 2;
            cloth.SetVertices(v);
            cloth.SetTriangles(tris, 0);
            cloth.SetTriangles(smooth, 1);
            cloth.RecalculateNormals();
            cloth.RecalculateBounds();
            clothRest = v.ToArray();
            // clothRest holds both copies, so clothNow matches the mesh's vertex count when
            // assigned.
            clothNow = (Vector3[])clothRest.Clone();
            MeshObj("Bisht", backRoot, cloth, Silk(c.col, 0, 0.35f), Silk(c.trim, 0.5f, 0.8f));
            // Real skeletons get no collar.
            if (real) return;

            // Gold collar at the back of the neck, fitted to the shoulder span and
            // the back's depth.
            GameObject collar = MeshObj("Collar", backRoot, Torus(0.2f, 0.05f, 40, 10), Silk(c.trim, 0.4f, 0.8f));
            // r equals the torus's major radius, so dividing by it makes the scale set the size
            // directly. With shoulderX 0.3 the x scale is 1.23 (half-width 0.246); with backZ -0.2
            // the z scale is 0.95 (half-depth 0.19), centred at z -0.07.
            const float r = 0.2f;
            collar.transform.localPosition = new Vector3(0, shoulderY + 0.01f, backZ * 0.35f);
            collar.transform.localScale = new Vector3(shoulderX / r * 0.82f, real ? 0.6f : 1f, Mathf.Abs(backZ) / r * 0.95f);
        }

        // The cloth's rest shape: a panel from the shoulders down the back, the
        // sides curving round, measured in the back's own frame so it fits the player.
        Vector3 ClothRest(float u, float v)
        {
            // Half the shoulder span, capped at 0.2 when real.
            float half = real ? Mathf.Min(shoulderX, 0.2f) : shoulderX;
            // The half-width grows from 0.95 to 1.12 times half toward the hem.
            float s = Mathf.Lerp(half * 0.95f, half * 1.12f, Mathf.SmoothStep(0, 1, v));
            float x = (u - 0.5f) * 2 * s;
            // across is 1 at the centre (u = 0.5) and 0 at both edges.
            float across = Mathf.Cos((u - 0.5f) * Mathf.PI);
            // panel is 1 at the shoulders and reaches 0 once v is at least 2/3.
            float panel = Mathf.Clamp01(1 - v * 1.5f);
            // With backZ -0.2 at the centre, v = 0 gives -0.202 and v = 1 gives -0.3. At the edges
            // with v = 0 it gives -0.062, so the sides curve in toward the body.
            float belly = Mathf.Lerp(backZ - 0.03f - 0.07f * v * v, backZ * (0.25f + 0.7f * across) - 0.012f, panel);
            // Falls from shoulderY to 0.23, with the centre dipping a further 0.08 at the hem.
            // With shoulderY 1.55, u = 0.5 and v = 1, y is 0.15.
            float y = shoulderY - v * (shoulderY - 0.23f) - 0.08f * across * v * v;
            // Three ripples across the width; their depth grows from 0.006 at the shoulders to
            // 0.031 at the hem.
            float wave = Mathf.Sin(u * Mathf.PI * 6);
            belly -= wave * 0.025f * (0.25f + v);
            // Folds across the cloth, growing toward the hem.
            x += Mathf.Cos(u * Mathf.PI * 6) * 0.012f * v;
            return new Vector3(x, y, belly);
        }

        void AnimateCloth(float t)
        {
            if (cloth == null) return;
            // Loops over the front vertices only and writes each result to both copies, so the two
            // faces move together.
            for (int i = 0; i < clothVerts; i++)
            {
                float u = clothU[i], v = clothV[i];
                // Starts from the rest shape every frame, so the motion never accumulates drift.
                Vector3 p = clothRest[i];
                // sweep is 0 at the shoulders, which pins the top edge. At v = 0.2 it is about
                // 0.105 × 0.5 ≈ 0.053; from v = 0.4 on the clamp is 1, and at the hem sweep is 1.
                float sweep = Mathf.Pow(v, 1.4f) * Mathf.Clamp01(v * 2.5f);
                float flap = Mathf.Sin(t * 1.7f + u * 2.6f + v * 3.2f) * 0.06f + Mathf.Sin(t * 3.1f + u * 7 + v * 4) * 0.018f;
                float whip = Mathf.Sin(t * 9f + u * 8 - v * 5) * 0.05f * speed01 * v * v;
                // At full speed the hem is pulled back by 0.6 in z, plus the flap and whip.
                p.z += flap * sweep - speed01 * 0.6f * sweep + whip;
                p.y += speed01 * 0.38f * v * v;        // streams up in the slipstream
                p.x += Mathf.Sin(t * 1.3f + v * 2) * 0.03f * sweep;
                clothNow[i] = p; clothNow[i + clothVerts] = p;
            }
            // Normals and bounds are recalculated after every write.
            cloth.vertices = clothNow;
            cloth.RecalculateNormals();
            cloth.RecalculateBounds();
        }

        // A long, tapered strip reading as a feather: raised spine, angled vanes.
        public static Mesh FeatherMesh(float length, float width)
        {
            List<Vector3> v = new List<Vector3>();
            List<int> t = new List<int>();
            const int n = 12;
            // Builds 13 rows of three vertices each: left edge, spine, right edge.
            for (int i = 0; i <= n; i++)
            {
                float f = (float)i / n;
                // The width is zero at both ends and widest where f^0.62 = 0.5, about f = 0.33.
                // Max(0, …) stops a tiny negative sine near f = 1, where Pow with a fractional
                // exponent would return NaN.
                float w = width * Mathf.Pow(Mathf.Max(0, Mathf.Sin(Mathf.PI * Mathf.Pow(f, 0.62f))), 0.75f);
                // rise curves the tip forward by up to 12% of the length.
                float d = f * length, rise = f * f * length * 0.12f;
                v.Add(new Vector3(-w, d, rise + w * 0.25f));          // left edge
                // The spine sits behind both edges, so the vanes angle forward from it; the right
                // edge is 15% wider.
                v.Add(new Vector3(0, d, rise - width * 0.06f));       // spine
                v.Add(new Vector3(w * 1.15f, d, rise + w * 0.3f));    // right edge
            }
            for (int i = 0; i < n; i++)
                for (int s = 0; s < 2; s++)
                {
                    // s picks the left or right strip. That gives 48 triangles on 39 vertices
                    // before doubling, and 96 on 78 after.
                    int k = i * 3 + s, k1 = k + 1, k2 = k + 3, k3 = k2 + 1;
                    t.Add(k); t.Add(k2); t.Add(k1); t.Add(k1); t.Add(k2); t.Add(k3);
                }
            var subs = new List<int>[] { t };
            DoubleSide(v, subs);
            Mesh m = new Mesh { name = "Feather" };
            m.SetVertices(v); m.SetTriangles(t, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        // Sculpted wings where the art has them; otherwise feathers laid along a
        // curve out from each shoulder, one combined mesh per material per wing.
        void BuildWings(Wardrobe.Cosmetic c)
        {
            // With shoulderY 1.55 and backZ -0.2, not real, the prop lands at (0, 0.6, -0.28) at
            // size 1.3.
            GameObject sculpted = Place(c.id, backRoot, new Vector3(0, shoulderY - (real ? 0.85f : 0.95f), backZ - 0.08f), WingYaw, real ? 1 : 1.3f);
            if (sculpted != null)
            {
                // Sculpted wings get no pivots; Update animates them only through this transform's
                // scale.
                sculptWings = sculpted.transform;
                return;
            }
            // Emission is 0.45 only for glowing wings. Otherwise tipM is null, and the last
            // primary uses primM.
            float glowA = c.glow ? 0.45f : 0;
            Material covertM = Silk(Color.Lerp(c.col, c.trim, 0.55f), glowA, 0.55f);
            Material secM = Silk(c.col, glowA, 0.5f);
            Material primM = Silk(Color.Lerp(c.col, c.trim, 0.25f) * 0.8f, glowA * 1.2f, 0.5f);
            Material tipM = c.glow ? Silk(c.trim, 1.1f, 0.6f) : null;
            // The three feather meshes are shared by both wings and by every feather of each type.
            Mesh primary = FeatherMesh(0.95f, 0.085f), secondary = FeatherMesh(0.62f, 0.08f), covert = FeatherMesh(0.32f, 0.07f);
            float[] sides = { -1, 1 };
            // Left (-1) is built first, so wingPivots[0] is the left wing, as Update assumes.
            for (int w = 0; w < sides.Length; w++)
            {
                float side = sides[w];
                Transform pivot = new GameObject(side < 0 ? "WingL" : "WingR").transform;
                pivot.SetParent(backRoot, false);
                // With shoulderX 0.3, shoulderY 1.55 and backZ -0.2, the left pivot is at (-0.09,
                // 1.38, -0.17).
                pivot.localPosition = new Vector3(side * shoulderX * 0.3f, shoulderY - 0.17f, backZ + 0.03f);
                wingPivots.Add(pivot);
                // The wing's size follows the player's shoulders.
                float fit = real ? 0.36f : Mathf.Clamp(shoulderX / 0.3f, 0.6f, 1f) * 0.8f;
                pivot.localScale = Vector3.one * fit;
                // Feathers are grouped by material: each wing's 29 feathers end up in 3 combined
                // meshes, or 4 when glowing. Scapulars use the covert mesh and material, so they
                // join the covert batch.
                Dictionary<Material, List<CombineInstance>> batches = new Dictionary<Material, List<CombineInstance>>();

                // Primaries out at the tip, the last one in the accent colour when it glows.
                for (int q = 0; q < 7; q++)
                    AddFeather(primary, q == 6 && tipM != null ? tipM : primM, 0.62f + q * 0.063f, 22 + q * 13, -0.01f, 0.9f + q * 0.05f, "Primary");
                // Secondaries along the inner half.
                for (int q = 0; q < 7; q++)
                    AddFeather(secondary, secM, 0.05f + q * 0.085f, 4 + q * 3, 0, 0.95f + q * 0.04f, "Secondary");
                // Coverts over them.
                for (int q = 0; q < 9; q++)
                    AddFeather(covert, covertM, 0.02f + q * 0.1f, 8 + q * 7, 0.025f, 1, "Covert");
                // Scapulars near the shoulder.
                for (int q = 0; q < 6; q++)
                    AddFeather(covert, covertM, q * 0.035f, -side * 6 + q * 5, 0.045f + q * 0.004f, 0.75f + q * 0.06f, "Scapular");

                foreach (KeyValuePair<Material, List<CombineInstance>> b in batches)
                {
                    Mesh wing = new Mesh { name = "Wing" };
                    // mergeSubMeshes is true and each feather's matrix is applied, so every
                    // material yields a single-submesh mesh in pivot space.
                    wing.CombineMeshes(b.Value.ToArray(), true, true);
                    MeshObj("Feathers", pivot, wing, b.Key);
                }

                // The wing's leading curve, from the shoulder out to the tip.
                Vector3 WingPoint(float t)
                {
                    // A cubic Bézier in pivot space, mirrored by side, running from the pivot out
                    // to (±0.98, 0.5, -0.2) before the fit scale.
                    return Bezier(new Vector3(0, 0, 0), new Vector3(side * 0.42f, 0.32f, -0.06f), new Vector3(side * 0.7f, 0.42f, -0.12f),
                                  new Vector3(side * 0.98f, 0.5f, -0.2f), t);
                }

                void AddFeather(Mesh m, Material mat, float t, float angle, float zOff, float scale, string name)
                {
                    // The 180° turn about z makes the feather, which grows along +y, hang
                    // downward. side × angle mirrors the fan between wings. The -8° pitch is
                    // applied first, in the feather's own frame.
                    Quaternion rot = Quaternion.Euler(0, 0, 180 + side * angle) * Quaternion.Euler(-8, 0, 0);
                    // Creates the batch list the first time a material is used.
                    if (!batches.TryGetValue(mat, out List<CombineInstance> list)) batches[mat] = list = new List<CombineInstance>();
                    list.Add(new CombineInstance { mesh = m, transform = Matrix4x4.TRS(WingPoint(t) + new Vector3(0, 0, zOff), rot, Vector3.one * scale) });
                }
            }
        }

        static Vector3 Bezier(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float t)
        {
            float u = 1 - t;
            // The Bernstein form: t = 0 gives a, and t = 1 gives d.
            return u * u * u * a + 3 * u * u * t * b + 3 * u * t * t * c + t * t * t * d;
        }

        // Sculpted wings are turned to face backward; the sculpted bisht is not turned.
        internal static float WingYaw = 180, BishtYaw = 0;

        void Update()
        {
            // root is null until the first Rebuild, and lastPos is not updated while it is.
            if (root == null) return;
            // Cosmetics come off while the player is riding.
            root.gameObject.SetActive(!Mounts.Riding);
            // The back and head holders hang from bones rather than from root, so each is hidden
            // separately.
            if (backRoot != null) backRoot.gameObject.SetActive(!Mounts.Riding);
            if (headRoot != null) headRoot.gameObject.SetActive(!Mounts.Riding);
            float t = Time.time;
            // The floor on deltaTime avoids dividing by zero.
            float dt = Mathf.Max(Time.deltaTime, 0.0001f);
            // Horizontal speed, full at 7 m/s.
            Vector3 p = transform.position;
            // Vertical movement is ignored.
            float speed = new Vector2(p.x - lastPos.x, p.z - lastPos.z).magnitude / dt;
            lastPos = p;
            // Eases toward speed / 7 at 3 per second. At 3.5 m/s the target is 0.5, and going from
            // 0 to 1 takes a third of a second, so a one-frame teleport spike cannot jump it.
            speed01 = Mathf.MoveTowards(speed01, Mathf.Clamp01(speed / 7f), dt * 3);

            // Wings: a slow beat, sweeping back as the player speeds up.
            float beat = Mathf.Sin(t * 1.6f);
            for (int i = 0; i < wingPivots.Count; i++)
            {
                // Index 0 is treated as the left wing.
                float side = i == 0 ? -1 : 1;
                // At rest with beat 0 the wings sit at ±32°, at full speed ±54°, and the beat adds
                // ±6°.
                float yaw = side * (32 + speed01 * 22 + beat * 6);
                float roll = side * (beat * 5 - speed01 * 6);
                wingPivots[i].localRotation = Quaternion.Euler(-8, yaw, roll);
            }

            AnimateCloth(t);

            // Sets the scale outright each frame: 1 ± 0.025, plus up to 0.03 at full speed.
            if (sculptWings != null)
                sculptWings.localScale = Vector3.one * (1 + Mathf.Sin(t * 1.6f) * 0.025f + speed01 * 0.03f);

            // Halos turn, alternate rings the other way, and bob.
            for (int i = 0; i < halos.Count; i++)
            {
                // Yaw is t × (30 + 20i) degrees, reversed for odd indices; the small x and z tilts
                // make the ring wobble.
                halos[i].localRotation = Quaternion.Euler(8 * Mathf.Sin(t * 0.9f + i), t * (30 + i * 20) * (i % 2 == 0 ? 1 : -1), 6 * Mathf.Cos(t * 0.7f + i));
                Vector3 hp = halos[i].localPosition;
                // Recomputes the height with the build formula and adds a 0.02 bob; x and z are
                // kept.
                hp.y = headTop + (0.16f + i * 0.11f) * (real ? 0.5f : 1f) + Mathf.Sin(t * 1.8f + i) * 0.02f;
                halos[i].localPosition = hp;
            }

            // The aura turns and breathes.
            if (auraRing != null)
            {
                // Turns at 25° per second.
                auraRing.localRotation = Quaternion.Euler(0, t * 25, 0);
                float pulse = 1 + Mathf.Sin(t * 2.2f) * 0.04f;
                // Only x and z pulse, by ±4%, so the ring's height stays flat.
                auraRing.localScale = new Vector3(pulse, 1, pulse);
            }
        }
    }
}

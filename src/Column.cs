/*
 * Builds columns from four meshes (shaft, base, capital and ring) that are generated once and
 * shared by every column. Create calls Build, which returns early after its first run, then places
 * scaled child objects; each mesh is authored in units of the radius, except the shaft, whose unit
 * height is stretched to the shaft height. Lathe revolves a 2D profile (x = radius, y = height)
 * around Y and can add box faces, Orient corrects triangle winding so normals point outward, and
 * Finish packs the lists into a Mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Realm
{
    // Classical column, generated in code: moulded base on a square plinth, fluted tapering shaft,
    // astragal rings, flared cap with a square abacus or a broken stump. Every surface faces outward.
    public static class Column
    {
        /// <summary>
        /// 120 segments around the shaft, six per flute; each ring stores Around + 1 vertices
        /// because the seam vertex is repeated at 2π.
        /// </summary>
        const int Flutes = 20, Around = Flutes * 6;

        // pos = ground centre. height is the shaft height; broken = 0 (intact) .. 1 (worn down to a stump).
        public static GameObject Create(Transform parent, Vector3 pos, float height, float radius,
                                        Color stone, Color trim, float broken = 0f)
        {
            Build();
            var root = new GameObject("Column").transform;
            root.SetParent(parent, false);
            root.position = pos;
            var mat = Mats.Solid(stone, 0f);
            if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", 0.28f);
            var trimMat = Mats.Solid(trim, 0.35f);
            if (trimMat.HasProperty("_Metallic")) trimMat.SetFloat("_Metallic", 0.85f);
            if (trimMat.HasProperty("_Glossiness")) trimMat.SetFloat("_Glossiness", 0.7f);

            // Matches the top of the base profile (y = 0.90) scaled by radius, so the shaft starts
            // exactly where the base ends.
            float plinthH = radius * 0.9f;
            Part(root, baseMesh, mat, new Vector3(0f, 0f, 0f), new Vector3(radius, radius, radius));
            // broken shortens the shaft: 0.25 keeps three quarters of height, and 1 leaves zero
            // height with only the base and lower ring.
            float shaftH = height * (1f - broken);
            Part(root, shaft, mat, new Vector3(0f, plinthH, 0f), new Vector3(radius, shaftH, radius));
            Part(root, ring, trimMat, new Vector3(0f, plinthH + radius * 0.06f, 0f), new Vector3(radius * 1.04f, radius, radius * 1.04f));
            // Only an intact column gets the upper ring and the capital; any positive broken value
            // ends at the shaft top.
            if (broken <= 0f)
            {
                Part(root, ring, trimMat, new Vector3(0f, plinthH + shaftH - radius * 0.12f, 0f), new Vector3(radius * 0.94f, radius, radius * 0.94f));
                Part(root, capital, mat, new Vector3(0f, plinthH + shaftH, 0f), new Vector3(radius, radius, radius));
            }

            var col = root.gameObject.AddComponent<CapsuleCollider>();
            col.radius = radius * 1.15f;
            // Spans base, shaft and one radius above; for example, height 4 and radius 0.5 give
            // 0.45 + 4 + 0.5 = 4.95, centred at 2.475.
            col.height = plinthH + shaftH + radius;
            col.center = new Vector3(0f, col.height / 2f, 0f);
            root.gameObject.isStatic = true;
            return root.gameObject;
        }

        static void Part(Transform root, Mesh mesh, Material mat, Vector3 localPos, Vector3 scale)
        {
            var go = new GameObject(mesh.name);
            go.transform.SetParent(root, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = scale;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.On;
        }

        // Meshes

        static Mesh shaft, baseMesh, capital, ring;

        static void Build()
        {
            // shaft doubles as the built flag, since all four meshes are created together in one
            // call.
            if (shaft != null) return;

            // Shaft: lathed surface with flutes, tapering toward the top.
            var sv = new List<Vector3>(); var st = new List<int>();
            const int rings = 12;
            for (int i = 0; i <= rings; i++)
            {
                float f = (float)i / rings;
                // f runs 0 at the bottom to 1 at the top, so the top ring is 0.88 of the bottom
                // radius and the taper quickens upward.
                float swell = 1f - 0.12f * f * f;                 // slight taper toward the top
                for (int s = 0; s <= Around; s++)
                {
                    float a = s / (float)Around * Mathf.PI * 2f;
                    // |sin(a·10)| touches zero 20 times around the circle, one valley per flute;
                    // the 0.6 power broadens the ridges, and radius then ranges from 0.9 to 1.0 of
                    // the taper.
                    float flute = Mathf.Pow(Mathf.Abs(Mathf.Sin(a * Flutes * 0.5f)), 0.6f);
                    float rad = swell * (0.9f + 0.1f * flute);
                    sv.Add(new Vector3(Mathf.Cos(a) * rad, f, Mathf.Sin(a) * rad));
                }
            }
            for (int i = 0; i < rings; i++)
                for (int s = 0; s < Around; s++)
                {
                    // v0 is a vertex on ring i and v1 the same angle on ring i + 1; each quad
                    // between them becomes two triangles.
                    int v0 = i * (Around + 1) + s, v1 = v0 + Around + 1;
                    st.Add(v0); st.Add(v1); st.Add(v0 + 1);
                    st.Add(v0 + 1); st.Add(v1); st.Add(v1 + 1);
                }
            // The shaft has no caps, so outward is taken radially in X/Z rather than from a point.
            Orient(sv, st, 0, st.Count, null);
            shaft = Finish("Shaft", sv, st);

            // Base: moulded profile over a square plinth.
            baseMesh = Lathe("Base", new[] {
                new Vector2(1.35f, 0.18f), new Vector2(1.36f, 0.24f), new Vector2(1.30f, 0.34f),
                new Vector2(1.18f, 0.40f), new Vector2(1.08f, 0.46f), new Vector2(1.12f, 0.56f),
                new Vector2(1.08f, 0.66f), new Vector2(1.0f, 0.72f), new Vector2(0.98f, 0.82f), new Vector2(0.95f, 0.90f),
                new Vector2(0f, 0.90f),
            }, true);

            // Capital: flaring profile topped with a square abacus.
            capital = Lathe("Capital", new[] {
                new Vector2(0f, 0f), new Vector2(0.9f, 0f), new Vector2(0.95f, 0.08f),
                new Vector2(1.05f, 0.2f), new Vector2(1.22f, 0.32f), new Vector2(1.32f, 0.40f), new Vector2(0f, 0.40f),
            }, false, 0.4f, 1.45f, 0.20f);

            ring = Lathe("Ring", new[] {
                new Vector2(0.92f, -0.04f), new Vector2(1.0f, -0.03f), new Vector2(1.04f, 0f),
                new Vector2(1.0f, 0.03f), new Vector2(0.92f, 0.04f),
            }, false);
        }

        // Surface lathed from a profile, with an optional square plinth and an optional box abacus
        // starting at abacusY, all in one mesh.
        static Mesh Lathe(string name, Vector2[] profile, bool withPlinth, float abacusY = -1f, float abacusHalf = 0f, float abacusH = 0f)
        {
            var v = new List<Vector3>(); var t = new List<int>();
            const int n = 64;
            for (int i = 0; i < profile.Length; i++)
                for (int s = 0; s <= n; s++)
                {
                    float a = s / (float)n * Mathf.PI * 2f;
                    v.Add(new Vector3(Mathf.Cos(a) * profile[i].x, profile[i].y, Mathf.Sin(a) * profile[i].x));
                }
            // A profile of k points gives k − 1 bands, each 64 quads around.
            for (int i = 0; i < profile.Length - 1; i++)
                for (int s = 0; s < n; s++)
                {
                    int v0 = i * (n + 1) + s, v1 = v0 + n + 1;
                    t.Add(v0); t.Add(v1); t.Add(v0 + 1);
                    t.Add(v0 + 1); t.Add(v1); t.Add(v1 + 1);
                }
            float top = float.MinValue, bottom = float.MaxValue;
            foreach (var p in profile) { bottom = Mathf.Min(bottom, p.y); top = Mathf.Max(top, p.y); }
            // Orients from the profile's mid-height, so closing points at x = 0 form discs that
            // face up or down; for the base, y spans 0.18 to 0.90, giving a centre at 0.54.
            Orient(v, t, 0, t.Count, new Vector3(0f, (top + bottom) / 2f, 0f));
            if (withPlinth)
            {
                int mStart = t.Count;
                // Half-height 0.09 centred at 0.09 spans y 0 to 0.18, filling the gap below the
                // base profile's first point.
                Box(v, t, new Vector3(0f, 0.09f, 0f), new Vector3(1.45f, 0.09f, 1.45f));
                Orient(v, t, mStart, t.Count, new Vector3(0f, 0.09f, 0f));
            }
            if (abacusY >= 0f)
            {
                int mStart = t.Count;
                // For the capital, abacusY 0.4 and abacusH 0.2 put the centre at 0.5, so the box
                // spans 0.4 to 0.6 and sits on the profile's top disc.
                var c = new Vector3(0f, abacusY + abacusH / 2f, 0f);
                Box(v, t, c, new Vector3(abacusHalf, abacusH / 2f, abacusHalf));
                Orient(v, t, mStart, t.Count, c);
            }
            return Finish(name, v, t);
        }

        static void Box(List<Vector3> v, List<int> t, Vector3 c, Vector3 h)
        {
            var dirs = new[] { Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back };
            foreach (var d in dirs)
            {
                // For the top and bottom faces d is parallel to Vector3.up, so right is used
                // instead to keep the cross product non-zero.
                var up = Mathf.Abs(d.y) > 0.5f ? Vector3.right : Vector3.up;
                var right = Vector3.Cross(d, up);
                int s = v.Count;
                // p is the face centre, pushed out along d by the half-extent; winding here is
                // arbitrary because Orient fixes it afterward.
                var p = c + Vector3.Scale(d, h);
                var u = Vector3.Scale(up, h);
                var r = Vector3.Scale(right, h);
                v.Add(p - u - r); v.Add(p - u + r); v.Add(p + u + r); v.Add(p + u - r);
                t.Add(s); t.Add(s + 1); t.Add(s + 2); t.Add(s); t.Add(s + 2); t.Add(s + 3);
            }
        }

        // Flip triangles added between tri indices from..to so their normals point away from center.
        // center == null: radially outward in X/Z; otherwise outward from the given point.
        static void Orient(List<Vector3> v, List<int> t, int from, int to, Vector3? center)
        {
            for (int i = from; i < to; i += 3)
            {
                var a = v[t[i]]; var b = v[t[i + 1]]; var c = v[t[i + 2]];
                var n = Vector3.Cross(b - a, c - a);
                var m = (a + b + c) / 3f;
                var outward = center.HasValue ? (m - center.Value) : new Vector3(m.x, 0f, m.z);
                // Swapping two indices reverses the winding and flips the face normal; Finish's
                // RecalculateNormals then derives vertex normals from these windings.
                if (Vector3.Dot(n, outward) < 0f) { int tmp = t[i + 1]; t[i + 1] = t[i + 2]; t[i + 2] = tmp; }
            }
        }

        static Mesh Finish(string name, List<Vector3> v, List<int> t)
        {
            var mesh = new Mesh { name = name };
            mesh.SetVertices(v);
            mesh.SetTriangles(t, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}

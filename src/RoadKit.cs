using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Realm
{
    /// <summary>
    /// Draped road surfacing. Builds a thin ribbon along a smoothed spline through the waypoints, draped to the dune surface,
    /// with an optional wider shoulder strip beneath it.
    /// </summary>
    public static class RoadKit
    {
        public static GameObject Road(Transform parent, IList<Vector3> waypoints, float width, Material surface, Material shoulder = null,
                                      float shoulderExtra = 1.6f, bool capStart = true, bool capEnd = true, float lift = 0.035f, float uvPerMetre = 0.22f)
        {
            // Sampled roughly every metre of flat distance; fewer than two points yields no road
            // and a null result.
            var pts = Sample(waypoints, 1);
            if (pts.Count < 2) return null;
            var root = new GameObject("Road"); root.transform.SetParent(parent, false);
            if (shoulder != null)
                Attach(root.transform, "Shoulder", Strip(pts, width + shoulderExtra, lift - 0.012f, uvPerMetre * 0.5f, capStart, capEnd), shoulder);
            Attach(root.transform, "Surface", Strip(pts, width, lift, uvPerMetre, capStart, capEnd), surface);
            return root;
        }

        static void Attach(Transform parent, string name, Mesh m, Material mat)
        {
            var go = new GameObject(name); go.transform.SetParent(parent, false);
            go.transform.position = Vector3.zero;     // vertices are already in final world space; any inherited offset double-applies
            go.transform.rotation = Quaternion.identity;
            go.AddComponent<MeshFilter>().sharedMesh = m;
            var mr = go.AddComponent<MeshRenderer>(); mr.sharedMaterial = mat;
            mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = true;
        }

        // The routes are sparse corner waypoints; Catmull-Rom through them gives a smooth path sampled at roughly one point per
        // step of flat distance.
        static List<Vector3> Sample(IList<Vector3> w, float step)
        {
            var o = new List<Vector3>();
            if (w.Count < 2) return o;
            for (int i = 0; i < w.Count - 1; i++)
            {
                // End segments repeat the end waypoint as the missing neighbour, so the curve
                // still passes through the first and last points.
                var p0 = w[Mathf.Max(0, i - 1)]; var p1 = w[i]; var p2 = w[i + 1]; var p3 = w[Mathf.Min(w.Count - 1, i + 2)];
                // Step counts use ground distance only, so a steep 3 m rise over 1 m flat still
                // gets a single step.
                float len = Flat(p2 - p1).magnitude;
                int n = Mathf.Max(1, Mathf.CeilToInt(len / step));
                for (int k = 0; k < n; k++)
                {
                    float t = k / (float)n, t2 = t * t, t3 = t2 * t;
                    // Only the ground-plane position is kept; heights come from the terrain when the strip is built.
                    var p = 0.5f * (2 * p1 + (-p0 + p2) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t2 + (-p0 + 3 * p1 - 3 * p2 + p3) * t3);
                    o.Add(new Vector3(p.x, 0, p.z));
                }
            }
            // The loop stops short of t = 1 on each segment, so the final waypoint is added
            // explicitly.
            var last = w[w.Count - 1]; o.Add(new Vector3(last.x, 0, last.z));
            return o;
        }

        static Vector3 Flat(Vector3 v) { v.y = 0; return v; }

        static float Y(Vector3 p, float lift) => DuneTerrain.Height(p.x, p.z) + lift;

        static Mesh Strip(List<Vector3> pts, float width, float lift, float uvPerMetre, bool capStart, bool capEnd)
        {
            var v = new List<Vector3>(); var uv = new List<Vector2>(); var tri = new List<int>();
            // Central difference over neighbours; at either end it falls back to a one-sided
            // difference. Two coincident points give a zero tangent and a degenerate strip.
            Vector3 Tangent(int q) { var a = pts[Mathf.Min(pts.Count - 1, q + 1)]; var b = pts[Mathf.Max(0, q - 1)]; return Flat(a - b).normalized; }
            float half = width * 0.5f, dist = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                if (i > 0) dist += Flat(pts[i] - pts[i - 1]).magnitude;
                // Right is the tangent turned 90 degrees clockwise in the ground plane; for
                // tangent (0,0,1) it is (1,0,0).
                var t = Tangent(i); var right = new Vector3(t.z, 0, -t.x);
                var l = pts[i] - right * half; var r = pts[i] + right * half;
                // Both edges are draped to the terrain height at their own position.
                l.y = Y(l, lift); r.y = Y(r, lift);
                v.Add(l); v.Add(r);
                // V runs along ground distance, so at 0.22 per metre the texture repeats about
                // every 4.5 m regardless of point spacing.
                uv.Add(new Vector2(0, dist * uvPerMetre)); uv.Add(new Vector2(1, dist * uvPerMetre));
                if (i > 0)
                {
                    int a = (i - 1) * 2;
                    // Each step adds a quad from the previous pair of vertices, wound so it faces
                    // upward.
                    tri.Add(a); tri.Add(a + 2); tri.Add(a + 1);
                    tri.Add(a + 1); tri.Add(a + 2); tri.Add(a + 3);
                }
            }
            if (capEnd) Cap(v, uv, tri, pts[pts.Count - 1], Tangent(pts.Count - 1), half, dist, lift, uvPerMetre);
            // The start cap uses the reversed tangent so its half-disc bulges backward past the
            // first point.
            if (capStart) Cap(v, uv, tri, pts[0], -Tangent(0), half, 0, lift, uvPerMetre);

            // 16-bit indices cover up to 65535 vertices; beyond the 65000 margin the mesh switches
            // to 32-bit.
            var m = new Mesh { name = "Road", indexFormat = v.Count > 65000 ? IndexFormat.UInt32 : IndexFormat.UInt16 };
            m.SetVertices(v); m.SetUVs(0, uv); m.SetTriangles(tri, 0);
            // Flat up normals rather than recomputed ones keep lighting even across the draped
            // bumps.
            var n = new Vector3[v.Count]; for (int i = 0; i < n.Length; i++) n[i] = Vector3.up;
            m.normals = n; m.RecalculateBounds(); return m;
        }

        // A rounded half-disc at the end of the strip, draped like the strip itself.
        static void Cap(List<Vector3> v, List<Vector2> uv, List<int> tri, Vector3 c, Vector3 t, float half, float dist, float lift, float uvPerMetre)
        {
            var right = new Vector3(t.z, 0, -t.x); int b = v.Count;
            var rim = c; rim.y = Y(c, lift);
            v.Add(rim); uv.Add(new Vector2(0.5f, dist * uvPerMetre));
            // Eleven rim points sweep 0 to 180 degrees from right through forward to left, forming
            // ten fan triangles around the centre vertex.
            for (int k = 0; k <= 10; k++)
            {
                float a = k / 10f * Mathf.PI;
                var d = (right * Mathf.Cos(a) + t * Mathf.Sin(a)) * half;
                var p = c + d; p.y = Y(p, lift);
                v.Add(p); uv.Add(new Vector2(0.5f + Vector3.Dot(d, right) / (half * 2), (dist + Vector3.Dot(d, t)) * uvPerMetre));
                if (k > 0) { tri.Add(b); tri.Add(b + k + 1); tri.Add(b + k); }
            }
        }
    }
}

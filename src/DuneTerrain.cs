using UnityEngine;

namespace Realm
{
    // The open desert: one continuous height field with the hub, quarry and
    // other pads flattened out of it, plus the ground raycast that replaces
    // the flat plane.
    public static class DuneTerrain
    {
        const float HalfSize = 232f;    // half the mesh's width
        const float Step = 1.5f;        // ~310² vertices
        const float MaxHeight = 7f;

        // Softened ridges from layered noise at several scales, faded out by
        // the flatten mask.
        public static float Height(float x, float z)
        {
            // The outer beach is exactly flat.
            if (x * x + z * z > 264f * 264f) return 0f;
            // The mask is 0 inside flat zones and 1 in the open desert, and it is applied last so
            // that every flat zone reads exactly 0.
            float bandMask = FlattenMask(x, z);
            if (bandMask <= 0f) return 0f;

            float broad = Mathf.PerlinNoise(x * 0.016f + 31.7f, z * 0.021f + 12.3f);
            // Folding the noise around 0.5 turns its smooth hills into peaked ridge lines.
            float swell = 1f - Mathf.Abs(2f * broad - 1f);
            float fine = Mathf.PerlinNoise(x * 0.05f + 3.1f, z * 0.05f + 19.4f);
            float band = Mathf.PerlinNoise(x * 0.007f + 71.2f, z * 0.007f + 5.5f);
            float sharp = Mathf.PerlinNoise(x * 0.11f + 44.4f, z * 0.07f + 8.8f);
            float crest = 1f - Mathf.Abs(2f * sharp - 1f);
            // The band noise scales the main dunes between 0.55× and 1.45× over large distances.
            // The result can run somewhat past MaxHeight where the noise terms are high.
            float shape = ((swell * swell * 0.75f + fine * 0.28f) * (0.55f + band * 0.9f)
                + crest * crest * 0.09f) * MaxHeight;
            return shape * bandMask;
        }

        public static float Height(Vector3 p) => Height(p.x, p.z);
        public static Vector3 OnGround(Vector3 p) => new Vector3(p.x, Height(p.x, p.z), p.z);

        // The hub, quarry, pit, landmarks, gate plaza and road stand flat;
        // elsewhere the dunes rise in full.
        static float FlattenMask(float x, float z)
        {
            var p = new Vector3(x, 0f, z);
            // The hub is flat within 16 units of the origin and blends to full dunes by 30.
            float m = Smooth(p.magnitude, 16f, 30f);
            m = Mathf.Min(m, Smooth((p - RealmGame.QuarryCenter).magnitude, 20f, 31f));
            m = Mathf.Min(m, Smooth((p - RealmGame.PitCenter).magnitude, 22f, 34f));
            m = Mathf.Min(m, Smooth((p - RealmGame.WarriorsPoint).magnitude, 10f, 20f));
            m = Mathf.Min(m, Smooth((p - new Vector3(17f, 0f, -3f)).magnitude, 7f, 15f));
            m = Mathf.Min(m, Smooth((p - Regions.HollowMouth).magnitude, 9f, 20f));
            // The gate plaza is a flat rectangle north of the hub.
            float dx = Mathf.Max(0f, Mathf.Abs(x) - 57.600002f);
            float dz = Mathf.Max(0f, 75.200005f - z, z - 179.2f);
            m = Mathf.Min(m, Smooth(Mathf.Sqrt(dx * dx + dz * dz), 0f, 12f));
            m = Mathf.Min(m, Smooth(RealmGame.DuneRoadDistance(p), 4f, 12f));
            return m;
        }

        static float Smooth(float d, float inner, float outer) =>
            Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(inner, outer, d));

        static float DistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            var ab = b - a;
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude);
            return (p - (a + ab * t)).magnitude;
        }

        // Where a ray meets the ground. Downward rays march the height field
        // in half-unit steps, then bisect between the last above-ground sample
        // and the first hidden one. Level or upward rays fall back to the
        // y = 0 plane.
        public static Vector3 Raycast(Ray ray)
        {
            // Rays that are level, rising or nearly flat cannot be marched toward the ground, so
            // they use the y = 0 plane. A miss returns the ray's origin.
            if (ray.direction.y >= -1e-3f)
            {
                var plane = new Plane(Vector3.up, Vector3.zero);
                return plane.Raycast(ray, out float t) ? ray.GetPoint(t) : ray.origin;
            }
            float above = 0f;
            // The march covers 400 units along the ray. A ray that finds no ground lands on the
            // surface under its last sample.
            for (float t = 0.5f; t < 400f; t += 0.5f)
            {
                var p = ray.GetPoint(t);
                if (p.y <= Height(p.x, p.z))
                {
                    float a = above, b = t;
                    // Ten halvings shrink the 0.5-unit bracket to about 0.0005 units.
                    for (int i = 0; i < 10; i++)
                    {
                        float m = 0.5f * (a + b);
                        var q = ray.GetPoint(m);
                        if (q.y <= Height(q.x, q.z)) b = m; else a = m;
                    }
                    // OnGround snaps y onto the height field so the result lies exactly on the
                    // surface.
                    return OnGround(ray.GetPoint(b));
                }
                above = t;
            }
            return OnGround(ray.GetPoint(above));
        }

        public static GameObject Build(Transform parent, Color sand)
        {
            // This gives 311 vertices per side, about 96.7k in total, which is past the 65535
            // limit of 16-bit indices and so needs UInt32 below.
            int n = Mathf.CeilToInt(HalfSize * 2 / Step) + 1;
            var verts = new Vector3[n * n];
            var uvs = new Vector2[n * n];
            for (int j = 0; j < n; j++)
                for (int i = 0; i < n; i++)
                {
                    float x = -HalfSize + i * Step, z = -HalfSize + j * Step;
                    float h = Height(x, z);
                    verts[j * n + i] = new Vector3(x, h, z);
                    uvs[j * n + i] = new Vector2(x, z) / 6f;
                }
            int[] tris = new int[(n - 1) * (n - 1) * 6];
            int t = 0;
            for (int j = 0; j < n - 1; j++)
                for (int i = 0; i < n - 1; i++)
                {
                    int a = j * n + i;
                    // Two triangles per grid cell. The winding order a, a+n, a+1 keeps the faces
                    // pointing up in Unity.
                    tris[t++] = a; tris[t++] = a + n; tris[t++] = a + 1;
                    tris[t++] = a + 1; tris[t++] = a + n; tris[t++] = a + n + 1;
                }
            var mesh = new Mesh { name = "Dunes", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32, vertices = verts, uv = uvs, triangles = tris };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            var go = new GameObject("Dunes");
            go.transform.SetParent(parent, false);
            go.isStatic = true;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = Mats.Surface(ProcTex.SandAlbedo, ProcTex.SandNormal,
                Vector2.one, new Color(.78f, .74f, .72f), 0.08f, 0.90f);
            // Tangents are computed after the normals, because the normal-mapped sand needs both.
            mesh.RecalculateTangents();
            mr.receiveShadows = true;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            return go;
        }
    }
}

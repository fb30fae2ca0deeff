// Stand-in for the Unity engine: PrimitiveType, the primitive meshes and GameObject.CreatePrimitive.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Plane, which is 4 in Unity, is not defined here, so CreatePrimitive cannot make one in this
    /// stub.
    /// </summary>
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Quad = 5 }

    public sealed partial class GameObject
    {
        // A named object with a MeshFilter holding the shared primitive mesh, a MeshRenderer with the
        // default material and the primitive's collider, at the engine's sizes (cube 1, sphere
        // diameter 1, capsule and cylinder 2 tall with radius 0.5, quad 1x1 in the XY plane).
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Primitives.Get(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = Primitives.DefaultMaterial;
            switch (type)
            {
                case PrimitiveType.Cube:
                    { var c = go.AddComponent<BoxCollider>(); c.center = Vector3.zero; c.size = Vector3.one; break; }
                // The quad gets a flat BoxCollider here, while Unity gives a Quad primitive a
                // MeshCollider built from its mesh.
                case PrimitiveType.Quad:
                    { var c = go.AddComponent<BoxCollider>(); c.center = Vector3.zero; c.size = new Vector3(1f, 1f, 0f); break; }
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>(); break; // radius 0.5 by default
                default:
                    { var c = go.AddComponent<CapsuleCollider>(); c.center = Vector3.zero; c.height = 2f; c.radius = 0.5f; break; }
            }
            return go;
        }
    }

    internal static class Primitives
    {
        static readonly Dictionary<PrimitiveType, Mesh> meshes = new Dictionary<PrimitiveType, Mesh>();
        static Material defaultMaterial;

        internal static Material DefaultMaterial
        {
            get
            {
                if (defaultMaterial == null) defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
                return defaultMaterial;
            }
        }

        internal static Mesh Get(PrimitiveType t)
        {
            if (meshes.TryGetValue(t, out var m) && m != null) return m;
            switch (t)
            {
                case PrimitiveType.Cube: m = Cube(); break;
                case PrimitiveType.Sphere: m = Sphere(); break;
                case PrimitiveType.Capsule: m = Capsule(); break;
                case PrimitiveType.Cylinder: m = Cylinder(); break;
                default: m = Quad(); break;
            }
            return meshes[t] = m;
        }

        // Faces are wound clockwise seen from outside: normal = cross(b - a, c - a).
        static void Quad4(List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> tri,
            Vector3 p00, Vector3 p10, Vector3 p01, Vector3 p11, Vector3 normal)
        {
            int b = v.Count;
            v.Add(p00); v.Add(p10); v.Add(p01); v.Add(p11);
            for (int i = 0; i < 4; i++) n.Add(normal);
            uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(1, 0)); uv.Add(new Vector2(0, 1)); uv.Add(new Vector2(1, 1));
            // p00,p10 along u; p00,p01 along v. Orient so the face normal matches.
            var fn = Vector3.Cross(p11 - p00, p10 - p00);
            if (Vector3.Dot(fn, normal) >= 0) { tri.Add(b); tri.Add(b + 3); tri.Add(b + 1); tri.Add(b + 3); tri.Add(b); tri.Add(b + 2); }
            else { tri.Add(b); tri.Add(b + 1); tri.Add(b + 3); tri.Add(b + 3); tri.Add(b + 2); tri.Add(b); }
        }

        static Mesh Quad()
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
            Quad4(v, n, uv, t, new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0), new Vector3(-.5f, .5f, 0), new Vector3(.5f, .5f, 0), Vector3.back);
            return Mesh.Build("Quad", v, n, uv, t);
        }

        static Mesh Cube()
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
            Vector3[] axes = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            foreach (var f in axes)
            {
                Vector3 u = Mathf.Abs(f.y) > 0.5f ? Vector3.right : Vector3.up;
                Vector3 w = Vector3.Cross(f, u);
                Vector3 c = f * 0.5f; u *= 0.5f; w *= 0.5f;
                Quad4(v, n, uv, t, c - u - w, c + w - u, c + u - w, c + u + w, f);
            }
            return Mesh.Build("Cube", v, n, uv, t);
        }

        // A latitude/longitude grid; ring(i) gives row i's height, radius and v texture coordinate.
        static void Grid(List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> t, int rows, int seg,
            Func<int, (float y, float r, float vCoord)> ring, Func<Vector3, float, Vector3> normalOf)
        {
            int start = v.Count;
            for (int i = 0; i <= rows; i++)
            {
                var (y, r, vc) = ring(i);
                for (int j = 0; j <= seg; j++)
                {
                    float a = j * 2f * MathF.PI / seg;
                    var p = new Vector3(MathF.Cos(a) * r, y, MathF.Sin(a) * r);
                    v.Add(p); n.Add(normalOf(p, a)); uv.Add(new Vector2((float)j / seg, vc));
                }
            }
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < seg; j++)
                {
                    int a = start + i * (seg + 1) + j, b = a + 1, c = a + seg + 1, d = c + 1;
                    AddTri(v, n, t, a, c, b); AddTri(v, n, t, b, c, d);
                }
        }

        // Adds a triangle wound so that its face normal agrees with the vertices' normals.
        static void AddTri(List<Vector3> v, List<Vector3> n, List<int> t, int a, int b, int c)
        {
            var fn = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
            if (fn.sqrMagnitude < 1e-14f) return; // degenerate (pole rows)
            if (Vector3.Dot(fn, n[a] + n[b] + n[c]) < 0) { int s = b; b = c; c = s; }
            t.Add(a); t.Add(b); t.Add(c);
        }

        static Mesh Sphere()
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
            const int rows = 16, seg = 24;
            Grid(v, n, uv, t, rows, seg, i =>
            {
                float phi = MathF.PI * i / rows;
                return (-0.5f * MathF.Cos(phi), 0.5f * MathF.Sin(phi), (float)i / rows);
            }, (p, a) => p.normalized);
            return Mesh.Build("Sphere", v, n, uv, t);
        }

        static Mesh Capsule()
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
            const int half = 8, seg = 24;
            // rows 0..half: lower hemisphere centred at y=-0.5; rows half+1..2*half+1: upper at y=+0.5.
            int rows = 2 * half + 1;
            Func<int, (float, float, float)> ring = i =>
            {
                bool upper = i > half;
                int k = upper ? i - 1 : i;              // 0..2*half over both caps
                float phi = MathF.PI * k / (2 * half);  // 0 at the bottom pole, pi at the top
                float y = -0.5f * MathF.Cos(phi) + (upper ? 0.5f : -0.5f);
                return (y, 0.5f * MathF.Sin(phi), (y + 1f) / 2f);
            };
            Grid(v, n, uv, t, rows, seg, ring, (p, a) =>
            {
                var c = new Vector3(0, p.y > 0 ? 0.5f : -0.5f, 0);
                return (p - c).normalized;
            });
            return Mesh.Build("Capsule", v, n, uv, t);
        }

        static Mesh Cylinder()
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
            const int seg = 24;
            Grid(v, n, uv, t, 1, seg, i => (i == 0 ? -1f : 1f, 0.5f, (float)i), (p, a) => new Vector3(p.x, 0, p.z).normalized);
            foreach (float y in new[] { -1f, 1f })
            {
                int c = v.Count;
                var up = y > 0 ? Vector3.up : Vector3.down;
                v.Add(new Vector3(0, y, 0)); n.Add(up); uv.Add(new Vector2(0.5f, 0.5f));
                for (int j = 0; j <= seg; j++)
                {
                    float a = j * 2f * MathF.PI / seg;
                    v.Add(new Vector3(MathF.Cos(a) * 0.5f, y, MathF.Sin(a) * 0.5f)); n.Add(up);
                    uv.Add(new Vector2(0.5f + MathF.Cos(a) * 0.5f, 0.5f + MathF.Sin(a) * 0.5f));
                }
                for (int j = 0; j < seg; j++) AddTri(v, n, t, c, c + 1 + j, c + 2 + j);
            }
            return Mesh.Build("Cylinder", v, n, uv, t);
        }
    }
}

// Stand-in for the Unity engine: Mesh (real vertex data, normals and bounds), CombineInstance and MeshFilter.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        readonly Vector2[][] uvs = new Vector2[8][];
        readonly List<int[]> subs = new List<int[]> { new int[0] };
        Bounds box;

        public Mesh() { name = ""; }

        /// <summary>
        /// Get-only here, while Unity's Mesh.bounds can also be assigned directly.
        /// </summary>
        public Bounds bounds => box;
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        /// <summary>
        /// Always true in this stub, while in Unity a mesh whose data is not kept readable on the
        /// CPU gives false.
        /// </summary>
        public bool isReadable => true;
        internal bool dynamic;

        public Vector3[] vertices
        {
            get => (Vector3[])verts.Clone();
            set => verts = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }
        public Vector3[] normals
        {
            get => (Vector3[])norms.Clone();
            set => norms = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }
        public Vector2[] uv
        {
            get => uvs[0] == null ? new Vector2[0] : (Vector2[])uvs[0].Clone();
            set => uvs[0] = value == null ? null : (Vector2[])value.Clone();
        }
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in subs) all.AddRange(s); return all.ToArray(); }
            set { subs.Clear(); subs.Add(value == null ? new int[0] : (int[])value.Clone()); RecalculateBounds(); }
        }
        public int subMeshCount
        {
            get => subs.Count;
            set
            {
                int n = Math.Max(0, value);
                while (subs.Count > n) subs.RemoveAt(subs.Count - 1);
                while (subs.Count < n) subs.Add(new int[0]);
            }
        }
        internal int vertexCount => verts.Length;
        internal int[] GetSub(int i) => i >= 0 && i < subs.Count ? subs[i] : new int[0];
        internal Vector2[] GetUV(int ch) => uvs[ch];

        public void MarkDynamic() { dynamic = true; }
        public void SetVertices(List<Vector3> inVertices) { verts = inVertices == null ? new Vector3[0] : inVertices.ToArray(); }
        public void GetVertices(List<Vector3> outVertices) { outVertices.Clear(); outVertices.AddRange(verts); }
        public void SetNormals(List<Vector3> inNormals) { norms = inNormals == null ? new Vector3[0] : inNormals.ToArray(); }
        public void SetUVs(int channel, List<Vector2> inUVs)
        {
            if (channel < 0 || channel >= uvs.Length) throw new ArgumentOutOfRangeException(nameof(channel));
            uvs[channel] = inUVs == null ? null : inUVs.ToArray();
        }
        /// <summary>
        /// A submesh index at or past subMeshCount grows the list with empty submeshes here until
        /// it fits, while Unity reports an error and leaves the mesh unchanged.
        /// </summary>
        public void SetTriangles(List<int> inTriangles, int submesh)
        {
            if (submesh < 0) throw new ArgumentOutOfRangeException(nameof(submesh));
            while (subs.Count <= submesh) subs.Add(new int[0]);
            subs[submesh] = inTriangles == null ? new int[0] : inTriangles.ToArray();
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { box = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 lo = verts[0], hi = verts[0];
            foreach (var v in verts) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
            box = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        // Per-vertex sum of the area-weighted normals of the faces that use the vertex
        // (clockwise front faces, as the engine draws them).
        public void RecalculateNormals()
        {
            var acc = new Vector3[verts.Length];
            foreach (var s in subs)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    int a = s[i], b = s[i + 1], c = s[i + 2];
                    if (a >= verts.Length || b >= verts.Length || c >= verts.Length) continue;
                    var n = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                    acc[a] += n; acc[b] += n; acc[c] += n;
                }
            for (int i = 0; i < acc.Length; i++)
            {
                float m = acc[i].magnitude;
                acc[i] = m > 1e-12f ? acc[i] / m : Vector3.zero;
            }
            norms = acc;
        }

        /// <summary>
        /// Empty body here, so no tangents are ever produced, unlike Unity, which computes
        /// per-vertex tangents from the normals and the first UV channel.
        /// </summary>
        public void RecalculateTangents() { }

        /// <summary>
        /// Only positions, normals, the first UV channel and triangles are combined here, while
        /// Unity also carries over the other UV channels, vertex colours and tangents.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var t = new List<Vector2>();
            var tris = new List<List<int>>();
            bool anyNormals = false, anyUV = false;
            foreach (var ci in combine) if ((object)ci.mesh != null) { anyNormals |= ci.mesh.norms.Length > 0; anyUV |= ci.mesh.uvs[0] != null; }
            foreach (var ci in combine)
            {
                var m = ci.mesh;
                if ((object)m == null) continue;
                int baseIndex = v.Count;
                Matrix4x4 mat = ci.transform;
                Vector3 origin = useMatrices ? mat.MultiplyPoint3x4(Vector3.zero) : Vector3.zero;
                for (int i = 0; i < m.verts.Length; i++)
                {
                    v.Add(useMatrices ? mat.MultiplyPoint3x4(m.verts[i]) : m.verts[i]);
                    if (anyNormals)
                    {
                        Vector3 nn = i < m.norms.Length ? m.norms[i] : Vector3.zero;
                        if (useMatrices) nn = (mat.MultiplyPoint3x4(nn) - origin).normalized;
                        n.Add(nn);
                    }
                    if (anyUV) t.Add(m.uvs[0] != null && i < m.uvs[0].Length ? m.uvs[0][i] : Vector2.zero);
                }
                var src = m.GetSub(ci.subMeshIndex);
                if (mergeSubMeshes && tris.Count == 0) tris.Add(new List<int>());
                var dst = mergeSubMeshes ? tris[0] : new List<int>();
                if (!mergeSubMeshes) tris.Add(dst);
                foreach (int idx in src) dst.Add(idx + baseIndex);
            }
            verts = v.ToArray();
            norms = n.ToArray();
            for (int c = 0; c < uvs.Length; c++) uvs[c] = null;
            if (anyUV) uvs[0] = t.ToArray();
            subs.Clear();
            foreach (var l in tris) subs.Add(l.ToArray());
            if (subs.Count == 0) subs.Add(new int[0]);
            RecalculateBounds();
        }

        // Copies another mesh's data into this one (SkinnedMeshRenderer.BakeMesh: no skinning here).
        internal void CopyFrom(Mesh m)
        {
            verts = (Vector3[])m.verts.Clone();
            norms = (Vector3[])m.norms.Clone();
            for (int c = 0; c < uvs.Length; c++) uvs[c] = m.uvs[c] == null ? null : (Vector2[])m.uvs[c].Clone();
            subs.Clear();
            foreach (var s in m.subs) subs.Add((int[])s.Clone());
            box = m.box;
        }

        // Builds a mesh from plain arrays (the primitives).
        internal static Mesh Build(string name, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> tris)
        {
            var m = new Mesh { name = name };
            m.verts = v.ToArray(); m.norms = n.ToArray(); m.uvs[0] = uv.ToArray();
            m.subs[0] = tris.ToArray();
            m.RecalculateBounds();
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}

// Stand-in for the Unity engine: a broad phase for the physics queries. Colliders' world boxes are
// filed in square cells on the ground plane at each sync; a box refreshed since then (a moved
// character) is checked as a loose one until the next sync.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PhysicsGrid
    {
        const float Cell = 8f;
        const int MaxCells = 64;                            // a larger box is checked by every query
        static readonly Dictionary<long, List<Collider>> cells = new Dictionary<long, List<Collider>>();
        static readonly List<Collider> wide = new List<Collider>(), loose = new List<Collider>();
        static int stamp;

        static long Key(int x, int z) => ((long)x << 32) ^ (uint)z;
        static int C(float v) => (int)Math.Floor(v / Cell);

        internal static void Rebuild(List<Collider> all)
        {
            foreach (var l in cells.Values) l.Clear();
            wide.Clear();
            foreach (var c in loose) c.loose = false;
            loose.Clear();
            foreach (var c in all)
            {
                c.gridded = false;
                if (!c.hasCache || c.destroyed) continue;
                c.gMin = c.cMin; c.gMax = c.cMax; c.gridded = true;
                int x0 = C(c.cMin.x), x1 = C(c.cMax.x), z0 = C(c.cMin.z), z1 = C(c.cMax.z);
                if ((long)(x1 - x0 + 1) * (z1 - z0 + 1) > MaxCells) { wide.Add(c); continue; }
                for (int x = x0; x <= x1; x++)
                    for (int z = z0; z <= z1; z++)
                    {
                        if (!cells.TryGetValue(Key(x, z), out var l)) cells[Key(x, z)] = l = new List<Collider>();
                        l.Add(c);
                    }
            }
        }

        // A box refreshed outside a sync that left the cells it was filed in.
        internal static void Moved(Collider c)
        {
            if (c.loose || (c.gridded && Contains(c.gMin, c.gMax, c.cMin, c.cMax))) return;
            c.loose = true; loose.Add(c);
        }

        static bool Contains(Vector3 omin, Vector3 omax, Vector3 min, Vector3 max) =>
            min.x >= omin.x && min.z >= omin.z && max.x <= omax.x && max.z <= omax.z;

        /// <summary>Every collider whose box may overlap min..max on the ground plane, each once.</summary>
        internal static void Query(Vector3 min, Vector3 max, List<Collider> found)
        {
            found.Clear();
            stamp++;
            int x0 = C(min.x), x1 = C(max.x), z0 = C(min.z), z1 = C(max.z);
            if ((long)(x1 - x0 + 1) * (z1 - z0 + 1) > 4 * MaxCells) { found.AddRange(Physics.all); return; }
            for (int x = x0; x <= x1; x++)
                for (int z = z0; z <= z1; z++)
                    if (cells.TryGetValue(Key(x, z), out var l))
                        foreach (var c in l) Add(c, found);
            foreach (var c in wide) Add(c, found);
            foreach (var c in loose) Add(c, found);
        }

        static void Add(Collider c, List<Collider> found)
        {
            if (c.queryStamp == stamp) return;
            c.queryStamp = stamp; found.Add(c);
        }
    }
}

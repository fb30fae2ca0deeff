// Stand-in for the Unity engine: Physics queries (CheckBox, OverlapBox, RaycastAll, SphereCast)
// against the colliders' cached world boxes, RaycastHit and QueryTriggerInteraction.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Scene queries answered from each collider's cached axis-aligned world box. Candidates come
    /// from PhysicsGrid and are filtered by Usable before the boxes are tested. Results therefore
    /// follow the boxes rather than the exact shapes that Unity tests. A collider moved since the
    /// last refresh is still found where it was.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        internal Collider hitCollider;
        internal float hitDistance;
        internal Vector3 hitPoint;
        public Collider collider => hitCollider;
        public float distance => hitDistance;
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);      // every layer but "Ignore Raycast"
        internal static readonly List<Collider> all = new List<Collider>();

        internal static void Register(Collider c)
        {
            if (c.regIndex >= 0) return;
            c.regIndex = all.Count; all.Add(c); c.hasCache = false;
        }

        internal static void Unregister(Collider c)
        {
            int i = c.regIndex;
            if (i < 0 || i >= all.Count || all[i] != (object)c) return;
            int last = all.Count - 1;
            all[i] = all[last]; all[i].regIndex = i;
            all.RemoveAt(last);
            c.regIndex = -1; c.hasCache = false;
        }

        /// <summary>Colliders added or moved since the last sync become visible to queries.</summary>
        public static void SyncTransforms()
        {
            syncing = true;
            for (int i = 0; i < all.Count; i++) { var c = all[i]; if (!c.destroyed) c.Refresh(); }
            syncing = false;
            PhysicsGrid.Rebuild(all);
        }

        internal static bool syncing;
        static readonly List<Collider> candidates = new List<Collider>();

        // Frame hook: called at the start of each frame.
        internal static void AutoSync() => SyncTransforms();

        static bool Usable(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if (!c.hasCache || !c.enabled || c.destroyed) return false;
            var g = c.gameObject;
            if (g is null || !g.activeInHierarchy) return false;
            if ((layerMask & (1 << (g.layer & 31))) == 0) return false;
            // UseGlobal is treated like Collide here, whereas Unity decides by
            // Physics.queriesHitTriggers.
            return !(c.isTrigger && q == QueryTriggerInteraction.Ignore);
        }

        internal static bool Overlaps(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax) =>
            amin.x < bmax.x && bmin.x < amax.x && amin.y < bmax.y && bmin.y < amax.y && amin.z < bmax.z && bmin.z < amax.z;

        static void BoxOf(Vector3 center, Vector3 halfExtents, Quaternion orientation, out Vector3 min, out Vector3 max)
        {
            var e = Collider.Abs(orientation * new Vector3(1f, 0f, 0f)) * Math.Abs(halfExtents.x)
                  + Collider.Abs(orientation * new Vector3(0f, 1f, 0f)) * Math.Abs(halfExtents.y)
                  + Collider.Abs(orientation * new Vector3(0f, 0f, 1f)) * Math.Abs(halfExtents.z);
            min = center - e; max = center + e;
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // A rotated query box becomes the axis-aligned box around it. CheckBox and OverlapBox
            // can therefore report colliders near its corners that Unity's oriented test would
            // miss.
            BoxOf(center, halfExtents, orientation, out var min, out var max);
            PhysicsGrid.Query(min, max, candidates);
            foreach (var c in candidates)
                if (Usable(c, layermask, queryTriggerInteraction) && Overlaps(min, max, c.cMin, c.cMax)) return true;
            return false;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            BoxOf(center, halfExtents, orientation, out var min, out var max);
            var found = new List<Collider>();
            PhysicsGrid.Query(min, max, candidates);
            foreach (var c in candidates)
                if (Usable(c, layerMask, queryTriggerInteraction) && Overlaps(min, max, c.cMin, c.cMax)) found.Add(c);
            return found.ToArray();
        }

        // Entry distance of a ray into a box; false when it misses, starts inside or enters past maxDistance.
        static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float maxDistance, out float enter)
        {
            float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity;
            enter = 0f;
            for (int k = 0; k < 3; k++)
            {
                float ok = o[k], dk = d[k], lo = min[k], hi = max[k];
                if (Math.Abs(dk) < 1e-12f) { if (ok < lo || ok > hi) return false; continue; }
                float a = (lo - ok) / dk, b = (hi - ok) / dk;
                if (a > b) { var s = a; a = b; b = s; }
                if (a > t0) t0 = a;
                if (b < t1) t1 = b;
                if (t0 > t1) return false;
            }
            if (t0 < 0f || t0 > maxDistance) return false;
            enter = t0;
            return true;
        }

        /// <summary>Every collider the ray enters within maxDistance, triggers included, in no particular order.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            var o = ray.origin; var d = ray.direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in all)
            {
                if (!Usable(c, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal)) continue;
                if (Slab(o, d, c.cMin, c.cMax, maxDistance, out float t))
                    hits.Add(new RaycastHit { hitCollider = c, hitDistance = t, hitPoint = o + d * t });
            }
            return hits.ToArray();
        }

        /// <summary>The nearest collider a sphere swept along direction meets (colliders it starts in are skipped).</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            var d = direction.normalized;
            if (d.sqrMagnitude < 0.5f) return false;
            var r = new Vector3(radius, radius, radius);
            bool any = false; float best = float.PositiveInfinity;
            // Candidates are gathered only along the first 1000 units, so a farther collider is
            // not found even when maxDistance reaches it; Unity's SphereCast has no such limit.
            var end = origin + d * Math.Min(maxDistance, 1000f);
            PhysicsGrid.Query(Vector3.Min(origin, end) - r, Vector3.Max(origin, end) + r, candidates);
            foreach (var c in candidates)
            {
                if (!Usable(c, layerMask, queryTriggerInteraction)) continue;
                if (Slab(origin, d, c.cMin - r, c.cMax + r, maxDistance, out float t) && t < best)
                {
                    best = t; any = true;
                    hitInfo = new RaycastHit { hitCollider = c, hitDistance = t, hitPoint = origin + d * t };
                }
            }
            return any;
        }
    }
}

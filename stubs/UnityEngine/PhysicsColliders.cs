// Stand-in for the Unity engine: Collider, BoxCollider, SphereCollider, CapsuleCollider and
// CharacterController. Each keeps a world box (AABB) that the physics queries read; it is refreshed
// by Physics.SyncTransforms, at the start of each frame, and by CharacterController.Move.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Collider types whose shape is reduced to a world AABB. Refresh recomputes cMin and cMax only
    /// when a shape property was set or a local pose up the parent chain changed. It then hands the
    /// new box to PhysicsGrid. A box, sphere or capsule is thus solid out to its bounding box,
    /// including corners that a rotated box or a round shape leaves empty in Unity.
    /// </summary>
    public class Collider : Component
    {
        internal int regIndex = -1;
        internal bool hasCache;
        internal Vector3 cMin, cMax;               // cached world AABB
        internal Vector3 gMin, gMax;               // the box the broad phase filed it under
        internal bool gridded, loose;
        internal int queryStamp;
        bool enabledValue = true;

        internal Collider() { }

        /// <summary>A disabled collider takes no part in queries from that moment on.</summary>
        public bool enabled
        {
            get => enabledValue;
            set { bool was = enabledValue; enabledValue = value; if (value && !was && hasCache) Refresh(); }
        }
        public bool isTrigger { get; set; }

        protected internal override void OnEngineAttach() { base.OnEngineAttach(); Physics.Register(this); }
        protected internal override void OnEngineDestroy() { Physics.Unregister(this); base.OnEngineDestroy(); }

        // World AABB of the shape at the transform's current pose.
        internal virtual void Shape(out Vector3 min, out Vector3 max)
        {
            var p = transform.position; min = p; max = p;
        }

        // The box is recomputed only when the shape or a local pose up the parent chain changed.
        internal bool shapeDirty = true;
        Transform[] chain = new Transform[0];
        float[] pose = new float[0];

        internal void Refresh()
        {
            var tr = gameObject is null ? null : transform;
            if (tr is null) return;
            if (hasCache && !shapeDirty && SamePose(tr)) return;
            Shape(out cMin, out cMax);
            hasCache = true; shapeDirty = false;
            KeepPose(tr);
            if (!Physics.syncing) PhysicsGrid.Moved(this);
        }

        void KeepPose(Transform tr)
        {
            int n = 0;
            for (var t = tr; t is not null; t = t.parentT) n++;
            if (chain.Length != n) { chain = new Transform[n]; pose = new float[n * 10]; }
            int i = 0;
            for (var t = tr; t is not null; t = t.parentT, i++)
            {
                chain[i] = t;
                Vector3 p = t.localPosition, sc = t.localScale; Quaternion q = t.localRotation;
                int k = i * 10;
                pose[k] = p.x; pose[k + 1] = p.y; pose[k + 2] = p.z; pose[k + 3] = q.x; pose[k + 4] = q.y;
                pose[k + 5] = q.z; pose[k + 6] = q.w; pose[k + 7] = sc.x; pose[k + 8] = sc.y; pose[k + 9] = sc.z;
            }
        }

        bool SamePose(Transform tr)
        {
            int i = 0;
            for (var t = tr; t is not null; t = t.parentT, i++)
            {
                if (i >= chain.Length || !ReferenceEquals(chain[i], t)) return false;
                Vector3 p = t.localPosition, sc = t.localScale; Quaternion q = t.localRotation;
                int k = i * 10;
                if (pose[k] != p.x || pose[k + 1] != p.y || pose[k + 2] != p.z || pose[k + 3] != q.x || pose[k + 4] != q.y
                    || pose[k + 5] != q.z || pose[k + 6] != q.w || pose[k + 7] != sc.x || pose[k + 8] != sc.y || pose[k + 9] != sc.z) return false;
            }
            return i == chain.Length;
        }

        // Origin and the three scaled local axes of localToWorldMatrix.
        internal void Axes(out Vector3 o, out Vector3 ax, out Vector3 ay, out Vector3 az)
        {
            var m = transform.localToWorldMatrix;
            o = m.MultiplyPoint3x4(new Vector3(0f, 0f, 0f));
            ax = m.MultiplyPoint3x4(new Vector3(1f, 0f, 0f)) - o;
            ay = m.MultiplyPoint3x4(new Vector3(0f, 1f, 0f)) - o;
            az = m.MultiplyPoint3x4(new Vector3(0f, 0f, 1f)) - o;
        }

        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        // AABB of a capsule: segment a-b swept by radius r.
        internal static void CapsuleBox(Vector3 a, Vector3 b, float r, out Vector3 min, out Vector3 max)
        {
            var rr = new Vector3(r, r, r);
            min = Vector3.Min(a, b) - rr; max = Vector3.Max(a, b) + rr;
        }
    }

    public class BoxCollider : Collider
    {
        internal BoxCollider() { }
        public Vector3 center { get => c_; set { c_ = value; shapeDirty = true; } }
        Vector3 c_;
        public Vector3 size { get => s_; set { s_ = value; shapeDirty = true; } }
        Vector3 s_ = new Vector3(1f, 1f, 1f);

        internal override void Shape(out Vector3 min, out Vector3 max)
        {
            Axes(out var o, out var ax, out var ay, out var az);
            var c = center; var h = size * 0.5f;
            var wc = o + ax * c.x + ay * c.y + az * c.z;
            var e = Abs(ax) * Math.Abs(h.x) + Abs(ay) * Math.Abs(h.y) + Abs(az) * Math.Abs(h.z);
            min = wc - e; max = wc + e;
        }
    }

    public class SphereCollider : Collider
    {
        internal SphereCollider() { }
        public Vector3 center { get => c_; set { c_ = value; shapeDirty = true; } }
        Vector3 c_;
        public float radius { get => r_; set { r_ = value; shapeDirty = true; } }
        float r_ = 0.5f;

        internal override void Shape(out Vector3 min, out Vector3 max)
        {
            var wc = transform.TransformPoint(center);
            var s = Abs(transform.lossyScale);
            float r = Math.Abs(radius) * Math.Max(s.x, Math.Max(s.y, s.z));
            min = wc - new Vector3(r, r, r); max = wc + new Vector3(r, r, r);
        }
    }

    /// <summary>Along the local Y axis.</summary>
    public class CapsuleCollider : Collider
    {
        internal CapsuleCollider() { }
        public Vector3 center { get => c_; set { c_ = value; shapeDirty = true; } }
        Vector3 c_;
        public float radius { get => r_; set { r_ = value; shapeDirty = true; } }
        float r_ = 0.5f;
        public float height { get => h_; set { h_ = value; shapeDirty = true; } }
        float h_ = 2f;

        internal override void Shape(out Vector3 min, out Vector3 max)
        {
            Axes(out var o, out var ax, out var ay, out var az);
            var c = center;
            var wc = o + ax * c.x + ay * c.y + az * c.z;
            float r = Math.Abs(radius) * Math.Max(ax.magnitude, az.magnitude);
            float len = ay.magnitude;
            float half = Math.Max(0f, Math.Abs(height) * len * 0.5f - r);
            var dir = len > 1e-9f ? ay / len : new Vector3(0f, 1f, 0f);
            CapsuleBox(wc - dir * half, wc + dir * half, r, out min, out max);
        }
    }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    /// <summary>An upright capsule moved by Move, which stops it at the sides of other solid colliders.</summary>
    public class CharacterController : Collider
    {
        internal CharacterController() { }
        public Vector3 center { get => c_; set { c_ = value; shapeDirty = true; } }
        Vector3 c_;
        public float radius { get => r_; set { r_ = value; shapeDirty = true; } }
        float r_ = 0.5f;
        public float height { get => h_; set { h_ = value; shapeDirty = true; } }
        float h_ = 2f;
        public float stepOffset { get; set; } = 0.3f;

        float WorldRadius()
        {
            var s = Abs(transform.lossyScale);
            return Math.Abs(radius) * Math.Max(s.x, s.z);
        }

        internal override void Shape(out Vector3 min, out Vector3 max)
        {
            var wc = transform.TransformPoint(center);
            float r = WorldRadius();
            float half = Math.Max(0f, Math.Abs(height) * Math.Abs(transform.lossyScale.y) * 0.5f - r);
            CapsuleBox(wc - new Vector3(0f, half, 0f), wc + new Vector3(0f, half, 0f), r, out min, out max);
        }

        static readonly List<Collider> near = new List<Collider>(), candidates = new List<Collider>();

        /// <summary>
        /// Moves the transform by motion. Sideways motion stops at solid colliders the capsule does
        /// not already touch, sliding along the free axis; obstacles no higher than stepOffset above
        /// the feet are stepped over. Vertical motion is not blocked.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            var t = transform;
            if (t == null || !enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;
            // Only Sides is ever returned, while Unity also reports Below and Above when motion
            // meets a collider.
            var flags = CollisionFlags.None;
            var start = t.position;
            var pos = start;
            var h = new Vector3(motion.x, 0f, motion.z);
            if (h.x != 0f || h.z != 0f)
            {
                Shape(out var smin, out var smax);
                // A fixed 0.001 skin shrinks the box on every side, where Unity uses the
                // controller's skinWidth property instead.
                const float skin = 0.001f;
                var skinV = new Vector3(skin, skin, skin);
                smin += skinV; smax -= skinV;
                float feet = smin.y + Math.Max(0f, stepOffset);
                var wmin = Vector3.Min(smin, smin + h); var wmax = Vector3.Max(smax, smax + h);
                near.Clear();
                PhysicsGrid.Query(wmin, wmax, candidates);
                foreach (var c in candidates)
                {
                    if (c == this || !c.hasCache || c.isTrigger || !c.enabled || c.destroyed || c.gameObject is null
                        || !c.gameObject.activeInHierarchy) continue;
                    if (!Physics.Overlaps(wmin, wmax, c.cMin, c.cMax)) continue;
                    if (Physics.Overlaps(smin, smax, c.cMin, c.cMax)) continue;   // already touching: never stuck
                    // The controller is not lifted here: such an obstacle is ignored and the
                    // capsule passes through its top at the same height, while Unity raises the
                    // controller onto the step.
                    if (c.cMax.y <= feet) continue;                                // low enough to step onto
                    var ct = c.transform;
                    if (ct == t || ct.IsChildOf(t)) continue;
                    near.Add(c);
                }
                if (near.Count > 0)
                {
                    float len = h.magnitude;
                    int steps = Math.Max(1, (int)Math.Ceiling(len / Math.Max(0.05f, WorldRadius() * 0.5f)));
                    var step = h / steps;
                    var off = Vector3.zero;
                    for (int i = 0; i < steps; i++)
                    {
                        if (Free(smin, smax, off + step)) { off += step; continue; }
                        flags |= CollisionFlags.Sides;
                        float lo = 0f, hi = 1f;                    // close in on the obstacle, then slide
                        for (int k = 0; k < 8; k++) { float mid = (lo + hi) * 0.5f; if (Free(smin, smax, off + step * mid)) lo = mid; else hi = mid; }
                        off += step * lo;
                        var rest = step * (1f - lo);
                        var sx = new Vector3(rest.x, 0f, 0f); var sz = new Vector3(0f, 0f, rest.z);
                        if (rest.x != 0f && Free(smin, smax, off + sx)) off += sx;
                        else if (rest.z != 0f && Free(smin, smax, off + sz)) off += sz;
                        else break;
                    }
                    pos += off;
                }
                else pos += h;
                near.Clear();
            }
            pos.y += motion.y;
            if (pos != start) t.position = pos;
            Refresh();
            return flags;
        }

        static bool Free(Vector3 smin, Vector3 smax, Vector3 off)
        {
            var a = smin + off; var b = smax + off;
            foreach (var c in near) if (Physics.Overlaps(a, b, c.cMin, c.cMax)) return false;
            return true;
        }
    }
}

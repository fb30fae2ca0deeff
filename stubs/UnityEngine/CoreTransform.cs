// Stand-in for the Unity engine: Transform, the hierarchy with local and world position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component
    {
        Vector3 lp;
        Quaternion lr = Quaternion.identity;
        Vector3 ls = Vector3.one;
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform() { }

        // ---- local ----
        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }
        /// <summary>
        /// Read-only in this stub, while Unity's Transform.localEulerAngles can also be set.
        /// </summary>
        public Vector3 localEulerAngles => lr.eulerAngles;

        // ---- world ----
        public Vector3 position
        {
            get { return parentT is null ? lp : parentT.TransformPoint(lp); }
            set { lp = parentT is null ? value : parentT.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get
            {
                var q = lr;
                for (var t = parentT; t is not null; t = t.parentT) q = t.lr * q;
                return q;
            }
            set { lr = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        /// <summary>
        /// Read-only in this stub, while Unity's Transform.eulerAngles can also be set to rotate
        /// the object in world space.
        /// </summary>
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        /// <summary>The product of the scales up the chain (exact without rotated non-uniform parents).</summary>
        public Vector3 lossyScale
        {
            get
            {
                var s = ls;
                for (var t = parentT; t is not null; t = t.parentT) s = Vector3.Scale(t.ls, s);
                return s;
            }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(lp, lr, ls);
                for (var t = parentT; t is not null; t = t.parentT) m = Matrix4x4.TRS(t.lp, t.lr, t.ls) * m;
                return m;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                var m = InverseLocal(this);
                for (var t = parentT; t is not null; t = t.parentT) m = m * InverseLocal(t);
                return m;
            }
        }

        static Matrix4x4 InverseLocal(Transform t)
        {
            var invScale = new Vector3(Inv(t.ls.x), Inv(t.ls.y), Inv(t.ls.z));
            return Matrix4x4.TRS(Vector3.zero, Quaternion.identity, invScale)
                 * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(t.lr), Vector3.one)
                 * Matrix4x4.TRS(-t.lp, Quaternion.identity, Vector3.one);
        }

        static float Inv(float v) => v == 0f ? 0f : 1f / v;
        static Vector3 Divide(Vector3 v, Vector3 s) => new Vector3(v.x * Inv(s.x), v.y * Inv(s.y), v.z * Inv(s.z));

        public Vector3 TransformPoint(Vector3 position)
        {
            for (var t = this; t is not null; t = t.parentT) position = t.lr * Vector3.Scale(t.ls, position) + t.lp;
            return position;
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            if (parentT is not null) position = parentT.InverseTransformPoint(position);
            return Divide(Quaternion.Inverse(lr) * (position - lp), ls);
        }

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void LookAt(Vector3 worldPosition)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        /// <summary>Euler rotation in local space.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle) => lr = lr * Quaternion.Euler(xAngle, yAngle, zAngle);

        /// <summary>Rotates position and orientation about a world axis through a world point.</summary>
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        // ---- hierarchy ----
        public Transform parent => parentT;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public bool IsChildOf(Transform parent)
        {
            if (parent is null) return false;
            for (var t = this; t is not null; t = t.parentT) if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        /// <summary>A child by name (inactive ones too); "a/b" walks down a path.</summary>
        public Transform Find(string n)
        {
            if (n == null) return null;
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.children) if (c.go.name == part) { next = c; break; }
                if (next is null) return null;
                t = next;
            }
            return t;
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent is not null && parent.destroyed) parent = null;
            if (ReferenceEquals(parent, parentT)) return;
            if (parent is not null && parent.IsChildOf(this))
            {
                Debug.LogError("SetParent: a transform cannot become a child of itself or its own child (" + name + ")");
                return;
            }
            Vector3 wp = default, ws = default; Quaternion wr = default;
            if (worldPositionStays) { wp = position; wr = rotation; ws = lossyScale; }
            bool wasActive = go.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                rotation = wr;
                position = wp;
                ls = parent is null ? ws : Divide(ws, parent.lossyScale);
            }
            if (go.activeInHierarchy != wasActive) Lifecycle.SyncTree(go);
        }

        internal void DetachFromParent()
        {
            parentT?.children.Remove(this);
            parentT = null;
        }
    }
}

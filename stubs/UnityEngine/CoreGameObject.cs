// Stand-in for the Unity engine: GameObject, Component, Behaviour and MonoBehaviour (components, activation,
// the GetComponent family, Find, AddComponent with Awake/OnEnable and [RequireComponent]).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        readonly Transform tr;
        bool activeSelfField = true;

        static readonly List<GameObject> live = new List<GameObject>();

        /// <summary>Live GameObjects in creation order (destroyed ones are skipped).</summary>
        internal static IEnumerable<GameObject> AllLive
        {
            get { for (int i = 0; i < live.Count; i++) { var g = live[i]; if (!g.destroyed) yield return g; } }
        }
        internal static void CompactRegistry() => live.RemoveAll(g => g.destroyed);
        internal static void ClearRegistry() => live.Clear();

        public GameObject(string name)
        {
            this.name = name;
            live.Add(this);
            tr = new Transform();
            Attach(tr);
        }

        public Transform transform => tr;
        public bool activeSelf => activeSelfField;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = tr; t is not null; t = t.parentT)
                    if (!t.go.activeSelfField) return false;
                return true;
            }
        }

        /// <summary>
        /// Any int is accepted here, while Unity only allows layers 0 to 31 and logs an error for a
        /// value outside that range.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// The setter takes any string in this stub, while Unity throws a UnityException when the
        /// tag is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            var p = tr.parentT;
            if (p is null || p.go.activeInHierarchy) Lifecycle.SyncTree(this);
        }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.IndexOf('/') >= 0)
            {
                string path = name.TrimStart('/');
                int cut = path.IndexOf('/');
                string first = cut < 0 ? path : path.Substring(0, cut);
                foreach (var g in AllLive)
                {
                    if (g.tr.parentT is not null || g.name != first) continue;
                    var t = cut < 0 ? g.tr : g.tr.Find(path.Substring(cut + 1));
                    if (t is not null && t.go.activeInHierarchy) return t.go;
                }
                return null;
            }
            foreach (var g in AllLive)
                if (g.name == name && g.activeInHierarchy) return g;
            return null;
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponentOfType(typeof(T));

        /// <summary>Adds [RequireComponent] types first, then the component; Awake and OnEnable run before it returns.</summary>
        internal Component AddComponentOfType(Type type)
        {
            if (destroyed) return null;
            if (type == null || type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: " + type + " is not a component type that can be added");
                return null;
            }
            if (type == typeof(Transform)) return tr;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                var need = req.required;
                if (need == null || need.IsAbstract || need.IsInterface) continue;
                if (GetComponentOfType(need) is null) AddComponentOfType(need);
            }
            Component c;
            try { c = (Component)Activator.CreateInstance(type, nonPublic: true); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            Attach(c);
            if (c is Behaviour b) Lifecycle.Sync(b);
            return c;
        }

        /// <summary>Puts a component on this object and registers it; no messages.</summary>
        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            Component.Register(c);
            if (c is MonoBehaviour mb) FrameLoop.Register(mb);
            c.OnEngineAttach();
        }

        internal Component GetComponentOfType(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < components.Count; i++) if (components[i] is T t) return t;
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            var list = new List<T>();
            Collect(this, false, list, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list, false);
            return list.ToArray();
        }

        internal T GetComponentInParentInternal<T>()
        {
            for (var t = tr; t is not null; t = t.parentT)
            {
                if (!t.go.activeInHierarchy) continue;
                var found = t.go.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>Depth first, the object itself first. Without includeInactive, inactive objects are skipped.</summary>
        static bool Collect<T>(GameObject g, bool includeInactive, List<T> into, bool firstOnly)
        {
            if (!includeInactive && !g.activeInHierarchy) return false;
            return CollectBelow(g, includeInactive, into, firstOnly);
        }

        static bool CollectBelow<T>(GameObject g, bool includeInactive, List<T> into, bool firstOnly)
        {
            foreach (var c in g.components)
                if (c is T t) { into.Add(t); if (firstOnly) return true; }
            foreach (var child in g.tr.children)
            {
                if (!includeInactive && !child.go.activeSelfField) continue;
                if (CollectBelow(child.go, includeInactive, into, firstOnly)) return true;
            }
            return false;
        }

        internal static void CollectTree(GameObject g, List<GameObject> into)
        {
            into.Add(g);
            foreach (var child in g.tr.children) CollectTree(child.go, into);
        }

        // ---- Instantiate ----

        internal static GameObject CloneTree(GameObject original, Transform parent, bool worldPositionStays)
        {
            var clone = CopyTree(original, original.name + "(Clone)");
            clone.activeSelfField = false; // quiet while it is placed; activation below runs Awake/OnEnable
            if (worldPositionStays)
            {
                clone.tr.localPosition = original.tr.position;
                clone.tr.localRotation = original.tr.rotation;
                clone.tr.localScale = original.tr.lossyScale;
            }
            clone.tr.SetParent(parent, worldPositionStays);
            clone.SetActive(original.activeSelfField);
            return clone;
        }

        static GameObject CopyTree(GameObject src, string name)
        {
            var dst = new GameObject(name) { layer = src.layer, tag = src.tag, isStatic = src.isStatic };
            dst.activeSelfField = src.activeSelfField;
            dst.hideFlags = src.hideFlags;
            dst.tr.localPosition = src.tr.localPosition;
            dst.tr.localRotation = src.tr.localRotation;
            dst.tr.localScale = src.tr.localScale;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), nonPublic: true);
                // This copies every instance field, private and non-serialized ones included, by
                // plain assignment, so a field that points at an object in the original tree still
                // points there in the clone. Unity's Instantiate copies only serialized fields and
                // repoints references inside the cloned hierarchy to their clones.
                for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, f.GetValue(c));
                if (c is Behaviour b) ((Behaviour)copy).enabledField = b.enabledField;
                copy.hideFlags = c.hideFlags;
                dst.Attach(copy);
            }
            foreach (var child in src.tr.children)
            {
                var cc = CopyTree(child.go, child.go.name);
                cc.tr.parentT = dst.tr;
                dst.tr.children.Add(cc.tr);
            }
            return dst;
        }
    }

    public partial class Component : Object
    {
        internal GameObject go;

        static readonly List<Component> live = new List<Component>();

        /// <summary>Live components (not destroyed) in creation order.</summary>
        internal static IEnumerable<Component> AllLive
        {
            get { for (int i = 0; i < live.Count; i++) { var c = live[i]; if (!c.destroyed) yield return c; } }
        }
        internal static void Register(Component c) => live.Add(c);
        internal static void CompactRegistry() => live.RemoveAll(c => c.destroyed);
        internal static void ClearRegistry() => live.Clear();

        public Component() { }

        public GameObject gameObject => go;
        public Transform transform => go?.transform;

        /// <summary>Hook: called right after the component is attached, before Awake/OnEnable.</summary>
        protected internal virtual void OnEngineAttach() { }

        public T GetComponent<T>() => go is null ? default : go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go is null ? default : go.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => go is null ? default : go.GetComponentInParentInternal<T>();
        public T[] GetComponentsInChildren<T>() => go is null ? new T[0] : go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go is null ? new T[0] : go.GetComponentsInChildren<T>(includeInactive);
    }

    public partial class Behaviour : Component
    {
        internal bool enabledField = true;
        internal bool awoken;   // Awake has run (MonoBehaviour)
        internal bool live;     // OnEnable has run and OnDisable has not run since
        internal bool dying;    // Destroy is taking effect

        public Behaviour() { }

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                Lifecycle.Sync(this);
            }
        }

        public bool isActiveAndEnabled => enabledField && go is not null && !destroyed && go.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal readonly MessageSet msgs;
        internal bool started;
        internal List<Coroutine> coroutines;

        public MonoBehaviour() { msgs = MessageSet.For(GetType()); }

        /// <summary>Runs the routine to its first yield now, then once per frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
    }
}

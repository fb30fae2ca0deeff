// Stand-in for the Unity engine: Object (the base of engine objects, with Unity's "destroyed equals null"),
// EntityId, HideFlags, FindObjectsSortMode, ScriptableObject and the attributes the game uses.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        static int lastId;
        internal int instanceId = System.Threading.Interlocked.Increment(ref lastId);
        string objectName = "";
        internal bool destroyed;      // set when Destroy takes effect (end of frame)
        internal bool destroyQueued;  // Destroy was called; takes effect at the end of the frame

        public Object() { }

        /// <summary>A component shares its GameObject's name, as in Unity.</summary>
        public string name
        {
            get { return this is Component c && c.go is not null ? c.go.name : objectName; }
            set { if (this is Component c && c.go is not null) c.go.name = value; else objectName = value ?? ""; }
        }

        public HideFlags hideFlags { get; set; }

        public EntityId GetEntityId() => new EntityId(instanceId);

        /// <summary>Takes effect at the end of the current frame (FrameLoop.Step).</summary>
        public static void Destroy(Object obj) => FrameLoop.QueueDestroy(obj);

        public static void DontDestroyOnLoad(Object target) { } // one scene only: nothing is unloaded

        /// <summary>Live objects of type T on active GameObjects, in creation order.</summary>
        public static T[] FindObjectsByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            var found = new List<T>();
            if (typeof(T) == typeof(GameObject))
            {
                foreach (var g in GameObject.AllLive)
                    if (g.activeInHierarchy) found.Add((T)(Object)g);
            }
            else
            {
                foreach (var c in Component.AllLive)
                    if (c is T t && c.go.activeInHierarchy) found.Add(t);
            }
            return found.ToArray(); // the registries are in creation order, which is also instance-id order
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            if (typeof(T) == typeof(GameObject))
            {
                foreach (var g in GameObject.AllLive) if (g.activeInHierarchy) return (T)(Object)g;
                return null;
            }
            foreach (var c in Component.AllLive)
                if (c is T t && c.go.activeInHierarchy) return t;
            return null;
        }

        /// <summary>Clones a GameObject with its children and components (fields copied shallowly).</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject g) return (T)(Object)GameObject.CloneTree(g, parent, worldPositionStays);
            if (original is Component comp)
            {
                var clone = GameObject.CloneTree(comp.go, parent, worldPositionStays);
                int index = comp.go.components.IndexOf(comp);
                return (T)(Object)clone.components[index];
            }
            var copy = (Object)((Object)original).MemberwiseClone();
            copy.instanceId = System.Threading.Interlocked.Increment(ref lastId);
            copy.destroyed = copy.destroyQueued = false;
            copy.objectName = original.objectName + "(Clone)";
            return (T)copy;
        }

        /// <summary>Hook for the stand-in's own types: called once when Destroy takes effect.</summary>
        protected internal virtual void OnEngineDestroy() { }

        internal static bool Alive(Object o) => o is not null && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            return !Alive(a) && !Alive(b); // a destroyed object equals null (and any other destroyed object)
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => Alive(o);

        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";
    }

    /// <summary>Identifies an object (Unity 6.2+); printed as its number.</summary>
    public struct EntityId : IEquatable<EntityId>
    {
        readonly int id;
        internal EntityId(int id) { this.id = id; }
        public bool Equals(EntityId other) => id == other.id;
        public override bool Equals(object obj) => obj is EntityId e && e.id == id;
        public override int GetHashCode() => id;
        public override string ToString() => id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61,
    }

    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }

    public class ScriptableObject : Object
    {
        public ScriptableObject() { }
    }

    /// <summary>Adds the named component types before the one carrying the attribute.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type required;
        public RequireComponent(Type requiredComponent) { required = requiredComponent; }
    }

    /// <summary>Makes a non-public field serialized (JsonUtility honours it).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
}

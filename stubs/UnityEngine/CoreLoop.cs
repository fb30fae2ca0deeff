// Stand-in for the Unity engine: the frame loop (FrameLoop, the stand-in's own addition), the lifecycle
// messages found by name, deferred Destroy, and Time (a fixed step of game time per frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Runs the engine's frames: Start, Update, coroutines, LateUpdate, OnGUI, then pending Destroys.</summary>
    public static class FrameLoop
    {
        /// <summary>
        /// Game time moves by exactly this step on each Step call whatever the wall clock does,
        /// unlike Unity, where deltaTime is the measured length of the last frame.
        /// </summary>
        public const float FixedDeltaTime = 1f / 30f;

        public static int FrameCount { get; private set; }
        public static bool QuitRequested { get; private set; }
        public static int ExitCode { get; private set; }

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static List<Object> pendingDestroy = new List<Object>();
        static bool quitMessagesSent;
        static Action beginOnGUI;
        static bool beginOnGUILooked;
        internal static int mainThread;

        internal static void Register(MonoBehaviour mb)
        {
            behaviours.Add(mb);
            startQueue.Add(mb);
        }

        internal static void RequestQuit(int code)
        {
            QuitRequested = true;
            ExitCode = code;
        }

        /// <summary>Runs one frame. The frame in which Application.Quit is called ends with OnApplicationQuit.</summary>
        public static void Step()
        {
            mainThread = Environment.CurrentManagedThreadId;
            FrameCount++;
            Time.Advance();
            Debug.DeliverQueued();
            Input.BeginFrameInternal();

            RunStarts();

            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var b = behaviours[i];
                if (b.msgs.Update != null && b.live && b.started && !b.destroyed) Lifecycle.Call(b.msgs.Update, b);
            }

            Coroutines.Tick();

            n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var b = behaviours[i];
                if (b.msgs.LateUpdate != null && b.live && b.started && !b.destroyed) Lifecycle.Call(b.msgs.LateUpdate, b);
            }

            RunOnGUI();
            ProcessDestroys();
            Input.EndFrameInternal();
            if (QuitRequested && !quitMessagesSent) SendQuitMessages();
        }

        static void SendQuitMessages()
        {
            quitMessagesSent = true;
            foreach (var b in behaviours.ToArray())
                if (b.msgs.OnApplicationQuit != null && !b.destroyed && b.awoken) Lifecycle.Call(b.msgs.OnApplicationQuit, b);
            PlayerPrefs.Save();
        }

        /// <summary>Steps until Application.Quit or maxFrames; returns the exit code.</summary>
        public static int Run(int maxFrames = int.MaxValue)
        {
            for (int frames = 0; !QuitRequested && frames < maxFrames; frames++) Step();
            if (QuitRequested && !quitMessagesSent) SendQuitMessages(); // Quit called between frames
            PlayerPrefs.Save();
            return ExitCode;
        }

        /// <summary>For tests: destroys every object (OnDisable/OnDestroy run) and clears the loop's state.</summary>
        public static void Reset()
        {
            foreach (var g in GameObject.AllLive)
                if (g.transform.parentT is null) QueueDestroy(g);
            ProcessDestroys();
            behaviours.Clear();
            startQueue.Clear();
            pendingDestroy.Clear();
            Coroutines.Clear();
            GameObject.ClearRegistry();
            Component.ClearRegistry();
            Time.ResetInternal();
            FrameCount = 0;
            QuitRequested = false;
            ExitCode = 0;
            quitMessagesSent = false;
            InputFeed.Clear();
            PlayerPrefs.Unload();
        }

        static void RunStarts()
        {
            var waiting = new List<MonoBehaviour>();
            while (startQueue.Count > 0)
            {
                var batch = startQueue;
                startQueue = new List<MonoBehaviour>();
                foreach (var b in batch)
                {
                    if (b.started || b.destroyed) continue;
                    if (!b.live) { waiting.Add(b); continue; } // Start waits until the behaviour is enabled and active
                    b.started = true;
                    if (b.msgs.Start != null) Lifecycle.Call(b.msgs.Start, b);
                    else if (b.msgs.StartRoutine != null)
                    {
                        IEnumerator routine = null;
                        try { routine = b.msgs.StartRoutine(b); }
                        catch (Exception e) { Debug.LogExceptionInternal(e); }
                        if (routine != null) b.StartCoroutine(routine);
                    }
                }
            }
            startQueue = waiting;
        }

        static void RunOnGUI()
        {
            if (!beginOnGUILooked)
            {
                beginOnGUILooked = true;
                var m = typeof(GUI).GetMethod("BeginOnGUIInternal", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (m != null) beginOnGUI = (Action)m.CreateDelegate(typeof(Action));
            }
            var gui = new List<MonoBehaviour>();
            foreach (var b in behaviours) if (b.msgs.OnGUI != null) gui.Add(b);
            foreach (Event e in Event.FrameEventsInternal())
            {
                Event.current = e;
                foreach (var b in gui)
                {
                    if (!b.live || b.destroyed) continue;
                    try { beginOnGUI?.Invoke(); } catch (Exception ex) { Debug.LogExceptionInternal(ex); }
                    Lifecycle.Call(b.msgs.OnGUI, b);
                }
            }
        }

        // ---- Destroy ----

        internal static void QueueDestroy(Object o)
        {
            if (o is null || o.destroyed || o.destroyQueued) return;
            if (o is Transform)
            {
                Debug.LogError("Destroying the Transform component is not allowed; destroy its GameObject instead (" + o.name + ")");
                return;
            }
            o.destroyQueued = true;
            pendingDestroy.Add(o);
        }

        static void ProcessDestroys()
        {
            if (pendingDestroy.Count == 0) return;
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy;
                pendingDestroy = new List<Object>();
                foreach (var o in batch)
                {
                    if (o.destroyed) continue;
                    if (o is GameObject g) DestroyGameObjectNow(g);
                    else if (o is Component c) DestroyComponentNow(c);
                    else { o.destroyed = true; EngineDestroy(o); }
                }
            }
            behaviours.RemoveAll(b => b.destroyed);
            startQueue.RemoveAll(b => b.destroyed);
            GameObject.CompactRegistry();
            Component.CompactRegistry();
            Coroutines.Compact();
        }

        static void DestroyGameObjectNow(GameObject root)
        {
            var gos = new List<GameObject>();
            GameObject.CollectTree(root, gos);
            var bs = new List<Behaviour>();
            foreach (var g in gos)
                foreach (var c in g.components)
                    if (c is Behaviour b && !b.destroyed) bs.Add(b);
            foreach (var b in bs) { b.dying = true; Lifecycle.Sync(b); }
            foreach (var b in bs)
                if (b is MonoBehaviour mb && mb.awoken && mb.msgs.OnDestroy != null && !mb.destroyed) Lifecycle.Call(mb.msgs.OnDestroy, mb);
            foreach (var g in gos)
            {
                for (int i = 0; i < g.components.Count; i++)
                {
                    var c = g.components[i];
                    if (c.destroyed) continue;
                    c.destroyed = true;
                    EngineDestroy(c);
                }
                g.destroyed = true;
                EngineDestroy(g);
            }
            root.transform.DetachFromParent();
        }

        static void DestroyComponentNow(Component c)
        {
            if (c is Behaviour b && c.go is not null)
            {
                b.dying = true;
                Lifecycle.Sync(b);
                if (b is MonoBehaviour mb && mb.awoken && mb.msgs.OnDestroy != null) Lifecycle.Call(mb.msgs.OnDestroy, mb);
            }
            c.destroyed = true;
            c.go?.components.Remove(c);
            EngineDestroy(c);
        }

        static void EngineDestroy(Object o)
        {
            try { o.OnEngineDestroy(); }
            catch (Exception e) { Debug.LogExceptionInternal(e); }
        }
    }

    /// <summary>Awake / OnEnable / OnDisable bookkeeping for behaviours.</summary>
    internal static class Lifecycle
    {
        internal static void Call(Action<object> message, object target)
        {
            try { message(target); }
            catch (Exception e) { Debug.LogExceptionInternal(e); }
        }

        /// <summary>Brings a behaviour's state in line with its object: Awake once when first active,
        /// OnEnable / OnDisable when "active and enabled" changes, coroutines stopped when inactive.</summary>
        internal static void Sync(Behaviour b)
        {
            if (b.destroyed || b.go is null) return;
            var mb = b as MonoBehaviour;
            bool active = !b.dying && b.go.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                if (mb?.msgs.Awake != null) Call(mb.msgs.Awake, mb);
                if (b.destroyed) return;
                active = !b.dying && b.go.activeInHierarchy;
            }
            bool want = active && b.enabledField && b.awoken;
            if (want && !b.live)
            {
                b.live = true;
                if (mb?.msgs.OnEnable != null) Call(mb.msgs.OnEnable, mb);
            }
            else if (!want && b.live)
            {
                b.live = false;
                if (mb?.msgs.OnDisable != null) Call(mb.msgs.OnDisable, mb);
            }
            if (mb != null && !(!mb.dying && mb.go.activeInHierarchy)) Coroutines.StopAll(mb);
        }

        /// <summary>Sync for every behaviour on the object and below it (parents first).</summary>
        internal static void SyncTree(GameObject root)
        {
            var gos = new List<GameObject>();
            GameObject.CollectTree(root, gos);
            var bs = new List<Behaviour>();
            foreach (var g in gos)
                foreach (var c in g.components)
                    if (c is Behaviour b) bs.Add(b);
            foreach (var b in bs) Sync(b);
        }
    }

    /// <summary>The messages a MonoBehaviour type implements, found by name (any visibility) and compiled once per type.</summary>
    internal sealed class MessageSet
    {
        /// <summary>
        /// No FixedUpdate (or any physics message) is looked up or called in this stub, while Unity
        /// calls FixedUpdate on its fixed timestep.
        /// </summary>
        internal Action<object> Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit;
        internal Func<object, IEnumerator> StartRoutine;

        static readonly Dictionary<Type, MessageSet> cache = new Dictionary<Type, MessageSet>();

        internal static MessageSet For(Type t)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(t, out var set)) cache[t] = set = new MessageSet(t);
                return set;
            }
        }

        MessageSet(Type t)
        {
            Awake = Plain(t, "Awake");
            OnEnable = Plain(t, "OnEnable");
            Update = Plain(t, "Update");
            LateUpdate = Plain(t, "LateUpdate");
            OnGUI = Plain(t, "OnGUI");
            OnDisable = Plain(t, "OnDisable");
            OnDestroy = Plain(t, "OnDestroy");
            OnApplicationQuit = Plain(t, "OnApplicationQuit");
            var start = Find(t, "Start");
            if (start != null)
            {
                if (typeof(IEnumerator).IsAssignableFrom(start.ReturnType))
                {
                    var p = Expression.Parameter(typeof(object), "o");
                    var call = Expression.Call(Expression.Convert(p, start.DeclaringType), start);
                    StartRoutine = Expression.Lambda<Func<object, IEnumerator>>(Expression.Convert(call, typeof(IEnumerator)), p).Compile();
                }
                else Start = Compile(start);
            }
        }

        static Action<object> Plain(Type t, string name)
        {
            var m = Find(t, name);
            return m == null ? null : Compile(m);
        }

        static MethodInfo Find(Type t, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var k = t; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
            {
                var m = k.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (m != null && !m.IsAbstract && !m.ContainsGenericParameters) return m;
            }
            return null;
        }

        static Action<object> Compile(MethodInfo m)
        {
            var p = Expression.Parameter(typeof(object), "o");
            var call = Expression.Call(Expression.Convert(p, m.DeclaringType), m);
            return Expression.Lambda<Action<object>>(call, p).Compile();
        }
    }

    public static class Time
    {
        static double t, ut;
        static float scale = 1f;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly double sinceProcessStart = StartOffset();

        public static float time => (float)t;
        public static float unscaledTime => (float)ut;
        public static float deltaTime { get; private set; } = FrameLoop.FixedDeltaTime;
        public static float unscaledDeltaTime { get; private set; } = FrameLoop.FixedDeltaTime;
        /// <summary>The wall clock, in seconds since the process started.</summary>
        public static float realtimeSinceStartup => (float)(sinceProcessStart + clock.Elapsed.TotalSeconds);
        public static float timeScale { get { return scale; } set { scale = value < 0f || float.IsNaN(value) ? 0f : value; } }

        internal static double GameTime => t;
        internal static double UnscaledGameTime => ut;

        internal static void Advance()
        {
            unscaledDeltaTime = FrameLoop.FixedDeltaTime;
            deltaTime = FrameLoop.FixedDeltaTime * scale;
            t += deltaTime;
            ut += unscaledDeltaTime;
        }

        internal static void ResetInternal()
        {
            t = ut = 0;
            scale = 1f;
            deltaTime = unscaledDeltaTime = FrameLoop.FixedDeltaTime;
        }

        static double StartOffset()
        {
            try { return Math.Max(0, (DateTime.Now - Process.GetCurrentProcess().StartTime).TotalSeconds); }
            catch { return 0; }
        }
    }
}

// Stand-in for the Unity engine: coroutines and the yield instructions (WaitForSeconds, WaitForSecondsRealtime,
// AsyncOperation, CustomYieldInstruction, Coroutine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
        public YieldInstruction() { }
    }

    /// <summary>Waits by game time (Time.time, which follows timeScale).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>A yield that keeps the coroutine waiting while keepWaiting is true (checked once per frame).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => keepWaiting;
        void IEnumerator.Reset() { }
    }

    /// <summary>Waits by unscaled game time (Time.unscaledTime), so a paused timeScale cannot stall it.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float seconds;
        double until = -1;

        public WaitForSecondsRealtime(float time) { seconds = time; }

        public override bool keepWaiting
        {
            get
            {
                double now = Time.UnscaledGameTime;
                if (until < 0) until = now + seconds; // the wait starts when it is first asked (when yielded)
                if (now + 1e-6 < until) return true;
                until = -1;                           // ready to be yielded again
                return false;
            }
        }
    }

    /// <summary>An operation a coroutine can wait for; done when isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool doneInternal;
        public AsyncOperation() { }
        public virtual bool isDone => doneInternal;
    }

    /// <summary>A running coroutine: a stack of iterators (a yielded IEnumerator runs to its end first).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly List<IEnumerator> stack = new List<IEnumerator>();
        internal object waitFor;          // AsyncOperation or Coroutine
        internal double resumeAt = -1;    // game time, for WaitForSeconds
        internal int lastFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Add(routine);
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (mb.destroyed || mb.go is null || mb.dying || !mb.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(mb, routine);
            (mb.coroutines ??= new List<Coroutine>()).Add(co);
            all.Add(co);
            Advance(co);
            return co;
        }

        /// <summary>After Update: every coroutine that did not run yet this frame moves on if its wait is over.</summary>
        internal static void Tick()
        {
            int n = all.Count;
            for (int i = 0; i < n; i++)
            {
                var co = all[i];
                if (co.done || co.lastFrame == FrameLoop.FrameCount) continue;
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { Finish(co); continue; }
                Advance(co);
            }
            Compact();
        }

        static void Advance(Coroutine co)
        {
            co.lastFrame = FrameLoop.FrameCount;
            if (co.resumeAt >= 0)
            {
                if (Time.GameTime + 1e-6 < co.resumeAt) return;
                co.resumeAt = -1;
            }
            if (co.waitFor is AsyncOperation op)
            {
                bool ready;
                try { ready = op.isDone; }
                catch (Exception e) { Debug.LogExceptionInternal(e); Finish(co); return; }
                if (!ready) return;
                co.waitFor = null;
            }
            else if (co.waitFor is Coroutine other)
            {
                if (!other.done) return;
                co.waitFor = null;
            }
            while (true)
            {
                var top = co.stack[co.stack.Count - 1];
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogExceptionInternal(e); Finish(co); return; }
                if (co.done) return; // stopped from inside (its object was deactivated or destroyed)
                if (!more)
                {
                    co.stack.RemoveAt(co.stack.Count - 1);
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue; // the outer iterator resumes at once
                }
                switch (top.Current)
                {
                    case WaitForSeconds w: co.resumeAt = Time.GameTime + w.seconds; return;
                    case AsyncOperation a: co.waitFor = a; return;
                    case Coroutine c: if (!c.done) co.waitFor = c; return;
                    case IEnumerator nested: co.stack.Add(nested); continue; // includes CustomYieldInstruction
                    default: return; // null or any other value: next frame
                }
            }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            co.owner.coroutines?.Remove(co);
        }

        internal static void StopAll(MonoBehaviour mb)
        {
            if (mb.coroutines == null || mb.coroutines.Count == 0) return;
            foreach (var co in mb.coroutines) co.done = true;
            mb.coroutines.Clear();
        }

        internal static void Compact() => all.RemoveAll(c => c.done);
        internal static void Clear() => all.Clear();
    }
}

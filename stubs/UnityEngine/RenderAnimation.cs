// Stand-in for the Unity engine: Animator, AnimationClip, Motion, and the Playables/Animations graph (state and clock, no posing).
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public class Animator : Behaviour
    {
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; } = AnimatorCullingMode.AlwaysAnimate;
    }

    public class Motion : Object
    {
        internal Motion() { }
    }

    public sealed class AnimationClip : Motion
    {
        /// <summary>
        /// The constructor is internal, so game code cannot build a clip with new as it can in
        /// Unity, where AnimationClip has a public parameterless constructor; clips here come only
        /// from code inside this stub, with clipLength set there.
        /// </summary>
        internal AnimationClip() { name = ""; }
        internal float clipLength;
        public float length => clipLength;
    }
}

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { DSPClock = 0, GameTime = 1, UnscaledGameTime = 2, Manual = 3 }

    // One graph's shared state; the structs below are handles to it.
    internal sealed class GraphState
    {
        internal string name;
        internal bool valid = true, playing;
        internal DirectorUpdateMode mode = DirectorUpdateMode.GameTime;
        internal readonly List<PlayableNode> nodes = new List<PlayableNode>();
        /// <summary>
        /// The clock differs from Unity's: DSPClock reads unscaled game time here rather than the
        /// audio clock, and Manual reads a fixed 0, so a node in a Manual graph never advances on
        /// its own and changes only through SetTime.
        /// </summary>
        internal float Clock => mode == DirectorUpdateMode.GameTime ? Time.time
            : mode == DirectorUpdateMode.Manual ? 0f : Time.unscaledTime;
    }

    // A playable's state. Its local time runs with the graph's clock, times its speed, while the
    // graph plays; it is brought up to date whenever it is read or changed.
    internal sealed class PlayableNode
    {
        internal readonly GraphState graph;
        internal double time, speed = 1;
        internal float lastClock;
        internal float[] weights;
        internal PlayableNode[] inputs;
        internal AnimationClip clip;

        internal PlayableNode(GraphState g, int inputCount)
        {
            graph = g; lastClock = g.Clock;
            weights = new float[Math.Max(0, inputCount)];
            inputs = new PlayableNode[weights.Length];
        }

        internal void Sync()
        {
            float now = graph.Clock;
            if (graph.valid && graph.playing) time += (now - lastClock) * speed;
            lastClock = now;
        }

        internal static PlayableNode Check(PlayableNode n)
        {
            if (n == null || !n.graph.valid) throw new InvalidOperationException("The playable is invalid: its graph was destroyed or never created");
            return n;
        }
    }

    public interface IPlayable { internal PlayableNode Node { get; } }
    public interface IPlayableOutput { internal PlayableOutputState Output { get; } }

    internal sealed class PlayableOutputState
    {
        internal GraphState graph;
        internal string name;
        internal Animator target;
        internal PlayableNode source;
    }

    public struct PlayableGraph
    {
        internal GraphState state;

        public static PlayableGraph Create(string name) => new PlayableGraph { state = new GraphState { name = name } };
        public bool IsValid() => state != null && state.valid;
        public void Destroy() { var s = Live(); s.valid = false; s.nodes.Clear(); }
        public void Play()
        {
            var s = Live();
            if (s.playing) return;
            s.playing = true;
            // Nodes resume from now, not from when they were made.
            foreach (var n in s.nodes) n.lastClock = s.Clock;
        }
        public void SetTimeUpdateMode(DirectorUpdateMode value)
        {
            var s = Live();
            foreach (var n in s.nodes) n.Sync();
            s.mode = value;
            foreach (var n in s.nodes) n.lastClock = s.Clock;
        }

        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort)
            where U : struct, IPlayable where V : struct, IPlayable
        {
            var src = PlayableNode.Check(source.Node); var dst = PlayableNode.Check(destination.Node);
            if (destinationInputPort < 0) return false;
            if (destinationInputPort >= dst.inputs.Length)
            {
                Array.Resize(ref dst.inputs, destinationInputPort + 1);
                Array.Resize(ref dst.weights, destinationInputPort + 1);
            }
            dst.inputs[destinationInputPort] = src;
            return true;
        }

        internal GraphState Live()
        {
            if (state == null || !state.valid) throw new InvalidOperationException("The PlayableGraph is invalid");
            return state;
        }

        internal static PlayableNode NewNode(PlayableGraph g, int inputs)
        {
            var s = g.Live();
            var n = new PlayableNode(s, inputs);
            s.nodes.Add(n);
            return n;
        }
    }

    public static class PlayableExtensions
    {
        public static double GetTime<U>(this U playable) where U : struct, IPlayable
        { var n = PlayableNode.Check(playable.Node); n.Sync(); return n.time; }
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable
        { var n = PlayableNode.Check(playable.Node); n.Sync(); n.time = value; }
        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable
        { var n = PlayableNode.Check(playable.Node); n.Sync(); n.speed = value; }
        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable
        {
            var n = PlayableNode.Check(playable.Node);
            return inputIndex >= 0 && inputIndex < n.weights.Length ? n.weights[inputIndex] : 0f;
        }
        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable
        {
            var n = PlayableNode.Check(playable.Node);
            if (inputIndex >= 0 && inputIndex < n.weights.Length) n.weights[inputIndex] = weight;
        }
    }

    public static class PlayableOutputExtensions
    {
        public static void SetSourcePlayable<U, V>(this U output, V value)
            where U : struct, IPlayableOutput where V : struct, IPlayable
        {
            var o = output.Output;
            if (o == null || !o.graph.valid) throw new InvalidOperationException("The playable output is invalid");
            o.source = PlayableNode.Check(value.Node);
        }
    }
}

namespace UnityEngine.Animations
{
    public struct AnimationClipPlayable : IPlayable
    {
        PlayableNode node;
        PlayableNode IPlayable.Node => node;
        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            var n = PlayableGraph.NewNode(graph, 0);
            n.clip = clip;
            return new AnimationClipPlayable { node = n };
        }
    }

    public struct AnimationMixerPlayable : IPlayable
    {
        PlayableNode node;
        PlayableNode IPlayable.Node => node;
        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount) =>
            new AnimationMixerPlayable { node = PlayableGraph.NewNode(graph, inputCount) };
    }

    public struct AnimationPlayableOutput : IPlayableOutput
    {
        PlayableOutputState output;
        PlayableOutputState IPlayableOutput.Output => output;
        /// <summary>
        /// The output only records its graph, name and target, and SetSourcePlayable only records
        /// the source, so nothing here ever poses the Animator. In Unity, a playing graph evaluates
        /// its source into the target each frame.
        /// </summary>
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target) =>
            new AnimationPlayableOutput { output = new PlayableOutputState { graph = graph.Live(), name = name, target = target } };
    }
}

// Stand-in for the Unity engine: UnityEngine.Profiling.Profiler and Unity.Profiling (ProfilerCategory, ProfilerRecorder).
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        // Managed heap in use, as the garbage collector counts it.
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
    }
}

namespace Unity.Profiling
{
    public readonly struct ProfilerCategory
    {
        readonly string name;
        ProfilerCategory(string name) { this.name = name; }
        public static ProfilerCategory Render => new ProfilerCategory("Render");
        public override string ToString() => name ?? "";
    }

    // There is no renderer to count draw calls or batches, so no recorder is ever valid; callers
    // check Valid and report the figure as unavailable.
    public struct ProfilerRecorder : IDisposable
    {
        public bool Valid => false;
        public long LastValue => 0;
        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName) => default;
        public void Dispose() { }
    }
}

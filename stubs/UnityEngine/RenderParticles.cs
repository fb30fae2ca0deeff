// Stand-in for the Unity engine: ParticleSystem (settings kept, no simulation; stop action Destroy honoured) and its modules.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public sealed class ParticleSystem : Component
    {
        // main
        bool loop = true, playOnAwake = true;
        float duration = 5f;
        int maxParticles = 1000;
        MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier = 0f;
        MinMaxGradient startColor = Color.white;
        ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
        ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
        ParticleSystemStopAction stopAction = ParticleSystemStopAction.None;
        // emission
        MinMaxCurve rateOverTime = 10f;
        Burst[] bursts = new Burst[0];
        // shape
        ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        float shapeAngle = 25f, shapeArc = 360f, shapeRadius = 1f, shapeRadiusThickness = 1f;
        Vector3 shapePosition = Vector3.zero, shapeRotation = Vector3.zero, shapeScale = Vector3.one;
        // velocity over lifetime
        bool velEnabled;
        MinMaxCurve velX = 0f, velY = 0f, velZ = 0f, velOrbitalY = 0f, velRadial = 0f;
        ParticleSystemSimulationSpace velSpace = ParticleSystemSimulationSpace.Local;
        // noise, colour and size over lifetime
        bool noiseEnabled, colorEnabled, sizeEnabled;
        MinMaxCurve noiseStrength = 1f, sizeOverLife = 1f;
        float noiseFrequency = 0.5f;
        MinMaxGradient colorOverLife = Color.white;

        // Playback: no particles are simulated, only the timeline that decides when it ends.
        bool playing;
        float playStart;
        float pendingEnd = float.NaN;   // game time at which the last particle of a stopped system dies

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public NoiseModule noise => new NoiseModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);

        public void Play()
        {
            foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.Begin();
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            if (!withChildren) { End(stopBehavior); return; }
            foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.End(stopBehavior);
        }

        void Begin() { playing = true; playStart = Time.time; pendingEnd = float.NaN; }

        void End(ParticleSystemStopBehavior how)
        {
            if (!playing) return;
            playing = false;
            if (how == ParticleSystemStopBehavior.StopEmittingAndClear) Finish();
            else pendingEnd = Time.time + startLifetime.Max;
        }

        // The last particle is gone: the stop action runs.
        void Finish()
        {
            playing = false; pendingEnd = float.NaN;
            // The Callback stop action does nothing here, unlike Unity, which sends
            // OnParticleSystemStopped to the object's scripts when the system finishes.
            if (stopAction == ParticleSystemStopAction.Destroy) Destroy(gameObject);
            else if (stopAction == ParticleSystemStopAction.Disable) gameObject.SetActive(false);
        }

        // Checks every live system against game time; run once per frame by the clock below.
        internal static void RenderTick()
        {
            float now = Time.time;
            for (int i = live.Count - 1; i >= 0; i--)
            {
                var ps = live[i];
                if (ps == null) { live.RemoveAt(i); continue; }
                if (ps.playing && !ps.loop && now - ps.playStart >= ps.duration + ps.startLifetime.Max) ps.Finish();
                else if (!ps.playing && !float.IsNaN(ps.pendingEnd) && now >= ps.pendingEnd) ps.Finish();
            }
        }

        static readonly List<ParticleSystem> live = new List<ParticleSystem>();
        static ParticleClock clock;

        protected internal override void OnEngineAttach()
        {
            base.OnEngineAttach();
            if (GetComponent<ParticleSystemRenderer>() == null) gameObject.AddComponent<ParticleSystemRenderer>();
            live.Add(this);
            if (playOnAwake) Begin();   // a new system starts playing, as in the engine
            if (clock == null)
            {
                var go = new GameObject("ParticleSystem clock (stand-in)") { hideFlags = HideFlags.HideAndDontSave };
                clock = go.AddComponent<ParticleClock>();
            }
        }

        protected internal override void OnEngineDestroy() { live.Remove(this); base.OnEngineDestroy(); }

        public struct Burst
        {
            public Burst(float time, short count) { this.time = time; this.count = count; }
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) : this() { constantMin = constantMax = constant; mode = 0; curveMultiplier = constant; }
            public MinMaxCurve(float min, float max) : this() { constantMin = min; constantMax = max; mode = 1; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { curveMultiplier = multiplier; this.curve = curve; constantMax = multiplier; mode = 2; }
            internal int mode;
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float constant { get => constantMax; set => constantMin = constantMax = value; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }
            // The largest value this curve can give (a curve counts as its multiplier).
            internal float Max => mode == 2 ? curveMultiplier : Math.Max(constantMin, constantMax);
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public MinMaxGradient(Gradient gradient) : this() { this.gradient = gradient; color = Color.white; }
            public Color color { get; set; }
            public Gradient gradient { get; set; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        // The modules are handles: copies write straight into the system.
        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public float duration { get => s.duration; set => s.duration = value; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
            public MinMaxCurve gravityModifier { get => s.gravityModifier; set => s.gravityModifier = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public ParticleSystemScalingMode scalingMode { get => s.scalingMode; set => s.scalingMode = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
            public ParticleSystemStopAction stopAction { get => s.stopAction; set => s.stopAction = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) { this.s = s; }
            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
            public void SetBursts(Burst[] bursts) { s.bursts = bursts == null ? new Burst[0] : (Burst[])bursts.Clone(); }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem s) { this.s = s; }
            public ParticleSystemShapeType shapeType { get => s.shapeType; set => s.shapeType = value; }
            public float angle { get => s.shapeAngle; set => s.shapeAngle = value; }
            public float arc { get => s.shapeArc; set => s.shapeArc = value; }
            public float radius { get => s.shapeRadius; set => s.shapeRadius = value; }
            public float radiusThickness { get => s.shapeRadiusThickness; set => s.shapeRadiusThickness = value; }
            public Vector3 position { get => s.shapePosition; set => s.shapePosition = value; }
            public Vector3 rotation { get => s.shapeRotation; set => s.shapeRotation = value; }
            public Vector3 scale { get => s.shapeScale; set => s.shapeScale = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal VelocityOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.velEnabled; set => s.velEnabled = value; }
            public MinMaxCurve x { get => s.velX; set => s.velX = value; }
            public MinMaxCurve y { get => s.velY; set => s.velY = value; }
            public MinMaxCurve z { get => s.velZ; set => s.velZ = value; }
            public MinMaxCurve orbitalY { get => s.velOrbitalY; set => s.velOrbitalY = value; }
            public MinMaxCurve radial { get => s.velRadial; set => s.velRadial = value; }
            public ParticleSystemSimulationSpace space { get => s.velSpace; set => s.velSpace = value; }
        }

        public struct NoiseModule
        {
            readonly ParticleSystem s;
            internal NoiseModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.noiseEnabled; set => s.noiseEnabled = value; }
            public MinMaxCurve strength { get => s.noiseStrength; set => s.noiseStrength = value; }
            public float frequency { get => s.noiseFrequency; set => s.noiseFrequency = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal ColorOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.colorEnabled; set => s.colorEnabled = value; }
            public MinMaxGradient color { get => s.colorOverLife; set => s.colorOverLife = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal SizeOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.sizeEnabled; set => s.sizeEnabled = value; }
            public MinMaxCurve size { get => s.sizeOverLife; set => s.sizeOverLife = value; }
        }
    }

    // Runs the particle systems' timelines once per frame (the frame loop calls behaviours only).
    internal sealed class ParticleClock : MonoBehaviour
    {
        void Update() { ParticleSystem.RenderTick(); }
    }
}

/*
 * Builds every particle effect and short-lived point light from code at runtime, using a few
 * cached materials and settings read from RealmSettings. One-shot effects go through Shot or
 * Burst, which scale the particle count by density, call Create for a stopped system, set
 * lifetime, speed, size, colour and emission, and arrange self-destruction when the particles die.
 * The callers of Shot then set the shape and velocity themselves and call Play. Looping effects
 * such as dust, lanterns and auras call Create directly and stay alive, attached to the transform
 * they are given. Create takes its renderer material from Mat, so all renderers share the three
 * cached materials. Flash adds a light whose LightFade component dims it and then destroys it.
 */
using UnityEngine;

namespace Realm
{
    // All the particle effects in the world live here. Each one is built from
    // code when it plays: a soft sprite, additive vs alpha blending,
    // burst of particles, gone. No prefabs needed, and every number can be
    // changed without digging through the editor.
    public static class FxParticles
    {
        /// <summary>
        /// Filled lazily by Mat, one material per slot (additive, alpha soft dot, alpha streak),
        /// and assigned as sharedMaterial to every renderer Create sets up. Changing a property on
        /// one of them at runtime changes every system that already uses it.
        /// </summary>
        private static Material alpha, additive, streakAlpha;

        // colours pushed brighter for glowing effects
        private static Color Hot(Color c, float a = 0.95f)
        {
            // Scales each channel by 1.3, adds a small lift, caps it at 1 and replaces alpha. For
            // example (0.5, 0.2, 0.8) becomes (0.8, 0.36, 1), because blue's 1.14 is capped.
            return new Color(Mathf.Min(1f, c.r * 1.3f + 0.15f), Mathf.Min(1f, c.g * 1.3f + 0.1f), Mathf.Min(1f, c.b * 1.3f + 0.1f), a);
        }

        /// <summary>
        /// Keeps the hue and only swaps alpha. It is used as the end colour for Fade, so particles
        /// keep their tint while they turn transparent.
        /// </summary>
        private static Color Dim(Color c, float a = 0f)
        {
            return new Color(c.r, c.g, c.b, a);
        }

        // One-shot system oriented by rot: a single burst when short,
        // otherwise emitted evenly over the duration.
        private static ParticleSystem Shot(string name, Vector3 pos, Quaternion rot, bool add, bool streak, int count,
            float life, Vector2 speed, Vector2 size, Color a, Color b, float duration = 0.05f)
        {
            // Density scaling comes first: at ParticleDensity 0 the count rounds to 0 and null is
            // returned. Every caller therefore checks for null before touching shape or calling
            // Play.
            count = Count(count);
            if (count <= 0) return null;
            // Create hands back a stopped system with playOnAwake off, and Shot does not start it,
            // so the caller can finish setting the shape before its own Play call.
            ParticleSystem ps = Create(name, null, pos, add, streak);
            ps.transform.rotation = rot;
            var main = ps.main;
            main.loop = false;
            // The main duration is floored at 0.05 s. The emission branch below reads the raw
            // duration, which is only used as a divisor when it is above 0.06.
            main.duration = Mathf.Max(0.05f, duration);
            main.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.6f, life);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed.x, speed.y);
            main.startSize = new ParticleSystem.MinMaxCurve(size.x, size.y);
            main.startColor = a;
            // A few spare slots above count, so the maxParticles cap never trims the burst.
            main.maxParticles = count + 4;
            // The GameObject removes itself once the system stops and all its particles are gone.
            // Callers keep no reference and never clean up.
            main.stopAction = ParticleSystemStopAction.Destroy;
            var emission = ps.emission;
            // Durations up to 0.06 s (the 0.05 default) give one burst of count particles at time
            // 0. Longer ones spread count evenly, so 60 particles over 2 s become 30 per second.
            if (duration <= 0.06f)
            {
                emission.rateOverTime = 0f;
                emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)count) });
            }
            else emission.rateOverTime = count / duration;
            // A fade-in of 0.03 of lifetime, so streaks are at full alpha almost from birth.
            Fade(ps, a, b, 0.03f);
            return ps;
        }

        // A point light that burns out. Shared by fx that need a flicker
        // of light rather than more particles: an ability firing, a blast
        // landing. Nothing spawns when particles are switched off.
        public static void Flash(Vector3 pos, Color c, float intensity, float range, float duration)
        {
            // This flag is the only gate on lights. Particle systems are gated by ParticleDensity
            // through Count instead, so each setting switches off its own part.
            if (!RealmSettings.Particles) return;
            var go = new GameObject("Flash");
            go.transform.position = pos;
            var l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = c;
            l.range = range;
            l.intensity = intensity;
            // Flashes cast no shadows.
            l.shadows = LightShadows.None;
            // LightFade takes over the intensity from here and destroys this GameObject when the
            // fade is done.
            go.AddComponent<LightFade>().Init(intensity, duration);
        }

        /// <summary>
        /// Dims the light linearly from its starting intensity to zero, then destroys the host
        /// object. Flash calls Init right after AddComponent, before the first Update, so from, dur
        /// and l are set. Durations are floored at 0.05 s. For example, intensity 2.2 over 0.15 s
        /// is 1.1 at t = 0.075.
        /// </summary>
        private class LightFade : MonoBehaviour
        {
            float from, dur, t;
            Light l;
            public void Init(float i, float d) { from = i; dur = Mathf.Max(0.05f, d); l = GetComponent<Light>(); }
            void Update()
            {
                t += Time.deltaTime;
                l.intensity = from * (1f - t / dur);
                if (t >= dur) Destroy(gameObject);
            }
        }

        // The cast's arc: a ring of bright streaks, sparks, and a flash at
        // the sword, gone in a few frames. A hit-sparks burst is in the same
        // breath because the moment of contact is the payoff.
        public static void SlashArc(Vector3 pos, Vector3 dir, float radius, Color c)
        {
            // Centred at chest height. LookRotation(dir) points the system's forward along dir,
            // and the extra 90° on X tilts the emitter. Speeds scale with radius: radius 2 gives 6
            // to 9 units per second and a 0.7 emitter radius.
            ParticleSystem s = Shot("Slash arc", pos + Vector3.up * 1.1f,
                Quaternion.LookRotation(dir) * Quaternion.Euler(90f, 0f, 0f), true, true, 46, 0.28f,
                new Vector2(radius * 3f, radius * 4.5f), new Vector2(0.08f, 0.16f), Hot(c, 0.95f), Dim(c), 0.05f);
            if (s != null)
            {
                var shape = s.shape;
                shape.shapeType = ParticleSystemShapeType.Circle;
                shape.radius = radius * 0.35f;
                // Only a 150° wedge of the circle emits, and the 15° turn on Z decides where that
                // wedge sits.
                shape.arc = 150f;
                shape.rotation = new Vector3(0f, 0f, 15f);
                s.Play();
            }
            // Sparks sit 0.6 radius ahead along dir. They are streaks pulled down by gravity 0.8,
            // shrink to 0.2 of their size, and keep 0.3 alpha into the later part of their life
            // before Fade zeroes it.
            Burst("Slash sparks", pos + Vector3.up * 1.1f + dir * (radius * 0.6f), true, 14, 0.4f,
                new Vector2(2f, 5f), new Vector2(0.04f, 0.09f), Hot(c, 0.95f), Dim(c, 0.3f),
                0.8f, ParticleSystemShapeType.Sphere, 0.4f, 0.2f, true);
            // The light reaches twice the arc radius and lasts 0.15 s.
            Flash(pos + Vector3.up * 1.2f + dir, Hot(c, 1f), 2.2f, radius * 2f, 0.15f);
        }

        // Dash leaves an afterimage: a slice of streaks stretched across the
        // skip, and dust pulled off the ground.
        public static void DashTrail(Vector3 from, Vector3 to, Color c)
        {
            // Only the horizontal part of the hop counts, so the afterimage box stays level even
            // when the endpoints differ in height.
            Vector3 d = to - from;
            d.y = 0f;
            // Hops shorter than 0.1 units (squared length 0.01) draw nothing. This also keeps the
            // zero vector out of LookRotation.
            if (d.sqrMagnitude < 0.01f) return;
            Vector3 mid = (from + to) * 0.5f + Vector3.up * 0.9f;
            Color dim = Dim(c);
            // The system sits at the midpoint at chest height and faces along the hop. The box's Z
            // scale is the hop length, so streaks spawn along the whole path.
            ParticleSystem ps = Shot("Dash afterimage", mid, Quaternion.LookRotation(d), true, true, 36, 0.45f,
                new Vector2(0.3f, 1.2f), new Vector2(0.15f, 0.35f), Hot(c, 0.8f), dim);
            if (ps != null)
            {
                var shape = ps.shape;
                shape.shapeType = ParticleSystemShapeType.Box;
                shape.scale = new Vector3(0.6f, 1.4f, d.magnitude);
                ps.Play();
            }
            // Dust uses the alpha soft-dot material near the ground. Its thin box (0.1 high) runs
            // the same length as the hop, and its sandy colour fades to zero alpha.
            ParticleSystem dust = Shot("Dash dust", (from + to) * 0.5f + Vector3.up * 0.2f, Quaternion.LookRotation(d),
                false, false, 22, 0.9f, new Vector2(0.3f, 1f), new Vector2(0.5f, 1f),
                new Color(0.8f, 0.68f, 0.5f, 0.4f), new Color(0.8f, 0.68f, 0.5f, 0f));
            if (dust != null)
            {
                var shape = dust.shape;
                shape.shapeType = ParticleSystemShapeType.Box;
                shape.scale = new Vector3(0.8f, 0.1f, d.magnitude);
                // Dust starts at 0.7 of its spawn size and swells to 1.8 as it settles.
                Grow(dust, 0.7f, 1.8f);
                dust.Play();
            }
        }

        // Motes orbiting and rising around the followed transform for
        // `duration`, with a short flash at the start.
        public static void Spiral(Transform follow, Color c, float duration, float radius = 1.1f, int count = 60)
        {
            // The caller's count and duration decide between a burst and a steady stream, as in
            // Shot. For example, 60 motes over 3 s emit 20 per second at density 1.
            ParticleSystem ps = Shot("Spiral", follow.position + Vector3.up * 0.1f, Quaternion.identity, true, false,
                count, 1.2f, new Vector2(0.2f, 0.6f), new Vector2(0.07f, 0.16f), Hot(c, 0.95f), Dim(c), duration);
            if (ps == null) return;
            // Parenting keeps the world position, so the emitter rides along with follow from here
            // on.
            ps.transform.SetParent(follow, true);
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = radius;
            // The circle is turned -90° on X so it lies flat around the follower's feet.
            shape.rotation = new Vector3(-90f, 0f, 0f);
            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            // In local space, orbitalY spins motes around the follower's up axis, y lifts them,
            // and the negative radial term draws them inward. Together these trace the spiral.
            vel.space = ParticleSystemSimulationSpace.Local;
            vel.orbitalY = 3.2f;
            vel.y = 1.5f;
            vel.radial = -0.35f;
            ps.Play();
            // The flash is capped at 0.6 s however long the spiral runs.
            Flash(follow.position + Vector3.up * 1.2f, Hot(c, 1f), 1.8f, 5f, Mathf.Min(0.6f, duration));
        }

        // Steady shell of motes orbiting the caster for `duration`, with a
        // short spiral on top.
        public static void Ward(Transform follow, Color c, float duration)
        {
            // The count comes from the duration at 22 per second. A 3 s ward gives 66 motes, and
            // Shot turns that back into 22 per second. A duration of 0.05 s or less rounds to at
            // most one particle in a single burst.
            ParticleSystem ps = Shot("Ward", follow.position + Vector3.up * 1.1f, Quaternion.identity, true, false,
                Mathf.RoundToInt(duration * 22f), 0.9f, new Vector2(0f, 0.1f), new Vector2(0.06f, 0.12f),
                Hot(c, 0.8f), Dim(c), duration);
            if (ps == null) return;
            ps.transform.SetParent(follow, true);
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 1.15f;
            // Only the outer 5% of the sphere's radius emits, which makes a shell rather than a
            // filled ball.
            shape.radiusThickness = 0.05f;
            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.Local;
            // With almost no start speed, this orbital term is what moves the shell, circling the
            // caster's up axis.
            vel.orbitalY = 1.6f;
            ps.Play();
            // The spiral is a separate system with its own lifetime: 30 motes over 0.5 s, radius
            // 0.9, riding the same transform.
            Spiral(follow, c, 0.5f, 0.9f, 30);
        }

        // Streaks pulled inward to a point, with a dark puff below.
        public static void Implode(Vector3 pos, Color c)
        {
            // Start speed is zero, so all motion comes from the radial velocity set below.
            ParticleSystem ps = Shot("Implode", pos + Vector3.up * 1f, Quaternion.identity, true, true, 32, 0.3f,
                new Vector2(0f, 0f), new Vector2(0.06f, 0.14f), Hot(c, 0.95f), Dim(c), 0.05f);
            if (ps != null)
            {
                var shape = ps.shape;
                shape.shapeType = ParticleSystemShapeType.Sphere;
                shape.radius = 1.5f;
                // Streaks spawn on a thin shell of radius 1.5 around the point one unit up.
                shape.radiusThickness = 0.1f;
                var vel = ps.velocityOverLifetime;
                vel.enabled = true;
                // A radial velocity of -6 drives every streak toward the centre. With lifetimes of
                // 0.18 to 0.3 s, each travels about 1.1 to 1.8 units inward.
                vel.radial = -6f;
                ps.Play();
            }
            // The puff is a darkened tint of c (channels scaled 0.4, 0.35, 0.45) at 0.55 alpha,
            // with 10 particles.
            Puff(pos + Vector3.up * 0.8f, new Color(c.r * 0.4f, c.g * 0.35f, c.b * 0.45f, 0.55f), 1f, 10);
        }

        // Blink: the hop happens, this covers the landing spot in a hot wash
        // so the jump reads as a teleport rather than a jump.
        public static void Appear(Vector3 pos, Color c)
        {
            // Streaks fly outward at 3 to 6 units per second with no gravity and shrink to 0.2 of
            // their size, a quick sharp bloom at the landing point.
            Burst("Appear", pos + Vector3.up * 1f, true, 28, 0.45f, new Vector2(3f, 6f), new Vector2(0.06f, 0.14f),
                Hot(c, 0.95f), Dim(c), 0f, ParticleSystemShapeType.Sphere, 0.2f, 0.2f, true);
            // The same darkened tint as Implode, slightly larger and with 12 particles, set lower
            // to cover the feet.
            Puff(pos + Vector3.up * 0.5f, new Color(c.r * 0.4f, c.g * 0.35f, c.b * 0.45f, 0.55f), 1.2f, 12);
            // A brighter and wider flash than the slash, lasting 0.25 s.
            Flash(pos + Vector3.up, Hot(c, 1f), 2.5f, 6f, 0.25f);
        }

        // A fountain of hot streaks out of the ground, a dust ring and debris
        // thrown up by the shockwave, and a light flare.
        public static void Eruption(Vector3 pos, float radius, Color c)
        {
            // Euler(-90, 0, 0) turns the system's forward to world up, so the cone fires straight
            // up. Speeds scale with radius: radius 3 gives 4.5 to 9.
            ParticleSystem s = Shot("Eruption", pos + Vector3.up * 0.1f, Quaternion.Euler(-90f, 0f, 0f), true, true, 40, 0.6f,
                new Vector2(radius * 1.5f, radius * 3f), new Vector2(0.1f, 0.25f), Hot(c, 0.95f), Dim(c, 0.2f), 0.05f);
            if (s != null)
            {
                var shape = s.shape;
                shape.shapeType = ParticleSystemShapeType.Cone;
                shape.angle = 18f;
                shape.radius = radius * 0.45f;
                s.Play();
            }
            // The dust ring and debris use a fixed earthy colour, not c.
            Shockwave(pos, radius, new Color(0.75f, 0.62f, 0.48f, 0.5f));
            Flash(pos + Vector3.up * 1.5f, Hot(c, 1f), 4f, radius * 2.5f, 0.3f);
        }

        // Streaks falling from high above over a disc of the given radius
        // for the whole duration.
        public static void Rain(Vector3 at, float radius, Color c, float duration,
            int count, float size)
        {
            // Placed 11 units above the target and turned 90° on X, with its forward pointing
            // down. Duration picks burst or stream as in Shot: 200 drops over 4 s give 50 per
            // second.
            ParticleSystem ps = Shot("Rain", at + Vector3.up * 11f,
                Quaternion.Euler(90f, 0f, 0f), true, true, count, 0.5f,
                new Vector2(20f, 26f), new Vector2(size * 0.7f, size),
                Hot(c, 0.95f), Hot(c, 0.4f), duration);
            if (ps == null) return;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = radius;
            shape.rotation = new Vector3(0f, 0f, 0f);
            ps.Play();
        }

        // A flower opening: drifting filaments or grains around the pedestal,
        // brighter and longer-lived than casting, over within a few seconds.
        public static void Bloom(Vector3 pos, float radius, Color c, bool sand)
        {
            // The sand flag switches to the alpha soft-dot material. It gives 70 large sandy
            // grains over 0.6 s (about 117 per second), against 54 additive streaks in a single
            // burst.
            ParticleSystem ps = Shot("Bloom", pos + Vector3.up * 0.8f, Quaternion.identity, !sand, !sand,
                sand ? 70 : 54, 0.7f, new Vector2(radius * 0.8f, radius * 1.4f), new Vector2(sand ? 0.6f : 0.1f, sand ? 1.2f : 0.22f),
                sand ? new Color(0.85f, 0.72f, 0.5f, 0.6f) : Hot(c, 0.95f), Dim(c), sand ? 0.6f : 0.05f);
            if (ps == null) return;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.6f;
            // The circle lies flat so that orbitalY swirls particles around the vertical axis.
            shape.rotation = new Vector3(-90f, 0f, 0f);
            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.Local;
            // Sand swirls faster (5 against 3), and only sand grains grow, from 0.8 to 2.2 of
            // their spawn size.
            vel.orbitalY = sand ? 5f : 3f;
            if (sand) Grow(ps, 0.8f, 2.2f);
            ps.Play();
        }

        /// <summary>
        /// A single burst of 18 streaks in a 25° cone along dir, plus a 0.15 s light at the same
        /// point.
        /// </summary>
        public static void Muzzle(Vector3 pos, Vector3 dir, Color c)
        {
            ParticleSystem ps = Shot("Cast flash", pos, Quaternion.LookRotation(dir), true, true, 18, 0.25f,
                new Vector2(2f, 5f), new Vector2(0.06f, 0.12f), Hot(c, 0.95f), Dim(c));
            if (ps != null)
            {
                var shape = ps.shape;
                shape.shapeType = ParticleSystemShapeType.Cone;
                shape.angle = 25f;
                shape.radius = 0.1f;
                ps.Play();
            }
            Flash(pos, Hot(c, 1f), 2f, 4f, 0.15f);
        }

        // Trail renderer material, the same additive sprite used everywhere
        public static Material TrailMaterial { get { return Mat(true); } }

        /// <summary>
        /// Lookup order: the add flag is checked first, then the non-streak alpha slot, then the
        /// streak alpha slot. A miss builds a material from the RealmParticle shader in Resources,
        /// or from Sprites/Default when that shader is absent, and caches it in the slot picked by
        /// the same order.
        /// </summary>
        private static Material Mat(bool add, bool streak = false)
        {
            if (add && additive != null) return additive;
            if (!add && !streak && alpha != null) return alpha;
            if (streak && streakAlpha != null) return streakAlpha;
            Shader sh = Resources.Load<Shader>("RealmParticle");
            if (sh == null) sh = Shader.Find("Sprites/Default");
            var m = new Material(sh) { mainTexture = streak ? ProcTex.Streak : ProcTex.SoftDot };
            // Blend factors are only written when the shader exposes them. Otherwise the shader's
            // own blending is kept.
            if (m.HasProperty("_SrcBlend"))
            {
                m.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
                // Additive uses SrcAlpha, One, so overlapping particles add light. Alpha uses
                // SrcAlpha, OneMinusSrcAlpha for ordinary transparency.
                m.SetFloat("_DstBlend", (float)(add ? UnityEngine.Rendering.BlendMode.One : UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha));
            }
            // Additive materials get a 2.2 brightness boost when the shader has that property.
            if (m.HasProperty("_Boost")) m.SetFloat("_Boost", add ? 2.2f : 1f);
            if (add) additive = m; else if (streak) streakAlpha = m; else alpha = m;
            return m;
        }

        /// <summary>
        /// Every system in this class starts here: a new GameObject with a ParticleSystem, an unlit
        /// renderer with no shadows, and a shared material. The system is stopped with playOnAwake
        /// off.
        /// </summary>
        private static ParticleSystem Create(string name, Transform parent, Vector3 pos, bool add, bool streak = false)
        {
            var go = new GameObject(name);
            // Parenting with worldPositionStays false and setting the world position afterwards
            // means pos is always world coordinates, with or without a parent.
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.position = pos;
            var ps = go.AddComponent<ParticleSystem>();
            // The freshly added system is stopped and cleared, so the caller's settings are all in
            // place before its first Play.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = Mat(add, streak);
            r.renderMode = streak ? ParticleSystemRenderMode.Stretch : ParticleSystemRenderMode.Billboard;
            // Streaks stretch along their motion: three times their size, plus 0.08 of their
            // speed.
            if (streak) { r.lengthScale = 3f; r.velocityScale = 0.08f; }
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            var main = ps.main;
            main.playOnAwake = false;
            // Hierarchy scaling lets a parent's scale also scale these systems.
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            return ps;
        }

        // Lerp colour across the particle's life, with a fade in at the front
        private static void Fade(ParticleSystem ps, Color a, Color b, float fadeIn = 0.15f)
        {
            // Colour runs from a to b. Alpha goes 0, then a.a at fadeIn, then b.a at 70% of life,
            // then 0 at death. With a.a 0.95 and fadeIn 0.03, a particle is bright almost at once,
            // settles to b's alpha by 70% and always ends invisible.
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            grad.SetKeys(
                new GradientColorKey[] { new GradientColorKey(a, 0f), new GradientColorKey(b, 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(a.a, fadeIn), new GradientAlphaKey(b.a, 0.7f), new GradientAlphaKey(0f, 1f) });
            col.color = grad;
        }

        private static void Grow(ParticleSystem ps, float from, float to)
        {
            var size = ps.sizeOverLifetime;
            size.enabled = true;
            // The curve is multiplied by 1, so size goes from start size × from at birth to × to
            // at death. For example, 1 to 0.3 shrinks a flame to 30%.
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, from, 1f, to));
        }

        // Particle quality setting: scales every count and rate, so 0 turns
        // the particles off and values above 1 give busier effects.
        private static int Count(int n)
        {
            // Multiplies by density, rounds, and floors at zero. 46 particles at density 0.5
            // become 23, at 1.5 become 69, and any density of 0 or below gives 0.
            return Mathf.Max(0, Mathf.RoundToInt(n * RealmSettings.ParticleDensity));
        }

        // Dust in the light: slow drift through a wide box around the
        // followed transform, wandering on noise.
        public static ParticleSystem AmbientDust(Transform follow)
        {
            // The system is parented to follow and sits 2 units above it, so the 40 × 6 × 40 box
            // travels with the follower.
            ParticleSystem ps = Create("Ambient Dust", follow, follow.position + Vector3.up * 2f, false, false);
            var main = ps.main;
            main.loop = true;
            main.startLifetime = 7f;
            main.startSpeed = 0.2f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.14f);
            main.startColor = new Color(1f, 0.86f, 0.62f, 0.45f);
            // At 40 per second with a 7 s lifetime, about 280 motes are alive at density 1. The
            // 400 cap stops growth above density of roughly 1.43.
            main.maxParticles = 400;
            // World simulation keeps spawned motes where they are while the box moves on, so they
            // don't swing with the follower.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var emission = ps.emission;
            emission.rateOverTime = Count(40);
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = new Vector3(40f, 6f, 40f);
            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.World;
            // All motes drift in +X at 0.6 to 1.4 units per second with a slight vertical wander.
            // Noise adds the meandering.
            vel.x = new ParticleSystem.MinMaxCurve(0.6f, 1.4f);
            vel.y = new ParticleSystem.MinMaxCurve(-0.05f, 0.15f);
            vel.z = new ParticleSystem.MinMaxCurve(-0.3f, 0.3f);
            var noise = ps.noise;
            noise.enabled = true;
            noise.strength = 0.4f;
            noise.frequency = 0.3f;
            Fade(ps, new Color(1f, 0.88f, 0.65f, 0.4f), new Color(1f, 0.8f, 0.55f, 0.3f), 0.3f);
            ps.Play();
            // The system loops with no stop action, so it runs until the caller stops or destroys
            // it or its parent goes.
            return ps;
        }

        // Any lantern in the village: a flame, embers drifting up and a few
        // moths wandering on noise. Yellow-orange.
        public static void Lantern(Vector3 flame, Transform parent)
        {
            // Three looping systems (flame, embers, moths) are created on parent and nothing is
            // returned. They last exactly as long as the parent.
            ParticleSystem ps = Create("Flame", parent, flame, true, false);
            var main = ps.main;
            main.loop = true;
            // A 0.5 s life at 26 per second keeps about 13 flame particles alive, well under the
            // cap of 60.
            main.startLifetime = 0.5f;
            main.startSpeed = 0.4f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.25f, 0.45f);
            main.startColor = new Color(1f, 0.6f, 0.2f, 0.9f);
            main.maxParticles = 60;
            var emission = ps.emission;
            emission.rateOverTime = Count(26);
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.06f;
            Fade(ps, new Color(1f, 0.75f, 0.3f, 0.9f), new Color(1f, 0.3f, 0.05f, 0.4f), 0.05f);
            // Flames shrink to 30% as they rise, so the tongue narrows at the top.
            Grow(ps, 1f, 0.3f);
            ps.Play();
            // embers drifting up out of the flame
            ParticleSystem em = Create("Embers", parent, flame, true, false);
            main = em.main;
            main.loop = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(1.2f, 2.4f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.5f, 1.2f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.03f, 0.07f);
            main.startColor = new Color(1f, 0.6f, 0.2f, 1f);
            main.maxParticles = 40;
            // Embers simulate in world space, so they trail behind if the lantern moves.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // A small negative gravity keeps embers lifting slowly after their initial push.
            main.gravityModifier = new ParticleSystem.MinMaxCurve(-0.05f);
            emission = em.emission;
            emission.rateOverTime = Count(5);
            shape = em.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 18f;
            shape.radius = 0.05f;
            // The cone is turned to point up, like the fountain and the campfire smoke.
            shape.rotation = new Vector3(-90f, 0f, 0f);
            var noise = em.noise;
            noise.enabled = true;
            noise.strength = 0.5f;
            noise.frequency = 1.2f;
            Fade(em, new Color(1f, 0.7f, 0.3f, 1f), new Color(1f, 0.2f, 0.05f, 0.6f), 0.05f);
            em.Play();
            // slow motes drifting around the flame
            ParticleSystem m = Create("Moths", parent, flame, false, false);
            main = m.main;
            main.loop = true;
            main.startLifetime = 6f;
            main.startSpeed = 0.3f;
            main.startSize = 0.06f;
            main.startColor = new Color(1f, 0.95f, 0.8f, 0.8f);
            main.maxParticles = 6;
            emission = m.emission;
            // At one per second with a 6 s life, at most six moths are alive, which is exactly the
            // cap.
            emission.rateOverTime = Count(1);
            shape = m.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.8f;
            noise = m.noise;
            noise.enabled = true;
            noise.strength = 1.5f;
            noise.frequency = 2f;
            m.Play();
        }

        // A splash pillar rising up from the cup, cool sparkling droplets.
        public static void Fountain(Vector3 top, Transform parent)
        {
            // A looping upward cone whose 0.9 gravity arcs the droplets back down. At 110 per
            // second and 1.1 s life, about 121 are alive against a cap of 400.
            ParticleSystem ps = Create("Fountain Spray", parent, top, false, false);
            var main = ps.main;
            main.loop = true;
            main.startLifetime = 1.1f;
            main.startSpeed = new ParticleSystem.MinMaxCurve(3.2f, 4.2f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.08f, 0.18f);
            main.startColor = new Color(0.75f, 0.9f, 1f, 0.6f);
            main.gravityModifier = 0.9f;
            main.maxParticles = 400;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var emission = ps.emission;
            emission.rateOverTime = Count(110);
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 12f;
            shape.radius = 0.08f;
            shape.rotation = new Vector3(-90f, 0f, 0f);
            Fade(ps, new Color(0.8f, 0.95f, 1f, 0.6f), new Color(0.6f, 0.85f, 1f, 0.2f), 0.05f);
            ps.Play();
        }

        // Campfire: flame + smoke + embers. No per-frame cost beyond the
        // particle systems themselves.
        public static void Campfire(Vector3 pos, Transform parent)
        {
            // The flame ring lies flat, with radius 0.35, 0.2 above pos. Flames shrink to 20% as
            // they climb.
            ParticleSystem ps = Create("Campfire", parent, pos + Vector3.up * 0.2f, true, false);
            var main = ps.main;
            main.loop = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 0.9f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(1f, 2f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.4f, 0.8f);
            main.startColor = new Color(1f, 0.55f, 0.15f, 0.9f);
            main.maxParticles = 120;
            var emission = ps.emission;
            emission.rateOverTime = Count(45);
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.35f;
            shape.rotation = new Vector3(-90f, 0f, 0f);
            Fade(ps, new Color(1f, 0.8f, 0.35f, 0.9f), new Color(0.9f, 0.15f, 0.02f, 0.3f), 0.05f);
            Grow(ps, 1f, 0.2f);
            ps.Play();

            // Smoke starts 1.2 up and simulates in world space, so it trails off independently of
            // the fire's parent.
            ParticleSystem sm = Create("Smoke", parent, pos + Vector3.up * 1.2f, false, false);
            main = sm.main;
            main.loop = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(3f, 5f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.6f, 1.1f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.6f, 1.2f);
            main.startColor = new Color(0.25f, 0.22f, 0.2f, 0.35f);
            main.maxParticles = 60;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            emission = sm.emission;
            emission.rateOverTime = Count(6);
            shape = sm.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 10f;
            shape.radius = 0.2f;
            shape.rotation = new Vector3(-90f, 0f, 0f);
            var vel = sm.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.World;
            // A world +X drift of 0.4 to 0.8 bends the column, the same direction the ambient dust
            // blows.
            vel.x = new ParticleSystem.MinMaxCurve(0.4f, 0.8f);
            vel.y = 0f;
            vel.z = 0f;
            Fade(sm, new Color(0.3f, 0.27f, 0.25f, 0.35f), new Color(0.2f, 0.2f, 0.22f, 0.05f), 0.2f);
            // Smoke swells from 0.6 to 2.5 of its spawn size as it thins out.
            Grow(sm, 0.6f, 2.5f);
            sm.Play();

            // Lantern adds a small flame core, embers and moths at 0.6 above pos on the same
            // parent.
            Lantern(pos + Vector3.up * 0.6f, parent);
        }

        // Glow rising off an object: steady motes around a point on the
        // parent, drifting on noise.
        public static ParticleSystem Aura(Transform parent, Vector3 localPos, Color color, float radius,
            float rate, float rise = 0.2f, bool additive = true)
        {
            // Inside this method the additive parameter hides the cached material field of the
            // same name and only picks the blend. The spawn point is localPos turned into world
            // space, and Create places it there.
            ParticleSystem ps = Create("Aura", parent, parent.TransformPoint(localPos), additive, false);
            var main = ps.main;
            main.loop = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.8f, 1.6f);
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.08f, 0.22f);
            main.startColor = color;
            main.maxParticles = 300;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // The rise amount becomes negative gravity. The default 0.2 lifts motes gently against
            // their zero start speed.
            main.gravityModifier = -rise;
            var emission = ps.emission;
            // The rate is rounded before density scaling, so 12.4 per second becomes 12 at density
            // 1.
            emission.rateOverTime = Count(Mathf.RoundToInt(rate));
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = radius;
            var noise = ps.noise;
            noise.enabled = true;
            noise.strength = 0.6f;
            noise.frequency = 1f;
            // The end colour drops green and blue to 60% and halves alpha, shifting the glow
            // warmer as it fades.
            Fade(ps, color, new Color(color.r, color.g * 0.6f, color.b * 0.6f, color.a * 0.5f), 0.1f);
            ps.Play();
            return ps;
        }

        // Sandstorm streaks, this time as visible little rods racing past
        // rather than soft dots, so the wind has direction you can read.
        public static ParticleSystem SandstormStreaks(Transform follow)
        {
            // Stretched streaks with alpha blending, parented 2 units above follow.
            ParticleSystem ps = Create("Sandstorm", follow, follow.position + Vector3.up * 2f, false, true);
            var main = ps.main;
            main.loop = true;
            main.startLifetime = 1.6f;
            main.startSpeed = new ParticleSystem.MinMaxCurve(14f, 22f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.15f, 0.35f);
            main.startColor = new Color(0.9f, 0.72f, 0.48f, 0.45f);
            main.maxParticles = 1500;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var emission = ps.emission;
            // Emission starts at zero, so the returned system emits nothing until a caller raises
            // its rate.
            emission.rateOverTime = 0f;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = new Vector3(4f, 8f, 50f);
            // The box is 4 wide, 8 tall and 50 deep. It is offset 24 units to local -X and turned
            // 90° on Y.
            shape.position = new Vector3(-24f, 0f, 0f);
            shape.rotation = new Vector3(0f, 90f, 0f);
            Fade(ps, new Color(0.95f, 0.78f, 0.5f, 0.45f), new Color(0.85f, 0.65f, 0.4f, 0.3f), 0.1f);
            ps.Play();
            return ps;
        }

        // One-shot burst helper
        private static void Burst(string name, Vector3 pos, bool add, int count, float life, Vector2 speed, Vector2 size,
            Color a, Color b, float gravity = 0f, ParticleSystemShapeType shape = ParticleSystemShapeType.Sphere, float radius = 0.2f, float growTo = 0.4f, bool streak = false)
        {
            // Same density rule as Shot, but it returns silently and always plays a single burst
            // itself.
            count = Count(count);
            if (count <= 0) return;
            ParticleSystem ps = Create(name, null, pos, add, streak);
            var main = ps.main;
            main.loop = false;
            // A fixed 0.2 s duration with one burst at time 0. Life, speed and size are ranges,
            // with lifetime from 60% to 100% of life.
            main.duration = 0.2f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.6f, life);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed.x, speed.y);
            main.startSize = new ParticleSystem.MinMaxCurve(size.x, size.y);
            main.startColor = a;
            main.gravityModifier = gravity;
            main.maxParticles = count + 4;
            main.stopAction = ParticleSystemStopAction.Destroy;
            var em = ps.emission;
            em.rateOverTime = 0f;
            em.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)count) });
            var sh = ps.shape;
            sh.shapeType = shape;
            sh.radius = radius;
            // Only a circle is laid flat on the ground. Other shapes keep their default
            // orientation.
            if (shape == ParticleSystemShapeType.Circle) sh.rotation = new Vector3(-90f, 0f, 0f);
            Fade(ps, a, b, 0.02f);
            // Every burst scales from full size at birth to growTo at death: values above 1
            // billow, values below 1 shrink.
            Grow(ps, 1f, growTo);
            ps.Play();
        }

        // Beginning of a rite: smoke drifting in off a ground ring around the
        // caster, and hot motes rising off it. Both systems destroy
        // themselves when done, so there is nothing to clean up when the
        // rite breaks off.
        public static void Gather(Transform parent, float radius, Color c, float duration)
        {
            // The smoke count follows the radius at 9 per unit, clamped to 24 through 120. Radius
            // 4 gives 36, radius 2 rises to 24 and radius 20 caps at 120, all before density
            // scaling.
            int n = Count(Mathf.RoundToInt(Mathf.Clamp(radius * 9f, 24f, 120f)));
            if (n > 0)
            {
                ParticleSystem s = Create("Gathering smoke", parent, parent.position + Vector3.up * 0.3f, false, false);
                var main = s.main;
                main.loop = false;
                // Both rite systems run for the caller's duration. The rates divide by at least
                // 0.3 s, so a 0.1 s rite emits at n/0.3 rather than 10n per second.
                main.duration = duration;
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.9f, 1.3f);
                main.startSpeed = 0f;
                // Puff size grows with the ring: radius 4 gives 1.32 to 2.2.
                main.startSize = new ParticleSystem.MinMaxCurve(radius * 0.18f + 0.6f, radius * 0.3f + 1f);
                main.startColor = new Color(c.r * 0.35f, c.g * 0.3f, c.b * 0.35f, 0.55f);
                main.maxParticles = n + 8;
                main.stopAction = ParticleSystemStopAction.Destroy;
                var em = s.emission;
                em.rateOverTime = n / Mathf.Max(0.3f, duration);
                var sh = s.shape;
                sh.shapeType = ParticleSystemShapeType.Circle;
                sh.radius = radius;
                // Only the outer 15% of the ring emits, so smoke starts at the rim.
                sh.radiusThickness = 0.15f;
                sh.rotation = new Vector3(-90f, 0f, 0f);  // ground plane
                var vel = s.velocityOverLifetime;
                vel.enabled = true;
                vel.space = ParticleSystemSimulationSpace.Local;
                vel.radial = -radius * 0.75f;             // drifts in off the rim
                vel.orbitalY = 0.6f;                      // and slews around
                vel.y = 0.4f;
                // Fade reads back the start colour just set, so smoke fades from that darkened
                // tint to a darker, fainter one.
                Fade(s, main.startColor.color, new Color(c.r * 0.2f, c.g * 0.2f, c.b * 0.2f, 0.25f), 0.25f);
                Grow(s, 0.7f, 1.3f);
                s.Play();
            }
            // Embers scale at 6 per unit of radius, clamped to 14 through 70.
            int e = Count(Mathf.RoundToInt(Mathf.Clamp(radius * 6f, 14f, 70f)));
            if (e > 0)
            {
                ParticleSystem s = Create("Rising embers", parent, parent.position + Vector3.up * 0.1f, true, false);
                var main = s.main;
                main.loop = false;
                main.duration = duration;
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.6f, 1.1f);
                main.startSpeed = new ParticleSystem.MinMaxCurve(0.6f, 2f);
                main.startSize = new ParticleSystem.MinMaxCurve(0.06f, 0.16f);
                // Like Hot but stronger (×1.4 plus a lift, capped at 1), at 0.9 alpha.
                main.startColor = new Color(Mathf.Min(1f, c.r * 1.4f + 0.2f), Mathf.Min(1f, c.g * 1.4f + 0.1f), Mathf.Min(1f, c.b * 1.4f + 0.1f), 0.9f);
                main.gravityModifier = -0.25f;                 // rising
                main.maxParticles = e + 8;
                main.stopAction = ParticleSystemStopAction.Destroy;
                var em = s.emission;
                em.rateOverTime = e / Mathf.Max(0.3f, duration);
                var sh = s.shape;
                sh.shapeType = ParticleSystemShapeType.Circle;
                sh.radius = radius * 0.95f;
                sh.rotation = new Vector3(-90f, 0f, 0f);
                Fade(s, main.startColor.color, new Color(c.r, c.g, c.b, 0f), 0.1f);
                s.Play();
            }
        }

        /// <summary>
        /// Two one-shot systems are parented to parent and aligned with its rotation, so the path
        /// runs along parent.forward centred on parent. Smoke rises from the whole length while
        /// energy streaks race from the back end to the front.
        /// </summary>
        public static void Stream(Transform parent, float width, float length, Color c, float duration)
        {
            // a line of smoke along the whole path
            int n = Count(Mathf.RoundToInt(Mathf.Clamp(length * 3f, 20f, 90f)));
            if (n > 0)
            {
                ParticleSystem s = Create("Path smoke", parent, parent.position + Vector3.up * 0.2f, false, false);
                s.transform.rotation = parent.rotation;
                var main = s.main;
                main.loop = false;
                main.duration = duration;
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.8f, 1.2f);
                main.startSpeed = new ParticleSystem.MinMaxCurve(0.2f, 0.7f);
                main.startSize = new ParticleSystem.MinMaxCurve(width * 0.3f + 0.4f, width * 0.5f + 0.7f);
                main.startColor = new Color(c.r * 0.35f, c.g * 0.3f, c.b * 0.35f, 0.5f);
                main.maxParticles = n + 8;
                main.stopAction = ParticleSystemStopAction.Destroy;
                var em = s.emission;
                em.rateOverTime = n / Mathf.Max(0.3f, duration);
                var sh = s.shape;
                sh.shapeType = ParticleSystemShapeType.Box;
                // The box's Z axis carries the path length, so smoke spawns along the whole line.
                sh.scale = new Vector3(width * 0.8f, 0.1f, length);
                var vel = s.velocityOverLifetime;
                vel.enabled = true;
                vel.space = ParticleSystemSimulationSpace.Local;
                vel.y = 0.6f;       // rises off the line
                Fade(s, main.startColor.color, new Color(c.r * 0.2f, c.g * 0.2f, c.b * 0.2f, 0.2f), 0.25f);
                Grow(s, 0.6f, 1.4f);
                s.Play();
            }
            // energy racing along it from the start of the path
            int e = Count(Mathf.RoundToInt(Mathf.Clamp(length * 2.5f, 16f, 60f)));
            if (e > 0)
            {
                // Energy starts half a length behind parent, at the start of the path.
                ParticleSystem s = Create("Path energy", parent, parent.position - parent.forward * length * 0.5f + Vector3.up * 0.4f, true, true);
                s.transform.rotation = parent.rotation;
                var main = s.main;
                main.loop = false;
                main.duration = duration;
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 0.8f);
                // Speed scales with length so streaks cover the path in one life. For length 10,
                // 12 to 18 units per second over 0.5 to 0.8 s carries them 6 to 14.4 units.
                main.startSpeed = new ParticleSystem.MinMaxCurve(length * 1.2f, length * 1.8f);
                main.startSize = new ParticleSystem.MinMaxCurve(0.1f, 0.22f);
                main.startColor = new Color(Mathf.Min(1f, c.r * 1.4f + 0.2f), Mathf.Min(1f, c.g * 1.4f + 0.1f), Mathf.Min(1f, c.b * 1.4f + 0.1f), 0.9f);
                main.maxParticles = e + 8;
                main.stopAction = ParticleSystemStopAction.Destroy;
                var em = s.emission;
                em.rateOverTime = e / Mathf.Max(0.3f, duration);
                var sh = s.shape;
                sh.shapeType = ParticleSystemShapeType.Box;
                // A thin slab across the width, so all streaks start at the back edge.
                sh.scale = new Vector3(width * 0.8f, 0.1f, 0.1f);
                Fade(s, main.startColor.color, new Color(c.r, c.g, c.b, 0f), 0.05f);
                s.Play();
            }
        }

        // Puffs of dust along the new line as it lands
        public static void PathImpact(Vector3 start, Vector3 dir, float width, float length, Color dust)
        {
            // One puff per about 3 units, at least 2 and at most 8 gaps, with both ends included.
            // Length 12 gives n = 4 and five puffs at 0, 3, 6, 9 and 12.
            int n = Mathf.Clamp(Mathf.RoundToInt(length / 3f), 2, 8);
            for (int i = 0; i <= n; i++)
            {
                // Puffs sit at dir × length × i/n, so they span exactly length only when dir is
                // unit length.
                Puff(start + dir * (length * i / n) + Vector3.up * 0.3f, dust, width * 0.45f + 0.4f, 8);
            }
        }

        // A blow landing: a critical throws more sparks, faster
        public static void HitSparks(Vector3 pos, Color c, bool crit)
        {
            // A critical hit sends 22 streaks at up to 9 units per second, against 10 at up to 6.
            // Sparks cool toward orange while gravity 0.6 pulls them down.
            Burst("Sparks", pos, true, crit ? 22 : 10, 0.35f,
                new Vector2(3f, crit ? 9f : 6f), new Vector2(0.05f, 0.12f),
                c, new Color(1f, 0.4f, 0.1f, 0.6f), 0.6f,
                ParticleSystemShapeType.Sphere, 0.1f, 0.2f, true);
        }

        public static void Footstep(Vector3 pos)
        {
            // Four faint alpha dust puffs in a flat ring that drift up slightly and double in
            // size.
            Burst("Step dust", pos + Vector3.up * 0.1f, false, 4, 0.8f,
                new Vector2(0.3f, 0.8f), new Vector2(0.25f, 0.45f), new Color(0.85f, 0.7f, 0.5f, 0.35f), new Color(0.8f, 0.65f, 0.45f, 0f),
                -0.05f, ParticleSystemShapeType.Circle, 0.2f, 2f);
        }

        // A ring of dust thrown outward along the ground, plus heavy debris
        // that falls back down.
        public static void Shockwave(Vector3 pos, float radius, Color dust)
        {
            // The dust ring's speed scales with radius (radius 5 gives 4 to 6.5) so it reaches the
            // blast's edge, and the dust swells to 2.2 times its size.
            Burst("Shock dust", pos + Vector3.up * 0.2f, false, 70, 1.2f,
                new Vector2(radius * 0.8f, radius * 1.3f), new Vector2(0.8f, 1.6f),
                dust, new Color(dust.r, dust.g, dust.b, 0f), 0f, ParticleSystemShapeType.Circle, 0.5f, 2.2f);
            // Debris is fully opaque and thrown from a hemisphere, and gravity 1.6 brings it back
            // down.
            Burst("Debris", pos + Vector3.up * 0.3f, false, 26, 1.1f,
                new Vector2(3f, 7f), new Vector2(0.1f, 0.25f),
                new Color(0.35f, 0.28f, 0.22f, 1f), new Color(0.3f, 0.25f, 0.2f, 0.8f),
                1.6f, ParticleSystemShapeType.Hemisphere, 0.6f, 1f);
        }

        // A breath: a narrow cone of glowing puffs blown along dir, growing
        // as they travel and fading out at the far end.
        public static void Breath(Vector3 start, Vector3 dir, float length, Color c)
        {
            // The breath is gated by density like Burst, but it streams over 0.6 s instead of
            // bursting.
            int n = Count(140);
            if (n <= 0) return;
            ParticleSystem s = Create("Breath", null, start + Vector3.up * 1.5f, true, false);
            // LookRotation points the cone's axis along dir, 1.5 units above start.
            s.transform.rotation = Quaternion.LookRotation(dir);
            var main = s.main;
            main.loop = false;
            main.duration = 0.6f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.7f, 1f);
            // Speed scales with length: length 6 gives 5.4 to 7.8 units per second over 0.7 to 1
            // s, reaching about 3.8 to 7.8 units.
            main.startSpeed = new ParticleSystem.MinMaxCurve(length * 0.9f, length * 1.3f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.6f, 1.4f);
            main.startColor = c;
            main.maxParticles = n + 4;
            main.stopAction = ParticleSystemStopAction.Destroy;
            var em = s.emission;
            // At density 1 that is about 233 puffs per second for 0.6 s.
            em.rateOverTime = n / 0.6f;
            var sh = s.shape;
            sh.shapeType = ParticleSystemShapeType.Cone;
            sh.angle = 8f;
            sh.radius = 0.3f;
            Fade(s, c, new Color(c.r, c.g * 0.5f, c.b * 0.5f, 0.2f), 0.02f);
            Grow(s, 0.6f, 2.2f);
            s.Play();
        }

        /// <summary>
        /// Glowing motes rise from a flat ring of radius 0.8 under gravity -1.4, shrinking to 20%
        /// of their size.
        /// </summary>
        public static void Pillar(Vector3 pos, Color c)
        {
            Burst("Pillar", pos, true, 60, 1.4f, new Vector2(0.2f, 1f), new Vector2(0.1f, 0.3f),
                c, new Color(c.r, c.g, c.b, 0.2f), -1.4f,
                ParticleSystemShapeType.Circle, 0.8f, 0.2f);
        }

        /// <summary>
        /// 110 streaks burst outward at 5 to 10 units per second and fall under gravity 0.45. A
        /// 24-particle white core fades quickly at the centre.
        /// </summary>
        public static void Firework(Vector3 pos, Color c)
        {
            // a rain of colour with a white flash at the core
            Burst("Firework", pos, true, 110, 1.8f, new Vector2(5f, 10f), new Vector2(0.18f, 0.4f),
                c, new Color(c.r, c.g, c.b, 0f), 0.45f, ParticleSystemShapeType.Sphere, 0.3f, 0.2f, true);
            Burst("Firework core", pos, true, 24, 0.5f, new Vector2(0.5f, 2f), new Vector2(0.6f, 1.2f),
                Color.white, new Color(1f, 1f, 1f, 0f), 0f, ParticleSystemShapeType.Sphere, 0.2f, 0.4f);
        }

        public static void Sparkle(Vector3 pos, Color c, int n = 16)
        {
            // Motes float upward under gravity -0.3 and keep 0.3 alpha into the later part of
            // their life.
            Burst("Sparkle", pos, true, n, 1f, new Vector2(0.3f, 1.2f), new Vector2(0.05f, 0.14f),
                c, new Color(c.r, c.g, c.b, 0.3f), -0.3f, ParticleSystemShapeType.Sphere, 0.4f, 0.3f);
        }

        public static void Puff(Vector3 pos, Color c, float size = 1f, int n = 14)
        {
            // Speed, particle size and spawn radius all scale with size: size 1.2 gives speeds of
            // 0.6 to 2.16. Dust rises slightly and doubles in size.
            Burst("Puff", pos, false, n, 0.9f, new Vector2(0.5f, 1.8f) * size, new Vector2(0.4f, 0.9f) * size,
                c, new Color(c.r, c.g, c.b, 0f), -0.1f, ParticleSystemShapeType.Sphere, 0.3f * size, 2f);
        }
    }
}

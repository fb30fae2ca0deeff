/*
 * Builds the game's sound effects from code: BuildAll reseeds the shared random generator, then
 * for each entry allocates a sample buffer, adds several Synth voices into it, and hands it to
 * Synth.Clip, which normalises, soft-limits and fades it into a mono AudioClip. Every voice mixes
 * additively into the buffer at Synth.Rate and stops at the buffer's end, so notes running past it
 * are cut off. Synth keeps one static System.Random that Noise, Rand, NoiseBurst, Pluck and Roar
 * all draw from. Because of that, the order of calls after Seed fixes every random value, and
 * adding, removing or reordering a call changes all the noise-based sounds after it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Realm
{
    /// <summary>Builds every sound effect procedurally at start-up.</summary>
    public static class SfxGen
    {
        /// <summary>
        /// Returns a new dictionary on each call. The Seed call restarts the same random sequence,
        /// so repeated calls produce identical samples.
        /// </summary>
        public static Dictionary<Sfx, AudioClip> BuildAll()
        {
            var clips = new Dictionary<Sfx, AudioClip>();
            // Everything below draws from this seeded stream in call order. Any voice inserted
            // earlier shifts the noise, random pitches and pluck excitations of all later entries.
            Synth.Seed(7);

            float[] buf = Synth.Buffer(0.16f);
            // The noise cutoff rises from 1200 to 6000 Hz, and the 700 Hz high-pass removes the
            // low rumble, which leaves an airy whoosh.
            Synth.NoiseBurst(buf, 0f, 0.16f, 1200f, 6000f, 0.7f, 0.03f, 0.045f, 700f);
            clips[Sfx.Swing] = Synth.Clip("Swing", buf, 0.5f);

            buf = Synth.Buffer(0.16f);
            // A falling 190 to 62 Hz sine thump, layered with a 25 ms bright noise click from the
            // next call.
            Synth.Sweep(buf, 0f, 0.14f, 190f, 62f, 1f, 0.001f, 0.045f);
            Synth.NoiseBurst(buf, 0f, 0.025f, 7000f, 2500f, 0.55f, 0.0005f, 0.007f, 1200f);
            clips[Sfx.Hit] = Synth.Clip("Hit", buf, 0.6f);

            buf = Synth.Buffer(0.5f);
            Synth.Sweep(buf, 0f, 0.18f, 220f, 55f, 1f, 0.001f, 0.06f);
            Synth.NoiseBurst(buf, 0f, 0.03f, 8000f, 3000f, 0.6f, 0.0005f, 0.008f, 1500f);
            // Two short bell tones start 15 ms and 50 ms in, on top of a heavier version of the
            // Hit layers.
            Synth.Bell(buf, 0.015f, 1760f, 0.45f, 0.3f);
            Synth.Bell(buf, 0.05f, 2637f, 0.4f, 0.2f);
            clips[Sfx.Crit] = Synth.Clip("Crit", buf, 0.65f);

            buf = Synth.Buffer(0.3f);
            // A harmonics value of 0.3 adds a saw layer at 30% of the sine, which roughens the
            // falling groan.
            Synth.Sweep(buf, 0f, 0.3f, 220f, 90f, 0.9f, 0.003f, 0.09f, 0.3f);
            Synth.NoiseBurst(buf, 0f, 0.1f, 1200f, 300f, 0.5f, 0.001f, 0.04f);
            clips[Sfx.HeroHurt] = Synth.Clip("Hurt", buf, 0.7f);

            buf = Synth.Buffer(1.6f);
            Synth.Sweep(buf, 0f, 1.6f, 300f, 60f, 0.8f, 0.01f, 0.6f, 0.4f);
            // Two long plucks at 146.8 and 155.6 Hz, roughly a semitone apart, clash over the slow
            // falling sweep. For 146.8 Hz the pluck's delay line is round(44100 / 146.8) = 300
            // samples.
            Synth.Pluck(buf, 0.05f, 146.8f, 1.5f, 0.5f, 0.995f, 0.5f);
            Synth.Pluck(buf, 0.35f, 155.6f, 1.2f, 0.4f, 0.995f, 0.5f);
            clips[Sfx.HeroDeath] = Synth.Clip("Death", buf, 0.7f);

            buf = Synth.Buffer(0.35f);
            Synth.NoiseBurst(buf, 0f, 0.12f, 3000f, 6000f, 0.5f, 0.01f, 0.04f, 1500f);
            Synth.Pluck(buf, 0f, 520f, 0.35f, 0.7f, 0.985f, 0.9f);
            clips[Sfx.Arrow] = Synth.Clip("Arrow", buf, 0.6f);

            buf = Synth.Buffer(0.3f);
            Synth.Sweep(buf, 0f, 0.3f, 400f, 900f, 0.5f, 0.01f, 0.1f, 0.3f);
            Synth.NoiseBurst(buf, 0f, 0.3f, 1500f, 3000f, 0.4f, 0.01f, 0.1f, 500f);
            clips[Sfx.Bolt] = Synth.Clip("Bolt", buf, 0.6f);

            buf = Synth.Buffer(0.6f);
            Synth.NoiseBurst(buf, 0f, 0.6f, 400f, 2500f, 0.9f, 0.06f, 0.25f, 120f);
            Synth.Sweep(buf, 0f, 0.5f, 180f, 420f, 0.35f, 0.05f, 0.2f, 0.5f);
            clips[Sfx.Fireball] = Synth.Clip("Fireball", buf, 0.75f);

            buf = Synth.Buffer(1.1f);
            Synth.NoiseBurst(buf, 0f, 1.1f, 1800f, 150f, 1f, 0.003f, 0.32f);
            Synth.Sweep(buf, 0f, 0.6f, 90f, 35f, 0.9f, 0.002f, 0.22f);
            clips[Sfx.Explosion] = Synth.Clip("Explosion", buf, 0.9f);

            buf = Synth.Buffer(0.9f);
            Synth.NoiseBurst(buf, 0f, 0.9f, 8000f, 4000f, 0.5f, 0.01f, 0.3f, 3000f);
            // Six short falling tones start 0.07 s apart, each 330 Hz higher and each drifting
            // down 100 Hz. The last starts at 0.35 s and ends at 0.85 s, inside the 0.9 s buffer.
            for (int i = 0; i < 6; i++)
            {
                Synth.Sweep(buf, i * 0.07f, 0.5f, 2200f + i * 330f, 2100f + i * 330f, 0.12f, 0.002f, 0.15f);
            }
            clips[Sfx.Frost] = Synth.Clip("Frost", buf, 0.65f);

            buf = Synth.Buffer(0.8f);
            for (int i = 0; i < 9; i++)
            {
                // Start times fall in [0, 0.6) s, and each blip lasts 0.12 s, so the latest ends
                // by 0.72 s, within the 0.8 s buffer.
                float at = Synth.Rand(0f, 0.6f);
                Synth.Sweep(buf, at, 0.12f, Synth.Rand(250f, 500f), Synth.Rand(600f, 1100f), 0.4f, 0.005f, 0.04f);
            }
            Synth.NoiseBurst(buf, 0f, 0.8f, 3000f, 2000f, 0.25f, 0.05f, 0.3f, 1500f);
            clips[Sfx.Poison] = Synth.Clip("Poison", buf, 0.6f);

            buf = Synth.Buffer(0.45f);
            Synth.Sweep(buf, 0f, 0.45f, 300f, 2400f, 0.6f, 0.01f, 0.18f);
            Synth.Sweep(buf, 0f, 0.45f, 450f, 3600f, 0.3f, 0.01f, 0.15f);
            Synth.NoiseBurst(buf, 0f, 0.3f, 2000f, 7000f, 0.3f, 0.01f, 0.1f, 1000f);
            clips[Sfx.Blink] = Synth.Clip("Blink", buf, 0.6f);

            buf = Synth.Buffer(1.3f);
            // Steps are semitones above 587 Hz, turned into frequency by 2^(steps/12). Steps 4, 7
            // and 12 give about 739.6, 879.4 and 1174 Hz, and the notes are spaced 0.09 s apart.
            int[] healSteps = { 0, 4, 7, 12 };
            for (int i = 0; i < 4; i++)
            {
                Synth.Pluck(buf, i * 0.09f, 587f * Mathf.Pow(2f, healSteps[i] / 12f), 1.1f, 0.5f, 0.997f, 0.3f);
            }
            Synth.NoiseBurst(buf, 0f, 1.2f, 6000f, 3000f, 0.15f, 0.2f, 0.4f, 2500f);
            clips[Sfx.Heal] = Synth.Clip("Heal", buf, 0.6f);

            buf = Synth.Buffer(0.9f);
            // Two steady tones at 196 and 294 Hz, close to a 3:2 ratio, each with a saw layer. Dum
            // adds a low thud under them.
            Synth.Sweep(buf, 0f, 0.9f, 196f, 196f, 0.5f, 0.05f, 0.35f, 0.4f);
            Synth.Sweep(buf, 0f, 0.9f, 294f, 294f, 0.4f, 0.05f, 0.35f, 0.3f);
            Synth.Dum(buf, 0f, 0.5f);
            clips[Sfx.Buff] = Synth.Clip("Buff", buf, 0.65f);

            buf = Synth.Buffer(0.35f);
            Synth.NoiseBurst(buf, 0f, 0.35f, 300f, 1600f, 0.9f, 0.02f, 0.14f, 100f);
            clips[Sfx.Dash] = Synth.Clip("Dash", buf, 0.6f);

            buf = Synth.Buffer(0.35f);
            Synth.Bell(buf, 0f, 1568f, 0.2f, 0.45f);
            Synth.Bell(buf, 0.045f, 2349f, 0.3f, 0.4f);
            clips[Sfx.Coin] = Synth.Clip("Coin", buf, 0.42f);

            buf = Synth.Buffer(0.45f);
            for (int i = 0; i < 3; i++)
            {
                Synth.Sweep(buf, i * 0.07f, 0.09f, 300f + i * 120f, 700f + i * 200f, 0.5f, 0.004f, 0.03f);
            }
            Synth.Bell(buf, 0.24f, 1318f, 0.2f, 0.25f);
            clips[Sfx.Potion] = Synth.Clip("Potion", buf, 0.5f);

            buf = Synth.Buffer(0.22f);
            Synth.Sweep(buf, 0f, 0.12f, 520f, 1250f, 0.7f, 0.002f, 0.04f);
            Synth.Bell(buf, 0.06f, 2093f, 0.15f, 0.2f);
            clips[Sfx.Pickup] = Synth.Clip("Pickup", buf, 0.45f);

            buf = Synth.Buffer(1.1f);
            // Bell notes at 0, 4, 7 and 11 semitones above 1046 Hz, 60 ms apart, over a 55 Hz sub
            // bass.
            int[] rareSteps = { 0, 4, 7, 11 };
            for (int i = 0; i < 4; i++)
            {
                Synth.Bell(buf, i * 0.06f, 1046f * Mathf.Pow(2f, rareSteps[i] / 12f), 0.8f, 0.35f);
            }
            Synth.Bass808(buf, 0f, 55f, 0.6f, 0.5f);
            clips[Sfx.RareDrop] = Synth.Clip("Rare", buf, 0.55f);

            buf = Synth.Buffer(2.2f);
            // Six plucks 0.08 s apart. The last starts at 0.4 s and its 1.8 s length reaches
            // exactly the 2.2 s buffer end.
            int[] legendarySteps = { 0, 1, 4, 5, 7, 12 };
            for (int i = 0; i < 6; i++)
            {
                Synth.Pluck(buf, i * 0.08f, 440f * Mathf.Pow(2f, legendarySteps[i] / 12f), 1.8f, 0.5f, 0.998f, 0.6f);
            }
            // A shimmer of high noise and a steady 1760 Hz tone both enter at 0.3 s, with 0.4 s
            // linear attacks.
            Synth.NoiseBurst(buf, 0.3f, 1.8f, 9000f, 5000f, 0.2f, 0.4f, 0.6f, 4000f);
            Synth.Sweep(buf, 0.3f, 1.8f, 1760f, 1760f, 0.12f, 0.3f, 0.6f);
            clips[Sfx.Legendary] = Synth.Clip("Legendary", buf, 0.75f);

            buf = Synth.Buffer(2f);
            // The attack of 0.5 s is far longer than the decay, so the noise swells for 0.5 s and
            // then falls off quickly, just before the bells, bass and clap land at 0.55 s.
            Synth.NoiseBurst(buf, 0f, 0.6f, 800f, 9000f, 0.35f, 0.5f, 0.08f, 600f);
            int[] levelSteps = { 0, 4, 7, 12, 16 };
            for (int i = 0; i < 5; i++)
            {
                // Semitone steps 0, 4, 7, 12 and 16 above 587 Hz, starting at 0.55 s and spaced 70
                // ms apart.
                Synth.Bell(buf, 0.55f + i * 0.07f, 587f * Mathf.Pow(2f, levelSteps[i] / 12f), 1.2f, 0.32f);
            }
            Synth.Bass808(buf, 0.55f, 49f, 1.2f, 0.6f);
            Synth.Clap(buf, 0.55f, 0.35f);
            clips[Sfx.LevelUp] = Synth.Clip("LevelUp", buf, 0.65f);

            buf = Synth.Buffer(1.5f);
            Synth.Sweep(buf, 0f, 1.5f, 200f, 1200f, 0.4f, 0.4f, 0.6f, 0.2f);
            Synth.NoiseBurst(buf, 0f, 1.5f, 800f, 6000f, 0.3f, 0.5f, 0.5f, 600f);
            clips[Sfx.Portal] = Synth.Clip("Portal", buf, 0.55f);

            buf = Synth.Buffer(0.05f);
            // The buffer is only about 2205 samples. Clip's fades stay at 200 and 40 samples,
            // because a quarter and an eighth of that length are both larger.
            Synth.Sweep(buf, 0f, 0.05f, 900f, 1400f, 0.5f, 0.001f, 0.012f);
            clips[Sfx.Click] = Synth.Clip("Click", buf, 0.28f);

            buf = Synth.Buffer(0.5f);
            Synth.NoiseBurst(buf, 0f, 0.35f, 2500f, 300f, 0.7f, 0.002f, 0.1f, 150f);
            Synth.Sweep(buf, 0f, 0.3f, 600f, 120f, 0.45f, 0.002f, 0.09f);
            Synth.Bass808(buf, 0f, 60f, 0.4f, 0.4f);
            clips[Sfx.MonsterDie] = Synth.Clip("MonsterDie", buf, 0.5f);

            buf = Synth.Buffer(0.2f);
            Synth.NoiseBurst(buf, 0f, 0.2f, 3000f, 900f, 0.8f, 0.002f, 0.05f, 300f);
            Synth.Sweep(buf, 0f, 0.12f, 300f, 120f, 0.5f, 0.002f, 0.04f);
            clips[Sfx.Bite] = Synth.Clip("Bite", buf, 0.6f);

            buf = Synth.Buffer(2.4f);
            // The roar takes 2.3 s of the 2.4 s buffer, which leaves room for its 0.5 s fade-out
            // to finish.
            Roar(buf, 0f, 2.3f, 95f, 55f, 1f);
            clips[Sfx.RexRoar] = Synth.Clip("RexRoar", buf, 0.95f);

            buf = Synth.Buffer(1.4f);
            Synth.Sweep(buf, 0f, 1f, 70f, 28f, 1f, 0.002f, 0.35f);
            Synth.NoiseBurst(buf, 0f, 1.3f, 900f, 120f, 0.9f, 0.002f, 0.4f);
            clips[Sfx.RexStomp] = Synth.Clip("RexStomp", buf, 0.95f);

            buf = Synth.Buffer(1.2f);
            // Five low thumps with noise hits, 0.16 s apart. The last starts at 0.64 s and ends at
            // 0.94 s, under a shorter, quieter roar.
            for (int i = 0; i < 5; i++)
            {
                Synth.Sweep(buf, i * 0.16f, 0.3f, 75f, 40f, 0.9f, 0.002f, 0.1f);
                Synth.NoiseBurst(buf, i * 0.16f, 0.15f, 700f, 200f, 0.5f, 0.002f, 0.05f);
            }
            Roar(buf, 0f, 0.9f, 120f, 80f, 0.5f);
            clips[Sfx.RexCharge] = Synth.Clip("RexCharge", buf, 0.9f);

            buf = Synth.Buffer(0.7f);
            // Two steady tones, 330 Hz then 311 Hz. The second starts 10 ms after the first ends
            // and finishes at 0.69 s of the 0.7 s buffer.
            Synth.Sweep(buf, 0f, 0.32f, 330f, 330f, 0.6f, 0.01f, 0.2f, 0.5f);
            Synth.Sweep(buf, 0.33f, 0.36f, 311f, 311f, 0.6f, 0.01f, 0.2f, 0.5f);
            clips[Sfx.Warning] = Synth.Clip("Warning", buf, 0.6f);

            buf = Synth.Buffer(1f);
            Synth.NoiseBurst(buf, 0f, 1f, 9000f, 6000f, 0.8f, 0.1f, 0.35f, 3500f);
            clips[Sfx.Hiss] = Synth.Clip("Hiss", buf, 0.6f);

            buf = Synth.Buffer(1.4f);
            Synth.NoiseBurst(buf, 0f, 1.4f, 500f, 3000f, 1f, 0.05f, 0.6f, 80f);
            Roar(buf, 0f, 1.2f, 140f, 90f, 0.4f);
            clips[Sfx.FireBreath] = Synth.Clip("FireBreath", buf, 0.85f);

            buf = Synth.Buffer(1.4f);
            Synth.NoiseBurst(buf, 0f, 1.4f, 8000f, 5000f, 0.9f, 0.05f, 0.5f, 2500f);
            for (int i = 0; i < 10; i++)
            {
                // Random starts in [0, 1) s plus a 0.25 s length keep every crackle within 1.25 s
                // of the 1.4 s buffer.
                Synth.Sweep(buf, Synth.Rand(0f, 1f), 0.25f, Synth.Rand(1800f, 3200f), Synth.Rand(1700f, 3000f), 0.15f, 0.002f, 0.08f);
            }
            clips[Sfx.FrostBreath] = Synth.Clip("FrostBreath", buf, 0.75f);

            buf = Synth.Buffer(1.4f);
            Synth.NoiseBurst(buf, 0f, 1.4f, 6000f, 3000f, 0.7f, 0.05f, 0.5f, 1500f);
            for (int i = 0; i < 14; i++)
            {
                // Random starts in [0, 1.1) s plus 0.12 s end by 1.22 s, inside the buffer.
                Synth.Sweep(buf, Synth.Rand(0f, 1.1f), 0.12f, Synth.Rand(200f, 400f), Synth.Rand(500f, 900f), 0.35f, 0.005f, 0.04f);
            }
            clips[Sfx.VenomBreath] = Synth.Clip("VenomBreath", buf, 0.75f);

            buf = Synth.Buffer(1.3f);
            Synth.Sweep(buf, 0f, 1.2f, 500f, 80f, 0.8f, 0.01f, 0.4f, 0.5f);
            Synth.NoiseBurst(buf, 0f, 0.3f, 3000f, 500f, 0.6f, 0.002f, 0.1f);
            Synth.Sweep(buf, 0.6f, 0.7f, 60f, 35f, 0.8f, 0.002f, 0.25f);
            clips[Sfx.HeadBreak] = Synth.Clip("HeadBreak", buf, 0.85f);

            buf = Synth.Buffer(3.5f);
            // The roar runs from 0 to 2.5 s. A deep sweep and a noise rumble both enter at 1.8 s
            // and overlap its tail, ending near 3.3 s and 3.5 s.
            Roar(buf, 0f, 2.5f, 120f, 40f, 1f);
            Synth.Sweep(buf, 1.8f, 1.5f, 55f, 25f, 0.9f, 0.01f, 0.5f);
            Synth.NoiseBurst(buf, 1.8f, 1.7f, 700f, 100f, 0.7f, 0.01f, 0.6f);
            clips[Sfx.BossDie] = Synth.Clip("BossDie", buf, 0.95f);

            return clips;
        }

        /// <summary>A growling, wobbling saw with breath noise, soft-clipped.</summary>
        static void Roar(float[] buf, float start, float dur, float f0, float f1, float amp)
        {
            // Start and duration become sample counts. The loop also stops at the buffer end, so
            // any part that runs past it is dropped.
            int offset = (int)(start * Synth.Rate);
            int count = (int)(dur * Synth.Rate);
            double phase = 0;
            float body = 0f;
            float breath = 0f;
            for (int n = 0; n < count && offset + n < buf.Length; n++)
            {
                float t = n / (float)Synth.Rate;
                float progress = t / dur;
                // Pitch moves linearly from f0 to f1, with a ±4% wobble at 7 Hz (43.9823 rad/s
                // divided by 2π).
                float freq = Mathf.Lerp(f0, f1, progress) * (1f + 0.04f * Mathf.Sin(43.9823f * t));
                phase += freq / Synth.Rate;
                // Phase only grows here, so the modulo keeps the fractional cycle position in [0,
                // 1) for Saw.
                float saw = Synth.Saw((float)(phase % 1d));
                // Each line is a one-pole low-pass: the saw is smoothed at 900 Hz for the body,
                // and white noise at 1200 Hz for the breath.
                body += Synth.Coef(900f) * (saw - body);
                breath += Synth.Coef(1200f) * (Synth.Noise() - breath);
                // Rasp ranges from 0.4 to 1.0 and adds grit, with noise modulated by a 23 Hz sine
                // (144.51326 rad/s).
                float rasp = 0.7f + 0.3f * Mathf.Sin(144.51326f * t) * Synth.Noise();
                // The level ramps up over the first 0.15 s and down over the last 0.5 s. For
                // example, with dur 0.9 at t = 0.6 the tail factor is (0.9 - 0.6) / 0.5 = 0.6.
                float env = Mathf.Clamp01(t / 0.15f) * Mathf.Clamp01((dur - t) / 0.5f);
                // Tanh soft-clips the boosted body and breath into (-1, 1) before the rasp,
                // envelope and amp scaling.
                buf[offset + n] += (float)System.Math.Tanh((body + breath * 0.6f) * 1.4f) * rasp * env * amp;
            }
        }
    }

    /// <summary>Small mono synthesis toolkit working on float buffers at 44.1 kHz.</summary>
    public static class Synth
    {
        /// <summary>
        /// Sample rate used for every buffer length, time-to-sample conversion and filter
        /// coefficient, and for the created clips.
        /// </summary>
        public const int Rate = 44100;

        /// <summary>
        /// The one generator behind Noise, Rand and RandInt, and so behind every noise-based voice.
        /// Seed swaps it for a new instance.
        /// </summary>
        static System.Random rng = new System.Random(1234);

        public static void Seed(int seed)
        {
            rng = new System.Random(seed);
        }

        public static float Noise()
        {
            // Maps NextDouble's [0, 1) onto [-1, 1).
            return (float)(rng.NextDouble() * 2d - 1d);
        }

        public static float Rand(float a, float b)
        {
            return a + (float)rng.NextDouble() * (b - a);
        }

        public static int RandInt(int a, int b)
        {
            // The upper bound b is exclusive, as in System.Random.Next.
            return rng.Next(a, b);
        }

        public static float[] Buffer(float seconds)
        {
            // Returns at least one sample, so zero or negative durations still give a usable
            // array.
            return new float[Mathf.Max(1, (int)(seconds * Rate))];
        }

        /// <summary>One-pole filter coefficient for a cutoff in Hz.</summary>
        public static float Coef(float cutoff)
        {
            // Computes 1 - exp(-2π·fc/Rate), with the cutoff clamped to 10 to 19845 Hz. For
            // example, 1000 Hz gives about 0.133, so the filter moves 13.3% toward its input each
            // sample.
            return 1f - Mathf.Exp(-6.2831855f * Mathf.Clamp(cutoff, 10f, 19845f) / Rate);
        }

        /// <summary>Linear attack, then exponential decay.</summary>
        public static float Env(float t, float attack, float decay)
        {
            // Both branches return 1 at t = attack, so the envelope has no jump. The Max guards
            // keep zero attack or decay from dividing by zero.
            if (t < attack)
            {
                return t / Mathf.Max(attack, 0.0001f);
            }
            // Decay is a time constant: one decay after the peak the level is about 0.368.
            return Mathf.Exp(-(t - attack) / Mathf.Max(decay, 0.0001f));
        }

        public static float Saw(float phase)
        {
            // Gives a saw in [-1, 1) for any phase. Phase 0.25 gives 0.5, and 0.75 gives 2 × (0.75
            // - 1) = -0.5.
            return 2f * (phase - Mathf.Floor(phase + 0.5f));
        }

        /// <summary>A sine gliding exponentially from f0 to f1, optionally with a saw layer.</summary>
        public static void Sweep(float[] buf, float start, float dur, float f0, float f1, float amp, float attack, float decay, float harmonics = 0f)
        {
            int offset = (int)(start * Rate);
            int count = (int)(dur * Rate);
            double phase = 0;
            for (int n = 0; n < count && offset + n < buf.Length; n++)
            {
                float t = n / (float)Rate;
                float progress = t / dur;
                // The glide is exponential, so the halfway point is the geometric mean. For 190 to
                // 62 Hz that is about 108.5 Hz, not 126.
                float freq = f0 * Mathf.Pow(f1 / f0, progress);
                phase += freq / Rate;
                // Phase accumulates as a double, and only its fractional part feeds the
                // oscillators.
                float frac = (float)(phase - System.Math.Floor(phase));
                float sample = Mathf.Sin(6.2831855f * frac);
                if (harmonics > 0f)
                {
                    sample += harmonics * Saw(frac);
                }
                buf[offset + n] += sample * amp * Env(t, attack, decay);
            }
        }

        /// <summary>Low-passed noise with a moving cutoff and an optional high-pass.</summary>
        public static void NoiseBurst(float[] buf, float start, float dur, float c0, float c1, float amp, float attack, float decay, float highpass = 0f)
        {
            int offset = (int)(start * Rate);
            int count = (int)(dur * Rate);
            float low = 0f;
            float high = 0f;
            for (int n = 0; n < count && offset + n < buf.Length; n++)
            {
                float t = n / (float)Rate;
                float progress = t / dur;
                // The cutoff moves linearly from c0 to c1 across the burst. A fresh Coef is
                // computed every sample to track it.
                low += Coef(Mathf.Lerp(c0, c1, progress)) * (Noise() - low);
                float sample = low;
                if (highpass > 0f)
                {
                    // Subtracting a low-passed copy of the signal leaves a one-pole high-pass at
                    // the highpass frequency.
                    high += Coef(highpass) * (sample - high);
                    sample -= high;
                }
                buf[offset + n] += sample * amp * Env(t, attack, decay);
            }
        }

        /// <summary>Karplus-Strong plucked string.</summary>
        public static void Pluck(float[] buf, float start, float freq, float dur, float amp, float damping = 0.996f, float brightness = 0.5f)
        {
            // The pitch is quantised to a whole-sample period of at least 2. For example, 520 Hz
            // gives round(84.8) = 85 samples, which sounds at about 518.8 Hz.
            int period = Mathf.Max(2, Mathf.RoundToInt(Rate / freq));
            // The square root softens the per-step loss, so 0.995 becomes about 0.9975.
            damping = Mathf.Pow(damping, 0.5f);
            float[] line = new float[period];
            float smooth = 0f;
            for (int n = 0; n < period; n++)
            {
                // The starting delay line is noise smoothed by a one-pole filter with coefficient
                // 1 - 0.9·brightness. Brightness 0 keeps the raw noise, and brightness 1 smooths
                // it with 0.1.
                smooth += (1f - brightness * 0.9f) * (Noise() - smooth);
                line[n] = smooth;
            }
            int offset = (int)(start * Rate);
            int count = (int)(dur * Rate);
            int pos = 0;
            for (int n = 0; n < count && offset + n < buf.Length; n++)
            {
                int next = (pos + 1) % period;
                float sample = line[pos];
                // Averaging each sample with its neighbour and writing the result back forms the
                // Karplus-Strong loop, which darkens and decays the tone on every pass.
                line[pos] = (line[pos] + line[next]) * 0.5f * damping;
                pos = next;
                // The last 400 samples (about 9 ms) fade linearly to zero.
                float fade = n > count - 400 ? (count - n) / 400f : 1f;
                // Skips samples that would land before index 0 when start is negative.
                if (offset + n >= 0)
                {
                    buf[offset + n] += sample * amp * fade;
                }
            }
        }

        /// <summary>Breathy flute tone with slow vibrato.</summary>
        public static void Ney(float[] buf, float start, float freq, float dur, float amp)
        {
            int offset = (int)(start * Rate);
            int count = (int)(dur * Rate);
            double phase = 0;
            float low = 0f;
            float noise = 0f;
            for (int n = 0; n < count && offset + n < buf.Length; n++)
            {
                float t = n / (float)Rate;
                // Vibrato depth is 0.6% at about 5.2 Hz (32.67256 rad/s), and it fades in over the
                // first 0.5 s.
                float vibrato = 1f + 0.006f * Mathf.Sin(32.67256f * t) * Mathf.Clamp01(t * 2f);
                phase += freq * vibrato / Rate;
                float frac = (float)(phase - System.Math.Floor(phase));
                // A sine plus 18% of its second harmonic.
                float tone = Mathf.Sin(6.2831855f * frac) + 0.18f * Mathf.Sin(12.566371f * frac);
                noise += Coef(freq * 3f) * (Noise() - noise);
                low += Coef(freq * 0.8f) * (noise - low);
                // Noise low-passed at 3× the pitch, minus its own low-pass at 0.8× the pitch,
                // leaves a band of breath noise around the note.
                float air = (noise - low) * 0.35f;
                float env = Mathf.Clamp01(t / 0.25f) * Mathf.Clamp01((dur - t) / 0.4f);
                buf[offset + n] += (tone + air) * amp * env;
            }
        }

        /// <summary>
        /// A drum hit: a 110 to 52 Hz falling sine, plus a short noise thud at 35% of the
        /// amplitude.
        /// </summary>
        public static void Dum(float[] buf, float start, float amp)
        {
            Sweep(buf, start, 0.45f, 110f, 52f, amp, 0.002f, 0.16f);
            NoiseBurst(buf, start, 0.08f, 900f, 300f, amp * 0.35f, 0.001f, 0.025f);
        }

        /// <summary>
        /// A 70 ms noise tick high-passed at 1800 Hz, plus a quiet 1150 to 900 Hz tone.
        /// </summary>
        public static void Tek(float[] buf, float start, float amp)
        {
            NoiseBurst(buf, start, 0.07f, 7000f, 4000f, amp, 0.0005f, 0.018f, 1800f);
            Sweep(buf, start, 0.06f, 1150f, 900f, amp * 0.25f, 0.0005f, 0.02f);
        }

        /// <summary>Sub bass with a pitch drop on the attack and an optional late glide.</summary>
        public static void Bass808(float[] buf, float start, float freq, float dur, float amp, float glideTo = 0f, float glideAt = 0.75f)
        {
            int offset = (int)(start * Rate);
            int count = (int)(dur * Rate);
            double phase = 0;
            for (int n = 0; n < count && offset + n < buf.Length; n++)
            {
                float t = n / (float)Rate;
                float progress = t / dur;
                // The attack pitch starts at 3.2× freq and falls back with a 12 ms time constant.
                // At t = 12 ms it is still about 1.81× freq.
                float f = freq * (1f + 2.2f * Mathf.Exp(-t / 0.012f));
                if (glideTo > 0f && progress > glideAt)
                {
                    // After the glideAt fraction of the duration, the pitch eases from freq to
                    // glideTo along a smoothstep curve, replacing the attack drop. This only
                    // happens when glideTo is positive.
                    f = Mathf.Lerp(freq, glideTo, Mathf.SmoothStep(0f, 1f, (progress - glideAt) / (1f - glideAt)));
                }
                phase += f / Rate;
                float sample = Mathf.Sin(6.2831855f * (float)(phase - System.Math.Floor(phase)));
                // The cubic term adds mild saturation to the sine.
                sample += 0.12f * sample * sample * sample;
                // A 3 ms attack, then exponential decay with time constant 0.55·dur, then a 30 ms
                // ramp to zero at the end.
                float env = Mathf.Clamp01(t / 0.003f) * Mathf.Exp(-t / (dur * 0.55f)) * Mathf.Clamp01((dur - t) / 0.03f);
                buf[offset + n] += sample * amp * env;
            }
        }

        public static void Kick(float[] buf, float start, float amp)
        {
            Sweep(buf, start, 0.32f, 150f, 48f, amp, 0.001f, 0.11f);
            NoiseBurst(buf, start, 0.012f, 6000f, 3000f, amp * 0.25f, 0.0005f, 0.004f, 1500f);
        }

        public static void Hat(float[] buf, float start, float amp, bool open = false)
        {
            // The open hat lasts 0.22 s with decay 0.07, the closed hat 0.05 s with decay 0.014.
            // Both are high-passed at 7 kHz.
            NoiseBurst(buf, start, open ? 0.22f : 0.05f, 11000f, 9000f, amp, 0.0005f, open ? 0.07f : 0.014f, 7000f);
        }

        public static void Clap(float[] buf, float start, float amp)
        {
            for (int i = 0; i < 3; i++)
            {
                // Three bursts 9 ms apart at 0.6, 0.8 and 1.0 of amp, then a longer tail from 27
                // ms, with a low 230 to 180 Hz body.
                NoiseBurst(buf, start + i * 0.009f, 0.03f, 2600f, 1800f, amp * (0.6f + i * 0.2f), 0.0005f, 0.008f, 900f);
            }
            NoiseBurst(buf, start + 0.027f, 0.2f, 3200f, 1500f, amp * 0.8f, 0.001f, 0.06f, 900f);
            Sweep(buf, start, 0.08f, 230f, 180f, amp * 0.35f, 0.001f, 0.03f);
        }

        public static void Davul(float[] buf, float start, float amp)
        {
            // A deeper, longer drum than Dum: 95 to 42 Hz over 0.7 s with a 200 Hz high-passed
            // noise hit.
            Sweep(buf, start, 0.7f, 95f, 42f, amp, 0.002f, 0.24f);
            NoiseBurst(buf, start, 0.06f, 1600f, 500f, amp * 0.4f, 0.001f, 0.02f, 200f);
        }

        /// <summary>Reedy band-passed shawm tone with vibrato.</summary>
        public static void Zurna(float[] buf, float start, float freq, float dur, float amp)
        {
            int offset = (int)(start * Rate);
            int count = (int)(dur * Rate);
            double phase = 0;
            float low = 0f;
            float lower = 0f;
            for (int n = 0; n < count && offset + n < buf.Length; n++)
            {
                float t = n / (float)Rate;
                // Vibrato depth is 1.1% at about 6.2 Hz (38.95575 rad/s), and it fades in over
                // 0.25 s.
                float vibrato = 1f + 0.011f * Mathf.Sin(38.95575f * t) * Mathf.Clamp01(t * 4f);
                phase += freq * vibrato / Rate;
                float frac = (float)(phase - System.Math.Floor(phase));
                // A saw plus a pulse offset: +0.3 for the first 30% of each cycle and -0.13 for
                // the rest.
                float reed = Saw(frac) * 0.7f + (frac < 0.3f ? 0.3f : -0.13f);
                low += Coef(2600f) * (reed - low);
                lower += Coef(500f) * (low - lower);
                float env = Mathf.Clamp01(t / 0.035f) * Mathf.Clamp01((dur - t) / 0.08f);
                // The difference between the 2600 Hz and 500 Hz low-passes band-passes the reed.
                // The envelope has a 35 ms attack and an 80 ms release.
                buf[offset + n] += (low - lower) * amp * env;
            }
        }

        /// <summary>Detuned saw chord through a low-pass, slow swell in and out.</summary>
        public static void Pad(float[] buf, float start, float[] freqs, float dur, float amp, float cutoff = 900f)
        {
            int offset = (int)(start * Rate);
            int count = (int)(dur * Rate);
            // Two phases per note, detuned by +0.3% and -0.3%, which thickens each voice.
            double[] phases = new double[freqs.Length * 2];
            float low = 0f;
            for (int n = 0; n < count && offset + n < buf.Length; n++)
            {
                float t = n / (float)Rate;
                float sum = 0f;
                for (int v = 0; v < freqs.Length; v++)
                {
                    phases[v * 2] += freqs[v] * 1.003f / Rate;
                    phases[v * 2 + 1] += freqs[v] * 0.997f / Rate;
                    sum += Saw((float)(phases[v * 2] % 1d)) + Saw((float)(phases[v * 2 + 1] % 1d));
                }
                low += Coef(cutoff) * (sum - low);
                // The level swells in over 30% of dur and out over the last 35%.
                float env = Mathf.Clamp01(t / (dur * 0.3f)) * Mathf.Clamp01((dur - t) / (dur * 0.35f));
                // Dividing by the note count keeps chords of different sizes at similar levels.
                // Each note still adds two saws.
                buf[offset + n] += low * amp * env / freqs.Length;
            }
        }

        public static void Bell(float[] buf, float start, float freq, float dur, float amp)
        {
            // The fundamental decays with a 0.3·dur time constant. A partial at 2.76× the pitch
            // (4857.6 Hz for 1760 Hz) runs for 0.6·dur at 30% of the level.
            Sweep(buf, start, dur, freq, freq, amp, 0.001f, dur * 0.3f);
            Sweep(buf, start, dur * 0.6f, freq * 2.76f, freq * 2.76f, amp * 0.3f, 0.001f, dur * 0.12f);
        }

        public static void Mix(float[] dst, float[] src, float gain)
        {
            // Adds src, scaled by gain, into dst over the shorter of the two lengths.
            for (int n = 0; n < dst.Length && n < src.Length; n++)
            {
                dst[n] += src[n] * gain;
            }
        }

        public static void Echo(float[] buf, float delay, float feedback, float mix)
        {
            int delaySamples = (int)(delay * Rate);
            float[] wet = new float[buf.Length];
            for (int n = delaySamples; n < buf.Length; n++)
            {
                // Wet is recursive: each sample is the dry and wet signal from one delay earlier.
                // With delay 0.25 and feedback 0.5, an impulse at 0 repeats at 0.25, 0.5 and 0.75
                // s with levels 1, 0.5 and 0.25, each times mix.
                wet[n] = buf[n - delaySamples] + wet[n - delaySamples] * feedback;
            }
            for (int n = 0; n < buf.Length; n++)
            {
                buf[n] += wet[n] * mix;
            }
        }

        public static void Lowpass(float[] buf, float cutoff)
        {
            float coef = Coef(cutoff);
            float state = 0f;
            for (int n = 0; n < buf.Length; n++)
            {
                // A one-pole low-pass applied in place, starting from a zero state.
                state += coef * (buf[n] - state);
                buf[n] = state;
            }
        }

        /// <summary>Cuts a loop of the given length, crossfading its head with the tail that follows.</summary>
        public static float[] MakeLoop(float[] buf, float loopSeconds)
        {
            int length = (int)(loopSeconds * Rate);
            // The crossfade spans the audio left after the loop, capped at the loop length. For a
            // 6 s buffer and a 4 s loop that is 2 s.
            int fade = Mathf.Min(buf.Length - length, length);
            float[] loop = new float[length];
            System.Array.Copy(buf, loop, length);
            for (int n = 0; n < fade; n++)
            {
                float w = (float)n / fade;
                // At n = 0 the weight is 0, so the head equals the sample right after the loop
                // point. Wrapping from the loop's end back to its start therefore continues the
                // original audio without a jump.
                loop[n] = buf[n] * w + buf[length + n] * (1f - w);
            }
            return loop;
        }

        /// <summary>Normalises to the peak, soft-limits above 0.6, fades the edges
        /// of one-shots and wraps the samples in a mono clip.</summary>
        public static AudioClip Clip(string name, float[] data, float peak = 0.7f, bool soft = false, bool loop = false)
        {
            // Starting at 1e-6 keeps an all-silent buffer from dividing by zero.
            float max = 1e-06f;
            foreach (float s in data)
            {
                max = Mathf.Max(max, Mathf.Abs(s));
            }
            // The requested peak is capped at 0.75, and the loudest sample is scaled to it. A peak
            // of 0.9 therefore still normalises to 0.75.
            float gain = Mathf.Min(peak, 0.75f) / max;
            float[] output = new float[data.Length];
            for (int n = 0; n < data.Length; n++)
            {
                float s = data[n] * gain;
                float mag = Mathf.Abs(s);
                if (mag > 0.6f)
                {
                    // The amount above 0.6 is compressed to e / (1 + 4e), so output stays below
                    // 0.85. A magnitude of 0.75 becomes 0.6 + 0.15 / 1.6 ≈ 0.694.
                    s = Mathf.Sign(s) * (0.6f + (mag - 0.6f) / (1f + (mag - 0.6f) * 4f));
                }
                output[n] = s;
            }
            if (!loop)
            {
                // One-shots get a 200-sample fade-out and a 40-sample fade-in, capped at a quarter
                // and an eighth of the clip for very short buffers. Looping clips skip both fades
                // to keep their seam intact.
                int fadeOut = Mathf.Min(200, output.Length / 4);
                int fadeIn = Mathf.Min(40, output.Length / 8);
                for (int n = 0; n < fadeOut; n++)
                {
                    // The weight is 0 at the last sample, so every one-shot ends on exact silence.
                    output[output.Length - 1 - n] *= (float)n / fadeOut;
                }
                for (int n = 0; n < fadeIn; n++)
                {
                    output[n] *= (float)n / fadeIn;
                }
            }
            // Creates a non-streamed mono clip at Rate, sized to the samples, then copies the
            // processed data in from offset 0.
            var clip = AudioClip.Create(name, output.Length, 1, Rate, false);
            clip.SetData(output, 0);
            return clip;
        }
    }
}

using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Procedural music: one looping track per mood in a hijaz-like mode, plus a
    /// looping wind bed. Everything is synthesised into buffers at run time.
    /// </summary>
    public static class MusicGen
    {
        public enum Mood
        {
            Town,    // the safe zone
            Desert,  // out in the wilds
            Boss,    // a live boss within hearing range
        }

        private static readonly int[] Hijaz = { 0, 1, 4, 5, 7, 8, 10 };        // semitones from the tonic
        private const float D3 = 146.83f;

        // Scale degree to frequency; degrees past the seventh wrap into the next octave.
        private static float Note(int degree, int octaveShift = 0)
        {
            // FloorToInt of degree / 7f rounds toward negative infinity, so a negative degree
            // lands in a lower octave with a non-negative index. Example: degree -1 gives oct -1,
            // deg 6, which is 10 - 12 = -2 semitones.
            int oct = Mathf.FloorToInt(degree / 7f);
            int deg = degree - oct * 7;
            // Example: Note(9) has oct 1 and deg 2, so Hijaz[2] + 12 = 16 semitones, about 146.83
            // * 2^(16/12) = 370 Hz.
            int semis = Hijaz[deg] + 12 * (oct + octaveShift);
            return D3 * Mathf.Pow(2f, semis / 12f);
        }

        public static AudioClip Build(Mood mood)
        {
            // Tempo and length per mood; the desert piece is slower and shorter.
            float bpm = mood == Mood.Town ? 136f : mood == Mood.Desert ? 64f : 144f;
            // Example: Town at 136 bpm has a beat of about 0.441 s and a bar of about 1.765 s, so
            // its 16 bars make a loop of about 28.2 s.
            int bars = mood == Mood.Desert ? 12 : 16;
            float beat = 60f / bpm;
            float bar = beat * 4f;
            float chunk = beat / 4f;                        // sixteenth note

            const float tail = 3f;                          // ring past the loop point
            float len = bars * bar;
            // Both buffers run three seconds past the loop length so that notes and echoes started
            // near the end have room to ring out before MakeLoop folds the loop.
            float[] buf = Synth.Buffer(len + tail);
            float[] meloBuf = Synth.Buffer(len + tail);     // the melody gets its own space and its own echo

            // A fixed seed per mood, so each mood sounds the same on every run.
            Synth.Seed(mood == Mood.Town ? 11 : mood == Mood.Desert ? 23 : 37);

            // The drone goes into the melody buffer, so the melody's echo is applied to it as
            // well.
            if (mood != Mood.Town)   // Town keeps no drone
                Drone(meloBuf, len + tail, mood);

            // Slow pad, a new chord every four bars.
            for (int b = 0; b < bars; b += 4)
            {
                // The chord alternates between degree 0 and degree 1 every four bars; 16 bars give
                // 0, 1, 0, 1 and the 12 desert bars give 0, 1, 0.
                int d0 = (b % 8 == 0) ? 0 : 1;
                float[] chord = new[] { Note(d0, -1), Note(d0 + 4, -1), Note(d0 + 7, -1) };
                // Each pad lasts 4.3 bars, so it overlaps the next chord slightly and the changes
                // don't leave a gap.
                Synth.Pad(meloBuf, b * bar, chord, bar * 4.3f, mood == Mood.Boss ? 0.16f : 0.22f,
                          mood == Mood.Desert ? 700f : 1100f);
            }

            // Two motifs, varied over two-bar slots; each mood has its own lead voice.
            int[] motifA = Motif(8), motifB = Motif(8);
            // Slots are two bars apart and var cycles 0, 1, 2, 3 every eight bars: motif B plays
            // on var 2 and motif A shifted up two degrees plays on var 3.
            for (int slot = 0; slot < bars; slot += 2)
            {
                // Motif returns a new random array each time, so the Seed call above keeps it the
                // same for a given mood, as long as the earlier Synth calls use the same random
                // numbers.
                int var = (slot / 2) % 4;
                int[] m = (var == 2) ? motifB : motifA;
                int sh = (var == 3) ? 2 : 0;
                float t0 = slot * bar;
                switch (mood)
                {
                    case Mood.Town: OudPhrase(meloBuf, t0, beat, m, sh, 0, 0.42f, var == 1); break;
                    case Mood.Desert:
                        // ney and oud take turns
                        if (var % 2 == 0) NeyPhrase(meloBuf, t0, bar, m, sh);
                        else OudPhrase(meloBuf, t0, beat * 2f, m, sh, 0, 0.3f, false);
                        break;
                    default:
                        // slot counts bars, so slot >= 4 means the zurna starts at bar four.
                        if (slot >= 4) ZurnaPhrase(meloBuf, t0, beat, m, sh);  // the zurna joins after the first four bars
                        BossOstinato(meloBuf, t0, beat, var);
                        break;
                }
            }

            // The drums run one bar past the loop; that extra bar falls in the tail and is folded
            // over the loop start by MakeLoop.
            for (int bb = 0; bb < bars + 1; bb++)
            {
                float t = bb * bar;
                if (mood == Mood.Desert)
                {
                    // Sparse dum and tek, no hats
                    Synth.Dum(buf, t, 0.30f);
                    if (bb % 2 == 1)
                    {
                        Synth.Tek(buf, t + beat * 1.5f, 0.10f);
                        Synth.Tek(buf, t + beat * 3f, 0.12f);
                    }
                    // A long low 808 note on every fourth bar, under bars 0, 4 and 8 of the desert
                    // piece.
                    if (bb % 4 == 0) Synth.Bass808(buf, t, Note(0, -2), bar * 1.6f, 0.38f, 0f, 0.75f);
                    continue;
                }

                bool boss = mood == Mood.Boss;
                float gain = boss ? 0.16f : 0.09f;
                for (int s = 0; s < 16; s++)
                {
                    bool onbeat = (s % 2 == 0);
                    // On odd bars the last four sixteenths stay free for the hat roll added below.
                    if (s >= 12 && bb % 2 == 1) continue;
                    // Off-beat sixteenths are only added for the boss mood, in the second half of
                    // each four-bar group.
                    if (onbeat || (boss && bb % 4 >= 2))
                        Synth.Hat(buf, t + s * chunk, gain * (s % 4 == 0 ? 1f : 0.7f));
                }
                if (bb % 2 == 1)
                    for (int z = 0; z < 6; z++)
                        Synth.Hat(buf, t + beat * 3f + z * beat / 6f, gain * (0.6f + z * 0.08f));
                if (bb % 4 == 3)
                    Synth.Hat(buf, t + beat * 2.5f, gain * 1.1f, true);

                Synth.Clap(buf, t + beat * 2f, boss ? 0.50f : 0.32f);
                if (bb % 4 == 1) Synth.Clap(buf, t + beat * 1.75f, 0.12f);

                // A walking 808 bass line, with a kick under its first step.
                int walkBase = (bb / 4) % 2;
                int[] pos = { 0, 3, 6, 10 };
                for (int p = 0; p < pos.Length; p++)
                {
                    // Outside the boss mood the third step is left out, and the step before it
                    // holds over the gap.
                    if (!boss && p == 2) continue;
                    // Each step of the line lasts until the next position, and the last one lasts
                    // until the end of the bar. Example: p = 3 gives (16 - 10) * chunk = 6
                    // sixteenths.
                    float dur = ((p + 1 < pos.Length ? pos[p + 1] : 16) - pos[p]) * chunk;
                    // Only the third step rises four degrees above the walking root.
                    float f = Note(walkBase + (p == 2 ? 4 : 0), -2);
                    // On odd bars the last note slides up to the fourth degree above the root.
                    bool slide = p == pos.Length - 1 && bb % 2 == 1;
                    Synth.Bass808(buf, t + pos[p] * chunk, f, dur + chunk * 0.5f,
                                  boss ? 0.55f : 0.36f, slide ? Note(walkBase + 4, -2) : 0f, 0.55f);
                    if (p == 0 || (boss && p == 2)) Synth.Kick(buf, t + pos[p] * chunk, boss ? 0.45f : 0.30f);
                }

                if (boss)
                {
                    Synth.Davul(buf, t, 0.50f);
                    if (bb % 2 == 0) Synth.Davul(buf, t + beat * 3.5f, 0.35f);
                    Synth.Tek(buf, t + beat * 1.5f, 0.18f);
                    Synth.Tek(buf, t + beat * 3.25f, 0.15f);
                }
                else if (bb % 2 == 0)
                {
                    Synth.Tek(buf, t + beat * 1.5f, 0.12f);
                    Synth.Dum(buf, t + beat * 3.5f, 0.16f);
                }
            }

            // Echo the melody, then mix it over the drums.
            Synth.Echo(meloBuf, mood == Mood.Desert ? 0.47f : beat * 0.75f,
                       0.30f, mood == Mood.Desert ? 0.32f : 0.20f);
            // The drum buffer holds the mix, so the echo is applied to the melody layer before it
            // is merged in.
            Synth.Mix(buf, meloBuf, mood == Mood.Boss ? 0.85f : 1f);

            // MakeLoop receives the loop length without the tail, so the tail is folded back over
            // the loop start.
            return Synth.Clip("Music " + mood, Synth.MakeLoop(buf, len), 0.62f, false, true);
        }

        // Zurna line over buf: each note held almost a beat, the last one longer.
        static void ZurnaPhrase(float[] buf, float t0, float beat, int[] motif, int shift)
        {
            for (int k = 0; k < motif.Length; k++)
            {
                // A negative motif entry is a rest.
                if (motif[k] < 0) continue;
                float hold = beat * (k == motif.Length - 1 ? 1.8f : 0.95f);
                Synth.Zurna(buf, t0 + k * beat, Note(motif[k] + shift, 1), hold, 0.20f);
            }
        }

        // A player's line: stepwise, with rests, resolving on the tonic or the fifth.
        static int[] Motif(int length)
        {
            int[] m = new int[length];
            int pos = 4;
            for (int i = 0; i < length; i++)
            {
                // A step of -2 to +2 degrees; RandInt's upper bound of 3 is taken here as
                // excluded. The position stays between 0 and 9.
                pos = Mathf.Clamp(pos + Synth.RandInt(-2, 3), 0, 9);
                // About 12% of the steps become rests, marked -1.
                m[i] = Synth.Rand(0f, 1f) < 0.12f ? -1 : pos;
            }
            // The last step is always a note, never a rest, so a phrase ends on a sounding pitch.
            m[length - 1] = Synth.Rand(0f, 1f) < 0.5f ? 0 : 4;        // resolve on the tonic or the fifth
            return m;
        }

        // The drone: three detuned saws, lowpassed with a slowly swinging cutoff, fading in over two seconds.
        static void Drone(float[] buf, float seconds, Mood mood)
        {
            // One-pole lowpass state, carried from sample to sample.
            float lpState = 0f;
            // The phases are doubles so that rounding error doesn't grow over many seconds of
            // adding to them.
            double p0 = 0, p1 = 0, p2 = 0;
            float f = mood == Mood.Boss ? 36.71f : 73.42f;
            float gain = mood == Mood.Desert ? 0.12f
                       : mood == Mood.Town   ? 0.07f
                       :                       0.08f;
            for (int i = 0; i < buf.Length; i++)
            {
                float t = i / (float)Synth.Rate;
                p0 += f / Synth.Rate;
                // The upper voices sit a fifth and an octave above, each slightly detuned so they
                // beat against the root.
                p1 += f * 1.5f * 1.003f / Synth.Rate;
                p2 += f * 2f * 0.998f / Synth.Rate;
                float saw = Synth.Saw((float)(p0 % 1)) + 0.6f * Synth.Saw((float)(p1 % 1)) + 0.4f * Synth.Saw((float)(p2 % 1));
                float cutoff = 380f + 220f * Mathf.Sin(2 * Mathf.PI * t / 17f)
                             + (mood == Mood.Boss ? 250f : 0f);
                lpState += Synth.Coef(cutoff) * (saw - lpState);
                float shimmer = 0.75f + 0.25f * Mathf.Sin(2 * Mathf.PI * t / 11f);
                // Clamp01(t / 2) ramps the drone in over two seconds, so it doesn't start with a
                // click.
                buf[i] += lpState * gain * shimmer * Mathf.Clamp01(t / 2f);
            }
        }

        // The oud voice: a plucked string per note, a tremolo on the last one if asked, and now and then a grace note just before.
        static void OudPhrase(float[] buf, float t0, float step, int[] motif, int shift,
                              int octave, float amp, bool tremolo)
        {
            for (int k = 0; k < motif.Length; k++)
            {
                if (motif[k] < 0) continue;
                // The factor of 1 on both branches leaves the notes evenly spaced.
                float tk = t0 + k * step * (k % 2 == 0 ? 1f : 1f);
                float f = Note(motif[k] + shift, octave);
                bool last = k == motif.Length - 1;
                if (tremolo && last)
                    for (int z = 0; z < 8; z++)
                        Synth.Pluck(buf, tk + z * step * 0.25f, f, 0.6f, amp * 0.6f, 0.994f, 0.55f);   // tremolo
                else
                    Synth.Pluck(buf, tk, f, last ? 2.4f : 1.4f, amp, 0.9965f, 0.6f);
                // No grace note is added before the first note, because it would fall before the
                // start of the phrase.
                if (k > 0 && Synth.Rand(0f, 1f) < 0.18f)
                    Synth.Pluck(buf, tk - step * 0.18f, Note(motif[k] + shift + 1, octave), 0.25f, amp * 0.45f, 0.99f, 0.6f);     // an ornament just before
            }
        }

        // The ney voice: four long notes, half a bar apart, taken from every other motif step.
        static void NeyPhrase(float[] buf, float t0, float bar, int[] motif, int shift)
        {
            for (int k = 0; k < 4; k++)
            {
                // A rest in the motif becomes degree 4, so every ney slot plays a note.
                int deg = (motif[k * 2] >= 0 ? motif[k * 2] : 4);
                Synth.Ney(buf, t0 + k * bar * 0.5f, Note(deg + shift, 1), bar * 0.55f, 0.16f);
            }
        }

        // A pulsing eighth-note run under the boss sections.
        static void BossOstinato(float[] buf, float t0, float beat, int section)
        {
            int[] cell = { 0, 0, 1, 0, 0, 2, 1, 0 };
            // The third section shifts the figure up three degrees.
            int shift = section == 2 ? 3 : 0;
            for (int bar = 0; bar < 2; bar++)
                for (int n = 0; n < 8; n++)
                {
                    float tk = t0 + bar * beat * 4 + n * beat * 0.5f;
                    Synth.Pluck(buf, tk, Note(cell[n] + shift, 0), 0.4f, 0.30f, 0.993f, 0.6f);
                    // The first eighth of each bar also gets a note four degrees above.
                    if (n == 0) Synth.Pluck(buf, tk, Note(4 + shift, 0), 0.7f, 0.20f, 0.995f, 0.5f);
                }
        }

        // Maqsum: dum, tek, tek, dum, tek, with an optional two-stroke fill.
        static void Maqsum(float[] buf, float t0, float beat, float amp, bool fill)
        {
            float q = beat * 0.5f;
            Synth.Dum(buf, t0, amp);
            Synth.Tek(buf, t0 + q, amp * 0.5f);
            Synth.Tek(buf, t0 + q * 3, amp * 0.45f);
            Synth.Dum(buf, t0 + q * 4, amp * 0.85f);
            Synth.Tek(buf, t0 + q * 6, amp * 0.5f);
            if (fill)
            {
                Synth.Tek(buf, t0 + q * 7, amp * 0.35f);
                Synth.Tek(buf, t0 + q * 7.5f, amp * 0.30f);
            }
        }

        // Wind over the valley.
        public static AudioClip Wind()
        {
            float len = 30f, tail = 3f;
            float[] buf = Synth.Buffer(len + tail);
            Synth.Seed(99);
            float lo = 0, lo2 = 0, hi = 0, hi2 = 0;
            float gustTarget = 0, gust = 0, gustLeft = 0;
            for (int i = 0; i < buf.Length; i++)
            {
                float t = i / (float)Synth.Rate;

                gustLeft -= 1f / Synth.Rate;
                // A new gust target is picked every 2.5 to 6 seconds.
                if (gustLeft <= 0)
                {
                    gustLeft = Synth.Rand(2.5f, 6f);
                    gustTarget = Synth.Rand(-1f, 1f);
                }
                // At 0.00004 per sample the gust approaches its target over tens of thousands of
                // samples, so there is no audible step.
                gust += (gustTarget - gust) * 0.00004f;      // slow, smooth change
                float veil = 0.75f + 0.18f * gust;

                float cut = 900f + 350f * gust;
                lo += Synth.Coef(cut * 1.8f) * (Synth.Noise() - lo);
                // Subtracting a lower lowpass from a higher one leaves a band of noise whose
                // centre moves with the gust.
                lo2 += Synth.Coef(cut * 0.55f) * (lo - lo2);
                float airy = (lo - lo2) * veil;

                hi += Synth.Coef(7000f) * (Synth.Noise() - hi);
                hi2 += Synth.Coef(3500f) * (hi - hi2);
                float sibilance = (hi - hi2) * 0.18f * (0.8f + 0.2f * gust);

                buf[i] = airy + sibilance;
            }
            // A final lowpass at 5 kHz trims harsh top end from the sum.
            Synth.Lowpass(buf, 5000f);
            return Synth.Clip("Wind", Synth.MakeLoop(buf, len), 0.5f, false, true);
        }
    }
}

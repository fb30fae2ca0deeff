/*
 * Draws a warning mark on the ground for an incoming attack, as a circle or as a lane. `Circle`
 * and `Line` first call `Ensure`, which builds the shared procedural textures once. They then
 * stack flat quads with their own materials at rising render queues and call `Setup` for the point
 * light. `Update` drives alpha, scale and light from elapsed time: a pulsing wind-up until
 * `duration`, one landing burst, then a fade of about one second before the object destroys
 * itself. `OnDestroy` releases the materials.
 */
using System;
using UnityEngine;

namespace Realm
{
    // A wind-up mark that lands: a glowing mark on the ground that pulses and fills
    // while the foe readies the move, turns into cracked scorch marks when it lands,
    // then fades. Comes as a circle or as a lane.
    public class TelegraphFx : MonoBehaviour
    {
        /// <summary>
        /// These static textures are built together by `Ensure` and shared by every mark. Only the
        /// materials belong to one mark.
        /// </summary>
        static Texture2D scorch;    // dark scorch disc
        static Texture2D cracks;    // ring of fissures
        static Texture2D ring;      // radial bloom
        static Texture2D scorchStrip;
        static Texture2D fissure;
        static Texture2D rails;     // two lines down a lane

        /// <summary>
        /// `shock` and `shockM` are set only for circles. On lanes they stay null, so `Update` and
        /// `Alpha` skip them.
        /// </summary>
        Transform crackT, shock;
        Material scorchM, crackM, rimM, shockM;
        Light glow;
        Color color;
        /// <summary>
        /// `t` is the seconds since spawn. `size` is the radius of a circle or the width of a lane,
        /// and `length` is used only by lanes.
        /// </summary>
        float t, duration, size, length;
        bool line, landed;

        /// <summary>
        /// Builds a white texture whose alpha comes from `alpha`, sampled at pixel centres in 0..1
        /// and clamped. For example, x = 0 of 128 samples u = 0.0039. Clamp wrap keeps edges from
        /// bleeding across, and `Apply(true)` builds mipmaps.
        /// </summary>
        static Texture2D Make(int w, int h, Func<float, float, float> alpha)
        {
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, true) { wrapMode = TextureWrapMode.Clamp };
            var cols = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    cols[y * w + x] = new Color(1f, 1f, 1f, Mathf.Clamp01(alpha((x + 0.5f) / w, (y + 0.5f) / h)));
            tex.SetPixels(cols);
            tex.Apply(true);
            return tex;
        }

        /// <summary>
        /// Gives a fixed pseudo-random value in [0,1) for each integer, so the cracks come out the
        /// same every run.
        /// </summary>
        static float Hash(int i) => Mathf.Repeat(Mathf.Sin(i * 127.1f + 311.7f) * 43758.5453f, 1f);
        /// <summary>
        /// A Gaussian line of width `w`, plus a halo three times as wide at 0.35 strength. At d = 0
        /// it gives 1.35, which `Make` clamps to 1.
        /// </summary>
        static float Crack(float d, float w) => Mathf.Exp(-(d * d) / (w * w)) + 0.35f * Mathf.Exp(-(d * d) / (w * w * 9f));

        static void Ensure()
        {
            // All six textures are made in one pass, so checking one is enough.
            if (scorch != null) return;
            scorch = Make(128, 128, (u, v) =>
            {
                float x = u - 0.5f, y = v - 0.5f;
                // `d` reaches 1 at the middle of the texture's edge. The edge wobbles with angle
                // between about 0.83 and 1.01, and alpha fades out over the outer 45% of it,
                // peaking at 0.9.
                float d = Mathf.Sqrt(x * x + y * y) * 2f;
                float a = Mathf.Atan2(y, x);
                float edge = 0.92f + 0.06f * Mathf.Sin(a * 7f) + 0.03f * Mathf.Sin(a * 19f);
                return (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(edge * 0.55f, edge, d))) * 0.9f;
            });
            cracks = Make(256, 256, (u, v) =>
            {
                float x = u - 0.5f, y = v - 0.5f;
                float d = Mathf.Sqrt(x * x + y * y) * 2f;
                float a = Mathf.Atan2(y, x);
                // The corners outside the unit circle stay clear.
                if (d > 1f) return 0f;
                float glow = 0f;
                // There are ten spokes, 36° apart, each turned by up to 0.5 rad. Each spoke
                // reaches 0.65 to 1.0 and bends with a sine in `d`.
                for (int i = 0; i < 10; i++)
                {
                    float reach = 0.65f + Hash(i) * 0.35f;
                    if (d > reach) continue;
                    float want = i * Mathf.PI * 2f / 10f + Hash(i + 50) * 0.5f
                        + 0.35f * Mathf.Sin(d * 6f + i * 1.7f) * d;
                    // Multiplying the angle gap by `d` turns it into a distance on the texture, so
                    // a spoke does not widen toward the rim.
                    float err = Mathf.Abs(Mathf.DeltaAngle(a * Mathf.Rad2Deg, want * Mathf.Rad2Deg)) * Mathf.Deg2Rad * d;
                    // The width narrows from 0.021 at the centre to 0.013 at the rim. Brightness
                    // falls to 60% at the spoke's tip.
                    glow = Mathf.Max(glow, Crack(err, 0.013f + 0.008f * (1f - d)) * (1f - d / reach * 0.4f));
                    // A branch splits off between `fork` and `fork + 0.3`, veering by up to 0.45
                    // rad to a side picked by hash.
                    float fork = 0.3f + Hash(i + 90) * 0.35f;
                    if (d > fork && d < fork + 0.3f)
                    {
                        float f = want + (Hash(i + 7) > 0.5f ? 0.45f : -0.45f) * (d - fork) / 0.3f;
                        float e2 = Mathf.Abs(Mathf.DeltaAngle(a * Mathf.Rad2Deg, f * Mathf.Rad2Deg)) * Mathf.Deg2Rad * d;
                        glow = Mathf.Max(glow, Crack(e2, 0.01f) * 0.85f);
                    }
                }
                // Spokes fade out between 0.85 and 1, and a hot core of 0.6 is added inside 0.18.
                return glow * (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.85f, 1f, d)))
                    + (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0f, 0.18f, d))) * 0.6f;
            });
            ring = Make(128, 128, (u, v) =>
            {
                float d = new Vector2(u - 0.5f, v - 0.5f).magnitude * 2f;
                // A thin bright ring sits at d = 0.96, with a wider ring at a quarter strength
                // around it.
                return Mathf.Exp(-Mathf.Pow((d - 0.96f) / 0.035f, 2f))
                     + Mathf.Exp(-Mathf.Pow((d - 0.96f) / 0.12f, 2f)) * 0.25f;
            });
            // A scorched strip running down a lane, with hot edges.
            scorchStrip = Make(64, 128, (u, v) =>
            {
                // `across` is 0 on the centre line and 1 at the strip's edge. `w` wobbles the
                // width along the strip, and the last two factors fade both ends over 5% of its
                // length.
                float across = Mathf.Abs(u - 0.5f) * 2f;
                float w = 0.85f + 0.12f * Mathf.Sin(v * 40f) * Mathf.Sin(v * 13f);
                return (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(w * 0.5f, w, across))) * 0.85f
                    * Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0f, 0.05f, v))
                    * Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(1f, 0.95f, v));
            });
            // One meandering fissure down a strip.
            fissure = Make(64, 256, (u, v) =>
            {
                // The main fissure winds across u. Nine branches start at jittered ninths of v and
                // last 0.05 to 0.1 of the strip. Each leaves from the main line's centre at `at`
                // and drifts up to 0.3 sideways.
                float centre = 0.5f + 0.12f * Mathf.Sin(v * 23f) + 0.06f * Mathf.Sin(v * 61f + 1.3f);
                float glow = Crack(Mathf.Abs(u - centre), 0.025f);
                for (int b = 0; b < 9; b++)
                {
                    float at = (b + 0.3f + Hash(b) * 0.4f) / 9f, len = 0.05f + Hash(b + 20) * 0.05f;
                    if (v < at || v > at + len) continue;
                    float t = (v - at) / len;
                    float fc = 0.5f + 0.12f * Mathf.Sin(at * 23f) + 0.06f * Mathf.Sin(at * 61f + 1.3f)
                        + (Hash(b + 40) > 0.5f ? 1f : -1f) * t * 0.3f;
                    glow = Mathf.Max(glow, Crack(Mathf.Abs(u - fc), 0.018f) * (1f - t * 0.6f));
                }
                return glow;
            });
            // Only `across` matters, so 8 rows are enough. The peaks sit at u of about 0.025 and
            // 0.975.
            rails = Make(64, 8, (u, v) => Mathf.Exp(-Mathf.Pow((Mathf.Abs(u - 0.5f) * 2f - 0.95f) / 0.05f, 2f)));
        }

        /// <summary>
        /// The queues 3100 to 3104 draw scorch, cracks, rim and shock in that order. This keeps the
        /// nearly coplanar layers from sorting wrongly.
        /// </summary>
        static Material Mat(Color c, Texture2D tex, int queue)
        {
            var m = Mats.Fx(c);
            m.mainTexture = tex;
            m.renderQueue = queue;
            return m;
        }

        /// <summary>
        /// A Unity quad stands upright, so a 90° X turn lays it flat and its local Y scale runs
        /// along the ground's Z. The collider is removed so the mark has no physics contact.
        /// </summary>
        static Transform Quad(Transform parent, Vector3 localPos, Vector3 scale, Material m)
        {
            var q = GameObject.CreatePrimitive(PrimitiveType.Quad);
            UnityEngine.Object.Destroy(q.GetComponent<Collider>());
            q.transform.SetParent(parent, false);
            q.transform.localPosition = localPos;
            q.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            q.transform.localScale = scale;
            var r = q.GetComponent<Renderer>();
            r.sharedMaterial = m;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            return q.transform;
        }

        /// <summary>
        /// Boosts the colour and clamps each channel at 1. For example, (0.5, 0.2, 0.1) becomes
        /// (0.8, 0.36, 0.23).
        /// </summary>
        static Color Bright(Color c, float a)
            => new Color(Mathf.Min(1f, c.r * 1.3f + 0.15f), Mathf.Min(1f, c.g * 1.3f + 0.1f), Mathf.Min(1f, c.b * 1.3f + 0.1f), a);

        // Colour, timing and the wind-up light over the mark.
        TelegraphFx Setup(Color c, float d)
        {
            color = new Color(c.r, c.g, c.b, 1f);
            // The 0.2 s floor keeps `t / duration` finite and the wind-up visible.
            duration = Mathf.Max(0.2f, d);
            glow = new GameObject("Wind-up light").AddComponent<Light>();
            glow.transform.SetParent(transform, false);
            // This reads `line`, `size` and `length`, so those must be set before `Setup` runs. A
            // lane's light sits over its starting end, half a length back along −Z. For circles, a
            // radius of 3 gives a range of 5 from the clamp, and a radius of 10 gives 13.
            glow.transform.localPosition = line ? new Vector3(0f, 1.2f, -length * 0.5f) : Vector3.up * 1.2f;
            glow.type = LightType.Point;
            glow.color = Bright(color, 1f);
            glow.intensity = 0f;
            glow.range = line ? 8f : Mathf.Clamp(size * 1.3f, 5f, 24f);
            glow.shadows = LightShadows.None;
            return this;
        }

        public static GameObject Circle(Vector3 centre, float radius, Color color, float duration)
        {
            Ensure();
            var go = new GameObject("Telegraph");
            // The mark is lifted just above the terrain height at its centre.
            centre.y = DuneTerrain.Height(centre) + 0.04f;
            go.transform.position = centre;
            var f = go.AddComponent<TelegraphFx>();
            f.size = radius;
            // Every material starts at alpha 0, so nothing shows before the first `Update`. The
            // scorch (2.15 × radius) runs just past the rim ring (2.05). The cracks start at 0.7
            // and the shock at 0.4.
            f.scorchM = Mat(new Color(0.08f, 0.05f, 0.05f, 0f), scorch, 3100);
            f.crackM = Mat(Bright(color, 0f), cracks, 3102);
            f.rimM = Mat(Bright(color, 0f), ring, 3103);
            f.shockM = Mat(Bright(color, 0f), ring, 3104);
            Quad(go.transform, Vector3.zero, Vector3.one * radius * 2.15f, f.scorchM);
            f.crackT = Quad(go.transform, Vector3.up * 0.01f, Vector3.one * radius * 0.7f, f.crackM);
            Quad(go.transform, Vector3.up * 0.02f, Vector3.one * radius * 2.05f, f.rimM);
            f.shock = Quad(go.transform, Vector3.up * 0.03f, Vector3.one * radius * 0.4f, f.shockM);
            f.Setup(color, duration);
            FxParticles.Gather(go.transform, radius, color, duration);
            return go;
        }

        // A lane: shoots along local +Z, `size.x` wide, `size.z` long. `rot` is the whole
        // rotation of the mark.
        public static GameObject Line(Vector3 centre, Vector3 size, Quaternion rot, Color color, float duration)
        {
            Ensure();
            var go = new GameObject("Telegraph");
            centre.y = DuneTerrain.Height(centre) + 0.04f;
            go.transform.SetPositionAndRotation(centre, rot);
            var f = go.AddComponent<TelegraphFx>();
            f.line = true;
            f.size = size.x;
            f.length = size.z;
            f.scorchM = Mat(new Color(0.08f, 0.05f, 0.05f, 0f), scorchStrip, 3100);
            f.crackM = Mat(Bright(color, 0f), fissure, 3102);
            f.rimM = Mat(Bright(color, 0f), rails, 3103);
            // The crack quad starts 0.01 long and is stretched along the lane in `Update`.
            Quad(go.transform, Vector3.zero, new Vector3(size.x * 1.35f, size.z, 1f), f.scorchM);
            f.crackT = Quad(go.transform, Vector3.up * 0.01f, new Vector3(size.x * 0.9f, 0.01f, 1f), f.crackM);
            Quad(go.transform, Vector3.up * 0.02f, new Vector3(size.x, size.z, 1f), f.rimM);
            f.Setup(color, duration);
            FxParticles.Stream(go.transform, size.x, size.z, color, duration);
            return go;
        }

        void Update()
        {
            t += Time.deltaTime;
            // `k` is the wind-up progress from 0 to 1. `pulse` swings between 0.6 and 1.0.
            float k = Mathf.Clamp01(t / duration);
            float pulse = 0.8f + 0.2f * Mathf.Sin(t * 12f); // the wind-up pulses

            if (t < duration)
            {
                // The scorch eases up to 0.6 alpha and is full by k = 0.4.
                Alpha(scorchM, Mathf.SmoothStep(0f, 0.6f, k * 2.5f));
                Alpha(crackM, Mathf.Min(1f, (0.55f + 0.7f * k) * pulse));
                Alpha(rimM, (0.35f + 0.35f * k) * pulse);
                if (line)
                {
                    // The crack grows from the lane's start: it is L·k long and centred at −L/2 +
                    // L·k/2. With L = 10 and k = 0.5, it spans −5 to 0.
                    crackT.localScale = new Vector3(crackT.localScale.x, Mathf.Max(0.01f, length * k), 1f);
                    crackT.localPosition = new Vector3(0f, 0.01f, -length * 0.5f + length * k * 0.5f);
                }
                else
                {
                    // This uses an ease-out curve. At k = 0.5 the curve gives 0.75, so the scale
                    // is 1.675 × radius.
                    crackT.localScale = Vector3.one * size * Mathf.Lerp(0.7f, 2f, 1f - (1f - k) * (1f - k));
                }
                // The light ramps quadratically from 0.2 to 3.2, scaled by the pulse.
                glow.intensity = Mathf.Lerp(0.2f, 3.2f, k * k) * pulse;
                // Returning here keeps the landing code out of the wind-up.
                return;
            }

            float r = t - duration;
            // `landed` makes the burst and particles fire once. For a lane, they start at the
            // lane's near end.
            if (!landed)
            {
                landed = true;
                Alpha(crackM, 1f);
                glow.intensity = 6f;
                if (line)
                    FxParticles.PathImpact(transform.position - transform.forward * length * 0.5f,
                        transform.forward, size, length, new Color(0.75f, 0.62f, 0.48f, 0.55f));
                else
                    FxParticles.Shockwave(transform.position, size, new Color(0.75f, 0.62f, 0.48f, 0.55f));
            }
            // After landing, the shock grows from 0.4 to 2.4 × radius and the rim fades, both over
            // 0.35 s. The cracks fade over 0.6 s. The scorch holds 0.6 alpha for 0.3 s, then
            // reaches 0 at 1 s. The light drops from 6 to 0 in 0.25 s, and the object goes once
            // more than 1 s has passed.
            float e = Mathf.Clamp01(r / 0.35f);
            if (shock != null)
            {
                shock.localScale = Vector3.one * size * Mathf.Lerp(0.4f, 2.4f, 1f - (1f - e) * (1f - e));
                Alpha(shockM, (1f - e) * 0.9f);
            }
            Alpha(rimM, (1f - e) * 0.6f);
            Alpha(crackM, Mathf.Clamp01(1f - r / 0.6f));
            Alpha(scorchM, 0.6f * Mathf.Clamp01(1f - (r - 0.3f) / 0.7f));
            glow.intensity = Mathf.Lerp(6f, 0f, Mathf.Clamp01(r / 0.25f));
            if (r > 1f) Destroy(gameObject);
        }

        static void Alpha(Material m, float a)
        {
            // `shockM` is null on lanes.
            if (m == null) return;
            Color c = m.color;
            c.a = Mathf.Clamp01(a);
            m.color = c;
        }

        void OnDestroy()
        {
            // Only this mark's materials are destroyed. The static textures stay for other marks.
            foreach (var m in new[] { scorchM, crackM, rimM, shockM })
                if (m != null) Destroy(m);
        }
    }
}

/*
 * Adds visual polish to the game world: looping motions for landmarks and orbiting bats, fading
 * markers at spell hits, a glowing trail on weapon swings, lighting and fog for each time of day,
 * glows and beams under loot, map pictures from one hidden camera, the hero preview on the
 * class-select stage, and a frame-rate guard. ImpactFx, WeaponTrail and LootBeam set themselves up
 * through static Spawn or Attach methods that build the objects and components. ImpactFx and
 * LootBeam then call their own update once, so the first rendered frame is already posed.
 * Lighting.Apply turns RealmSettings.TimeOfDay into sun, ambient and fog values. MapSnapshots.Get
 * queues requests that its LateUpdate renders into a shared cache, two per frame.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace Realm
{
    // Small motions for decorative landmarks.
    public class Spin : MonoBehaviour
    {
        /// <summary>
        /// Degrees per second about the object's own Y axis, because Rotate takes Euler angles in
        /// degrees and defaults to local space.
        /// </summary>
        public float speed = 30f;
        void Update() { transform.Rotate(0f, speed * Time.deltaTime, 0f); }
    }
    public class Bob : MonoBehaviour
    {
        Vector3 start; float ph;
        /// <summary>
        /// The start position is captured once, so any later move made by other code is overwritten
        /// on the next Update. A random phase in [0, 6), about one sine period, keeps nearby Bobs
        /// out of step.
        /// </summary>
        void Start() { start = transform.position; ph = Random.value * 6f; }
        void Update()
        {
            // Rises and falls 0.12 units around the start, with a period of 2π/1.3, about 4.8
            // seconds.
            transform.position = start + Vector3.up * Mathf.Sin(Time.time * 1.3f + ph) * 0.12f;
        }
    }
    public class Wave : MonoBehaviour
    {
        void Update()
        {
            // Sets the rotation outright each frame: a yaw sway of ±8° and a faster roll of ±2°,
            // at unrelated rates so the motion doesn't repeat visibly.
            transform.localRotation = Quaternion.Euler(0, Mathf.Sin(Time.time * 2.2f) * 8f, Mathf.Sin(Time.time * 3.1f) * 2f);
        }
    }

    // Follows a circle around its centre, facing the way it flies and flapping.
    public class BatOrbit : MonoBehaviour
    {
        public Vector3 centre;
        /// <summary>
        /// Radius is the horizontal circle size, speed is in radians per second, and phase offsets
        /// one bat from another.
        /// </summary>
        public float radius = 8f, speed = 0.7f, phase;
        Transform wl, wr;
        /// <summary>
        /// Wings are looked up by child name. A missing wing stays null and is skipped when
        /// flapping.
        /// </summary>
        void Start() { wl = transform.Find("WingL"); wr = transform.Find("WingR"); }
        void Update()
        {
            float ang = Time.time * speed + phase;
            // Circles in XZ around the centre while bobbing ±1.2 units vertically at 2.3 times the
            // orbit rate.
            Vector3 p = centre + new Vector3(Mathf.Cos(ang) * radius, Mathf.Sin(ang * 2.3f) * 1.2f, Mathf.Sin(ang) * radius);
            // The step is measured before moving, so the bat faces the direction it travelled this
            // frame.
            Vector3 dir = p - transform.position;
            transform.position = p;
            // Skips near-zero steps, for example when speed is 0 or time is paused, because
            // LookRotation has no direction to use.
            if (dir.sqrMagnitude > 1e-5f) transform.rotation = Quaternion.LookRotation(dir);
            // The wings swing ±35° in mirror image, at about 2.9 flaps per second (18 / 2π).
            float flap = Mathf.Sin(Time.time * 18f + phase) * 35f;
            if (wl != null) wl.localRotation = Quaternion.Euler(0, 0, flap);
            if (wr != null) wr.localRotation = Quaternion.Euler(0, 0, -flap);
        }
    }

    // Spell ground marker: expanding ring + burst that fades. Billboarded to the camera.
    public class ImpactFx : MonoBehaviour
    {
        float t, life, from, to;
        Material mat;
        Color col;
        /// <summary>
        /// The larger radius picks the particle extras: sparks get the bigger variant above 1.5,
        /// and a shockwave is added above 2. The shockwave sits on the terrain height and uses the
        /// colour pulled halfway towards a sand tone, at alpha 0.55.
        /// </summary>
        public static GameObject Spawn(Vector3 pos, Color color, float fromRadius, float toRadius, float duration)
        {
            float big = Mathf.Max(fromRadius, toRadius);
            // Particles use the colour at full alpha. The input alpha is only used for the
            // marker's own fade strength.
            Color c = new Color(color.r, color.g, color.b, 1f);
            // Particles carry the feel of the hit; the shockwave only backs up big spells.
            FxParticles.HitSparks(pos, c, big > 1.5f);
            if (big > 2f)
                FxParticles.Shockwave(new Vector3(pos.x, DuneTerrain.Height(pos), pos.z), big,
                    new Color(Mathf.Lerp(c.r, 0.8f, 0.5f), Mathf.Lerp(c.g, 0.7f, 0.5f),
                              Mathf.Lerp(c.b, 0.55f, 0.5f), 0.55f));
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            // The quad's collider is removed so the marker takes no part in physics.
            Object.Destroy(go.GetComponent<Collider>());
            go.name = "Impact";
            go.transform.position = pos;
            ImpactFx f = go.AddComponent<ImpactFx>();
            f.mat = new Material(FxParticles.TrailMaterial);
            // Brightened by 0.25 per channel, capped at 1. Alpha is the input alpha times 1.6,
            // clamped: 0.5 becomes 0.8.
            f.col = new Color(Mathf.Min(1f, c.r + 0.25f), Mathf.Min(1f, c.g + 0.25f), Mathf.Min(1f, c.b + 0.25f), Mathf.Clamp01(color.a * 1.6f));
            go.GetComponent<Renderer>().sharedMaterial = f.mat;
            go.GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
            // Inputs are clamped to a short, readable range. For example, fromRadius 1, toRadius 3
            // and duration 1 give life 0.6, from 1.5 and to 4.8.
            f.life = Mathf.Clamp(duration, 0.15f, 0.6f);
            f.from = Mathf.Clamp(fromRadius, 0.3f, 2f) * 1.5f;
            f.to = Mathf.Clamp(toRadius, 0.6f, 4f) * 1.6f;
            // Applies rotation, scale and colour immediately, so the quad never renders for a
            // frame at its default size.
            f.Update();
            return go;
        }
        void Update()
        {
            t += Time.deltaTime;
            // Normalised progress in [0, 1]. Life is at least 0.15, so the division is never by
            // zero.
            float k = Mathf.Clamp01(t / life);
            Camera cam = Camera.main;
            // Points the quad's forward axis from the camera towards the marker. That turns the
            // quad's visible side towards the camera.
            if (cam != null) transform.rotation = Quaternion.LookRotation(transform.position - cam.transform.position);
            // Quadratic ease-out: at k = 0.5 the scale is already 75% of the way from start to
            // end.
            float s = Mathf.Lerp(from, to, 1f - (1f - k) * (1f - k));
            transform.localScale = Vector3.one * s;
            Color c = col;
            // Alpha fades as (1 − k)²: a quarter of full strength at halfway, zero at the end.
            c.a = col.a * (1f - k) * (1f - k);
            mat.color = c;
            if (t >= life) Destroy(gameObject);
        }
        /// <summary>
        /// The material was created for this instance in Spawn, so it is destroyed with it.
        /// </summary>
        void OnDestroy() { if (mat != null) Destroy(mat); }
    }

    // Light glowing trail off the weapon's tip, lit only during a swing.
    public class WeaponTrail : MonoBehaviour
    {
        TrailRenderer trail;
        ModelAnimator anim;
        /// <summary>
        /// Finds the first descendant named Weapon.R, including inactive-excluded search from the
        /// hero's own transform. If none exists, nothing is attached.
        /// </summary>
        public static void Attach(Hero hero, ModelAnimator anim, Color colour)
        {
            Transform weapon = null;
            foreach (Transform t in hero.GetComponentsInChildren<Transform>())
                if (t.name == "Weapon.R") { weapon = t; break; }
            if (weapon == null) return;
            var host = new GameObject("Weapon Trail").transform;
            host.SetParent(weapon, false);
            // The trail sits on a child near the tip, with the weapon's own scale undone.
            Vector3 sc = weapon.lossyScale;
            // The parent's scale multiplies localPosition, so dividing by the weapon's world Y
            // scale puts the host about 0.85 world units along its Y axis. The Max guards against
            // a zero scale.
            host.localPosition = new Vector3(0f, 0.85f / Mathf.Max(1e-4f, sc.y), 0f);
            var wt = host.gameObject.AddComponent<WeaponTrail>();
            wt.anim = anim;
            wt.trail = host.gameObject.AddComponent<TrailRenderer>();
            wt.trail.material = FxParticles.TrailMaterial;
            // Points live 0.16 seconds, which gives a short streak rather than a lingering ribbon.
            wt.trail.time = 0.16f;
            wt.trail.minVertexDistance = 0.04f;
            // Width tapers from 0.32 at the tip to nothing at the tail.
            wt.trail.widthCurve = new AnimationCurve(new Keyframe(0f, 0.32f), new Keyframe(1f, 0f));
            Gradient g = new Gradient();
            // The head starts white and turns to the given colour by 40% of the length. Alpha
            // falls from 0.75 to 0 along the trail.
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0f),
                              new GradientColorKey(colour, 0.4f),
                              new GradientColorKey(colour, 1f) },
                      new[] { new GradientAlphaKey(0.75f, 0f),
                              new GradientAlphaKey(0.35f, 0.5f),
                              new GradientAlphaKey(0f, 1f) });
            wt.trail.colorGradient = g;
            wt.trail.shadowCastingMode = ShadowCastingMode.Off;
            // The trail starts off; LateUpdate turns it on only while a swing plays.
            wt.trail.emitting = false;
        }

        void LateUpdate()
        {
            if (trail == null) return;
            // A swing move is any one-shot not used for work.
            bool swinging = anim != null && anim.InOneShot && !GatherTools.Working;
            // Writes only when the state changes, so a new swing is detected once.
            if (trail.emitting != swinging)
            {
                trail.emitting = swinging;
                // Drops any stored points so the new swing doesn't draw a streak from where the
                // tip rested.
                if (swinging) trail.Clear();
            }
        }
    }

    // World lighting tuned per time of day.
    public static class Lighting
    {
        /// <summary>
        /// Indexed by RealmSettings.TimeOfDay, matching the switch in Apply: 0 day, 1 golden hour,
        /// 2 dusk.
        /// </summary>
        public static readonly string[] Names = { "Day", "Golden hour", "Dusk" };
        /// <summary>
        /// The cached light is reused across Apply calls.
        /// </summary>
        static Light sun;

        public static Color FogColor { get; private set; }
        public static Color AmbientSky { get; private set; }
        public static Color AmbientEquator { get; private set; }
        public static Color AmbientGround { get; private set; }
        public static float FogDensity { get; private set; }
        /// <summary>
        /// These initial values hold only until Apply first runs. Each branch sets all three
        /// afterwards.
        /// </summary>
        public static float Exposure { get; private set; } = 1.2f;
        public static float Contrast { get; private set; } = 1.10f;
        public static float Saturation { get; private set; } = 1.20f;
        public static float SunIntensity { get; private set; }

        public static float TownLift
        {
            // 2 gives 1.1, 1 gives 0.5, and any other value gives 0.15, the same fallback as the
            // day branch in Apply.
            get { return RealmSettings.TimeOfDay == 2 ? 1.1f : RealmSettings.TimeOfDay == 1 ? 0.5f : 0.15f; }
        }

        public static void Apply()
        {
            if (sun == null)
            {
                // Takes the first directional light found. The search is unsorted, so with several
                // suns, which one is picked is not fixed.
                foreach (var l in Object.FindObjectsByType<Light>(FindObjectsSortMode.None))
                    if (l.type == LightType.Directional) { sun = l; break; }
            }
            // Creates a sun if the scene has none, so the rest of Apply always has a light to set.
            if (sun == null) { var go = new GameObject("Sun"); sun = go.AddComponent<Light>(); sun.type = LightType.Directional; }

            sun.shadows = LightShadows.Soft;
            // Any value other than 1 or 2 falls through to the day settings.
            switch (RealmSettings.TimeOfDay)
            {
                case 1: // golden hour
                    sun.transform.rotation = Quaternion.Euler(30f, -50f, 0f);
                    sun.color = new Color(1.00f, 0.80f, 0.58f); SunIntensity = 1.30f; sun.shadowStrength = 0.70f;
                    AmbientSky = new Color(0.42f, 0.42f, 0.55f); AmbientEquator = new Color(0.46f, 0.38f, 0.30f); AmbientGround = new Color(0.20f, 0.15f, 0.12f);
                    FogColor = new Color(0.78f, 0.62f, 0.48f); FogDensity = 0.006f;
                    Exposure = 1.22f; Contrast = 1.10f; Saturation = 1.22f;
                    break;
                case 2: // dusk / night-ish
                    sun.transform.rotation = Quaternion.Euler(15f, -55f, 0f);
                    sun.color = new Color(1.00f, 0.58f, 0.36f); SunIntensity = 1.05f; sun.shadowStrength = 0.75f;
                    AmbientSky = new Color(0.18f, 0.18f, 0.28f); AmbientEquator = new Color(0.14f, 0.11f, 0.10f); AmbientGround = new Color(0.05f, 0.04f, 0.04f);
                    FogColor = new Color(0.11f, 0.08f, 0.07f); FogDensity = 0.013f;
                    Exposure = 1.32f; Contrast = 1.08f; Saturation = 1.10f;
                    break;
                default: // day
                    sun.transform.rotation = Quaternion.Euler(50f, -38f, 0f);
                    sun.color = new Color(1.00f, 0.95f, 0.86f); SunIntensity = 1.30f; sun.shadowStrength = 0.60f;
                    AmbientSky = new Color(0.62f, 0.72f, 0.86f); AmbientEquator = new Color(0.60f, 0.55f, 0.46f); AmbientGround = new Color(0.34f, 0.29f, 0.22f);
                    FogColor = new Color(0.78f, 0.85f, 0.92f); FogDensity = 0.0042f;
                    Exposure = 1.06f; Contrast = 1.14f; Saturation = 1.28f;
                    break;
            }
            // Each branch sets SunIntensity, and it is applied here once for all of them.
            sun.intensity = SunIntensity;

            RenderSettings.ambientMode = AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = AmbientSky;
            RenderSettings.ambientEquatorColor = AmbientEquator;
            RenderSettings.ambientGroundColor = AmbientGround;
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.ExponentialSquared;
            RenderSettings.fogColor = FogColor;
            RenderSettings.fogDensity = FogDensity;
            // Only the camera tagged as main gets a background matching the fog, so fully fogged
            // distance blends into the clear colour.
            if (Camera.main != null) Camera.main.backgroundColor = FogColor;
        }
    }

    // A glow under loot, and for class loot a pulsing beam whose height and
    // strength follow the rarity.
    public class LootBeam : MonoBehaviour
    {
        Material mat;
        Color col;
        float phase, strength;

        // One shared strip: a bright core with a soft halo, fading towards the top.
        static Texture2D beamTex;
        /// <summary>
        /// Built on first use and shared by every beam material. It is kept for the rest of the
        /// session.
        /// </summary>
        static Texture2D BeamTex
        {
            get
            {
                if (beamTex != null) return beamTex;
                Texture2D t = new Texture2D(64, 128, TextureFormat.RGBA32, false)
                {
                    wrapMode = TextureWrapMode.Clamp, name = "Loot Beam"
                };
                beamTex = t;
                Color[] px = new Color[64 * 128];
                for (int y = 0; y < 128; y++)
                for (int x = 0; x < 64; x++)
                {
                    float v = y / 127f;
                    // Vertical profile: zero on the bottom row, rising to full over the first 4%
                    // of height, then falling as (1 − v)^1.6 to zero at the top. At v = 0.5 it is
                    // about 0.33.
                    float hgt = Mathf.Pow(1f - v, 1.6f) * Mathf.Clamp01(v / 0.04f);
                    // u runs from −1 at the left edge to 1 at the right edge.
                    float u = (x / 63f - 0.5f) * 2f;
                    // A narrow Gaussian core plus a wide, dimmer halo. At u = 0.1 the core is
                    // about 0.19 and the halo about 0.29, so the halo dominates just off centre.
                    float core = Mathf.Exp(-u * u / 0.006f);
                    float halo = Mathf.Exp(-u * u / 0.12f) * 0.32f;
                    float a = Mathf.Clamp01((core + halo) * hgt);
                    // Pixels are white and carry only alpha, so the material colour alone tints
                    // the beam.
                    px[y * 64 + x] = new Color(1f, 1f, 1f, a);
                }
                t.SetPixels(px);
                t.Apply();
                return t;
            }
        }

        public static void Attach(Transform parent, Color c, Rarity rarity, bool forClass)
        {
            // A soft glow on the ground under every piece of loot.
            var pad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            Object.Destroy(pad.GetComponent<Collider>());
            pad.name = "Loot Glow";
            pad.transform.SetParent(parent, false);
            pad.transform.localPosition = new Vector3(0f, 0.04f, 0f);
            pad.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            // Class loot gets a larger, stronger glow (1.6 scale and 0.55 alpha, against 1.1 and
            // 0.25).
            pad.transform.localScale = Vector3.one * (forClass ? 1.6f : 1.1f);
            var pm = new Material(FxParticles.TrailMaterial);
            pm.color = new Color(c.r, c.g, c.b, forClass ? 0.55f : 0.25f);
            var pr = pad.GetComponent<Renderer>();
            pr.sharedMaterial = pm; pr.shadowCastingMode = ShadowCastingMode.Off;

            // Other loot gets only the ground glow.
            if (!forClass) return;

            // The beam itself: a quad textured with the shared strip.
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            Object.Destroy(go.GetComponent<Collider>());
            go.name = "Loot Beam";
            go.transform.SetParent(parent, false);
            var lb = go.AddComponent<LootBeam>();
            // Rarer loot gets a taller beam.
            float h = rarity >= Rarity.Legendary ? 9f : rarity >= Rarity.Epic ? 7f
                    : rarity >= Rarity.Rare ? 4.5f : 3f;
            // A quad is centred on its origin, so raising it by half its height puts its base at
            // the parent's origin.
            go.transform.localPosition = new Vector3(0f, h * 0.5f, 0f);
            // Its own material, for the per-instance colour.
            go.transform.localScale = new Vector3(0.5f, h, 1f);
            lb.mat = new Material(FxParticles.TrailMaterial) { mainTexture = BeamTex };
            // Brightened by 0.15 per channel, capped at 1. Alpha is replaced each frame in
            // LateUpdate.
            lb.col = new Color(Mathf.Min(1f, c.r + 0.15f), Mathf.Min(1f, c.g + 0.15f), Mathf.Min(1f, c.b + 0.15f), 1f);
            // Strength is the peak alpha of the beam, falling with rarity in the same tiers as the
            // height.
            lb.strength = rarity >= Rarity.Legendary ? 1.0f : rarity >= Rarity.Epic ? 0.85f
                        : rarity >= Rarity.Rare ? 0.6f : 0.4f;
            // Random phase keeps several beams from pulsing in unison.
            lb.phase = Random.value * 10f;
            var r = go.GetComponent<Renderer>();
            r.sharedMaterial = lb.mat;
            r.shadowCastingMode = ShadowCastingMode.Off;
            // Poses and colours the beam before its first render.
            lb.LateUpdate();
        }

        // Faces the camera about Y only: a beam is a column, and tilting it with
        // the pitch would make it lean the way the player looks.
        void LateUpdate()
        {
            var cam = Camera.main;
            if (cam != null)
            {
                Vector3 to = transform.position - cam.transform.position; to.y = 0f;
                // Skips the turn when the camera is almost straight above the beam, where the
                // flattened direction vanishes.
                if (to.sqrMagnitude > 0.001f) transform.rotation = Quaternion.LookRotation(to);
            }
            // The slow pulse is what makes it read as magic instead of a mast light.
            float pulse = 0.85f + 0.15f * Mathf.Sin((Time.time + phase) * 2.6f);
            // The pulse runs 0.7 to 1.0 with a period of about 2.4 seconds, so a Rare beam's alpha
            // swings between 0.42 and 0.6.
            var c = col; c.a = strength * pulse; mat.color = c;
        }

        /// <summary>
        /// Releases the per-beam material. The shared texture stays alive.
        /// </summary>
        void OnDestroy() { if (mat != null) Destroy(mat); }
    }

    // Top-down snapshots and hero's-eye photos of map areas, rendered a couple
    // per frame by one hidden camera.
    public class MapSnapshots : MonoBehaviour
    {
        /// <summary>
        /// Created on the first Get. The cache maps keys to rendered textures, and the queued set
        /// stops a key being queued twice while it waits.
        /// </summary>
        static MapSnapshots inst;
        static readonly System.Collections.Generic.Dictionary<string, RenderTexture> cache =
            new System.Collections.Generic.Dictionary<string, RenderTexture>();
        static readonly System.Collections.Generic.Queue<(string key, Vector3 c, Vector2 h, bool photo)> queue =
            new System.Collections.Generic.Queue<(string, Vector3, Vector2, bool)>();
        static readonly System.Collections.Generic.HashSet<string> queued =
            new System.Collections.Generic.HashSet<string>();
        Camera cam;
        // The hero's-eye view of an area is cached under its own key.
        public static Texture Photo(string key, Vector3 centre, float radius)
        {
            // The radius serves as both half-extents. LateUpdate uses half.x as the viewing
            // distance for photos.
            return Get("photo-" + key, centre, new Vector2(radius, radius), true);
        }
        /// <summary>
        /// Returns the cached texture if it still exists on the GPU. Otherwise it queues the
        /// request once and returns null, so callers keep asking until a later frame has rendered
        /// it.
        /// </summary>
        public static Texture Get(string key, Vector3 centre, Vector2 half, bool photo = false)
        {
            RenderTexture rt;
            // A texture that has been lost (not created) misses here and is queued for rendering
            // again.
            if (cache.TryGetValue(key, out rt) && rt != null && rt.IsCreated()) return rt;
            if (queued.Add(key)) queue.Enqueue((key, centre, half, photo));
            if (inst == null)
            {
                inst = new GameObject("Map Snapshots").AddComponent<MapSnapshots>();
                inst.cam = new GameObject("Map Camera").AddComponent<Camera>();
                inst.cam.transform.SetParent(inst.transform, false);
                // Disabled so the camera draws only when Render is called explicitly.
                inst.cam.enabled = false;
                inst.cam.orthographic = true;
                inst.cam.clearFlags = CameraClearFlags.SolidColor;
                inst.cam.backgroundColor = new Color(0.08f, 0.07f, 0.06f, 1f);
                // int.MaxValue sets every layer bit except layer 31.
                inst.cam.cullingMask = int.MaxValue;
                inst.cam.nearClipPlane = 1f; inst.cam.farClipPlane = 400f;
            }
            return null;
        }
        // One frame through the same camera, saved as a PNG. Resolution follows
        // the area's aspect so the picture is true to its bounds.
        public static void SavePng(Vector3 c, Vector2 half, int height, string path)
        {
            // This also queues a _warm entry, which LateUpdate later renders and caches like any
            // other.
            Get("_warm", c, half);                     // make sure the camera exists
            // Width follows the aspect: height 1000 with half-extents (200, 100) gives 2000,
            // clamped to 64–4096.
            int w = Mathf.Clamp(Mathf.RoundToInt(height * half.x /
                Mathf.Max(1f, half.y)), 64, 4096);
            var rt = new RenderTexture(w, height, 24, RenderTextureFormat.ARGB32)
                { antiAliasing = 4 };
            Camera m = inst.cam;
            m.orthographic = true; m.farClipPlane = 400f;
            // Sits 200 units above the centre, looking straight down, so the 400-unit far plane
            // reaches about 200 below the centre.
            m.transform.SetPositionAndRotation(c + Vector3.up * 200f, Quaternion.Euler(90f, 0f, 0f));
            // An orthographic size of half.y frames 2 × half.y vertically, and the aspect widens
            // that to 2 × half.x.
            m.orthographicSize = half.y; m.aspect = half.x / Mathf.Max(1f, half.y);
            m.targetTexture = rt;
            // Fog is turned off for the render and then restored, so the picture isn't tinted by
            // scene fog.
            bool f = RenderSettings.fog; RenderSettings.fog = false;
            m.Render();
            RenderSettings.fog = f;
            m.targetTexture = null;

            // ReadPixels reads from the active render texture, so it is swapped in and the
            // previous one restored afterwards.
            RenderTexture prev = RenderTexture.active; RenderTexture.active = rt;
            var tex = new Texture2D(w, height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0f, 0f, w, height), 0, 0); tex.Apply();
            RenderTexture.active = prev;
            System.IO.File.WriteAllBytes(path, tex.EncodeToPNG());
            Object.Destroy(tex); rt.Release(); Object.Destroy(rt);
        }
        void LateUpdate()
        {
            const int perFrame = 2;
            for (int n = 0; n < perFrame && queue.Count > 0; n++)
            {
                // Leaving the queued set allows the key to be queued again if its texture is later
                // lost.
                var (key, c, half, photo) = queue.Dequeue(); queued.Remove(key);
                // Photos are 768×432 (16:9). Top-down maps are 512 tall, with the width from the
                // aspect clamped to 128–1024; half-extents (60, 30) give 1024.
                int h = photo ? 432 : 512, w = photo ? 768 : Mathf.Clamp(Mathf.RoundToInt(
                    512f * half.x / Mathf.Max(1f, half.y)), 128, 1024);
                var rt = new RenderTexture(w, h, 16, RenderTextureFormat.ARGB32)
                    { antiAliasing = 2, name = "Map " + key };
                rt.Create();
                if (photo)
                {
                    // The player's own view: raised and back a little, looking at
                    // the ground just above the centre.
                    float d = half.x;
                    float fy = DuneTerrain.Height(c);
                    Vector3 focus = new Vector3(c.x, fy + 2f, c.z);
                    cam.orthographic = false; cam.fieldOfView = 50f;
                    cam.aspect = (float)w / h; cam.farClipPlane = Mathf.Max(400f, d * 5f);
                    // The camera sits above and behind the focus. A radius of 20 puts it at offset
                    // (12, 14, −20), about 27 units away; the far plane is at least five radii.
                    cam.transform.position = focus + new Vector3(d * 0.6f, d * 0.7f, -d * 1.0f);
                    cam.transform.LookAt(focus);
                    // Fog is off while rendering, so the background stands in for a pale sky.
                    cam.backgroundColor = new Color(0.62f, 0.72f, 0.82f, 1f);
                }
                else
                {
                    cam.orthographic = true; cam.farClipPlane = 400f;
                    // The background is reset to the map colour because a photo render leaves it
                    // set to sky blue.
                    cam.backgroundColor = new Color(0.08f, 0.07f, 0.06f, 1f);
                    cam.transform.SetPositionAndRotation(
                        c + Vector3.up * 200f, Quaternion.Euler(90f, 0f, 0f));
                    cam.orthographicSize = half.y; cam.aspect = half.x / Mathf.Max(1f, half.y);
                }
                cam.targetTexture = rt;
                bool fog = RenderSettings.fog; RenderSettings.fog = false;
                cam.Render();
                RenderSettings.fog = fog;
                cam.targetTexture = null;
                // Each new texture replaces the cache entry under its key.
                cache[key] = rt;
            }
        }
    }

    // The hero stands on a stage while you choose a class.
    public class MenuStage : MonoBehaviour
    {
        public static readonly Vector3 PedestalPos = new Vector3(0f, 0f, -8.5f);
        /// <summary>
        /// Set elsewhere and read each frame while choosing, which triggers a rebuild when it
        /// changes.
        /// </summary>
        public static HeroClass Selected = HeroClass.SandKnight;
        Transform pedestal, holder;
        /// <summary>
        /// −1 matches no class and no looks version, so the first choosing frame always builds a
        /// preview.
        /// </summary>
        HeroClass shown = (HeroClass)(-1);
        int looksShown = -1;
        float spin;

        void Start()
        {
            pedestal = new GameObject("Hero Pedestal").transform;
            pedestal.position = PedestalPos;
            Color stone = new Color(0.16f, 0.14f, 0.12f);
            // Three stacked disks: a dark base, a gold ring, and a lighter top.
            Mats.Prim(PrimitiveType.Cylinder, pedestal, new Vector3(0f, 0.12f, 0f), new Vector3(2.6f, 0.12f, 2.6f), stone);
            Mats.Prim(PrimitiveType.Cylinder, pedestal, new Vector3(0f, 0.27f, 0f), new Vector3(2.2f, 0.04f, 2.2f), new Color(0.83f, 0.65f, 0.29f), 1.6f);
            Mats.Prim(PrimitiveType.Cylinder, pedestal, new Vector3(0f, 0.33f, 0f), new Vector3(2.05f, 0.05f, 2.05f), stone * 1.3f);
            var lg = new GameObject("Stage Light").AddComponent<Light>();
            lg.transform.SetParent(pedestal, false);
            lg.transform.localPosition = new Vector3(0.8f, 3.2f, -2.2f);
            lg.type = LightType.Spot; lg.color = new Color(1f, 0.85f, 0.6f); lg.range = 8f; lg.intensity = 2.4f;

            holder = new GameObject("Preview").transform;
            holder.SetParent(pedestal, false);
            // A unit cylinder is 2 tall, so the top disk (centre 0.33, scale 0.05) ends at 0.38,
            // where the hero stands.
            holder.localPosition = new Vector3(0f, 0.38f, 0f);
        }

        void Update()
        {
            bool choosing = RealmGame.Current == RealmGame.State.ChooseClass;
            // The stage shows in every state except Playing and Dead, but the preview only updates
            // while choosing.
            if (pedestal != null) pedestal.gameObject.SetActive(RealmGame.Current != RealmGame.State.Playing && RealmGame.Current != RealmGame.State.Dead);
            if (!choosing) return;

            // Rebuilds when the chosen class or the preview looks version changes.
            if (shown != Selected || looksShown != HeroLooks.PreviewVersion)
            {
                shown = Selected;
                looksShown = HeroLooks.PreviewVersion;
                // Children are removed in reverse order so index positions stay valid while
                // iterating.
                for (int i = holder.childCount - 1; i >= 0; i--) Object.Destroy(holder.GetChild(i).gameObject);
                var anim = RealmArt.Build(Selected.ToString(), holder, 1.05f);
                if (anim != null)
                {
                    HeroLooks.Attach(anim.gameObject, HeroLooks.Preview);
                    // Play the cast move on show.
                    anim.OneShot("cast");
                }
                FxParticles.Sparkle(PedestalPos + Vector3.up * 1.2f, new Color(1f, 0.85f, 0.45f, 1f), 24);
                spin = 0f;
            }
            // The sway angle is sin(spin × 2°), so one full sway takes 15 seconds, ±25° around
            // facing the camera at 180°.
            spin += Time.deltaTime * 12f;
            // Turned round to the front, swaying a little.
            holder.localRotation = Quaternion.Euler(0f, 180f + Mathf.Sin(spin * Mathf.Deg2Rad * 2f) * 25f, 0f);
        }
    }

    // Eases off while the game is in the background, and lowers the graphics
    // setting when frames stay slow for a while.
    public class PerfGuard : MonoBehaviour
    {
        /// <summary>
        /// The average starts at 60 fps so the guard doesn't react before it has real samples.
        /// </summary>
        float avg = 1f / 60f, slowFor;
        bool focused = true;

        void OnApplicationFocus(bool f)
        {
            focused = f;
            // Unfocused: vsync off and capped at 15 fps. Regaining focus hands the settings back
            // to RealmSettings.Apply.
            if (!f) { QualitySettings.vSyncCount = 0; Application.targetFrameRate = 15; return; }
            RealmSettings.Apply();
        }

        void OnApplicationPause(bool p)
        {
            // Paused: capped at 5 fps until resumed.
            if (p) { Application.targetFrameRate = 5; return; }
            RealmSettings.Apply();
        }

        void Update()
        {
            // Runs only while focused, with Comfort on, and outside test runs.
            if (!focused || !RealmSettings.Comfort || Tutorial.TestRun) return;
            // Exponential average weighting each new frame by 5%, so it reflects roughly the last
            // 20 frames.
            avg = Mathf.Lerp(avg, Time.unscaledDeltaTime, 0.05f);
            // Slow time grows in real seconds while the average is under 30 fps, and drains twice
            // as fast otherwise. Brief dips therefore never reach the 20-second limit.
            slowFor = avg > 1f / 30f ? slowFor + Time.unscaledDeltaTime : Mathf.Max(0f, slowFor - Time.unscaledDeltaTime * 2f);
            // Quality never drops below 0. The counter resets so a further step down needs another
            // 20 slow seconds.
            if (slowFor > 20f && RealmSettings.Quality > 0)
            {
                slowFor = 0f;
                RealmSettings.Quality--;
                RealmSettings.Apply();
                RealmSettings.Save();
                // The message names 0 as Low and anything else as Medium.
                RealmGame.Toast("Graphics lowered to " + (RealmSettings.Quality == 0 ? "Low" : "Medium") + " to keep your PC comfortable (Settings, Graphics)");
            }
        }
    }
}

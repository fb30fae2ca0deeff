using UnityEngine;

namespace Realm
{
    // Wherever people gather in the Realm, so does light & life: town lamps, the fountain,
    // campfires with logs and benches, birds overhead and townsfolk.
    public static class WorldLife
    {
        public static readonly Vector3 FountainPos = new Vector3(0f, 0f, 4f);
        /// <summary>
        /// The 1.6 scale puts the first fire at (-24, 0, 96).
        /// </summary>
        public static readonly Vector3[] Campfires =
        {
            new Vector3(-15f, 0f, 60f) * 1.6f,
            new Vector3(13f, 0f, 67f) * 1.6f,
            new Vector3(-5f, 0f, 75f) * 1.6f,
            new Vector3(23f, 0f, 57f) * 1.6f,
        };

        public static void Populate(Transform root)
        {
            var life = new GameObject("Life").transform;
            life.SetParent(root, false);

            // Town-square lamps in a ring.
            for (int i = 0; i < 6; i++)
            {
                // Six lamps 60 degrees apart on an 11.5 radius ring, turned by 0.3 rad.
                float a = i * Mathf.PI * 2f / 6f + 0.3f;
                FxParticles.Lantern(new Vector3(Mathf.Cos(a) * 11.5f, 3.05f, Mathf.Sin(a) * 11.5f), life);
            }

            // The fountain and the campfires.
            FxParticles.Fountain(FountainPos + Vector3.up * 1.3f, life);
            foreach (var f in Campfires)
            {
                var pos = DuneTerrain.OnGround(f);
                for (int i = 0; i < 6; i++)
                {
                    float a = i * 60f;
                    // Six logs on a 0.55 ring around each fire.
                    var log = RealmArt.Prop("Log", life, pos + Quaternion.Euler(0, a, 0) * Vector3.forward * 0.55f, a + 90f, 0.55f);
                    // Logs lose their colliders so they do not block the fire. Prop may return
                    // null.
                    if (log != null) { var c = log.GetComponent<Collider>(); if (c != null) UnityEngine.Object.Destroy(c); }
                }
                FxParticles.Campfire(pos, life);
                var glow = new GameObject("Campfire Light").AddComponent<Light>();
                glow.transform.SetParent(life, false);
                glow.transform.position = pos + Vector3.up * 1.2f;
                glow.type = LightType.Point;
                glow.color = new Color(1f, 0.55f, 0.2f);
                glow.range = 12f; glow.intensity = 2.2f;
                glow.gameObject.AddComponent<Flicker>();
                // A bench by each fire.
                RealmArt.Prop("Bench", life, pos + new Vector3(1.8f, 0f, 0.4f), 80f, 1f, 1);
            }

            // Give every warm point light a flicker.
            foreach (var l in root.GetComponentsInChildren<Light>())
                if (l.type == LightType.Point && l.color.b < 0.4f && l.GetComponent<Flicker>() == null)
                    l.gameObject.AddComponent<Flicker>();

            // The birds: tiny flat wings, several in a flock, drifting overhead.
            foreach (var c in new[]
            {
                new Vector3(0f, 0f, 0f), new Vector3(-45f, 0f, -30f) * 1.6f,
                new Vector3(40f, 0f, 35f) * 1.6f, new Vector3(0f, 0f, 70f) * 1.6f
            })
                for (int i = 0; i < 4; i++)
                    Bird.Create(life, c, Random.Range(8f, 22f), Random.Range(11f, 18f), Random.Range(0f, 360f));

            // Town folk, a few of each kind.
            var kinds = new[] { "TownMonk", "TownCleric", "TownRogue", "TownRanger", "TownMonk", "TownCleric" };
            // The index is passed so each townsperson is distinct even when the kind repeats.
            for (int i = 0; i < kinds.Length; i++) Townsfolk.Create(life, kinds[i], i);
        }
    }

    // Gives any light a little flicker, for torches & candles & fires. The phase is per-object so a
    // row of torches doesn't flutter in step.
    public class Flicker : MonoBehaviour
    {
        Light l;
        float baseIntensity;
        float seed;
        /// <summary>
        /// The intensity at Start is the base. Later outside changes are overwritten every frame.
        /// </summary>
        void Start() { l = GetComponent<Light>(); baseIntensity = l.intensity; seed = Random.value * 100f; }
        void Update()
        {
            // With reduced motion the light holds steady at its base.
            if (RealmSettings.ReduceMotion) { l.intensity = baseIntensity; return; }
            float t = Time.time * 7f + seed;
            // Stays within about 0.80 to 1.02 of the base.
            l.intensity = baseIntensity * (0.86f + 0.1f * Mathf.PerlinNoise(t, seed) + 0.06f * Mathf.Sin(t * 2.3f));
        }
    }

    // A soft pulse on a light, not a flicker.
    public class LightPulse : MonoBehaviour
    {
        public float speed = 1.2f;
        public float depth = 0.35f;
        Light l;
        float baseIntensity;
        void Start() { l = GetComponent<Light>(); baseIntensity = l.intensity; }
        /// <summary>
        /// With the defaults the light swings between 0.65 and 1.35 of its base, 1.2 times a
        /// second.
        /// </summary>
        void Update() { l.intensity = baseIntensity * (1f + depth * Mathf.Sin(Time.time * speed * Mathf.PI * 2f)); }
    }

    // A bird on the wing: a small dark body & little angled wings, circling its perch and flapping.
    // Faces the way it flies.
    public class Bird : MonoBehaviour
    {
        Vector3 center;
        float radius, height, angle;
        float speed;                                    // deg/s along its circuit (+-)
        float flap;
        Transform wingL, wingR;

        public static void Create(Transform parent, Vector3 center, float radius, float height, float angle)
        {
            var go = new GameObject("Bird");
            go.transform.SetParent(parent, false);
            var b = go.AddComponent<Bird>();
            b.center = center; b.radius = radius; b.height = height; b.angle = angle;
            // The sign picks clockwise or anticlockwise flight at 12 to 20 degrees a second.
            b.speed = Random.Range(12f, 20f) * (Random.value < 0.5f ? 1f : -1f);
            b.flap = Random.value * 10f;

            var body = new Color(0.08f, 0.07f, 0.07f);
            var nose = Mats.Prim(PrimitiveType.Capsule, go.transform, Vector3.zero, new Vector3(0.18f, 0.32f, 0.18f), body);
            nose.transform.localRotation = Quaternion.Euler(90f, 0f, 0f); // long axis along the flight
            b.wingL = new GameObject("WingL").transform; b.wingL.SetParent(go.transform, false);
            b.wingR = new GameObject("WingR").transform; b.wingR.SetParent(go.transform, false);
            Mats.Prim(PrimitiveType.Cube, b.wingL, new Vector3(-0.4f, 0, 0), new Vector3(0.8f, 0.02f, 0.26f), body);
            Mats.Prim(PrimitiveType.Cube, b.wingR, new Vector3(0.4f, 0, 0), new Vector3(0.8f, 0.02f, 0.26f), body);
            foreach (var r in go.GetComponentsInChildren<Renderer>()) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        }

        void Update()
        {
            angle += speed * Time.deltaTime;
            float a = angle * Mathf.Deg2Rad;
            // Bobs ±1.2. Using radius as the phase keeps a flock from bobbing in step.
            Vector3 pos = center + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * radius
                + Vector3.up * (height + Mathf.Sin(Time.time * 0.7f + radius) * 1.2f);
            // face the tangent of the circle, in its direction of travel, banking into the turn
            Vector3 dir = new Vector3(-Mathf.Sin(a), 0, Mathf.Cos(a)) * Mathf.Sign(speed);
            // The bank of 18 degrees follows the flight direction so it always leans into the
            // turn.
            transform.SetPositionAndRotation(pos, Quaternion.LookRotation(dir) * Quaternion.Euler(0f, 0f, -Mathf.Sign(speed) * 18f));
            flap += Time.deltaTime * 9f;
            // While the noise is under 0.4 the flap shrinks to 15%, which reads as gliding.
            float wingAngle = Mathf.Sin(flap) * 35f * (Mathf.PerlinNoise(flap * 0.1f, radius) > 0.4f ? 1f : 0.15f); // mostly soaring
            wingL.localRotation = Quaternion.Euler(0, 0, wingAngle);
            wingR.localRotation = Quaternion.Euler(0, 0, -wingAngle);
        }
    }
}

using UnityEngine;

namespace Realm
{
    // Sandstorms over the Dunes. Strength is global so combat can feel it.
    public class Weather : MonoBehaviour
    {
        /// <summary>
        /// Storm eases towards target × exposure, so it falls when the hero walks into shelter.
        /// </summary>
        public static float Storm { get; private set; }       // 0..1, read by combat
        /// <summary>
        /// From 1 when calm up to 2.6 in a full storm.
        /// </summary>
        public static float WindBoost => 1f + Storm * 1.6f;
        static bool summon;                                    // something calling a sandstorm in
        public static void Summon() => summon = true;

        float target;
        /// <summary>
        /// The first storm begins 150 s in.
        /// </summary>
        float timer = 150f;
        float baseDensity;
        Color baseFog, baseSky, baseEquator, baseGround;
        float baseSun = -1f;
        float castleLift, depth;
        Light sun;

        void Start()
        {
        }

        void Update()
        {
            var hero = Hero.Instance;
            if (hero == null || RealmGame.Current == RealmGame.State.ChooseClass) return;
            if (streaks == null && RealmSettings.Particles) streaks = FxParticles.SandstormStreaks(hero.transform);
            timer -= Time.deltaTime;
            // A summoned storm starts right away.
            if (summon) { summon = false; target = 0f; timer = 0f; }
            if (timer <= 0f)
            {
                // A storm lasts 45 to 75 s, then calm lasts 180 to 300 s. announced resets so each
                // storm is announced once.
                if (target < 0.5f) { target = 1f; timer = Random.Range(45f, 75f); announced = false; }
                else { target = 0f; timer = Random.Range(180f, 300f); }
            }
            // The toast waits until the storm is visible (0.15) and appears only while it is
            // rising.
            if (target > 0.5f && !announced && Storm > 0.15f)
            {
                announced = true;
                RealmGame.Toast("A sandstorm sweeps across the Dunes.", new Color(1f, 0.8f, 0.5f));
            }

            Vector3 pos = hero.transform.position;
            // Towns, dungeons and frontier regions are sheltered; the open Dunes take the full storm,
            // a safe zone only some of it.
            float exposure = Regions.InCastle(pos) || Regions.InPark(pos) || Regions.InCorniche(pos)
                || Regions.InTunnels(pos) || Regions.InAlAin(pos) || Regions.InHollowCave(pos)
                || Regions.InClassDungeons(pos) || Regions.InHouse(pos) || Regions.InTouristClub(pos)
                || (Frontier.At(pos) is Frontier.Region region && region.id != "empty") ? 0f
                : !hero.InSafeZone ? 1f : 0.35f;
            // At 0.08 per second, going from calm to full takes 12.5 s.
            Storm = Mathf.MoveTowards(Storm, target * exposure, Time.deltaTime * 0.08f);

            // The world's fog and light can change at any time, so re-read them from the live
            // settings rather than at Start.
            baseDensity = Lighting.FogDensity;
            baseFog = Lighting.FogColor;
            baseSky = Lighting.AmbientSky;
            baseEquator = Lighting.AmbientEquator;
            baseGround = Lighting.AmbientGround;
            baseSun = Lighting.SunIntensity;
            // A full storm makes the fog 3.6 times denser.
            RenderSettings.fogDensity = baseDensity * (1f + Storm * 2.6f);
            RenderSettings.fogColor = Color.Lerp(baseFog, new Color(0.42f, 0.30f, 0.18f), Storm * 0.85f);

            // Towns get a lift in ambient light; tunnels, caves and dungeons go dark.
            castleLift = Mathf.MoveTowards(castleLift, Regions.InCastle(pos) || Regions.InPark(pos) || Regions.InCorniche(pos) || Regions.InHouse(pos) ? 1f : 0f, Time.deltaTime * 2f);
            depth = Mathf.MoveTowards(depth, Regions.InTunnels(pos) || Regions.InHollowCave(pos)
                || Regions.InClassDungeons(pos) ? 1f : Regions.InTouristClub(pos) ? 0.82f : 0f, Time.deltaTime * 2f);
            // Full depth cuts ambient light to 20%.
            float lift = (1f + castleLift * Lighting.TownLift) * (1f - depth * 0.8f);
            RenderSettings.ambientSkyColor = baseSky * lift;
            // The equator band gets 1.45 times the town lift of sky and ground.
            RenderSettings.ambientEquatorColor = baseEquator * ((1f + castleLift * Lighting.TownLift * 1.45f) * (1f - depth * 0.8f));
            RenderSettings.ambientGroundColor = baseGround * lift;
            if (sun == null)
            {
                // Take the first directional light found as the sun.
                foreach (var l in Object.FindObjectsByType<Light>(FindObjectsSortMode.None))
                    if (l.type == LightType.Directional) { sun = l; break; }
            }
            // The sun drops to 10% deep underground.
            if (sun != null) sun.intensity = baseSun * (1f - depth * 0.9f);
            // The cameras keep their own colour, so give the deep a matching fog.
            RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, Regions.InTouristClub(pos)
                ? new Color(0.05f, 0.11f, 0.13f) : new Color(0.02f, 0.02f, 0.025f), depth);
            var mainCam = Camera.main;
            if (mainCam != null) mainCam.backgroundColor = RenderSettings.fogColor;

            if (streaks != null)
            {
                var em = streaks.emission;
                em.rateOverTime = Storm * 520f * RealmSettings.ParticleDensity;
            }
        }

        ParticleSystem streaks;
        bool announced;
    }
}

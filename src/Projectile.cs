/*
 * Fire builds a glowing sphere with a trail and a light, then sets up its Projectile, including
 * the static NextSplash flag as it stands at that moment. Each frame Update steers toward a living
 * homing target, moves the shot level along XZ and tests every living enemy for contact. A hit, or
 * reaching maxDistance, destroys the object, and an explosive shot damages everything in its blast
 * instead of only the enemy struck.
 */
using UnityEngine;

namespace Realm
{
    public class Projectile : MonoBehaviour
    {
        public float speed = 22f;
        public float damage = 10f;
        public float maxDistance = 16f;
        public float hitRadius = 0.7f;
        public float explodeRadius;          // >0 blows up on impact (bombs, heavy fire)
        public bool crit;
        public Color color = Color.white;
        public Enemy homingTarget;           // seeking shot (missile): curves toward it, locked on

        Vector3 dir;
        float travelled;

        /// <summary>One-shot primitive projectile fired along an XZ direction.</summary>
        public static Projectile Fire(Vector3 from, Vector3 dir, Color color, float damage, bool crit, float range,
            float size = 0.35f, float explodeRadius = 0f, Enemy homing = null)
        {
            var go = Mats.Prim(PrimitiveType.Sphere, null, from, Vector3.one * size, color, 2.5f);
            go.name = "Projectile";
            var p = go.AddComponent<Projectile>();
            dir.y = 0f;
            // A zero-length direction falls back to +Z so the shot still moves; the flattened
            // vector keeps flight level.
            p.dir = dir.sqrMagnitude > 0.001f ? dir.normalized : Vector3.forward;
            p.color = color;
            p.damage = damage;
            p.crit = crit;
            p.maxDistance = range;
            p.explodeRadius = explodeRadius;
            p.homingTarget = homing;
            // The flag is captured when the shot is fired, so changing NextSplash later leaves
            // shots already in flight unchanged.
            p.splash = NextSplash;

            var trail = go.AddComponent<TrailRenderer>();
            trail.time = 0.22f;
            trail.startWidth = size * 0.9f;
            trail.endWidth = 0f;
            trail.sharedMaterial = FxParticles.TrailMaterial;
            trail.startColor = new Color(color.r, color.g, color.b, 0.9f);
            trail.endColor = new Color(color.r, color.g, color.b, 0f);
            trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            var light = go.AddComponent<Light>();
            light.color = color;
            light.range = 4f;
            light.intensity = 1.5f;
            return p;
        }

        void Update()
        {
            if (homingTarget != null && !homingTarget.Health.Dead)
            {
                var to = homingTarget.transform.position - transform.position;
                to.y = 0f;
                // The Slerp fraction is 8 × deltaTime, about 0.13 of the remaining turn per frame
                // at 60 fps. Renormalising keeps each step exactly speed × deltaTime long. A dead
                // or missing target leaves the last heading.
                dir = Vector3.Slerp(dir, to.normalized, Time.deltaTime * 8f).normalized;
            }
            float step = speed * Time.deltaTime;
            transform.position += dir * step;
            travelled += step;

            foreach (var e in Enemy.All)
            {
                if (e.Health.Dead) continue;
                var d = e.transform.position - transform.position;
                d.y = 0f;
                // Distance is measured on XZ only, and contact means within hitRadius plus the
                // enemy's own radius. The first match in list order is hit, and returning skips
                // the range check once the object is destroyed.
                if (d.magnitude < hitRadius + e.Radius) { Hit(e); return; }
            }
            if (travelled >= maxDistance)
            {
                // An explosive shot that runs out of range still bursts where it stops.
                if (explodeRadius > 0f) Explode();
                Destroy(gameObject);
            }
        }

        // While the owner's splash effect is up, every shot also splashes on impact. Fire() copies the
        // flag into the projectile it creates.
        public static bool NextSplash;
        bool splash;

        void Hit(Enemy e)
        {
            // Splash is applied on top of the normal hit, not instead of it.
            if (splash && Hero.Instance != null) Hero.Instance.Splash(e, damage);
            if (explodeRadius > 0f)
            {
                // The blast replaces the direct hit, so the struck enemy takes damage only if
                // Enemy.InRadius returns it.
                Explode();
            }
            else
            {
                e.TakeHit(damage, crit);
                Fx.Pulse(transform.position, color, 0.2f, 0.8f, 0.2f, PrimitiveType.Sphere);
            }
            Destroy(gameObject);
        }

        void Explode()
        {
            RealmAudio.Play(Sfx.Explosion, transform.position, 0.8f, 0.05f);
            Fx.Pulse(transform.position, color, 0.5f, explodeRadius, 0.35f, PrimitiveType.Sphere, height: -1f);
            // Everything in the blast takes the hit.
            foreach (var e in Enemy.InRadius(transform.position, explodeRadius))
                e.TakeHit(damage, crit);
        }
    }
}

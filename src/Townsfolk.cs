/*
 * Spawns and drives ambient wandering people. Create gives each one a CharacterController body and
 * a built model placed around a home point, and Update then alternates between idling for a random
 * pause and walking toward a target chosen by PickTarget. Walking halts while the hero is within
 * 1.6 units, and a periodic progress check picks a new target when the walker is blocked.
 */
using UnityEngine;

namespace Realm
{
    /// <summary>Ambient wandering people around the safe town — keeps the city alive without dialogue. Pure flavour.</summary>
    public class Townsfolk : MonoBehaviour
    {
        /// <summary>
        /// Assigned only by Create, and Update needs both of them.
        /// </summary>
        CharacterController cc; ModelAnimator anim;
        /// <summary>
        /// wait is the seconds of idling left, stuck is the walking time since the last progress
        /// check, and lastPos is the position recorded at that check.
        /// </summary>
        Vector3 target, lastPos; float wait, roam = 11.5f, stuck;
        /// <summary>
        /// Vector3.zero marks the town square, which has its own target exclusions.
        /// </summary>
        Vector3 home;

        /// <summary>Spawn an NPC who wanders around the town square.</summary>
        public static void Create(Transform parent, string artKey, int index)
            => Create(parent, artKey, index, Vector3.zero, 11.5f);
        public static void Create(Transform parent, string artKey, int index, Vector3 home, float roam)
        {
            var go = new GameObject("Townsfolk"); go.transform.SetParent(parent, false);
            // Spawn angle is index*61+20 degrees; with roam 11.5, index 2 gives 142 degrees at
            // distance min(9, 6.9+8) = 9.
            float a = index * 61f + 20f;
            go.transform.position = home + Quaternion.Euler(0, a, 0) * Vector3.forward * Mathf.Min(9f, roam * 0.6f + index % 3 * 4f);
            var cc = go.AddComponent<CharacterController>(); cc.height = 2f; cc.radius = 0.35f; cc.center = new Vector3(0, 1f, 0);

            Transform body = new GameObject("Body").transform; body.SetParent(go.transform, false);
            var anim = RealmArt.Build(artKey, body, 1f);
            // If the model fails to build, the object is destroyed before any Townsfolk is
            // attached, so nothing spawns.
            if (anim == null) { Destroy(go); return; }

            var tf = go.AddComponent<Townsfolk>(); tf.cc = cc; tf.anim = anim;
            // target starts at the spawn point, so a zero initial wait still counts as arrival and
            // begins a normal 2–7 s pause.
            tf.wait = Random.Range(0f, 4f); tf.target = go.transform.position;
            tf.home = home; tf.roam = roam;
        }
        Vector3 PickTarget()
        {
            // Takes up to 12 random samples within roam of home, then falls back to a point 16
            // units along -z from home.
            for (int i = 0; i < 12; i++)
            {
                Vector2 c = Random.insideUnitCircle * roam;
                Vector3 t = home + new Vector3(c.x, 0, c.y);
                if (home == Vector3.zero)
                {
                    if ((t - WorldLife.FountainPos).magnitude < 4.5f) continue;
                    if ((t - RealmGame.MerchantPoint).magnitude < 3f) continue;
                    if ((t - MenuStage.PedestalPos).magnitude < 4.5f) continue;
                }
                else if (Regions.InCastle(home) && (t - home).magnitude < 12f) continue;
                return t;
            }
            return home + Vector3.back * 16f;
        }
        void Update()
        {
            // Stop if the player walks up close — the world should feel alive AROUND you,
            // not as though people are charging straight through your body.
            var hero = Hero.Instance;
            Vector3 toTarget = target - transform.position; toTarget.y = 0;
            bool playerNear = hero != null && (hero.transform.position - transform.position).magnitude < 1.6f;

            // wait keeps falling while the hero is near; if it passes zero then, no new target is
            // picked and the walker resumes its old target once the hero leaves.
            if (wait > 0f || playerNear)
            {
                wait -= Time.deltaTime;
                anim.Loop("idle", 1f);
                if (wait <= 0f && !playerNear) { target = PickTarget(); stuck = 0f; }
                return;
            }
            if (toTarget.magnitude < 0.6f) { wait = Random.Range(2f, 7f); return; }

            Vector3 d = toTarget.normalized;
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(d), Time.deltaTime * 5f);
            // Speed is 1.6 units per second, with the heading turned gradually toward the target.
            cc.Move(d * 1.6f * Time.deltaTime);
            // Move applies no gravity here, so height is pinned to zero.
            var p = transform.position; p.y = 0f; transform.position = p;   // stay on the ground
            anim.Loop("move", 0.85f);

            stuck += Time.deltaTime;
            // At 1.6 units/s, a 1.5 s check expects about 2.4 units of travel; under 0.5 counts as
            // blocked. The first check compares against the origin.
            if (stuck > 1.5f)
            {
                if ((transform.position - lastPos).magnitude < 0.5f) target = PickTarget();
                lastPos = transform.position; stuck = 0f;
            }
        }
    }
}

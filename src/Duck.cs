/*
 * Builds a small duck from primitive shapes and moves it each frame around a circle on the pond,
 * bobbing slightly and turning to face along its path. Create has to set it up, because it fills
 * in the centre, radius, start angle, speed and bob phase that Update reads.
 */
using UnityEngine;

namespace Realm
{
    /// <summary>One bird in the duck pond: a little body, a head with a beak and a tail. They drift
    /// in a circle so the pond reads as alive without any animation rig.</summary>
    public class Duck : MonoBehaviour
    {
        Vector3 center; float radius, angle, speed, phase;
        public static void Create(Transform parent, Vector3 center, float radius, int index)
        {
            var go = new GameObject("Duck"); go.transform.SetParent(parent, false);
            var d = go.AddComponent<Duck>();
            d.center = center; d.radius = radius; d.angle = index * 60f;
            // Starting angles are spaced 60 degrees apart by index, and the direction alternates:
            // even indices circle one way at 6 to 12 degrees per second and odd ones the other
            // way. For example, index 1 starts at 60 degrees and moves backwards.
            d.speed = Random.Range(6f, 12f) * (index % 2 == 0 ? 1 : -1); d.phase = index;
            // Every third duck (index 0, 3, 6 and so on) is brown with a green head, and the rest
            // are pale all over.
            var plumage = index % 3 == 0 ? new Color(0.45f, 0.36f, 0.25f) : new Color(0.95f, 0.94f, 0.9f);
            Mats.Prim(PrimitiveType.Sphere, go.transform, new Vector3(0, 0.18f, 0), new Vector3(0.5f, 0.32f, 0.7f), plumage);
            Mats.Prim(PrimitiveType.Sphere, go.transform, new Vector3(0, 0.48f, 0.28f), Vector3.one * 0.26f,
                index % 3 == 0 ? new Color(0.15f, 0.4f, 0.2f) : plumage);       // head
            Mats.Prim(PrimitiveType.Cube, go.transform, new Vector3(0, 0.45f, 0.45f), new Vector3(0.12f, 0.06f, 0.16f),
                new Color(1f, 0.6f, 0.1f));                                       // beak
            Mats.Prim(PrimitiveType.Sphere, go.transform, new Vector3(0, 0.26f, -0.36f), new Vector3(0.2f, 0.14f, 0.2f), plumage); // tail
        }
        void Update()
        {
            angle += speed * Time.deltaTime;
            float a = angle * Mathf.Deg2Rad;
            Vector3 pos = center + new Vector3(Mathf.Sin(a) * radius, 0.02f + Mathf.Sin(Time.time * 2f + phase) * 0.03f, Mathf.Cos(a) * radius);
            // The derivative of (sin a, cos a) is (cos a, -sin a), which is the tangent of the
            // circle. Multiplying by the sign of speed makes a duck circling backwards face the
            // way it swims.
            Vector3 fwd = new Vector3(Mathf.Cos(a), 0, -Mathf.Sin(a)) * Mathf.Sign(speed);
            transform.SetPositionAndRotation(pos, Quaternion.LookRotation(fwd));
        }
    }
}

using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Beats a falcon's wings.  Each wing hangs on a pivot at the shoulder, and the
    /// pivot does the beating; the body tips with the beat and the head looks around.
    /// </summary>
    public class FalconRig : MonoBehaviour
    {
        public bool moving;
        public readonly System.Collections.Generic.List<Transform> wings = new System.Collections.Generic.List<Transform>();
        public Transform head, body;
        float beat;
        float glide;

        void LateUpdate()
        {
            // Ease between resting and flying.
            float rate = Time.deltaTime;
            // Takes about 0.67 s to ease fully between rest and flight.
            glide = Mathf.MoveTowards(glide, moving ? 1f : 0f, rate * 1.5f);
            // Beat faster in flight than at rest
            beat += rate * Mathf.Lerp(2.2f, 5.2f, glide);
            float s = Mathf.Sin(beat);
            float flap = moving
                ? Mathf.SmoothStep(0f, 1f, Mathf.PingPong(Time.time * 0.25f, 1f))   // ease in and out
                : 0.6f;
            // Strongest beat at flap 0, weakest at 1; at rest flap is fixed at 0.6.
            float amp = s * Mathf.Lerp(32f, 8f, flap);
            for (int i = 0; i < wings.Count; i++)
            {
                // Wing 0 is taken as the left one; any wing after it is mirrored as a right wing.
                float side = i == 0 ? -1f : 1f;
                wings[i].localRotation = Quaternion.Euler(0f, side * (moving ? 6f : -4f), side * (amp + 6f));
            }

            // The body tips with the wing beat and sways slowly from side to side.
            if (body != null)
            {
                // The tip fades away as flap approaches 1.
                body.localRotation = Quaternion.Euler(-s * 2f * (1f - flap), 0f, Mathf.Sin(Time.time * 0.7f) * 3f);
            }
            if (head != null)
            {
                // Looking around
                head.localRotation = Quaternion.Euler(
                    Mathf.Sin(Time.time * 0.9f) * 4f,
                    Mathf.Sin(Time.time * 0.45f) * 14f, 0f);
            }
        }
    }
}

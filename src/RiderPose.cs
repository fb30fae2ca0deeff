using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Poses a hero's leg bones into a seated bend while mounted. Remote heroes follow their own riding flag instead of the
    /// local mount state.
    /// </summary>
    public class RiderPose : MonoBehaviour
    {
        /// <summary>
        /// Bones come from BoneAlias.Real, so the rotations land on whatever transform it maps each
        /// named bone to.
        /// </summary>
        Transform hips, upL, upR, lowL, lowR;
        float blend;
        public bool remote, riding;

        // Height of the hips above the body's origin, measured once and clamped; 0.7 when no hips bone was found.
        float hipHeight = -1;
        /// <summary>
        /// Measured once, on first read, and clamped to 0.3 to 1.4; later calls return the cached
        /// value even if the pose changes.
        /// </summary>
        public float HipHeight => hipHeight < 0 ? hipHeight = hips != null ? Mathf.Clamp(hips.position.y - transform.position.y, 0.3f, 1.4f) : 0.7f : hipHeight;

        public static RiderPose For(Hero hero)
        {
            var p = hero.GetComponent<RiderPose>();
            if (p == null) p = hero.gameObject.AddComponent<RiderPose>();
            p.Find(); return p;
        }
        void Awake() => Find();
        void Find()
        {
            // Guarded so For and Awake can both call it without scanning twice, though a missing
            // hips bone means every call rescans.
            if (hips != null) return;
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                var b = BoneAlias.Real(t);
                switch (t.name) { case "Hips": hips = b; break; case "UpperLeg.L": upL = b; break; case "UpperLeg.R": upR = b; break; case "LowerLeg.L": lowL = b; break; case "LowerLeg.R": lowR = b; break; }
            }
        }

        // Runs after the game's own animation, which would otherwise pull the legs right back.
        void LateUpdate()
        {
            // Eases in or out over 0.2 seconds, at 5 per second, so mounting never snaps the legs.
            blend = Mathf.MoveTowards(blend, (remote ? riding : Mounts.Riding) ? 1 : 0, Time.deltaTime * 5);
            // Both upper legs are required; a missing lower leg only skips the knee bend.
            if (blend <= 0 || upL == null || upR == null) return;
            var right = transform.right; var fwd = transform.forward;
            Leg(upL, lowL, -1, right, fwd);
            Leg(upR, lowR, 1, right, fwd);
        }
        void Leg(Transform upper, Transform lower, float side, Vector3 right, Vector3 fwd)
        {
            // The bend is applied on top of the animated rotation each frame, so at full blend the
            // thigh lifts 72 degrees forward and splays 28 degrees outward, mirrored by side.
            upper.rotation = Quaternion.AngleAxis(-72 * blend, right) * Quaternion.AngleAxis(side * 28 * blend, fwd) * upper.rotation;
            if (lower != null) lower.rotation = Quaternion.AngleAxis(78 * blend, right) * lower.rotation;
        }
    }
}

/*
 * Animates a character's visual model from how its owner moves: a forward lean that grows with
 * horizontal speed, a sideways bank that follows turn rate, a short scale pulse after damage, and
 * slow breathing while nearly still. Attach must run first, since it captures the model's rest
 * scale and rotation and the starting position and yaw. Each LateUpdate then derives speed and yaw
 * rate from per-frame differences and layers its offsets onto that rest pose, so the model never
 * drifts from it.
 */
using UnityEngine;

namespace Realm
{
    // Life in the visual rig: lean into movement, bank through turns, pulse on damage, idle breathing when still.
    public class CharacterLife : MonoBehaviour
    {
        public Transform body;
        public float leanMax = 9f;
        public float bankMax = 7f;

        Vector3 lastPos, baseScale = Vector3.one;
        Quaternion baseRot = Quaternion.identity;
        float lastYaw, lean, bank, squash, phase;

        public static CharacterLife Attach(GameObject owner, Transform model, float leanMax = 9f)
        {
            var self = owner.GetComponent<CharacterLife>();
            if (self == null) self = owner.AddComponent<CharacterLife>();
            self.body = model;
            self.baseScale = model.localScale;
            self.baseRot = model.localRotation;
            self.leanMax = leanMax;
            self.lastPos = owner.transform.position;
            self.lastYaw = owner.transform.eulerAngles.y;
            self.phase = Random.value * 10f;
            return self;
        }

        void Start()
        {
            var health = GetComponent<Health>();
            if (health != null) health.Damaged += _ => squash = 1f;
        }

        void LateUpdate()
        {
            if (body == null) return;
            // The floor keeps the speed and yaw-rate divisions finite when deltaTime is zero, such
            // as while paused.
            float dt = Mathf.Max(Time.deltaTime, 0.0001f);

            float speed = new Vector2(transform.position.x - lastPos.x,
                                      transform.position.z - lastPos.z).magnitude / dt;
            lastPos = transform.position;

            float yaw = transform.eulerAngles.y;
            float yawRate = Mathf.DeltaAngle(lastYaw, yaw) / dt;
            lastYaw = yaw;

            // Frame-rate independent smoothing.
            lean = Mathf.Lerp(lean, Mathf.Clamp01(speed / 7f) * leanMax, 1f - Mathf.Exp(-8f * dt));
            // Turning with increasing yaw banks toward negative roll; at 0.02 per degree, a 350
            // degree per second turn reaches the 7 degree cap.
            bank = Mathf.Lerp(bank, Mathf.Clamp(-yawRate * 0.02f, -bankMax, bankMax), 1f - Mathf.Exp(-6f * dt));
            body.localRotation = Quaternion.Euler(lean, 0f, bank) * baseRot;

            squash = Mathf.MoveTowards(squash, 0f, dt * 5f);
            float idle = speed < 0.5f ? Mathf.Sin((Time.time + phase) * 2.2f) * 0.012f : 0f;
            // squash falls from 1 to 0 at 5 per second, so the pulse lasts 0.2 s; sin(squash·π) is
            // zero at both ends and peaks at 0.08 halfway, flattening height by that much while
            // widening x and z by 0.6 of it.
            float hit = Mathf.Sin(squash * Mathf.PI) * 0.08f;
            body.localScale = new Vector3(
                baseScale.x * (1f + hit * 0.6f - idle * 0.3f),
                baseScale.y * (1f - hit + idle),
                baseScale.z * (1f + hit * 0.6f - idle * 0.3f));
        }
    }
}

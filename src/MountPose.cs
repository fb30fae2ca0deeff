using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Stretches the neck and nods the head of a mount's model, so it carries its
    /// head the way a riding animal does.
    /// </summary>
    public class MountPose : MonoBehaviour
    {
        Transform head;
        Vector3 rest;
        float stretch, nod;
        public void Setup(Transform model, float neckStretch, float headNod)
        {
            foreach (var t in model.GetComponentsInChildren<Transform>(true))
                if (t.name == "Head") { head = t; break; }
            if (head != null) rest = head.localPosition;
            stretch = neckStretch; nod = headNod;
        }

        void LateUpdate()
        {
            // LateUpdate so this wins over the Animator's own pose for the frame.
            if (head == null) return;
            // Scales from the pose captured at Setup, so the stretch doesn't pile up frame after
            // frame.
            head.localPosition = rest * stretch;
            // Multiplies onto whatever rotation is already there, so the nod depends on something
            // resetting it every frame.
            head.localRotation = head.localRotation * Quaternion.Euler(nod, 0f, 0f);
        }
    }
}

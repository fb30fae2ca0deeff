using UnityEngine;

namespace Realm
{
    /// <summary>Simulates water motion by scrolling the texture and normal-map offsets. Attach to
    /// anything rippled.</summary>
    public class WaterRipple : MonoBehaviour
    {
        Material mat;
        /// <summary>
        /// The material is only cached once, at start, so the renderer must already be attached
        /// when Start runs; without one, Update does nothing.
        /// </summary>
        void Start() { var r = GetComponent<Renderer>(); if (r != null) mat = r.material; }
        void Update()
        {
            if (mat == null) return;
            // Two layers scrolled at different rates and angles give a moving swell without
            // any per-vertex maths on the GPU.
            float t = Time.time;
            mat.mainTextureOffset = new Vector2(t * 0.012f, t * 0.008f);
            if (mat.HasProperty("_BumpMap")) mat.SetTextureOffset("_BumpMap", new Vector2(-t * 0.010f, t * 0.015f));
        }
    }
}

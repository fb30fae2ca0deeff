/*
 * Sways the object each frame by overwriting its local rotation with sine waves.
 */
using UnityEngine;

namespace Realm
{
    public class FlagWave : MonoBehaviour
    {
        void Update()
        {
            // Yaw swings between 3 and 27 degrees and roll within ±1.5 degrees, at different
            // speeds.
            transform.localRotation = Quaternion.Euler(0, Mathf.Sin(Time.time * 1.3f) * 12f + 15f, Mathf.Sin(Time.time * 2.1f) * 1.5f);
        }
    }
}

using System.Collections;
using UnityEngine;

namespace Realm
{
    public class RealmShots : MonoBehaviour
    {
        static readonly Vector3[] Spots =
        {
            new Vector3(-55, 0,  -70),
            new Vector3( 70, 0,  20),
            new Vector3(-40, 0,  30),
            new Vector3(  0, 0,  -5),
            new Vector3( 30, 0,  -45),
        };

        /// <summary>
        /// Saves are pointed at a temp cache folder before any Start runs, so capture runs write
        /// there instead of the normal save folder.
        /// </summary>
        void Awake() => RealmSave.Folder = System.IO.Path.Combine(Application.temporaryCachePath, "shot-saves");

        System.Collections.IEnumerator Start()
        {
            // Waits one frame so the game and the main camera are set up by their own Start
            // before the hero is made.
            yield return null;
            RealmGame.Instance.StartGame(ClassDef.All[0]);

            // Keep the hero alive for the whole walk.
            StartCoroutine(KeepAlive(Hero.Instance));

            for (int i = 0; i < 5; i++)
            {
                yield return Snap(Spots[i]);
            }
        }

        /// <summary>
        /// Heals every frame until the hero is destroyed; a dead hero is not healed.
        /// </summary>
        static IEnumerator KeepAlive(Hero h)
        {
            while (h != null)
            {
                if (!h.Health.Dead)
                    h.Health.Heal(99999f, false);
                yield return null;
            }
        }

        IEnumerator Snap(Vector3 p)
        {
            Hero.Instance.Teleport(p);
            IsoCamera cam = Camera.main != null ? Camera.main.GetComponent<IsoCamera>() : null;
            if (cam != null)
                cam.SnapTo(p);
            // Leaves 1.5 seconds per spot before notices are cleared.
            yield return new WaitForSeconds(1.5f);
            RealmGame.Toasts.Clear();
        }
    }
}

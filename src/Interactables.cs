using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    // ---------------------------------------------------------------------
    // The interaction manager — single exchange point between the hero
    // and everything he can press [E] on. Each interactable registers at
    // Enable, and the hero polls the nearest.
    // ---------------------------------------------------------------------
    public static class Interactables
    {
        public static readonly List<IInteractable> All = new List<IInteractable>();

        public const float Range = 3.4f;

        public static IInteractable Nearest(Vector3 from, float range = Range)
        {
            IInteractable best = null;
            // Starting the best distance at the range means nothing beyond the range is returned.
            // An empty list, or a list with no target in range, returns null.
            float bestD = range;
            foreach (IInteractable i in All)
            {
                // The cast catches Unity objects that have been destroyed but are still listed.
                // Their Unity null check is true, while the plain C# reference is not null.
                if (i == null || (i as UnityEngine.Object) == null) continue;
                Vector3 d = i.Position - from;
                // Distance is measured flat, so a target above or below the hero is judged by
                // ground distance only.
                d.y = 0f;
                if (d.magnitude < bestD)
                {
                    bestD = d.magnitude;
                    best = i;
                }
            }
            return best;
        }
    }
}

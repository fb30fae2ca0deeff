using UnityEngine;
namespace Realm
{
    /// <summary>Static props for loot on the ground.</summary>
    public static class LootDropProps
    {
        /// <summary>Gold is a handful of flat coins.</summary>
        public static void GoldPile(Transform parent, Vector3 p)
        {
            var gold = new Color(1f, 0.8f, 0.3f);
            // Six coins stacked 0.04 apart, each jittered within ±0.4 so the pile looks scattered.
            for (int i = 0; i < 6; i++)
                Mats.Prim(PrimitiveType.Cylinder, parent,
                    p + new Vector3(Random.Range(-0.4f, 0.4f), 0.05f + i * 0.04f, Random.Range(-0.4f, 0.4f)),
                    new Vector3(0.3f, 0.02f, 0.3f), gold, 0.6f, false);
        }
    }
}

using UnityEngine;

namespace Realm
{
    /// <summary>
    /// A stable: a timber frame, a red roof, a hay bale, a stack of saddles, and a
    /// horse tied up in it, already tacked up.
    /// </summary>
    public static class Stable
    {
        public static void Build(Transform parent, Vector3 pos, float yaw, string keeperName)
        {
            Transform root = new GameObject("Stable").transform;
            root.SetParent(parent, false);
            // Every part below uses local coordinates, so yaw turns the whole stable together.
            root.SetPositionAndRotation(pos, Quaternion.Euler(0f, yaw, 0f));

            Color wood = new Color(0.42f, 0.28f, 0.16f);
            Color gold = new Color(0.90f, 0.75f, 0.35f);
            Color blue = new Color(0.30f, 0.60f, 0.75f);

            // Posts and a roof
            for (int i = 0; i < 4; i++)
                Mats.Prim(PrimitiveType.Cube, root, new Vector3(-3f + i * 2f, 0.6f, 2f),
                          new Vector3(0.18f, 1.2f, 0.18f), wood);
            // Tie rail across the tops of the four front posts, which stand at x = -3, -1, 1 and
            // 3.
            Mats.Prim(PrimitiveType.Cube, root, new Vector3(0f, 1.1f, 2f), new Vector3(6.4f, 0.12f, 0.12f), wood);
            Mats.Prim(PrimitiveType.Cube, root, new Vector3(0f, 2.8f, 2.6f), new Vector3(7.4f, 0.2f, 3f), new Color(0.55f, 0.15f, 0.12f));
            // Rear posts reach the roof slab at 2.8; the front posts only reach the rail.
            foreach (float x in new[] { -3.6f, 3.6f })
                Mats.Prim(PrimitiveType.Cube, root, new Vector3(x, 1.4f, 3.8f), new Vector3(0.2f, 2.8f, 0.2f), wood);

            // A hay bale and a stack of saddles
            Mats.Prim(PrimitiveType.Cube, root, new Vector3(-2.2f, 0.45f, 3.3f), new Vector3(1.4f, 0.9f, 1f), gold);
            Mats.Prim(PrimitiveType.Cube, root, new Vector3(2.2f, 0.3f, 3.3f), new Vector3(1.8f, 0.6f, 0.7f), wood, 0f, true);
            Mats.Prim(PrimitiveType.Cube, root, new Vector3(2.2f, 0.55f, 3.3f), new Vector3(1.6f, 0.05f, 0.5f), blue, 0.3f);

            // The tied horse - an actual horse, in the stable
            Transform tied = new GameObject("Tied Horse").transform;
            tied.SetParent(root, false);
            tied.localPosition = new Vector3(0.4f, 0f, 3.1f);
            // Turned side-on, facing along the stable.
            tied.localRotation = Quaternion.Euler(0f, 90f, 0f);
            ModelAnimator horse;
            FalconRig _r;
            // Shares the ridden horse's model and saddle; the falcon rig output is never used
            // here.
            Mounts.Build(Mounts.Get("horse"), tied, out horse, out _r);
            if (horse != null) horse.Loop("idle", 1f);

            // Placed as a world point with yaw + 180, so the keeper faces out of the open front.
            TownNpc.Spawn(root, "TownRanger", root.TransformPoint(new Vector3(-1.5f, 0f, 0.3f)), yaw + 180f,
                          keeperName, "Stablemaster", NpcRole.Stable, null, null);
        }
    }
}

/*
 * Builds the training field as a tree under one root, with every world position given relative to
 * o, the alAin point plus Offset. It lays out a gate, a sand floor, crafting workstations, a
 * raised walkway, free-running obstacles and market stalls, then adds a warm point light. Holder
 * parents each obstacle or stall to the static root, so Build must set root before Obstacle or
 * Holder run. Each holder carries a GatherNode: obstacles yield Freerunning marks and stalls yield
 * Sleight trinkets. Sculpted props are tried first, and primitive geometry is built when a prop
 * call returns null.
 */
using UnityEngine;

namespace Realm
{
    // A training field placed at a fixed offset from the town: crafting
    // stations, free-running obstacles and market stalls for practising
    // sleight of hand.
    public static class TrainingGrounds
    {
        /// <summary>
        /// The field sits 80 units along -z from the alAin point passed to Build.
        /// </summary>
        public static readonly Vector3 Offset = new Vector3(0, 0, -80);
        /// <summary>
        /// Build assigns this and Holder reads it, so calling Build again sends every later holder
        /// to the newest root.
        /// </summary>
        static Transform root;
        static readonly Color Mud = new Color(0.78f, 0.62f, 0.44f);
        static readonly Color Wood = new Color(0.45f, 0.31f, 0.19f);
        static readonly Color Sand = new Color(0.86f, 0.74f, 0.52f);

        public static void Build(Transform parent, Vector3 alAin)
        {
            root = new GameObject("Training Grounds").transform;
            root.SetParent(parent, false);
            // With alAin at the origin, o is (0,0,-80) and the gate line at local z 20 lands at
            // world z -60.
            Vector3 o = alAin + Offset;
            // Gate posts, lintel and plaque, with a signpost and banner.
            foreach (float x in new float[] { -5f, 5f })
                Mats.Prim(PrimitiveType.Cube, root, o + new Vector3(x, 2f, 20f),
                    new Vector3(1.2f, 4f, 1.2f), Mud, 0, true);
            // The lintel is 11.4 wide so it spans both posts: they sit at x ±5 and are 1.2 wide,
            // giving outer edges at ±5.6.
            Mats.Prim(PrimitiveType.Cube, root, o + new Vector3(0, 4.3f, 20f),
                new Vector3(11.4f, 0.7f, 1.3f), Mud * 0.92f, 0, false);
            // z 20.68 puts the plaque just past the lintel's front face at 20.65 (half of the 1.3
            // depth), so the two do not overlap.
            Mats.Prim(PrimitiveType.Cube, root, o + new Vector3(0, 4.3f, 20.68f),
                new Vector3(8f, 0.35f, 0.04f), new Color(0.83f, 0.65f, 0.29f), 0.4f, false);
            RealmArt.Prop("SStreetSignpost", root, o + new Vector3(7.5f, 0, 21.5f), 200f);
            foreach (float f in new float[] { -7.5f })
                RealmArt.Prop("SStreetBanner", root, o + new Vector3(f, 0, 21.5f), 180f);
            // A flattened cylinder scaled 58 by 40 gives an oval sand floor raised 0.02 above o.
            Mats.Prim(PrimitiveType.Cylinder, root, o + new Vector3(0, 0.02f, 0),
                new Vector3(58f, 0.02f, 40f), Sand * 0.95f, 0, false);
            // Station row.
            Workstation.Create(root, o + new Vector3(-20, 0, 10), 90, StationKind.Brazier);
            Workstation.Create(root, o + new Vector3(-20, 0, 4), 90, StationKind.Brazier);
            // Incense burners beside the braziers.
            foreach (float f in new float[] { 13f, 1f })
                RealmArt.Prop("STrainMabkhara", root,
                    o + new Vector3(-17.5f, 0, f), 90f);
            Workstation.Create(root, o + new Vector3(-20, 0, -4), 90, StationKind.Loom);
            Workstation.Create(root, o + new Vector3(-20, 0, -12), 90, StationKind.Bowyer);
            // Raised walkway on posts behind the stations.
            Mats.Prim(PrimitiveType.Cube, root, o + new Vector3(-22.5f, 2.6f, -1), new Vector3(3.2f, 0.15f, 28f), Wood, 0, false);
            foreach (float f in new float[] { -13.5f, -1f, 11.5f })
                Mats.Prim(PrimitiveType.Cube, root, o + new Vector3(-21, 1.3f, f), new Vector3(0.18f, 2.6f, 0.18f), Wood, 0, false);
            // Obstacles: each is a free-running gather node that yields its
            // mark, 8 charges refilling every 8s.
            Obstacle(o + new Vector3(-4, 0, 10), "Mud-brick wall", "mark_wall", "STrainWall", t =>
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(0, 0.8f, 1.6f), new Vector3(4f, 1.6f, 0.6f), Mud, 0, false));
            Obstacle(o + new Vector3(4, 0, 5), "Palm-trunk beam", "mark_beam", null, t =>
            {
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(0, 1f, 1.6f), new Vector3(6f, 0.22f, 0.3f), Wood, 0, false);
                foreach (float f in new float[] { -2.8f, 2.8f })
                    Mats.Prim(PrimitiveType.Cube, t, new Vector3(f, 0.5f, 1.6f), new Vector3(0.3f, 1f, 0.3f), Wood * 0.8f, 0, false);
            });
            // The two blocks sit at x ±1.8 and are 2.2 wide, so their inner edges at ±0.7 leave a
            // 1.4-unit gap to jump. The extra block raises the right side.
            Obstacle(o + new Vector3(11f, 0, -1), "Rooftop gap", "mark_roof", null, t =>
            {
                foreach (float f in new float[] { -1.8f, 1.8f })
                    Mats.Prim(PrimitiveType.Cube, t, new Vector3(f, 1.6f, 1.8f), new Vector3(2.2f, 3.2f, 2.2f), Mud * (f < 0 ? 1f : 0.93f), 0, false);
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(1.8f, 3.9f, 1.8f), new Vector3(1.2f, 1.4f, 1.2f), Mud * 0.88f, 0, false);
            });
            Obstacle(o + new Vector3(16f, 0, -8), "Watchtower", "mark_minaret", "STrainTower", t =>
            {
                Mats.Prim(PrimitiveType.Cylinder, t, new Vector3(0, 3f, 2f), new Vector3(2f, 3f, 2f), Mud, 0, false);
                Mats.Prim(PrimitiveType.Cylinder, t, new Vector3(1.05f, 3f, 1.4f), new Vector3(0.06f, 3f, 0.06f), new Color(0.7f, 0.6f, 0.4f), 0, false);
            });
            // The jump platform stands 2.2 high, with a thin sand disc under it as the landing
            // spot.
            Obstacle(o + new Vector3(20f, 0, -15), "Falcon leap", "mark_falcon", null, t =>
            {
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(0, 2.2f, 2.4f), new Vector3(1.6f, 0.2f, 3f), Wood, 0, false);
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(0, 1.1f, 3.6f), new Vector3(0.2f, 2.2f, 0.2f), Wood, 0, false);
                Mats.Prim(PrimitiveType.Cylinder, t, new Vector3(0, 0.05f, -0.4f), new Vector3(4f, 0.05f, 4f), Sand * 1.08f, 0, false);
            });
            // Market stalls along the south edge: each is a sleight-of-hand
            // gather node yielding its own trinket.
            string[][] stalls = new string[][] {
                new string[] { "Spice stall", "spicepouch" },
                new string[] { "Coin changer", "silvercoin" },
                new string[] { "Perfume stall", "perfumevial" },
                new string[] { "Gold souq table", "goldbangle" },
                new string[] { "Sultan's agent", "sultanseal" } };
            // Stalls sit 7 apart along z -17, from x -14 for i=0 to x 14 for i=4. Each row gives a
            // label and the item id it yields.
            for (int i = 0; i < stalls.Length; i++)
            {
                Vector3 p = o + new Vector3(-14f + i * 7f, 0, -17f);
                Transform h = Holder(p, stalls[i][0]);
                // Only the spice stall (i=0) and the gold table (i=3) have sculpt keys.
                string sculpt = i == 0 ? "STrainStallSpice"
                    : i == 3 ? "STrainStallGold" : null;
                // The && skips the Prop call when there is no key, so sculpted is true only when a
                // key exists and its prop was built.
                bool sculpted = sculpt != null
                    && RealmArt.Prop(sculpt, h, p + new Vector3(0, 0, -1.4f), 0f) != null;
                // Next the generic "Stall" prop is tried, with variant i % 2. Primitives are built
                // only when that also returns null.
                if (!sculpted && RealmArt.Prop("Stall", h,
                        p + new Vector3(0, 0, -1.2f), 0f, 1f, i % 2) == null)
                {
                    Mats.Prim(PrimitiveType.Cube, h, new Vector3(0, 0.5f, -1.2f), new Vector3(2.4f, 1f, 1f), Wood, 0, true);
                    Mats.Prim(PrimitiveType.Cube, h, new Vector3(0, 2.3f, -1.2f), new Vector3(2.8f, 0.08f, 1.6f),
                        i % 2 == 0 ? new Color(0.7f, 0.15f, 0.12f) : new Color(0.15f, 0.35f, 0.5f), 0, false);
                }
                // This sphere is added to every stall, whichever art path was taken.
                Mats.Prim(PrimitiveType.Sphere, h, new Vector3(0, 1.15f, -1.2f),
                    Vector3.one * 0.25f, new Color(0.95f, 0.8f, 0.4f), 0.8f, false);
                // Stall nodes have 3 charges and a 40 s respawn, much slower than the obstacles' 8
                // charges every 8 s.
                var g = h.gameObject.AddComponent<GatherNode>();
                g.skill = SkillId.Sleight;
                g.yields = new string[] { stalls[i][1] };
                g.charges = 3;
                g.respawn = 40f;
                g.label = stalls[i][0];
            }
            // The light hangs 7 units above o, and its 34-unit range reaches most of the 58-by-40
            // floor.
            var light = new GameObject("Grounds Light").AddComponent<Light>();
            light.transform.SetParent(root, false);
            light.transform.position = o + new Vector3(0, 7, 0);
            light.color = new Color(1f, 0.8f, 0.55f);
            light.range = 34f; light.intensity = 1.1f;
        }

        // An empty parent under the grounds root for one obstacle or stall.
        static Transform Holder(Vector3 pos, string name)
        {
            // Parenting uses worldPositionStays false, so the position is set afterwards in world
            // space to place the holder at pos.
            var h = new GameObject(name).transform;
            h.SetParent(root, false);
            h.position = pos;
            return h;
        }

        // A free-running obstacle: its sculpted prop if there is one, else
        // the built stand-in, plus a gather node that yields its mark.
        static void Obstacle(Vector3 pos, string name, string mark,
            string sculpt, System.Action<Transform> build)
        {
            Transform h = Holder(pos, name);
            // The sculpted prop goes 2 units along +z from the holder, turned 180 degrees. build
            // runs when there is no key or the prop returns null.
            if (sculpt == null || RealmArt.Prop(sculpt, h,
                    pos + new Vector3(0, 0, 2), 180f) == null)
                build(h);
            // The gather node is added whether the art came from the sculpt or from build.
            var g = h.gameObject.AddComponent<GatherNode>();
            g.skill = SkillId.Freerunning;
            g.yields = new string[] { mark };
            g.charges = 8;
            g.respawn = 8f;
            g.label = name;
        }
    }
}

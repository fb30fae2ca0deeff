using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Al Ain, the garden city. A mud-brick fort at the centre holds the smiths, the bank and
    /// the trader; the oasis grove lies to the west, the Hafeet mines rise to the north-east
    /// and the Hili farmstead sits to the east.
    /// </summary>
    public static class AlAinBuilder
    {
        public static void Build(Transform parent)
        {
            // Build keeps the new root in a static field that P, Box and every section builder
            // use, so it has to be set before any of them runs.
            root = new GameObject("Al Ain").transform;
            root.SetParent(parent, false);
            // The fixed seed makes every Random call below repeat from build to build, so palm,
            // boulder, rock, flower and tree layouts come out the same each time. Adding, removing
            // or reordering any Random call shifts every placement after it.
            Random.InitState(1971);

            Ground();
            Fort();
            Oasis();
            Hafeet();
            Hili();
            TrainingGrounds.Build(root, C);

            Waystone.Build(root, "alain", "Al Ain", "The Garden City  ·  mining, smithing and woodcutting",
                C + new Vector3(-7f, 0f, -44f), 0f);

            // a scattering of townsfolk on the fort road
            string[] robes = { "TownMonk", "TownCleric", "TownRogue", "TownRanger", "TownMonk", "TownCleric" };
            // Each townsperson is given its index, and all of them share the spawn point south of
            // the fort with a spread of 10.
            for (int i = 0; i < robes.Length; i++)
                Townsfolk.Create(root, robes[i], i, C + new Vector3(0f, 0f, -34f), 10f);
        }

        static Transform root;
        static Vector3 C { get { return Regions.AlAinCenter; } }

        /// <summary>
        /// Both P and Box take positions relative to the city centre C. The raw Mats, Workstation,
        /// TownNpc and GatherNodes calls elsewhere need C added by hand.
        /// </summary>
        static GameObject P(string key, Vector3 local, float yaw, float size = 1f, int variant = -1)
        {
            return RealmArt.Prop(key, root, C + local, yaw, size, variant);
        }

        static GameObject Box(Vector3 local, Vector3 size, Color c, bool solid = false, float emission = 0f)
        {
            return Mats.Prim(PrimitiveType.Cube, root, C + local, size, c, emission, solid);
        }

        // ---- the ground --------------------------------------------------------

        static void Ground()
        {
            // desert city: the lowlands are sand
            Material sand = Mats.Surface(ProcTex.SandAlbedo, ProcTex.SandNormal,
                new Vector2(40f, 40f), new Color(0.84f, 0.72f, 0.6f), 0.08f, 0.8f);
            // The sand slab is 0.1 thick and centred at -0.05, so its top is level with y = 0. The
            // grass, tile and path slabs sit a little higher, at 0.01, 0.02 and 0.025, so each
            // layer draws above the one beneath it.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(0f, -0.05f, 10f), new Vector3(260f, 0.1f, 240f), sand);

            // grass under the oasis grove and round the Hili farmstead
            Material grass = Mats.Surface(ProcTex.GrassAlbedo, ProcTex.GrassNormal,
                new Vector2(14f, 14f), new Color(1f, 1f, 0.9f), 0.06f, 1.1f);
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(-42f, 0.01f, 6f), new Vector3(56f, 0.02f, 70f), grass);
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(46f, 0.01f, -22f), new Vector3(34f, 0.02f, 30f), grass);

            // tiled square south of the fort gate
            Material tile = Mats.Surface(ProcTex.TileAlbedo, ProcTex.TileNormal,
                new Vector2(4f, 8f), new Color(1f, 0.9f, 0.78f), 0.25f, 1f);
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(0f, 0.02f, -38f), new Vector3(30f, 0.02f, 16f), tile);

            // the road from the fort out to Hafeet
            RoadKit.Road(root, new[]
            {
                C + new Vector3(0f, 0f, -4f), C + new Vector3(0f, 0f, 12f),
                C + new Vector3(6f, 0f, 26f), Regions.Hafeet + new Vector3(-6f, 0f, -2f),
            }, 5f, tile, null, 0f, false, true);
            RoadKit.Road(root, new[] { C + new Vector3(0f, 0f, -31f), C + new Vector3(0f, 0f, -22f) },
                6f, tile, null, 0f, false, false);
            // paths out to Hili and the oasis
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(22f, 0.025f, -22f), new Vector3(36f, 0.02f, 5f), tile);
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(-20f, 0.025f, -12f), new Vector3(18f, 0.02f, 5f), tile);
        }

        // ---- the inner fort: square keep of mud brick ------------------------------

        static readonly Color MudBrick = new Color(0.82f, 0.62f, 0.42f);
        static readonly Color Gold = new Color(0.83f, 0.65f, 0.29f);

        static void Fort()
        {
            // q is the fort's offset from the city centre. Every fort piece adds it, so moving q
            // moves the whole fort.
            Vector3 q = new Vector3(0f, 0f, -12f);

            // walls: three full brick faces and a gate in the south (toward your arrival)
            void Wall(Vector3 a, Vector3 b)
            {
                Vector3 d = b - a;
                // One unit is added to each footprint axis so the walls overlap at the corners and
                // a wall running along one axis still gets a thickness of 1 on the other.
                Box(q + (a + b) * 0.5f + Vector3.up * 2.1f,
                    new Vector3(Mathf.Abs(d.x) + 1f, 4.2f, Mathf.Abs(d.z) + 1f), MudBrick, true);
                // The wall gets about one crenellation per 1.6 units of length, and the loop runs
                // from 0 to n so that both ends get one. For the 26-unit north wall n is 16, which
                // gives 17 blocks. A wall shorter than 0.8 units would make n zero and divide by
                // it.
                int n = Mathf.RoundToInt(d.magnitude / 1.6f); // crenellations
                for (int i = 0; i <= n; i++)
                    Box(q + Vector3.Lerp(a, b, (float)i / n) + Vector3.up * 4.55f,
                        new Vector3(0.7f, 0.7f, 0.7f), MudBrick * 0.95f);
            }
            Wall(new Vector3(-13f, 0f, 11f), new Vector3(13f, 0f, 11f));   // north
            Wall(new Vector3(-13f, 0f, -11f), new Vector3(-13f, 0f, 11f)); // west
            Wall(new Vector3(13f, 0f, -11f), new Vector3(13f, 0f, 11f));   // east
            // The south face is split at x = ±3.5, which leaves a 7-unit gate gap. The 8-unit arch
            // above it overlaps each half by half a unit.
            Wall(new Vector3(-13f, 0f, -11f), new Vector3(-3.5f, 0f, -11f));
            Wall(new Vector3(3.5f, 0f, -11f), new Vector3(13f, 0f, -11f));
            // the gate arch and the gold trim over it
            Box(q + new Vector3(0f, 4.8f, -11f), new Vector3(8f, 1.2f, 1.2f), MudBrick * 0.9f);
            // The trim sits at z -11.62, just in front of the arch's south face at -11.6, so it
            // shows without z-fighting.
            Box(q + new Vector3(0f, 4.3f, -11.62f), new Vector3(8f, 0.12f, 0.05f), Gold, false, 0.4f);

            // the tower in the north-west corner: a tiered round shaft with crenellations
            {
                Vector3 tower = q + new Vector3(-13f, 0f, 11f);
                // tiered shaft: base, second stage, cap
                float[] r = { 4.2f, 3.4f, 2.6f };
                float y = 0f;
                for (int i = 0; i < 3; i++)
                {
                    float h = i == 0 ? 5f : 2.6f;
                    // Unity's cylinder primitive is 2 units tall at unit scale, so the y scale is
                    // h/2 to make each stage h tall, and the centre is raised by h/2. The diameter
                    // is r*2 for the same reason. Only the base stage is solid.
                    Mats.Prim(PrimitiveType.Cylinder, root, C + tower + Vector3.up * (y + h / 2f),
                        new Vector3(r[i] * 2f, h / 2f, r[i] * 2f), MudBrick * (1f - i * 0.04f), 0f, i == 0);
                    // y is raised before the crenellation ring is placed, so each ring sits on top
                    // of its own stage. After the loop y is 5 + 2.6 + 2.6 = 10.2, which is where
                    // the flag goes.
                    y += h;
                    for (int i2 = 0; i2 < 14; i2++)
                    {
                        float a = i2 * Mathf.PI * 2f / 14f;
                        Box(tower + new Vector3(Mathf.Sin(a) * r[i], y + 0.3f, Mathf.Cos(a) * r[i]),
                            new Vector3(0.6f, 0.6f, 0.6f), MudBrick * 0.92f);
                    }
                }
                // the wide flag on top of the tower
                P("CFlagWide", tower + Vector3.up * (y + 0.6f), 0f, 0.6f, -1);
            }

            // the smiths' furnace and anvil by the west wall, with Juma beside them
            Workstation.Create(root, C + q + new Vector3(-8f, 0f, -4f), 90f, StationKind.Furnace);
            Workstation.Create(root, C + q + new Vector3(-8f, 0f, 3f), 90f, StationKind.Anvil);
            // a timber awning over the smithy, on two posts
            Box(q + new Vector3(-10.5f, 2.6f, -0.5f), new Vector3(4f, 0.2f, 12f),
                new Color(0.4f, 0.28f, 0.18f));
            foreach (float z in new[] { -6f, 5f })
                Box(q + new Vector3(-8.7f, 1.3f, z), new Vector3(0.2f, 2.6f, 0.2f),
                    new Color(0.4f, 0.28f, 0.18f));
            TownNpc.Spawn(root, "SandKnight", C + q + new Vector3(-5.5f, 0f, 0.5f), 270f,
                "Master Smith Juma", "Smiths of Al Jahili", NpcRole.QuestGiver, null, "juma");
            // the bank branch by the east wall
            TownNpc.Spawn(root, "TownCleric", C + q + new Vector3(8f, 0f, -3f), 270f,
                "Banker Mubarak", "Bank of the Watch, Al Ain branch", NpcRole.Banker);

            // the banker's counter, and Salim the trader by the east wall
            Box(q + new Vector3(10f, 0.55f, -3f), new Vector3(1f, 1.1f, 3f), new Color(0.32f, 0.22f, 0.14f), true);
            Box(q + new Vector3(10f, 1.12f, -3f), new Vector3(1.1f, 0.06f, 3.1f), Gold, false, 0.3f);
            TownNpc.Spawn(root, "TownMonk", C + q + new Vector3(8f, 0f, 5f), 270f,
                "Salim", "Al Ain trader: supplies, and a fair price for finds", NpcRole.Merchant, "goods");
            // he keeps his wares in a plain market stall
            P("Stall", q + new Vector3(10.5f, 0f, 5f), 270f, 1f, 1);

            // cooking fire in the yard
            CookingFire.Create(root, C + q + new Vector3(0f, 0f, 6f), true);

            Light lamp = new GameObject("Fort Light").AddComponent<Light>();
            lamp.transform.SetParent(root, false);
            // The lamp uses world position rather than local position. SetParent with false does
            // not carry the position over.
            lamp.transform.position = C + q + new Vector3(0f, 5f, 0f);
            lamp.type = LightType.Point;
            lamp.color = new Color(1f, 0.75f, 0.45f);
            lamp.range = 22f;
            lamp.intensity = 1.2f;
        }

        // ---- Emirs Oasis (Al Wahah) ------------------------------------------------
        // A palm grove crossed by water channels, with date palms to harvest and ghaf
        // trees for the woodcutters.

        static void Oasis()
        {
            Vector3 o = new Vector3(-42f, 0f, 6f);

            // three falaj channels, each with a mud-brick curb on both sides
            Material water = Mats.Surface(ProcTex.WaterAlbedo, ProcTex.WaterNormal,
                new Vector2(1f, 12f), new Color(0.8f, 1f, 1f), 0.9f, 0.6f);
            foreach (float x in new[] { -16f, 0f, 16f })
            {
                Mats.Surface(PrimitiveType.Cube, root, C + o + new Vector3(x, 0.04f, 0f),
                    new Vector3(0.9f, 0.04f, 66f), water).AddComponent<WaterRipple>();
                // The curbs sit 0.6 to either side of the 0.9-wide channel, so they border the
                // water with a small gap.
                Box(o + new Vector3(x - 0.6f, 0.12f, 0f), new Vector3(0.3f, 0.24f, 66f), MudBrick * 0.85f);
                Box(o + new Vector3(x + 0.6f, 0.12f, 0f), new Vector3(0.3f, 0.24f, 66f), MudBrick * 0.85f);
            }
            // The head channel at z -22 runs 52 units across all three channels and is set
            // slightly higher, at 0.045, so it draws over them where they cross.
            Mats.Surface(PrimitiveType.Cube, root, C + o + new Vector3(0f, 0.045f, -22f),
                new Vector3(52f, 0.04f, 0.9f), water).AddComponent<WaterRipple>(); // head channel

            // the grove: palms scattered at random, kept clear of the channels
            for (int i = 0; i < 40; i++)
            {
                Vector3 p = o + new Vector3(Random.Range(-26f, 26f), 0f, Random.Range(-32f, 32f));
                // Palms whose x offset from the grove centre falls within 2 units of a multiple of
                // 16 are skipped, so none stand in the channels at -16, 0 and 16. A rejected palm
                // is not redrawn, so the grove gets at most 40 palms and usually fewer.
                if (Mathf.Abs(p.x - o.x) % 16f < 2f) continue;
                P("Palm", p, Random.Range(0f, 360f), Random.Range(0.85f, 1.15f));
            }

            // the date palms
            GatherNode.DatePalm(root, C + o + new Vector3(-8f, 0f, -10f), 30f, new[] { "khalas", "lulu" });
            GatherNode.DatePalm(root, C + o + new Vector3(8f, 0f, 4f), 100f, new[] { "lulu", "khenaizi" });
            GatherNode.DatePalm(root, C + o + new Vector3(-8f, 0f, 18f), 200f, new[] { "khalas", "khenaizi" });

            // ghaf trees through the grove
            foreach (Vector3 gp in new[] { new Vector3(-22f, 0, -26f), new Vector3(-6f, 0, -26f),
                    new Vector3(10f, 0, -26f), new Vector3(22f, 0, -12f), new Vector3(-22f, 0, 0f),
                    new Vector3(8f, 0, -14f), new Vector3(-8f, 0, 8f), new Vector3(22f, 0, 12f),
                    new Vector3(-22f, 0, 24f), new Vector3(8f, 0, 26f) })
                GatherNodes.Tree(root, C + o + gp, "Tree", Random.Range(0.75f, 0.95f), "Ghaf tree", new[] { "ghaf" });

            // garden wall along the south edge of the grove
            Box(o + new Vector3(0f, 1f, -35f), new Vector3(52f, 2f, 0.8f), MudBrick, true);
        }

        // ---- Hafeet (Jabal Hafeet): the mines --------------------------------------
        // A range of boulders to the north-east with loose rock at its foot, and the ores in
        // bands running outward: copper nearest, then iron, then gold, with cobalt farthest.
        // Juniper grows at the range's foot.

        static void Hafeet()
        {
            // the range: boulder masses in two rows
            for (int i = 0; i < 24; i++)
            {
                // The boulders step 6.5 units apart from x = -70, with ±2 of jitter. Every second
                // one gets a larger boulder in a back row, 3 units across and farther north.
                float x = -70f + i * 6.5f + Random.Range(-2f, 2f);
                P("Boulder", new Vector3(x, 0f, Random.Range(70f, 90f)), Random.Range(0f, 360f),
                    Random.Range(2.6f, 4.2f));
                if (i % 2 == 0)
                    P("Boulder", new Vector3(x + 3f, 0f, Random.Range(92f, 110f)), Random.Range(0f, 360f),
                        Random.Range(3.5f, 5.5f));
            }
            for (int i = 0; i < 18; i++)
                P("Rock", new Vector3(Random.Range(5f, 65f), 0f, Random.Range(12f, 60f)),
                    Random.Range(0f, 360f), Random.Range(0.8f, 1.6f));

            // ore faces, by band
            Color rust = new Color(0.85f, 0.45f, 0.25f);
            Color iron = new Color(0.62f, 0.56f, 0.52f);
            Color gold = new Color(1f, 0.8f, 0.3f);
            Color cob = new Color(0.3f, 0.5f, 1f);

            // The ore positions run outward from the centre band by band: copper lies roughly 13
            // to 26 out, then iron, then gold, then cobalt, which is farthest.
            foreach (Vector3 p in new[] { new Vector3(12f, 0, 16f), new Vector3(18f, 0, 13f), new Vector3(9f, 0, 22f),
                    new Vector3(22f, 0, 20f), new Vector3(15f, 0, 26f), new Vector3(26f, 0, 14f) })
                GatherNodes.OreRock(root, C + p, "Copper rock", rust, new[] { "copper" });
            // iron seams carry copper too
            foreach (Vector3 p in new[] { new Vector3(30f, 0, 28f), new Vector3(36f, 0, 24f), new Vector3(28f, 0, 36f),
                    new Vector3(40f, 0, 32f), new Vector3(34f, 0, 40f) })
                GatherNodes.OreRock(root, C + p, "Iron rock", iron, new[] { "iron", "copper" });
            foreach (Vector3 p in new[] { new Vector3(46f, 0, 42f), new Vector3(52f, 0, 38f), new Vector3(44f, 0, 50f) })
                GatherNodes.OreRock(root, C + p, "Gold rock", gold, new[] { "goldore" });
            foreach (Vector3 p in new[] { new Vector3(56f, 0, 52f), new Vector3(60f, 0, 46f) })
                GatherNodes.OreRock(root, C + p, "Cobalt rock", cob, new[] { "cobalt" });

            // juniper at the range's foot
            foreach (Vector3 wp in new[] { new Vector3(-6f, 0f, 50f), new Vector3(4f, 0f, 56f),
                    new Vector3(16f, 0f, 54f), new Vector3(-14f, 0f, 44f) })
                GatherNodes.Tree(root, C + wp, "Birch", 0.8f, "Juniper", new[] { "juniper" });

            // the entrance: a post and a mud-brick marker board
            Box(new Vector3(3.5f, 1.2f, 30f), new Vector3(0.2f, 2.4f, 0.2f), new Color(0.4f, 0.28f, 0.18f));
            Box(new Vector3(3.5f, 2.2f, 30f), new Vector3(2.4f, 0.8f, 0.12f), MudBrick);
        }

        // ---- Hili: a farmstead east of the fort -------------------------------------

        static void Hili()
        {
            Vector3 h = new Vector3(46f, 0f, -22f);

            // a round house with a flat roof and doors front and back, flowers and trees about it
            Color wall = new Color(0.86f, 0.8f, 0.7f);
            Mats.Prim(PrimitiveType.Cylinder, root, C + h + new Vector3(0f, 2f, 0f), new Vector3(12f, 2f, 12f), wall, 0f, true);
            Mats.Prim(PrimitiveType.Cylinder, root, C + h + new Vector3(0f, 4.05f, 0f), new Vector3(12.4f, 0.1f, 12.4f), wall * 0.92f, 0f, false);
            // The doors sit at ±6.02, just outside the 12-wide cylinder's radius of 6, so they
            // show on its face front and back.
            foreach (float z in new[] { -6.02f, 6.02f })
            {
                Box(h + new Vector3(0f, 1.1f, z), new Vector3(1.4f, 2.2f, 0.1f), new Color(0.15f, 0.12f, 0.1f));
                Box(h + new Vector3(-1.2f, 2.8f, z), new Vector3(0.9f, 0.6f, 0.08f), wall * 0.8f);
                Box(h + new Vector3(1.2f, 2.8f, z), new Vector3(0.9f, 0.6f, 0.08f), wall * 0.8f);
            }
            for (int i = 0; i < 6; i++)
                P("Flowers", h + new Vector3(Random.Range(-14f, 14f), 0f, Random.Range(-12f, 12f)), Random.Range(0f, 360f), 1.2f);
            for (int i = 0; i < 5; i++)
                P("Tree", h + new Vector3(Random.Range(-15f, 15f), 0f, (i % 2 == 0 ? 1 : -1) * Random.Range(10f, 13f)),
                    i * 50f, 0.8f);
        }
    }
}

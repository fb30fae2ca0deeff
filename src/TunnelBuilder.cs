/*
 * Builds a fixed underground level of rooms and corridors under one root object. Room and corridor
 * rectangles are first marked in a boolean cell grid and given floor pads. Walls is then derived
 * from every boundary between marked and unmarked cells. Last come each room's decoration, torches
 * and lights. The static fields root, floor, wallMat and capMat are shared by Build and all
 * helpers, so the helpers work only inside Build. Unity's random generator is seeded first, so
 * scattered props repeat on every build.
 */
using UnityEngine;

namespace Realm
{
    // The south-gate tunnels — five connected rooms below the Castle Gate, reachable through the
    // Gate Hall, joined by corridors and lit by torches.
    //
    // Grid fill convention: the carved area of each room is floor; walls stand between a carved
    // cell and an uncarved one, in both X and Z.
    public static class TunnelBuilder
    {
        static readonly Color Gold = new Color(0.83f, 0.65f, 0.29f);
        static readonly Color Stone = new Color(0.56f, 0.52f, 0.47f);

        /// <summary>
        /// Each entry is {minX, minZ, maxX, maxZ} in cells relative to the tunnel centre, max
        /// exclusive: Gate Hall marks x and z -8 to 7.
        /// </summary>
        static readonly int[][] Rooms =
        {
            new[] { -8, -8, 8, 8 },     // 0 · Gate Hall
            new[] { -10, 24, 10, 40 },  // 1 · Rat Run
            new[] { 30, 22, 50, 42 },   // 2 · Flooded Hall
            new[] { -46, 24, -30, 40 }, // 3 · Ossuary
            new[] { 26, 58, 54, 84 },   // 4 · Vault of the Ascendant
        };
        /// <summary>
        /// Each corridor touches two rooms, e.g. the first covers z 8 to 23, between Gate Hall's
        /// last row 7 and Rat Run's first row 24.
        /// </summary>
        static readonly int[][] Corridors =
        {
            new[] { -3, 8, 3, 24 },
            new[] { 10, 29, 30, 35 },
            new[] { -30, 29, -10, 35 },
            new[] { 37, 42, 43, 58 },
        };

        static Transform root;
        /// <summary>
        /// Local coordinates are offset by this centre, except the Vault's columns, dais and fires,
        /// which use Regions.VaultCenter.
        /// </summary>
        static Vector3 C => Regions.TunnelsCenter;
        // Local extent of the carved space, generous enough for every room and corridor.
        const int X0 = -50, Z0 = -12, W = 110, D = 100;
        /// <summary>
        /// Index (i, j) is local cell (X0 + i, Z0 + j), covering x -50 to 59 and z -12 to 87; Area
        /// writes without a bounds check, so every rectangle must stay inside.
        /// </summary>
        static bool[,] floor;
        static Material wallMat, capMat;

        /// <summary>
        /// Cells outside the grid count as uncarved, so the wall scan can probe one step past the
        /// grid and still close rooms off there.
        /// </summary>
        static bool Floor(int x, int z)
        {
            int i = x - X0, j = z - Z0;
            return i >= 0 && j >= 0 && i < W && j < D && floor[i, j];
        }

        public static void Build(Transform parent)
        {
            root = new GameObject("South Gate Tunnels").transform;
            root.SetParent(parent, false);
            Random.InitState(777);
            floor = new bool[W, D];

            // Floor and the void outside it.
            Material void_ = Mats.Solid(new Color(0.015f, 0.012f, 0.012f), 0f);
            // A wide near-black slab just under the floor pads, filling everything around the
            // carved area.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(0, -0.06f, 40), new Vector3(300, 0.1f, 300), void_, false);
            var rock = Mats.Surface(ProcTex.RockAlbedo, ProcTex.RockNormal, new Vector2(4, 4),
                new Color(0.6f, 0.56f, 0.52f), 0.25f, 1.4f);
            var narrow = Mats.Surface(ProcTex.RockAlbedo, ProcTex.RockNormal, new Vector2(2, 4),
                new Color(0.75f, 0.7f, 0.66f), 0.2f, 1.0f);
            foreach (var r in Rooms) Area(r, rock, 0.02f);
            foreach (var c in Corridors) Area(c, narrow, 0.015f);

            wallMat = Mats.Surface(ProcTex.RockAlbedo, ProcTex.RockNormal, new Vector2(1, 1), Stone, 0.15f, 2.0f);
            capMat = Mats.Solid(new Color(0.22f, 0.2f, 0.18f), 0f);
            // Walls reads floor, so every Area call must come first, and wallMat and capMat must
            // already be set.
            Walls();

            GateHall();
            RatRun();
            FloodedHall();
            Ossuary();
            Vault();
            CorridorTorches();
        }

        static void Area(int[] r, Material mat, float y)
        {
            // Cell x covers [x, x+1), so the pad below, centred at minX + width/2, spans exactly
            // the marked cells.
            for (int x = r[0]; x < r[2]; x++)
                for (int z = r[1]; z < r[3]; z++)
                    floor[x - X0, z - Z0] = true;
            float sx = r[2] - r[0], sz = r[3] - r[1];
            var pad = Mats.Surface(PrimitiveType.Cube, root,
                C + new Vector3(r[0] + sx / 2, y, r[1] + sz / 2), new Vector3(sx, 0.02f, sz), mat, false);
            // Scale the tiling with the room, so every room is tiled, not stretched.
            var m = pad.GetComponent<Renderer>().material;
            // One repeat per 6 units, e.g. 2.67 for a 16-unit room; reading .material gives this
            // renderer its own copy, so other pads keep their scale.
            m.mainTextureScale = new Vector2(sx / 6f, sz / 6f);
            if (m.HasProperty("_BumpMap")) m.SetTextureScale("_BumpMap", m.mainTextureScale);
        }

        // A wall along every boundary between a carved cell and an uncarved one.
        static void Walls()
        {
            const float h = 2.6f, t = 0.8f;
            // Walls along Z lines: at line z, row z is compared with row z-1, and consecutive
            // differing x merge into one run.
            for (int z = Z0; z <= Z0 + D; z++)
            {
                int start = int.MinValue;
                for (int x = X0; x <= X0 + W; x++)
                {
                    // At z = 8, Gate Hall's row 7 is carved and row 8 only for x -3 to 2, so runs
                    // form for x -8 to -4 and 3 to 7, leaving the corridor's opening.
                    bool edge = Floor(x, z) != Floor(x, z - 1);
                    if (edge && start == int.MinValue) start = x;
                    if ((!edge || x == X0 + W) && start != int.MinValue)
                    {
                        // The run covers cells start to x-1; the extra t reaches across the
                        // perpendicular walls so corners close, e.g. start -8 ending at x = -3
                        // gives length 5.8 centred at -5.5.
                        WallRun(new Vector3((start + x) / 2f, 0, z), new Vector3(x - start + t, h, t));
                        start = int.MinValue;
                    }
                }
            }
            // Same scan with axes swapped: column x against column x-1, giving walls along X
            // lines.
            for (int x = X0; x <= X0 + W; x++)
            {
                int start = int.MinValue;
                for (int z = Z0; z <= Z0 + D; z++)
                {
                    bool edge = Floor(x, z) != Floor(x - 1, z);
                    if (edge && start == int.MinValue) start = z;
                    if ((!edge || z == Z0 + D) && start != int.MinValue)
                    {
                        WallRun(new Vector3(x, 0, (start + z) / 2f), new Vector3(t, h, z - start + t));
                        start = int.MinValue;
                    }
                }
            }
        }

        static void WallRun(Vector3 local, Vector3 size)
        {
            var wall = Mats.Surface(PrimitiveType.Cube, root,
                C + local + Vector3.up * size.y / 2f, size, wallMat, true);
            var m = wall.GetComponent<Renderer>().material;
            m.mainTextureScale = new Vector2(Mathf.Max(size.x, size.z) / 3f, size.y / 3f);
            if (m.HasProperty("_BumpMap")) m.SetTextureScale("_BumpMap", m.mainTextureScale);
            var col = wall.GetComponent<BoxCollider>();
            // These values are in local units scaled by size, so for a 2.6-high wall the collider
            // keeps the footprint and reaches from floor level to 10.4.
            col.size = new Vector3(1, 4, 1);
            col.center = new Vector3(0, 1.5f, 0);
            // A darker cap, so the walls read as masonry rather than one slab.
            var cap = Mats.Prim(PrimitiveType.Cube, root,
                C + local + Vector3.up * (size.y + 0.08f), new Vector3(size.x + 0.15f, 0.16f, size.z + 0.15f), Color.white, 0f, false);
            cap.GetComponent<Renderer>().sharedMaterial = capMat;
        }

        static void Torch(Vector3 local)
        {
            Mats.Prim(PrimitiveType.Cube, root, C + local, new Vector3(0.2f, 0.6f, 0.2f), new Color(0.25f, 0.18f, 0.1f), 0f, false);
            FxParticles.Lantern(C + local + Vector3.up * 0.45f, root);
            var light = new GameObject("Torch Light").AddComponent<Light>();
            light.transform.SetParent(root, false);
            light.transform.position = C + local + Vector3.up * 0.9f;
            light.type = LightType.Point;
            light.color = new Color(1f, 0.55f, 0.22f);
            light.range = 11;
            light.intensity = 2.1f;
            light.gameObject.AddComponent<Flicker>();
        }

        static void RoomTorches(int[] r)
        {
            // One torch 0.7 inside each wall, shifted 3 or 4 off the middle; for Gate Hall: (-7.3,
            // 3), (7.3, -3), (-4, 7.3), (4, -7.3).
            float cx = (r[0] + r[2]) / 2f, cz = (r[1] + r[3]) / 2f;
            Torch(new Vector3(r[0] + 0.7f, 1.8f, cz + 3));
            Torch(new Vector3(r[2] - 0.7f, 1.8f, cz - 3));
            Torch(new Vector3(cx - 4, 1.8f, r[3] - 0.7f));
            Torch(new Vector3(cx + 4, 1.8f, r[1] + 0.7f));
        }

        static void CorridorTorches()
        {
            // Each torch stands 0.7 inside one corridor wall at the corridor's midpoint, e.g. x
            // -2.3 against the wall at -3 and z 16, halfway along 8 to 24.
            Torch(new Vector3(-2.3f, 1.8f, 16));
            Torch(new Vector3(20, 1.8f, 34.3f));
            Torch(new Vector3(-20, 1.8f, 29.7f));
            Torch(new Vector3(42.3f, 1.8f, 50));
        }

        // 0 · Gate Hall — where the journey begins. Banners, a light from the surface above, and
        // steps rising back up.
        static void GateHall()
        {
            RoomTorches(Rooms[0]);
            // Step i is 0.3 + 0.6i tall and centred at half that, so each rests on the floor with
            // tops at 0.3 to 2.7; each steps 0.35 toward -Z and is 8% darker, and the last ends at
            // z -8, the hall's south wall.
            for (int i = 0; i < 5; i++)
                Mats.Prim(PrimitiveType.Cube, root,
                    C + new Vector3(0, 0.15f + i * 0.3f, -6.4f - i * 0.35f), new Vector3(5f, 0.3f + i * 0.6f, 0.4f),
                    Stone * (1f - i * 0.08f), 0f, false);
            // A shaft of light from the world above, so the way back up reads clearly.
            FxParticles.Aura(root, C + new Vector3(0, 2f, -6.5f), new Color(0.7f, 0.85f, 1f, 0.5f),
                1.6f, 12, 0.2f, true);
            var shaft = new GameObject("Moonlight").AddComponent<Light>();
            shaft.transform.SetParent(root, false);
            shaft.transform.position = C + new Vector3(0, 4, -6);
            shaft.type = LightType.Point;
            shaft.color = new Color(0.6f, 0.75f, 1f);
            shaft.range = 12;
            shaft.intensity = 1.6f;

            // The way back up.
            DungeonDoor.Create(root, C + new Vector3(0, 0, -6f), "Climb back up to the Corniche",
                "The Corniche", "Back under the open sky", Regions.SouthGate + new Vector3(0, 0, 8), "corniche");

            RealmArt.Prop("CBanner", root, C + new Vector3(-5f, 0.2f, 7.4f), 180f, 0.55f, -1);
            RealmArt.Prop("CBanner", root, C + new Vector3(5f, 0.2f, 7.4f), 180f, 0.55f, -1);
            Column.Create(root, C + new Vector3(-5, 0, 0), 2.6f, 0.4f, Stone * 1.2f, Gold, 0f);
            Column.Create(root, C + new Vector3(5, 0, 0), 2.6f, 0.4f, Stone * 1.2f, Gold, 0f);
        }

        // 1 · Rat Run — columns, logs, rocks and scattered bones.
        static void RatRun()
        {
            RoomTorches(Rooms[1]);
            Column.Create(root, C + new Vector3(-5, 0, 32), 2.6f, 0.45f, Stone, Gold, 0.3f);
            Column.Create(root, C + new Vector3(5, 0, 32), 2.6f, 0.45f, Stone, Gold, 0f);
            // Scatter ranges sit one unit inside the room's x -10..10 and z 24..40 bounds; even
            // indices place logs and odd ones rocks, three of each.
            for (int i = 0; i < 6; i++)
                RealmArt.Prop(i % 2 == 0 ? "Log" : "Rock", root,
                    C + new Vector3(Random.Range(-9f, 9f), 0, Random.Range(25f, 39f)), Random.Range(0f, 360f),
                    Random.Range(0.6f, 0.9f), -1);
            for (int i = 0; i < 4; i++)
                RealmArt.Prop("Bones", root,
                    C + new Vector3(Random.Range(-9f, 9f), 0, Random.Range(25f, 39f)), Random.Range(0f, 360f), 0.8f, -1);
        }

        // 2 · Flooded Hall — water over the floor, reeds and pillars.
        static void FloodedHall()
        {
            RoomTorches(Rooms[2]);
            var water = Mats.Surface(ProcTex.WaterAlbedo, ProcTex.WaterNormal, new Vector2(3, 3),
                new Color(0.6f, 0.9f, 0.85f), 0.95f, 0.7f);
            // 17 wide around the hall's centre (40, 32), leaving 1.5 units of floor on each side
            // of the 20-unit hall, and at height 0.05, above the 0.02 pad.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(40, 0.05f, 32), new Vector3(17, 0.02f, 17), water, false)
                .AddComponent<WaterRipple>();
            foreach (float x in new float[] { 34, 46 })
                foreach (float z in new float[] { 26, 38 })
                    Column.Create(root, C + new Vector3(x, 0, z), 2.6f, 0.5f, Stone * 0.9f, Gold, (x + z) % 3 == 0 ? 0.35f : 0);
            for (int i = 0; i < 8; i++)
                RealmArt.Prop("Reeds", root,
                    C + new Vector3(Random.Range(31f, 49f), 0, Random.Range(23f, 41f)), Random.Range(0f, 360f), 0.8f, -1);
            for (int i = 0; i < 4; i++)
                RealmArt.Prop("MossRock", root,
                    C + new Vector3(Random.Range(31f, 49f), 0, Random.Range(23f, 41f)), Random.Range(0f, 360f), 0.8f, -1);
            var glow = new GameObject("Water Glow").AddComponent<Light>();
            glow.transform.SetParent(root, false);
            glow.transform.position = C + new Vector3(40, 1.5f, 32);
            glow.type = LightType.Point;
            glow.color = new Color(0.35f, 0.9f, 0.8f);
            glow.range = 14;
            glow.intensity = 1.4f;
        }

        // 3 · Ossuary — bones, skulls, and the sunken chest.
        static void Ossuary()
        {
            RoomTorches(Rooms[3]);
            for (int i = 0; i < 12; i++)
                RealmArt.Prop("Bones", root,
                    C + new Vector3(Random.Range(-45f, -31f), 0, Random.Range(25f, 39f)), Random.Range(0f, 360f),
                    Random.Range(0.8f, 1.3f), -1);
            // Skulls use only z 25 to 30, the south end of the room, away from the chest by the
            // north wall.
            for (int i = 0; i < 4; i++)
                RealmArt.Prop("Skull", root,
                    C + new Vector3(Random.Range(-45f, -31f), 0, Random.Range(25f, 30f)), Random.Range(0f, 360f), 0.45f, -1);

            // The sunken chest. It refills.
            TreasureChest.Create(root, C + new Vector3(-38, 0, 38.2f), 180f);
        }

        // 4 · Vault of the Ascendant — a ring of columns, a dais and four fires.
        static void Vault()
        {
            RoomTorches(Rooms[4]);
            var mid = Regions.VaultCenter;
            for (int i = 0; i < 8; i++)
            {
                // Columns sit every 45° from 22.5°, on an ellipse of radius 10 in x and 9 in z, so
                // none lies on an axis; index 3, at 157.5°, gets the non-zero last argument.
                float a = (i + 0.5f) * 45f * Mathf.Deg2Rad;
                Column.Create(root, mid + new Vector3(Mathf.Sin(a) * 10, 0, Mathf.Cos(a) * 9),
                    2.6f, 0.55f, Stone * 1.1f, Gold, i == 3 ? 0.4f : 0);
            }
            // Tiered dais and a gold ring beneath it.
            Mats.Prim(PrimitiveType.Cylinder, root, mid + new Vector3(0, 0.03f, 0),
                new Vector3(15f, 0.02f, 15f), new Color(0.25f, 0.22f, 0.2f), 0f, false);
            Mats.Prim(PrimitiveType.Cylinder, root, mid + new Vector3(0, 0.035f, 0),
                new Vector3(15.4f, 0.01f, 15.4f), Gold * 0.8f, 0.25f, false);
            Mats.Prim(PrimitiveType.Cylinder, root, mid + new Vector3(0, 0.04f, 0),
                new Vector3(14.6f, 0.012f, 14.6f), new Color(0.25f, 0.22f, 0.2f), 0f, false);

            // A door at the far wall with a gold seam, framed by two gold pillars.
            Mats.Prim(PrimitiveType.Cube, root, C + new Vector3(40, 2f, 83.4f),
                new Vector3(7f, 4f, 0.4f), new Color(0.28f, 0.2f, 0.12f), 0f, false);
            Mats.Prim(PrimitiveType.Cube, root, C + new Vector3(40, 2f, 83.15f),
                new Vector3(0.15f, 4f, 0.12f), Gold, 0.4f, false);
            foreach (float px in new[] { 36.6f, 43.4f })
                Mats.Prim(PrimitiveType.Cube, root, C + new Vector3(px, 2.2f, 83.1f),
                    new Vector3(0.4f, 4.4f, 0.4f), Gold * 0.8f, 0.3f, false);

            foreach (var fire in new[] { new Vector3(-7, 0, -7), new Vector3(7, 0, -7), new Vector3(-7, 0, 7), new Vector3(7, 0, 7) })
            {
                // The brazier is 0.9 across and 1 tall, resting on the floor, so the fire at
                // height 1.0 sits on its top.
                Mats.Prim(PrimitiveType.Cylinder, root, mid + fire + Vector3.up * 0.5f, new Vector3(0.9f, 0.5f, 0.9f), new Color(0.2f, 0.17f, 0.15f), 0f, false);
                FxParticles.Campfire(mid + fire + Vector3.up * 1.0f, root);
            }
            var glow = new GameObject("Vault Glow").AddComponent<Light>();
            glow.transform.SetParent(root, false);
            glow.transform.position = mid + Vector3.up * 5;
            glow.type = LightType.Point;
            glow.color = new Color(0.45f, 0.95f, 0.8f);
            glow.range = 20;
            glow.intensity = 1.3f;
        }
    }
}

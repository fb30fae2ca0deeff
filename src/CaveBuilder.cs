/*
 * Builds the Hollow Cave interior and the scenery at its mouth out of primitive cubes, capsules,
 * lights and props. Build lays a floor slab for each room and corridor rectangle and marks those
 * cells in a shared boolean grid. Walls then reads that grid to raise walls along the boundaries
 * between floor and rock, and Dressing adds lights, crystals, props and the exit door. Build sets
 * the static root, floor grid and wall materials, and its helpers rely on them, so those helpers
 * only work once Build has started. BuildMouth stands apart and places everything under its own
 * local root.
 */
using UnityEngine;
namespace Realm
{
    public static class CaveBuilder
    {
        /// <summary>
        /// Parent of everything Build makes. Run, Crystal and Stalagmite parent their objects to
        /// it, so they must run after Build has set it.
        /// </summary>
        static Transform root;
        /// <summary>
        /// Every cave coordinate below is an offset from this centre, so moving the region moves
        /// the whole cave.
        /// </summary>
        static Vector3 C => Regions.HollowCaveCenter;
        /// <summary>
        /// Grid origin and size in cells, relative to C: x covers -20 to 59 and z covers -10 to 81.
        /// Every room and corridor must fit inside, because Area writes into floor without a bounds
        /// check.
        /// </summary>
        const int X0 = -20, Z0 = -10, W = 80, D = 92;
        /// <summary>
        /// One cell per unit. A cell is true where a room or corridor slab covers it. Area fills it
        /// and Floor reads it.
        /// </summary>
        static bool[,] floor;
        /// <summary>
        /// Each rectangle is {xMin, zMin, xMax, zMax} relative to C, with the max excluded. For
        /// example, the Antechamber covers cells -6 to 5 on both axes, 12 by 12.
        /// </summary>
        static readonly int[][] Rooms = {
            new[] {-6, -6, 6, 6},        // Antechamber
            new[] {-12, 20, 12, 36},     // Crystal Grotto
            new[] {26, 18, 44, 38},      // Far Grotto
            new[] {22, 52, 50, 76},      // Throne Hall
        };
        /// <summary>
        /// Same layout as Rooms. Corridors touch or overlap the areas they join, so the adjoining
        /// cells count as one floor and no wall is raised between them.
        /// </summary>
        static readonly int[][] Corridors = {
            new[] {-2, 6, 2, 13},        // up from the door
            new[] {-2, 12, 6, 16}, new[] {2, 15, 6, 20},
            new[] {12, 26, 26, 30},      // to the far grotto
            new[] {32, 38, 36, 52},      // down to the hall
        };
        /// <summary>
        /// Turns a cave coordinate into grid indices. Anything outside the grid reads as rock, so
        /// the scans in Walls can step one cell past the edges. For example, Floor(-21, 0) is false
        /// without touching the array.
        /// </summary>
        static bool Floor(int x, int z)
        { int a = x - X0, b = z - Z0; return a >= 0 && b >= 0 && a < W && b < D && floor[a, b]; }
        static Material wallMat, capMat;
        /// <summary>
        /// Order matters here. Area must mark every rectangle before Walls scans the grid, and
        /// wallMat and capMat must be set before Walls calls Run.
        /// </summary>
        public static void Build(Transform parent)
        {
            root = new GameObject("Hollow Cave").transform;
            root.SetParent(parent, false);
            // Seeding Unity's shared random generator makes the random crystal colours,
            // stalagmites, rocks, bones and gold piles in Dressing come out the same on every
            // build.
            Random.InitState(1932);
            // Each call gets a fresh grid, so a second Build does not inherit the previous cave's
            // floor.
            floor = new bool[W, D];
            // Bedrock the cave sits on, so the world never shows through the rock.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(15, -0.06f, 35), new Vector3(200, 0.1f, 200),
                Mats.Solid(new Color(0.02f, 0.015f, 0.015f)), false);
            var floorMat = Mats.Surface(ProcTex.RockAlbedo, ProcTex.RockNormal, new Vector2(4, 4),
                new Color(0.78f, 0.66f, 0.55f), 0.15f, 1.4f);
            foreach (var r in Rooms) Area(r, floorMat, 0.02f);
            // Corridors sit slightly lower than rooms, so where slabs overlap they do not share
            // one plane.
            foreach (var c in Corridors) Area(c, floorMat, 0.015f);
            wallMat = Mats.Surface(ProcTex.RockAlbedo, ProcTex.RockNormal, new Vector2(1, 1),
                new Color(0.5f, 0.42f, 0.36f), 0.1f, 2.2f);
            capMat = Mats.Solid(new Color(0.18f, 0.14f, 0.12f));
            Walls();
            Dressing();
        }
        /// <summary>
        /// Marks the rectangle's cells in floor and lays one thin slab centred over it. For the
        /// Antechamber, w = d = 12, so the slab is centred at C + (0, y, 0) and its texture repeats
        /// 2.4 times each way, one tile per five units.
        /// </summary>
        static void Area(int[] r, Material mat, float y)
        {
            for (int x = r[0]; x < r[2]; x++) for (int z = r[1]; z < r[3]; z++) floor[x - X0, z - Z0] = true;
            float w = r[2] - r[0], d = r[3] - r[1];
            // Reading .material gives this renderer its own copy of the material, so the tiling
            // set below does not change the shared floor material.
            var q = Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(r[0] + w / 2f, y, r[1] + d / 2f),
                new Vector3(w, 0.02f, d), mat, false).GetComponent<Renderer>().material;
            q.mainTextureScale = new Vector2(w / 5f, d / 5f);
            // Keeps the normal map's tiling in step with the albedo when the shader has one.
            if (q.HasProperty("_BumpMap")) q.SetTextureScale("_BumpMap", q.mainTextureScale);
        }
        /// <summary>
        /// Works in two passes. The first steps along x, testing the boundary between rows z-1 and
        /// z. The second steps along z, testing the boundary between columns x-1 and x. Consecutive
        /// boundary cells merge into one run, so a straight wall becomes one cube instead of one
        /// cube per cell.
        /// </summary>
        static void Walls()
        {
            for (int z = Z0; z <= Z0 + D; z++)
            {
                int start = int.MinValue;
                for (int x = X0; x <= X0 + W; x++)
                {
                    // A boundary exists wherever exactly one of the two cells is floor, whichever
                    // side it is on.
                    bool edge = Floor(x, z) != Floor(x, z - 1);
                    if (edge && start == int.MinValue) start = x;
                    // A run closes at the first non-boundary cell or at the last column. On the
                    // Antechamber's south edge, z = -6, cells -6 to 5 are boundary. The run opens
                    // at -6 and closes at x = 6, giving a wall centred at x = 0, 13 long, reaching
                    // from -6.5 to 6.5.
                    if ((!edge || x == X0 + W) && start != int.MinValue)
                    {
                        // The length is one more than the number of boundary cells. The extra half
                        // unit at each end makes the wall meet the perpendicular wall at a corner.
                        Run(new Vector3((start + x) / 2f, 0, z), new Vector3(x - start + 1, 2.8f, 1));
                        start = int.MinValue;
                    }
                }
            }
            for (int x = X0; x <= X0 + W; x++)
            {
                int start = int.MinValue;
                for (int z = Z0; z <= Z0 + D; z++)
                {
                    // The same test turned ninety degrees: it compares a cell with its neighbour
                    // at x - 1.
                    bool edge = Floor(x, z) != Floor(x - 1, z);
                    if (edge && start == int.MinValue) start = z;
                    if ((!edge || z == Z0 + D) && start != int.MinValue)
                    {
                        Run(new Vector3(x, 0, (start + z) / 2f), new Vector3(1, 2.8f, z - start + 1));
                        start = int.MinValue;
                    }
                }
            }
        }
        /// <summary>
        /// Builds one wall cube lifted by half its height so it stands on the floor, plus a darker
        /// cap slab on top.
        /// </summary>
        static void Run(Vector3 local, Vector3 size)
        {
            var g = Mats.Surface(PrimitiveType.Cube, root, C + local + Vector3.up * size.y / 2f, size, wallMat, true);
            // Tiles the rock texture once per three units along the wall's longer side and up its
            // height.
            g.GetComponent<Renderer>().material.mainTextureScale = new Vector2(Mathf.Max(size.x, size.z) / 3f, size.y / 3f);
            var bc = g.GetComponent<BoxCollider>();
            // A BoxCollider's size and centre are in the cube's own units. With the cube scaled to
            // the wall, the collider keeps the wall's footprint but runs from the floor up to four
            // times the wall's height. For a 2.8-high wall, that is 0 to 11.2.
            bc.size = new Vector3(1, 4, 1); bc.center = new Vector3(0, 1.5f, 0);
            // The cap is 0.3 wider than the wall and sits from 2.8 to 3.0 on a standard wall. Its
            // material is swapped for the single shared capMat.
            Mats.Prim(PrimitiveType.Cube, root, C + local + Vector3.up * (size.y + 0.1f),
                new Vector3(size.x + 0.3f, 0.2f, size.z + 0.3f), Color.white, 0f, false)
                .GetComponent<Renderer>().sharedMaterial = capMat;
        }
        /// <summary>
        /// Makes three tilted cubes clustered around the spot, 1, 1.4 and 1.8 times size tall, plus
        /// a point light of the same colour whose reach scales with size. At size 0.8 the light
        /// reaches 6.4 units.
        /// </summary>
        static void Crystal(Vector3 local, Color c, float size = 1f)
        {
            for (int i = 0; i < 3; i++)
            {
                var p = Mats.Prim(PrimitiveType.Cube, root, C + local + new Vector3((i - 1) * 0.3f * size, 0.5f * size, (i % 2) * 0.25f * size),
                    new Vector3(0.25f, 1f + i * 0.4f, 0.25f) * size, c, 2.2f, false);
                p.transform.rotation = Quaternion.Euler((i - 1) * 18f, i * 40f, (i - 1) * 12f);
            }
            var light = new GameObject("Crystal Light").AddComponent<Light>();
            light.transform.SetParent(root, false);
            light.transform.position = C + local + Vector3.up * 1.2f;
            light.type = LightType.Point; light.color = c; light.range = 8f * size; light.intensity = 1.6f;
        }
        /// <summary>
        /// Unity's capsule is two units tall at scale 1, so lifting it by s puts its base on the
        /// floor when its height scale is s. The small random tilt on x and z varies each spike.
        /// </summary>
        static void Stalagmite(Vector3 local, float s)
        {
            var g = Mats.Prim(PrimitiveType.Capsule, root, C + local + Vector3.up * s,
                new Vector3(0.6f * s, s, 0.6f * s), new Color(0.48f, 0.4f, 0.34f), 0f);
            g.transform.rotation = Quaternion.Euler(Random.Range(-6f, 6f), 0, Random.Range(-6f, 6f));
        }
        /// <summary>
        /// Every position here is relative to C and falls inside a room. The stalagmites' range, x
        /// -10 to 10 and z 22 to 34, lies within the Crystal Grotto. The rocks' range, 28 to 42 by
        /// 20 to 36, lies within the Far Grotto.
        /// </summary>
        static void Dressing()
        {
            var teal = new Color(0.35f, 0.95f, 0.85f);
            var magenta = new Color(0.7f, 0.45f, 1f);
            var amber = new Color(1f, 0.7f, 0.3f);
            // The opening shows daylight; a faint falling light near the door.
            var day = new GameObject("Daylight").AddComponent<Light>();
            day.transform.SetParent(root, false);
            day.transform.position = C + new Vector3(0, 4, -4);
            day.type = LightType.Point; day.color = new Color(1f, 0.9f, 0.7f);
            day.range = 14; day.intensity = 1.8f;
            FxParticles.Aura(root, C + new Vector3(0, 2, -5), new Color(1f, 0.9f, 0.7f, 0.4f), 2f, 10f, 0.2f, true);
            // The door's destination is six units south of the mouth, 7.5 units from the mouth's
            // own door. BuildMouth's door points back to C + (0, 0, -2), three units from this
            // one.
            DungeonDoor.Create(root, C + new Vector3(0, 0, -5f), "Climb out of the Hollow Cave", "The Dunes",
                "Back under the sun, north-west of KLD", Regions.HollowMouth + new Vector3(0, 0, -6), "dunes");
            // Crystal groves.
            Crystal(new Vector3(-4, 0, 3), amber, 0.8f);                 // antechamber
            Crystal(new Vector3(4, 0, 18), teal, 0.9f);                  // corridor bend
            // Each of these four crystals picks teal or magenta at random, fixed by the seed set
            // in Build.
            foreach (var p in new[] {new Vector3(-9, 0, 23), new Vector3(9, 0, 33), new Vector3(-8, 0, 34), new Vector3(10, 0, 22)})
                Crystal(p, Random.value < 0.5f ? teal : magenta);        // crystal grotto
            for (int i = 0; i < 10; i++)
                Stalagmite(new Vector3(Random.Range(-10f, 10f), 0, Random.Range(22f, 34f)), Random.Range(0.6f, 1.3f));
            foreach (var p in new[] {new Vector3(28, 0, 20), new Vector3(42, 0, 36), new Vector3(42, 0, 20), new Vector3(28, 0, 36)})
                Crystal(p, amber, 1.1f);                                 // far grotto
            for (int i = 0; i < 6; i++)
                RealmArt.Prop("Rock", root, C + new Vector3(Random.Range(28f, 42f), 0, Random.Range(20f, 36f)),
                    Random.Range(0f, 360f), Random.Range(0.8f, 1.4f), -1);

            // The Throne Hall: dais, columns and the throne.
            var hallC = new Vector3(36, 0, 66);
            for (int i = 0; i < 8; i++)
            {
                // The half-step offset puts the eight columns at 22.5°, 67.5° and so on, so none
                // sits on the hall's axis in front of the throne. The ellipse is 10 wide and 8
                // deep about hallC, inside the hall's cells 22 to 49 by 52 to 75.
                float a = (i + 0.5f) * 45f * Mathf.Deg2Rad;
                Column.Create(root, C + hallC + new Vector3(Mathf.Sin(a) * 10f, 0, Mathf.Cos(a) * 8f), 2.8f, 0.5f,
                    new Color(0.75f, 0.62f, 0.42f), new Color(0.83f, 0.65f, 0.29f), i % 3 == 1 ? 0.4f : 0f);
            }
            // A dais 1.2 high at the back of the hall, with the throne's back slab behind it at z
            // + 9, spanning 1.0 to 3.8 in height.
            Mats.Prim(PrimitiveType.Cube, root, C + hallC + new Vector3(0, 0.6f, 8), new Vector3(5, 1.2f, 2.5f),
                new Color(0.72f, 0.58f, 0.38f));
            Mats.Prim(PrimitiveType.Cube, root, C + hallC + new Vector3(0, 2.4f, 9), new Vector3(3, 2.8f, 0.6f),
                new Color(0.83f, 0.65f, 0.29f), 0.4f, false);
            for (int i = 0; i < 10; i++)
                RealmArt.Prop("Bones", root, C + hallC + new Vector3(Random.Range(-12f, 12f), 0, Random.Range(-9f, 9f)),
                    Random.Range(0f, 360f), 1.1f, -1);
            for (int i = 0; i < 4; i++)
                LootDropProps.GoldPile(root, C + hallC + new Vector3(Random.Range(-11f, 11f), 0, Random.Range(4f, 9f)));
            Crystal(hallC + new Vector3(-12, 0, 8), magenta, 1.3f);
            Crystal(hallC + new Vector3(12, 0, 8), magenta, 1.3f);
            var throne = new GameObject("Throne Glow").AddComponent<Light>();
            throne.transform.SetParent(root, false);
            throne.transform.position = C + hallC + new Vector3(0, 5, 2);
            throne.type = LightType.Point; throne.color = new Color(1f, 0.75f, 0.4f); throne.range = 22; throne.intensity = 1.4f;
        }
        /// <summary>The area around the Hollow Cave's mouth.</summary>
        public static void BuildMouth(Transform parent)
        {
            // o is the mouth's world position. Everything below except the trail's start is placed
            // relative to it.
            var o = Regions.HollowMouth;
            // A local root, so this method leaves the static root used by Build untouched.
            var root = new GameObject("Hollow Cave Mouth").transform;
            root.SetParent(parent, false);
            // The ravine behind, boulders to either side of the opening.
            for (int i = 0; i < 9; i++)
            {
                // Nine boulders sit on an arc from -80° to 80° in 20° steps. The ellipse is 7 wide
                // and 5 deep, centred 2 units behind o. The middle boulder lands at o + (0, 0, 7),
                // and the two ends near x = ±6.9, z = 2.9.
                float a = Mathf.Lerp(-80, 80, i / 8f) * Mathf.Deg2Rad;
                RealmArt.Prop("Boulder", root, o + new Vector3(Mathf.Sin(a) * 7f, 0, Mathf.Cos(a) * 5f + 2f),
                    Random.Range(0f, 360f), Random.Range(0.9f, 1.4f), -1);
            }
            // A black mouth in the rock, with a lintel.
            Mats.Prim(PrimitiveType.Cube, root, o + new Vector3(0, 1.8f, 3), new Vector3(4.5f, 3.6f, 0.2f),
                new Color(0.02f, 0.015f, 0.015f), 0f, false);
            // The lintel spans 3.55 to 4.45 high, just overlapping the top of the 3.6-tall black
            // panel below it.
            Mats.Prim(PrimitiveType.Cube, root, o + new Vector3(0, 4f, 3.2f), new Vector3(6f, 0.9f, 1.6f),
                new Color(0.55f, 0.45f, 0.36f), 0f, false);
            FxParticles.Aura(root, o + new Vector3(0, 1.5f, 2.5f), new Color(1f, 0.75f, 0.35f, 0.5f), 2f, 8f, 0.3f, true);
            var glow = new GameObject("Cave Mouth Glow").AddComponent<Light>();
            glow.transform.SetParent(root, false);
            glow.transform.position = o + new Vector3(0, 2, 1.5f);
            glow.type = LightType.Point; glow.color = new Color(1f, 0.65f, 0.3f);
            glow.range = 9f; glow.intensity = 1.6f;
            // Its destination is C + (0, 0, -2), inside the Antechamber.
            DungeonDoor.Create(root, o + new Vector3(0, 0, 1.5f),
                "Enter the Hollow Cave  ·  combat 15+", "The Hollow Cave", "Something old has woken under the mountains",
                Regions.HollowCaveCenter + new Vector3(0, 0, -2), "hollowcave");
            // A trail of flat stones leading to the mouth, with a signpost at its start.
            var bones = new Vector3(-11f, 0f, 9f);
            var boneCol = new Color(0.8f, 0.7f, 0.54f);
            {
                float dist = (o - bones).magnitude;
                // Stones are laid every 3.4 units from the signpost, stopping 8 units short of the
                // mouth. If the two points are 8 units apart or less, no stones are laid.
                for (float t = 0f; t < dist - 8f; t += 3.4f)
                {
                    // The sideways wobble is on world x only, up to 2 units. At t = 10 it is
                    // sin(0.7) × 2, about 1.29.
                    var p = Vector3.Lerp(bones, o, t / dist) + new Vector3(Mathf.Sin(t * 0.07f) * 2f, 0.03f, 0f);
                    var rb = Mats.Prim(PrimitiveType.Cube, root, p, new Vector3(1.5f, 0.05f, 1.1f), boneCol, 0f, false);
                    rb.transform.rotation = Quaternion.Euler(0f, Random.Range(-25f, 25f), 0f);
                }
            }
            var wood = new Color(0.42f, 0.3f, 0.18f);
            // A post 2.6 tall, standing on the ground at bones.
            Mats.Prim(PrimitiveType.Cube, root, bones + new Vector3(0f, 1.3f, 0f), new Vector3(0.18f, 2.6f, 0.18f), wood);
            // LookRotation aims the board's forward axis at the mouth. The extra 90° about y then
            // lays its 1.8-long side along the line from the post to the mouth.
            Mats.Prim(PrimitiveType.Cube, root, bones + new Vector3(0.6f, 2.2f, 0.4f), new Vector3(1.8f, 0.5f, 0.08f),
                new Color(0.75f, 0.6f, 0.4f), 0f, false).transform.rotation = Quaternion.LookRotation((o - bones).normalized) * Quaternion.Euler(0f, 90f, 0f);
        }
    }
}

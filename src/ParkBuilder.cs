/*
 * Builds the whole park scene as a tree of GameObjects under one new root: Build creates the root,
 * seeds Unity's random generator, then runs the section builders in a fixed order, and finally
 * adds gathering nodes. Every placement is an offset from the park centre C that the helpers P,
 * AddLight and Path convert to world space. The exceptions are lake and fishing positions, which
 * start from the absolute lake centre. The sections share three static fields. Ground must set
 * paveMat before Paths runs, and each Path call bumps pathCount. The maze layout comes from its
 * own fixed-seed generator, so it is the same on every build.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Realm
{
    // Family Park: hedged park with a gate plaza, paths to a lake, Rose Garden, Playground Ruins,
    // Fossil Lawn, Amphitheatre and a treasure maze.
    public static class ParkBuilder
    {
        /// <summary>
        /// Shared trim colours. Gold and Marble recur on columns, arches and lintels, Wood on the
        /// lodge and playground, and Marble scaled below 1 darkens plinths and walls.
        /// </summary>
        static readonly Color Gold = new Color(0.83f, 0.65f, 0.29f), Marble = new Color(0.9f, 0.87f, 0.8f),
                              Hedge = new Color(0.16f, 0.32f, 0.12f), Wood = new Color(0.36f, 0.24f, 0.14f);
        /// <summary>
        /// Shared state for one build. root is replaced on every Build call, paveMat is filled by
        /// Ground and read by Path, and pathCount only ever increments, including across builds.
        /// </summary>
        static Transform root; static Material paveMat; static int pathCount;
        /// <summary>
        /// Park origin. Offsets passed to P, AddLight and Path are relative to this point, while
        /// Mats and Column calls receive C already added.
        /// </summary>
        static Vector3 C => Regions.ParkCenter;

        /// <summary>
        /// Places a named art prop at a park-relative offset under root. Callers that touch the
        /// returned object check it for null first.
        /// </summary>
        static GameObject P(string key, Vector3 local, float yaw, float size = 1f, int variant = -1)
        => RealmArt.Prop(key, root, C + local, yaw, size, variant);

        /// <summary>
        /// Entry point. It returns nothing, so everything built is reached through the "Family
        /// Park" child it adds to parent.
        /// </summary>
        public static void Build(Transform parent)
        {
            // SetParent with false keeps the root's local transform at identity, so world
            // placement rests entirely on the C-based positions below.
            root = new GameObject("Family Park").transform; root.SetParent(parent, false);
            // Every later UnityEngine.Random.Range draw in the section builders comes from this
            // seeded sequence in call order. The same calls give the same scatter each build, but
            // adding or reordering a draw shifts every placement after it.
            Random.InitState(4242);
            // Ground runs before Paths because Path reads paveMat, which Ground creates. The
            // remaining order decides which section consumes which random draws.
            Ground(); Paths(); Boundary(); Gate(); SlayerLodge(); Lake(); RoseGarden();
            PlaygroundRuins(); FossilLawn(); Amphitheatre(); Maze(); Lawns();

            // Date palms to harvest
            GatherNode.DatePalm(root, C + new Vector3(-20, 0, -52), 20, "khalas", "lulu");
            // Each palm takes a world position, a yaw in degrees and one or more variety names.
            // The other palm offers only one variety.
            GatherNode.DatePalm(root, C + new Vector3(22, 0, -44), 80, "khalas", "lulu");
            GatherNode.DatePalm(root, C + new Vector3(-28, 0, -30), 140, "lulu");
            // Fishing spots in the lake
            GatherNode.FishingSpot(root, Regions.LakeCenter + new Vector3(0, 0.07f, -11.5f), "hamour");
            // Height 0.07 puts the spots just above the pond disc, whose top sits near 0.06.
            // Offsets of 11.5 and about 11.4 from the centre stay inside the 13-unit water radius.
            GatherNode.FishingSpot(root, Regions.LakeCenter + new Vector3(11f, 0.07f, 3f), "hamour", "safi");
        }

        // ---------- Treasure maze (hedge maze carved by depth-first search) ----------
        public const int MazeCells = 9;
        /// <summary>
        /// Side of one maze cell in world units, so the 9×9 grid spans 36×36.
        /// </summary>
        public const float MazeCell = 4.0f;
        /// <summary>
        /// South-west corner of the maze grid, relative to the park centre. Cell (x,z) covers
        /// x*4..(x+1)*4 and z*4..(z+1)*4 from here.
        /// </summary>
        public static readonly Vector3 MazeOrigin = new Vector3(-62, 0, 24);
        /// <summary>
        /// World position of the maze goal. 18 is half of 9×4, the middle of centre cell (4,4),
        /// which spans 16..20 on both axes.
        /// </summary>
        public static Vector3 MazeHeart => Regions.ParkCenter + MazeOrigin + new Vector3(18, 0, 18);

        /// <summary>
        /// Carves a perfect maze by randomized depth-first search, opens a 3×3 chamber in the
        /// middle, then emits one hedge block per standing wall and furnishes the entrance and
        /// goal.
        /// </summary>
        static void Maze()
        {
            // n and s only shorten the constants. All wall indices below are grid lines, not
            // cells.
            int n = MazeCells; float s = MazeCell;
            // As the carving code uses it, east[x,z] is the wall along grid line z under cell
            // column x. z=0 is the outer south edge and z=n the outer north edge.
            var east = new bool[n, n + 1];   // wall between cell (x,z) and (x,z+1)  (north wall)
            // As used below, north[x,z] is the wall along grid line x beside cell row z. x=0 is
            // the outer west edge and x=n the outer east edge.
            var north = new bool[n + 1, n];  // wall between cell (x,z) and (x+1,z)  (east wall)
            // Every wall starts standing. Carving only ever clears entries.
            for (int x = 0; x < n; x++) for (int z = 0; z <= n; z++) east[x, z] = true;
            for (int x = 0; x <= n; x++) for (int z = 0; z < n; z++) north[x, z] = true;
            var visited = new bool[n, n];
            // A separate System.Random with a fixed seed makes the maze layout independent of how
            // many Unity random draws happened earlier in Build.
            var rng = new System.Random(1971);
            var stack = new Stack<Vector2Int>();
            // With n=9, integer division gives column 4, the middle of the south row. The start
            // cell is marked visited before the loop so it is never re-entered.
            stack.Push(new Vector2Int(n / 2, 0)); visited[n / 2, 0] = true; // entrance on south wall
            // This is the recursive backtracker done with an explicit stack. It extends from the
            // top cell to a random unvisited neighbour, or pops on a dead end. Because the grid is
            // connected, every cell gets visited, and the carved passages form a tree with exactly
            // one route between any two cells.
            while (stack.Count > 0)
            {
                // Peek, not Pop, keeps the cell on the stack so the search can return to it after
                // exhausting a branch.
                var cur = stack.Peek();
                var nbs = new List<Vector2Int>();
                // Vector2Int.up is (0,1), so the y component stands for the grid's z axis.
                var dirs = new[] { Vector2Int.up, Vector2Int.down, Vector2Int.left, Vector2Int.right };
                foreach (var d in dirs)
                {
                    var nb = cur + d;
                    // Neighbours outside the grid or already visited are skipped. If all four are
                    // skipped, the cell is a dead end.
                    if (nb.x < 0 || nb.y < 0 || nb.x >= n || nb.y >= n || visited[nb.x, nb.y]) continue;
                    nbs.Add(nb);
                }
                // Dead end: backtrack one cell. The loop ends when the stack empties back past the
                // start cell.
                if (nbs.Count == 0) { stack.Pop(); continue; }
                // Trace: from (4,0) to (4,1), next.y > cur.y clears east[4,1], the line between
                // rows 0 and 1. From (4,1) to (3,1), the last branch clears north[4,1], the line
                // between columns 3 and 4.
                var next = nbs[rng.Next(nbs.Count)];
                // remove the wall between cur and next
                if (next.y > cur.y) east[cur.x, next.y] = false;
                else if (next.y < cur.y) east[cur.x, cur.y] = false;
                else if (next.x > cur.x) north[next.x, cur.y] = false;
                else north[cur.x, cur.y] = false;
                // Marking on push rather than on pop means no cell is ever pushed twice.
                visited[next.x, next.y] = true; stack.Push(next);
            }
            // open entrance cell edge on south wall (z=0)
            east[n / 2, 0] = false;
            // open the final approach to a 3×3 goal chamber around the centre cell so the heart is reachable
            int half = n / 2;
            for (int gx = half - 1; gx <= half + 1; gx++)
                for (int gz = half - 1; gz <= half + 1; gz++)
                {
                    if (gz > half - 1) east[gx, gz] = false;     // northern walls
                    if (gx > half - 1) north[gx, gz] = false;    // eastern walls
                }

            // Tiling (2,1) suits the long, short hedge blocks. The same material is shared by
            // every maze segment.
            var hedgeMat = Mats.Surface(ProcTex.GrassAlbedo, ProcTex.GrassNormal, new Vector2(2, 1), new Color(0.5f, 0.72f, 0.45f), 0.05f, 2f);
            // Emit a hedge segment for every remaining wall
            for (int z = 0; z <= n; z++) for (int x = 0; x < n; x++)
                {
                    // One block per standing wall. A 9×9 grid has at most 90 horizontal and 90
                    // vertical wall positions.
                    if (!east[x, z]) continue;
                    // a and b are grid corners in maze-local units. Seg adds MazeOrigin and C.
                    Vector3 a = new Vector3(x * s, 0, z * s), b = new Vector3((x + 1) * s, 0, z * s);
                    Seg(a, b, ref hedgeMat);
                }
            for (int x = 0; x <= n; x++) for (int z = 0; z < n; z++)
                {
                    if (!north[x, z]) continue;
                    Vector3 a = new Vector3(x * s, 0, z * s), b = new Vector3(x * s, 0, (z + 1) * s);
                    Seg(a, b, ref hedgeMat);
                }

            // Marble entrance arch with a gold trim strip
            Vector3 arch = MazeOrigin + new Vector3((n / 2 + 0.5f) * s, 0, -0.2f);
            // The arch centres on the entrance cell, x = 4.5×4 = 18, and sits 0.2 outside the
            // south edge. Columns at ±2.2 flank the 4-unit opening.
            Column.Create(root, C + arch + new Vector3(-2.2f, 0, 0), 3f, 0.30f, Marble, Gold);
            Column.Create(root, C + arch + new Vector3(2.2f, 0, 0), 3f, 0.30f, Marble, Gold);
            // The lintel sits at 3.2, above the 3-unit columns. It is 5 wide so it spans both
            // column centres 4.4 apart.
            Mats.Prim(PrimitiveType.Cube, root, C + arch + new Vector3(0, 3.2f, 0), new Vector3(5f, 0.4f, 0.6f), Marble);
            // At -0.32, the strip sits just in front of the lintel's south face, which lies 0.3
            // from its centre.
            Mats.Prim(PrimitiveType.Cube, root, C + arch + new Vector3(0, 3.2f, -0.32f), new Vector3(5f, 0.10f, 0.04f), Gold, 0.4f);

            // Goal plinth inside the 3x3 chamber
            Vector3 heart = MazeHeart - C;
            // Heart is made park-relative again, because the helpers below add C themselves. A
            // cylinder scale of 9 gives a 9-unit disc inside the 12-unit chamber.
            Mats.Prim(PrimitiveType.Cylinder, root, C + heart + new Vector3(0, 0.03f, 0), new Vector3(9f, 0.03f, 9f), Marble * 0.85f);
            GatherNode.DatePalm(root, C + heart + new Vector3(-3.5f, 0, 3.5f), 30, "lulu", "khenaizi");
            GatherNode.DatePalm(root, C + heart + new Vector3(3.5f, 0, 3.5f), 150, "khalas", "khenaizi");
            // The chest stands 2.5 north of the heart, between the two palms at z +3.5, with a yaw
            // of 180.
            TreasureChest.Create(root, C + heart + new Vector3(0, 0, 2.5f), 180);
            // AddLight takes a park-relative offset, so heart is passed without C.
            AddLight(heart + new Vector3(0, 3f, 0), new Color(1f, 0.85f, 0.6f), 12, 1.6f);
            for (int i = 0; i < 6; i++)
            {
                // Flowers stay in the southern part of the plinth (z -4..-1 from the heart), clear
                // of the chest. They use Unity's seeded generator, not the maze generator.
                var p = heart + new Vector3(Random.Range(-4f, 4f), 0, Random.Range(-4f, -1f));
                P("Flowers", p, Random.Range(0f, 360f), 1.2f);
            }
        }

        // ---------- Ground & paths ----------
        static void Ground()
        {
            // Outer desert
            var sand = Mats.Surface(ProcTex.SandAlbedo, ProcTex.SandNormal, new Vector2(40, 40), new Color(0.78f, 0.74f, 0.72f), 0.08f, 0.9f);
            // The slab is centred 0.05 down with 0.1 thickness, so its top is at y=0 across a
            // 320×320 square.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(0, -0.05f, 0), new Vector3(320, 0.1f, 320), sand);
            // Park grass base (the boundary hedge rectangle)
            var grass = Mats.Surface(ProcTex.GrassAlbedo, ProcTex.GrassNormal, new Vector2(30, 30), new Color(0.95f, 1f, 0.9f), 0.06f, 1.1f);
            // Used as the full edge of the cube below, so the grass covers ±69 around the centre.
            float half = 138;
            // Centred at 0.005 with thickness 0.02, the grass top sits at 0.015, just above the
            // sand.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(0, 0.005f, 0), new Vector3(half, 0.02f, half), grass);
            // This is stored for Path. Tiling (1,6) repeats the tiles along each slab's length.
            paveMat = Mats.Surface(ProcTex.TileAlbedo, ProcTex.TileNormal, new Vector2(1, 6), new Color(0.98f, 0.92f, 0.82f), 0.25f, 1.1f);
        }

        /// <summary>
        /// Lays a flat paved slab from a to b, both park-relative. b must differ from a in x or z,
        /// or there is no heading to face.
        /// </summary>
        static void Path(Vector3 a, Vector3 b, float width)
        {
            // y is dropped so the slab stays level even when the endpoints differ in height. The
            // counter drives the height stagger below.
            var dir = b - a; dir.y = 0; float len = dir.magnitude; pathCount++;
            // The height cycles through 8 levels from 0.025 to 0.039, so overlapping slabs at
            // joints and crossings never share one exact height. The length adds width/4 at each
            // end so consecutive slabs overlap.
            var seg = Mats.Surface(PrimitiveType.Cube, root, C + (a + b) * 0.5f + Vector3.up * (0.025f + pathCount % 8 * 0.002f),
                      new Vector3(width, 0.02f, len + width * 0.5f), paveMat);
            // LookRotation aligns the cube's local z, the long axis, with the path direction.
            seg.transform.rotation = Quaternion.LookRotation(dir.normalized);
        }

        /// <summary>
        /// Lays every paved route: a spur to the maze, the plaza and gate walk, a ring around the
        /// lake, and four spokes out to the neighbourhoods.
        /// </summary>
        static void Paths()
        {
            // Rose garden → maze path, plaza pavement, gate → plaza
            Path(Regions.RoseGarden - C + new Vector3(-1, 0, 7), MazeOrigin + new Vector3(18f, 0, -1.5f), 3f); // to maze
            // The plaza is 40×18 centred at z=-56, covering z -65..-47. It uses its own tile
            // material with coarser tiling rather than paveMat.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(0, 0.02f, -56), new Vector3(40, 0.02f, 18f),
                         Mats.Surface(ProcTex.TileAlbedo, ProcTex.TileNormal, new Vector2(8, 4), new Color(1f, 0.94f, 0.84f), 0.25f, 1.1f));
            // The 6-wide walk runs from the gate opening up to z=-22, across the plaza.
            Path(new Vector3(0, 0, -64), new Vector3(0, 0, -22f), 6f); // gate to plaza
            // Lake ring road
            Vector3 lk = Regions.LakeCenter - C;
            // There are 28 chords at radius 17.5. Each chord is 2×17.5×sin(π/28) ≈ 3.92 long, so
            // each slab is about 5.7 with the 1.8 overlap Path adds.
            for (int i = 0; i < 28; i++)
            {
                // x uses Sin and z uses Cos, so angle 0 is the ring's +z (north) point.
                // Consecutive a and b share endpoints, which closes the loop.
                float a = i * Mathf.PI * 2 / 28f, b = (i + 1) * Mathf.PI * 2 / 28f;
                Path(lk + new Vector3(Mathf.Sin(a) * 17.5f, 0, Mathf.Cos(a) * 17.5f), lk + new Vector3(Mathf.Sin(b) * 17.5f, 0, Mathf.Cos(b) * 17.5f), 3.6f);
            }
            // Lake → rose garden / playground / amphitheatre / fossil lawn spokes
            Path(lk + new Vector3(-17.5f, 0, 0), Regions.RoseGarden - C + new Vector3(10, 0, -2), 3.4f);
            // The spokes start on the ring at its west, east and north points. The fourth starts
            // at (12.25, 12.25), close to the 45° point, where 17.5/√2 ≈ 12.37.
            Path(lk + new Vector3(17.5f, 0, 0), Regions.Playground - C + new Vector3(-9, 0, 4), 3.4f);
            Path(lk + new Vector3(0, 0, 17.5f), Regions.AmphitheatreCenter - C + new Vector3(0, 0, -10f), 4f);
            Path(lk + new Vector3(12.25f, 0, 12.25f), Regions.FossilLawn - C + new Vector3(-10, 0, -8), 3.4f);
        }

        // ---------- Boundary hedge & gates ----------
        static void Boundary()
        {
            // b is the half-size of the fenced square. Hedge runs sit on x=±b and z=±b.
            float b = Regions.ParkHalf;
            // Coarser than the maze hedge: tiling (8,1) suits the much longer runs.
            var hedgeMat = Mats.Surface(ProcTex.GrassAlbedo, ProcTex.GrassNormal, new Vector2(8, 1), new Color(0.55f, 0.75f, 0.5f), 0.05f, 2f);
            // Each run is a 1.6-thick, 2.6-tall block centred 1.3 up, so its base rests on the
            // ground. It keeps its collider, so the boundary blocks movement.
            void Run(Vector3 a, Vector3 e)
            {
                var seg = Mats.Surface(PrimitiveType.Cube, root, C + (a + e) * 0.5f + Vector3.up * 1.3f, new Vector3(1.6f, 2.6f, (e - a).magnitude), hedgeMat, keepCollider: true);
                var d = e - a; seg.transform.rotation = Quaternion.LookRotation(d.normalized);
            }
            // North, west and east sides are single runs. The south side is split in two to leave
            // an opening.
            Run(new Vector3(-b, 0, b), new Vector3(b, 0, b)); Run(new Vector3(-b, 0, -b), new Vector3(-b, 0, b));
            Run(new Vector3(b, 0, -b), new Vector3(b, 0, b)); Run(new Vector3(-b, 0, -b), new Vector3(-6, 0, -b));
            // The two south runs stop at x=±6, leaving a 12-unit opening where Gate puts its
            // columns at ±5.5.
            Run(new Vector3(6, 0, -b), new Vector3(b, 0, -b));
            // The loop variable serves as x along the north and south sides and as z along the
            // west and east sides. Props stand 4 units outside the hedge every 7 units.
            for (float z = -b; z <= b; z += 7f)
            {
                // C# remainder keeps the sign, so an odd negative z gives -1 and becomes a Palm.
                // Only values whose integer part is even give a Tree.
                P((int)z % 2 == 0 ? "Tree" : "Palm", new Vector3(z, 0, b + 4f), z * 13f, Random.Range(0.9f, 1.2f));
                P("Tree", new Vector3(-b - 4f, 0, z), z * 7f, Random.Range(0.9f, 1.2f));
                P("Tree", new Vector3(b + 4f, 0, z), z * 11f, Random.Range(0.9f, 1.2f));
                // South-side palms skip |z| ≤ 12 so the gate opening and its approach stay clear.
                if (Mathf.Abs(z) > 12f) P("Palm", new Vector3(z, 0, -b - 4f), z * 5f, Random.Range(0.9f, 1.1f));
            }
        }

        /// <summary>
        /// Dresses the south opening with a marble arch, then the plaza outside it: a waystone, a
        /// lantern avenue, a kiosk merchant, benches, wandering townsfolk and an overhead light.
        /// </summary>
        static void Gate()
        {
            float b = Regions.ParkHalf;
            // Arched gate over the south opening
            Column.Create(root, C + new Vector3(-5.5f, 0, -b), 6.5f, 0.55f, Marble, Gold);
            // The columns at ±5.5 sit just inside the 12-unit hedge gap.
            Column.Create(root, C + new Vector3(5.5f, 0, -b), 6.5f, 0.55f, Marble, Gold);
            // The lintel at 7.2 spans 13.5, covering both 6.5-high columns. The gold strip below
            // sits on its outer face, 0.66 south.
            Mats.Prim(PrimitiveType.Cube, root, C + new Vector3(0, 7.2f, -b), new Vector3(13.5f, 0.7f, 1.3f), Marble);
            Mats.Prim(PrimitiveType.Cube, root, C + new Vector3(0, 7.2f, -b - 0.66f), new Vector3(13.5f, 0.14f, 0.05f), Gold, 0.4f);
            P("CFlagWide", new Vector3(-3f, 6.8f, -b - 0.5f), 0, 0.7f);
            P("CFlagWide", new Vector3(3f, 6.8f, -b - 0.5f), 0, 0.7f);
            // Arguments are an id, a display name, a subtitle, a world position and a yaw.
            Waystone.Build(root, "park", "Family Park", "Slayer hunting grounds  ·  Master Jaber's lodge by the gate", C + new Vector3(-8, 0, -55), 90);
            // Lantern walk + palms down the plaza
            for (float z = -60f; z <= -26f; z += 8.5f)
                foreach (float x in new[] { -4.5f, 4.5f })
                {
                // z takes -60, -51.5, -43, -34.5 and -26, because 8.5 adds exactly in float,
                // giving 10 lanterns on two sides. Particles and light are added only when the
                // lantern prop exists.
                if (P("Lantern", new Vector3(x, 0, z), 0) != null)
                {
                    FxParticles.Lantern(C + new Vector3(x, 3.05f, z), root);
                    // AddLight returns the Light so a Flicker component can be attached to its
                    // object.
                    AddLight(new Vector3(x, 3.1f, z), new Color(1f, 0.66f, 0.32f), 10, 1.5f).gameObject.AddComponent<Flicker>();
                }
                // Palms stand at x=±9, outside the lanterns, and 4 units further north. They are
                // placed whether or not the lantern appeared.
                P("Palm", new Vector3(x * 2, 0, z + 4), z * 9, 0.9f);
            }
            // Park kiosk
            P("Stall", new Vector3(-16, 0, -52), 90, 1.1f, 1);
            // The merchant stands 2.4 east of the stall at the same z and yaw.
            TownNpc.Spawn(root, "TownCleric", C + new Vector3(-13.6f, 0, -52), 90, "Umm Saif", "Park kiosk", NpcRole.Merchant, "park");
            P("Bench", new Vector3(-14, 0, -60f), 0, 1f, 1);
            P("Bench", new Vector3(14, 0, -62f), 0, 1f, 1);
            string[] folk = { "TownMonk", "TownCleric", "TownRogue", "TownRanger", "TownMonk" };
            // Five townsfolk share one spawn centre on the plaza, each with its own index.
            for (int i = 0; i < folk.Length; i++) Townsfolk.Create(root, folk[i], i, C + new Vector3(0, 0, -56), 9);
            // One wide, soft light (range 24) over the plaza centre.
            AddLight(new Vector3(0, 6, -56), new Color(1f, 0.75f, 0.45f), 24, 1.1f);
        }

        /// <summary>
        /// Builds an open lodge at the Slayer lodge node: six posts, a roof, trim, banners, a fire,
        /// a skull post, a sword rack, the Slayer Master and a task board.
        /// </summary>
        static void SlayerLodge()
        {
            // Cozy hunter's lodge at the Slayer lodge node, just outside the gate.
            Vector3 o = Regions.SlayerLodge - C;
            // Three posts at x -4, 0 and 4 times two rows. 6.4f is exactly twice 3.2f, so -3.2 +
            // 6.4 lands exactly on 3.2 and the second row is kept.
            for (int i = 0; i < 3; i++)
                for (float z = -3.2f; z <= 3.2f; z += 6.4f)
                    Column.Create(root, C + o + new Vector3(-4f + i * 4f, 0, z), 4.2f, 0.32f, Wood * 1.6f, Gold);
            // The roof slab at 4.7 rests on the 4.2-high posts. The narrower block above forms a
            // raised ridge.
            Mats.Prim(PrimitiveType.Cube, root, C + o + new Vector3(0, 4.7f, 0), new Vector3(10.4f, 0.4f, 8f), new Color(0.12f, 0.10f, 0.09f));
            Mats.Prim(PrimitiveType.Cube, root, C + o + new Vector3(0, 5.3f, 0), new Vector3(10.6f, 0.9f, 5.6f), new Color(0.16f, 0.12f, 0.10f)).transform.localRotation = Quaternion.identity;
            // Trim strips sit just past the slab's south edge (half-depth 4) and west edge
            // (half-width 5.2).
            Mats.Prim(PrimitiveType.Cube, root, C + o + new Vector3(0, 4.92f, -4.02f), new Vector3(10.4f, 0.1f, 0.05f), Gold, 0.4f);
            Mats.Prim(PrimitiveType.Cube, root, C + o + new Vector3(-5.22f, 4.92f, 0), new Vector3(0.05f, 0.1f, 8f), Gold, 0.4f);
            P("CBanner", o + new Vector3(-5.6f, 0.2f, -3.2f), 270, 0.55f);
            P("CBanner", o + new Vector3(-5.6f, 0.2f, 3.2f), 270, 0.55f);
            FxParticles.Campfire(C + o + new Vector3(1.5f, 0, 0), root);
            // The light sits over the same spot as the campfire particles and the CookingFire
            // below.
            AddLight(o + new Vector3(1.5f, 1.2f, 0), new Color(1f, 0.55f, 0.2f), 11, 2.2f).gameObject.AddComponent<Flicker>();
            // A cylinder with y scale 1.1 is 2.2 tall. Centred at 1.1 it tops out at 2.2, where
            // the skull is placed.
            Mats.Prim(PrimitiveType.Cylinder, root, C + o + new Vector3(4f, 1.1f, 2.2f), new Vector3(0.18f, 1.1f, 0.18f), Wood);
            P("Skull", o + new Vector3(4f, 2.2f, 2.2f), 250, 0.55f);
            for (int i = 0; i < 3; i++)
            {
                // Three swords at z -2.4, -1.8 and -1.2. The rotation replaces the yaw with 180
                // roll and a ±8° fan, and is applied only when the prop exists.
                var sword = P("ItemSword", o + new Vector3(3.6f, 0.2f, -2.4f + i * 0.6f), 90);
                if (sword != null) sword.transform.rotation = Quaternion.Euler(0, 90, 180 + (i - 1) * 8);
            }
            // The rail is centred at z=-1.8 with length 2.2, so it spans -2.9..-0.7 behind all
            // three swords.
            Mats.Prim(PrimitiveType.Cube, root, C + o + new Vector3(3.6f, 0.9f, -1.8f), new Vector3(0.12f, 0.12f, 2.2f), Wood);
            CookingFire.Create(root, C + o + new Vector3(1.5f, 0, 0));
            TownNpc.Spawn(root, "DuneHunter", C + o + new Vector3(-3.2f, 0, 0), 270, "Master Jaber",
                "Slayer Master of the Circle", NpcRole.SlayerMaster);
            // Pinned task board
            TownNpc.Board(root, C + o + new Vector3(-1f, 0, 5.6f), 200);
        }

        // ---------- Lake ----------
        static void Lake()
        {
            // lk is an absolute world position. Mats and FX calls take it directly, while P and
            // AddLight get lk - C.
            var lk = Regions.LakeCenter;
            float r = 13f;
            var water = Mats.Surface(ProcTex.WaterAlbedo, ProcTex.WaterNormal, new Vector2(4, 4), new Color(0.85f, 1f, 1f), 0.92f, 0.7f);
            // Cylinder scale 26 gives radius 13. Scale y 0.02 is 0.04 thick, so centred at 0.04
            // its top is near 0.06.
            var pond = Mats.Surface(PrimitiveType.Cylinder, root, lk + new Vector3(0, 0.04f, 0),
                       new Vector3(r * 2f, 0.02f, r * 2f), water);
            pond.AddComponent<WaterRipple>();
            // Marble lakeshore wall ring
            for (int i = 0; i < 36; i++)
            {
                // 36 chords at radius 13.3 hug the water's edge. Shared angles close the ring.
                float a = i * Mathf.PI * 2 / 36f, b = (i + 1) * Mathf.PI * 2 / 36f;
                var pa = new Vector3(Mathf.Sin(a) * (r + 0.3f), 0, Mathf.Cos(a) * (r + 0.3f));
                var pb = new Vector3(Mathf.Sin(b) * (r + 0.3f), 0, Mathf.Cos(b) * (r + 0.3f));
                // The extra 0.1 in length overlaps neighbouring segments. The segment is 0.8 wide
                // and 0.36 tall.
                var seg = Mats.Prim(PrimitiveType.Cube, root, lk + (pa + pb) * 0.5f + Vector3.up * 0.18f, new Vector3(0.8f, 0.36f, (pb - pa).magnitude + 0.1f), Marble * 0.85f, keepCollider: true);
                // The collider set below has a local height of 8 and a centre at 4. With a y scale
                // of 0.36, as the segment size suggests, it reaches about 2.9 units above the
                // wall.
                seg.transform.rotation = Quaternion.LookRotation((pb - pa).normalized);
                // heighten collider so the lake is never walkable
                var bc = seg.GetComponent<BoxCollider>(); bc.size = new Vector3(1, 8, 1); bc.center = new Vector3(0, 4, 0);
            }
            // Fountain centerpiece
            P("Fountain", lk - C + new Vector3(0, 0.05f, 0), 0, 1.3f);
            // Particles take a world position, so lk is used without subtracting C.
            FxParticles.Fountain(lk + new Vector3(0, 1.6f, 0), root);
            AddLight(lk - C + new Vector3(0, 2.5f, 0), new Color(0.5f, 0.75f, 1f), 14, 1.6f);
            // Lily pads and reeds
            for (int i = 0; i < 18; i++)
            {
                // Normalising gives only a direction. The radius 4.5..11.8 keeps pads off the
                // fountain and inside the 13-unit water edge.
                var o = UnityEngine.Random.insideUnitCircle.normalized * Random.Range(4.5f, r - 1.2f);
                P("Lilypad", lk - C + new Vector3(o.x, 0.07f, o.y), Random.Range(0f, 360f), Random.Range(0.8f, 1.3f));
            }
            for (int i = 0; i < 26; i++)
            {
                // 6.2831855 is 2π. The reed radius 14.1..15.2 falls outside the 13.3 wall and
                // inside the ring road's inner edge at 15.7.
                float a = Random.Range(0f, 6.2831855f);
                var o = new Vector3(Mathf.Sin(a), 0, Mathf.Cos(a)) * (r + Random.Range(1.1f, 2.2f));
                P("Reeds", lk - C + o, Random.Range(0f, 360f), Random.Range(0.8f, 1.3f));
            }
            // Duck flotilla
            for (int i = 0; i < 6; i++) Duck.Create(root, lk, Random.Range(5f, r - 2f), i);
            // 8 benches around the lake, facing the fountain
            for (int i = 0; i < 8; i++)
            {
                // The angles 22.5, 67.5 and onward step by 45° and fall between the spokes at 0°,
                // 90° and 270°. Radius 20.5 is beyond the ring road's outer edge at 19.3.
                float a = (i + 0.5f) * 45f;
                var o = Quaternion.Euler(0, a, 0) * Vector3.forward * 20.5f;
                // Euler(0,a,0)·forward is (sin a, 0, cos a), the same convention as the ring. A
                // yaw of a+180 turns each bench toward the fountain, and i%2 alternates two bench
                // variants.
                P("Bench", lk - C + o, a + 180, 1f, i % 2);
            }
        }

        // ---------- Neighborhood: Rose Garden ----------
        static void LowHedge(Vector3 center, float w, float d)
        {
            // Four 0.8-tall, 0.7-thick walls on the edges of a w×d rectangle. The long sides span
            // the full width, so corners overlap rather than leave gaps.
            Color c = new Color(0.2f, 0.38f, 0.14f);
            Mats.Prim(PrimitiveType.Cube, root, C + center + new Vector3(0, 0.4f, d / 2), new Vector3(w, 0.8f, 0.7f), c);
            Mats.Prim(PrimitiveType.Cube, root, C + center + new Vector3(0, 0.4f, -d / 2), new Vector3(w, 0.8f, 0.7f), c);
            Mats.Prim(PrimitiveType.Cube, root, C + center + new Vector3(w / 2, 0.4f, 0), new Vector3(0.7f, 0.8f, d), c);
            Mats.Prim(PrimitiveType.Cube, root, C + center + new Vector3(-w / 2, 0.4f, 0), new Vector3(0.7f, 0.8f, d), c);
        }

        static void RoseGarden()
        {
            // Each quadrant is 8×8 centred at ±8, covering 4..12 from the centre, which leaves an
            // 8-wide cross of open ground for the pergola.
            Vector3 o = Regions.RoseGarden - C;
            // Four parterre hedge quadrants with flower beds
            foreach (float qx in new[] { -8f, 8f }) foreach (float qz in new[] { -8f, 8f })
            {
                Vector3 q = o + new Vector3(qx, 0, qz);
                LowHedge(q, 8f, 8f);
                // A 3×3 bed grid at 2.4 spacing: i%3 picks the column and i/3 the row. i = 0, 3,
                // 6, the first column, gets Berries and the rest Flowers.
                for (int i = 0; i < 9; i++)
                    P(i % 3 == 0 ? "Berries" : "Flowers", q + new Vector3(-2.4f + (i % 3) * 2.4f, 0, -2.4f + (i / 3) * 2.4f), i * 40f, Random.Range(1f, 1.5f));
            }
            // Marble pergola ring at the centre
            for (int i = 0; i < 6; i++)
            {
                float a = i * Mathf.PI * 2 / 6f;
                // Six columns at 60° steps on radius 3.6, which fits inside the 8-wide central
                // cross.
                Column.Create(root, C + o + new Vector3(Mathf.Sin(a) * 3.6f, 0, Mathf.Cos(a) * 3.6f), 3.4f, 0.24f, Marble, Gold);
            }
            // A cap disc, a flattened dome and a gold finial stack above the 3.4-tall columns.
            Mats.Prim(PrimitiveType.Cylinder, root, C + o + new Vector3(0, 3.95f, 0), new Vector3(8.4f, 0.18f, 8.4f), Marble);
            Mats.Prim(PrimitiveType.Sphere, root, C + o + new Vector3(0, 4f, 0), new Vector3(7.2f, 2.6f, 7.2f), Marble * 0.95f);
            Mats.Prim(PrimitiveType.Sphere, root, C + o + new Vector3(0, 5.35f, 0), Vector3.one * 0.5f, Gold, 0.5f);
            // Central plinth + bench
            Mats.Prim(PrimitiveType.Cylinder, root, C + o + new Vector3(0, 0.08f, 0), new Vector3(7.8f, 0.08f, 7.8f), Marble * 0.8f);
            // The bench is scaled 0.9 and sits just south of centre, under the pergola.
            P("Bench", o + new Vector3(0, 0, -1.2f), 0, 0.9f, 0);
            // Ornamental trees ring outside the hedges
            for (int i = 0; i < 6; i++)
                P("Tree", o + new Vector3(Random.Range(-16f, 16f), 0, (i % 2 == 0 ? -1 : 1) * Random.Range(14f, 18f)), i * 60, Random.Range(0.8f, 1.1f));
            // The light sits at pergola height over the centre.
            AddLight(o + new Vector3(0, 3f, 0), new Color(1f, 0.8f, 0.6f), 12, 1.2f);
        }

        // ---------- Playground Ruins ----------
        static void PlaygroundRuins()
        {
            // The playground sits on a 22×18 dust pad. Everything below is offset from o.
            Vector3 o = Regions.Playground - C;
            var dust = Mats.Surface(ProcTex.SandAlbedo, ProcTex.SandNormal, new Vector2(4, 4), new Color(0.95f, 0.88f, 0.75f), 0.05f, 1f);
            Mats.Surface(PrimitiveType.Cube, root, C + o + new Vector3(0, 0.03f, 0), new Vector3(22f, 0.03f, 18f), dust);

            Color steel = new Color(0.62f, 0.2f, 0.16f), sand = new Color(0.2f, 0.32f, 0.55f), ochre = new Color(0.8f, 0.62f, 0.2f), rust = new Color(0.45f, 0.45f, 0.48f);
            // Slide tower: four posts, deck, roof and a slide
            Vector3 sw = o + new Vector3(-6, 0, 4);
            foreach (float x in new[] { -0.8f, 0.8f }) foreach (float z in new[] { -0.8f, 0.8f })
                    Mats.Prim(PrimitiveType.Cylinder, root, C + sw + new Vector3(x, 1.5f, z), new Vector3(0.18f, 1.5f, 0.18f), rust);
            // Of the slide tower, only the deck keeps its collider.
            Mats.Prim(PrimitiveType.Cube, root, C + sw + new Vector3(0, 3f, 0), new Vector3(2f, 0.15f, 2f), sand, keepCollider: true);
            Mats.Prim(PrimitiveType.Cube, root, C + sw + new Vector3(0, 3.9f, 0), new Vector3(2.2f, 0.15f, 2.2f), steel);
            // Tilted 38°, the 4.6-long slide drops about 4.6×sin38° ≈ 2.8. Centred at 1.55, its
            // top reaches roughly 3, the deck height.
            Mats.Prim(PrimitiveType.Cube, root, C + sw + new Vector3(0, 1.55f, -3f), new Vector3(1.1f, 0.12f, 4.6f), ochre).transform.localRotation = Quaternion.Euler(-38, 0, 0);
            // Swing A-frame with two chains and a seat
            Vector3 fr = o + new Vector3(5, 0, 5);
            // The loop value is used as x: legs at x ±3, each pair splayed ±18° in z to form an A.
            foreach (float z in new[] { -3f, 3f })
            {
                Mats.Prim(PrimitiveType.Cylinder, root, C + fr + new Vector3(z, 1.6f, -0.6f), new Vector3(0.16f, 1.7f, 0.16f), steel).transform.localRotation = Quaternion.Euler(-18, 0, 0);
                Mats.Prim(PrimitiveType.Cylinder, root, C + fr + new Vector3(z, 1.6f, 0.6f), new Vector3(0.16f, 1.7f, 0.16f), steel).transform.localRotation = Quaternion.Euler(18, 0, 0);
            }
            // Rotated 90° about z, the bar lies along x. Scale y 3.1 gives length 6.2, spanning
            // both leg pairs at 3.2 high.
            Mats.Prim(PrimitiveType.Cylinder, root, C + fr + new Vector3(0, 3.2f, 0), new Vector3(0.14f, 3.1f, 0.14f), steel).transform.localRotation = Quaternion.Euler(0, 0, 90);
            // The chains at x -1.6 and -1.1 are 2 long centred at 2.2, reaching from the seat at
            // 1.2 up to the bar at 3.2. The seat is centred between them at -1.35.
            for (int i = 0; i < 2; i++) Mats.Prim(PrimitiveType.Cylinder, root, C + fr + new Vector3(-1.6f + i * 0.5f, 2.2f, 0), new Vector3(0.03f, 1f, 0.03f), rust);
            Mats.Prim(PrimitiveType.Cube, root, C + fr + new Vector3(-1.35f, 1.2f, 0), new Vector3(0.8f, 0.08f, 0.35f), sand);
            // A second seat lies on the ground, turned 35°.
            Mats.Prim(PrimitiveType.Cube, root, C + fr + new Vector3(1.6f, 0.08f, 0.9f), new Vector3(0.8f, 0.08f, 0.35f), sand).transform.localRotation = Quaternion.Euler(0, 35, 0);
            // Jungle gym: 3×3 climbing frame
            Vector3 jg = o + new Vector3(4, 0, -4.5f);
            // Nine 2.5-tall posts on a 2-unit grid. Only the corner post at (2,2) leans 22°.
            for (int x = 0; x <= 2; x++) for (int z = 0; z <= 2; z++)
                {
                    var bar = Mats.Prim(PrimitiveType.Cylinder, root, C + jg + new Vector3(-2f + x * 2f, 1.25f, -2f + z * 2f), new Vector3(0.12f, 1.25f, 0.12f), ochre);
                    if (x == 2 && z == 2) bar.transform.localRotation = Quaternion.Euler(0, 0, 22);
                }
            // y is only a row index. Each pass adds one 4-long top rail along x and one along z at
            // height 2.5, forming a grid over the posts.
            for (int y = 0; y <= 2; y++)
            {
                Mats.Prim(PrimitiveType.Cylinder, root, C + jg + new Vector3(0, 2.5f, -2f + y * 2f), new Vector3(0.1f, 2f, 0.1f), ochre).transform.localRotation = Quaternion.Euler(0, 0, 90);
                Mats.Prim(PrimitiveType.Cylinder, root, C + jg + new Vector3(-2f + y * 2f, 2.5f, 0), new Vector3(0.1f, 2f, 0.1f), ochre).transform.localRotation = Quaternion.Euler(90, 0, 0);
            }
            // If the given size is the cube's scale, the local collider (1.05, 20, 1.05) becomes
            // about 4.8×4×4.8 in world units, centred at 0.1.
            Mats.Prim(PrimitiveType.Cube, root, C + jg + new Vector3(0, 0.1f, 0), new Vector3(4.6f, 0.2f, 4.6f), Wood, keepCollider: true).GetComponent<BoxCollider>().size = new Vector3(1.05f, 20f, 1.05f);
            // Fallen plank on a rubble block
            Mats.Prim(PrimitiveType.Cube, root, C + o + new Vector3(-5, 0.45f, -5), new Vector3(0.4f, 0.12f, 4.4f), steel).transform.localRotation = Quaternion.Euler(12, 30, 0);
            Mats.Prim(PrimitiveType.Cube, root, C + o + new Vector3(-5, 0.25f, -5), new Vector3(0.5f, 0.5f, 0.5f), rust);
            P("DeadTree", o + new Vector3(-9, 0, -7), 40);
            P("Log", o + new Vector3(8.5f, 0, 0), 70, 1.1f);
            P("MossStump", o + new Vector3(-9.5f, 0, 6), 0, 1.1f);
            // A soft light (intensity 1.0) with range 16 covers the 22×18 pad.
            AddLight(o + new Vector3(0, 4f, 0), new Color(1f, 0.7f, 0.45f), 16, 1.0f);
        }

        // ---------- Fossil Lawn ----------
        static void FossilLawn()
        {
            // A large skeleton is built from primitives, then smaller bone props, rocks and
            // birches are scattered with seeded random draws.
            Vector3 o = Regions.FossilLawn - C;
            Color bone = new Color(0.86f, 0.82f, 0.7f);
            // Large skeleton: vertebra chain + rib cage + skull
            for (int i = 0; i < 9; i++)
            {
                // Nine vertebrae run along x from -8 to 8. The height 0.6 + 0.3·sin(0.4i) rises to
                // about 0.9 near i=4 and falls slightly by i=8.
                var v = o + new Vector3(-8 + i * 2f, 0.6f + Mathf.Sin(i * 0.4f) * 0.3f, 0);
                Mats.Prim(PrimitiveType.Sphere, root, C + v, new Vector3(1.2f, 0.9f, 0.9f), bone);
                // Ribs on vertebrae 1..6 only, on both sides. The height 1.8 - 0.2|i-3.5| peaks at
                // 1.7 for i=3 and 4 and drops to 1.3 at i=1 and 6. Each rib tilts ±35° outward.
                if (i > 0 && i < 7) foreach (float s in new[] { -1f, 1f })
                    {
                        Mats.Prim(PrimitiveType.Capsule, root, C + v + new Vector3(0, 1.4f, s * 1.4f), new Vector3(0.35f, 1.8f - Mathf.Abs(i - 3.5f) * 0.2f, 0.35f), bone).transform.localRotation = Quaternion.Euler(s * 35, 0, 0);
                    }
            }
            // The skull sits beyond the last vertebra at x=8, facing along the spine.
            P("Skull", o + new Vector3(10.5f, 0, 0), 90, 2.2f);
            // Smaller scattered skeletons
            for (int s = 0; s < 6; s++)
                P("Bones", o + new Vector3(Random.Range(-12f, 12f), 0, Random.Range(-10f, 10f)), Random.Range(0f, 360f), 1.3f);
            // Rocks and birches scatter wider than the bones. Birches alternate sides with |z| of
            // 12..18.
            for (int i = 0; i < 7; i++)
                P("MossRock", o + new Vector3(Random.Range(-16f, 16f), 0, Random.Range(-14f, 14f)), Random.Range(0f, 360f), Random.Range(1f, 2.2f));
            for (int i = 0; i < 5; i++)
                P("Birch", o + new Vector3(Random.Range(-18f, 18f), 0, (i % 2 == 0 ? 1 : -1) * Random.Range(12f, 18f)), i * 50, Random.Range(0.9f, 1.2f));
            P("Boulder", o + new Vector3(-15, 0, 12), 30, 0.7f);
        }

        // ---------- Amphitheatre ----------
        static void Amphitheatre()
        {
            // Stage, four seating tiers, a colonnade, braziers and bones are built around o.
            Vector3 o = Regions.AmphitheatreCenter - C;
            Color stone = new Color(0.72f, 0.68f, 0.6f);
            // Stage circle
            Mats.Surface(PrimitiveType.Cylinder, root, C + o + new Vector3(0, 0.12f, 0), new Vector3(20f, 0.12f, 20f), Mats.Surface(ProcTex.RockAlbedo, ProcTex.RockNormal, new Vector2(5, 5), new Color(0.9f, 0.85f, 0.78f), 0.2f, 1.2f));
            // Banked tiers of stone benches, 4 concentric rings
            for (int ringi = 0; ringi < 4; ringi++)
            {
                // Tier radii are 12.5, 14.1, 15.7 and 17.3, just beyond the 10-radius stage.
                // Heights step from 0.5 to 2.0, so outer rows stand higher.
                float rad = 12.5f + ringi * 1.6f, h = 0.5f + ringi * 0.5f;
                for (int i = 0; i < 16; i++)
                {
                    // The sweep from -100° to +100° about +z is split into 16 arcs of 12.5°. i/16f
                    // ends exactly at +100 on the last arc.
                    float a = Mathf.Lerp(-100f, 100f, i / 16f) * Mathf.Deg2Rad, b = Mathf.Lerp(-100f, 100f, (i + 1) / 16f) * Mathf.Deg2Rad;
                    var pa = new Vector3(Mathf.Sin(a) * rad, 0, Mathf.Cos(a) * rad);
                    var pb = new Vector3(Mathf.Sin(b) * rad, 0, Mathf.Cos(b) * rad);
                    // Skipped arcs shift one step per ring: ring 0 skips 3 and 10, ring 1 skips 2
                    // and 9, ring 2 skips 1, 8 and 15, ring 3 skips 0, 7 and 14. This leaves
                    // diagonal aisles.
                    if ((i + ringi) % 7 == 3) continue; // aisle
                    // Each block is h tall, centred at h/2 so it stands on the ground. The colour
                    // brightens 3% per ring.
                    var seg = Mats.Prim(PrimitiveType.Cube, root, C + o + (pa + pb) * 0.5f + Vector3.up * h * 0.5f, new Vector3(1.6f, h, (pb - pa).magnitude + 0.08f), stone * (0.9f + ringi * 0.03f), keepCollider: true);
                    seg.transform.rotation = Quaternion.LookRotation((pb - pa).normalized);
                }
            }
            // Colonnade of seven columns behind the stage
            for (int i = 0; i < 7; i++)
            {
                // Seven columns from 130° to 230° at radius 11.5 stand on the -z side, opposite
                // the seating, which is centred on +z.
                float a = Mathf.Lerp(130f, 230f, i / 6f) * Mathf.Deg2Rad;
                Column.Create(root, C + o + new Vector3(Mathf.Sin(a) * 11.5f, 0, Mathf.Cos(a) * 11.5f), 5.5f, 0.42f, Marble, Gold, i % 3 == 1 ? 0.45f : (i % 3 == 2 ? 0.2f : 0));
            }
            // Torch braziers at four points
            foreach (float t in new[] { 60f, 120f, 240f, 300f })
            {
                // Braziers at radius 9.6 sit just inside the stage edge, two on each side of the
                // stage.
                var p = o + Quaternion.Euler(0, t, 0) * Vector3.forward * 9.6f;
                Mats.Prim(PrimitiveType.Cylinder, root, C + p + Vector3.up * 0.6f, new Vector3(0.9f, 0.6f, 0.9f), new Color(0.2f, 0.17f, 0.15f));
                FxParticles.Campfire(C + p + Vector3.up * 1.2f, root);
                AddLight(p + Vector3.up * 2f, new Color(1f, 0.5f, 0.18f), 10, 1.8f).gameObject.AddComponent<Flicker>();
            }
            // The stage top is 0.24 high, so bones at 0.25 rest on it.
            P("Bones", o + new Vector3(4, 0.25f, 3), 40, 1.2f);
            P("Bones", o + new Vector3(-5, 0.25f, -2), 160, 1f);
        }

        // ---------- Scattered ornamental neighborhood props ----------
        static void Lawns()
        {
            // Rejection sampling: up to 400 random tries fill at most 70 props. Rejected tries
            // still consume random draws, and fewer than 70 are placed if too many land in
            // excluded zones.
            int placed = 0;
            for (int guard = 0; guard < 400 && placed < 70; guard++)
            {
                // Samples are park-relative. The exclusion checks below compare the world point w
                // against absolute region centres.
                var p = new Vector3(Random.Range(-60f, 60f), 0, Random.Range(-44f, 60f));
                var w = C + p;
                if ((w - Regions.LakeCenter).magnitude < 22) continue;
                if ((w - Regions.RoseGarden).magnitude < 18) continue;
                if ((w - Regions.Playground).magnitude < 15) continue;
                if ((w - Regions.FossilLawn).magnitude < 12) continue;
                if ((w - Regions.AmphitheatreCenter).magnitude < 20) continue;
                // This keeps the 10-wide lane north of the gate, south of z=-20, free of props.
                if (Mathf.Abs(p.x) < 5 && p.z < -20) continue; // gate lane
                // The maze box with a 3-unit margin is x -65..-23 and z 21..63. Since samples stop
                // at z=60, only the x bounds and the lower z bound ever reject.
                if (p.x > MazeOrigin.x - 3f && p.x < MazeOrigin.x + MazeCells * MazeCell + 3f && p.z > MazeOrigin.z - 3f && p.z < MazeOrigin.z + MazeCells * MazeCell + 3f) continue;
                // Species cycle by the count placed, not by tries: 0 Palm, 1 Birch, 2 Bush, 3
                // Flowers, 4 Tree. 70 props give 14 of each.
                string key = placed % 5 == 0 ? "Palm" : placed % 5 == 1 ? "Birch" : placed % 5 == 2 ? "Bush" : placed % 5 == 3 ? "Flowers" : "Tree";
                // Bushes and flowers get a larger scale range (1.1–1.7) than the trees
                // (0.85–1.15).
                P(key, p, Random.Range(0f, 360f), key == "Bush" || key == "Flowers" ? Random.Range(1.1f, 1.7f) : Random.Range(0.85f, 1.15f));
                placed++;
            }
        }

        /// <summary>
        /// Adds a point light at a park-relative offset under root and returns it so callers can
        /// attach components.
        /// </summary>
        static Light AddLight(Vector3 local, Color c, float range, float intensity)
        {
            // The world position is set after parenting, so the light lands at C + local whatever
            // root's transform is.
            var go = new GameObject("Park Light"); go.transform.SetParent(root, false);
            go.transform.position = C + local;
            var l = go.AddComponent<Light>(); l.type = LightType.Point; l.color = c; l.range = range; l.intensity = intensity;
            return l;
        }

        // One collidable hedge segment of the maze between two wall corners.
        static void Seg(Vector3 a, Vector3 b, ref Material hedgeMat)
        {
            // Maze-local corners become park-relative here. C is added when the block is created.
            Vector3 mid = MazeOrigin + (a + b) * 0.5f;
            // The axis is decided by x: a horizontal wall stretches along x, otherwise along z.
            // One extra unit of length overlaps half a unit past each corner, so walls that meet
            // close their corners.
            Vector3 size = Mathf.Abs(b.x - a.x) > 0.1f ? new Vector3(Mathf.Abs(b.x - a.x) + 1f, 2.3f, 1f) : new Vector3(1f, 2.3f, Mathf.Abs(b.z - a.z) + 1f);
            // Centred at half of its 2.3 height, the block stands on the ground and keeps a
            // collider so the maze can't be walked through.
            Mats.Surface(PrimitiveType.Cube, root, C + mid + Vector3.up * 2.3f / 2, size, hedgeMat, keepCollider: true);
        }
    }
}

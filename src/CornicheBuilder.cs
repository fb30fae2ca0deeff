/*
 * Builds the Marina & Corniche region once, under a single root object, as sand, sea, promenade,
 * mall, tower, jetty, flag, gate, skyline and gathering nodes. Build creates the root and seeds
 * Unity's random generator, then each builder adds children in a fixed order. All builders share
 * the static root and the centre C. Most positions are offsets from C, added either by the helpers
 * P, Box and AddLight or written out as C + offset. Promenade, Beach and Skyline draw from the one
 * seeded random stream, so their layouts depend on running in this order.
 */
using UnityEngine;

namespace Realm
{
    // The Marina & Corniche — a long walk along the sea, with towers far away behind it.
    //   beach & sea road · the promenade · Marina Mall colonnade ·
    //   the fountain plaza · the tower · the flag · the South Gate · the skyline.
    public static class CornicheBuilder
    {
        /// <summary>
        /// Set by Build and used by every helper and builder, so Build must run before any of them;
        /// a second Build call points it at a new root.
        /// </summary>
        static Transform root;
        /// <summary>
        /// Read afresh from Regions on each use; the offsets in this file are relative to it, so
        /// (10, 0, -28) means ten units east of the centre along the road line.
        /// </summary>
        static Vector3 C { get { return Regions.CornicheCenter; } }

        /// <summary>
        /// Places an art prop by key at an offset from C. Callers that go on to attach effects
        /// check the result for null first.
        /// </summary>
        static GameObject P(string key, Vector3 local, float yaw, float size = 1f, int variant = -1)
        {
            return RealmArt.Prop(key, root, C + local, yaw, size, variant);
        }

        /// <summary>
        /// Shorthand for a coloured cube at an offset from C; solid is passed through to Mats.Prim.
        /// </summary>
        static GameObject Box(Vector3 local, Vector3 size, Color c, float emission = 0f, bool solid = false)
        {
            return Mats.Prim(PrimitiveType.Cube, root, C + local, size, c, emission, solid);
        }

        static readonly Color Gold = new Color(0.830f, 0.650f, 0.290f);
        static readonly Color Stone = new Color(0.900f, 0.850f, 0.760f);
        static readonly Color White = new Color(0.940f, 0.930f, 0.900f);

        public static void Build(Transform parent)
        {
            root = new GameObject("Corniche").transform;
            root.SetParent(parent, false);
            // A fixed seed makes the random palms, parasols, rocks and skyline the same on every
            // build. Adding or removing a Random call in an earlier builder shifts every later
            // random placement.
            Random.InitState(5150);
            Ground();
            Sea();
            Promenade();
            Beach();
            Mall();
            MallTower();
            Pier();
            FlagPole();
            SouthGate();
            Skyline();
            GatheringSpots();
        }

        // Things to gather on the waterfront: fish off the shore and the jetty,
        // pearls at the beds, dates by the date palms, mangroves on the shore,
        // and a fire for the cooking skill.
        static void GatheringSpots()
        {
            float[] xs = { -96f, -64f, -16f, 22f, 64f, 98f };
            for (int i = 0; i < xs.Length; i++)
            {
                GatherNode.FishingSpot(root, C + new Vector3(xs[i], 0.06f, 29f), new[] { "hamour", "safi" });
            }
            GatherNode.FishingSpot(root, C + new Vector3(-36.4f, 0.06f, 34f), new[] { "hamour", "safi", "kanaad" });
            GatherNode.FishingSpot(root, C + new Vector3(-43.6f, 0.06f, 46f), new[] { "hamour", "safi", "kanaad" });
            GatherNode.FishingSpot(root, C + new Vector3(-40f, 0.06f, 63.6f), new[] { "safi", "kanaad", "sherry" });
            GatherNode.PearlBed(root, C + new Vector3(-43.8f, 0.06f, 28f), new[] { "seedpearl", "gulfpearl" });
            GatherNode.PearlBed(root, C + new Vector3(-36.2f, 0.06f, 52f), new[] { "seedpearl", "gulfpearl", "danapearl" });
            GatherNode.PearlBed(root, C + new Vector3(-36.2f, 0.06f, 60f), new[] { "gulfpearl", "danapearl" });
            GatherNode.PearlBed(root, C + new Vector3(46f, 0.06f, 29f), new[] { "seedpearl", "gulfpearl" });
            GatherNode.PearlBed(root, C + new Vector3(86f, 0.06f, 29f), new[] { "seedpearl" });
            GatherNode.DatePalm(root, C + new Vector3(-6f, 0f, -14f), 30f, new[] { "khalas", "lulu" });
            GatherNode.DatePalm(root, C + new Vector3(30f, 0f, -16f), 120f, new[] { "lulu", "khenaizi" });
            CookingFire.Create(root, Regions.MallPlaza + new Vector3(18f, 0f, 8f), true);
            float[] mangroves = { -104f, -97f, -90f, -83f, -76f };
            for (int i = 0; i < mangroves.Length; i++)
            {
                GatherNodes.Tree(root, C + new Vector3(mangroves[i], 0f, 25.5f + mangroves[i] % 2f), "Tree", 0.55f, "Mangrove", new[] { "mangrove" });
            }
        }

        static void Ground()
        {
            Material wall = Mats.Surface(ProcTex.SandAlbedo, ProcTex.SandNormal, new Vector2(50f, 50f), new Color(0.95f, 0.9f, 0.82f), 0.08f, 0.8f);
            // A sand slab 340 by 200 under the region, centred 60 behind C, with its top at y 0 so
            // other surfaces sit just above it.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(0f, -0.05f, -60f), new Vector3(340f, 0.1f, 200f), wall);

            // Grass strip behind the promenade
            Material boardwalk = Mats.Surface(ProcTex.GrassAlbedo, ProcTex.GrassNormal, new Vector2(60f, 6f), new Color(0.95f, 1f, 0.9f), 0.06f, 1.1f);
            // Grass 224 by 24 centred at z -10, so it runs from z -22 up to the promenade's inner
            // curb near z 2.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(0f, 0.01f, -10f), new Vector3(224f, 0.02f, 24f), boardwalk);

            // The coastal road
            Material mud = Mats.Surface(ProcTex.MudAlbedo, ProcTex.MudNormal, new Vector2(1f, 1f), new Color(0.32f, 0.30f, 0.30f), 0.35f, 0.3f);
            Material asphalt = Mats.Surface(ProcTex.PavingAlbedo, ProcTex.PavingNormal, new Vector2(1f, 1f), new Color(0.82f, 0.78f, 0.7f), 0.2f, 1f);
            // The road runs at z -28 in two pieces, from x -100 to -70 and from -10 to 100. The
            // gap between them is where the marble plaza (x -68 to -12) crosses the road.
            RoadKit.Road(root, new[] { C + new Vector3(-100f, 0f, -28f), C + new Vector3(-84f, 0f, -28f), C + new Vector3(-70f, 0f, -27f) }, 10f, mud, asphalt, 1.6f, false, true, 0.035f, 0.22f);
            RoadKit.Road(root, new[] { C + new Vector3(-10f, 0f, -27f), C + new Vector3(10f, 0f, -28f), C + new Vector3(100f, 0f, -28f) }, 10f, mud, asphalt, 1.6f, true, false, 0.035f, 0.22f);

            // Round planted islands at both ends of the road
            foreach (float sx in new[] { -1f, 1f })
            {
                // Three stacked discs, each slightly higher than the one below so it shows on top:
                // a 22-wide asphalt rim, a 20-wide mud bed and a 7-wide asphalt base for the palm.
                Mats.Surface(PrimitiveType.Cylinder, root, C + new Vector3(sx * 100f, 0.016f, -28f), new Vector3(22f, 0.02f, 22f), asphalt);
                Mats.Surface(PrimitiveType.Cylinder, root, C + new Vector3(sx * 100f, 0.02f, -28f), new Vector3(20f, 0.02f, 20f), mud);
                Mats.Surface(PrimitiveType.Cylinder, root, C + new Vector3(sx * 100f, 0.06f, -28f), new Vector3(7f, 0.08f, 7f), asphalt);
                RealmArt.Prop("Palm", root, C + new Vector3(sx * 100f, 0.08f, -28f), 0f, 1.1f, -1);
            }
            // x takes 25 values from -96 to 96. Those from -72 to -8 are skipped because the plaza
            // paving covers the road there, which leaves 16 dashes.
            for (float x = -96f; x <= 96f; x += 8f)
            {
                if (x < -72f || x > -8f) // the plaza crosses the road
                {
                    Box(new Vector3(x, 0.045f, -28f), new Vector3(3f, 0.02f, 0.25f), new Color(0.9f, 0.85f, 0.6f), 0.2f);
                }
            }

            // Paved paths from the road down to the promenade
            Material arch = Mats.Surface(ProcTex.PavingAlbedo, ProcTex.PavingNormal, new Vector2(1f, 1f), new Color(0.95f, 0.9f, 0.8f), 0.2f, 1f);
            foreach (float vx in new[] { -40f, 10f, 60f })
            {
                // Each path starts at z -23, the road's edge (-28 plus half its 10 width), and
                // ends at z 3 by the promenade's inner curb.
                RoadKit.Road(root, new[] { C + new Vector3(vx, 0f, -23f), C + new Vector3(vx, 0f, -10f), C + new Vector3(vx, 0f, 3f) }, 3.2f, arch, null, 0f, false, false, 0.04f, 0.22f);
            }
            // A road on to the South Gate
            RoadKit.Road(root, new[]
            {
                C + new Vector3(72f, 0f, -33f), C + new Vector3(71f, 0f, -44f), Regions.SouthGate + new Vector3(0f, 0f, 6f)
            }, 4f, arch, asphalt, 1.2f, false, true, 0.035f, 0.22f);
        }

        static void Sea()
        {
            Material water = Mats.Surface(ProcTex.WaterAlbedo, ProcTex.WaterNormal, new Vector2(30f, 20f), new Color(0.75f, 0.95f, 1.05f), 0.95f, 0.8f);
            // The sea slab spans x -200 to 200 and z 27 to 213, so it begins just inside the foam
            // line and the z 29 fishing spots lie on the water.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(0f, 0.02f, 120f), new Vector3(400f, 0.02f, 186f), water).AddComponent<WaterRipple>();

            // Foam line at the shore
            Box(new Vector3(0f, 0.05f, 27.6f), new Vector3(240f, 0.02f, 0.8f), new Color(0.85f, 0.95f, 1f), 0.3f);

            // A sun over the sea
            GameObject sun = Mats.Prim(PrimitiveType.Sphere, root, C + new Vector3(-30f, 60f, 200f), Vector3.one * 14f, new Color(1f, 0.95f, 0.85f), 2.2f);
            // The glowing sphere casts no shadow over the scene.
            sun.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        static void Promenade()
        {
            Material tile = Mats.Surface(ProcTex.TileAlbedo, ProcTex.TileNormal, new Vector2(70f, 4f), new Color(1f, 0.95f, 0.88f), 0.3f, 1f);
            // Tiles 13 deep centred at z 9.5 cover z 3 to 16, between the curbs at 2.9 and 16.1.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(0f, 0.025f, 9.5f), new Vector3(224f, 0.02f, 13f), tile);
            // Stone curb and sea parapet
            Box(new Vector3(0f, 0.12f, 16.1f), new Vector3(224f, 0.24f, 0.5f), Stone);
            Box(new Vector3(0f, 0.12f, 2.9f), new Vector3(224f, 0.24f, 0.4f), Stone);
            // Lamps, palms, benches along the walk
            int i = 0;
            // From -104 to 104 in steps of 13 gives 17 stations. i counts stations, not lanterns,
            // so i keeps advancing even when a lantern prop is missing.
            for (float x = -104f; x <= 104f; x += 13f)
            {
                if (P("Lantern", new Vector3(x, 0f, 15.2f), 0f) != null)
                {
                    FxParticles.Lantern(C + new Vector3(x, 3.05f, 15.2f), root);
                    // Only every other lantern (i even) gets a real flickering light; the others
                    // have particles only.
                    if (i % 2 == 0)
                    {
                        AddLight(new Vector3(x, 3.20f, 14.6f), new Color(1, 0.72f, 0.40f), 14f, 1.6f).gameObject.AddComponent<Flicker>();
                    }
                }
                // Palm variants cycle through 0 to 3, and yaw turns 37 degrees per station so the
                // palms do not all face one way.
                P("Palm", new Vector3(x + 6f, 0f, 3.8f), i * 37f, 1.05f, i % 4);
                if (i % 2 == 1)
                {
                    // Benches sit only at odd stations, so i % 2 here is always 1.
                    P("Bench", new Vector3(x + 2f, 0f, 13.8f), 180f, 1f, i % 2);
                }
                i++;
            }
            // Open ground for the explorers — not by the flag pole or the plaza
            for (int k = 0; k < 40; k++)
            {
                // 40 tries at random spots between the road and the promenade. Rejected tries
                // place nothing, so fewer than 40 props appear.
                Vector3 at = new Vector3(Random.Range(-104f, 104f), 0f, Random.Range(-20f, 0f));
                // Converts the flag pole's world x to a local offset and keeps an 8-unit clear
                // band around it.
                if (Mathf.Abs(at.x - (Regions.FlagPole.x - C.x)) < 8f) { continue; }
                // x from -68 to -12 is the marble plaza (centre -40, width 56).
                if (at.x > -68f && at.x < -12f) { continue; }
                // The kind cycles with k: palm, flowers, bush, then berries.
                P(k % 4 == 0 ? "Palm" : k % 4 == 1 ? "Flowers" : k % 4 == 2 ? "Bush" : "Berries",
                    at, Random.Range(0, 360f), Random.Range(0.9f, 1.4f));
            }
            // Street light between the lamps
            AddLight(new Vector3(40f, 8f, 8f), new Color(1f, 0.75f, 0.5f), 40f, 0.8f);
            AddLight(new Vector3(-90f, 8f, 8f), new Color(1f, 0.75f, 0.5f), 40f, 0.8f);
        }

        static void Beach()
        {
            // Lifeguard towers with red canopies
            Color canopyRed = new Color(0.75f, 0.18f, 0.15f);
            Color wood = new Color(0.55f, 0.42f, 0.3f);
            // Lifeguard towers stand at z 21, on the sand between the promenade parapet and the
            // shore.
            float[] towers = { -90f, -10f, 50f, 95f };
            for (int i = 0; i < towers.Length; i++)
            {
                Vector3 t = new Vector3(towers[i], 0f, 21f);
                foreach (float lx in new[] { -0.8f, 0.8f })
                {
                    foreach (float lz in new[] { -0.8f, 0.8f })
                    {
                        // Four white legs at the corners of a 1.6 square, 2.8 tall, which carry
                        // the wooden platform at y 2.9.
                        Box(t + new Vector3(lx, 1.4f, lz), new Vector3(0.18f, 2.8f, 0.18f), White);
                    }
                }
                Box(t + new Vector3(0f, 2.9f, 0f), new Vector3(2.2f, 0.2f, 2.2f), wood, 0f, true);
                Box(t + new Vector3(0f, 3.5f, 0.9f), new Vector3(2.2f, 1.0f, 0.12f), canopyRed);
                Box(t + new Vector3(0f, 4.6f, 0f), new Vector3(2.6f, 0.12f, 2.6f), canopyRed);
                Box(t + new Vector3(1.4f, 5.4f, 0f), new Vector3(0.05f, 1.6f, 0.05f), White);
                Box(t + new Vector3(1.75f, 5.9f, 0f), new Vector3(0.7f, 0.45f, 0.03f), new Color(0.95f, 0.8f, 0.2f));
            }
            // Parasols down the beach
            for (int k = 0; k < 16; k++)
            {
                Vector3 at = new Vector3(Random.Range(-100f, 100f), 0f, Random.Range(19f, 25f));
                // Regions.PierX is the jetty's x, the px in Pier.
                if (Mathf.Abs(at.x - Regions.PierX) < 6f) { continue; } // keep clear of the jetty
                // Canopy colours cycle with k through sand, blue and orange.
                Color c = k % 3 == 0 ? new Color(0.90f, 0.85f, 0.75f)
                        : k % 3 == 1 ? new Color(0.20f, 0.45f, 0.65f)
                        : new Color(0.85f, 0.45f, 0.20f);
                Box(at + new Vector3(0f, 1.2f, 0f), new Vector3(0.08f, 2.4f, 0.08f), White);
                GameObject canopy = Mats.Prim(PrimitiveType.Sphere, root, C + at + new Vector3(0f, 2.4f, 0f), new Vector3(2.6f, 0.5f, 2.6f), c);
                // Sets shadows on explicitly, unlike the sun and skyline, which turn them off.
                canopy.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                // Lounger
                Box(at + new Vector3(1.4f, 0.3f, -0.4f), new Vector3(0.7f, 0.15f, 1.9f), White).transform.localRotation = Quaternion.Euler(-8f, Random.Range(-20f, 20f), 0f);
            }
            for (int k = 0; k < 12; k++)
            {
                // Rocks are scattered at z 24 to 27, along the water's edge just short of the foam
                // line.
                P("Rock", new Vector3(Random.Range(-100f, 100f), 0f, Random.Range(24f, 27f)), Random.Range(0f, 360f), Random.Range(0.5f, 1f));
            }
        }

        static void Mall()
        {
            // Turns the mall's world position into an offset from C so the helpers can add C back.
            Vector3 m = Regions.MarinaMall - C;
            Material glass = Mats.Facade(new Vector2(9f, 1f), new Color(0.75f, 0.9f, 1f), 1.2f);

            // Two-storey colonnade
            Box(m + new Vector3(0f, 7f, 0f), new Vector3(54f, 14f, 22f), Stone, 0f, true);
            // One band of glass per storey, centred at heights 4.6 and 10.4, each 3.2 tall.
            foreach (float by in new[] { 4.6f, 10.4f })
            {
                Mats.Surface(PrimitiveType.Cube, root, C + m + new Vector3(0f, by, 11.05f), new Vector3(52f, 3.2f, 0.1f), glass);
                Mats.Surface(PrimitiveType.Cube, root, C + m + new Vector3(-27.05f, by, 0f), new Vector3(0.1f, 3.2f, 20f), glass);
                Mats.Surface(PrimitiveType.Cube, root, C + m + new Vector3(27.05f, by, 0f), new Vector3(0.1f, 3.2f, 20f), glass);
            }
            // Gold cornice and three domes on the roof
            Box(m + new Vector3(0f, 14.2f, 11.2f), new Vector3(54.4f, 0.3f, 0.3f), Gold, 0.4f);
            Box(m + new Vector3(0f, 8.0f, 11.2f), new Vector3(54.4f, 0.15f, 0.2f), Gold, 0.3f);
            // Unity's cylinder is 2 units tall at scale 1, so each 0.6 drum spans y 14 to 15.2 and
            // its squashed sphere dome sits on top, topped by a gold ball at 18.3.
            foreach (float x in new[] { -16f, 0f, 16f })
            {
                Mats.Prim(PrimitiveType.Cylinder, root, C + m + new Vector3(x, 14.6f, 0f), new Vector3(8f, 0.6f, 8f), Stone);
                // The middle dome is warmer in colour; the side domes are stone slightly darkened.
                Mats.Prim(PrimitiveType.Sphere, root, C + m + new Vector3(x, 15.2f, 0f), new Vector3(7.5f, 6f, 7.5f), x == 0f ? new Color(0.92f, 0.86f, 0.70f) : Stone * 0.97f);
                Mats.Prim(PrimitiveType.Sphere, root, C + m + new Vector3(x, 18.3f, 0f), Vector3.one * 0.6f, Gold, 0.8f);
            }
            // The entrance
            Box(m + new Vector3(0f, 4.5f, 12f), new Vector3(12f, 9f, 2f), Stone);
            Box(m + new Vector3(0f, 3.0f, 13.05f), new Vector3(7f, 6f, 0.1f), new Color(1f, 0.85f, 0.6f), 1.2f); // open doorway glow
            Box(m + new Vector3(0f, 9.2f, 13.1f), new Vector3(12.2f, 0.3f, 0.2f), Gold, 0.5f);
            for (int i = 0; i < 4; i++)
            {
                // Four columns at x -7.5, -2.5, 2.5 and 7.5, z 18, under the front edge of the
                // awning.
                Column.Create(root, C + m + new Vector3(-7.5f + i * 5f, 0f, 18f), 6f, 0.4f, Stone, Gold, 0f);
            }
            // Awning over the entrance
            Box(m + new Vector3(0f, 6.3f, 16.0f), new Vector3(17f, 0.4f, 6f), Stone);
            Box(m + new Vector3(0f, 6.55f, 19.0f), new Vector3(17f, 0.12f, 0.1f), Gold, 0.4f);
            AddLight(m + new Vector3(0f, 5f, 16f), new Color(1f, 0.8f, 0.55f), 18f, 2f);

            // The fountain plaza
            Vector3 pl = Regions.MallPlaza - C;
            Material marble = Mats.Surface(ProcTex.MarbleAlbedo, ProcTex.MarbleNormal, new Vector2(10f, 6f), new Color(1f, 0.96f, 0.9f), 0.3f, 1f);
            // The marble sits at a fixed offset from C, not from pl. It spans x -68 to -12 and z
            // -46 to -4, which is the gap the road, its dashes and the random props all leave
            // open.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(-40f, 0.03f, -25f), new Vector3(56f, 0.02f, 42f), marble);
            P("Fountain", pl + new Vector3(0f, 0.03f, -2f), 0f, 1.4f);
            FxParticles.Fountain(C + pl + new Vector3(0f, 1.6f, -2f), root);
            AddLight(pl + new Vector3(0f, 2.5f, -2f), new Color(0.55f, 0.8f, 1f), 14f, 1.6f);
            foreach (float x in new[] { -22f, 22f })
            {
                foreach (float z in new[] { -8f, 8f })
                {
                    Mats.Prim(PrimitiveType.Cylinder, root, C + pl + new Vector3(x, 0.4f, z), new Vector3(3f, 0.4f, 3f), Stone);
                    // Yaw x*z gives ±176 degrees, so diagonal corners face the same way and
                    // neighbouring ones face opposite ways.
                    P("Palm", pl + new Vector3(x, 0.8f, z), x * z, 0.9f);
                }
            }
            Waystone.Build(root, "corniche", "Marina & Corniche", "The waterfront  ·  Marina Mall, the beach and the South Gate", C + pl + new Vector3(-12f, 0f, 10f), 0f);

            // The Marina, at the fountain: Latifa sells jewels and outfits, the bank opens on the corner, Captain Rashid gives quests.
            TownNpc.Spawn(root, "TownRogue", C + pl + new Vector3(-12f, 0f, -10f), 90f, "Latifa", "Marina jeweller and outfitter", NpcRole.Merchant, "marina", null);
            P("Stall", pl + new Vector3(-14.5f, 0f, -10f), 90f, 1.1f, 2);
            TownNpc.Spawn(root, "TownCleric", C + pl + new Vector3(12f, 0f, -10f), 270f, "Teller Omar", "Bank of the Watch, Marina branch", NpcRole.Banker, null, null);
            // A dark counter with a gold top beside the banker.
            Box(pl + new Vector3(14f, 0.55f, -10f), new Vector3(1f, 1.1f, 3f), new Color(0.3f, 0.22f, 0.15f), 0f, true);
            Box(pl + new Vector3(14f, 1.12f, -10f), new Vector3(1.1f, 0.06f, 3.1f), Gold, 0.3f);
            TownNpc.Spawn(root, "SandKnight", C + pl + new Vector3(8f, 0f, 12f), 200f, "Captain Rashid", "Coastguard of the Corniche", NpcRole.QuestGiver, null, "rashid");
            for (int i = 0; i < 4; i++)
            {
                // i % 2 * 12 picks x -6 or 6, and i < 2 picks the north row (z 6, facing 180) or
                // the south row (z -10, facing 0).
                P("Bench", pl + new Vector3(-6f + i % 2 * 12f, 0f, i < 2 ? 6f : -10f), i < 2 ? 180f : 0f, 1f, i % 2);
            }
            // The people of the Marina: six minor inhabitants walking its edge.
            string[] marinaFolk = { "TownMonk", "TownCleric", "TownRogue", "TownRanger", "TownMonk", "TownCleric" };
            for (int k = 0; k < marinaFolk.Length; k++)
            {
                // Each walker is tied to the plaza centre, with 14 passed along as the last
                // argument.
                Townsfolk.Create(root, marinaFolk[k], k, Regions.MallPlaza, 14f);
            }
        }

        // The tall tower behind the mall
        static void MallTower()
        {
            // Fixed offset behind the mall; Skyline pushes back any building between x -95 and -50
            // so it stays clear of this tower.
            Vector3 t = new Vector3(-74f, 0f, -46f);
            Material glass = Mats.Facade(new Vector2(6f, 1f), new Color(0.8f, 0.92f, 1f), 1.6f);
            // With cylinders 2 units tall per unit of scale: base 0 to 6, shaft 3 to 67, glass
            // ring 64.8 to 71.2 between gold rims at 64.7 and 71.4, spire 72 to 88, beacon at
            // 88.4.
            Mats.Prim(PrimitiveType.Cylinder, root, C + t + new Vector3(0f, 3f, 0f), new Vector3(10f, 3f, 10f), Stone, 0f, true);
            Mats.Prim(PrimitiveType.Cylinder, root, C + t + new Vector3(0f, 35f, 0f), new Vector3(4.5f, 32f, 4.5f), Stone);
            Mats.Surface(PrimitiveType.Cylinder, root, C + t + new Vector3(0f, 68f, 0f), new Vector3(13f, 3.2f, 13f), glass);
            Mats.Prim(PrimitiveType.Cylinder, root, C + t + new Vector3(0f, 71.4f, 0f), new Vector3(14f, 0.3f, 14f), Gold, 0.5f);
            Mats.Prim(PrimitiveType.Cylinder, root, C + t + new Vector3(0f, 64.7f, 0f), new Vector3(14f, 0.3f, 14f), Gold, 0.5f);
            Mats.Prim(PrimitiveType.Cylinder, root, C + t + new Vector3(0f, 80f, 0f), new Vector3(0.6f, 8f, 0.6f), White); // the spire
            Mats.Prim(PrimitiveType.Sphere, root, C + t + new Vector3(0f, 88.4f, 0f), Vector3.one * 0.9f, new Color(1f, 0.15f, 0.1f), 4f); // beacon
            // The pulsing red light sits at the beacon. AddLight adds C itself, so only t is
            // passed.
            AddLight(t + new Vector3(0f, 88f, 0f), new Color(1f, 0.2f, 0.1f), 20f, 3f).gameObject.AddComponent<LightPulse>();
        }

        // The wooden jetty with traditional dhows around it
        static void Pier()
        {
            float px = Regions.PierX;
            // Each Vector4 packs one dhow: x, z, yaw and size. The first is 10 east of the jetty
            // at z 34, turned 8 degrees, at full size.
            foreach (Vector4 boat in new[]
            {
                new Vector4(px + 10f, 34f, 8f, 1f),
                new Vector4(px - 11f, 52f, 172f, 0.9f),
                new Vector4(px + 26f, 88f, 60f, 1.1f),
                new Vector4(px - 40f, 110f, 210f, 1f)
            })
            {
                GameObject b = P("TDhow", new Vector3(boat.x, -0.35f, boat.y), boat.z, boat.w);
                if (b != null)
                {
                    b.isStatic = false; // the boats bob on the water
                    b.AddComponent<Bob>();
                }
            }
            Color wood = new Color(0.50f, 0.38f, 0.27f);
            // Deck 6 wide and 46 long centred at z 39, so it runs from z 16 to 62.
            Box(new Vector3(px, 0.25f, 39f), new Vector3(6f, 0.2f, 46f), wood);
            // Posts every 6 units from z 20 to PierEnd, in pairs at x ±3.
            for (float z = 20f; z <= Regions.PierEnd; z += 6f)
            {
                foreach (float lx in new[] { -3f, 3f })
                {
                    Box(new Vector3(px + lx, 0.6f, z), new Vector3(0.3f, 1.6f, 0.3f), wood * 0.8f);
                    // Each rail spans from this post to the next (centre z + 3, length 6). The
                    // last post has no following rail, so nothing sticks out past the end.
                    if (z + 6f <= Regions.PierEnd) Box(new Vector3(px + lx, 1.2f, z + 3f), new Vector3(0.06f, 0.06f, 6f), new Color(0.8f, 0.7f, 0.5f));
                }
            }
            // The end of the jetty: a lantern, a low table and the captain's sail
            if (P("Lantern", new Vector3(px - 2.2f, 0.3f, 61f), 0f) != null)
            {
                FxParticles.Lantern(C + new Vector3(px - 2.2f, 3.35f, 61f), root);
                AddLight(new Vector3(px, 3.4f, 61f), new Color(1f, 0.72f, 0.4f), 14f, 1.8f).gameObject.AddComponent<Flicker>();
            }
            Box(new Vector3(px + 6.5f, 0.6f, 56f), new Vector3(3.2f, 1.4f, 11f), new Color(0.45f, 0.3f, 0.18f));
            Box(new Vector3(px + 6.5f, 5f, 57f), new Vector3(0.2f, 8f, 0.2f), new Color(0.4f, 0.3f, 0.2f));
            // The sail is a thin slab tilted 18 degrees about x on the mast at px + 6.5.
            Box(new Vector3(px + 6.5f, 5.6f, 55.5f), new Vector3(0.05f, 6f, 5f), new Color(0.95f, 0.9f, 0.8f)).transform.localRotation = Quaternion.Euler(18f, 0f, 0f);
        }

        static void FlagPole()
        {
            Vector3 fp = Regions.FlagPole - C;
            Mats.Prim(PrimitiveType.Cylinder, root, C + fp + new Vector3(0f, 0.3f, 0f), new Vector3(5f, 0.3f, 5f), Stone, 0f, true);
            // The pole runs from y 0 to 44 (Unity cylinders are 2 units tall per unit of scale),
            // with the gold ball at 44.2.
            Mats.Prim(PrimitiveType.Cylinder, root, C + fp + new Vector3(0f, 22f, 0f), new Vector3(0.6f, 22f, 0.6f), White);
            Mats.Prim(PrimitiveType.Sphere, root, C + fp + new Vector3(0f, 44.2f, 0f), Vector3.one * 0.9f, Gold, 0.6f);
            GameObject flagRoot = new GameObject("Flag");
            flagRoot.transform.SetParent(root, false);
            // The flag root hangs at height 38 and carries the wave component, so the stripe cubes
            // below move with it.
            flagRoot.transform.position = C + fp + new Vector3(0f, 38f, 0f);
            flagRoot.AddComponent<FlagWave>();
            Transform f = flagRoot.transform;
            // Flag: red band at the hoist, then green, white and black stripes
            Mats.Prim(PrimitiveType.Cube, f, new Vector3(1.4f, 0f, 0f), new Vector3(2.6f, 6f, 0.08f), new Color(0.75f, 0.1f, 0.12f));
            Mats.Prim(PrimitiveType.Cube, f, new Vector3(6.3f, 2f, 0f), new Vector3(7.2f, 2f, 0.08f), new Color(0f, 0.45f, 0.24f));
            Mats.Prim(PrimitiveType.Cube, f, new Vector3(6.3f, 0f, 0f), new Vector3(7.2f, 2f, 0.08f), new Color(0.97f, 0.97f, 0.97f));
            Mats.Prim(PrimitiveType.Cube, f, new Vector3(6.3f, -2f, 0f), new Vector3(7.2f, 2f, 0.08f), new Color(0.05f, 0.05f, 0.05f));
            // A lamp 6 up and 3 in front of the pole's foot.
            AddLight(fp + new Vector3(0f, 6f, -3f), new Color(1f, 0.85f, 0.65f), 16f, 1.4f);
        }

        static void SouthGate()
        {
            Vector3 g = Regions.SouthGate - C;
            Color sandstone = new Color(0.86f, 0.74f, 0.55f);
            // Twin towers and a lintel
            foreach (float x in new[] { -7f, 7f })
            {
                // Towers 4 wide and 10 tall at x ±7, each with a wider cap at 10.4 and three
                // battlement blocks 1.6 apart on top.
                Box(g + new Vector3(x, 5f, 0f), new Vector3(4f, 10f, 4f), sandstone, 0f, true);
                Box(g + new Vector3(x, 10.4f, 0f), new Vector3(4.6f, 0.8f, 4.6f), sandstone * 0.9f);
                for (int i = -1; i <= 1; i++)
                {
                    Box(g + new Vector3(x + i * 1.6f, 11.2f, 0f), new Vector3(0.9f, 0.8f, 4.6f), sandstone * 0.9f);
                }
                P("CBanner", g + new Vector3(x, 1.5f, 2.1f), 0f, 0.6f);
                // x * 0.62 puts each lantern about 4.3 from centre, on the inner face of its tower
                // beside the passage.
                FxParticles.Lantern(C + g + new Vector3(x * 0.62f, 4.2f, 2.4f), root);
                AddLight(g + new Vector3(x * 0.62f, 4.2f, 3f), new Color(1f, 0.55f, 0.25f), 10f, 2f).gameObject.AddComponent<Flicker>();
            }
            // The lintel spans the 10-unit gap between the towers at height 8.6.
            Box(g + new Vector3(0f, 8.6f, 0f), new Vector3(10f, 2.4f, 4f), sandstone);
            Box(g + new Vector3(0f, 7.35f, 2.05f), new Vector3(10f, 0.14f, 0.06f), Gold, 0.5f); // badge line
            // The arch to the tunnels, and the sea carried under it
            Box(g + new Vector3(0f, 0.02f, -1.5f), new Vector3(9.4f, 0.04f, 7f), new Color(0.02f, 0.02f, 0.03f), 0f, true).GetComponent<BoxCollider>().size = new Vector3(1f, 60f, 1f); // pit-dark, like the tunnels it opens into
            for (int i = 0; i < 5; i++)
            {
                // Five steps, each 0.02 lower, 1.1 further back and darker. The first is at z 1.5
                // with shade 0.7, the last at z -2.9 with shade 0.22.
                Box(g + new Vector3(0f, 0.05f - i * 0.02f, 1.5f - i * 1.1f), new Vector3(8f, 0.06f, 1f), sandstone * (0.7f - i * 0.12f)); // steps down to the water
            }
            FxParticles.Aura(root, C + g + new Vector3(0f, 0.5f, -1.5f), new Color(0.40f, 0.95f, 0.80f, 0.5f), 3f, 10f, 0.4f, true); // the sea under the gate
            // A low stone block, a skull and bones by the gate
            Box(g + new Vector3(-3.5f, 0.2f, 6f), new Vector3(1.6f, 0.4f, 0.8f), sandstone);
            P("Skull", g + new Vector3(4.5f, 0f, 5f), 200f, 0.5f);
            P("Bones", g + new Vector3(-4.5f, 0f, 6f), 30f, 1f);
            // Door and destination are given in world space. The door stands 4.2 in front of the
            // gate and leads to just short of the tunnels' centre.
            DungeonDoor.Create(root, Regions.SouthGate + new Vector3(0f, 0f, 4.2f),
                "Enter the South Gate Tunnels  ·  level 10+", "South Gate Tunnels",
                "Under the city, the drowned keep the old gate",
                Regions.TunnelsCenter + new Vector3(0f, 0f, -3f), "tunnels");
        }

        // Towers of the far city behind the corniche
        static void Skyline()
        {
            // Each building's x is -130 + i * 10.5 with up to 2 units of jitter, so 26 buildings
            // fill about -132 to 134.
            for (int i = 0; i < 26; i++)
            {
                float x = -130f + i * 10.5f + Random.Range(-2f, 2f);
                // Depth falls between -84 and -118; the block on the next branch can push it back
                // 18 more, to as far as -136.
                float z = Random.Range(-84f, -118f);
                float h = Random.Range(24f, 92f);
                float w = Random.Range(8f, 13f);
                float d = Random.Range(8f, 13f);
                if (x < -50f && x > -95f) { z -= 18f; } // pushed back behind the tower
                // Window tiling follows the building's size. A 12-wide, 64-tall building gets 3 by
                // 8.
                Material glass = Mats.Facade(new Vector2(w / 4f, h / 8f),
                    Color.Lerp(new Color(0.75f, 0.85f, 1f), new Color(1f, 0.92f, 0.8f), Random.value),
                    Random.Range(1.0f, 1.8f));
                GameObject building = Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(x, h / 2f, z), new Vector3(w, h, d), glass);
                // The tall distant blocks do not shadow the corniche.
                building.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                // Roof cap and some spires
                Box(new Vector3(x, h + 0.25f, z), new Vector3(w + 0.4f, 0.5f, d + 0.4f), i % 3 == 0 ? Gold : new Color(0.3f, 0.32f, 0.36f), i % 3 == 0 ? 0.6f : 0f);
                // Spires go on i = 1, 5, …, 25, seven buildings, 10 tall above the roof.
                if (i % 4 == 1)
                {
                    Mats.Prim(PrimitiveType.Cylinder, root, C + new Vector3(x, h + 5f, z), new Vector3(0.4f, 5f, 0.4f), White);
                }
            }
        }

        /// <summary>
        /// Takes an offset from C. The light is parented first and then given its world position,
        /// so it lands at C plus the offset whatever transform root has.
        /// </summary>
        static Light AddLight(Vector3 local, Color c, float range, float intensity)
        {
            Light l = new GameObject("Corniche Light").AddComponent<Light>();
            l.transform.SetParent(root, false);
            l.transform.position = C + local;
            l.type = LightType.Point;
            l.color = c;
            l.range = range;
            l.intensity = intensity;
            return l;
        }
    }
}

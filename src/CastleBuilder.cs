/*
 * Builds the walled castle district by placing art props, primitive blocks, columns, point lights,
 * particle effects and NPCs at offsets from Regions.CastleCenter. Build must run first because it
 * creates the static root that K, AddLight and every section helper parent to. Build then runs
 * each section helper once; each helper only adds objects from hard-coded local coordinates and
 * none reads another's output. Dressing also reseeds UnityEngine.Random, which changes the global
 * random state for any later caller.
 */
using System;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// The Castle of GALNOTEC — the walled home district behind the Waystone Gate. Outer walls and four corner
    /// towers with three hex towers between them, the Grand Exchange at the centre, the gilded Bank Hall and
    /// the market stalls either side, the Watch Keep at the back with its quest givers,
    /// palms, lanterns and banners for the look of home.
    /// </summary>
    public static class CastleBuilder
    {
        /// <summary>
        /// Shared tints for trim and stone; callers scale Sandstone by 0.9 or 0.95 to get darker
        /// shades of the same stone.
        /// </summary>
        private static readonly Color Gold = new Color(0.83f, 0.65f, 0.29f);
        private static readonly Color Sandstone = new Color(0.86f, 0.76f, 0.58f);
        /// <summary>
        /// Parent for everything built here, assigned by Build; a second Build call replaces it,
        /// and helpers run before Build have no root to attach to.
        /// </summary>
        private static Transform root;

        /// <summary>
        /// Read on every use, so positions follow whatever Regions.CastleCenter holds at build
        /// time.
        /// </summary>
        private static Vector3 C => Regions.CastleCenter;

        /// <summary>
        /// Shorthand that turns a castle-local offset into a placement by adding C and parenting to
        /// root; variant -1 is passed through unchanged.
        /// </summary>
        private static GameObject K(string key, Vector3 local, float yaw, float size = 1f, int variant = -1) =>
            RealmArt.Prop(key, root, C + local, yaw, size, variant);

        public static void Build(Transform parent)
        {
            root = new GameObject("Castle of GALNOTEC").transform;
            // Passing false keeps the new root's local transform, so it sits at the parent's
            // origin rather than keeping a world pose.
            root.SetParent(parent, false);
            // Children are added to root in this order.
            Ground();
            Walls();
            Exchange();
            BankHall();
            Market();
            Keep();
            Avenue();
            Gate();
            Dressing();
        }

        private static void Ground()
        {
            Material sand = Mats.Surface(ProcTex.SandAlbedo, ProcTex.SandNormal, new Vector2(40, 40),
                new Color(0.78f, 0.74f, 0.72f), 0.08f, 0.9f);
            // Centred at -0.05 with height 0.1, the field's top face lies exactly at y = 0.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(0, -0.05f, 0), new Vector3(320, 0.1f, 320),
                sand, false);                                       // the desert field
            Material marble = Mats.Surface(ProcTex.MarbleAlbedo, ProcTex.MarbleNormal, new Vector2(14, 14),
                new Color(1f, 0.97f, 0.92f), 0.7f, 0.7f);
            // Spans y 0 to 0.02, just above the sand, covering 90 by 90 around the centre.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(0, 0.01f, 0), new Vector3(90, 0.02f, 90),
                marble, false);                                     // the castle floor
            Material tile = Mats.Surface(ProcTex.TileAlbedo, ProcTex.TileNormal, new Vector2(2, 16),
                new Color(1f, 0.93f, 0.8f), 0.3f, 1.2f);
            // Spans y 0.015 to 0.035, so it stands above the marble, and z -44 to 24 along the
            // castle axis.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(0, 0.025f, -10), new Vector3(8, 0.02f, 68),
                tile, false);                                       // main avenue
            // Runs z -115 to -45 outside the south gate, leaving a gap of one unit before the
            // avenue starts at -44.
            Mats.Surface(PrimitiveType.Cube, root, C + new Vector3(0, 0.02f, -80), new Vector3(8, 0.02f, 70),
                tile, false);                                       // road out to the OASIS waystone
        }

        /// <summary>
        /// Stacks tower segments on 4-unit modules scaled by size. For size 1.6 tall: base at 0,
        /// windowed mid at 6.4, plain mid at 12.8, roof at 19.2, pennant at 19.2 + 8.64 = 27.84. A
        /// short tower skips the plain mid and puts its roof at 2 × lift.
        /// </summary>
        private static void Tower(Vector3 local, float size, bool tall)
        {
            float lift = 4f * size;
            K("CTowerBase", local, 0, size);
            K("CTowerMidWin", local + Vector3.up * lift, 0, size);
            if (tall) K("CTowerMid", local + Vector3.up * lift * 2, 0, size);
            K("CTowerTopRoof", local + Vector3.up * lift * (tall ? 3 : 2), 0, size);
            K("CPennant", local + Vector3.up * (lift * (tall ? 3 : 2) + 5.4f * size), 0, size * 0.8f);
        }

        /// <summary>
        /// Uses fixed, uneven heights scaled by size. At 1.5 the segments sit at 0, 7.8, 10.5, 13.2
        /// and the roof at 13.95.
        /// </summary>
        private static void HexTower(Vector3 local, float size)
        {
            K("CHexBase", local, 0, size);
            K("CHexMid", local + Vector3.up * 5.2f * size, 0, size);
            K("CHexMid", local + Vector3.up * 7.0f * size, 0, size);
            K("CHexTop", local + Vector3.up * 8.8f * size, 0, size);
            K("CHexRoof", local + Vector3.up * 9.3f * size, 0, size);
        }

        private static void Walls()
        {
            float c = Regions.CastleHalf;                            // centre line x/z
            // Steps in 4s and stops 4 short of each corner, leaving the corners for the towers.
            // With c = 40, for example, t runs -36, -32 … 36.
            for (float t = -c + 4f; t <= c - 4f; t += 4f)
            {
                // The south side skips |t| ≤ 5, which opens the gate gap (with c = 40, t = -4, 0
                // and 4). The other three sides skip only |t| ≤ 3, where the hex towers stand.
                // North and south segments take yaw 0, and west and east take 90.
                if (Mathf.Abs(t) > 5f) K("CWall", new Vector3(t, 0, -c), 0);   // leave the gate open
                if (Mathf.Abs(t) > 3f) K("CWall", new Vector3(t, 0, c), 0);
                if (Mathf.Abs(t) > 3f) K("CWall", new Vector3(-c, 0, t), 90);
                if (Mathf.Abs(t) > 3f) K("CWall", new Vector3(c, 0, t), 90);
            }
            // One tall size-1.6 tower at each of the four (±c, ±c) corners.
            foreach (float sx in new[] { -c, c })
                foreach (float sz in new[] { -c, c })
                    Tower(new Vector3(sx, 0, sz), 1.6f, true);
            // Hex towers fill the centre gaps left on the north, west and east walls; the south
            // gap holds the gate.
            HexTower(new Vector3(0, 0, c), 1.5f);                   // the three hex towers
            HexTower(new Vector3(-c, 0, 0), 1.5f);
            HexTower(new Vector3(c, 0, 0), 1.5f);
        }

        private static void Gate()
        {
            float c = Regions.CastleHalf;
            // The gate towers flank the opening at x = ±8 on the south wall line and are short,
            // with no plain mid section.
            Tower(new Vector3(-8, 0, -c), 1.2f, false);
            Tower(new Vector3(8, 0, -c), 1.2f, false);
            // +3.2 on z puts the banners on the inner side of the south wall.
            K("CBanner", new Vector3(-8, 0.2f, -c + 3.2f), 0, 0.7f);
            K("CBanner", new Vector3(8, 0.2f, -c + 3.2f), 0, 0.7f);
            K("CPortcullis", new Vector3(0, 5.5f, -c), 90, 1.6f);   // the way out to the Waystone Gate
            // Lintel over the gate, spanning y 6.9 to 7.5 and z ±0.6 about the wall line.
            Mats.Prim(PrimitiveType.Cube, root, C + new Vector3(0, 7.2f, -c), new Vector3(12, 0.6f, 1.2f),
                Sandstone * 0.9f, 0f);
            // Gold strip at z -c - 0.62, just beyond the lintel's outer face at -c - 0.6, sitting
            // on its top.
            Mats.Prim(PrimitiveType.Cube, root, C + new Vector3(0, 7.55f, -c - 0.62f), new Vector3(12, 0.12f, 0.06f),
                Gold, 0.5f, false);
            Stable.Build(root, C + new Vector3(14, 0, -34), 0f, "Obaid");
            Waystone.Build(root, "castle", "Castle of GALNOTEC", "Home of the Realm  ·  market, bank, exchange and the Watch",
                C + new Vector3(-7, 0, -30), 90);                   // the gate's stone on the inner side
        }

        /// <summary>The Grand Exchange at the centre — twelve columns, a gilded ring, the fountain and its clerks.</summary>
        private static void Exchange()
        {
            for (int i = 0; i < 12; i++)
            {
                // Offsetting by half a step puts the columns at 15°, 45° … 345°, so none stands on
                // the avenue axis at 0° or 180°. For i = 0 that gives (2.59, 9.66).
                float a = (i + 0.5f) * Mathf.PI * 2f / 12f;
                var pos = new Vector3(Mathf.Sin(a) * 10f, 0, Mathf.Cos(a) * 10f);
                Column.Create(root, C + pos, 6f, 0.42f, Sandstone, Gold, 0f);
            }
            for (int i = 0; i < 12; i++)
            {
                // b is the next column's angle; for i = 11 it is 375°, which wraps to column 0 and
                // closes the ring.
                float a = (i + 0.5f) * Mathf.PI * 2f / 12f, b = (i + 1.5f) * Mathf.PI * 2f / 12f;
                var pa = new Vector3(Mathf.Sin(a) * 10f, 0, Mathf.Cos(a) * 10f);
                var pb = new Vector3(Mathf.Sin(b) * 10f, 0, Mathf.Cos(b) * 10f);
                Vector3 mid = (pa + pb) / 2f;
                // The chord between neighbours is 2 × 10 × sin 15° ≈ 5.18; adding 0.6 makes each
                // beam 5.78 long so neighbouring beams overlap at the joints.
                float len = (pb - pa).magnitude + 0.6f;
                // Atan2(dx, dz) gives the yaw that turns the cube's local z axis along the chord.
                float yaw = Mathf.Atan2(pb.x - pa.x, pb.z - pa.z) * Mathf.Rad2Deg;
                Mats.Prim(PrimitiveType.Cube, root, C + mid + Vector3.up * 7.05f, new Vector3(0.9f, 0.55f, len),
                    Sandstone, 0f, false).transform.rotation = Quaternion.Euler(0f, yaw, 0f);
                // The gold band is 0.96 wide against the beam's 0.9 and sits at 6.81–6.91, so it
                // shows as a lip under the beam, which spans 6.775–7.325.
                Mats.Prim(PrimitiveType.Cube, root, C + mid + Vector3.up * 6.86f, new Vector3(0.96f, 0.1f, len),
                    Gold, 0.3f, false).transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            }
            RealmArt.Prop("Fountain", root, C + new Vector3(0, 0.03f, 0));
            FxParticles.Fountain(C + new Vector3(0, 1.3f, 0), root);
            AddLight(new Vector3(0, 2.0f, 0), new Color(0.45f, 0.7f, 1f), 12f, 1.6f);
            for (int i = 0; i < 2; i++)
            {
                // Places the two clerks mirrored at x = ±6.2, with each bench one unit further
                // along +z behind its clerk.
                float sx = i == 0 ? -1f : 1f;
                Vector3 at = new Vector3(sx * 6.2f, 0, 4.5f);
                RealmArt.Prop("Bench", root, C + at + new Vector3(0, 0, 1), 0f, 1.5f, variant: 0);
                TownNpc.Spawn(root, i == 0 ? "TownRanger" : "TownRogue", C + at, 180,
                    i == 0 ? "Noura" : "Saeed", "Grand Exchange clerk", NpcRole.Exchange);
            }
        }

        /// <summary>The Bank Hall — a columned marble hall, the banker at his counter, gold for the door.</summary>
        private static void BankHall()
        {
            // The hall spans x ±8 and z ±6 around o. The side walls step in 4s from -6 to 6, and
            // the long walls step from -4 to 4.
            Vector3 o = new Vector3(26f, 0, 0);                     // interior ~16x12
            for (int i = 0; i < 3; i++)
            {
                // long side faces the Exchange (towards -X)
                float t = -4f + i * 4f;
                // Both non-door branches choose BWallWindow, so the west side reads window, door,
                // window; the door takes variant 0 and the windows variant 1.
                K(i == 1 ? "BWallDoor" : (i == 2 ? "BWallWindow" : "BWallWindow"), o + new Vector3(-8, 0, t), 0, 1f, i == 1 ? 0 : 1);
                K("BWallWindow", o + new Vector3(8, 0, t), 0, 1f, 1);
            }
            for (int i = 0; i < 4; i++)
            {
                // t = -6, -2, 2, 6 along the north and south walls, turned 90°.
                float t = -6f + i * 4f;
                K("BWall", o + new Vector3(t, 0, -6), 90, 1f);
                K("BWall", o + new Vector3(t, 0, 6), 90, 1f);
            }
            // A 4 × 3 grid of roof tiles at height 4 covering x -6…6 and z -4…4.
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 3; j++)
                    K("BRoofFlat", o + new Vector3(-6f + i * 4f, 4f, -4f + j * 4f), 0);
            // the front pavilion — a flat gilded roof over four columns at the bank doors
            Mats.Prim(PrimitiveType.Cube, root, C + o + new Vector3(0, 4.6f, 0), new Vector3(17f, 0.5f, 13f),
                Sandstone * 0.95f, 0f, false);
            // The roof slab spans x ±8.5, so this 0.1-wide gold edge at -8.6 sits just outside its
            // west face.
            Mats.Prim(PrimitiveType.Cube, root, C + o + new Vector3(-8.6f, 4.95f, 0), new Vector3(0.1f, 0.18f, 13f),
                Gold, 0.4f, false);
            // Columns at x -11 and z -4.5, -1.5, 1.5, 4.5, three units west of the door wall,
            // carrying the pavilion roof that spans x -11.7 to -8.7.
            for (int i = 0; i < 4; i++)
                Column.Create(root, C + o + new Vector3(-11f, 0, -4.5f + i * 3f), 4.6f, 0.34f, Sandstone, Gold, 0f);
            Mats.Prim(PrimitiveType.Cube, root, C + o + new Vector3(-10.2f, 5.6f, 0), new Vector3(3f, 0.5f, 11.5f),
                Sandstone, 0f, false);
            // Gilds the pavilion roof's outer west edge at -11.75.
            Mats.Prim(PrimitiveType.Cube, root, C + o + new Vector3(-11.75f, 5.6f, 0), new Vector3(0.08f, 0.3f, 11),
                Gold, 0.4f, false);
            K("CFlagWide", o + new Vector3(-9, 6.6f, -6), 90, 0.9f);
            K("CFlagWide", o + new Vector3(-9, 6.6f, 6), 90, 0.9f);
            TownNpc.Spawn(root, "TownCleric", C + o + new Vector3(-13.5f, 0, 0), 270, "Banker Hamad",
                "Bank of the Watch", NpcRole.Banker);
            // AddLight adds C itself, so o alone is passed here.
            AddLight(o + new Vector3(-12, 4f, 0), new Color(1f, 0.75f, 0.45f), 10f, 1.8f);
        }

        /// <summary>Two aisles of merchant stalls and a row of benches between them.</summary>
        private static void Market()
        {
            Vector3 o = new Vector3(-24f, 0, 0);
            // Tuple fields: Item1 x offset, Item2 north-side flag, Item3 model, Item4 name, Item5
            // title, Item6 shop id.
            var rows = new[] { (-6f, true, "TownMonk", "Rashed", "Alchemist", "alchemy"),
                               (2.0f, true, "SandKnight", "Yousef", "Bladesmith of the Watch", "weapons"),
                               (-6f, false, "TownMonk", "Khalid", "Souq Guild trader", "goods"),
                               (2.0f, false, "TownRanger", "Mariam", "Armourer of the Watch", "armour") };
            foreach (var r in rows)
            {
                // North stalls stand at z +7.5 turned 180°, and south ones at -7.5 unturned, so
                // both face the central aisle.
                float z = r.Item2 ? 7.5f : -7.5f;
                RealmArt.Prop("Stall", root, C + o + new Vector3(r.Item1, 0, z), r.Item2 ? 180f : 0f, 1.15f,
                    variant: r.Item2 ? 0 : 1);
                // Each merchant stands at ±5.2, 2.3 units nearer the aisle than their stall, and
                // faces the same way as it.
                TownNpc.Spawn(root, r.Item3, C + o + new Vector3(r.Item1, 0, r.Item2 ? 5.2f : -5.2f),
                    r.Item2 ? 180f : 0f, r.Item4, r.Item5, NpcRole.Merchant, shop: r.Item6);
            }
            // Two extra unstaffed stalls close the aisle ends at x = 10.
            RealmArt.Prop("Stall", root, C + o + new Vector3(10, 0, 7.5f), 180f, 1.15f, variant: 2);
            RealmArt.Prop("Stall", root, C + o + new Vector3(10, 0, -7.5f), 0f, 1.15f, variant: 0);
            RealmArt.Prop("Cart", root, C + o + new Vector3(-12, 0, 0), 90f, 1f);
            RealmArt.Prop("Banner", root, C + o + new Vector3(-12, 0, 8), 90f, 1f, variant: 0);
            RealmArt.Prop("Banner", root, C + o + new Vector3(-12, 0, -8), 90f, 1f, variant: 1);
            for (int i = 0; i < 3; i++)
                RealmArt.Prop("Bench", root, C + o + new Vector3(-4f + i * 6f, 0, 0f), 90f, 1f, variant: 1);
        }

        /// <summary>The Watch Keep at the back — towers, the warden's hall and the slayer board.</summary>
        private static void Keep()
        {
            Vector3 o = new Vector3(0, 0, 34);                      // centre of the keep plaza
            // Size 2.4 tall: lift 9.6, roof at 28.8, pennant at 28.8 + 12.96 = 41.76.
            Tower(o, 2.4f, true);
            Tower(o + new Vector3(-10, 0, -1), 1.6f, false);
            Tower(o + new Vector3(10, 0, -1), 1.6f, false);
            K("CStairs", o + new Vector3(0, 0, -6), 180f, 1.4f);
            K("CBanner", o + new Vector3(-3.4f, 0.2f, -5.2f), 0, 0.9f);
            K("CBanner", o + new Vector3(3.4f, 0.2f, -5.2f), 0, 0.9f);
            // NPC positions are castle-relative, not offsets from o: z 22–23 is 11–12 units in
            // front of the keep centre.
            TownNpc.Spawn(root, "SandKnight", C + new Vector3(-10, 0, 22f), 180, "Warden Nasser",
                "Watch Warden", NpcRole.QuestGiver, questId: "nasser");
            TownNpc.Spawn(root, "SandKnight", C + new Vector3(-4, 0, 23f), 180, "Captain Sultan",
                "Captain of the Watch", NpcRole.QuestGiver, questId: "sultan");
            TownNpc.Spawn(root, "NightViper", C + new Vector3(4, 0, 23f), 180, "Hessa", "The Slayer Circle",
                NpcRole.QuestGiver, questId: "hessa");
            TownNpc.Spawn(root, "FalconSage", C + new Vector3(10, 0, 22f), 180, "Sage Aisha",
                "Falcon Sage of the Watch", NpcRole.QuestGiver, questId: "aisha");
            TownNpc.Board(root, C + new Vector3(16, 0, 18f), 225f);
            // One warm light at z 22 covers the row of quest givers.
            AddLight(new Vector3(0, 5f, 22f), new Color(1f, 0.75f, 0.45f), 18f, 1.6f);
        }

        /// <summary>Lanterns down the avenue.</summary>
        private static void Avenue()
        {
            // z takes -38, -29, -20, -11, -2, 7 and 16.
            for (float z = -38; z <= 16f; z += 9f)
            {
                // Skips -11, -2 and 7 near the Exchange ring, leaving four rows of two lanterns.
                if (Mathf.Abs(z) < 12f) continue;
                foreach (float x in new[] { -5.5f, 5.5f })
                {
                    var at = new Vector3(x, 0, z);
                    // The flame particles and light are added only when the prop was created, so a
                    // missing lantern leaves no light behind.
                    if (RealmArt.Prop("Lantern", root, C + at) != null)
                    {
                        FxParticles.Lantern(C + at + Vector3.up * 3.05f, root);
                        // The light is returned so a Flicker component can go on the same object.
                        AddLight(at + Vector3.up * 3.1f, new Color(1f, 0.62f, 0.28f), 10f, 1.7f)
                            .gameObject.AddComponent<Flicker>();
                    }
                }
            }
        }

        /// <summary>Palms, bushes, rocks beside the walls and the field, banners and the townsfolk.</summary>
        private static void Dressing()
        {
            Vector3[] spots =
            {
                new Vector3(-34f, 0, -34f), new Vector3(34f, 0, -34f),
                new Vector3(-34f, 0, 30f), new Vector3(34f, 0, 30f),
                new Vector3(-16f, 0, -22f), new Vector3(16f, 0, -22f),
                new Vector3(-20f, 0, 20f), new Vector3(20f, 0, 20f)
            };
            int n = 0;
            foreach (Vector3 s in spots)
            {
                // n gives every spot its own yaw (n × 47°) and a palm variant that cycles through
                // 0–3.
                RealmArt.Prop("Palm", root, C + s, n * 47f, 0.95f, variant: n % 4);
                RealmArt.Prop("Bush", root, C + s + new Vector3(1.4f, 0, 0.8f), n * 30f, 1.3f);
                RealmArt.Prop("Bush", root, C + s + new Vector3(-1.2f, 0, -1f), n * 70f, 1.1f);
                n++;
            }
            // t = -32, -16, 0, 16, 32: five banners on each of the north, west and east walls at
            // ±41.4, with each turned to face its wall's own direction.
            for (float t = -32f; t <= 32f; t += 16f)
            {
                K("CBanner", new Vector3(t, 0.3f, 41.4f), 180, 0.6f);   // heraldry on the outer walls
                K("CBanner", new Vector3(-41.4f, 0.3f, t), 90, 0.6f);
                K("CBanner", new Vector3(41.4f, 0.3f, t), 270, 0.6f);
            }
            // the field beyond the walls — rocks and palms to mark the world outside the Realm
            UnityEngine.Random.InitState(91);
            for (int i = 0; i < 40; i++)
            {
                // Each iteration draws angle and radius, and draws yaw and scale only if it is
                // kept. A change to the skip rule therefore shifts every later placement.
                float ang = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                // A radius of 60–120 keeps the scatter in a ring well outside the 90-wide castle
                // floor.
                float rad = UnityEngine.Random.Range(60f, 120f);
                var p = new Vector3(Mathf.Cos(ang) * rad, 0, Mathf.Sin(ang) * rad);
                // Drops points in the strip south of the centre where the road runs.
                if (Mathf.Abs(p.x) < 8f && p.z < 0) continue;       // nothing in the road
                // i % 3 cycles rock, palm, bush.
                RealmArt.Prop(i % 3 == 0 ? "Rock" : (i % 3 == 1 ? "Palm" : "Bush"), root, C + p,
                    UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0.8f, 1.6f));
            }
            // A wide, low light over the inner gate approach at z -32.
            AddLight(new Vector3(0, 6f, -32f), new Color(1f, 0.7f, 0.4f), 22f, 1.2f);
            string[] names = { "TownMonk", "TownCleric", "TownRogue", "TownRanger", "TownMonk",
                               "TownCleric", "TownRogue", "TownRanger", "TownMonk", "TownCleric" };
            for (int i = 0; i < names.Length; i++)
                Townsfolk.Create(root, names[i], i, C, 34f);
        }

        private static Light AddLight(Vector3 local, Color c, float range, float intensity)
        {
            var go = new GameObject("Castle Light");
            go.transform.SetParent(root, false);
            // Set as world position after parenting, so the light lands at C + local whatever
            // root's transform is.
            go.transform.position = C + local;
            var l = go.AddComponent<Light>();
            l.type = LightType.Point; l.color = c; l.range = range; l.intensity = intensity;
            return l;
        }
    }
}

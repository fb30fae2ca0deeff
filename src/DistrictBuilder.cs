/*
 * Builds the ground, roads, props, gathering nodes and townsfolk of six districts on a fixed grid,
 * then a majlis camp near Regions.AlAinCenter. Build must run first: it creates the shared root
 * and surface materials that every other builder here reads from static fields, and it seeds
 * Unity's random generator. It then calls the per-district builder chosen by id. At maps a
 * position to the district whose 300 m square floor contains it. Clear searches for open ground
 * with physics box tests.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>The Al Ain districts: Airport Road 2000/1000, Al Bateen -2000/0, Al Manaseer -1500/2000,
    /// Mushrif -500/2000, Al Raha Gardens 500/2000, Shakhbout City 1500/2000 (the camel race track).</summary>
    public static class DistrictBuilder
    {
        /// <summary>The district whose ground the player is standing on, if any.</summary>
        public static District At(Vector3 p)
        {
            // Each test uses a 150 m half-width, matching the 300 m floor laid in Build. A point
            // at (1600, 0, 2100) is 100 m from Shakhbout City's centre on both axes, so it returns
            // that district. No two squares overlap, because every pair of centres differs by at
            // least 1000 m on one axis.
            foreach (var d in All)
                if (Mathf.Abs(p.x - d.center.x) < 150 && Mathf.Abs(p.z - d.center.z) < 150) return d;
            return null;
        }
        public class District { public string id, name, sub; public Vector3 center; }
        public static readonly District[] All =
        {
            new District { id = "airport", name = "Airport Road", sub = "Departures to every city  ·  Duty Free", center = new Vector3(2000, 0, 1000) },
            new District { id = "bateen",   name = "Al Bateen",  sub = "Dhow yards  ·  Angling and Pearl Diving 30-99", center = new Vector3(-2000, 0, 0) },
            new District { id = "manaseer", name = "Al Manaseer", sub = "The trading quarter  ·  bank, stalls, villas", center = new Vector3(-1500, 0, 2000) },
            new District { id = "mushrif",  name = "Mushrif",    sub = "Mushrif Central Park  ·  Timbering 50-99", center = new Vector3(-500, 0, 2000) },
            new District { id = "raha",     name = "Al Raha Gardens", sub = "Townhouses and date groves  ·  Harvesting 25-75", center = new Vector3(500, 0, 2000) },
            new District { id = "shakhbout", name = "Shakhbout City", sub = "The camel race track  ·  race for gold", center = new Vector3(1500, 0, 2000) },
        };

        /// <summary>
        /// These are set by Build and read by every placement helper, so none of the helpers may
        /// run before Build.
        /// </summary>
        static Transform root;
        static Material sand, tiles, asphalt, grass, water, prom;

        /// <summary>
        /// Each slab is a cube at c + local, under root. The y offsets callers pass (-0.05 for
        /// ground, 0.01 for the plaza, 0.012 for courts, 0.02 for markings) stack the layers one
        /// above another.
        /// </summary>
        static GameObject Floor(Vector3 c, Vector3 local, Vector3 size, Material m) =>
            Mats.Surface(PrimitiveType.Cube, root, c + local, size, m, false);

        /// <summary>
        /// Returns null when RealmArt has no prop for the key, so a missing model leaves a gap.
        /// Keys beginning with W get 90 taken off the yaw, so a requested 180 is built at 90.
        /// </summary>
        static GameObject P(string key, Vector3 pos, float yaw, float size = 1f) =>
            RealmArt.HasProp(key) ? RealmArt.Prop(key, root, pos, key.StartsWith("W") ? yaw - 90f : yaw, size) : null;

        public static void Build(Transform world)
        {
            root = new GameObject("Districts").transform;
            root.SetParent(world, false);
            sand = Mats.Surface(ProcTex.SandAlbedo, ProcTex.SandNormal, new Vector2(40, 40), new Color(0.88f, 0.80f, 0.66f), 0.08f, 0.8f);
            tiles = Mats.Surface(ProcTex.TileAlbedo, ProcTex.TileNormal, new Vector2(14, 12), new Color(0.86f, 0.84f, 0.8f), 0.25f, 1f);
            prom = Mats.Surface(ProcTex.PavingAlbedo, ProcTex.TileNormal, new Vector2(30, 3), new Color(0.92f, 0.88f, 0.8f), 0.25f, 1f);
            asphalt = Mats.Surface(ProcTex.RockAlbedo, ProcTex.TileNormal, new Vector2(20, 60), new Color(0.26f, 0.26f, 0.28f), 0.2f, 0.4f);
            grass = Mats.Surface(ProcTex.GrassAlbedo, ProcTex.SandNormal, new Vector2(30, 30), new Color(0.62f, 0.78f, 0.5f), 0.1f, 0.6f);
            water = Mats.Surface(ProcTex.WaterAlbedo, ProcTex.WaterNormal, new Vector2(20, 30), new Color(0.45f, 0.75f, 0.85f), 0.95f, 0.8f);
            // A fixed seed makes every Random.Range call below come out the same on each build, as
            // long as the calls keep the same order.
            Random.InitState(2026);

            foreach (var d in All)
            {
                var c = d.center;
                // Mushrif and Al Raha Gardens get grass and the others get sand. The 300 m square
                // is the same extent that At tests.
                Floor(c, new Vector3(0, -0.05f, 0), new Vector3(300, 0.1f, 300), d.id == "mushrif" || d.id == "raha" ? grass : sand);
                // The plaza is centred 20 m south of the centre, so it spans x -28 to 28 and z -42
                // to +2.
                Floor(c, new Vector3(0, 0.01f, -20), new Vector3(56, 0.02f, 44), tiles);
                // The road runs from z -140 to -42, which stops just short of the tile plaza
                // spanning z -42 to +2. The small lift keeps it drawn above the ground at -0.05
                // and the plaza at 0.01.
                RoadKit.Road(root, new[] { c + new Vector3(0, 0, -140), c + new Vector3(0, 0, -42) }, 10f, asphalt, prom, lift: 0.035f, uvPerMetre: 0.22f);
                Waystone.Build(root, d.id, d.name, d.sub, c + new Vector3(0, 0, -30), 0f);
                for (int n = 0; n < 6; n++)
                {
                    // Rows fall at z -130, -112, -94, -76, -58 and -40, with palms at x ±9. The
                    // lamps sit at x ±7 and 9 m further north, from z -121 to -31.
                    float z = -130 + n * 18;
                    RealmArt.Prop("Palm", root, c + new Vector3(-9, 0, z), Random.Range(0f, 360f), 1f);
                    RealmArt.Prop("Palm", root, c + new Vector3(9, 0, z), Random.Range(0f, 360f), 1f);
                    P("WCornicheLamp", c + new Vector3(-7, 0, z + 9), 90f);
                    P("WCornicheLamp", c + new Vector3(7, 0, z + 9), -90f);
                }
                switch (d.id)
                {
                    case "airport": Airport(c); break;
                    case "bateen": Bateen(c); break;
                    case "manaseer": Manaseer(c); break;
                    case "mushrif": Mushrif(c); break;
                    case "raha": Raha(c); break;
                    case "shakhbout": Shakhbout(c); break;
                }
                // each town has meal shops and a general shop
                Physics.SyncTransforms();
                MealShop.Place(root, "cafeteria", "Rashid Ali Cafeteria", c, new Vector2(-48f, -60f));
                MealShop.Place(root, "cafeteria", "Rashid Ali Cafeteria", c, new Vector2(52f, 46f));
                MealShop.Place(root, "baqala", d.name + " Baqala", c, new Vector2(48f, -58f));
            }
            AlAinMajlis();
            WorldDressing.Dress(world);
        }

        // ---------- Airport Road 2000/1000 ----------
        static void Airport(Vector3 c)
        {
            Floor(c, new Vector3(0, 0.012f, 70), new Vector3(260, 0.02f, 26), asphalt);            // the apron
            // Thirteen markings, for i from -6 to 6, sit every 20 m from x -120 to 120 along the
            // apron, just above it.
            for (int i = -6; i <= 6; i++) Floor(c, new Vector3(i * 20, 0.02f, 70), new Vector3(8, 0.01f, 0.8f), tiles);
            P("WAirportTerminal", c + new Vector3(0, 0, 110), 180);
            P("WAirportTower", c + new Vector3(80, 0, 104), 180);
            P("WCargoPlane", c + new Vector3(-50, 0, 70), 90);
            P("WHighwayGantry", c + new Vector3(0, 0, -70), 0);                                    // the road south
            P("WHighwayGantry", c + new Vector3(0, 0, -115), 0);
            // Duty Free counter
            TownNpc.Spawn(root, "TownMonk", c + new Vector3(6, 0, 2), 180, "Aisha", "Duty Free  ·  supplies, and the best price at the airport", NpcRole.Merchant, shop: "dutyfree");
        }

        // ---------- Al Bateen -2000/0 ----------
        static void Bateen(Vector3 c)
        {
            // The water strip spans x 70 to 150 from the centre, which reaches the floor's east
            // edge, and it covers the full 300 m of z.
            Mats.Surface(PrimitiveType.Cube, root, c + new Vector3(110, 0.02f, 0), new Vector3(80, 0.02f, 300), water).AddComponent<WaterRipple>();
            Floor(c, new Vector3(62, 0.015f, 0), new Vector3(8, 0.02f, 240), prom);                // the corniche east
            P("WDhowYard", c + new Vector3(30, 0, 40), 90);
            P("WBoatShed", c + new Vector3(32, 0, -12), 90);
            P("WSambukBoat", c + new Vector3(90, 0, 20), 0);
            P("WAbraBoat", c + new Vector3(80, 0, -50), 0);
            P("WWoodenJetty", c + new Vector3(74, 0.05f, -70), 90);
            P("WWoodenJetty", c + new Vector3(74, 0.05f, 70), 90);
            for (int i = 0; i < 6; i++) P("WGargoorTrap", c + new Vector3(58, 0, -100 + i * 40), Random.Range(0f, 360f), 1f);
            // fishing spots: tiers open as the level rises
            var fishTiers = new[] { new[] { "shaari", "jesh" }, new[] { "jesh", "sultanibrahim" }, new[] { "sultanibrahim", "yemah" },
                new[] { "yemah", "barracuda" }, new[] { "barracuda", "sailfish" }, new[] { "sailfish", "abyssgrouper" } };
            // Six spots lie along x 68 at z -100 to 100, every 40 m. Each tier shares one species
            // with the next.
            for (int i = 0; i < fishTiers.Length; i++) GatherNode.FishingSpot(root, c + new Vector3(68, 0.06f, -100 + i * 40), fishTiers[i]);
            // These two sit at x 82, level with the jetties at z ±70, and hold the richest
            // species.
            GatherNode.FishingSpot(root, c + new Vector3(82, 0.06f, -70), new[] { "barracuda", "sailfish", "abyssgrouper" });
            GatherNode.FishingSpot(root, c + new Vector3(82, 0.06f, 70), new[] { "sailfish", "abyssgrouper" });
            // pearl beds off the corniche, the Pearl Diving half of the skill
            var pearlTiers = new[] { new[] { "rosepearl" }, new[] { "rosepearl", "blackpearl" }, new[] { "blackpearl", "moonpearl" },
                new[] { "moonpearl", "royaldana" }, new[] { "royaldana", "abysspearl" } };
            for (int i = 0; i < pearlTiers.Length; i++) GatherNode.PearlBed(root, c + new Vector3(96, 0.06f, -80 + i * 40), pearlTiers[i]);
            // a boatwright, who also pays for the Al Bateen catch
            TownNpc.Spawn(root, "TownMonk", c + new Vector3(20, 0, -30), 90, "Saeed", "Boatwright of Al Bateen  ·  a fair price for your catch", NpcRole.Merchant, shop: "goods");
        }

        // ---------- Al Manaseer -1500/2000 ----------
        static void Manaseer(Vector3 c)
        {
            // houses lining the street and the back streets
            foreach (var spec in new[] { (-70f, 40f, 90f), (-70f, -10f, 90f), (70f, 40f, -90f), (70f, -10f, -90f), (-40f, 100f, 180f), (40f, 100f, 180f) })
                P("WEmiratiVilla", c + new Vector3(spec.Item1, 0, spec.Item2), spec.Item3);
            // the market court and its row of stalls
            Floor(c, new Vector3(0, 0.012f, 34), new Vector3(40, 0.02f, 40), prom);
            // Four stalls stand at x ±14 and z 22 and 36, inside the 40 m court that spans z 14 to
            // 54. The west row takes yaw 90 and the east row -90, mirrored across the aisle.
            foreach (var x in new[] { -14f, 14f })
                foreach (var z in new[] { 22f, 36f })
                    RealmArt.Prop("Stall", root, c + new Vector3(x, 0, z), x < 0 ? 90 : -90, 1f);
            P("WCarpetStall", c + new Vector3(-14, 0, 50), 90);
            P("WGoldSouqStall", c + new Vector3(14, 0, 50), -90);
            P("WSpiceSacks", c + new Vector3(-8, 0, 44), 20);
            P("WCourtyardFountain", c + new Vector3(0, 0, 34), 0);
            TownNpc.Spawn(root, "TownCleric", c + new Vector3(-10, 0, -4), 0, "Banker Hessa", "Bank of the Watch, Al Manaseer branch", NpcRole.Banker);
            // the trading-quarter merchant, sells trader goods and pays for finds
            TownNpc.Spawn(root, "TownMonk", c + new Vector3(10, 0, -4), 0, "Obaid", "Manaseer trader: supplies, and a fair price for finds", NpcRole.Merchant, shop: "goods");
        }

        // ---------- Mushrif -500/2000 ----------
        static void Mushrif(Vector3 c)
        {
            P("WParkPavilion", c + new Vector3(0, 0, 40), 180);
            P("WTieredFountain", c + new Vector3(0, 0, 14), 0);
            foreach (var p in new[] { (-24f, 30f), (24f, 30f), (-30f, 60f), (30f, 60f) }) P("WPicnicTable", c + new Vector3(p.Item1, 0, p.Item2), Random.Range(0f, 90f));
            P("WSwingSet", c + new Vector3(-40, 0, 10), 90);
            P("WPlaygroundFort", c + new Vector3(42, 0, 8), -90);
            // i / 2 is integer division, so the ten lamps form five pairs at x ±16 and z -4, 12,
            // 28, 44 and 60.
            for (int i = 0; i < 10; i++) P("WParkLamp", c + new Vector3(i % 2 == 0 ? -16 : 16, 0, -4 + (i / 2) * 16), 0);
            // the wood of Mushrif: its trees serve Timbering, the richer wood a ring further out
            foreach (var sp in new[] { ("sidrwood", "WSidrTree", "Sidr tree", 55f, 6), ("samr", "DeadTree", "Samr acacia", 75f, 6),
                ("frankincense", "WSidrTree", "Frankincense tree", 95f, 5), ("ancientghaf", "Tree", "Ancient ghaf", 115f, 4) })
                for (int i = 0; i < sp.Item5; i++)
                {
                    // Each tuple holds item id, prop key, label, radius and count. Trees are
                    // spaced evenly, starting half a step in, and the radius is added in radians
                    // to rotate each ring differently. Positions lie on an ellipse centred 40 m
                    // north whose z reach is 0.6 of its radius. The Sidr ring at 55 m therefore
                    // spans z 7 to 73, and the ghaf ring at 115 m spans z -29 to 109.
                    float a = (i + 0.5f) / sp.Item5 * Mathf.PI * 2f + sp.Item4;
                    // A missing prop falls back to the plain Tree prop. Each tree gets a random
                    // scale from 0.85 to 1.1.
                    GatherNodes.Tree(root, c + new Vector3(Mathf.Cos(a) * sp.Item4, 0, 40 + Mathf.Sin(a) * sp.Item4 * 0.6f),
                        RealmArt.HasProp(sp.Item2) ? sp.Item2 : "Tree", Random.Range(0.85f, 1.1f), sp.Item3, new[] { sp.Item1 });
                }
        }

        // ---------- Al Raha Gardens 500/2000 ----------
        static void Raha(Vector3 c)
        {
            // garden townhouses in two rows
            for (int i = 0; i < 4; i++) { P("WRahaTownhouse", c + new Vector3(-60, 0, -20 + i * 30), 90); P("WRahaTownhouse", c + new Vector3(60, 0, -20 + i * 30), -90); }
            P("WBougainvilleaPlanter", c + new Vector3(-8, 0, -6), 0);
            P("WBougainvilleaPlanter", c + new Vector3(8, 0, -6), 0);
            // date palm groves, one Harvesting tier per row
            var tiers = new[] { new[] { "sukkari" }, new[] { "sukkari", "barhi" }, new[] { "barhi", "medjool" }, new[] { "medjool" } };
            // Each row holds five palms, at x -36 to 36 every 18 m, and the rows lie at z 50, 66,
            // 82 and 98. Row r takes tiers[r], so the northmost row grows only medjool.
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 5; col++)
                    GatherNode.DatePalm(root, c + new Vector3(-36 + col * 18, 0, 50 + row * 16), Random.Range(0f, 360f), tiers[row]);
            P("WPalmFrondFence", c + new Vector3(0, 0, 40), 0);
            P("WDateHarvest", c + new Vector3(-12, 0, 44), 30);
        }

        // ---------- Shakhbout City 1500/2000 ----------
        static void Shakhbout(Vector3 c)
        {
            var track = new List<Vector3>();
            // Forty-one points are made, and i = 40 lands on i = 0, which closes the loop. The
            // ellipse reaches 110 m to each side and 80 m north and south, centred 30 m north.
            // Starting at -π/2 puts point 0 at z -50, the gate.
            for (int i = 0; i <= 40; i++)
            {
                float a = i / 40f * Mathf.PI * 2f - Mathf.PI / 2f;
                track.Add(c + new Vector3(Mathf.Cos(a) * 110, 0, 30 + Mathf.Sin(a) * 80));
            }
            RoadKit.Road(root, track, 12f, Mats.Surface(ProcTex.SandAlbedo, ProcTex.SandNormal, new Vector2(4, 30), new Color(0.95f, 0.78f, 0.55f), 0.05f, 1f), prom, 1f, false, false, 0.03f, 0.22f);
            P("WCamelGrandstand", c + new Vector3(0, 0, -65), 0);
            P("WRaceFinishGate", c + new Vector3(0, 0, -50), 0);
            P("WCamelPen", c + new Vector3(-40, 0, 20), 90);
            P("WCamelPen", c + new Vector3(40, 0, 20), -90);
            P("WCamelTrough", c + new Vector3(-30, 0, 4), 0);
            // the race against your own best time
            var race = new GameObject("Camel race").AddComponent<CamelRace>();
            race.transform.SetParent(root, false);
            // This is the track's southern point and the finish gate, where a run ends.
            race.transform.position = c + new Vector3(0, 0, -50);
            // These are the track points for i = 10, 20 and 30, east, north and west, so the flags
            // stand on the track in that order.
            race.checkpoints = new[] { c + new Vector3(110, 0, 30), c + new Vector3(0, 0, 110), c + new Vector3(-110, 0, 30) };
        }

        /// <summary>First candidate spot (relative to the centre, tried in rings 6m apart) clear of other colliders,
        /// sweeping outward in up to 8 bearings; if nothing is clear, says what was in the way and uses the first.</summary>
        static Vector3 Clear(Vector3 center, Vector2[] candidates, float halfX, float halfZ)
        {
            // Candidates are tried in the given order. For each, ring 0 tests the spot itself, and
            // rings 1 to 3 test 8 bearings 45° apart at 6, 12 and 18 m, giving up to 25 spots per
            // candidate.
            foreach (var rel in candidates)
                for (int ring = 0; ring <= 3; ring++)
                    for (int b = 0; b < (ring == 0 ? 1 : 8); b++)
                    {
                        Vector3 at = center + new Vector3(rel.x, 0, rel.y)
                            + new Vector3(Mathf.Cos(b * Mathf.PI / 4), 0, Mathf.Sin(b * Mathf.PI / 4)) * ring * 6f;
                        // stay inside the free ground around the centre
                        if (at.x - center.x < -125f + halfX || at.x - center.x > 70 - halfX) continue;
                        // With the box's half sizes taken off, x must lie in -125 + halfX to 70 -
                        // halfX and z in -54 + halfZ to 62 - halfZ. For the majlis's 15 by 12 box
                        // that is x -110 to 55 and z -42 to 50, so its first candidate (-100, 20)
                        // passes.
                        if (at.z - center.z < -54 + halfZ || at.z - center.z > 62 - halfZ) continue;
                        // The box is centred 2.5 m up with a 2.2 m half-height, so it spans y 0.3
                        // to 4.7 and misses the thin floor slabs near y 0. It tests all layers and
                        // ignores triggers.
                        if (Physics.CheckBox(at + Vector3.up * 2.5f, new Vector3(halfX, 2.2f, halfZ), Quaternion.identity, ~0, QueryTriggerInteraction.Ignore)) continue;
                        return at;
                    }
            // This is reached only when every spot fails. candidates must hold at least one entry,
            // or candidates[0] throws.
            var others = Physics.OverlapBox(center + new Vector3(candidates[0].x, 2.5f, candidates[0].y), new Vector3(halfX, 2.2f, halfZ),
                Quaternion.identity, ~0, QueryTriggerInteraction.Ignore);
            Debug.LogWarning("[Realm] no clear ground for an Al Ain feature; using the first spot (in the way: "
                + string.Join(", ", System.Array.ConvertAll(others, o => o.name)) + ")");
            return center + new Vector3(candidates[0].x, 0, candidates[0].y);
        }

        // ---------- Al Ain Majlis ----------
        static void AlAinMajlis()
        {
            var c = Regions.AlAinCenter;
            // Syncs so that the box tests in Clear see every collider created so far.
            Physics.SyncTransforms();
            // the majlis: tent, cushions, fire, mabkhara, falcon, monument
            var c0 = Clear(c, new[] { new Vector2(-100, 20), new Vector2(-100, -10), new Vector2(-95, 40), new Vector2(-50, 40) }, 15f, 12f);
            Floor(c0, Vector3.up * 0.012f, new Vector3(34, 0.02f, 26), tiles);
            P("WBedouinTent", c0 + new Vector3(0, 0, 6), 180);
            P("WMajlisCushions", c0 + new Vector3(-6, 0, -2), 90);
            P("WMajlisCushions", c0 + new Vector3(6, 0, -2), -90);
            P("WCampfireDallah", c0 + new Vector3(0, 0, -4), 0);
            P("WMabkharaBurner", c0 + new Vector3(-10, 0, 4), 0);
            P("WFalconPerch", c0 + new Vector3(10, 0, 4), 0);
            P("WDallahMonument", c0 + new Vector3(0, 0, -14), 0);
            MealShop.Place(root, "coffee", "Al Ain Coffee House", c0, new Vector2(-24f, -2f));
            // the skill guide board
            var skillBoard = new GameObject("Skill guide").AddComponent<SkillGuideBoard>();
            skillBoard.transform.SetParent(root, false);
            skillBoard.transform.position = c0 + new Vector3(12, 0, -10);
            skillBoard.transform.rotation = Quaternion.Euler(0, 180, 0);
            // P returns null when no quest board prop exists, and then a brown cube on the board
            // object is shown instead.
            if (P("WQuestBoard", skillBoard.transform.position, 180) == null)
            {
                Mats.Prim(PrimitiveType.Cube, skillBoard.transform, new Vector3(0, 1.3f, 0), new Vector3(2.2f, 1.6f, 0.2f), new Color(0.55f, 0.4f, 0.25f));
            }
            // the riddle keeper
            TownNpc.Spawn(root, "TownMonk", c0 + new Vector3(-4, 0, -8), 180, "Bu Rashid", "Elder of the majlis  ·  the riddle of the hour", NpcRole.Riddle);
            // the Al Ain rocks: rough ground near the village, the tiers of their skills
            var c1 = Clear(c, new[] { new Vector2(-100, -35), new Vector2(-105, -50), new Vector2(-90, 55) }, 12f, 12f);
            // Each tuple holds item id, label, colour, count and radius. A node sits at 0.6 of the
            // radius from c1, so the rings fall at 4.8, 7.8, 10.8 and 13.8 m, with angles offset
            // by a tenth of the radius.
            foreach (var tier in new[] { ("chromite", "Chromite rock", new Color(0.25f, 0.25f, 0.28f), 5, 8f),
                ("turquoise", "Turquoise rock", new Color(0.30f, 0.85f, 0.80f), 4, 13f), ("meteorite", "Meteorite", new Color(0.55f, 0.45f, 0.75f), 3, 18f),
                ("starsteelore", "Starsteel rock", new Color(0.55f, 0.75f, 1f), 3, 23f) })
                for (int i = 0; i < tier.Item4; i++)
                {
                    float a = (i + 0.3f) / tier.Item4 * Mathf.PI * 2f + tier.Item5 * 0.1f;
                    // A node is made only when WorldDressing.Free returns true, and then at the
                    // position f it hands back. A ring can therefore end up with fewer rocks than
                    // its count.
                    if (WorldDressing.Free(c1 + new Vector3(Mathf.Cos(a) * tier.Item5 * 0.6f, 0, Mathf.Sin(a) * tier.Item5 * 0.6f), c, 1.4f, out var f))
                        GatherNodes.OreRock(root, f, tier.Item2, tier.Item3, new[] { tier.Item1 });
                }
            for (int i = 0; i < 4; i++)
                if (WorldDressing.Free(c1 + new Vector3(-21 + i * 14, 0, 18), c, 3f, out var f))
                    P("WHafeetRock", f, i * 70);
            // last, beside the majlis: Al Ain's date palms, the higher Harvesting tiers
            var bTiers = new[] { new[] { "medjool", "fard" }, new[] { "fard", "nabtatsaif" }, new[] { "nabtatsaif", "goldendates" } };
            // A 3 by 3 grid lies at x -8, 0 and 8 and z 18, 26 and 34 from the majlis. i / 3 picks
            // the row and its tier pair, so the last row yields nabtatsaif and goldendates.
            for (int i = 0; i < 9; i++)
                if (WorldDressing.Free(c0 + new Vector3(-8 + (i % 3) * 8, 0, 18 + (i / 3) * 8), c, 1.2f, out var f))
                    GatherNode.DatePalm(root, f, i * 40, bTiers[i / 3]);
        }
    }
}

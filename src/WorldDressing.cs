/*
 * Places decorative props across the world's regions from a fixed table, with each row anchored to
 * a region centre that is read only when Dress runs. Dress walks the table in order, jitters each
 * copy whose row has a spread using a seeded random stream, asks Free for an unobstructed spot
 * nearby and spawns the prop under one holder. Free searches outward in rings and tests each spot
 * with a physics box. Dress syncs transforms after every placement so later searches see the props
 * already placed. With the same seed, the same available props and the same existing colliders,
 * the layout repeats from run to run.
 */
using System;
using UnityEngine;

namespace Realm
{
    public static class WorldDressing
    {
        // Key | region centre | offset | how many | jitter spread | keep-free radius | yaw (-1 = random)
        static Piece D(Func<Vector3> at, string k, float x, float z, int n = 1, float spread = 0, float r = 2f, float yaw = -1)
            => new Piece { at = at, key = k, x = x, z = z, n = n, spread = spread, r = r, yaw = yaw };

        /// <summary>
        /// The district is looked up by id each time the anchor is read, so DistrictBuilder.All
        /// must hold that id before Dress runs.
        /// </summary>
        static Func<Vector3> In(string id) => () => System.Array.Find(DistrictBuilder.All, d => d.id == id).center;

        /// <summary>
        /// Anchors are functions rather than vectors, so each centre is read at dress time instead
        /// of during static initialisation.
        /// </summary>
        static readonly Func<Vector3> Castle = () => Regions.CastleCenter;
        static readonly Func<Vector3> Corniche = () => Regions.CornicheCenter;
        static readonly Func<Vector3> Park = () => Regions.ParkCenter;
        static readonly Func<Vector3> AlAin = () => Regions.AlAinCenter;
        static readonly Func<Vector3> Dunes = () => Vector3.zero;                   // desert = the world origin
        static readonly Func<Vector3> Tunnels = () => Regions.TunnelsCenter;
        static readonly Func<Vector3> Club = () => Regions.TouristClubCenter;

        /// <summary>
        /// Each row gives the anchor, key, offset x and z, copy count, jitter radius, clearance
        /// half size and yaw. Example: the mushrif shrub row asks for 20 copies within 120 of the
        /// district centre, each needing a clear 0.6 box. Rows with spread 0 and yaw 0, like the
        /// castle towers, aim at a fixed spot and heading, though Free may still move them if that
        /// spot is blocked. Earlier rows claim space and draw random numbers first, so order
        /// matters.
        /// </summary>
        static readonly Piece[] Pieces = {
            // ---- airport plaza ----
            D(In("airport"), "Bench", 0, -20, 6, 30, 1f),
            D(In("airport"), "WBougainvilleaPlanter", 0, -20, 6, 34, 0.8f, -1),
            D(In("airport"), "WRealmBanner", 0, 40, 4, 30, 0.6f, -1),
            D(In("airport"), "WShadeTree", 0, 0, 10, 90, 1f),

            // ---- bateen (east, no towers) ----
            D(In("bateen"), "Bench", 50, 0, 6, 60, 1f),
            D(In("bateen"), "WDriftwoodLog", 55, 0, 3, 60, 1f),
            D(In("bateen"), "WGargoorTrap", 40, 40, 4, 30, 0.8f, -1),
            D(In("bateen"), "WCornicheLamp", 60, 0, 8, 100, 0.6f),
            D(In("bateen"), "WBarastiUmbrella", -20, 60, 4, 40, 1.2f),

            // ---- manaseer ----
            D(In("manaseer"), "Bench", 0, -20, 6, 30, 1f),
            D(In("manaseer"), "WBrassStreetlamp", 0, 10, 10, 60, 0.6f),
            D(In("manaseer"), "WShadeTree", 0, 0, 12, 110, 1f),
            D(In("manaseer"), "WSabeelWater", 20, -40, 1, 10, 1.5f, -1),

            // ---- mushrif ----
            D(In("mushrif"), "Bench", 0, 20, 10, 60, 1f),
            D(In("mushrif"), "WRoseArch", 0, 30, 4, 40, 1.2f),
            D(In("mushrif"), "WShadeTree", 0, 0, 14, 120, 1f),
            D(In("mushrif"), "WDesertShrub", 0, 0, 20, 120, 0.6f, -1),

            // ---- raha ----
            D(In("raha"), "Bench", 0, -20, 6, 30, 1f),
            D(In("raha"), "WBougainvilleaPlanter", 0, 10, 10, 60, 0.8f),
            D(In("raha"), "WParkLamp", 0, 10, 10, 70, 0.6f),
            D(In("raha"), "WShadeTree", 0, 0, 10, 110, 1f),

            // ---- shakhbout ----
            D(In("shakhbout"), "WCampfireDallah", -60, -60, 2, 20, 1.2f, -1),
            D(In("shakhbout"), "WRealmBanner", 0, -40, 6, 40, 0.6f, -1),
            D(In("shakhbout"), "WDesertShrub", 0, 0, 24, 130, 0.6f, -1),
            D(In("shakhbout"), "WBedouinTent", -90, -90, 1, 10, 5f),

            // ---- castle ----
            D(Castle, "WHosnTower", -112, -112, 1, 0, 6f, 0),
            D(Castle, "WHosnTower", 112, -112, 1, 0, 6f, 0),
            D(Castle, "WHosnTower", -112, 112, 1, 0, 6f, 0),
            D(Castle, "WHosnTower", 112, 112, 1, 0, 6f, 0),
            D(Castle, "WPalaceGate", 0, -110, 1, 0, 8f, 0),
            D(Castle, "WSouqArcade", -60, -70, 1, 10, 8f),

            D(Castle, "WSpiceSacks", -20, 10, 3, 14, 1.4f),
            D(Castle, "WClayJars", 20, 10, 3, 14, 1.4f),
            D(Castle, "WCarpetStall", -30, 20, 1, 10, 2.5f, -1),
            D(Castle, "WBrassStreetlamp", 0, -40, 8, 30, 0.8f),
            D(Castle, "WSabeelWater", 26, -36, 1, 8, 1.8f, -1),
            D(Castle, "WFalconPerch", -26, -20, 2, 8, 1.0f),
            D(Castle, "WTrainingDummy", -40, -40, 3, 8, 1.0f),
            D(Castle, "WWeaponRack", -44, -34, 1, 6, 1.6f, -1),
            D(Castle, "WKarakKiosk", 34, -60, 1, 8, 2.4f),
            D(Castle, "WMabkharaBurner", 10, 30, 2, 10, 0.8f),
            D(Castle, "WGoldSouqStall", 36, 24, 1, 10, 2.4f),

            // ---- dunes ----
            D(Dunes, "WCampfireDallah", -40, 60, 3, 40, 1.4f),
            D(Dunes, "WWreckedCaravan", 60, -80, 2, 40, 4f),
            D(Dunes, "WBoneTotem", 20, 100, 4, 30, 1f),
            D(Dunes, "WQuarryHoist", 8, 142.8f, 1, 10, 3f, -1),
            D(Dunes, "WMineCart", -10, 146.8f, 2, 10, 1.6f, -1),
            D(Dunes, "WSerpentIdol", 135.6f, -99.2f, 2, 16, 2.4f),
            D(Dunes, "WRuinedWall", -90, -40, 3, 40, 4f),
            D(Dunes, "WGlyphObelisk", -60, -110, 2, 30, 1.4f),
            D(Dunes, "WSandDuneGrass", 0, 0, 24, 130, 0.5f),
            D(Dunes, "WWadiCliff", -140, 40, 2, 30, 8f),

            // ---- corniche ----
            D(Corniche, "WTowerCrescent", -120, -120, 1, 0, 12f, 0),
            D(Corniche, "WTowerTwins", -70, -130, 1, 0, 14f, 0),
            D(Corniche, "WTowerCrescent", 110, -125, 1, 0, 12f, 30),
            D(Corniche, "WBarastiUmbrella", -60, 22, 6, 50, 1.4f),
            D(Corniche, "WBeachCabana", 30, 20, 2, 30, 2.4f, -1),
            D(Corniche, "WLifeguardTower", 0, 24, 1, 20, 2.4f, -1),
            D(Corniche, "WCornicheLamp", 0, 12, 8, 90, 0.6f),
            D(Corniche, "WBreakwaterRocks", 90, 26, 4, 20, 2.4f),
            D(Corniche, "WGargoorTrap", -20, 26, 3, 20, 0.8f),
            D(Corniche, "WPearlOysters", 50, 24, 2, 10, 1.0f),
            D(Corniche, "WKarakKiosk", -20, 6, 1, 10, 2.4f),

            // ---- public park ----
            D(Park, "WParkGazebo", -60, 30, 1, 12, 4f, -1),
            D(Park, "WRoseArch", -42, 14, 3, 10, 1.6f),
            D(Park, "WTieredFountain", 30, -40, 1, 10, 2.2f, -1),
            D(Park, "WFossilDisplay", 40, 32, 1, 8, 4f, -1),
            D(Park, "WPicnicTable", 10, 60, 4, 30, 1.6f),
            D(Park, "WSwingSet", 50, -20, 1, 10, 2f, -1),
            D(Park, "WPlaygroundFort", 44, -26, 1, 12, 4f, -1),
            D(Park, "WParkLamp", 0, -30, 10, 60, 0.6f),

            // ---- al ain desert ring (outer) ----
            D(AlAin, "WJahiliTower", -18, -30, 1, 8, 5f, 0),
            D(AlAin, "WJahiliTower", 18, -30, 1, 8, 5f, 0),
            D(AlAin, "WHiliTomb", 46, -22, 1, 10, 6f, -1),
            D(AlAin, "WFalajChannel", -42, -10, 4, 18, 2.4f),
            D(AlAin, "WOasisPool", -50, 20, 1, 12, 4f, -1),
            D(AlAin, "WBarastiHut", -70, 0, 2, 20, 3f, -1),
            D(AlAin, "WMudbrickHouse", 70, 60, 3, 30, 5f, -1),
            D(AlAin, "WPotteryKiln", 60, -60, 1, 10, 2f, -1),
            D(AlAin, "WClayJars", 56, -56, 2, 8, 1.4f),
            D(AlAin, "WCamelPen", -80, -70, 1, 14, 5f, -1),
            D(AlAin, "WPalmFrondFence", -60, 40, 4, 20, 2.4f),
            D(AlAin, "WDateHarvest", -46, 30, 2, 10, 1.4f),

            // ---- tunnels ----
            D(Tunnels, "WTunnelPillar", 0, 20, 6, 40, 0.8f),
            D(Tunnels, "WWallTorch", 0, 30, 10, 60, 0.4f),
            D(Tunnels, "WOssuaryNiche", -38, 32, 2, 8, 2f, -1),
            D(Tunnels, "WTreasureHoard", 40, 71, 1, 6, 1.6f, -1),
            D(Tunnels, "WCursedAltar", 40, 64, 1, 6, 2f, -1),
            D(Tunnels, "WHangingCage", 40, 32, 3, 14, 0.8f, -1),
            D(Tunnels, "WRubblePile", 0, 32, 4, 30, 1.6f, -1),
            D(Tunnels, "WSewerGrate", 20, 10, 3, 20, 1f),

            // ---- tourist club ----
            D(Club, "WBarastiUmbrella", -20, -60, 4, 30, 1.4f),
            D(Club, "WAbraBoat", 60, 30, 1, 10, 4f, -1),
            D(Club, "WKarakKiosk", -30, -40, 1, 10, 2.4f),
        };

        public static void Dress(Transform world)
        {
            var holder = new GameObject("Abu Dhabi sculpts").transform;
            holder.SetParent(world, false);
            // Brings collider positions up to date with everything built so far, so the first box
            // checks see it.
            Physics.SyncTransforms();
            // The fixed seed makes the jitter and random yaws repeat between runs; skipped keys
            // and failed spots change how many numbers are drawn, so editing one row can shift
            // every later one.
            var rnd = new System.Random(971);
            int placed = 0;

            foreach (var p in Pieces)
            {
                // Props missing from the art set are skipped without drawing any random numbers.
                if (!RealmArt.HasProp(p.key)) continue;
                // The anchor is read once per row, and all copies share it.
                Vector3 c = p.at();
                for (int i = 0; i < p.n; i++)
                {
                    // Every copy starts from the same offset; with spread 0 they all aim at one
                    // spot and rely on Free to move later ones.
                    Vector3 want = c + new Vector3(p.x, 0f, p.z);
                    if (p.spread > 0)
                    {
                        // The angle is uniform and the radius is uniform in [0, spread), so copies
                        // cluster toward the offset rather than filling the disc evenly.
                        double ang = rnd.NextDouble() * Math.PI * 2, rad = rnd.NextDouble() * p.spread;
                        want += new Vector3((float)Math.Cos(ang) * (float)rad, 0f, (float)Math.Sin(ang) * (float)rad);
                    }
                    // A copy with no free spot is dropped, not retried, so a row can place fewer
                    // than n copies.
                    if (!Free(want, c, p.r, out var at)) continue;
                    // A negative yaw means random, and a random yaw is drawn only for copies that
                    // found a spot.
                    float yaw = p.yaw >= 0 ? p.yaw : (float)rnd.NextDouble() * 360f;
                    // Only props that actually spawned are counted.
                    if (RealmArt.Prop(p.key, holder, at, yaw) != null) placed++;
                    Physics.SyncTransforms();       // the next sample must not stand in this prop's shadow
                }
            }
            // The count is only reported and feeds nothing else.
            Debug.Log($"[Realm] Abu Dhabi sculpts placed: {placed}");
        }

        // A free spot: bounded to its district, no solid already inside it.
        public static bool Free(Vector3 want, Vector3 center, float r, out Vector3 at)
        {
            // There are up to 33 candidates: the requested spot, then eight for each of rings 1 to
            // 4.
            for (int ring = 0; ring <= 4; ring++)        // ring 0 = where you asked; then fan out
            {
                int steps = ring == 0 ? 1 : 8;
                for (int k = 0; k < steps; k++)
                {
                    // Each ring's eight angles are 45° apart and turned by 0.5 radian per ring, so
                    // the rings do not line up.
                    float a = k * Mathf.PI / 4f + ring * 0.5f;
                    // Ring spacing is max(2, r): with r 0.6 the rings reach 2, 4, 6 and 8 units
                    // out, and with r 6 they reach 6 to 24.
                    Vector3 cand = want + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * ring * Mathf.Max(2f, r);
                    // Candidates more than 145 from the anchor on x or z are skipped; this square
                    // bound, not the district's shape, keeps props near their region.
                    if (Mathf.Abs(cand.x - center.x) > 145 || Mathf.Abs(cand.z - center.z) > 145) continue;
                    // Height comes from the dune terrain, so the box test follows the ground.
                    cand.y = DuneTerrain.Height(cand);
                    // The box spans r on each side and runs from 0.3 to 2r + 0.3 above the sampled
                    // ground height; it tests all layers and ignores triggers.
                    if (Physics.CheckBox(cand + Vector3.up * (r + 0.3f), new Vector3(r, r, r),
                                         Quaternion.identity, ~0, QueryTriggerInteraction.Ignore)) continue;
                    at = cand;
                    return true;
                }
            }
            // On failure at falls back to the request so the out value is always set, but Dress
            // discards it.
            at = want;
            return false;
        }

        /// <summary>
        /// One row of the dressing table, built only through D.
        /// </summary>
        struct Piece
        {
            public Func<Vector3> at;
            public string key;
            /// <summary>
            /// spread is the jitter radius around the offset; r is the half size of the clearance
            /// box and the lower limit of the ring step in Free.
            /// </summary>
            public float x, z, spread, r;
            public int n;
            /// <summary>
            /// A fixed heading in degrees; any negative value means a random heading for each copy.
            /// </summary>
            public float yaw;
        }
    }
}

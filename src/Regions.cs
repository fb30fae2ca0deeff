/*
 * Tells which named region or sub-area a world position lies in, using only its x and z. Each
 * region is an axis-aligned box around a fixed centre, mostly 150 m each way. The nearest centres
 * are 1000 m apart, so none of these boxes overlap. The In… tests answer membership. Each …Zone
 * method subtracts its centre and runs an ordered chain of box, circle or half-plane checks where
 * the first match wins, so the order of the ifs decides every border. InDesert is what is left
 * when every region test and both frontier and district lookups come back empty.
 */
using UnityEngine;

namespace Realm
{
    // ---------------------------------------------------------------------
    // The kingdom's regions, each a square around its own centre:
    //
    //   Castle        — the Castle grounds (Grand Exchange, Keep, wards).
    //   Park          — Family Park with Duck Lake and its gardens.
    //   Corniche      — the seaside road, Marina Mall and the South Gate.
    //   Tunnels       — the South Gate Tunnels below Gate Hall.
    //   Al Ain        — oasis, foothills, fort and tomb.
    //   Hollow Cave   — a cavern with a central Cave Mouth Hall.
    //   Class Dungeons, Tourist Club, House — their own plots.
    //
    // Everything else that no district or frontier camp claims is desert.
    // ---------------------------------------------------------------------
    public static class Regions
    {
        public static readonly Vector3 CastleCenter   = new Vector3(0f, 0f, -1000f);
        /// <summary>
        /// Spawn sits 28 m south of the castle centre, which CastleZone names Gate Court: it is
        /// outside the 13 m exchange circle, x is 0 and z is below −18.
        /// </summary>
        public static readonly Vector3 CastleSpawn    = CastleCenter + new Vector3(0f, 0f, -28f);
        public static readonly Vector3 TouristClubCenter = new Vector3(2000f, 0f, 0f);
        public static readonly Vector3 HouseCenter    = new Vector3(-1000f, 0f, -1000f);

        public static readonly Vector3 HollowCaveCenter = new Vector3(-1000f, 0f, 1000f);
        public static readonly Vector3 HollowMouth      = new Vector3(-110f, 0f, 150f);

        public static readonly Vector3 DungeonsCenter = new Vector3(1000f, 0f, 1000f);

        public static readonly Vector3 AlAinCenter    = new Vector3(1000f, 0f, -1000f);
        /// <summary>
        /// Local (0, −12) lies in the middle of the fort box that AlAinZone tests first (|x| &lt;
        /// 14, z between −24 and 0).
        /// </summary>
        public static readonly Vector3 JahiliFort     = AlAinCenter + new Vector3(0f, 0f, -12f);
        public static readonly Vector3 AlAinOasis     = AlAinCenter + new Vector3(-42f, 0f, 6f);
        /// <summary>
        /// Through AlAinZone, Hafeet (32, 32) reaches the foothills by z &gt; 8 and HiliTomb (46,
        /// −22) the tomb by x &gt; 28, unless the training-grounds box claims them first.
        /// </summary>
        public static readonly Vector3 Hafeet         = AlAinCenter + new Vector3(32f, 0f, 32f);
        public static readonly Vector3 HiliTomb       = AlAinCenter + new Vector3(46f, 0f, -22f);
        public static readonly Vector3 ParkCenter     = new Vector3(1000f, 0f, 0f);
        /// <summary>
        /// ParkZone's Duck Lake is a 22 m circle around this point, 6 m south of ParkCenter.
        /// </summary>
        public static readonly Vector3 LakeCenter          = ParkCenter + new Vector3(0f, 0f, -6f);
        public static readonly Vector3 AmphitheatreCenter  = ParkCenter + new Vector3(0f, 0f, 46f);
        public static readonly Vector3 RoseGarden          = ParkCenter + new Vector3(-42f, 0f, 6f);
        /// <summary>
        /// Through ParkZone, Playground (42, −22) is 44.9 m from the lake and lands on x &gt; 22
        /// with z &lt; 8. FossilLawn (40, 32) misses the amphitheatre, which needs z above 32, and
        /// falls to x &gt; 20.
        /// </summary>
        public static readonly Vector3 Playground          = ParkCenter + new Vector3(42f, 0f, -22f);
        public static readonly Vector3 FossilLawn          = ParkCenter + new Vector3(40f, 0f, 32f);
        /// <summary>
        /// At local z −55 this point reads as Family Park Gate in ParkZone.
        /// </summary>
        public static readonly Vector3 SlayerLodge         = ParkCenter + new Vector3(13f, 0f, -55f);

        public const float CastleHalf      = 44f;
        public const float CastleWalkHalf  = 40.5f;
        public const float CornicheHalfX   = 108f;
        public const float CornicheMinZ    = -66f;
        public const float CornicheMaxZ    = 27f;
        public const float PierX           = -40f;
        public const float PierEnd         = 62f;
        public const float ParkHalf        = 66f;
        public const float ParkWalkHalf    = 63f;
        /// <summary>
        /// CastleZone also uses this as the Grand Exchange radius.
        /// </summary>
        public const float LakeRadius      = 13f;

        public static readonly Vector3 CornicheCenter  = new Vector3(-1000f, 0f, 0f);
        public static readonly Vector3 MarinaMall      = CornicheCenter + new Vector3(-40f, 0f, -50f);
        public static readonly Vector3 MallPlaza       = CornicheCenter + new Vector3(-40f, 0f, -22f);
        /// <summary>
        /// Through CornicheZone, SouthGate (72, −58) is east of the plaza box and below z 3, so x
        /// &gt; 50 with z &lt; −24 names it. FlagPole (10, 1) is not above z 3 and ends as Corniche
        /// Gardens.
        /// </summary>
        public static readonly Vector3 SouthGate       = CornicheCenter + new Vector3(72f, 0f, -58f);
        public static readonly Vector3 FlagPole        = CornicheCenter + new Vector3(10f, 0f, 1f);

        public static readonly Vector3 TunnelsCenter = new Vector3(0f, 0f, 1000f);

        /// <summary>
        /// TunnelZone sends z 71 to the vault. FloodedHall and Ossuary hit the x tests before the
        /// Rat Run, which RatRun (0, 32) reaches by z &gt; 22 and |x| &lt; 12.
        /// </summary>
        public static readonly Vector3 VaultCenter = TunnelsCenter + new Vector3(40f, 0f, 71f);
        public static readonly Vector3 RatRun      = TunnelsCenter + new Vector3(0f, 0f, 32f);
        public static readonly Vector3 FloodedHall = TunnelsCenter + new Vector3(40f, 0f, 32f);
        public static readonly Vector3 Ossuary     = TunnelsCenter + new Vector3(-38f, 0f, 32f);

        // --- Castle grounds ---------------------------------------------
        public static bool InCastle(Vector3 p)
        {
            // Uses strict < and ignores height, so a point exactly 150 m off on either axis is
            // outside, while anything above or below the square is inside.
            return Mathf.Abs(p.x - CastleCenter.x) < 150f && Mathf.Abs(p.z - CastleCenter.z) < 150f;
        }

        // --- Outside every region: open desert --------------------------
        public static bool InDesert(Vector3 p)
        {
            // Adding a region means adding its test here, otherwise its ground reads as desert.
            return !InCastle(p) && !InPark(p) && !InCorniche(p) && !InTunnels(p) && !InAlAin(p) && !InHollowCave(p) && !InClassDungeons(p) && Frontier.At(p) == null && !InHouse(p) && !InTouristClub(p) && DistrictBuilder.At(p) == null;
        }

        public static bool InTouristClub(Vector3 p)
        {
            return Mathf.Abs(p.x - TouristClubCenter.x) < 150f &&
                   Mathf.Abs(p.z - TouristClubCenter.z) < 150f;
        }

        public static bool InHouse(Vector3 p)
        {
            return Mathf.Abs(p.x - HouseCenter.x) < 60f &&
                   Mathf.Abs(p.z - HouseCenter.z) < 60f;
        }

        // --- Inside Al Ain: oasis, foothills, fort + tomb ----------------
        public static bool InAlAin(Vector3 p)
        {
            return Mathf.Abs(p.x - AlAinCenter.x) < 150f && Mathf.Abs(p.z - AlAinCenter.z) < 150f;
        }

        public static string AlAinZone(Vector3 p)
        {
            // The order is fort, training grounds, oasis, foothills, tomb, so a point west of −15
            // and north of 8 is oasis.
            Vector3 l = p - AlAinCenter;
            if (Mathf.Abs(l.x) < 14f && l.z > -24f && l.z < 0f) return "Al Jahili Fort";
            // The training box is 60 × 44 m around TrainingGrounds.Offset, read as an offset from
            // the Al Ain centre.
            if (Mathf.Abs(l.x - TrainingGrounds.Offset.x) < 30f &&
                Mathf.Abs(l.z - TrainingGrounds.Offset.z) < 22f) return "Al Ain Training Grounds";
            if (l.x < -15f) return "Al Ain Oasis";
            if (l.z > 8f) return "Jebel Hafeet foothills";
            if (l.x > 28f) return "Hili Grand Tomb";
            return "Al Ain";
        }

        // --- The Hollow Cave ----------------------------------------------
        public static bool InHollowCave(Vector3 p)
        {
            return Mathf.Abs(p.x - HollowCaveCenter.x) < 150f &&
                   Mathf.Abs(p.z - HollowCaveCenter.z) < 150f;
        }

        // Cave Mouth Hall — the central ~12 m square of the cave.
        public static bool InCaveMouthHall(Vector3 p)
        {
            Vector3 l = p - HollowCaveCenter;
            return InHollowCave(p) && Mathf.Abs(l.x) < 6f && Mathf.Abs(l.z) < 6f;
        }

        // --- Class Dungeons -----------------------------------------------
        public static bool InClassDungeons(Vector3 p)
        {
            // The box is not centred: it runs 120 m west to 480 m east of DungeonsCenter, and 120
            // m each way in z.
            return p.x > DungeonsCenter.x - 120f && p.x < DungeonsCenter.x + 480f &&
                   Mathf.Abs(p.z - DungeonsCenter.z) < 120f;
        }

        public static string HollowZone(Vector3 p)
        {
            Vector3 l = p - HollowCaveCenter;
            // The mouth wins, then the throne takes the whole band north of z 50, so (30, 60) is
            // the throne, not the Golem Chamber.
            if (InCaveMouthHall(p)) return "The Hollow Cave  ·  mouth";
            if (l.z > 50f) return "The Hollow King's Throne";
            if (l.x > 22f) return "The Golem Chamber";
            if (l.z > 19f) return "The Bat Cavern";
            return "The Hollow Cave";
        }

        // One dungeon every 120 m east of the dungeons' centre.
        public static string DungeonZone(Vector3 p)
        {
            // Rounds the x offset to the nearest 120 m step, then clamps. Offset 250 gives 2.08,
            // so index 2. Offset −100 rounds to −1 and clamps to 0. Exact halves go to the even
            // integer, so 60 gives 0 and 180 gives 2.
            int i = Mathf.Clamp(Mathf.RoundToInt((p.x - DungeonsCenter.x) / 120f), 0, ClassDungeons.All.Length - 1);
            return ClassDungeons.All[i].name;
        }

        // --- Inside the walls: Castle ward (by position relative to the
        // Castle centre — Grand Exchange in the middle, Keep north, Market
        // Ward west, Bank Quarter east, Gate Court south).
        public static Vector3 ToCastleLocal(Vector3 p) { return p - CastleCenter; }

        public static string CastleZone(Vector3 p)
        {
            Vector3 l = ToCastleLocal(p);
            // The Keep then takes everything north of z 17 at any x, so (12, 20) is The Keep, not
            // Bank Quarter. Gate Court only gets |x| ≤ 11 south of −18.
            if (new Vector2(l.x, l.z).magnitude < LakeRadius) return "Grand Exchange";
            if (l.z > 17f) return "The Keep";
            if (l.x < -11f) return "Market Ward";
            if (l.x > 11f) return "Bank Quarter";
            if (l.z < -18f) return "Gate Court";
            return "Castle of GALNOTEC";
        }

        // --- Family Park ----------------------------------------------------
        public static bool InPark(Vector3 p)
        {
            return Mathf.Abs(p.x - ParkCenter.x) < 150f && Mathf.Abs(p.z - ParkCenter.z) < 150f;
        }

        public static bool InParkGate(Vector3 p)
        {
            Vector3 l = p - ParkCenter;
            // The gate is 48 m wide south of local z −47; ParkZone's gate test checks z alone.
            return InPark(p) && l.z < -47f && Mathf.Abs(l.x) < 24f;
        }

        // --- The Corniche ---------------------------------------------------
        public static bool InCorniche(Vector3 p)
        {
            return Mathf.Abs(p.x - CornicheCenter.x) < 150f && Mathf.Abs(p.z - CornicheCenter.z) < 150f;
        }

        public static bool InMallPlaza(Vector3 p)
        {
            Vector3 l = p - CornicheCenter;
            // Both MarinaMall and MallPlaza fall inside this box.
            return InCorniche(p) && l.x > -68f && l.x < -12f && l.z > -64f && l.z < -4f;
        }

        public static bool InGateHall(Vector3 p)
        {
            Vector3 l = p - TunnelsCenter;
            return InTunnels(p) && Mathf.Abs(l.x) < 8f && l.z > -8f && l.z < 8f;
        }

        public static bool InTunnels(Vector3 p)
        {
            return Mathf.Abs(p.x - TunnelsCenter.x) < 150f &&
                   Mathf.Abs(p.z - TunnelsCenter.z) < 150f;
        }

        public static string TunnelZone(Vector3 p)
        {
            Vector3 l = p - TunnelsCenter;
            if (InGateHall(p)) return "Gate Hall";
            if (l.z > 56f) return "The Gatekeeper's Vault";
            if (l.x > 28f) return "The Flooded Hall";
            if (l.x < -28f) return "The Ossuary";
            if (l.z > 22f && Mathf.Abs(l.x) < 12f) return "The Rat Run";
            return "South Gate Tunnels";
        }

        public static string CornicheZone(Vector3 p)
        {
            Vector3 l = p - CornicheCenter;
            if (InMallPlaza(p)) return "Marina Mall";
            if (l.z > CornicheMaxZ) return "The Breakwater";
            if (l.z > 16f) return "Corniche Beach";
            if (l.z > 3f) return "The Corniche";
            if (l.x > 50f && l.z < -24f) return "The South Gate";
            return "Corniche Gardens";
        }

        public static string ParkZone(Vector3 p)
        {
            Vector3 l = p - ParkCenter;
            if (l.z < -47f) return "Family Park Gate";
            // The circle spans local z −28 to 16 around ParkCenter; the gate test above still
            // claims z below −47 first.
            if (new Vector2(p.x - LakeCenter.x, p.z - LakeCenter.z).magnitude < 22f) return "Duck Lake";
            if (l.z > 32f && Mathf.Abs(l.x) < 26f) return "The Old Amphitheatre";
            if (l.x < -24f) return "Rose Garden";
            if (l.x > 22f && l.z < 8f) return "Playground Ruins";
            if (l.x > 20f) return "Fossil Lawn";
            return "Family Park";
        }
    }
}

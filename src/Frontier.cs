/*
 * Describes the outside regions as data and tells which one a world position falls in. All holds
 * four regions whose centres lie on the line z = -2000. Each region's zones are placed by offsets
 * from that centre, and its camp, waystone and master use fixed offsets too. At finds the region
 * whose square contains a point. ZoneName and InCamp build on At to label a position or to test
 * whether it is in the camp.
 */
using UnityEngine;

namespace Realm
{
    // The outside world: four named regions with monsters of rising level, each with a camp,
    // a waystone and a Slayer Master.
    public static class Frontier
    {
        /// <summary>
        /// A monster area within a region. ZoneName adds local to the region centre to place the
        /// area, and it uses radius, with a margin, to decide whether a point is inside.
        /// </summary>
        public class Zone { public string name; public Vector3 local; public float radius; public EnemyType type; public int minLevel, maxLevel, size, packs; }
        public class Region
        {
            public string id, name, sub, master, masterArt, masterTitle;
            public Vector3 center;
            public Color ground, accent;
            public bool snow;
            public Zone[] zones;
            /// <summary>
            /// The camp, waystone and master sit close together south of the centre. For the wadi,
            /// the centre (-1500,0,-2000) puts the camp at (-1500,0,-2060).
            /// </summary>
            public Vector3 Camp => center + new Vector3(0, 0, -60);
            public Vector3 StonePos => center + new Vector3(-9, 0, -66);
            public Vector3 MasterPos => center + new Vector3(7, 0, -57);
            /// <summary>
            /// The region is an axis-aligned square 300 units across, and height is ignored. The
            /// centres are 1000 apart on x, so the four squares never overlap.
            /// </summary>
            public bool Inside(Vector3 p) => Mathf.Abs(p.x - center.x) < 150f && Mathf.Abs(p.z - center.z) < 150f;
        }

        public const float Half = 86f;

        public static readonly Region[] All = new Region[]
        {
            new Region { id = "wadi", name = "The Wadi road", sub = "Combat 25-40  ·  Slayer Master Khalid",
                center = new Vector3(-1500, 0, -2000), master = "khalid", masterArt = "SandKnight", masterTitle = "Slayer Master of the wadi outpost",
                ground = new Color(0.86f, 0.66f, 0.46f), accent = new Color(0.95f, 0.6f, 0.3f),
                zones = new[]
                {
                    new Zone { name = "Hyena Dens", local = new Vector3(-44, 0, -14), radius = 20, type = EnemyType.Hyena, minLevel = 4, maxLevel = 4, size = 3, packs = 3 },
                    new Zone { name = "Raider Camp", local = new Vector3(40, 0, 4), radius = 20, type = EnemyType.WadiRaider, minLevel = 4, maxLevel = 5, size = 3, packs = 3 },
                    new Zone { name = "Wolf Run", local = new Vector3(-10, 0, 50), radius = 24, type = EnemyType.WadiWolf, minLevel = 5, maxLevel = 5, size = 3, packs = 3 }
                } },
            new Region { id = "hajar", name = "The Hajar Highlands", sub = "Combat 35-55  ·  Slayer Master Noura",
                center = new Vector3(-500, 0, -2000), master = "noura", masterArt = "DuneHunter", masterTitle = "Slayer Master of the highlands camp",
                ground = new Color(0.6f, 0.6f, 0.7f), accent = new Color(0.55f, 0.8f, 0.95f),
                zones = new[]
                {
                    new Zone { name = "The Scree", local = new Vector3(-42, 0, -6), radius = 20, type = EnemyType.RockGolem, minLevel = 6, maxLevel = 6, size = 2, packs = 3 },
                    new Zone { name = "Troll Bridge", local = new Vector3(36, 0, 10), radius = 18, type = EnemyType.HajarTroll, minLevel = 6, maxLevel = 7, size = 2, packs = 3 },
                    new Zone { name = "Wyvern Crags", local = new Vector3(0, 0, 56), radius = 22, type = EnemyType.Wyvern, minLevel = 7, maxLevel = 7, size = 2, packs = 3 }
                } },
            new Region { id = "jais", name = "Jebel Jais", sub = "Combat 40-60  ·  Slayer Master Salma",
                center = new Vector3(500, 0, -2000), snow = true, master = "salma", masterArt = "FalconSage", masterTitle = "Slayer Master of the summit station",
                ground = new Color(0.98f, 1.06f, 1.34f), accent = new Color(0.6f, 0.85f, 1f),
                zones = new[]
                {
                    new Zone { name = "Wolf Pass", local = new Vector3(-40, 0, -10), radius = 20, type = EnemyType.FrostWolf, minLevel = 6, maxLevel = 7, size = 3, packs = 3 },
                    new Zone { name = "Yeti Caves", local = new Vector3(40, 0, 14), radius = 18, type = EnemyType.Yeti, minLevel = 7, maxLevel = 7, size = 2, packs = 3 },
                    new Zone { name = "Giants' Shelf", local = new Vector3(-6, 0, 58), radius = 20, type = EnemyType.FrostGiant, minLevel = 8, maxLevel = 8, size = 1, packs = 4 }
                } },
            new Region { id = "empty", name = "The Empty Quarter", sub = "Combat 55-80  ·  Slayer Master Hamad",
                center = new Vector3(1500, 0, -2000), master = "hamad", masterArt = "NightViper", masterTitle = "Slayer Master of the deep desert",
                ground = new Color(0.98f, 0.62f, 0.32f), accent = new Color(1f, 0.75f, 0.35f),
                zones = new[]
                {
                    new Zone { name = "Scarab Flats", local = new Vector3(-44, 0, -16), radius = 20, type = EnemyType.Scarab, minLevel = 7, maxLevel = 8, size = 4, packs = 3 },
                    new Zone { name = "Spirit Dunes", local = new Vector3(42, 0, -4), radius = 22, type = EnemyType.SandSpirit, minLevel = 8, maxLevel = 9, size = 3, packs = 3 },
                    new Zone { name = "The Sunken Souq", local = new Vector3(-30, 0, 50), radius = 20, type = EnemyType.Mummy, minLevel = 9, maxLevel = 9, size = 3, packs = 3 },
                    new Zone { name = "Drake Nest", local = new Vector3(42, 0, 58), radius = 18, type = EnemyType.SandDrake, minLevel = 10, maxLevel = 10, size = 1, packs = 3 }
                } }
        };

        public static Region At(Vector3 p)
        {
            // Scans in array order and returns the first region whose square holds the point. It
            // returns null when the point is outside every region.
            foreach (var r in All)
                if (r.Inside(p)) return r;
            return null;
        }

        /// <summary>
        /// Array.Find returns null when no region has the given id.
        /// </summary>
        public static Region ById(string id) => System.Array.Find(All, r => r.id == id);

        public static string ZoneName(Vector3 p)
        {
            var r = At(p);
            // A position outside every region gets no name.
            if (r == null) return null;
            // The camp label uses a 16-unit radius, wider than InCamp's 14. So a point 15 units
            // from the camp is named as the camp while InCamp returns false.
            if ((p - r.Camp).magnitude < 16f) return r.name + "  ·  camp (safe)";
            foreach (var z in r.zones)
                if ((p - (r.center + z.local)).magnitude < z.radius + 4f) return r.name + "  ·  " + z.name;
            return r.name;
        }

        public static bool InCamp(Vector3 p)
        {
            var r = At(p);
            // A position outside all regions counts as not in camp.
            return r != null && (p - r.Camp).magnitude < 14f;
        }
    }
}

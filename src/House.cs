using System;
using System.Collections.Generic;
using UnityEngine;
namespace Realm
{
    /// <summary>Floors, walls, garden, interior, place.</summary>
    public static class House
    {
        public class Option { public string name; public int level; public int xp; public (string id, int n)[] mats; }
        public class Spot   { public string id, name; public Vector2 tile; public bool flat; public Option[] opts; }

        /// <summary>
        /// The params list is stored as given, so an option declared with no materials gets an
        /// empty array and costs nothing.
        /// </summary>
        static Option O(string name, int level, int xp, params (string, int)[] mats) => new Option { name = name, level = level, xp = xp, mats = mats };

        /// <summary>Tier materials are what the ladder is made of — later floors and walls demand more
        /// than logs, so rich players have something to spend the rich ore on.</summary>
        public static readonly Option[] Floors = {
            O("Packed earth",       1,   0),
            O("Ghaf boards",        1,  60,  ("plank_ghaf",4), ("nails",1)),
            O("Mangrove parquet",   20, 180,  ("plank_mangrove",5), ("nails",2)),
            O("Sandstone tiles",    40, 400,  ("plank_juniper",2), ("marble",2)),
            O("Marble floor",       65, 900,  ("marble",6), ("goldleaf",1)),
            O("Gold-inlaid marble", 85, 1800, ("marble",10), ("goldleaf",4)),
        };
        public static readonly Option[] Walls = {
            O("Palm fence",      1,   0),
            O("Plank walls",     5, 120, ("plank_ghaf",8), ("nails",2)),
            O("Mud brick",      25, 320, ("plank_mangrove",6), ("nails",3)),
            O("Cut stone",      45, 700, ("plank_juniper",4), ("marble",4)),
            O("Palace sandstone",65,1400, ("marble",10), ("goldleaf",2)),
            O("Obsidian and gold",85,2600,("marble",12),("goldleaf",6)),
        };

        public static readonly Spot[] Spots = {
            new Spot { id = "fire",   name = "Fireplace",    tile = new Vector2( 11, 103), opts = new[] {
                O("Clay hearth",      3,   40, ("plank_ghaf",2), ("nails",1)),
                O("Stone fireplace",  22, 200, ("plank_mangrove",2), ("marble",1)),
                O("Marble fireplace", 50, 520, ("marble",4)),
                O("Gilded fireplace", 80,1400, ("marble",6), ("goldleaf",2)),
            }},
            new Spot { id = "bed",    name = "Bed",          tile = new Vector2(  5, 104), opts = new[] {
                O("Straw bed",         1,  30, ("plank_ghaf",2)),
                O("Wooden bed",       12,  90, ("plank_ghaf",4), ("nails",1)),
                O("Four-poster bed",  40, 420, ("plank_juniper",4), ("nails",2)),
                O("Royal bed",        75,1300, ("plank_juniper",6), ("goldleaf",2)),
            }},
            new Spot { id = "book",   name = "Bookshelf",    tile = new Vector2(  8, 103), opts = new[] {
                O("Plank shelf",       6,  60, ("plank_ghaf",3), ("nails",1)),
                O("Mangrove shelves", 25, 220, ("plank_mangrove",4), ("nails",1)),
                O("Carved library",   55, 640, ("plank_juniper",5), ("goldleaf",1)),
            }},
            new Spot { id = "trophy", name = "Trophy wall",  tile = new Vector2( 15, 103), opts = new[] {
                O("Trophy board",     15, 120, ("plank_ghaf",4), ("nails",1)),
                O("Gilded trophy wall",60,800, ("plank_juniper",4), ("goldleaf",2)),
            }},
            new Spot { id = "stand",  name = "Armour stand", tile = new Vector2( 18, 104), opts = new[] {
                O("Wooden stand",     18, 160, ("plank_mangrove",3), ("nails",1)),
                O("Gilded stand",     58, 760, ("plank_juniper",3), ("goldleaf",2)),
            }},
            new Spot { id = "table",  name = "Majlis table", tile = new Vector2( 11, 108), opts = new[] {
                O("Low table",         5,  50, ("plank_ghaf",3), ("nails",1)),
                O("Carved table",     28, 260, ("plank_mangrove",4), ("nails",2)),
                O("Marble table",     62, 820, ("marble",4), ("goldleaf",1)),
            }},
            new Spot { id = "seat",   name = "Majlis seating", tile = new Vector2( 8, 108), opts = new[] {
                O("Floor cushions",    2,  20, ("plank_ghaf",1)),
                O("Majlis sofa",      20, 200, ("plank_mangrove",3), ("nails",1)),
                O("Royal majlis",     70,1000, ("plank_juniper",4), ("goldleaf",2)),
            }},
            new Spot { id = "rug",    name = "Rug",          tile = new Vector2( 11, 110), flat = true, opts = new[] {
                O("Woven mat",         4,  30, ("plank_ghaf",1)),
                O("Sadu rug",         24, 180, ("plank_mangrove",2)),
                O("Persian carpet",   52, 520, ("plank_juniper",2), ("goldleaf",1)),
            }},
            new Spot { id = "chest",  name = "Bank chest",   tile = new Vector2( 18, 108), opts = new[] {
                O("Bank chest",       35, 400, ("plank_juniper",3), ("nails",3)),
                O("Golden bank chest",75,1200, ("marble",2), ("goldleaf",3)),
            }},
            new Spot { id = "pool",   name = "Pool of restoration", tile = new Vector2(  6, 111), opts = new[] {
                O("Restoration basin",45, 600, ("marble",4)),
                O("Pool of restoration",72,1500,("marble",8), ("goldleaf",2)),
            }},
            new Spot { id = "portal", name = "Portal frame", tile = new Vector2( 16, 112), opts = new[] {
                O("Teak portal",      50, 700, ("plank_juniper",4), ("marble",2)),
                O("Gilded portal",    80,1700, ("marble",6), ("goldleaf",4)),
            }},
            new Spot { id = "plant",  name = "Garden",        tile = new Vector2(  4, 113), opts = new[] {
                O("Potted ghaf",       1,  15, ("plank_ghaf",1)),
                O("Date palm",        16, 140, ("plank_mangrove",2)),
                O("Fountain",         48, 560, ("marble",5)),
            }},
            new Spot { id = "lamp1",  name = "Lantern",       tile = new Vector2(  4, 107), opts = new[] {
                O("Oil lamp",          3,  25, ("nails",1)),
                O("Brass lantern",    30, 240, ("goldleaf",1)),
            }},
            new Spot { id = "lamp2",  name = "Lantern",       tile = new Vector2( 19, 111), opts = new[] {
                O("Oil lamp",          3,  25, ("nails",1)),
                O("Brass lantern",    30, 240, ("goldleaf",1)),
            }},
        };

        public static bool Owned;
        public static int Floor, Wall;                        // indexes into Floors / Walls
        /// <summary>
        /// Maps each spot id to the index of its built option. A spot that is absent has not been
        /// built.
        /// </summary>
        public static readonly Dictionary<string, int> Built = new Dictionary<string, int>();

        public const int PlotPrice = 25000;
        public const float HalfX = 13f, HalfZ = 10f;
        public static Vector3 Center => Regions.HouseCenter;
        /// <summary>Hero arrives just inside the south double doors, facing north.</summary>
        public static Vector3 Arrival => Center + new Vector3(0, 0, -7.8f);
        /// <summary>
        /// This maps world tiles to house-local offsets centred on tile (11.5, 108.5), with 1.45
        /// units per tile. A larger tile.y moves the point south (negative z). Example: tile (11,
        /// 103) maps to about (-0.73, 0, 7.98).
        /// </summary>
        public static Vector3 Local(Vector2 tile) => new Vector3((tile.x - 11.5f) * 1.45f, 0, (108.5f - tile.y) * 1.45f);

        public static int Level => Skills.Level(SkillId.Construction);
        /// <summary>
        /// Available stock is the carried count plus the banked count, and both Why and Pay rely on
        /// that same sum.
        /// </summary>
        public static int Have(string id) => Skills.Count(id) + Bank.MatCount(id);

        public static string Why(Option o)
        {
            // A null result means allowed. Admin mode skips both the level check and the material
            // check, and Pay charges nothing either.
            if (Admin.Unlocked) return null;
            if (Level < o.level) return "Needs Masonry " + o.level;
            foreach (var m in o.mats)
            {
                if (Have(m.id) < m.n) return "Needs " + m.n + " " + (Skills.Get(m.id)?.name ?? m.id) + " (you have " + Have(m.id) + ")";
            }
            return null;
        }

        static void Pay(Option o)
        {
            if (Admin.Unlocked) return;
            foreach (var m in o.mats)
            {
                // The cap stops the bag count going negative when the bag holds fewer than m.n.
                // Why has already checked that bag plus bank covers m.n, so Pay must run only
                // after Why returns null.
                int fromBag = Mathf.Min(m.n, Skills.Count(m.id));
                Skills.Add(m.id, -fromBag);
                int rest = m.n - fromBag;
                // Bag stock is spent first and only the shortfall is taken from the bank. Example:
                // needing 5 marble with 2 carried and 4 banked leaves 0 carried and 1 banked. A
                // bank entry that drops to zero is removed rather than left at 0.
                if (rest > 0) { Bank.Mats[m.id] = Bank.MatCount(m.id) - rest; if (Bank.Mats[m.id] <= 0) Bank.Mats.Remove(m.id); }
            }
        }

        /// <summary>Builds floor / wall / spot option. Returns null on success or the reason why not.</summary>
        public static string Build(string spot, int opt)
        {
            Option o;
            // The id "floor" or "walls" selects those tables, and any other id is looked up in
            // Spots. An unknown spot id makes Find return null, which throws here. An out-of-range
            // opt throws on any table, so callers must pass valid values.
            if (spot == "floor")      o = Floors[opt];
            else if (spot == "walls") o = Walls[opt];
            else                      o = System.Array.Find(Spots, s => s.id == spot).opts[opt];

            // The check must run before Pay. Pay deducts without verifying, so calling it first
            // would let materials be taken for an option the player cannot build.
            string why = Why(o);
            if (why != null) return why;
            Pay(o);
            // Floor and Wall hold a single current choice, so building replaces the previous tier.
            // Nothing stops a player from picking a lower tier again.
            if (spot == "floor") Floor = opt;
            else if (spot == "walls") Wall = opt;
            else Built[spot] = opt;
            // Options with xp 0, such as the starting floor and walls, grant no Construction
            // experience.
            if (o.xp > 0) Skills.GainXp(SkillId.Construction, o.xp);
            RealmAudio.Play(Sfx.RareDrop, 1, 0.05f);
            RealmHUD.Feed("Built: " + o.name, new Color(1, .84f, .45f), "castle");
            HouseBuilder.Refresh();
            RealmGame.SaveSoon();
            return null;
        }

        public static string BuyPlot(Hero hero)
        {
            // Buying again when the plot is already owned succeeds without charging.
            if (Owned) return null;
            if (!Admin.Unlocked)
            {
                if (hero.gold < PlotPrice) return "You need " + PlotPrice.ToString("N0") + " gold.";
                hero.gold -= PlotPrice;
            }
            Owned = true;
            RealmAudio.Play(Sfx.RareDrop, 1, 0.05f);
            RealmHUD.Banner("Your house", "The keys are yours. Step through the My House portal.", new Color(1, .84f, .45f));
            RealmGame.SaveSoon();
            return null;
        }

        public static void GoHome(Hero hero)
        {
            if (hero == null) return;
            if (!Owned && !Admin.Unlocked) { RealmGame.Toast("Buy a plot from Mariam the Estate Agent first."); return; }
            // Admin players can enter without buying, and this line also marks the plot as owned
            // for them, so the ownership is saved later.
            Owned = true;
            HouseBuilder.Refresh();
            RealmGame.Instance.StartCoroutine(Waystone.TravelTo(hero, Arrival, "Your house", "Build it up into a palace", "house"));
        }

        /// <summary>Cuts every carried log into planks for a fee per log.</summary>
        public static string Saw(Hero hero)
        {
            // The first loop only totals the logs so the fee can be checked before anything
            // changes. Example: 3 ghaf and 2 juniper logs give 5 logs and a fee of 100 gold.
            int logs = 0; foreach (var (log, _) in new[] { ("ghaf", "plank_ghaf"), ("mangrove", "plank_mangrove"), ("juniper", "plank_juniper") }) logs += Skills.Count(log);
            if (logs == 0) return "Bring me ghaf, mangrove or juniper logs.";
            int fee = logs * 20;
            if (!Admin.Unlocked && hero.gold < fee) return "" + fee.ToString("N0") + " gold to cut " + logs + " logs.";
            if (!Admin.Unlocked) hero.gold -= fee;
            // Each log type is converted one for one into its matching plank, and the whole
            // carried stack is converted at once.
            foreach (var (log, plank) in new[] { ("ghaf", "plank_ghaf"), ("mangrove", "plank_mangrove"), ("juniper", "plank_juniper") })
            { int n = Skills.Count(log); if (n > 0) { Skills.Add(log, -n); Skills.Add(plank, n); } }
            RealmAudio.Play(Sfx.Coin, 1, .05f);
            RealmHUD.Feed("+" + logs + " planks", new Color(.8f, .62f, .4f), "log");
            RealmGame.SaveSoon();
            return null;
        }

        public static string BuySupply(Hero hero, string id, int price)
        {
            // The price comes from the caller, and exactly one unit of the item is added per
            // purchase.
            if (!Admin.Unlocked) { if (hero.gold < price) return "You need " + price.ToString("N0") + " gold."; hero.gold -= price; }
            Skills.Add(id, 1);
            RealmAudio.Play(Sfx.Coin, 1, .05f);
            RealmGame.SaveSoon();
            return null;
        }

        // ---------------- save ----------------
        public static void Load(SaveData s)
        {
            Owned = s != null && s.houseOwned;
            // Clamping keeps Floor and Wall valid indexes into the tables even when a save holds a
            // value past their end. A null save resets everything to index 0 and unowned.
            Floor = s != null ? Mathf.Clamp(s.houseFloor, 0, Floors.Length - 1) : 0;
            Wall  = s != null ? Mathf.Clamp(s.houseWalls, 0, Walls.Length - 1) : 0;
            // Built is cleared first so spots from a previous session do not survive a load.
            Built.Clear();
            if (s?.houseSpots != null)
                foreach (var kv in s.houseSpots)
                {
                    var p = kv.Split(':');
                    var sp = System.Array.Find(Spots, x => x.id == p[0]);
                    // An entry is kept only when its spot id still exists, it splits into exactly
                    // two parts, and its index falls within that spot's options. Anything else is
                    // dropped silently, so a renamed spot or a shortened option list cannot cause
                    // an out-of-range lookup in Prompt or Build.
                    if (sp != null && p.Length == 2 && int.TryParse(p[1], out int i) && i >= 0 && i < sp.opts.Length) Built[sp.id] = i;
                }
            HouseBuilder.Refresh();
        }
        public static void Store(SaveData s)
        {
            s.houseOwned = Owned; s.houseFloor = Floor; s.houseWalls = Wall;
            // Spots are written as "id:index" strings, which is the format Load parses back.
            s.houseSpots = new List<string>();
            foreach (var kv in Built) s.houseSpots.Add(kv.Key + ":" + kv.Value);
        }
    }

    /// <summary>A place in the house with a choice of upgrades.</summary>
    public class HouseSpot : MonoBehaviour, IInteractable
    {
        public House.Spot spot;
        /// <summary>
        /// Only spots present in Built show the chosen option's name. An unbuilt spot offers to
        /// build, and Load guarantees the stored index is in range.
        /// </summary>
        public string Prompt => House.Built.TryGetValue(spot.id, out int i) ? spot.opts[i].name ?? "" : "Build: " + spot.name;
        public Vector3 Position => transform.position;
        public void Interact() => RealmHUD.OpenHouseSpot(this);
        void OnEnable() => Interactables.All.Add(this);
        void OnDisable() => Interactables.All.Remove(this);
    }

    /// <summary>The notice board: floors, walls and supplies all behind one interaction.</summary>
    public class HouseLedger : MonoBehaviour, IInteractable
    {
        public string Prompt => "House ledger  ·  floors, walls, guide";
        public Vector3 Position => transform.position;
        public void Interact() => RealmHUD.OpenHouseLedger(this);
        void OnEnable() => Interactables.All.Add(this);
        void OnDisable() => Interactables.All.Remove(this);
    }

    /// <summary>My House, at the back of the garden.</summary>
    public class HousePortal : MonoBehaviour, IInteractable
    {
        public string Prompt => House.Owned ? "Go home  ·  My House" : "My House  ·  buy a plot from Mariam first";
        public Vector3 Position => transform.position;
        public void Interact() => House.GoHome(Hero.Instance);
        void OnEnable() => Interactables.All.Add(this);
        void OnDisable() => Interactables.All.Remove(this);
    }
}

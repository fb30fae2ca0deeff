/*
 * Holds the HUD's shared static state and lookup tables, and a set of small drawing helpers. The
 * state covers chat, report, sign-in, trade, market, window, tab and feed fields, and the tables
 * give gathering spots, atlas regions and map legend order. Each helper takes a layout struct by
 * ref as a running cursor: GridButton advances a cell count, while EndGrid, GridHeading and
 * SwatchRow move y down. A sequence of calls therefore lays out top to bottom, and the caller must
 * keep using the same struct instance. Map and minimap helpers turn world positions into panel
 * pixels. On the flat map, MapDot also records the hovered dot in the struct.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// All game UI.
    /// </summary>
    public partial class RealmHUD : MonoBehaviour
    {
        /// <summary>Admin tools in service of one player. Empty name = everyone.</summary>
        static string adminKeyInput = "", adminNotice = "", adminTarget = "", adminAmount = "10000";

        /// <summary>The chat window, and what is typed in it.</summary>
        internal static bool chatOpen = true;

        static string chatText = "";
        static string whisperTo = "";
        static int chatSeen = -1;

        /// <summary>The report window, and what is written.</summary>
        static string reportText = "";

        static string tkSubject = "", tkText = "", tkReply = "";
        static int tkOpen = -1;

        /// <summary>Skills, the guide's chapters in order.</summary>
        static readonly SkillId[] GuideSkills = {
            SkillId.Fishing, SkillId.PearlDiving, SkillId.Harvesting, SkillId.Mining,
            SkillId.Woodcutting, SkillId.Smithing, SkillId.Cooking };

        /// <summary>Where on the map each fish, pearl, date, ore and wood can be found.</summary>
        static readonly Dictionary<string, string> Where = new Dictionary<string, string> {
            // fish of the Corniche and the pier
            { "hamour", "Corniche beach and pier" },    { "safi", "Corniche beach and pier" },
            { "kanaad", "Corniche pier" },        { "sherry", "the end of the Corniche pier" },
            // fish of Al Bateen
            { "shaari", "Al Bateen waterfront" }, { "jesh", "Al Bateen waterfront" },
            { "sultanibrahim", "Al Bateen waterfront" },
            { "yemah", "Al Bateen waterfront (north)" },
            { "barracuda", "Al Bateen jetties" },
            { "sailfish", "Al Bateen jetty ends" }, { "abyssgrouper", "Al Bateen jetty ends" },
            // pearls
            { "seedpearl", "Corniche pearl beds" }, { "gulfpearl", "Corniche pearl beds" },
            { "danapearl", "the Corniche pier's far beds" },   { "rosepearl", "Al Bateen outer beds" },
            { "blackpearl", "Al Bateen outer beds" },    { "moonpearl", "Al Bateen outer beds" },
            { "royaldana", "Al Bateen deep beds" }, { "abysspearl", "Al Bateen deep beds" },
            // dates
            { "khalas", "Al Ain oasis and the Corniche palms" }, { "lulu", "Al Ain oasis" },
            { "khenaizi", "Al Ain oasis" },        { "sukkari", "Al Raha Gardens groves" },
            { "barhi", "Al Raha Gardens groves" },      { "medjool", "Al Raha Gardens and the Al Ain majlis grove" },
            { "fard", "the Al Ain majlis grove" },         { "nabtatsaif", "the Al Ain majlis grove" },
            { "goldendates", "the Al Ain majlis grove (far row)" },
            // ore
            { "copper", "Al Ain quarry" },               { "iron", "Al Ain quarry" },
            { "goldore", "Jebel Hafeet, Al Ain" },             { "cobalt", "Jebel Hafeet, Al Ain" },
            { "chromite", "the west quarry, Al Ain (by the majlis)" }, { "turquoise", "the west quarry, Al Ain" },
            { "meteorite", "the west quarry, Al Ain" }, { "starsteelore", "the west quarry, Al Ain (the far rocks)" },
            // wood
            { "ghaf", "Al Ain and the Dunes" },          { "mangrove", "the Corniche mangroves" },
            { "juniper", "Jebel Hafeet slopes" },       { "sidrwood", "Mushrif Central Park" },
            { "samr", "Mushrif Central Park" }, { "frankincense", "Mushrif Central Park (deep)" },
            { "ancientghaf", "Mushrif Central Park (the edge)" }
        };

        internal static float introStart = -1f;
        /// <summary>Sign-in and new-account fields.</summary>
        static string inPass = "", upUser = "", upEmail = "", upPass = "", upConfirm = "";
        static bool upBring = true;

        static string forgotNote = "";

        /// <summary>
        /// Where each region sits on the atlas. Rects are fractions of the parchment,
        /// left to right and top to bottom.
        /// </summary>
        static readonly AtlasRegion[] Atlas = {
            new AtlasRegion { name = "Marina & Corniche", sub = "Coast  ·  Lv 8-10", waystone = "corniche",
                icon = "tropical-fish",
                pos = new Vector2(0.200f, 0.200f), size = new Vector2(0.30f, 0.20f),
                color = new Color(0.35f, 0.75f, 0.95f), inside = Regions.InCorniche },
            new AtlasRegion { name = "South Gate Tunnels", sub = "Dungeon  ·  Lv 10-12  ·  via the South Gate",
                waystone = null, icon ="padlock",
                pos = new Vector2(0.240f, 0.470f), size = new Vector2(0.28f, 0.17f),
                color = new Color(0.45f, 0.95f, 0.80f), inside = Regions.InTunnels },
            new AtlasRegion { name = "Castle of KLD", sub = "Home  ·  market, bank, exchange, quests",
                waystone = "castle", icon = "castle",
                pos = new Vector2(0.530f, 0.300f), size = new Vector2(0.24f, 0.24f),
                color = new Color(1f, 0.82f, 0.45f), inside = Regions.InCastle },
            new AtlasRegion { name = "KLD & the Dunes", sub = "Lv 1-10  ·  Wadi, Bone Quarry, Serpent Pit",
                waystone = "galnotec", icon = "treasure-map",
                pos = new Vector2(0.550f, 0.740f), size = new Vector2(0.42f, 0.36f),
                color = new Color(0.95f, 0.75f, 0.45f), inside = Regions.InDesert },
            new AtlasRegion { name = "Al Ain", sub = "Skill city  ·  the majlis, 1-99 guide, Hafeet heights",
                waystone = "alain", icon ="anvil",
                pos = new Vector2(0.860f, 0.740f), size = new Vector2(0.24f, 0.24f),
                color = new Color(0.85f, 0.60f, 0.40f), inside = Regions.InAlAin },
            new AtlasRegion { name = "Hollow Cave", sub = "Lv 15+  ·  the Hollow King",
                waystone = null, icon = "crown",
                pos = new Vector2(0.170f, 0.800f), size = new Vector2(0.24f, 0.15f),
                color = new Color(1f, 0.7f, 0.35f), inside = Regions.InHollowCave },
            new AtlasRegion { name = "Class dungeons", sub = "Combat 70  ·  via the Castle's Dungeon Gate",
                waystone = null, icon = "crossed-swords",
                pos = new Vector2(0.170f, 0.645f), size = new Vector2(0.24f, 0.120f),
                color = new Color(0.7f, 0.5f, 1f), inside = Regions.InClassDungeons },
            // The frontier chain, the low end first.
            new AtlasRegion { name = "Wadi road", sub = "Combat 25-40  ·  Khalid",
                waystone = "wadi", icon = "eagle-emblem",
                pos = new Vector2(0.54f, 0.085f), size = new Vector2(0.120f, 0.120f),
                color = new Color(0.95f, 0.6f, 0.3f), inside = p => Frontier.At(p)?.id == "wadi" },
            new AtlasRegion { name = "Hajar", sub = "Combat 35-55  ·  Noura",
                waystone = "hajar", icon = "eagle-emblem",
                pos = new Vector2(0.67f, 0.085f), size = new Vector2(0.120f, 0.120f),
                color = new Color(0.6f, 0.62f, 0.66f), inside = p => Frontier.At(p)?.id == "hajar" },
            new AtlasRegion { name = "Jebel Jais", sub = "Combat 40-60  ·  Salma",
                waystone = "jais", icon = "eagle-emblem",
                pos = new Vector2(0.80f, 0.085f), size = new Vector2(0.120f, 0.120f),
                color = new Color(0.7f, 0.88f, 1f), inside = p => Frontier.At(p)?.id == "jais" },
            new AtlasRegion { name = "Empty Quarter", sub = "Combat 55-80  ·  Hamad",
                waystone = "empty", icon = "eagle-emblem",
                pos = new Vector2(0.93f, 0.085f), size = new Vector2(0.120f, 0.120f),
                color = new Color(1f, 0.6f, 0.28f), inside = p => Frontier.At(p)?.id == "empty" },
            new AtlasRegion { name = "Tourist Club", sub = "Haunted  ·  combat 50-80  ·  The Last Dance",
                waystone = "touristclub", icon = "scroll-unfurled",
                pos = new Vector2(0.84f, 0.565f), size = new Vector2(0.22f, 0.10f),
                color = new Color(0.55f, 0.9f, 1f), inside = Regions.InTouristClub },
            new AtlasRegion { name = "Family Park", sub = "Slayer grounds  ·  the Maze  ·  Lv 2-9",
                waystone = "park", icon = "eagle-emblem",
                pos = new Vector2(0.84f, 0.340f), size = new Vector2(0.26f, 0.26f),
                color = new Color(0.55f, 0.9f, 0.45f), inside = Regions.InPark },
            // The districts, west to east.
            new AtlasRegion { name = "Airport Road", sub = "Departures  ·  Duty Free",
                waystone = "airport", icon = "treasure-map",
                pos = new Vector2(0.090f, 0.955f), size = new Vector2(0.15f, 0.07f),
                color = new Color(0.9f, 0.82f, 0.62f), inside = p => DistrictBuilder.At(p)?.id == "airport" },
            new AtlasRegion { name = "Al Bateen", sub = "Angling and pearls 30-99",
                waystone = "bateen", icon = "treasure-map",
                pos = new Vector2(0.250f, 0.955f), size = new Vector2(0.15f, 0.07f),
                color = new Color(0.9f, 0.82f, 0.62f), inside = p => DistrictBuilder.At(p)?.id == "bateen" },
            new AtlasRegion { name = "Al Manaseer", sub = "Trading quarter  ·  bank",
                waystone = "manaseer", icon = "treasure-map",
                pos = new Vector2(0.410f, 0.955f), size = new Vector2(0.15f, 0.07f),
                color = new Color(0.9f, 0.82f, 0.62f), inside = p => DistrictBuilder.At(p)?.id == "manaseer" },
            new AtlasRegion { name = "Mushrif", sub = "Central Park  ·  Timbering 50-99",
                waystone = "mushrif", icon = "treasure-map",
                pos = new Vector2(0.570f, 0.955f), size = new Vector2(0.15f, 0.07f),
                color = new Color(0.9f, 0.82f, 0.62f), inside = p => DistrictBuilder.At(p)?.id == "mushrif" },
            new AtlasRegion { name = "Al Raha Gardens", sub = "Date groves  ·  Harvesting",
                waystone = "raha", icon = "treasure-map",
                pos = new Vector2(0.730f, 0.955f), size = new Vector2(0.15f, 0.07f),
                color = new Color(0.9f, 0.82f, 0.62f), inside = p => DistrictBuilder.At(p)?.id == "raha" },
            new AtlasRegion { name = "Shakhbout City", sub = "Camel race track",
                waystone = "shakhbout", icon = "treasure-map",
                pos = new Vector2(0.890f, 0.955f), size = new Vector2(0.15f, 0.07f),
                color = new Color(0.9f, 0.82f, 0.62f), inside = p => DistrictBuilder.At(p)?.id == "shakhbout" }
        };

        // -1 = not loaded yet.
        static int mapHidden = -1;

        /// <summary>The map's layers, in the order the legend lists them.</summary>
        static readonly (RealmHUD.MapLayer layer, string name)[] MapLegend =
        {
            (MapLayer.You, "You"), (MapLayer.Friends, "Party and friends"),
            (MapLayer.Players, "Other players"), (MapLayer.Monsters, "Monsters"),
            (MapLayer.Bosses, "Bosses"), (MapLayer.Quests, "Quest givers"),
            (MapLayer.Services, "Shops and services"), (MapLayer.Waystones, "Waystones"),
            (MapLayer.Gathering, "Gathering and crafting"), (MapLayer.Drops, "Loot on the ground"),
            (MapLayer.Landmarks, "Place names")
        };

        static readonly Dictionary<string, RegionFacts> facts = new Dictionary<string, RegionFacts>();
        static readonly List<Item> tradeOffered = new List<Item>();
        static string tradeGoldText = "0";
        static bool boardOpen = true;
        static string riddleGuess = "";
        static int seasonPage = -1;
        static HeroClass guideFor = (HeroClass)(-1);
        static string marketSearch = "";
        static readonly string[] MarketFilters = {
            "All", "Owned", "Fish & sea", "Ore & bars", "Wood & crops", "Cooked" };
        internal static int bindingSlot = -1;
        internal static bool showPerf = true;
        static float fpsSmooth = 60f;
        static float fpsMin = 999f;
        /// <summary>
        /// Each buff entry is an icon name, a display name, its time already formatted as text, a
        /// tooltip and a colour.
        /// </summary>
        static readonly List<(string icon, string name, string time, string tip, Color c)> buffs = new List<(string, string, string, string, Color)>();
        static int slayerGroup = 1;
        /// <summary>
        /// Pairs of a destination name and its one-line description; there is one entry.
        /// </summary>
        static readonly (string, string)[] SoonDestinations = {
            ("Liwa", "The next skill city: the great dunes and date farms") };
        static readonly List<IInteractable> tagOrder = new List<IInteractable>();
        static readonly List<Rect> tagRects = new List<Rect>();
        /// <summary>
        /// Per-window drag offset and wound-down state, keyed by a string.
        /// </summary>
        static readonly Dictionary<string, WinState> wins = new Dictionary<string, WinState>();
        static readonly List<(string, string)> tabs = new List<(string, string)>();
        static readonly List<(string, string)> nextTabs = new List<(string, string)>();
        static readonly Dictionary<string, string> tabTitles = new Dictionary<string, string>();
        static readonly List<FeedItem> feed = new List<FeedItem>();
        static float bannerTime = -100f;
        /// <summary>
        /// Four role lines, each in the form of the range, a separator, then a short description.
        /// </summary>
        static readonly string[] Roles = {
            "Melee  ·  Defender who heals as he strikes", "Melee  ·  Swift assassin of the shadows",
            "Ranged  ·  Archer and falconer", "Ranged  ·  Spellcaster and healer" };
        static int heroSlot = -1;
        static string newName = "";
        static float fadeLen = 1f;
        /// <summary>
        /// Seven settings tab labels, with Admin last.
        /// </summary>
        static readonly string[] Tabs = {
            "Graphics", "Display & colour", "Audio", "Interface", "Accessibility", "Gameplay", "Admin" };

        /// <summary>
        /// Lays buttons out row-major from the running count b.k. The column is k % perRow and the
        /// row is k / perRow, and each cell is bw by bh with gap between cells. For example, with
        /// perRow 3 and k 4 the button lands in column 1, row 1, at (x + bw + gap, y + bh + gap).
        /// </summary>
        bool GridButton(string label, ref RealmHUD.ButtonGrid b)
        {
            var r = new Rect(b.x + ((b.k % b.perRow) * (b.bw + b.gap)),
                b.y + ((b.k / b.perRow) * (b.bh + b.gap)), b.bw, b.bh);
            // Incrementing k moves the next call to the next cell. b.y is left alone until
            // EndGrid, so every button in one grid is placed from the same top.
            b.k++;
            // Returns the button's click result for this frame, so the caller acts on it inline.
            return UIKit.GhostButton(r, label);
        }

        void EndGrid(float extra, ref RealmHUD.ButtonGrid b)
        {
            // Rounds the cell count up to whole rows with (k + perRow - 1) / perRow. For example,
            // k 4 and perRow 3 gives 6 / 3 = 2 rows, so y moves down 2 * (bh + gap) plus extra *
            // s. With k 0 only the extra is added. perRow must not be zero, or the integer
            // division throws.
            b.y += (((b.k + b.perRow - 1) / b.perRow) * (b.bh + b.gap)) + (extra * s);
            // Resetting k makes the next grid start at column 0, row 0 below the one just closed.
            b.k = 0;
        }

        void GridHeading(string t, ref RealmHUD.ButtonGrid b)
        {
            // The heading spans the full content width cw and does not touch k. Call it after
            // EndGrid and before the next grid's first GridButton, or the buttons would be placed
            // against the old top.
            L.Label(new Rect(b.x, b.y, b.cw, 18 * s), UIKit.Caps(t), St(10.5f, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            b.y += TagRange * s;
        }

        void Section(float x, ref float y, float w, string title)
        {
            // GridHeading for the admin pages, which keep their own x, y and width.
            var b = new ButtonGrid { x = x, y = y, cw = w };
            // Only x, y and cw are set, and GridHeading reads nothing else.
            GridHeading(title, ref b);
            // ButtonGrid is a struct held locally here, so the advanced y has to be copied back.
            // Without this, the caller's y would stay put and the next line would overlap the
            // heading.
            y = b.y;
        }

        Vector2 MapPoint(Vector3 p, ref RealmHUD.MapPanel c)
        {
            // World x goes right and world z goes up on screen. z is negated because GUI y grows
            // downward, and height (y) is dropped. For example, with scale 2, a point 10 units
            // north of c.c lands 20 pixels above the panel centre.
            return c.panel.center + (new Vector2(p.x - c.c.x, -(p.z - c.c.z)) * c.scale);
        }

        void MapDot(Vector3 p, Color col, float size, string name, bool ring, ref RealmHUD.MapPanel b)
        {
            var at = MapPoint(p, ref b);
            // Dots whose point falls outside the land rect are neither drawn nor hoverable.
            if (!b.land.Contains(at)) return;
            var d = size * s;
            // A dark disc 3 * s wider than the dot (1.5 * s on each side) is drawn first, so the
            // coloured dot reads against any map colour.
            UIKit.Circle(new Rect(at.x - (d / 2) - (1.5f * s), at.y - (d / 2) - (1.5f * s), d + (3 * s), d + (3 * s)), UIKit.A(UIKit.Bg0, 0.85f));
            UIKit.Circle(new Rect(at.x - (d / 2), at.y - (d / 2), d, d), col);
            // The optional ring has twice the dot's diameter and is centred on the same point.
            if (ring) UIKit.Ring(new Rect(at.x - d, at.y - d, d * 2, d * 2), col);
            var dist = (b.mouse - at).magnitude;
            // Keeps only the named dot nearest the mouse. The caller must set tipDist to the
            // largest hover distance before drawing, and each closer dot lowers it. Unnamed dots
            // never take the tip.
            if (name != null && dist < b.tipDist)
            {
                b.tipDist = dist;
                b.tip = name;
                b.tipAt = at;
            }
        }

        void StatColumn(int i, string title, (string name, string a, string b)[] rows, ref RealmHUD.StatsPage c)
        {
            // Columns sit side by side with 20 * s between them, after a 30 * s left margin. For
            // example, with i 2, colW 200 and s 1, x is r.x + 30 + 2 * 220 = r.x + 470.
            var x = c.r.x + (30 * s) + (i * (c.colW + (20 * s)));
            var y = c.top;
            L.Label(new Rect(x, y, c.colW, 18 * s), UIKit.Caps(title), St(11, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            // This caption shares the title's rect but is right-anchored, so both appear on one
            // line over the two value kinds.
            L.Label(new Rect(x, y, c.colW, 18 * s), "all time  ·  session", St(9.5f, UIKit.Text3, TextAnchor.MiddleRight));
            y += 24 * s;
            foreach (var (name, a, b) in rows)
            {
                L.Label(new Rect(x, y, c.colW, 24 * s), name, St(12.5f, UIKit.Text2, TextAnchor.MiddleLeft));
                // With a second value, a rich-text string shows "a · b", with b and the dot in the
                // dimmer Text3 colour. When b is null, only a is shown.
                L.Label(new Rect(x, y, c.colW, 24 * s), b != null
            ? a + "  <color=#" + UIKit.Hex(UIKit.Text3) + ">·  " + b + "</color>" : a, St(12.5f, UIKit.Text, TextAnchor.MiddleRight, UIKit.Face.Bold));
                UIKit.HLine(x, y + (25 * s), c.colW, UIKit.Line);
                // y is local, so the column's height is not returned. Every column starts at
                // c.top, and the caller must leave room below for the rows.
                y += 30 * s;
            }
        }

        int SwatchRow(string label, Color[] cols, int cur, ref RealmHUD.SwatchCursor b)
        {
            L.Label(new Rect(b.x, b.y, b.w, 18 * s), UIKit.Caps(label), St(11, Gold, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            for (var i = 0; i < cols.Length; i++)
            {
                // Swatches are 30 * s circles spaced 40 * s apart in a row under the label.
                var r = new Rect(b.x + (i * 40 * s), b.y + (20 * s), 30 * s, 30 * s);
                UIKit.Circle(r, cols[i]);
                // The ring marks the current choice in GoldHi and the rest in Line2. It is drawn
                // before the click is handled, so a click shows as selected on the next frame.
                UIKit.Ring(new Rect(r.x - (3 * s), r.y - (3 * s), r.width + (6 * s), r.height + (6 * s)),
                    i == cur ? GoldHi : UIKit.Line2);
                // An invisible button over each circle turns a click into the new index. If two
                // register in one pass, the later index wins.
                if (GUI.Button(r, GUIContent.none, GUIStyle.none)) cur = i;
            }
            b.y += 54 * s;
            // Returns cur, changed only on a click, so the caller must store the result back into
            // its setting.
            return cur;
        }

        Vector2 MinimapPoint(Vector3 world, out bool inside, ref RealmHUD.MinimapFrame c)
        {
            // Rotates the offset from c.heroPos into the minimap's frame and drops height, so only the
            // ground plane counts.
            var local = c.rot * (world - c.heroPos);
            local.y = 0f;
            // range world units map to radius pixels, and z is negated because GUI y grows
            // downward. For example, with range 50 and radius 100, a point 25 units ahead after
            // rotation lands 50 pixels above the centre.
            var at = new Vector2(local.x, -local.z) / c.range * c.radius;
            inside = at.magnitude <= c.radius;
            // Points beyond the disc are pinned in the same direction to 2 * s inside the rim,
            // with inside false. This keeps off-range things shown as edge markers rather than
            // dropped.
            if (!inside) at = at.normalized * (c.radius - (2 * s));
            return c.center + at;
        }

        void MinimapTag(Vector3 p, string name, Color c, ref RealmHUD.MinimapFrame b)
        {
            var at = MinimapPoint(p, out var inside, ref b);
            UIKit.Diamond(new Rect(at.x - (6 * s), at.y - (6 * s), 12 * s, 12 * s), c);
            // The vector runs from the marker toward the disc's centre. The label is pushed 18 * s
            // that way, which keeps labels of rim-pinned markers inside the disc.
            var outward = b.center - at;
            // Within one pixel of the centre the direction would be unstable, so Vector2.up is
            // used. In GUI coordinates that puts the label below the marker.
            var lean = outward.sqrMagnitude > 1f ? outward.normalized : Vector2.up;
            var pos = at + (lean * 18 * s);
            UIKit.Shadowed(new Rect(pos.x - (60 * s), pos.y - (8 * s), 120 * s, 16 * s), name, St(10, c, TextAnchor.MiddleCenter, UIKit.Face.Bold), true);
        }

        internal static string Diff(float a, float b, float k = 1f)
        {
            // k scales the difference before rounding. For example, a 12, b 10 and k 1 give +2,
            // shown in the Ok colour.
            var delta = (a - b) * k;
            // Differences under half a unit would round to 0 under N0, so they return an empty
            // string instead of a coloured +0 or -0.
            if (Mathf.Abs(delta) < 0.5f) return "";
            // The leading spaces let the result be appended straight after a value. The negative
            // branch prints "-" and the negated delta, so the sign is not doubled. N0 rounds to
            // whole units with group separators, so 1234.6 shows as +1,235 in an English culture.
            return delta > 0 ? $"   <color=#{UIKit.Hex(UIKit.Ok)}>+{delta:N0}</color>" : $"   <color=#{UIKit.Hex(UIKit.Danger)}>-{-delta:N0}</color>";
        }



        // --- atlas --------------------------------------------------------

        class AtlasRegion
        {
            public string name;
            public string sub; // the fact under the name: its level and what is fought or done
            /// <summary>
            /// Null for the South Gate Tunnels, Hollow Cave and Class dungeons entries in Atlas.
            /// </summary>
            public string waystone;
            public string icon; // icon name
            /// <summary>
            /// pos and size together give the region's rect on the parchment.
            /// </summary>
            public Vector2 pos, size; // fractions of the parchment
            public Color color;
            /// <summary>
            /// Tests a world position. Atlas fills it either with a Regions method or with a lambda
            /// comparing the id from Frontier.At or DistrictBuilder.At. There, ?. makes a null
            /// result compare false.
            /// </summary>
            public System.Func<Vector3, bool> inside;
        }

        /// <summary>Everything a region contains, counted.</summary>
        class RegionFacts
        {
            /// <summary>
            /// Counts per region, held in facts by a string key.
            /// </summary>
            public int monsters, bosses, gather, people, stones;
            public float at = -99f;
        }

        /// <summary>Where a docked window has been dragged to, and how far it has been wound down.</summary>
        class WinState
        {
            /// <summary>
            /// How far the docked window has been dragged.
            /// </summary>
            public Vector2 offset;
            public bool min;
            /// <summary>
            /// The wound-down amount, starting at 1.
            /// </summary>
            public float k = 1;
        }

        /// <summary>One line of the feed.</summary>
        class FeedItem
        {
            public string text, icon;
            public Color color;
            /// <summary>
            /// The time stored with this feed line.
            /// </summary>
            public float time;
        }

        /// <summary>A button grid's layout and its running cell count k (GridButton, EndGrid, GridHeading).</summary>
        struct ButtonGrid { public float x, y, cw, bw, bh, gap; public int k, perRow; }

        /// <summary>A map panel: the world point c at its centre, pixels per unit, and the hovered dot (MapPoint, MapDot).</summary>
        struct MapPanel { public Rect panel, land; public Vector3 c; public float scale, tipDist; public Vector2 mouse, tipAt; public string tip; }

        /// <summary>A stats page: its rect, column width and the top of the columns (StatColumn).</summary>
        struct StatsPage { public Rect r; public float colW, top; }

        /// <summary>Where the next swatch row goes (SwatchRow).</summary>
        struct SwatchCursor { public float x, y, w; }

        /// <summary>The minimap: its turn, the hero's position, the world range shown and the disc in pixels (MinimapPoint, MinimapTag).</summary>
        struct MinimapFrame { public Quaternion rot; public Vector3 heroPos; public float range, radius; public Vector2 center; }

    }
}

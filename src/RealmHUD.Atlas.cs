/*
 * Draws two HUD map panels and keeps a saved set of hidden map layers. DrawAtlas places every
 * Atlas region in fractions of the panel, links some of them with dotted roads, shows a cached
 * aerial from RegionView and MapSnapshots, marks the region the hero stands in, and turns a click
 * on a region that has a waystone into travel, gated by CanMapTravel. DrawRegionMap picks the
 * hero's district through a chain of position tests, fits that district into the panel, and draws
 * dots for drops, enemies, interactables and other players, then landmarks, the tracked target,
 * the hero and the hover tooltip. mapHidden is shared by MapShows and MapToggle: it is read from
 * PlayerPrefs on the first call and written back on each toggle, except in test runs.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Realm {
    public partial class RealmHUD : MonoBehaviour {
        // The Region Atlas (yours): the realm's big places, laid out as a panel of its own on the HUD.
        void DrawAtlas(Hero hero, Rect panel) {
            // Turns a position given as fractions of the panel into pixels: n = (0.5, 0.25) on a
            // panel at (100, 50) sized 400×200 gives (300, 100).
            Vector2 P(Vector2 n) { return new Vector2(panel.x + n.x * panel.width, panel.y + n.y * panel.height); }
            // Takes indices into Atlas, so the hard-coded calls below break or move if the Atlas
            // order changes.
            void Road(int a, int b) {
                Vector2 c = P(Atlas[a].pos), t = P(Atlas[b].pos);
                // The loop is inclusive, so 18 steps make 19 dots, one on each end region's
                // centre.
                const int k = 18;                                  // a road is a dotted line, not a slab
                for (int i = 0; i <= k; i++) {
                    Vector2 q = Vector2.Lerp(c, t, i / (float)k);
                    // Each dot is a 4×4 square (times s) centred on the interpolated point.
                    UIKit.Circle(new Rect(q.x - 2 * s, q.y - 2 * s, 4 * s, 4 * s), UIKit.A(GoldHi, 0.45f));
                }
            }
            // IMGUI calls this several times per frame; clearing only on Layout lets the loop
            // below rebuild mapHover, and the value survives the later events of the same frame.
            if (Event.current.type == EventType.Layout) mapHover = null;   // nothing hovered yet this frame

            // The sand-tinted panel background goes first, so everything else draws over it.
            UIKit.Pill(panel, new Color(0.86f, 0.76f, 0.58f, 0.18f), UIKit.Line2);
            // A water block over the top-left 46% × 16% of the panel, labelled as the Gulf.
            Rect lg = new Rect(panel.x + 4 * s, panel.y + 4 * s, panel.width * 0.46f, panel.height * 0.16f);
            UIKit.Rounded(lg, new Color(0.25f, 0.55f, 0.75f, 0.35f));
            L.Label(new Rect(lg.x + 14 * s, lg.y + 6 * s, lg.width, 18 * s), "The Gulf", St(12, new Color(0.6f, 0.85f, 1f), TextAnchor.MiddleLeft, UIKit.Face.DisplayBold));
            // Roads are drawn before the region boxes, so the boxes cover the dots near each
            // centre.
            Road(2, 3); Road(2, 0); Road(2, 4); Road(0, 1);

            foreach (var r in Atlas) {
                Vector2 c = P(r.pos);
                // The box is centred on the region's point, with its size also given in panel
                // fractions: size (0.2, 0.1) on a 400×200 panel gives an 80×20 box.
                Rect box = new Rect(c.x - r.size.x * panel.width / 2, c.y - r.size.y * panel.height / 2, r.size.x * panel.width, r.size.y * panel.height);
                // The test runs on the hero's world position; each region that reports the hero
                // inside gets the brighter fill and the "You are here" marker.
                bool hit = r.inside(hero.transform.position);
                // When boxes overlap, the last region in Atlas that holds the mouse becomes
                // mapHover.
                if (box.Contains(Event.current.mousePosition)) mapHover = r;
                UIKit.Rounded(box, UIKit.A(r.color, hit ? 0.3f : 0.16f));
                // The region, in miniature — cached aerial, so the pictures are real and the hunting stays off the frame.
                var view = RegionView(r.name);
                // RegionView returns a zero span for names it doesn't know, which skips the
                // snapshot lookup here; the "atlas-" prefix keeps these cache keys apart from the
                // region map's "region-" keys.
                Texture pic = view.span.x > 0 ? MapSnapshots.Get("atlas-" + r.name, view.center, view.span, photo: false) : null;
                // The black wash over the picture is lighter (0.25) on the hero's region than on
                // the others (0.42), so the current place stands out.
                if (pic != null) { GUI.DrawTexture(new Rect(box.x + 2 * s, box.y + 2 * s, box.width - 4 * s, box.height - 4 * s), pic, ScaleMode.ScaleAndCrop); UIKit.Fill(new Rect(box.x + 2 * s, box.y + 2 * s, box.width - 4 * s, box.height - 4 * s), new Color(0f, 0f, 0f, hit ? 0.25f : 0.42f)); }
                UIKit.Outline(box, UIKit.A(r.color, hit ? 1f : 0.7f));
                // The 40-unit icon disc sits 12 units below the top of the box, and the name and
                // subtitle stack under it.
                Rect ic = new Rect(c.x - 20 * s, box.y + 12 * s, 40 * s, 40 * s);
                UIKit.Circle(ic, UIKit.Bg0); UIKit.Ring(ic, r.color);
                UIKit.DrawIcon(new Rect(ic.x + 10 * s, ic.y + 10 * s, 20 * s, 20 * s), r.icon, r.color);
                UIKit.Shadowed(new Rect(box.x, ic.yMax + 4 * s, box.width, 22 * s), r.name, St(14, r.color, TextAnchor.MiddleCenter, UIKit.Face.DisplayBold), true);
                L.Label(new Rect(box.x + 6 * s, ic.yMax + 26 * s, box.width - 12 * s, 32 * s), r.sub, St(11, UIKit.Text2, TextAnchor.UpperCenter, UIKit.Face.Body, true));
                if (hit) {                                          // the route: here
                    // The pulse radius swings between 17 and 27 units, with a period of about 1.57
                    // seconds (2π / 4).
                    float pr = 22 + 5 * Mathf.Sin(Time.time * 4f);
                    UIKit.Ring(new Rect(ic.center.x - pr * s, ic.center.y - pr * s, pr * 2 * s, pr * 2 * s), Color.white);
                    L.Label(new Rect(box.x, box.yMax - 22 * s, box.width, 18 * s), "You are here", St(11, Color.white, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                } else if (r.waystone != null && box.Contains(Event.current.mousePosition)) {
                    // The hint shows only on hover over a region the hero isn't in and that has a
                    // waystone; its wording follows CanMapTravel, so it matches what a click will
                    // do.
                    L.Label(new Rect(box.x, box.yMax - 22 * s, box.width, 18 * s), CanMapTravel(hero) ? "Click to travel" : "Travel from a waystone or a safe zone", St(11, GoldHi, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                }
                // An invisible button covers the whole box; the hero's own region and regions
                // without a waystone id get no button at all.
                if (!hit && r.waystone != null && GUI.Button(box, GUIContent.none, GUIStyle.none)) {
                    // The region stores only the waystone's id, so the live waystone is looked up
                    // by it; a missing waystone and a failed travel check both end in the same
                    // toast.
                    var ws = Waystone.All.Find(x => x.id == r.waystone);
                    // The map is closed before Travel is called.
                    if (ws != null && CanMapTravel(hero)) { showMap = false; RealmGame.Instance.Travel(ws); }
                    else RealmGame.Toast("Walk to a waystone, or into a safe zone, to travel from the map.");
                }
            }
            // Footer hint along the bottom edge of the panel.
            L.Label(new Rect(panel.x + 14 * s, panel.yMax - 26 * s, panel.width, 18 * s), "N ↑  ·  click a region to travel there (from a waystone or any safe zone)", St(11, UIKit.Text3));
        }

        // The regions the atlas covers — for the registry test, so a renamed place can't quietly bring the map down.
        internal static IEnumerable<string> AtlasNames { get { foreach (var r in Atlas) yield return r.name; } }

        // The atlas regions, and where they draw — one list, so the picture and the lookup can't disagree about what's there.
        internal static (Vector3 center, Vector2 span) RegionView(string name) {
            // The matches are exact, so a case here must spell its Atlas name exactly; any other
            // name falls through to the district search.
            switch (name) {
                // These centres and spans are the same ones DrawRegionMap uses for the same
                // places, so a change to one should be made in both.
                case "Marina & Corniche": return (Regions.CornicheCenter + new Vector3(0, 0, -15), new Vector2(112, 60));
                case "South Gate Tunnels": return (Regions.TunnelsCenter + new Vector3(2, 0, 38), new Vector2(56, 52));
                case "Castle of KLD": return (Regions.CastleCenter, new Vector2(48, 48));
                // Uses the world origin and the widest span in this list, 200×200.
                case "KLD & the Dunes": return (Vector3.zero, new Vector2(200, 200));
                case "Al Ain": return (Regions.AlAinCenter + new Vector3(0, 0, 4), new Vector2(74, 62));
                case "Hollow Cave": return (Regions.HollowCaveCenter + new Vector3(15, 0, 33), new Vector2(40, 45));
                // Only the first class dungeon is shown for the whole group.
                case "Class dungeons": return (ClassDungeons.All[0].Center, new Vector2(24, 24));
                case "Family Park": return (Regions.ParkCenter, new Vector2(70, 70));
                case "Tourist Club": return (Regions.TouristClubCenter + new Vector3(0, 0, -4), new Vector2(66, 62));
                // The four frontier cases take Frontier.All by fixed index 0–3, so the order of
                // that list decides which place each name shows.
                case "Wadi road": return (Frontier.All[0].center, new Vector2(86, 86));
                case "Hajar": return (Frontier.All[1].center, new Vector2(86, 86));
                case "Jebel Jais": return (Frontier.All[2].center, new Vector2(86, 86));
                case "Empty Quarter": return (Frontier.All[3].center, new Vector2(86, 86));
            }
            // Districts are matched by name, and the first match wins; all of them share one 80×50
            // span.
            foreach (var d in DistrictBuilder.All) if (d.name == name) return (d.center, new Vector2(80, 50));
            // A zero span is the "no picture" signal that DrawAtlas tests with span.x > 0.
            return (Vector3.zero, Vector2.zero);               // unknown place: no aerial to draw
        }

        // Travel from the atlas needs a safe zone, or a waystone close by.
        static bool CanMapTravel(Hero hero) {
            // Being in a safe zone is enough, whatever the distance to a waystone.
            if (hero.InSafeZone) return true;                  // a safe zone is a gathering space — walk back to one and you're away
            // Any live waystone strictly under 8 units away counts: 7.9 passes, 8.0 does not.
            foreach (var w in Waystone.All) if (w != null && (w.Position - hero.transform.position).magnitude < 8f) return true;
            return false;                                      // deep in a dungeon, step into the zone first
        }

        // The Regional Map (yours): whichever district the player is standing in, scaled big, its own places marked around them.
        void DrawRegionMap(Hero hero, Rect panel) {
            // Everything below is chosen from this one world position: the district, its marks and
            // the hero's own marker.
            Vector3 pos = hero.transform.position;
            // Every branch below sets all four of these, which the compiler needs before they are
            // used after the chain.
            Vector3 center; Vector2 span; Color ground; string rname;
            List<(Vector3 pos, string name, Color tint)> marks = new List<(Vector3, string, Color)>();
            // The tests run in order and the first match wins, so where areas overlap the earlier
            // test decides; if nothing matches and no frontier is found, the map shows the
            // tunnels.
            if (Regions.InCastle(pos)) {
                center = Regions.CastleCenter; span = new Vector2(48, 48); ground = new Color(0.86f, 0.78f, 0.62f); rname = "Castle of KLD";
                marks.Add((center, "Grand Exchange", GoldHi));
                marks.Add((center + new Vector3(26, 0, 0), "Bank", GoldHi));
                marks.Add((center + new Vector3(-24, 0, 0), "Market Ward", GoldHi));
                marks.Add((center + new Vector3(0, 0, 32), "The Keep", GoldHi));
                marks.Add((center + new Vector3(-7, 0, -30), "Waystone", new Color(0.5f, 0.9f, 1f)));
                marks.Add((center + new Vector3(14, 0, -34), "Stables", GoldHi));
            } else if (Regions.InPark(pos)) {
                center = Regions.ParkCenter; span = new Vector2(70, 70); ground = new Color(0.45f, 0.7f, 0.35f); rname = "Family Park";
                marks.Add((Regions.LakeCenter, "Duck Lake", new Color(0.5f, 0.85f, 1f)));
                marks.Add((Regions.RoseGarden, "Rose Garden", Color.white));
                marks.Add((Regions.Playground, "Playground Ruins", Color.white));
                marks.Add((Regions.FossilLawn, "Fossil Lawn", Color.white));
                marks.Add((Regions.AmphitheatreCenter, "Amphitheatre", new Color(1f, 0.6f, 0.3f)));
                marks.Add((ParkBuilder.MazeHeart, "The Maze", Color.white));
                marks.Add((Regions.SlayerLodge, "Slayer Lodge", GoldHi));
            } else if (Regions.InCorniche(pos)) {
                center = Regions.CornicheCenter + new Vector3(0, 0, -15); span = new Vector2(112, 60); ground = new Color(0.9f, 0.82f, 0.62f); rname = "Marina & Corniche";
                marks.Add((Regions.MarinaMall, "Marina Mall", GoldHi));
                marks.Add((Regions.FlagPole, "Flagpole", Color.white));
                marks.Add((Regions.SouthGate, "South Gate", new Color(0.5f, 0.95f, 0.8f)));
                marks.Add((Regions.CornicheCenter + new Vector3(-40, 0, 50), "Breakwater", new Color(0.5f, 0.85f, 1f)));
                marks.Add((Regions.CornicheCenter + new Vector3(40, 0, 22), "Beach", Color.white));
            } else if (Regions.InAlAin(pos)) {
                center = Regions.AlAinCenter + new Vector3(0, 0, 4); span = new Vector2(74, 62); ground = new Color(0.9f, 0.72f, 0.5f); rname = "Al Ain";
                marks.Add((Regions.JahiliFort, "Al Jahili Fort", GoldHi));
                marks.Add((Regions.AlAinOasis, "Al Ain Oasis", new Color(0.55f, 0.9f, 0.45f)));
                marks.Add((Regions.Hafeet, "Jebel Hafeet", Color.white));
                marks.Add((Regions.HiliTomb, "Hili Grand Tomb", Color.white));
            } else if (Regions.InHollowCave(pos)) {
                center = Regions.HollowCaveCenter + new Vector3(15, 0, 33); span = new Vector2(40, 45); ground = new Color(0.45f, 0.36f, 0.3f); rname = "The Hollow Cave";
                marks.Add((Regions.HollowCaveCenter, "Cave mouth", GoldHi));
                marks.Add((Regions.HollowCaveCenter + new Vector3(0, 0, 28), "Bat Cavern", Color.white));
                marks.Add((Regions.HollowCaveCenter + new Vector3(35, 0, 28), "Golem Chamber", Color.white));
                marks.Add((Regions.HollowCaveCenter + new Vector3(36, 0, 64), "Throne", new Color(1f, 0.6f, 0.3f)));
            } else if (Regions.InTouristClub(pos)) {
                center = Regions.TouristClubCenter + new Vector3(0, 0, -4); span = new Vector2(66, 62); ground = new Color(0.55f, 0.7f, 0.72f); rname = "The Haunted Tourist Club";
                marks.Add((TouristClub.Camp, "Marwan  ·  promenade", GoldHi));
                marks.Add((Regions.TouristClubCenter + new Vector3(-30, 0, 5), "Bowling lanes", Color.white));
                marks.Add((Regions.TouristClubCenter + new Vector3(2, 0, 4), "The pool", new Color(0.6f, 0.95f, 1f)));
                marks.Add((Regions.TouristClubCenter + new Vector3(30, 0, -6), "Café", Color.white));
                marks.Add((Regions.TouristClubCenter + new Vector3(0, 0, 40), "Ballroom", new Color(1f, 0.6f, 0.3f)));
                marks.Add((Regions.TouristClubCenter + new Vector3(55, 0, -38), "Pier", Color.white));
            } else if (Regions.InHouse(pos)) {
                center = Regions.HouseCenter; span = new Vector2(16, 13); ground = new Color(0.9f, 0.85f, 0.75f); rname = "Your house";
                // A spot shows its built option's name in gold once its id is in House.Built, and
                // its own name in muted text until then.
                foreach (var sp in House.Spots) marks.Add((Regions.HouseCenter + House.Local(sp.tile), House.Built.ContainsKey(sp.id) ? sp.opts[House.Built[sp.id]].name : sp.name, House.Built.ContainsKey(sp.id) ? GoldHi : UIKit.Text3));
            } else if (Regions.InClassDungeons(pos)) {
                // Picks one of four dungeons spaced 120 units apart on x: an offset of 250 gives
                // 2.08, which rounds to 2, and −70 gives −0.58, which rounds to −1 and is clamped
                // to 0; RoundToInt rounds 0.5 to the even 0.
                int di = Mathf.Clamp(Mathf.RoundToInt((pos.x - Regions.DungeonsCenter.x) / 120f), 0, 3);
                var d = ClassDungeons.All[di];
                center = d.Center; span = new Vector2(24, 24); ground = new Color(0.5f, 0.42f, 0.55f); rname = d.name;
                marks.Add((d.BossPoint, "Boss", new Color(1f, 0.6f, 0.3f)));
                marks.Add((d.Center + new Vector3(0, 0, -15), "Way out", GoldHi));
            } else {
                // Frontier.At returns null outside every frontier, which sends the map to the
                // tunnels below.
                var fr = Frontier.At(pos);
                if (fr != null) {
                    center = fr.center; span = new Vector2(86, 86); ground = fr.ground; rname = fr.name;
                    marks.Add((fr.Camp, "Camp", GoldHi));
                    marks.Add((fr.StonePos, "Waystone", new Color(0.5f, 0.9f, 1f)));
                    // Zone positions are offsets from the frontier centre, all tinted with the
                    // frontier's accent colour.
                    foreach (var z in fr.zones) marks.Add((fr.center + z.local, z.name, fr.accent));
                } else {
                    center = Regions.TunnelsCenter + new Vector3(2, 0, 38); span = new Vector2(56, 52); ground = new Color(0.35f, 0.32f, 0.3f); rname = "South Gate Tunnels";
                    marks.Add((Regions.TunnelsCenter, "Gate Hall", GoldHi));
                    marks.Add((Regions.RatRun, "Rat Run", Color.white));
                    marks.Add((Regions.FloodedHall, "Flooded Hall", new Color(0.5f, 0.95f, 0.8f)));
                    marks.Add((Regions.Ossuary, "Ossuary", Color.white));
                    marks.Add((Regions.VaultCenter, "Vault", new Color(1f, 0.6f, 0.3f)));
                }
            }
            // The span is treated as a half-size, and the scale fits twice the span into the panel
            // on the tighter axis: a 600×400 panel with span (48, 48) gives min(6.25, 4.17) =
            // 4.17, so the land is a 400×400 square.
            float scale = Mathf.Min(panel.width / (span.x * 2), panel.height / (span.y * 2));
            // The land rect is centred in the panel; dots and landmarks outside it are not drawn.
            Rect land = new Rect(panel.center.x - span.x * scale, panel.center.y - span.y * scale, span.x * 2 * scale, span.y * 2 * scale);
            // Builds a fresh MapPanel on every call and leaves the world-to-pixel projection to
            // MapPoint.
            Vector2 WP(Vector3 p) { var m = new MapPanel { panel = panel, c = center, scale = scale }; return MapPoint(p, ref m); }
            UIKit.Pill(panel, UIKit.A(UIKit.Bg0, 0.85f), UIKit.Line2);
            UIKit.Rounded(land, UIKit.A(ground, 0.28f));
            // The cached aerial is stretched over the land rect; without one, only the tinted
            // ground is left.
            var pic = MapSnapshots.Get("region-" + rname, center, span, photo: false); if (pic != null) GUI.DrawTexture(land, pic, ScaleMode.StretchToFill);
            if (pic == null && Regions.InCorniche(pos)) {
                float split = WP(Regions.CornicheCenter + new Vector3(0, 0, 28)).y;   // above the line: sea; below: city
                // Max(0) stops a negative height when that line falls above the land rect.
                UIKit.Rounded(new Rect(land.x, land.y, land.width, Mathf.Max(0, split - land.y)), new Color(0.25f, 0.55f, 0.8f, 0.45f));
            }
            L.Label(new Rect(panel.x + 14 * s, panel.y + 10 * s, panel.width, 22 * s), rname, St(15, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold));
            // tipDist starts at 10 units and shrinks with each closer dot, so only the nearest dot
            // within that radius of the mouse keeps the tooltip.
            Vector2 mouse = Event.current.mousePosition; string tip = null; float tipDist = 10 * s; Vector2 tipAt = default;
            // The ring's diameter is 2r while the filled dot's is r, so a ringed dot shows a gap
            // around its centre.
            void mk(Vector3 p, Color c, float r, string label, bool ring) {
                Vector2 q = WP(p);
                if (land.Contains(q)) {
                    if (ring) UIKit.Ring(new Rect(q.x - r * s, q.y - r * s, r * 2 * s, r * 2 * s), c);
                    UIKit.Circle(new Rect(q.x - r * s / 2, q.y - r * s / 2, r * s, r * s), c);
                    float d = Vector2.Distance(mouse, q);                   // hover: the dot named, and what it is
                    // The mouse must also be inside the panel, with 4 units of slack below it,
                    // before a dot can take the tooltip.
                    if (d < tipDist && mouse.x > panel.x && mouse.x < panel.xMax && mouse.y > panel.y && mouse.y < panel.yMax + 4 * s) { tipDist = d; tip = label; tipAt = q; }
                }
            }
            // Drops are drawn first, so monsters, interactables and players cover them.
            if (MapShows(MapLayer.Drops)) foreach (var lt in LootDrop.All) if (lt != null) mk(lt.transform.position, MapColour(MapLayer.Drops), 6f, lt.Label, false);
            foreach (var m in Enemy.All) {     // bosses and ordinary monsters are separate layers, each with its own colour
                // Missing, health-less or dead enemies are skipped.
                if (m == null || m.Health == null || m.Health.Dead) continue;
                // Bosses and ordinary monsters are toggled on their own layers; boss dots are
                // twice as wide (12 vs 6).
                if (m.isBoss ? !MapShows(MapLayer.Bosses) : !MapShows(MapLayer.Monsters)) continue;
                mk(m.transform.position, MapColour(m.isBoss ? MapLayer.Bosses : MapLayer.Monsters), m.isBoss ? 12f : 6f, $"{m.displayName}  ·  {Combat.ToCombat(m.level)}", false);
            }
            foreach (var it in Interactables.All) {            // shops and banks get a dot, so the path to them is on the map
                // The cast to Unity's Object brings in its overloaded ==, which also treats
                // destroyed objects as null, not only missing references.
                if (it == null || it as Object == null) continue;
                var lay = MapLayerOf(it);
                if (!MapShows(lay)) continue;
                // The label is picked in order: an NPC's name with its title if it has one,
                // "Waystone", a gather node's own label, and otherwise the interaction prompt.
                string label = it is TownNpc n2 ? n2.displayName + (string.IsNullOrEmpty(n2.title) ? "" : "  ·  " + n2.title) : it is Waystone ? "Waystone" : it is GatherNode g ? g.Label : it.Prompt;
                mk(it.Position, MapColour(lay), it is Waystone ? 11f : 8f, label, false);
            }
            foreach (var kv in RealmOnline.Others) {         // party and friends on one layer, everyone else on another
                var op = kv.Value; if (op == null) continue;
                // Party members and friends share the Friends layer, but only party members get the
                // ring.
                bool mine = RealmOnline.IsPartyMember(kv.Key) || Social.IsFriend(kv.Key);
                // Hidden layers skip the dot entirely, so a hidden player can't take the tooltip
                // either.
                if (!MapShows(mine ? MapLayer.Friends : MapLayer.Players)) continue;
                // The last argument draws the ring, which only party members get.
                mk(op.transform.position, MapColour(mine ? MapLayer.Friends : MapLayer.Players), 9f, $"{op.displayName}  ·  {op.lvl}", RealmOnline.IsPartyMember(kv.Key));
            }
            // All landmarks share one layer and are drawn after the dots, so their tags sit on top
            // of them.
            if (MapShows(MapLayer.Landmarks)) foreach (var mk2 in marks) {
                Vector2 q = WP(mk2.pos);
                var fs = St(12, mk2.tint, TextAnchor.MiddleCenter, UIKit.Face.Bold);
                Vector2 ts = fs.CalcSize(new GUIContent(mk2.name));
                // The tag sits 7 units below the diamond and is 16 units wider than its text.
                Rect tag = new Rect(q.x - ts.x / 2 - 8 * s, q.y + 7 * s, ts.x + 16 * s, 20 * s);
                UIKit.Pill(tag, UIKit.A(UIKit.Bg0, 0.78f), UIKit.A(mk2.tint, 0.6f));
                UIKit.Diamond(new Rect(q.x - 6 * s, q.y - 6 * s, 12 * s, 12 * s), mk2.tint);
                L.Label(tag, mk2.name, fs);
            }
            {   // your own, for last: drawn over the marks it stands among, so the player stays findable
                // The tracked marker is drawn only when its point falls inside the land rect.
                if (TrackedTarget.HasValue) {
                    Vector2 tq = WP(TrackedTarget.Value);
                    if (land.Contains(tq)) {
                        // The ring radius pulses between 11 and 17, at the same speed as the
                        // hero's marker.
                        float tr = (14 + 3 * Mathf.Sin(Time.time * 4f)) * s;   // the tracked marker — findable among the others
                        UIKit.Ring(new Rect(tq.x - tr, tq.y - tr, tr * 2, tr * 2), GoldHi);
                        UIKit.Diamond(new Rect(tq.x - 8 * s, tq.y - 8 * s, 16 * s, 16 * s), GoldHi);
                        var tf = St(12, GoldHi, TextAnchor.MiddleCenter, UIKit.Face.Bold);
                        // A null TrackedText becomes empty, and the pill is still drawn, 18 units
                        // wide.
                        float tw = tf.CalcSize(new GUIContent(TrackedText ?? "")).x + 18 * s;
                        Rect tt = new Rect(tq.x - tw / 2, tq.y - 38 * s, tw, 22 * s);
                        UIKit.Pill(tt, UIKit.A(UIKit.Bg0, 0.9f), GoldHi);
                        L.Label(tt, TrackedText ?? "", tf);
                    }
                }
                // The hero's marker has no land check, so it is drawn even when the projected
                // point falls outside the land rect.
                Vector2 q = WP(pos);
                float pr = 16 + 4 * Mathf.Sin(Time.time * 4f);
                // The ring's diameter swings between 12 and 20 units, centred on the hero's dot.
                UIKit.Ring(new Rect(q.x - pr * s / 2, q.y - pr * s / 2, pr * s, pr * s), MapColour(MapLayer.You));
                UIKit.Circle(new Rect(q.x - 5 * s, q.y - 5 * s, 10 * s, 10 * s), MapColour(MapLayer.You));
                // The tooltip comes last of all, so no dot or tag can cover it.
                if (tip != null) {                              // the hovered dot's name, above it
                    var tf = St(12, UIKit.Text, TextAnchor.MiddleCenter, UIKit.Face.Bold);
                    float tw = tf.CalcSize(new GUIContent(tip)).x + 20 * s;
                    // x is clamped to keep the pill 4 units inside both side edges of the panel.
                    Rect tt = new Rect(Mathf.Clamp(tipAt.x - tw / 2, panel.x + 4 * s, panel.xMax - tw - 4 * s), tipAt.y - 34 * s, tw, 24 * s);
                    UIKit.Pill(tt, UIKit.A(UIKit.Bg0, 0.92f), UIKit.A(Gold, 0.7f));
                    L.Label(tt, tip, tf);
                }
            }
        }

        // One bit per layer in the saved mask; you yourself can't be switched off.
        static bool MapShows(MapLayer l) {
            // A negative mapHidden means not yet loaded; test runs use 0, which shows every layer,
            // without reading PlayerPrefs.
            if (mapHidden < 0) mapHidden = Tutorial.TestRun ? 0 : PlayerPrefs.GetInt("realm.map.hidden", 0);
            // A set bit hides its layer: layer 3 is bit 8. Shift binds tighter than &, so the mask
            // is tested against that single bit.
            return l == MapLayer.You || (mapHidden & 1 << (int)l) == 0;
        }

        static void MapToggle(MapLayer l) {
            // Without this, the flip below would act on the negative not-yet-loaded value and save
            // that.
            MapShows(l);                                       // load the saved mask before flipping a bit of it
            // XOR toggles one bit: mask 0 with layer 2 becomes 4, and a second toggle turns it
            // back to 0.
            mapHidden ^= 1 << (int)l;
            // Test runs change only the in-memory mask, so they leave the saved preference alone.
            if (!Tutorial.TestRun) { PlayerPrefs.SetInt("realm.map.hidden", mapHidden); PlayerPrefs.Save(); }
            // A click sound confirms the toggle, in test runs as well.
            RealmAudio.Play(Sfx.Click, 1f, 0.05f);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Menus and heads-up display, drawn entirely from code. The visual language is a fantasy
    /// menu rather than a utility dialog: dark lacquer panels, hairline gold rules, and frame
    /// corner ornaments. Fonts, motion and colour all come from UIKit so the whole client wears
    /// one skin; tune it there instead of hunting across panels.
    /// </summary>
    public partial class RealmHUD : MonoBehaviour
    {
        /// <summary>Every goal the player has open right now: story quests, the tour, the slayer task and the quest log.</summary>
        static void QuestGoals(List<(string quest, string line, bool done)> into)
        {
            foreach (var q in StoryQuest.All)
                if (q.Active) into.Add((q.name, q.Objective, false));
            if (Tutorial.QuestActive) into.Add(("The Grand Tour", Tutorial.Objective, false));
            else if (!Tutorial.QuestDone) into.Add(("The Grand Tour", "Talk to Elder Rashida in the KLD plaza", false));
            var hunt = Slayer.Current;
            // A task can be flagged while its monster is null; both are needed before the line is
            // built.
            if (Slayer.HasTask && hunt != null)
                into.Add(((Slayer.TaskGroup > 1 ? Slayer.GroupNames[Slayer.TaskGroup] + " " : "") + "Slayer: " + Slayer.MonsterName(hunt.type),
                          $"{Slayer.TaskCount} / {Slayer.TaskTotal}  ·  {hunt.@where}", false));
            foreach (var quest in QuestLog.ActiveQuests())
            {
                var save = QuestLog.Progress(quest.id);
                // A Ready quest always shows its hand-in line, whatever its kind.
                var line = save.state == QuestState.Ready ? "Return to " + QuestLog.Givers[quest.giver]
                         : quest.kind == QuestKind.Visit ? "Use a waystone"
                         : $"{quest.objective}  ·  {Mathf.Min(save.count, quest.count)} / {quest.count}";
                into.Add((quest.title, line, false));
            }
        }

        /// <summary>A story quest's steps, done ones dimmed and the current one highlighted, with its reward below.</summary>
        void DrawStoryQuest(StoryQuest q)
        {
            // The height grows 34 per step, matching the row advance in the loop.
            float w = 760f * s, h = 150f * s + q.steps.Length * 34 * s + 70f * s;
            var r = Window(w, h, q.name, out var closed, q.giver + "  ·  " + q.lore);
            if (closed) { CloseTown(); return; }
            float x = r.x + 30f * s, cw = w - 60f * s, y = r.y + 100f * s;
            for (int i = 0; i < q.steps.Length; i++)
            {
                // Stage below zero means not yet started, so no row is current. Done marks every
                // row complete.
                bool done = q.Stage > i || q.Done, current = q.Stage == i;
                var row = new Rect(x, y, cw, 30f * s);
                if (current) UIKit.Pill(row, UIKit.A(Gold, 0.14f), UIKit.A(Gold, 0.5f));
                UIKit.Diamond(new Rect(row.x + 10f * s, row.y + 10f * s, 10f * s, 10f * s), done ? UIKit.Ok : current ? GoldHi : UIKit.Text3);
                var text = q.steps[i].text + (current && q.steps[i].count > 1 ? $"   {q.Progress} / {q.steps[i].count}" : "");
                L.Label(new Rect(row.x + 30f * s, row.y, cw - 40f * s, row.height), text,
                    St(13f, done ? UIKit.Text3 : current ? UIKit.Text : UIKit.Text2, TextAnchor.MiddleLeft, current ? UIKit.Face.Bold : UIKit.Face.Body));
                y += 34f * s;
            }
            y += 10f * s;
            var note = q.Done ? "Complete. The club is at peace."
                     : q.Stage < 0 ? "Talk to me again to begin."
                     : "Reward: 60,000 gold, the Memory of the Club aura, and XP in fishing, cooking, construction and every combat skill.";
            L.Label(new Rect(x, y, cw, 40f * s), note, St(12.5f, q.Done ? UIKit.Ok : UIKit.Text3, TextAnchor.UpperLeft, UIKit.Face.Body, true));
        }

        /// <summary>Places a quest line names that are not a person: map points the names field cares about.</summary>
        static Dictionary<string, Vector3> Places
        {
            get
            {
                // The table is built once on first use. Frontier names are written after the fixed
                // entries and replace any with the same key.
                if (places != null) return places;
                places = new Dictionary<string, Vector3>
                {
                    // written the way the quests and dialogue write them
                    ["KLD plaza"]        = Vector3.zero,
                    ["KLD Plaza"]        = Vector3.zero,
                    ["the Dunes"]        = new Vector3(0, 0f, 40f),
                    ["Clear the Dunes"]  = new Vector3(20f, 0f, 40f),
                    ["Bone Quarry"]      = RealmGame.QuarryCenter,
                    ["Tyrant Rex"]       = RealmGame.QuarryCenter,
                    ["Serpent Pit"]      = RealmGame.PitCenter,
                    ["Serpent King"]     = RealmGame.PitCenter,
                    ["Castle of KLD"]    = Regions.CastleSpawn,
                    ["the Keep"]         = Regions.CastleCenter + new Vector3(0f, 0f, 32f),
                    ["Grand Exchange"]   = Regions.CastleCenter,
                    ["Al Ain"]           = Regions.AlAinCenter,
                    ["Al Jahili"]        = Regions.JahiliFort,
                    ["Jebel Hafeet"]     = Regions.Hafeet,
                    ["Al Ain Oasis"]     = Regions.AlAinOasis,
                    ["Hili"]             = Regions.HiliTomb,
                    ["Family Park"]      = Regions.ParkCenter,
                    ["Duck Lake"]        = Regions.LakeCenter,
                    ["Rose Garden"]      = Regions.RoseGarden,
                    ["Playground"]       = Regions.Playground,
                    ["Amphitheatre"]     = Regions.AmphitheatreCenter,
                    ["Garden Wyrm"]      = Regions.AmphitheatreCenter,
                    ["Fossil Lawn"]      = Regions.FossilLawn,
                    ["Maze"]             = ParkBuilder.MazeHeart,
                    ["Corniche"]         = Regions.CornicheCenter,
                    ["Marina Mall"]      = Regions.MarinaMall,
                    ["South Gate"]       = Regions.SouthGate,
                    ["Breakwater"]       = Regions.CornicheCenter + new Vector3(-40f, 0f, 50f),
                    ["Sunken Shore"]     = Regions.CornicheCenter + new Vector3(40f, 0f, +22f),
                    ["Corniche Beach"]   = Regions.CornicheCenter + new Vector3(40f, 0f, +22f),
                    ["Tunnels"]          = Regions.TunnelsCenter,
                    ["Rat Run"]          = Regions.RatRun,
                    ["Flooded Hall"]     = Regions.FloodedHall,
                    ["Ossuary"]          = Regions.Ossuary,
                    ["Vault"]            = Regions.VaultCenter,
                    ["Gatekeeper"]       = Regions.VaultCenter,
                    ["Hollow Cave"]      = Regions.HollowMouth,
                    ["Hollow King"]      = Regions.HollowCaveCenter + new Vector3(36f, 0f, 64f),
                    ["Tourist Club"]     = TouristClub.Camp,
                    ["Wadi"]             = new Vector3(0f, 0f, 124.8f),
                };
                foreach (var z in Frontier.All)
                {
                    places[z.name] = z.Camp;
                    // Zone positions are stored relative to their frontier's centre, so they are
                    // made absolute here.
                    foreach (var zone in z.zones) places[zone.name] = z.center + zone.local;
                }
                return places;
            }
        }

        /// <summary>
        /// A goal line is wherever it names something the player could walk to, preferring the
        /// longest mentioned name so "Sand Adder queen" wins over "Sand Adder". People say where
        /// the quest sends them; the map points are here for the rest.
        /// </summary>
        static Vector3? Resolve(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            // best holds the length of the longest name matched so far, so a longer match replaces
            // a shorter one.
            Vector3? found = null; var best = 0;
            foreach (var i in Interactables.All)
                if (i is TownNpc t && t != null && !string.IsNullOrEmpty(t.displayName) && text.Contains(t.displayName)
                    && t.displayName.Length > best) { found = t.Position; best = t.displayName.Length; }
            // a person outranks a place of the same name: the Old Man in the Vault is not the map's Vault
            if (found == null)
                foreach (var kv in Places)
                    if (kv.Key.Length > best && text.IndexOf(kv.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                        { found = kv.Value; best = kv.Key.Length; }
            return found;
        }

        /// <summary>
        /// Drops the safe-zone suffix, so the waystone label names the plain region.
        /// </summary>
        static string RegionOf(Vector3 p) => RealmGame.ZoneName(p).Replace(" (safe)", "");

        void UpdateTracking(Hero hero, List<(string quest, string line, bool done)> open)
        {
            if (open.Count == 0) { TrackedTarget = TrackedPointer = null; return; }
            // The list of open goals can shrink between frames, so the index is pulled back into
            // range before it is used.
            trackedGoal = Mathf.Clamp(trackedGoal, 0, open.Count - 1);
            var goal = open[trackedGoal];
            // Re-reading NPC names on every frame for a goal that has not changed is wasted work.
            if (Time.unscaledTime < nextResolve && TrackedText == goal.quest) return;
            nextResolve = Time.unscaledTime + 0.5f;
            TrackedText = goal.quest;

            // the detail first, so a quest named after a place still points at the right corner of it
            TrackedTarget = Resolve(goal.line) ?? Resolve(goal.quest);
            TrackedPointer = TrackedTarget;
            trackedVia = null;
            // Beyond 260 m the pointer switches to a waystone, but only if one lies within 220 m
            // of the hero. Otherwise it points straight at the goal.
            if (TrackedTarget is Vector3 target && (target - hero.transform.position).magnitude > 260f)
            {
                // Far goal: point at the waystone that will take them there, and say which.
                Waystone near = null; var nd = float.MaxValue;
                foreach (var w in Waystone.All)
                {
                    var d = (w.Arrival - hero.transform.position).magnitude;
                    if (d < nd) { nd = d; near = w; }
                }
                // trackedVia holds the goal's region. A non-null value also keeps the marker
                // visible when the hero stands on the waystone.
                if (near != null && nd < 220f) { TrackedPointer = near.Arrival; trackedVia = RegionOf(target); }
            }
        }

        void DrawWaypoint(Hero hero, Camera cam)
        {
            if (cam == null || TrackedPointer is not Vector3 there) return;
            var here = hero.transform.position;
            var flat = new Vector2(there.x - here.x, there.z - here.z);
            var dist = flat.magnitude;
            // Within 3 m the marker hides, unless it is a waystone stop, which stays visible.
            if (dist < 3f && trackedVia == null) return;            // arrived, and nowhere else to be sent

            // Lifts the marker 3.2 above the ground at the target, so it does not sink into the
            // dunes.
            var world = new Vector3(there.x, DuneTerrain.Height(there) + 3.2f, there.z);
            var sp = cam.WorldToScreenPoint(world);
            var label = trackedVia != null ? $"Waystone  ·  travel to {trackedVia}  ·  {dist:0} m" : $"{dist:0} m";
            var color = GoldHi;
            var bob = 1f + 0.12f * Mathf.Sin(Time.time * 4f);

            // A point behind the camera has z ≤ 0. The margins push markers near the edges onto
            // the edge arrow instead.
            bool onScreen = sp.z > 0 && sp.x > 40f * s && sp.x < Screen.width - 40f * s
                         && sp.y > 60f * s && sp.y < Screen.height - 60f * s;
            if (onScreen)
            {
                // Screen space has y running up and GUI space has y running down, hence the flip.
                float x = sp.x, y = Screen.height - sp.y, sz = 18f * s * bob;
                UIKit.Diamond(new Rect(x - sz / 2 - 2 * s, y - sz / 2 - 2 * s, sz + 4 * s, sz + 4 * s), UIKit.A(UIKit.Bg0, 0.85f));
                UIKit.Diamond(new Rect(x - sz / 2, y - sz / 2, sz, sz), color);
                var st = St(11.5f, color, TextAnchor.MiddleCenter, UIKit.Face.Bold);
                UIKit.Shadowed(new Rect(x - 160 * s, y + 12 * s, 320 * s, 18 * s), label, st);
                UIKit.Shadowed(new Rect(x - 160 * s, y - 34 * s, 320 * s, 18 * s), TrackedText ?? "", St(11f, UIKit.Text, TextAnchor.MiddleCenter, UIKit.Face.Bold));
            }
            else
            {
                // Off screen: an arrow rotated to point the way, pinned to the screen edge.
                var c = new Vector2(Screen.width / 2f, Screen.height / 2f);
                var dir = new Vector2(sp.x - c.x, (Screen.height - sp.y) - c.y);
                // WorldToScreenPoint mirrors a point that is behind the camera through the screen
                // centre, so the direction is flipped back to point the true way.
                if (sp.z < 0) dir = -dir;                                       // behind: mirror it
                // Guards Normalize against a zero vector when the target projects onto the centre;
                // the arrow then points up.
                if (dir.sqrMagnitude < 1f) dir = Vector2.up;
                dir.Normalize();
                float px = Screen.width / 2f - 70f * s, py = Screen.height / 2f - 110f * s;
                // Stretches the unit direction until it meets the nearer edge of an inset box, px
                // from centre sideways and py up or down. At 1920×1080 with s = 1, px = 890 and py
                // = 430; for dir (0.6, 0.8) that gives 890/0.6 = 1483 and 430/0.8 = 537.5, so k =
                // 537.5 and the arrow sits on the top or bottom edge. The Max(0.001) keeps an
                // axis-aligned direction from dividing by zero.
                float k = Mathf.Min(px / Mathf.Max(0.001f, Mathf.Abs(dir.x)), py / Mathf.Max(0.001f, Mathf.Abs(dir.y)));
                var arrow = c + dir * k;
                var prev = GUI.matrix;
                // Atan2 is measured in GUI space, where y runs down. The extra 90° turns the
                // diamond, which is drawn tall along the screen's up axis, so its tip faces along
                // dir.
                GUIUtility.RotateAroundPivot(Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + 90f, arrow);
                float sz = 16f * s * bob;
                UIKit.Diamond(new Rect(arrow.x - sz / 2 - 2 * s, arrow.y - sz - 2 * s, sz + 4 * s, sz * 2 + 4 * s), UIKit.A(UIKit.Bg0, 0.85f));
                UIKit.Diamond(new Rect(arrow.x - sz / 2, arrow.y - sz, sz, sz * 2), color);
                // Restores the matrix before the label, so the distance text stays upright.
                GUI.matrix = prev;
                var st = St(11.5f, color, TextAnchor.MiddleCenter, UIKit.Face.Bold);
                UIKit.Shadowed(new Rect(arrow.x - 150f * s, arrow.y + 18f * s, 300f * s, 18f * s), label, st);
            }
        }

        public static bool SomeWindowMinimised => tabs.Count > 0;

        static WinState WinOf(string key)
        {
            if (wins.TryGetValue(key, out var w)) return w;
            w = new WinState();
            try
            {
                // The saved form is "x,y,k". With fewer than three fields, the window keeps its
                // defaults.
                var b = PlayerPrefs.GetString("realm.win." + key, "").Split(',');
                if (b.Length >= 3)
                { w.offset = new Vector2(float.Parse(b[0], CultureInfo.InvariantCulture), float.Parse(b[1], CultureInfo.InvariantCulture)); w.k = Mathf.Clamp(float.Parse(b[2], CultureInfo.InvariantCulture), 0.6f, 1.5f); }
            }
            catch (Exception) { }
            // The result is cached even when parsing fails, so the prefs are read once per key. A
            // parse that fails part-way keeps the fields set before the failure.
            return wins[key] = w;
        }

        static void SaveWin(string key, WinState w)
        {
            try
            {
                // Invariant culture keeps the decimal point from turning into a comma, which would
                // break the comma split when the value is read back.
                PlayerPrefs.SetString("realm.win." + key,
                    $"{w.offset.x.ToString("0", CultureInfo.InvariantCulture)},{w.offset.y.ToString("0", CultureInfo.InvariantCulture)},{w.k.ToString("0.000", CultureInfo.InvariantCulture)}");
            }
            catch (Exception) { }
        }

        public static bool Minimised(string key) => wins.TryGetValue(key, out var w) && w.min;

        /// <summary>
        /// Minimise and drag for one window. Call it first inside a GUI.Window under a constant
        /// id. Returns false when the window is down to a tab, in which case draw nothing; the
        /// window steps itself away off screen as a fallback so a stray call cannot undo this.
        /// </summary>
        internal static bool Frame(string key, ref Rect r, out bool close, out Rect onScreen)
        {
            float b = UIKit.S;
            close = false;
            GUI.matrix = Matrix4x4.identity;
            var w = WinOf(key);
            // A close request from a tab is taken once and clears min, so the window comes back
            // full size the next time it is opened.
            if (closeReq == key) { closeReq = null; w.min = false; close = true; }
            if (w.min || close)
            {
                // The tab row is rebuilt every frame from nextTabs, so a minimised window must
                // register itself on each call. A closing window does not register and drops out.
                // Exists stops a second call in the same frame from adding a duplicate tab.
                if (!close && !nextTabs.Exists(t => t.Item1 == key)) nextTabs.Add((key, null));
                // A minimised or closing window may still draw after this returns. Pushing the GUI
                // matrix far off screen keeps anything it draws from showing.
                GUI.matrix = Matrix4x4.TRS(new Vector3(-100000, 0, 0), Quaternion.identity, Vector3.one);
                onScreen = Rect.zero;
                return false;
            }
            var m = (Vector2)Input.mousePosition; m.y = Screen.height - m.y;
            if (pressKey == key)
            {
                if (!Input.GetMouseButton(0)) pressKey = null;
                else if ((m - pressAt).sqrMagnitude > 25f && GUIUtility.hotControl == 0) { dragKey = key; dragLast = m; pressKey = null; }
            }
            if (dragKey == key)
            {
                if (Input.GetMouseButton(0)) { w.offset += m - dragLast; dragLast = m; }
                else { dragKey = null; SaveWin(key, w); }
            }
            if (sizeKey == key)
            {
                // Scale is the starting scale plus the average fractional mouse travel. On an
                // 800×600 window, dragging +80 x and +60 y adds (0.1 + 0.1) / 2 = 0.1.
                if (Input.GetMouseButton(0)) w.k = sizeStartK + ((m.x - sizeStart.x) / r.width + (m.y - sizeStart.y) / r.height) * 0.5f;
                else { sizeKey = null; SaveWin(key, w); }
            }
            // The scale stays between 0.6 and 1.5, and also within what fits the screen. The outer
            // Max keeps the upper bound at least 0.6, so Clamp never gets a max below its min on a
            // small screen.
            w.k = Mathf.Clamp(w.k, 0.6f, Mathf.Max(0.6f, Mathf.Min(1.5f, Mathf.Min(Screen.width / r.width, Screen.height / r.height))));
            // Keep the window on screen at its final size (edges, too), or a dragged-down
            // larger window slides out of bounds.
            var pos = r.position + w.offset;
            // At least 140 units of the scaled window stay visible at either side, so a window can
            // never be lost past an edge.
            pos.x = Mathf.Clamp(pos.x, -r.width * w.k + 140f * b, Screen.width - 140f * b);
            // The title bar can never rise above the top, and at least 60 units stay above the
            // bottom.
            pos.y = Mathf.Clamp(pos.y, 0, Screen.height - 60f * b);
            w.offset = pos - r.position;
            // Report the real on-screen box (scale about the top left, as the code below does),
            // so a panel's clamp and the inputs it protects always agree.
            onScreen = new Rect(pos.x, pos.y, r.width * w.k, r.height * w.k);
            r = new Rect(pos.x, pos.y, r.width, r.height);
            // Scales about the same top-left pivot used for onScreen, so the drawn window and the
            // reported box match.
            GUIUtility.ScaleAroundPivot(new Vector2(w.k, w.k), pos);
            var e = Event.current;
            if (e.type == EventType.MouseDown && e.button == 0)
            {
                // These rects are in the window's unscaled coordinates, the same space as the
                // event's mouse position under the scaled GUI matrix.
                var resize = new Rect(r.xMax - 26 * b, r.yMax - 26 * b, 26 * b, 26 * b);
                // The right 130 units of the bar are left out, so its buttons can still be
                // clicked.
                var bar = new Rect(r.x, r.y, r.width - 130 * b, 64 * b);
                if (resize.Contains(e.mousePosition)) { sizeKey = key; sizeStart = m; sizeStartK = w.k; e.Use(); }
                else if (bar.Contains(e.mousePosition))
                {
                    // A double click on the bar resets the position and scale, and saves them.
                    if (e.clickCount >= 2) { w.offset = Vector2.zero; w.k = 1f; SaveWin(key, w); e.Use(); }
                    else { pressKey = key; pressAt = m; }
                }
            }
            return true;
        }

        internal static void Chrome(string key, Rect r)
        {
            float b = UIKit.S;
            var g = new Color(UIKit.Accent.r, UIKit.Accent.g, UIKit.Accent.b, sizeKey == key ? 0.9f : 0.45f);
            for (int i = 1; i <= 3; i++) UIKit.Fill(new Rect(r.xMax - (6 + i * 5) * b, r.yMax - 8 * b, i * 5 * b, 2 * b), g);
            for (int i = 1; i <= 3; i++) UIKit.Fill(new Rect(r.xMax - 8 * b, r.yMax - (6 + i * 5) * b, 2 * b, i * 5 * b), g);
            if (UIKit.GhostButton(new Rect(r.xMax - 26 * b, r.y + 4 * b, 22 * b, 22 * b), "–")) { WinOf(key).min = true; RealmAudio.Play(Sfx.Click, 1f, 0.05f); }
        }

        /// <summary>Names the window's tab once it is minimised; call each frame it can be seen.</summary>
        internal static void TabTitle(string key, string title) { tabTitles[key] = title; }

        /// <summary>
        /// The row of minimised windows across the top. Each can be closed from its tab or
        /// opened again where it was left.
        /// </summary>
        void DrawWindowTabs()
        {
            GUI.matrix = Matrix4x4.identity;
            if (Event.current.type == EventType.Layout)
            { tabs.Clear(); tabs.AddRange(nextTabs); nextTabs.Clear(); }
            if (tabs.Count == 0) return;
            float w = 220 * s, h = 34 * s, gap = 8 * s;
            // Centres the row: the total width is n·(w+gap) − gap. Three tabs at s = 1 take 3·228
            // − 8 = 676.
            float x = Screen.width / 2f - (tabs.Count * (w + gap) - gap) / 2f, y = 8 * s;
            foreach (var (key, _) in tabs)
            {
                var r = Block(new Rect(x, y, w, h));
                bool hov = r.Contains(Event.current.mousePosition);
                UIKit.Panel(r);
                if (hov) UIKit.Outline(r, UIKit.A(UIKit.Accent, 0.7f));
                tabTitles.TryGetValue(key, out var t);
                L.Label(new Rect(r.x + 12 * s, r.y, w - 50 * s, h), UIKit.Caps(t ?? key),
                    St(10.5f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold));
                var close = new Rect(r.xMax - 32 * s, r.y + 5 * s, 24 * s, 24 * s);
                // The else keeps one click from both closing a tab and reopening its window.
                if (UIKit.GhostButton(close, "×")) { closeReq = key; RealmAudio.Play(Sfx.Click, 1f, 0.05f); }
                // the rest of the row is one click: open the window there again
                else if (GUI.Button(new Rect(r.x, r.y, w - 36 * s, h), GUIContent.none, GUIStyle.none))
                { WinOf(key).min = false; RealmAudio.Play(Sfx.Click, 1f, 0.05f); }
                x += w + gap;
            }
        }

        // true when the mouse is over any menu panel, so the game does not act on that click.
        // Taken from the panel rects recorded on the last Repaint.
        public static bool MouseOverPanel { get; private set; }

        /// <summary>
        /// Anything the menu is steering. Chop, Water and Tether are mouse buttons with nowhere
        /// to aim once the cursor is free: Escape in the settings panel, during a tour, or on a
        /// dead screen. One test, so a move can never act on those and cancel a tether or a swing.
        /// </summary>
        public static bool BlocksGameInput =>
            RealmGame.Current != RealmGame.State.Playing || PrayerOpen || showHelp || showSettings || showMap
            || ChatTyping || SearchTyping || Tutorial.Touring || bindingSlot >= 0;

        public static void Feed(string text, Color color, string icon = null)
        {
            feed.Add(new FeedItem { text = text, color = color, icon = icon, time = Time.time });
            // Keeps only the six newest messages.
            if (feed.Count > 6) feed.RemoveAt(0);
        }
        public static void Banner(string title, string subtitle, Color color)
        {
            bannerTitle = title;
            bannerSub = subtitle;
            bannerColor = color;
            bannerTime = Time.time;
        }

        void Start()
        {
            // settings first, or the very first frame draws at the default window size / language.
            RealmSettings.Load();
            Lang.Load();
            RealmSettings.Apply();
            UIKit.Init();
            mark = Resources.Load<Texture2D>("Branding/RealmMark");
            Admin.LoadRemembered();
            RefreshSaves();
        }

        void Update()
        {
            // Which panel is under the mouse right now, computed from last frame's rects:
            // Update runs first every frame, and Chop asks afterwards, so clicking a panel
            // no longer cuts whatever it is you are standing at.
            var mp = (Vector2)Input.mousePosition; mp.y = Screen.height - mp.y;
            bool over = false;
            // Uses the rects recorded on the last Repaint, because this frame's have not been
            // drawn yet.
            foreach (var r in panelRects) if (r.Contains(mp)) { over = true; break; }
            MouseOverPanel = over;

            // While typing, every key belongs to the text box, including Escape.
            if (ChatTyping || SearchTyping) return;   // those keys are for the message box
            if (Tutorial.Touring)
            {
                // The guided tour owns the screen, and none of the usual keys work underneath
                // it: nothing else should be openable or closable until they finish with it.
                if (Input.GetKeyDown(KeyCode.Escape)) { Tutorial.EndTour(); return; }
                if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.RightArrow)) { Tutorial.Next(); return; }
                if (Input.GetKeyDown(KeyCode.LeftArrow)) { Tutorial.Back(); return; }
                return;
            }

            // While a key is being bound, even Escape must reach the binder.
            if (bindingSlot >= 0) return;     // the next key is a bind, not a command
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Nested menu first: Escape closes just that, not the whole HUD.
                if (showInventory || showHelp || showMap || showSkills || showRoyal || showSpellbook || showStats || showMounts || TownOpen) { showMounts = false; showStats = false; showSpellbook = false; showRoyal = false; showSkills = false; showMap = false; showHelp = showInventory = false; bindingSlot = -1; CloseTown(); }
                else if (RealmGame.Current == RealmGame.State.ChooseClass && !showSettings)
                    RealmGame.Instance.LeaveGame(true);
                else { showSettings = !showSettings; RealmAudio.Play(Sfx.Click, 1f, 0.05f); if (!showSettings) SaveAll(); }
            }
            // Panel shortcuts only work during play with settings closed. Escape above still works
            // everywhere.
            if (RealmGame.Current != RealmGame.State.Playing || showSettings) return;

            // B stays for old muscle memory.
            if (Input.GetKeyDown(KeyCode.I) || Input.GetKeyDown(KeyCode.B)) { showInventory = !showInventory; RealmAudio.Play(Sfx.Click, 1f, 0.05f); }
            if (Input.GetKeyDown(KeyCode.M)) { showMap = !showMap; RealmAudio.Play(Sfx.Click, 1f, 0.05f); }
            if (Input.GetKeyDown(KeyCode.K)) { showSkills = !showSkills; RealmAudio.Play(Sfx.Click, 1f, 0.05f); }
            if (Input.GetKeyDown(KeyCode.N) && bindingSlot < 0) { showSpellbook = !showSpellbook; RealmAudio.Play(Sfx.Click, 1f, 0.05f); }
            if (Input.GetKeyDown(KeyCode.J)) { if (showRoyal && royalTab == 0) showRoyal = false; else OpenRoyal(0); }
            if (Input.GetKeyDown(KeyCode.P)) { if (showRoyal && royalTab == 1) showRoyal = false; else OpenRoyal(1); }
            if (Input.GetKeyDown(KeyCode.H) || Input.GetKeyDown(KeyCode.F1)) showHelp = !showHelp;
            if (Input.GetKeyDown(KeyCode.O)) { showSettings = true; settingsTab = 2; }
            if (Input.GetKeyDown(KeyCode.F2)) { showStats = !showStats; RealmAudio.Play(Sfx.Click, 1f, 0.05f); }
            if (Input.GetKeyDown(KeyCode.F3)) showPerf = !showPerf;
            UpdateTown(Hero.Instance);
        }

        static void SaveAll()
        {
            RealmSettings.Save();
            RealmAudio.SaveSettings();
        }

        // ----- drawing -----

        void OnGUI()
        {
            UIKit.Init();
            GUI.matrix = Matrix4x4.identity;
            // UI scale follows screen height from a 1080 baseline, clamped to 0.6–2. At 1440 that
            // gives 1.33; at 480 the 0.44 is raised to 0.6. Both are then multiplied by the
            // player's UiScale.
            s = Mathf.Clamp(Screen.height / 1080f, 0.6f, 2f) * RealmSettings.UiScale;
            UIKit.S = s;
            // Layout reads the rects recorded last frame, Repaint records this frame's for next.
            nextPanelRects.Clear();
            switch (RealmGame.Current)
            {
                case RealmGame.State.Title: DrawFrontDoor(); break;
                case RealmGame.State.ChooseClass: DrawHeroes(); break;
                case RealmGame.State.Playing: DrawPlaying(); break;
                case RealmGame.State.Dead: DrawPlaying(); DrawDeath(); break;
            }
            GUI.matrix = Matrix4x4.identity;
            if (showSettings) DrawSettings();
            // Drawn last so the tabs sit above the other panels.
            DrawWindowTabs();
            // The swap happens only on Repaint, so every other event pass keeps reading last
            // frame's panels.
            if (Event.current.type == EventType.Repaint)
            { panelRects.Clear(); panelRects.AddRange(nextPanelRects); }
        }

        /// <summary>Records a panel's rect so clicks on it stay out of the game world.</summary>
        Rect Block(Rect r)
        {
            nextPanelRects.Add(r);
            return r;
        }

        float M => 24f * s;
        Color Gold => UIKit.Accent;         // the skin's accent, not one hard-coded gold
        Color GoldHi => UIKit.Accent2;

        static GUIStyle St(float size, Color c, TextAnchor anchor = TextAnchor.MiddleLeft, UIKit.Face f = UIKit.Face.Body, bool wrap = false)
            => UIKit.Style(size, c, anchor, f, wrap);

        void Vignette(float strength)
        {
            UIKit.Fill(new Rect(0, 0, Screen.width, Screen.height), new Color(0, 0, 0, strength));
            UIKit.Fill(new Rect(0, Screen.height * 0.7f, Screen.width, Screen.height * 0.3f), new Color(0, 0, 0, strength * 0.6f));
        }

        /// <summary>A thin centred rule with a diamond in it: the house ornament, used under titles.</summary>
        void Ornament(float cx, float y, float w)
        {
            // Each half stops 10 units short of the centre, leaving a gap for the diamond.
            UIKit.HLine(cx - w / 2f, y, w / 2f - 10 * s, UIKit.A(Gold, 0.55f));
            UIKit.HLine(cx + 10 * s, y, w / 2f - 10 * s, UIKit.A(Gold, 0.55f));
            UIKit.Diamond(new Rect(cx - 5 * s, y - 5 * s, 10 * s, 10 * s), Gold);
        }

        /// <summary>An empty pill with its placeholder set at the left: the look of a text box.</summary>
        void Field(Rect r, string placeholder)
        {
            UIKit.Pill(r, UIKit.A(UIKit.Bg0, 0.7f), UIKit.Line2);
            L.Label(new Rect(r.x + 16 * s, r.y, r.width, r.height), placeholder,
                St(14, UIKit.Text3));
        }
    }
}

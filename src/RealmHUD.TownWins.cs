/*
 * Draws four town windows and the floating world labels for the HUD: the Slayer Circle with its
 * task card and reward shop, the dungeon finder, the waystone travel list, a small world-boss
 * tracker, and the name tags above nearby interactables. Each window is redrawn on every GUI pass
 * from live state in Slayer, ClassDungeons, Waystone and WorldBoss, with layout stepped down by a
 * running y value scaled by s. Buttons call straight into those systems. Before leaving for a
 * dungeon or another stone, the window first calls CloseTown. The tags depend on townWin being
 * None, and they share the tagOrder and tagRects lists, which are cleared and refilled on every
 * pass.
 */
using System;
using UnityEngine;

namespace Realm
{
    public partial class RealmHUD
    {
        /// <summary>The Slayer's Circle: master, points, current task, and the reward shop.</summary>
        void DrawSlayer(Hero hero)
        {
            // The window size is fixed in unscaled units, and every later offset is multiplied by
            // s so the whole layout scales together.
            float w = 1040 * s, h = 560 * s;
            // The master comes from the NPC the player is talking to; with no NPC, MasterById gets
            // null. The subtitle then depends on whether that master is regional.
            Slayer.Master master = Slayer.MasterById(townNpc != null ? townNpc.giverId : null);
            Rect r = Window(w, h, "The Slayer Circle",
                out bool close, master.regional
                    ? $"{master.name}  ·  {master.place}  ·  hunts for combat {master.lo}-{master.hi}  ·  +{master.bonus} bonus points a task"
                    : "Master Jaber  ·  every hunt makes you sharper; every streak makes you richer");
            if (close) { CloseTown(); return; }

            // Left column: status + task
            Rect left = new Rect(r.x + 30 * s, r.y + 104 * s, 470 * s, h - 130 * s);
            // my is the running top edge of the left column; each block below draws at my and then
            // moves it down.
            float my = left.y;

            Rect mi = new Rect(left.x, my, 64 * s, 64 * s);
            UIKit.Circle(mi, UIKit.Bg0);
            UIKit.Ring(mi, Gold);
            UIKit.DrawIcon(new Rect(mi.x + 15 * s, mi.y + 15 * s, 34 * s, 34 * s), "eagle-emblem", GoldHi);
            L.Label(new Rect(mi.xMax + 16 * s, my + 2 * s, 300 * s, 30 * s),
                $"Slayer level {Slayer.Level}", St(22, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold));
            int lvl = Slayer.Level;
            // Below max level the line shows progress inside the current level, e.g. Xp 160 with
            // XpFor(3)=100 and XpFor(4)=250 at level 3 gives "60 / 150 xp to level 4". At max
            // level it shows the raw total instead.
            string xpLine = lvl >= Slayer.MaxLevel
                ? $"{Slayer.Xp:N0} xp  ·  mastered"
                : $"{Slayer.Xp - Slayer.XpFor(lvl):N0} / {Slayer.XpFor(lvl + 1) - Slayer.XpFor(lvl):N0} xp to level {lvl + 1}";
            L.Label(new Rect(mi.xMax + 16 * s, my + 32 * s, 340 * s, 18 * s), xpLine, St(12, UIKit.Text2));
            UIKit.Bar(new Rect(mi.xMax + 16 * s, my + 54 * s, left.xMax - mi.xMax - 16 * s, 7 * s), Slayer.LevelProgress, Gold, GoldHi);
            my += 84 * s;

            // Tiles
            (string, string)[] tiles = { ("Points", Slayer.Points.ToString("N0")),
                                          ("Streak", Slayer.Streak.ToString()),
                                          ("Tasks done", Slayer.TasksDone.ToString()) };
            // Three tiles share the column width after two 10*s gaps, so each gets (width −
            // 20*s)/3.
            float tw = (left.width - 20 * s) / 3f;
            for (int i = 0; i < 3; i++)
            {
                Rect t = new Rect(left.x + i * (tw + 10 * s), my, tw, 62 * s);
                UIKit.Card(t);
                // Item2 is the big value and Item1 the caption under it; only the first tile,
                // Points, is drawn in the highlight gold.
                L.Label(new Rect(t.x, t.y + 8 * s, t.width, 26 * s), tiles[i].Item2, St(20, i == 0 ? GoldHi : UIKit.Text, TextAnchor.MiddleCenter, UIKit.Face.DisplayBold));
                L.Label(new Rect(t.x, t.y + 36 * s, t.width, 16 * s), UIKit.Caps(tiles[i].Item1), St(10, UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Bold));
            }
            my += 80 * s;

            SectionTitle(left.x, my, left.width, "Current task");
            my += 26 * s;
            // The card is 18 units taller only for a regional master with no task, which leaves
            // room for the party-size selector drawn in that branch.
            Rect task = new Rect(left.x, my, left.width, (master.regional && !Slayer.HasTask ? 168 : 150) * s);
            UIKit.Card(task, Slayer.HasTask);
            var cur = Slayer.Current;
            // A task is drawn only when HasTask is set and Current is non-null; if either is
            // missing, the offer branch is shown instead.
            if (Slayer.HasTask && cur != null)
            {
                // The party prefix comes from GroupNames indexed by the group number and appears
                // only for groups above 1, so solo tasks show just the monster name.
                L.Label(new Rect(task.x + 20 * s, task.y + 14 * s, task.width - 40 * s, 30 * s),
                    (Slayer.TaskGroup > 1 ? Slayer.GroupNames[Slayer.TaskGroup] + ": " : "") + Slayer.MonsterName(cur.type),
                    St(20, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold));
                // Uses the same rect as the title but is right-aligned, so the kill count sits on
                // the title's line.
                L.Label(new Rect(task.x + 20 * s, task.y + 14 * s, task.width - 40 * s, 30 * s),
                    $"{Slayer.TaskCount} / {Slayer.TaskTotal}", St(16, GoldHi, TextAnchor.MiddleRight, UIKit.Face.Bold));
                // The issuing master is looked up from TaskMaster, not from the master on screen,
                // so a task taken elsewhere still names who gave it.
                L.Label(new Rect(task.x + 20 * s, task.y + 44 * s, task.width - 40 * s, 18 * s),
                    cur.where + "  ·  from " + Slayer.MasterById(Slayer.TaskMaster).name, St(12.5f, UIKit.Text2));
                UIKit.Bar(new Rect(task.x + 20 * s, task.y + 70 * s, task.width - 40 * s, 8 * s),
                    Slayer.TaskCount / (float)Mathf.Max(1, Slayer.TaskTotal), Gold, GoldHi);
                L.Label(new Rect(task.x + 20 * s, task.y + 84 * s, task.width - 40 * s, 18 * s),
                    "Slayer's edge: +15% damage to them while on task",
                    St(11.5f, UIKit.Accent2, TextAnchor.MiddleLeft, UIKit.Face.Body));
                float gw = (task.width - 50 * s) / 2f;
                // Skip is enabled only when Points reach SkipCost. The two buttons map
                // Cancel(true) to the paid skip and Cancel(false) to the drop that, by its label,
                // resets the streak.
                if (UIKit.GhostButton(new Rect(task.x + 20 * s, task.yMax - 46 * s, gw, 36 * s), "Skip  ·  20 points", Slayer.Points >= Slayer.SkipCost))
                    Slayer.Cancel(true);
                if (UIKit.GhostButton(new Rect(task.x + 30 * s + gw, task.yMax - 46 * s, gw, 36 * s), "Drop  ·  resets streak"))
                    Slayer.Cancel(false);
            }
            else
            {
                if (master.regional)
                {
                    L.Label(new Rect(task.x + 20 * s, task.y + 12 * s, task.width - 40 * s, 20 * s),
                        "“Out here we hunt in company. Bring friends, earn more.”", St(13, UIKit.Text2, TextAnchor.UpperLeft, UIKit.Face.Body, true));
                    // slayerGroup is stored 1-based (1 solo, 2 duo, 3 trio) while Segmented works
                    // 0-based. The value is shifted down going in and back up coming out, and it
                    // lives in a field so the choice holds between frames.
                    slayerGroup = UIKit.Segmented(new Rect(task.x + 20 * s, task.y + 38 * s, task.width - 40 * s, 30 * s),
                        new[] { "Solo", "Duo  ·  1.6× count", "Trio  ·  2.2× count" }, slayerGroup - 1) + 1;
                    L.Label(new Rect(task.x + 20 * s, task.y + 72 * s, task.width - 40 * s, 18 * s),
                        slayerGroup == 1 ? "Regular count, regular pay (plus the regional bonus)."
                        : $"Points and gold ×{Slayer.RewardMult(slayerGroup):0.0}. Your party's kills will count once the online server is up; for now you can take it on solo.",
                        St(11, UIKit.Text3, TextAnchor.UpperLeft, UIKit.Face.Body, true));
                }
                else
                {
                    L.Label(new Rect(task.x + 20 * s, task.y + 16 * s, task.width - 40 * s, 44 * s),
                        "“The Circle never sleeps. I have a hunt that fits you. Go, and come back with your count.”",
                        St(13.5f, UIKit.Text2, TextAnchor.UpperLeft, UIKit.Face.Body, true));
                }
                // Assign receives the hero, the master on screen and the current slayerGroup
                // field.
                if (UIKit.GoldButton(new Rect(task.x + 20 * s, task.yMax - 52 * s, task.width - 40 * s, 42 * s), "Get a Slayer task", true))
                    Slayer.Assign(hero, master, slayerGroup);
            }
            // Layout picks up below the card, whichever height it was given.
            my = task.yMax + 14 * s;

            // Finds the first hunt, in list order, that is still locked by either Slayer level or
            // hero level. The loop stops at that hunt; with none locked, next stays null.
            Slayer.Hunt next = null;
            foreach (var hn in Slayer.Hunts)
                if (hn.minSlayerLevel > Slayer.Level || hn.minHeroLevel > hero.level) { next = hn; break; }
            // The combat requirement is added only when hero level is one of the blockers,
            // converted to a combat level through Combat.ToCombat.
            string note = next != null
                ? $"Next hunt unlocks: {Slayer.MonsterName(next.type)} at Slayer {next.minSlayerLevel}{(next.minHeroLevel > hero.level ? $", combat {Combat.ToCombat(next.minHeroLevel)}" : "")}"
                : "Every hunt in the Realm is open to you.";
            L.Label(new Rect(left.x, my, left.width, 18 * s), note, St(12, UIKit.Text3));
            L.Label(new Rect(left.x, my + 18 * s, left.width, 18 * s), "Bonus points on every 5th task in a row (×3) and every 10th (×5).", St(12, UIKit.Text3));

            // Right: the shop
            Rect rwd = new Rect(r.x + 540 * s, r.y + 104 * s, w - 570 * s, h - 130 * s);
            UIKit.VLine(rwd.x - 20 * s, rwd.y, rwd.height, UIKit.Line);
            // The header's right side shows the current point balance, so costs below can be
            // compared at a glance.
            SectionTitle(rwd.x, rwd.y, rwd.width, "The Circle's rewards", $"{Slayer.Points:N0} points");
            float ry = rwd.y + 28 * s;
            // Each reward row is 84*s tall and ry steps 94*s, leaving a 10*s gap between rows.
            foreach (var rw in Slayer.Rewards)
            {
                // A reward is locked below its minLevel. Locking swaps the icon for a padlock,
                // dims the colours, replaces the description with the level needed, and turns off
                // the hover highlight.
                bool locked = Slayer.Level < rw.minLevel;
                Rect row = new Rect(rwd.x, ry, rwd.width, 84 * s);
                UIKit.Card(row, false, row.Contains(Event.current.mousePosition) && !locked);
                Rect ic = new Rect(row.x + 14 * s, row.y + 16 * s, 52 * s, 52 * s);
                UIKit.Pill(ic, UIKit.Bg0, UIKit.A(Gold, locked ? 0.25f : 0.6f));
                UIKit.DrawIcon(new Rect(ic.x + 11 * s, ic.y + 11 * s, 30 * s, 30 * s), locked ? "padlock" : rw.icon, locked ? UIKit.Text3 : GoldHi);
                L.Label(new Rect(ic.xMax + 14 * s, row.y + 16 * s, 230 * s, 22 * s), rw.name, St(15, locked ? UIKit.Text2 : UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold));
                L.Label(new Rect(ic.xMax + 14 * s, row.y + 40 * s, 240 * s, 32 * s),
                    locked ? $"Needs Slayer level {rw.minLevel}" : rw.desc, St(12, UIKit.Text3, TextAnchor.UpperLeft, UIKit.Face.Body, true));
                // Buy is reachable only for an unlocked reward the player can afford.
                if (UIKit.GoldButton(new Rect(row.xMax - 130 * s, row.y + 22 * s, 116 * s, 40 * s), $"{rw.cost} pts", !locked && Slayer.Points >= rw.cost))
                    Slayer.Buy(hero, rw);
                ry += 94 * s;
            }
        }

        // =================================================================
        //  DUNGEON FINDER
        // =================================================================

        public static void OpenDungeons()
        {
            // Every other town context is cleared, so only the dungeon finder shows and no NPC,
            // stone, fire or station state carries into it.
            townNpc = null; townStone = null; townFire = null; townStation = null;
            townWin = TownWin.Dungeons;
            RealmAudio.Play(Sfx.Click, 1f, 0.05f);
        }

        void DrawDungeons(Hero hero)
        {
            float w = 980 * s, h = 660 * s;
            Rect r = Window(w, h, "Dungeon finder", out bool close, "The Hollow Cave, and the four class dungeons (Hard): each built for one school");
            if (close) { CloseTown(); return; }

            // x and cw give the content column inside 30*s side margins; y steps down one card at
            // a time.
            float x = r.x + 30 * s, cw = w - 60 * s;
            float y = r.y + 100 * s;

            // The Hollow Cave leads the list; it opens at combat 15.
            {
                Rect hr = new Rect(x, y, cw, 96 * s);
                // The cave opens at combat level 15 or whenever Admin.Unlocked is set; open drives
                // both the requirement line's colour and the Enter button.
                bool open = Admin.Unlocked || hero.CombatLevel >= 15;
                UIKit.Card(hr, false, hr.Contains(Event.current.mousePosition));
                L.Label(new Rect(hr.x + 18 * s, hr.y + 10 * s, 500 * s, 24 * s), "The Hollow Cave", St(17, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold));
                L.Label(new Rect(hr.x + 18 * s, hr.y + 36 * s, 620 * s, 36 * s),
                    "Under the mountains north-west of the Dunes. Bats, sandstone golems, and the Hollow King on his throne. Drops the Crown of the Hollow King.",
                    St(12, UIKit.Text2, TextAnchor.UpperLeft, UIKit.Face.Body, true));
                L.Label(new Rect(hr.x + 18 * s, hr.y + 72 * s, 400 * s, 18 * s), "Combat 15  ·  or walk in from the cave mouth",
                    St(11.5f, open ? UIKit.Ok : UIKit.Danger, TextAnchor.MiddleLeft, UIKit.Face.Bold));
                // GearScore.Recommended gives a target for the hero's class, and GearScore.Rate
                // turns the player's total against that target into the label colour.
                int gHc = GearScore.Recommended(4, hero.def.id), gmHc = GearScore.Total(hero);
                L.Label(new Rect(hr.xMax - 420 * s, hr.y + 72 * s, 250 * s, 18 * s), $"Gear Score {gmHc:N0} / {gHc:N0} recommended", St(11.5f, GearScore.Rate(gmHc, gHc), TextAnchor.MiddleRight, UIKit.Face.Bold));
                if (UIKit.GoldButton(new Rect(hr.xMax - 150 * s, hr.y + 28 * s, 132 * s, 40 * s), "Enter", open))
                {
                    // The town window is closed before the travel coroutine starts.
                    CloseTown();
                    // Travel runs as a coroutine on the RealmGame instance and lands 2 units along
                    // −z from the cave centre.
                    RealmGame.Instance.StartCoroutine(Waystone.TravelTo(hero, Regions.HollowCaveCenter + new Vector3(0f, 0f, -2f), "The Hollow Cave", "Something old has woken under the mountains", "hollowcave"));
                }
                y += 106 * s;
            }

            // CanEnter is checked once per draw and gates every class dungeon alike. Its reason is
            // kept for the warning at the bottom of the window.
            bool canEnter = ClassDungeons.CanEnter(out string why);
            foreach (var d in ClassDungeons.All)
            {
                Rect row = new Rect(x, y, cw, 104 * s);
                // A dungeon is marked as the player's own when its focus matches the combat line
                // of the hero's class. That highlights the card and adds "you" to the line name.
                bool mine = Combat.LineOf(hero.def.id) == d.focus;
                UIKit.Card(row, mine, row.Contains(Event.current.mousePosition));

                L.Label(new Rect(row.x + 18 * s, row.y + 8 * s, 500 * s, 24 * s), d.name, St(17, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold));
                // Shares the name's row but is right-aligned and stops 190*s short of the edge,
                // keeping it clear of the Enter button.
                L.Label(new Rect(row.x + 18 * s, row.y + 8 * s, row.width - 190 * s, 24 * s),
                    "Built for the " + ClassDungeons.LineName(d.focus) + (mine ? "  ·  you" : ""),
                    St(12, mine ? GoldHi : UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Bold));
                L.Label(new Rect(row.x + 18 * s, row.y + 32 * s, row.width - 200 * s, 34 * s), d.lore, St(12, UIKit.Text2, TextAnchor.UpperLeft, UIKit.Face.Body, true));
                L.Label(new Rect(row.x + 18 * s, row.y + 66 * s, row.width - 200 * s, 34 * s), ClassDungeons.DropPreview(d), St(11, UIKit.Text3, TextAnchor.UpperLeft, UIKit.Face.Body, true));
                int gCd = GearScore.Recommended(13, hero.def.id), gmCd = GearScore.Total(hero);
                L.Label(new Rect(row.xMax - 168 * s, row.y + 78 * s, 150 * s, 18 * s), $"GS {gmCd:N0} / {gCd:N0}", St(11, GearScore.Rate(gmCd, gCd), TextAnchor.MiddleCenter, UIKit.Face.Bold));

                if (UIKit.GoldButton(new Rect(row.xMax - 150 * s, row.y + 32 * s, 132 * s, 40 * s), "Enter", canEnter))
                {
                    CloseTown();
                    ClassDungeons.Enter(hero, d);
                }
                y += 112 * s;
            }
            // When entry is blocked, the reason from CanEnter is shown once, pinned near the
            // window's bottom edge.
            if (!canEnter)
                L.Label(new Rect(x, r.yMax - 34 * s, cw, 20 * s), "Class dungeons: " + why, St(12.5f, UIKit.Danger, TextAnchor.MiddleCenter, UIKit.Face.Bold));
        }

        /// <summary>A live readout of the world boss while it is up.</summary>
        void DrawWorldBossTracker(Hero hero)
        {
            // Nothing is drawn while no world boss is active, so Current is read only when Active
            // is set.
            if (!WorldBoss.Active)
                return;
            var boss = WorldBoss.Current;

            float w = 300 * s, h = 92 * s;
            // The panel is anchored to the bottom-right corner, M from the right and 300*s above
            // the bottom margin.
            Rect r = Block(new Rect(Screen.width - w - M, Screen.height - M - 300 * s, w, h));
            UIKit.Panel(r, 1f);
            L.Label(new Rect(r.x + 16 * s, r.y + 10 * s, w - 32 * s, 18 * s), UIKit.Caps("World boss"),
                St(10.5f, new Color(1f, 0.45f, 0.45f), TextAnchor.MiddleLeft, UIKit.Face.Bold));
            L.Label(new Rect(r.x + 16 * s, r.y + 26 * s, w - 32 * s, 20 * s), boss.displayName,
                St(14, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold));
            UIKit.HealthBar(new Rect(r.x + 16 * s, r.y + 52 * s, w - 32 * s, 7 * s), boss.Health.Fraction, null);

            // Straight-line distance in world units between boss and hero.
            float dist = (boss.transform.position - hero.transform.position).magnitude;
            // The distance is shown only while Regions.InDesert reports the hero inside; otherwise
            // the fixed text "In the Dunes" is shown.
            L.Label(new Rect(r.x + 16 * s, r.y + 64 * s, 150 * s, 20 * s),
                Regions.InDesert(hero.transform.position) ? $"{dist:0} m away" : "In the Dunes",
                St(11.5f, UIKit.Text3));
            if (UIKit.GhostButton(new Rect(r.xMax - 116 * s, r.y + 62 * s, 100 * s, 24 * s), "Teleport"))
                WorldBoss.TeleportTo(hero);
        }

        /// <summary>
        /// The waystone's travel list: every live stone in two columns, then the
        /// destinations still to come.
        /// </summary>
        void DrawTravel(Hero hero)
        {
            int n = 0;
            // Only non-null stones are counted, matching the loop below that skips nulls, so the
            // content height fits the cards actually drawn.
            foreach (var wsn in Waystone.All) if (wsn != null) n++;
            // Rounds up for two columns, e.g. 5 stones give (5+1)/2 = 3 rows.
            int rows = (n + 1) / 2;                                // two columns
            float row = 62 * s, gap = 8 * s;
            // The scroll content is the stone grid, plus 36*s for the section heading and its gap,
            // plus 54*s per upcoming destination.
            float contentH = rows * (row + gap) + 36 * s + SoonDestinations.Length * 54 * s;

            float w = Mathf.Min(900 * s, Screen.width - 40 * s);
            // Width and height are capped to the screen, the height at 86% of it; extra content
            // scrolls instead of growing the window.
            float h = Mathf.Min(150 * s + contentH, Screen.height * 0.86f);
            Rect r = Window(w, h, "Waystone", out bool close,
                townStone != null ? "You stand at the " + townStone.displayName + " waystone. Where to?" : "");
            if (close) { CloseTown(); return; }

            float x = r.x + 30 * s, cw = w - 60 * s;
            Rect area = new Rect(x, r.y + 96 * s, cw, r.yMax - (r.y + 96 * s) - 20 * s);
            // When the content is taller than the visible area, 18*s is held back for the vertical
            // scrollbar so the cards do not sit under it.
            float innerW = contentH > area.height ? cw - 18 * s : cw;
            float colW = (innerW - 12 * s) / 2f;

            // Everything up to EndScrollView is laid out in scroll-view coordinates, so rects
            // start from 0,0 and not from the window.
            travelScroll = GUI.BeginScrollView(area, travelScroll, new Rect(0, 0, innerW, contentH));
            Waystone go = null;
            int live = 0;
            foreach (var wsn in Waystone.All)
            {
                if (wsn == null) continue;
                // The stone the player stands at is dimmed, gets no hover highlight, and shows a
                // label in place of a Travel button.
                bool here = wsn == townStone;

                // live counts only drawn stones. live % 2 picks the column and live / 2 the row,
                // so the third live stone (live = 2) lands in column 0, row 1.
                Rect pr = new Rect((live % 2) * (colW + 12 * s), (live / 2) * (row + gap), colW, row);
                live++;
                UIKit.Card(pr, here, pr.Contains(Event.current.mousePosition) && !here);
                Rect badge = new Rect(pr.x + 10 * s, pr.y + 11 * s, 40 * s, 40 * s);
                UIKit.Circle(badge, UIKit.Bg0);
                UIKit.Ring(badge, here ? UIKit.Line2 : Gold);
                // A few known ids get their own icons; any other id falls back to the map icon.
                UIKit.DrawIcon(new Rect(badge.x + 9 * s, badge.y + 9 * s, 22 * s, 22 * s),
                    wsn.id == "castle" ? "castle" : wsn.id == "park" ? "eagle-emblem" : wsn.id == "corniche" ? "two-coins" : wsn.id == "alain" ? "anvil" : "treasure-map",
                    here ? UIKit.Text3 : GoldHi);
                float tx = badge.xMax + 12 * s, tw = pr.xMax - 112 * s - tx;
                L.Label(new Rect(tx, pr.y + 10 * s, tw, 22 * s), wsn.displayName, St(14, here ? UIKit.Text2 : UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold));
                L.Label(new Rect(tx, pr.y + 32 * s, tw, 18 * s), wsn.subtitle, St(11, UIKit.Text3));
                Rect btn = new Rect(pr.xMax - 104 * s, pr.y + 14 * s, 94 * s, 34 * s);
                if (here)
                    L.Label(btn, "You are here", St(11.5f, UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                else if (UIKit.GoldButton(btn, "Travel", true))
                    go = wsn;
            }
            // Destinations still to come, each with where it will be.
            float sy = rows * (row + gap) + 8 * s;
            // The upcoming list starts below the last grid row, whatever the column count left it
            // at.
            SectionTitle(0, sy, innerW, "Coming to the Realm");
            sy += 28 * s;
            foreach (var (name, where) in SoonDestinations)
            {
                Rect pr = new Rect(0, sy, innerW, 46 * s);
                UIKit.Card(pr);
                UIKit.DrawIcon(new Rect(pr.x + 18 * s, pr.y + 15 * s, 16 * s, 16 * s), "padlock", UIKit.Text3);
                L.Label(new Rect(pr.x + 50 * s, pr.y + 4 * s, innerW - 60 * s, 20 * s), name, St(13.5f, UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Bold));
                L.Label(new Rect(pr.x + 50 * s, pr.y + 24 * s, innerW - 60 * s, 18 * s), where, St(11, UIKit.Text3));
                sy += 54 * s;
            }
            // The chosen stone was only recorded inside the loop. Closing and travelling happen
            // after EndScrollView, so the Begin/End pair stays matched on this pass.
            GUI.EndScrollView();

            if (go != null) { CloseTown(); RealmGame.Instance.Travel(go); }
        }

        /// <summary>A small floating label above each thing you can stand next to.</summary>
        void DrawTownTags(Hero hero, Camera cam)
        {
            // Tags are hidden whenever any town window is open.
            if (townWin != TownWin.None) return;

            Vector3 hp = hero.transform.position;
            tagOrder.Clear();
            // The second test uses Unity's overloaded null check to drop destroyed objects that a
            // plain reference test would still see. The range test compares squared distances, so
            // no square root is taken.
            foreach (var a in Interactables.All)
                if (a != null && a as UnityEngine.Object != null && (a.Position - hp).sqrMagnitude < TagRange * TagRange)
                    tagOrder.Add(a);

            // Sorting nearest first means the tag cap and the overlap test below both favour the
            // closest things.
            tagOrder.Sort((a, b) => (a.Position - hp).sqrMagnitude.CompareTo((b.Position - hp).sqrMagnitude));

            tagRects.Clear();
            foreach (var a in tagOrder)
            {
                // The cap counts tags actually placed in tagRects, so candidates skipped for
                // range, facing or overlap do not use up a slot.
                if (tagRects.Count >= MaxTags) break;                                   // hard cap: clear, never cluttered
                float d = (a.Position - hp).magnitude;

                string what, sub;
                // A space means no marker; any other character is drawn in a bobbing badge above
                // the tag.
                char hail = ' ';
                float rise = 3.1f;
                switch (a)
                {
                    case TownNpc npc:
                        what = npc.role == NpcRole.QuestBoard ? "Quest board" : npc.displayName;
                        sub = npc.title ?? "";
                        // A quest giver's marker comes from QuestLog.Marker for the hero's level;
                        // a Slayer master shows '!' only when no task is held.
                        if (npc.role == NpcRole.QuestGiver) hail = QuestLog.Marker(npc.giverId, hero.level);
                        if (npc.role == NpcRole.SlayerMaster && !Slayer.HasTask) hail = '!';
                        if (npc.role == NpcRole.Contracts)
                        {
                            // Today's contracts are made sure of before they are read.
                            Contracts.EnsureToday(hero);
                            bool waiting = false, fresh = false;
                            foreach (var contract in Contracts.Today)
                            {
                                // '?' means a contract reached its count but is unclaimed, and it
                                // wins over '!', which means a contract has no progress yet. For
                                // example, one finished-unclaimed and one untouched contract give
                                // '?'.
                                if (!contract.claimed && contract.progress >= contract.count) waiting = true;
                                if (contract.progress == 0) fresh = true;
                            }
                            if (waiting) hail = '?';
                            else if (fresh) hail = '!';
                        }
                        if (npc.role == NpcRole.QuestBoard)
                        {
                            rise = 2.9f;
                            // The board shows '!' if any giver's marker is '!', and it sits lower
                            // than a person's tag.
                            foreach (var giver in QuestLog.Givers.Keys)
                                if (QuestLog.Marker(giver, hero.level) == '!') hail = '!';
                        }
                        break;
                    case Waystone w: what = w.displayName; sub = "Waystone"; rise = 5.2f; break;
                    // A door titled "The Corniche" is labelled as the stair back out; every other
                    // door is labelled as the South Gate.
                    case DungeonDoor g: what = g.title == "The Corniche" ? "Stair to the Corniche" : "The South Gate"; sub = g.title == "The Corniche" ? "Way out" : "Dungeon  ·  level 10+"; rise = 4f; break;
                    case TreasureChest tc: what = "Treasure chest"; sub = "Treasure"; rise = 1.8f; break;
                    case GatherNode gn:
                        // Gather nodes and cooking fires are tagged only within 14 units, and
                        // workstations within 16, a shorter range than the main TagRange filter.
                        if (d > 14f) continue;
                        what = gn.Label;
                        sub = gn.Ready ? $"{Skills.Names[(int)gn.skill]}  ·  Lv {gn.MinLevel}" : "Resting";
                        // Height above the node depends on its skill: 6.2 for Harvesting and 1.4
                        // for all others.
                        rise = gn.skill == SkillId.Harvesting ? 6.2f : 1.4f;
                        break;
                    case CookingFire _: if (d > 14f) continue; what = "Cooking fire"; sub = "Culinary"; rise = 1.8f; break;
                    case MealShop meal: what = meal.displayName; sub = meal.kind == "cafeteria" ? "Sandwiches and drinks" : "Snacks and drinks"; rise = 5.4f; break;
                    case DungeonGate gate: what = "Dungeon Gate"; sub = "Dungeon finder"; rise = 5.6f; break;
                    case Workstation ws:
                        if (d > 16f) continue;
                        what = ws.kind == StationKind.Loom ? "Loom and jeweller's bench"
                             : ws.kind == StationKind.Brazier ? "Brazier"
                             : ws.kind == StationKind.Anvil ? "Anvil"
                             : ws.kind == StationKind.Furnace ? "Furnace" : "Bowyer's bench";
                        sub = Skills.Names[(int)ws.Skill];
                        rise = ws.kind == StationKind.Brazier ? 2.4f
                             : ws.kind == StationKind.Furnace ? 3.2f
                             : ws.kind == StationKind.Anvil ? 1.8f : 2.2f;
                        break;
                    // Any interactable type not listed here gets no tag.
                    default: continue;
                }

                Vector3 head = a.Position + Vector3.up * rise;
                Vector3 sp = cam.WorldToScreenPoint(head);
                // A negative z means the point is behind the camera, where the screen projection
                // would be mirrored.
                if (sp.z < 0f) continue;

                // Fades with distance: with TagRange above 16, anything at 16 or closer is fully
                // opaque and the tag reaches zero at TagRange.
                float strength = Mathf.Clamp01((TagRange - d) / (TagRange - 16f));
                GUIStyle f = St(12, UIKit.A(GoldHi, strength), TextAnchor.MiddleCenter, UIKit.Face.DisplayBold);
                // The pill fits the title's measured width but is never under 96*s, plus 28*s of
                // padding.
                float tw = Mathf.Max(f.CalcSize(new GUIContent(what)).x, 96 * s) + 28 * s;
                // GUI y runs downward while screen-point y runs upward, hence Screen.height −
                // sp.y.
                Rect rr = new Rect(sp.x - tw / 2f, Screen.height - sp.y - 24 * s, tw, 38 * s);

                bool crowded = false;
                // Because tags are placed nearest first, a farther tag that would overlap an
                // already placed one is dropped.
                foreach (Rect other in tagRects) if (other.Overlaps(rr)) { crowded = true; break; }
                if (crowded) continue;
                tagRects.Add(rr);

                UIKit.Pill(rr, UIKit.A(UIKit.Bg0, 0.8f * strength), UIKit.A(UIKit.Accent, 0.45f * strength));
                L.Label(new Rect(rr.x, rr.y + 3 * s, rr.width, 20 * s), what, f);
                L.Label(new Rect(rr.x, rr.y + 21 * s, rr.width, 14 * s), UIKit.Caps(sub), St(10, UIKit.A(UIKit.Text2, strength), TextAnchor.MiddleCenter, UIKit.Face.Bold));

                if (hail != ' ')
                {
                    // The marker bobs ±3*s on a sine of time, cycling about every two seconds.
                    float bob = Mathf.Sin(Time.time * 3f) * 3f * s;
                    Rect mk = new Rect(sp.x - 16 * s, rr.y - 40 * s + bob, 32 * s, 32 * s);
                    UIKit.GlowRect(mk, UIKit.A(GoldHi, 0.4f * strength), 10);
                    UIKit.Circle(mk, UIKit.A(Gold, strength));
                    UIKit.Ring(mk, UIKit.A(GoldHi, strength));
                    L.Label(mk, hail.ToString(), St(19, UIKit.A(UIKit.OnGold, strength), TextAnchor.MiddleCenter, UIKit.Face.Bold));
                }
            }
        }
    }
}

/*
 * Draws several windows and panels of the realm's immediate-mode GUI: the support ticket desk, the
 * Qowm clan panel, the inbox, the 1-99 skilling guide, and the house screens (estate agent,
 * sawmill, ledger and the furnishing spots). Each Draw method is called once per GUI pass and
 * reads live state from static services such as RealmSupport, Social, Skills and House. Each
 * method keeps its UI state in fields shared across frames (open ticket index, draft text, scroll
 * positions, selected tabs, townWin and houseNote). Most actions call a service and show the
 * string it returns in chatNote or houseNote. The static Open methods set that shared state so a
 * later pass draws the right window.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    // The realm's immediate-mode GUI.
    public partial class RealmHUD : MonoBehaviour
    {
        // ---------- support ----------
        void DrawSupport(Rect body)
        {
            // The support panel has three states. Without a postable account it shows only a
            // notice. With tkOpen pointing at a valid ticket it shows that ticket's thread.
            // Otherwise it shows the new-ticket form and the ticket list.
            float x = body.x, w = body.width, y = body.y;
            if (!RealmNet.CanPost)
            {
                L.Label(new Rect(x, y + 10 * s, w, 40 * s), "Sign in with an account to contact Realm support.", St(12.5f, UIKit.Text2, TextAnchor.UpperLeft, UIKit.Face.Body, true));
                return;
            }
            var tickets = RealmSupport.Tickets;
            // tkOpen is -1 when no ticket is open. The upper bound check means an index left over
            // from a longer ticket list falls through to the list view instead of throwing.
            if (tkOpen >= 0 && tkOpen < tickets.Count)
            {
                var t = tickets[tkOpen];
                // Going back returns right away, so nothing more of the thread is drawn this
                // frame; the list appears on the next pass.
                if (UIKit.Link(new Rect(x, y, 80 * s, 18 * s), "‹ Back", TextAnchor.MiddleLeft)) { tkOpen = -1; return; }
                L.Label(new Rect(x + 80 * s, y, w - 80 * s, 18 * s), t.@ref + " · " + t.status, St(11.5f, UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Body, false));
                y += 22 * s;
                L.Label(new Rect(x, y, w, 20 * s), t.subject, St(13f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold, false)); y += 24 * s;
                var area = new Rect(x, y, w, body.yMax - y - 40 * s);
                // The content height must match the per-message step below (58*s each: a 52*s
                // bubble plus a 6*s gap). For example, 5 messages give 290*s of scrollable
                // content.
                float ch = t.messages.Count * 58 * s;
                tkScroll = GUI.BeginScrollView(area, tkScroll, new Rect(0, 0, w - 14 * s, ch));
                float ty = 0;
                foreach (var m in t.messages)
                {
                    // Staff messages are indented 30*s from the left, so the two sides of the
                    // conversation are told apart by position as well as colour.
                    var bub = new Rect(m.staff ? 30 * s : 0, ty, w - 44 * s, 52 * s);
                    UIKit.Pill(bub, m.staff ? UIKit.A(Gold, 0.12f) : UIKit.Bg1, m.staff ? UIKit.A(Gold, 0.4f) : UIKit.Line);
                    L.Label(new Rect(bub.x + 8 * s, bub.y + 2 * s, bub.width - 16 * s, 16 * s), m.staff ? "Realm support" : "You", St(10.5f, m.staff ? GoldHi : UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
                    L.Label(new Rect(bub.x + 8 * s, bub.y + 18 * s, bub.width - 16 * s, 32 * s), Esc(m.text), St(12f, UIKit.Text, TextAnchor.UpperLeft, UIKit.Face.Body, true));
                    ty += 58 * s;
                }
                GUI.EndScrollView();
                var box = new Rect(x, body.yMax - 32 * s, w - 74 * s, 28 * s);
                UIKit.Pill(box, UIKit.Bg1, UIKit.Line2);
                // The reply draft is capped at 600 characters and kept in tkReply across frames,
                // so it survives redraws until it is sent.
                tkReply = GUI.TextField(new Rect(box.x + 8 * s, box.y, box.width - 16 * s, box.height), tkReply ?? "", 600,
                    St(12.5f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
                if (UIKit.GoldButton(new Rect(box.xMax + 6 * s, box.y, 68 * s, 28 * s), "Send", true) && !string.IsNullOrWhiteSpace(tkReply))
                {
                    // The draft is copied and cleared before the asynchronous call, so a second
                    // click cannot resend the same text. The callback writes whatever value it
                    // receives into chatNote.
                    string msg = tkReply; tkReply = "";
                    RealmSupport.Reply(t.@ref, msg, err => chatNote = err);
                }
                return;
            }
            // the box
            L.Label(new Rect(x, y, w, 18 * s), "Ask Realm support", St(12.5f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold, false)); y += 22 * s;
            var cats = RealmSupport.TicketCategories;
            // Each click advances to the next category and wraps at the end. With 3 categories,
            // index 2 goes back to 0.
            if (UIKit.GhostButton(new Rect(x, y, w * 0.4f, 24 * s), cats[tkCat] + "  ›")) tkCat = (tkCat + 1) % cats.Length;
            var sr = new Rect(x + w * 0.42f, y, w * 0.58f, 24 * s);
            UIKit.Pill(sr, UIKit.Bg1, UIKit.Line2);
            // The subject is limited to 100 characters. The grey "Subject" label is drawn over the
            // field only while it is empty, acting as a placeholder.
            tkSubject = GUI.TextField(new Rect(sr.x + 6 * s, sr.y, sr.width - 12 * s, sr.height), tkSubject ?? "", 100, St(12f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
            if (string.IsNullOrEmpty(tkSubject)) L.Label(new Rect(sr.x + 8 * s, sr.y, sr.width, sr.height), "Subject", St(12f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
            y += 30 * s;
            var br = new Rect(x, y, w, 50 * s);
            UIKit.Pill(br, UIKit.Bg1, UIKit.Line2);
            // The body allows up to 2000 characters and wraps. Like the subject, it gets an
            // overlay placeholder when empty.
            tkText = GUI.TextArea(new Rect(br.x + 6 * s, br.y + 4 * s, br.width - 12 * s, br.height - 8 * s), tkText ?? "", 2000, St(12f, UIKit.Text, TextAnchor.UpperLeft, UIKit.Face.Body, true));
            if (string.IsNullOrEmpty(tkText)) L.Label(new Rect(br.x + 8 * s, br.y + 4 * s, br.width, 18 * s), "Tell us what happened", St(12f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
            y += 56 * s;
            // Sending needs both subject and body to hold non-whitespace text; otherwise the click
            // does nothing.
            if (UIKit.GoldButton(new Rect(x, y, w, 26 * s), "Send to support", true) && !string.IsNullOrWhiteSpace(tkSubject) && !string.IsNullOrWhiteSpace(tkText))
            {
                RealmSupport.NewTicket(cats[tkCat], tkSubject, tkText, err =>
                {
                    // On error the message is shown and both drafts are kept so the player can
                    // retry. Only a null error clears them.
                    chatNote = err ?? "Sent. Staff replies appear here.";
                    if (err == null) { tkSubject = tkText = ""; }
                });
            }
            y += 34 * s;
            L.Label(new Rect(x, y, w, 18 * s), RealmSupport.TicketsNote.Length > 0 ? RealmSupport.TicketsNote : "Your requests", St(11.5f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
            y += 20 * s;
            // There is no scroll view here. Rows stop once y comes within 24*s of the body's
            // bottom, so tickets that do not fit are simply not listed.
            for (int i = 0; i < tickets.Count && y < body.yMax - 24 * s; i++, y += 28 * s)
            {
                var row = new Rect(x, y, w, 24 * s);
                // The empty ghost button is the clickable row background, and the labels are drawn
                // over it. Setting the scroll far past the end lets the scroll view clamp to the
                // bottom, so the thread opens on its latest message.
                if (UIKit.GhostButton(row, "")) { tkOpen = i; tkScroll = new Vector2(0, 1e6f); }
                L.Label(new Rect(row.x + 8 * s, row.y, row.width * 0.6f, row.height), tickets[i].subject, St(12f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
                // The status text is right-aligned over the same row; "answered" is picked out in
                // gold.
                L.Label(new Rect(row.x, row.y, row.width - 8 * s, row.height), tickets[i].status, St(11f, tickets[i].status == "answered" ? GoldHi : UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Bold, false));
            }
        }

        // ---------- qowm ----------
        // A Qowm is a group of friends: their own chat, and the people you take into
        // a dungeon. One at a time: found one, or join one by invite.
        void DrawQowm(Rect body, Rect input)
        {
            var qowm = Social.MyQowm;
            // With no Qowm the panel offers only founding one. The button is enabled only when
            // RealmNet.CanPost, and the string FoundQowm returns becomes the chat note.
            if (qowm == null)
            {
                L.Label(new Rect(body.x, body.y + 10 * s, body.width, 60 * s), "A Qowm is your clan: its own chat, and friends to take into group dungeons. Found one and invite people from the People tab, or accept an invite from your Inbox.", St(12.5f, UIKit.Text2, TextAnchor.UpperCenter, UIKit.Face.Body, true));
                if (UIKit.GoldButton(new Rect(body.center.x - 90 * s, body.y + 84 * s, 180 * s, 36 * s), "Found a Qowm", RealmNet.CanPost)) chatNote = Social.FoundQowm();
                return;
            }
            // Drawing the Qowm panel counts as reading it, so the unread counter is reset on every
            // frame the panel is visible.
            RealmNet.UnreadQowm = 0;
            var head = new Rect(body.x, body.y, body.width, 20 * s);
            L.Label(head, $"Qowm {qowm.leaderName}  ·  {qowm.members.Count} member{(qowm.members.Count == 1 ? "" : "s")}", St(11.5f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
            // Leaving returns right away so the rest of the panel is not drawn from the old Qowm
            // this frame.
            if (UIKit.GhostButton(new Rect(head.xMax - 60 * s, head.y - 1 * s, 60 * s, 20 * s), "Leave")) { Social.LeaveQowm(); return; }
            L.Label(new Rect(body.x, head.yMax, body.width - 140 * s, 16 * s), string.Join(", ", qowm.members), St(10.5f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
            if (UIKit.GhostButton(new Rect(head.xMax - 136 * s, head.yMax - 1 * s, 136 * s, 18 * s), "Party up the Qowm"))
            {
                int sent = 0;
                // Only members who are not the player, are present in RealmOnline.Others and are
                // not already in the party get an invite. The note reports how many were sent, or
                // says none were in the world.
                foreach (var m in qowm.members)
                    if (m != RealmOnline.Me && RealmOnline.Others.ContainsKey(m) && !RealmOnline.IsPartyMember(m)) { RealmOnline.InviteParty(m); sent++; }
                chatNote = sent > 0 ? $"Party invitations sent to {sent} Qowm member{(sent == 1 ? "" : "s")}." : "No other Qowm members are in the world right now.";
            }
            // The chat log starts 40*s below the body top, leaving room for the header line and
            // the member list row.
            DrawLines(new Rect(body.x, body.y + 40 * s, body.width, body.height - 40 * s), RealmNet.QowmChat, ref chatScroll, false);
            ChatInput(input, "Say something to your Qowm…", t => RealmNet.SendQowm(t));
        }

        // ---------- inbox ----------
        void DrawInbox(Rect body)
        {
            var items = Social.Inbox;
            // An empty inbox shows only an explanatory message and skips the scroll view entirely.
            if (items.Count == 0)
            {
                L.Label(body, "Nothing in your inbox. Friend requests, Qowm invites and messages from while you were away land here.", St(12f, UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Body, true));
                return;
            }
            float rowH = 40 * s;
            // The content height is one 40*s row per item, and the content width leaves 18*s for
            // the vertical scrollbar.
            inboxScroll = GUI.BeginScrollView(body, inboxScroll, new Rect(0, 0, body.width - 18 * s, items.Count * rowH));
            float iy = 0, iw = body.width - 18 * s;
            // The loop walks a copy of the inbox, so the enumeration is not broken if Accept or
            // Decline changes Social.Inbox during the loop.
            foreach (var it in new List<Social.InboxItem>(items))
            {
                string who = it.name ?? it.from;
                // Friend requests and Qowm invites get composed sentences. Any other kind shows
                // its text, or the kind string itself when it has no text.
                string line = it.kind == "friend_req" ? who + " wants to be friends"
                    : it.kind == "qowm_inv" ? who + " invites you to Qowm " + it.leaderName
                    : (it.text ?? it.kind);
                // Only pending friend requests and Qowm invites get buttons. Their label is
                // shortened by 150*s to make room for the Join/Accept and Decline buttons.
                bool actionable = !it.done && (it.kind == "friend_req" || it.kind == "qowm_inv");
                L.Label(new Rect(4 * s, iy, iw - (actionable ? 150 * s : 10 * s), rowH), line, St(12.5f, actionable ? UIKit.Text : UIKit.Text3, TextAnchor.MiddleLeft, actionable ? UIKit.Face.Bold : UIKit.Face.Body, true));
                if (actionable)
                {
                    if (UIKit.GoldButton(new Rect(iw - 144 * s, iy + 6 * s, 70 * s, rowH - 12 * s), it.kind == "qowm_inv" ? "Join" : "Accept", true)) Social.Accept(it);
                    if (UIKit.GhostButton(new Rect(iw - 70 * s, iy + 6 * s, 66 * s, rowH - 12 * s), "Decline")) Social.Decline(it);
                }
                UIKit.HLine(0, iy + rowH - 1, iw, UIKit.Line);
                iy += rowH;
            }
            GUI.EndScrollView();
        }

        // ---------- skilling guide ----------
        // The 1-99 table: what to make or gather at each level, where, and roughly
        // how many it takes to reach the next band.
        public static void OpenGuide()
        {
            // The flag is static, so this can be called from anywhere; the guide window is drawn
            // on a later GUI pass while showGuide stays true.
            showGuide = true;
            RealmAudio.Play(Sfx.Click, 1f, 0.05f);
        }

        void DrawGuide(Hero hero)
        {
            float ww = 1000 * s, wh = 680 * s;
            var body = Window(ww, wh, "The 1-99 skilling guide", out bool close,
                "From the elders of the Al Ain majlis  ·  what to gather or make at each level, and where");
            if (close) { showGuide = false; return; }

            var names = new string[GuideSkills.Length];
            // The tab names come from Skills.Names indexed by each guide skill's enum value.
            // guideSkill is therefore an index into GuideSkills, not a SkillId.
            for (int i = 0; i < names.Length; i++) names[i] = Skills.Names[(int)GuideSkills[i]];
            guideSkill = UIKit.Segmented(new Rect(body.x + 30 * s, body.y + 96 * s, ww - 60 * s, 34 * s), names, guideSkill);
            var skill = GuideSkills[guideSkill];
            int level = Skills.Level(skill);
            L.Label(new Rect(body.x + 30 * s, body.y + 140 * s, ww - 60 * s, 22 * s),
                $"Your {names[guideSkill]}: level {level}  ·  {Skills.Progress(skill) * 100:0}% to {System.Math.Min(99, level + 1)}",
                St(13f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));

            // the rows: every gatherable or cookable at this skill, by level
            var rows = new List<MaterialDef>();
            // Rows include every material of the chosen skill that either gives xp or is crafted,
            // sorted by required level. Each row's band runs from its level to the next row's
            // level.
            foreach (var def in Skills.Materials)
                if (def.skill == skill && (def.xp > 0 || def.Crafted)) rows.Add(def);
            rows.Sort((a, b) => a.level.CompareTo(b.level));
            var area = new Rect(body.x + 30 * s, body.y + 172 * s, ww - 60 * s, wh - 200 * s);
            float rowH = 54 * s;
            skillGuideScroll = GUI.BeginScrollView(area, skillGuideScroll, new Rect(area.x, area.y, area.width - 20, rows.Count * rowH));
            for (int i = 0; i < rows.Count; i++)
            {
                var d = rows[i];
                // The last row's band ends at 99.
                int to = i + 1 < rows.Count ? rows[i + 1].level : 99;
                var r = new Rect(area.x, area.y + i * rowH, area.width - 24, rowH - 6 * s);
                bool have = level >= d.level;
                // Only the highest unlocked row is marked as the place to train. With rows at
                // levels 1, 15 and 35 and the player at level 20, row 15 is marked; row 1 is not,
                // because the next row's level of 15 is not above 20.
                bool here = have && (i + 1 >= rows.Count || level < rows[i + 1].level);
                UIKit.Card(r, here, false);
                L.Label(new Rect(r.x + 14 * s, r.y, 110 * s, r.height), $"Lv {d.level}-{to}", St(14f, have ? GoldHi : UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold, false));
                // Crafted rows name a furnace for smithing or a cooking fire otherwise, followed
                // by their ingredients. An unknown ingredient id is shown raw. Gathered rows show
                // their location from Where, or nothing if it has none.
                string who = d.Crafted
                    ? (skill == SkillId.Smithing ? "a furnace (Al Ain, KLD)" : "any cooking fire") + "  ·  from " + string.Join(" + ", System.Array.ConvertAll(d.needs, n => Skills.Get(n)?.name ?? n))
                    : Where.TryGetValue(d.id, out var where) ? where : "";
                L.Label(new Rect(r.x + 130 * s, r.y + 4 * s, r.width - 340 * s, 22 * s), d.name, St(13.5f, have ? UIKit.Text : UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
                L.Label(new Rect(r.x + 130 * s, r.y + 24 * s, r.width - 340 * s, 20 * s), who, St(11.5f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
                // the rough count: xp left to the next band over this one's xp
                int left = Mathf.Max(0, Skills.XpFor(to) - Mathf.Max(Skills.XpFor(d.level), Skills.Xp[(int)skill]));
                // The count rounds up, so 600 xp left at 25 xp each shows ~24, and 610 would show
                // ~25. Rows that give no xp show no count.
                string math = d.xp > 0 ? $"{d.xp} xp each  ·  ~{Mathf.CeilToInt((float)left / d.xp):N0} to level {to}" : "";
                L.Label(new Rect(r.x, r.y, r.width - 14 * s, r.height), here ? "Train here now  ·  " + math : math, St(11.5f, here ? UIKit.Ok : UIKit.Text2, TextAnchor.MiddleRight, UIKit.Face.Bold, false));
            }
            GUI.EndScrollView();
        }

        // ---------- the house ----------
        // Mariam's estate agency, Yusuf's sawmill and the ledger: buy a plot, pick
        // the floor, the walls, the rooms, then build them yourself with materials.
        public static void OpenHouseSpot(HouseSpot sp) { CloseTown(); townSpot = sp; townThing = sp; townWin = TownWin.HouseSpot; houseNote = null; RealmAudio.Play(Sfx.Click, 1f, 0.05f); }
        public static void OpenHouseLedger(HouseLedger l) { CloseTown(); townThing = l; townWin = TownWin.HouseLedger; houseNote = null; RealmAudio.Play(Sfx.Click, 1f, 0.05f); }

        /// <summary>
        /// Draws one buildable option as a card: its name, materials as "count name (have)", and
        /// the masonry level and xp. A build or change button calls the supplied action when
        /// clicked.
        /// </summary>
        void OptionRow(Rect row, House.Option o, bool current, bool owned, System.Action build)
        {
            // House.Why returns null when the option can be built now, and the button is enabled
            // only then.
            string why = House.Why(o);
            UIKit.Card(row, current, row.Contains(Event.current.mousePosition));
            L.Label(new Rect(row.x + 16 * s, row.y + 8 * s, row.width * 0.5f, 22 * s), o.name, St(15f, current ? GoldHi : UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
            string costs = o.mats.Length == 0 ? "Free"
                : string.Join("  ·  ", System.Array.ConvertAll(o.mats, m => $"{m.n} {Skills.Get(m.id)?.name ?? m.id} ({House.Have(m.id)})"));
            L.Label(new Rect(row.x + 16 * s, row.y + 32 * s, row.width - 200 * s, 18 * s), costs, St(11.5f, UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
            // The required masonry level is shown in the danger colour while House.Level is below
            // it.
            L.Label(new Rect(row.x + 16 * s, row.y + 50 * s, row.width - 200 * s, 16 * s),
                $"Masonry {o.level}  ·  +{o.xp} xp", St(11, House.Level >= o.level ? UIKit.Text3 : UIKit.Danger, TextAnchor.MiddleLeft, UIKit.Face.Body, false));
            var br = new Rect(row.xMax - 150 * s, row.y + 16 * s, 134 * s, 36 * s);
            // The option already in place shows "Built" instead of a button, so it cannot be
            // rebuilt.
            if (current) { L.Label(br, "Built", St(13f, UIKit.Ok, TextAnchor.MiddleCenter, UIKit.Face.Bold, false)); return; }
            if (UIKit.GoldButton(br, owned ? "Change" : "Build", why == null)) build();
        }

        // ---------- Mariam ----------
        void DrawAgent(Hero hero)
        {
            float ww = 760 * s, wh = 520 * s;
            var body = Window(ww, wh, "Mariam the Estate Agent", out bool close,
                "Plots in KLD, and the marble and gold leaf to build a palace on them");
            if (close) { CloseTown(); return; }
            float x = body.x + 30 * s, w = ww - 60 * s, y = body.y + 100 * s;

            var note = new Rect(x, y, w, 120 * s);
            UIKit.Card(note, House.Owned);
            if (House.Owned)
            {
                L.Label(new Rect(note.x + 20 * s, note.y + 16 * s, w, 26 * s), "“Your house is waiting. Step through the portal beside me.”", St(15f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Body, true));
                if (UIKit.GoldButton(new Rect(note.x + 20 * s, note.yMax - 56 * s, 220 * s, 40 * s), "Take me home", true))
                {
                    CloseTown();
                    House.GoHome(hero);
                    return;
                }
            }
            else
            {
                L.Label(new Rect(note.x + 20 * s, note.y + 14 * s, w - 40 * s, 44 * s), "“A plot in KLD with an empty room you can build up into a palace. 25,000 gold, keys today.”", St(15f, UIKit.Text, TextAnchor.UpperLeft, UIKit.Face.Body, true));
                // The purchase button is enabled when the hero can afford the plot or
                // Admin.Unlocked is set. The result string is kept in houseNote and shown at the
                // window's foot.
                if (UIKit.GoldButton(new Rect(note.x + 20 * s, note.yMax - 56 * s, 260 * s, 40 * s), $"Buy the plot  ·  {House.PlotPrice:N0} gold", Admin.Unlocked || hero.gold >= House.PlotPrice))
                    houseNote = House.BuyPlot(hero);
            }

            // the market
            y = note.yMax + 20 * s;
            SectionTitle(x, y, w, "Builder's supplies", $"{hero.gold:N0} gold");
            y += 28 * s;
            // A fixed stock of three supplies with set prices. Each card shows how many the player
            // has through House.Have.
            var stock = new (string id, int price)[] {
                ("marble", 1500), ("goldleaf", 3000), ("nails", 60) };
            foreach (var st in stock)
            {
                var r = new Rect(x, y, w, 52 * s);
                UIKit.Card(r, false);
                var def = Skills.Get(st.id);
                L.Label(new Rect(r.x + 16 * s, r.y, w * 0.5f, r.height), $"{def.name}  ·  you have {House.Have(st.id)}", St(14f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
                // The affordability rule is the same as for the plot. Each purchase replaces
                // houseNote with its result.
                if (UIKit.GoldButton(new Rect(r.xMax - 170 * s, r.y + 8 * s, 154 * s, 36 * s), $"Buy  ·  {st.price:N0}", Admin.Unlocked || hero.gold >= st.price))
                    houseNote = House.BuySupply(hero, st.id, st.price);
                y += 60 * s;
            }
            if (houseNote != null) L.Label(new Rect(x, body.yMax - 34 * s, w, 20 * s), houseNote, St(12.5f, UIKit.Danger, TextAnchor.MiddleCenter, UIKit.Face.Bold, false));
        }

        // ---------- Yusuf ----------
        void DrawSawmill(Hero hero)
        {
            float ww = 640 * s, wh = 380 * s;
            var body = Window(ww, wh, "Yusuf's sawmill", out bool close, "Logs in, planks out: 20 gold a log");
            if (close) { CloseTown(); return; }
            float x = body.x + 30 * s, w = ww - 60 * s, y = body.y + 100 * s;

            var logs = new (string id, string plank)[] { ("ghaf", "plank_ghaf"), ("mangrove", "plank_mangrove"), ("juniper", "plank_juniper") };
            foreach (var l in logs)
            {
                L.Label(new Rect(x, y, w, 24 * s), $"{Skills.Get(l.id).name}: {Skills.Count(l.id)}   →   {Skills.Get(l.plank).name}: {House.Have(l.plank)}", St(14f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
                y += 30 * s;
            }
            y += 10 * s;
            // The quoted cost is 20 gold per log across all three kinds. For example, 4 ghaf and 6
            // juniper show 200 gold. The button is disabled when there are no logs.
            int total = Skills.Count("ghaf") + Skills.Count("mangrove") + Skills.Count("juniper");
            if (UIKit.GoldButton(new Rect(x, y, 280 * s, 42 * s), total > 0 ? $"Cut them all  ·  {total * 20:N0} gold" : "No logs in your pouch", total > 0))
                houseNote = House.Saw(hero);
            // This nails button has no gold check in the UI. Whether the purchase goes through is
            // left to House.BuySupply, and its result shows in houseNote.
            if (UIKit.GhostButton(new Rect(x + 300 * s, y, 220 * s, 42 * s), "Buy a box of nails  ·  60"))
                houseNote = House.BuySupply(hero, "nails", 60);
            if (houseNote != null) L.Label(new Rect(x, body.yMax - 34 * s, w, 20 * s), houseNote, St(12.5f, UIKit.Danger, TextAnchor.MiddleCenter, UIKit.Face.Bold, false));
        }

        // ---------- the ledger ----------
        void DrawLedger(Hero hero)
        {
            float ww = 900 * s, wh = 660 * s;
            var body = Window(ww, wh, "Your house", out bool close, $"Masonry level {House.Level}  ·  floors, walls and what unlocks when");
            if (close) { CloseTown(); return; }
            // Tab 0 lists floors, tab 1 walls, and tab 2 the written guide.
            ledgerTab = UIKit.Segmented(new Rect(body.xMax - 420 * s, body.y + 20 * s, 340 * s, 32 * s),
                new[] { "Floor", "Walls", "Guide" }, ledgerTab);
            float x = body.x + 30 * s, w = ww - 60 * s, y = body.y + 100 * s;

            if (ledgerTab < 2)
            {
                var opts = ledgerTab == 0 ? House.Floors : House.Walls;
                int cur = ledgerTab == 0 ? House.Floor : House.Wall;
                for (int i = 0; i < opts.Length; i++)
                {
                    // The index is copied so the closure holds this row's value rather than the
                    // loop variable shared by every iteration.
                    int n = i;
                    // The house is always treated as owned here, so every non-current option reads
                    // "Change". The lambda reads ledgerTab when clicked to choose between floor
                    // and walls.
                    OptionRow(new Rect(x, y, w, 72 * s), opts[i], i == cur, true,
                        () => houseNote = House.Build(ledgerTab == 0 ? "floor" : "walls", n));
                    y += 80 * s;
                }
            }
            else
            {
                string how =
                    "1. <b>Buy a plot</b> from Mariam the Estate Agent in the Castle gate court (25,000 gold).\n" +
                    "2. <b>Get logs.</b> Ghaf in the Al Ain Oasis, mangrove on the Corniche (Timbering 15), juniper on Jebel Hafeet (Timbering 35).\n" +
                    "3. <b>Make planks</b> at Yusuf's sawmill next to Mariam (20 gold a log). Buy nails from Yusuf.\n" +
                    "4. <b>Marble and gold leaf</b> for the best rooms: Mariam sells both.\n" +
                    "5. <b>Go home</b> through the My House portal, walk to a glowing outline and press E to build. Materials come from your pouch and your bank together.\n\n" +
                    "The <b>bank chest</b> (35) is a bank at home. The <b>pool of restoration</b> (45) refills life and mana. The <b>portal frame</b> (50) travels to any waystone. The <b>trophy wall</b> shows the bosses you've beaten, and the <b>armour stand</b> wears your current gear.";
                var howStyle = St(14f, UIKit.Text2, TextAnchor.UpperLeft, UIKit.Face.Body, true);
                // Rich text is switched on so the <b> tags in the guide render as bold instead of
                // showing literally.
                howStyle.richText = true;
                L.Label(new Rect(x, y, w, wh - 220 * s), how, howStyle);
            }
            if (houseNote != null) L.Label(new Rect(x, body.yMax - 34 * s, w, 20 * s), houseNote, St(12.5f, UIKit.Danger, TextAnchor.MiddleCenter, UIKit.Face.Bold, false));
        }

        // ---------- the standing furnishings ----------
        // The chest at home is a bank, the pool restores, the portal travels, and
        // the rest build from materials.
        void DrawHouseSpot(Hero hero)
        {
            var def = townSpot != null ? townSpot.spot : null;
            // If the stored spot or its definition is missing, the window closes instead of
            // drawing.
            if (def == null) { CloseTown(); return; }
            // cur holds the built option's index and is only meaningful when built is true.
            bool built = House.Built.TryGetValue(def.id, out int cur);
            // The window grows by 80*s per option, plus 60*s for the use button row when something
            // is built.
            float ww = 820 * s, wh = (150 * s) + def.opts.Length * 80 * s + (built ? 60 * s : 0);
            var body = Window(ww, wh, def.name, out bool close, built ? "Built: " + def.opts[cur].name : "Choose what to build here");
            if (close) { CloseTown(); return; }
            float x = body.x + 30 * s, w = ww - 60 * s, y = body.y + 100 * s;
            if (built)
            {
                // Only the chest, the pool and the portal have a use action. Other built spots go
                // straight to their option list.
                string use = def.id == "chest" ? "Open the bank" : def.id == "pool" ? "Bathe  ·  full life and mana" : def.id == "portal" ? "Travel to a waystone" : null;
                if (use != null && UIKit.GoldButton(new Rect(x, y, 300 * s, 42 * s), use, true))
                {
                    // Bathing sets life and mana straight to their maximums, then closes the
                    // window.
                    if (def.id == "pool") { hero.Health.current = hero.Health.max; hero.mana = hero.MaxMana; RealmAudio.Play(Sfx.Potion, 1f, 0.05f); RealmGame.Toast("Restored."); CloseTown(); return; }
                    if (def.id == "chest") { CloseTown(); townWin = TownWin.Bank; return; }
                    if (def.id == "portal")
                    {
                        CloseTown();
                        // Travel opens on the waystone with id "castle". If there is none it opens
                        // on the first waystone, or passes null if there are no waystones.
                        OpenTravel(Waystone.All.Find(ws => ws.id == "castle") ?? (Waystone.All.Count > 0 ? Waystone.All[0] : null));
                        return;
                    }
                }
                // The option list moves down only when a use button took up space.
                y += use != null ? 56 * s : 0;
            }

            for (int i = 0; i < def.opts.Length; i++)
            {
                int n = i;
                OptionRow(new Rect(x, y, w, 72 * s), def.opts[i], built && i == cur, built,
                    () => { houseNote = House.Build(def.id, n); if (houseNote == null) CloseTown(); });
                y += 80 * s;
            }
            if (houseNote != null) L.Label(new Rect(x, body.yMax - 30 * s, w, 20 * s), houseNote, St(12.5f, UIKit.Danger, TextAnchor.MiddleCenter, UIKit.Face.Bold, false));
        }

        // ---------- the front door ----------
        // the intro until it's done, then the login
        void DrawFrontDoor()
        {
            // The intro screen is drawn on every pass until introDone is set, and only then the
            // login.
            if (!introDone) { DrawIntro(); return; }
            DrawLogin();
        }
    }
}

/*
 * Draws the in-game chat window with Unity's immediate-mode GUI and handles its input, so every
 * method here runs again on each GUI event rather than once. DrawChat is the entry point: it loads
 * the saved window rectangle, draws a collapsed button or the full window, and sends the body to
 * one tab renderer by index. The renderers share fields on the partial class: chatText and
 * chatNote for the input row, chatScroll and threadScroll for the lists, chatThread for the open
 * whisper, and reportUser and reporting for the People action panel. ChatInput and DrawLines serve
 * several tabs. ChatTyping is public so other code can tell when keystrokes belong to the text
 * box.
 */
using UnityEngine;
using Hero = Realm.Hero;

namespace Realm
{
    public partial class RealmHUD : MonoBehaviour
    {
        // ── CHAT ────────────────────────────────────────────────────────────────────
        // One box, four places to talk — world, your nation, whispers, and your inbox.
        // No popup window when one arrives: the unread count is on the button, and
        // snapping a conversation open over a fight would be worse than knowing.

        // A small ADMIN tag just under the plate while the admin panel is unlocked.
        void DrawAdminBadge(Rect plate)
        {
            // Nothing is drawn unless the admin panel is unlocked, so ordinary players never get
            // the tag.
            if (!Admin.Unlocked) return;
            // The badge is right-aligned with the plate and sits 8 units below it; every size is
            // multiplied by the UI scale s.
            var badge = new Rect(plate.xMax - 70 * s, plate.yMax + 8 * s, 70 * s, 22 * s);
            UIKit.Pill(badge, UIKit.A(UIKit.Bg0, 0.85f), UIKit.A(UIKit.Danger, 0.8f));
            L.Label(badge, "ADMIN", St(10.5f, UIKit.Danger, TextAnchor.MiddleCenter, UIKit.Face.Bold));
        }

        /// <summary>
        /// The setter is private, so only ChatInput and DrawChat change it. It is cleared whenever
        /// the box is closed and recomputed after each draw of the text field.
        /// </summary>
        public static bool ChatTyping { get; private set; }

        /// <summary>
        /// Reads the saved layout once. Calling it every frame is cheap because the flag returns
        /// early after the first load.
        /// </summary>
        void LoadChatRect()
        {
            if (chatRectLoaded) return;
            chatRectLoaded = true;
            // The defaults are a 540 by 360 box, scaled, at the left margin. Its bottom edge sits
            // 130 scaled units above the screen bottom.
            float w = PlayerPrefs.GetFloat("realm.chat.w2", 540 * s);
            float h = PlayerPrefs.GetFloat("realm.chat.h2", 360 * s);
            float x = PlayerPrefs.GetFloat("realm.chat.x", M);
            float y = PlayerPrefs.GetFloat("realm.chat.y", Screen.height - h - 130 * s);
            chatRect = new Rect(x, y, w, h);
            // The box starts open on a first run because the default stored value is 1.
            chatOpen = PlayerPrefs.GetInt("realm.chat.open", 1) == 1;
        }
        /// <summary>
        /// Writes all five values together, so position, size and open state always come back as
        /// one set.
        /// </summary>
        static void SaveChatRect()
        {
            PlayerPrefs.SetFloat("realm.chat.x", chatRect.x);
            PlayerPrefs.SetFloat("realm.chat.y", chatRect.y);
            PlayerPrefs.SetFloat("realm.chat.w2", chatRect.width);
            PlayerPrefs.SetFloat("realm.chat.h2", chatRect.height);
            PlayerPrefs.SetInt("realm.chat.open", chatOpen ? 1 : 0);
        }

        void DrawChat(Hero hero)
        {
            // Each draw first makes sure the network side exists and the layout is loaded, because
            // everything below reads from both.
            RealmNet.Ensure();
            LoadChatRect();
            Event ev = Event.current;
            // The collapsed button shows the sum of all four unread counters, so any new world,
            // whisper, Qowm or inbox message shows on it.
            int unread = RealmNet.UnreadWorld + RealmNet.UnreadWhispers + RealmNet.UnreadQowm + Social.InboxUnread;

            if (!chatOpen)
            {
                // A closed box cannot be typing, so the flag is cleared here. Other systems then
                // get the keyboard back at once.
                ChatTyping = false;
                // Bottom-left, at the margin.
                if (UIKit.GhostButton(Block(new Rect(M, Screen.height - 150 * s, 150 * s, 34 * s)),
                    unread > 0 ? $"Chat  ·  {unread}" : "Chat  ·  Enter", true, "scroll-unfurled"))
                {
                    // Opening is saved straight away, so the box comes back open in the next
                    // session.
                    chatOpen = true; SaveChatRect();
                }
                // The keyboard way back in. It is only live while the box is shut, and
                // while Town is open, Town owns Enter.
                if (ev.type == EventType.KeyDown && (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter) && !TownOpen)
                { chatOpen = true; SaveChatRect(); ev.Use(); }
                // Returns before any of the window code, so nothing else in the chat handles
                // events while it is closed.
                return;
            }

            // Clamping runs every frame, so a size saved on a larger screen, or an over-dragged
            // corner, is pulled back in. Width stays between 340 scaled units and 60% of the
            // screen, and height between 200 and 70%.
            chatRect.width = Mathf.Clamp(chatRect.width, 340 * s, Screen.width * 0.6f);
            chatRect.height = Mathf.Clamp(chatRect.height, 200 * s, Screen.height * 0.7f);
            // Position is clamped after size, so the clamped width and height decide how far right
            // and down the box may go.
            chatRect.x = Mathf.Clamp(chatRect.x, 0, Screen.width - chatRect.width);
            chatRect.y = Mathf.Clamp(chatRect.y, 0, Screen.height - chatRect.height);
            var win = Block(chatRect);
            UIKit.Panel(win);

            // header — drag by the grip, resize from the corner, both written back to prefs
            var head = new Rect(win.x, win.y, win.width, 34 * s);
            // Reasons are checked in order: disabled, then signed out, then a missing feed, then
            // connected. The raw network status is shown only if none of these apply.
            string state = !RealmNet.Enabled ? "Online chat off" :
                           !Accounts.SignedIn ? "Not signed in" :
                           RealmNet.FeedMissing ? "World chat needs the server update" :
                           RealmNet.Connected ? $"Online  ·  {RealmNet.Online.Count} here" : RealmNet.Status;
            // The dot is green only when the connection is both enabled and up. Otherwise it uses
            // the muted text colour.
            UIKit.Circle(new Rect(win.x + 14 * s, head.center.y - 4 * s, 8 * s, 8 * s),
                RealmNet.Connected && RealmNet.Enabled ? UIKit.Ok : UIKit.Text3);
            L.Label(new Rect(win.x + 28 * s, head.y, win.width * 0.6f, head.height),
                state, St(11.5f, UIKit.Text2, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            if (UIKit.GhostButton(new Rect(win.xMax - 108 * s, head.y + 5 * s, 66 * s, 24 * s),
                    RealmNet.Enabled ? "Go offline" : "Go online"))
                RealmNet.Enabled = !RealmNet.Enabled;
            // Minimising returns at once, so the rest of the window is not drawn this frame. It
            // also saves the closed state.
            if (UIKit.GhostButton(new Rect(win.xMax - 36 * s, head.y + 5 * s, 26 * s, 24 * s), "–"))
                { chatOpen = false; ChatTyping = false; SaveChatRect(); return; }

            // A drag only starts left of the header buttons, 112 scaled units from the right edge.
            // This keeps clicks on Go offline and minimise from grabbing the window.
            if (ev.type == EventType.MouseDown && ev.button == 0 && head.Contains(ev.mousePosition)
                && ev.mousePosition.x < win.xMax - 112 * s)
            { chatDragging = true; chatDragOff = ev.mousePosition - chatRect.position; ev.Use(); }
            // The resize grip is a 16-unit square in the bottom-right corner, drawn as two short
            // gold strokes.
            var grip = new Rect(win.xMax - 16 * s, win.yMax - 16 * s, 16 * s, 16 * s);
            UIKit.Fill(new Rect(grip.x + 6 * s, grip.yMax - 4 * s, 8 * s, 2 * s), UIKit.A(Gold, 0.6f));
            UIKit.Fill(new Rect(grip.xMax - 4 * s, grip.y + 6 * s, 2 * s, 8 * s), UIKit.A(Gold, 0.6f));
            if (ev.type == EventType.MouseDown && ev.button == 0 && grip.Contains(ev.mousePosition))
            { chatResizing = true; ev.Use(); }
            // Storing the grab offset keeps the window from jumping so its corner meets the
            // cursor. The point under the mouse stays put.
            if (ev.type == EventType.MouseDrag && chatDragging)
            { chatRect.position = ev.mousePosition - chatDragOff; ev.Use(); }
            // Resizing sets width and height from the cursor to the window origin. A negative or
            // tiny result is fixed by the clamps on the next frame.
            if (ev.type == EventType.MouseDrag && chatResizing)
            { chatRect.width = ev.mousePosition.x - chatRect.x; chatRect.height = ev.mousePosition.y - chatRect.y; ev.Use(); }
            // The layout is saved once on release rather than on every drag event.
            if (ev.type == EventType.MouseUp && (chatDragging || chatResizing))
            { chatDragging = chatResizing = false; SaveChatRect(); }

            // tabs — each one carries its unread count; World and Qowm hide theirs while you're on them
            string tWorld   = RealmNet.UnreadWorld     > 0 && chatTab != 0 ? $"World {RealmNet.UnreadWorld}" : "World";
            // Whispers and Inbox keep their counts visible even while selected. Only World and
            // Qowm are cleared by viewing them.
            string tQowm    = RealmNet.UnreadQowm      > 0 && chatTab != 1 ? $"Qowm {RealmNet.UnreadQowm}" : "Qowm";
            string tWhisper = RealmNet.UnreadWhispers  > 0 ? $"Whispers {RealmNet.UnreadWhispers}" : "Whispers";
            string tInbox   = Social.InboxUnread       > 0 ? $"Inbox {Social.InboxUnread}" : "Inbox";
            // An unlocked admin panel counts as staff here, so it also reveals the Admin tab.
            bool staff = Admin.IsStaff || Admin.Unlocked;
            // The non-staff label list has only six entries, indices 0 to 5, so index 6 must not
            // survive once the role is gone.
            if (!staff && chatTab == 6) chatTab = 0;   // lost the role while viewing it
            // The previous index is kept so the Help tab's refresh fires only on the frame it is
            // entered, not every frame it stays open.
            int prevTab = chatTab;
            chatTab = UIKit.Segmented(new Rect(win.x + 10 * s, head.yMax, win.width - 20 * s, 28 * s),
                staff ? new[] { tWorld, tQowm, tWhisper, tInbox, "People", "Help", "Admin" }
                      : new[] { tWorld, tQowm, tWhisper, tInbox, "People", "Help" }, chatTab);
            // Index 5 is Help. Tickets are fetched once per visit to the tab.
            if (chatTab == 5 && prevTab != 5) RealmSupport.RefreshTickets();

            // The body takes the window height minus the 34-unit header, the tab strip with its
            // gap, and 44 units kept for the input row.
            var body = new Rect(win.x + 10 * s, head.yMax + 34 * s, win.width - 20 * s,
                win.height - 34 * s - 34 * s - 44 * s);
            var input = new Rect(win.x + 10 * s, win.yMax - 40 * s, win.width - 20 * s, 30 * s);

            // Index 4, People, has no branch of its own and is reached through the final else.
            // Viewing World sets its unread count to zero every frame.
            if (chatTab == 0) { RealmNet.UnreadWorld = 0; DrawLines(body, RealmNet.World, ref chatScroll); ChatInput(input, "Say something to the Realm…", t => RealmNet.SendWorld(t)); }
            else if (chatTab == 1) DrawQowm(body, input);
            else if (chatTab == 2) DrawWhispers(body, input);
            else if (chatTab == 3) DrawInbox(body);
            else if (chatTab == 5) DrawSupport(body);
            else if (chatTab == 6) DrawAdminChat(body, input, hero);
            else DrawPeople(body);

            // The note stays visible until a later action replaces or clears it. A successful send
            // sets it back to null.
            if (chatNote != null)
                L.Label(new Rect(win.x + 12 * s, input.y - 18 * s, win.width - 24 * s, 16 * s),
                    chatNote, St(10.5f, UIKit.Danger, TextAnchor.MiddleLeft, UIKit.Face.Body));
        }

        // Shared input row: focus with Return, send with Return again, Esc gives it back.
        void ChatInput(Rect at, string hint, System.Func<string, string> send)
        {
            // Keys are handled before the text field is drawn, so Return and Escape are used up
            // here before the field can see them.
            Event ev = Event.current;
            // Focus is read from the previous layout by control name. This matches the name set
            // just before the text field below.
            bool focused = GUI.GetNameOfFocusedControl() == "chatInput";
            if (ev.type == EventType.KeyDown && (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter))
            {
                if (!focused) { GUI.FocusControl("chatInput"); ev.Use(); }
                else
                {
                    // A message made only of whitespace is never sent.
                    if (!string.IsNullOrWhiteSpace(chatText))
                    {
                        // The send delegate returns an error message, or null on success. The text
                        // is cleared only on success, so a rejected message stays in the box to be
                        // fixed.
                        chatNote = send(chatText);
                        // Setting both scroll positions very high lets the scroll views clamp them
                        // to the bottom. The sent line then comes into view whichever list is
                        // showing.
                        if (chatNote == null) { chatText = ""; chatScroll.y = threadScroll.y = 1e6f; }
                    }
                    else GUI.FocusControl(null);    // Return on an empty box puts the game back in your hands
                    ev.Use();
                }
            }
            // Escape is used up only while the field has focus, so it still reaches other handlers
            // the rest of the time.
            if (ev.type == EventType.KeyDown && ev.keyCode == KeyCode.Escape && focused)
            { GUI.FocusControl(null); ev.Use(); }

            // The gold border marks focus, using the state read at the top of this call.
            UIKit.Pill(at, UIKit.Bg1, focused ? UIKit.A(Gold, 0.8f) : UIKit.Line2);
            GUI.SetNextControlName("chatInput");
            var st = St(13, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Body);
            // Input is capped at 300 characters. A null buffer is drawn as empty.
            chatText = GUI.TextField(new Rect(at.x + 10 * s, at.y, at.width - 20 * s, at.height), chatText ?? "", 300, st);
            // Guests see a sign-in message in place of the tab's hint.
            if (string.IsNullOrEmpty(chatText) && !focused)       // placeholder — drawn, not stored
                L.Label(new Rect(at.x + 12 * s, at.y, at.width, at.height),
                    RealmNet.CanPost ? hint : "Guests can read. Sign in with an account to chat.",
                    St(12.5f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body));
            // Read again after the field is drawn, so a click or Return that changed focus this
            // frame is reflected at once.
            ChatTyping = GUI.GetNameOfFocusedControl() == "chatInput";
        }

        /// <summary>
        /// Maps a user id to a stable colour, so the same person keeps the same colour everywhere.
        /// </summary>
        static Color NameColour(string user)
        {
            if (string.IsNullOrEmpty(user)) return UIKit.Text3;
            int h = 0;
            // The hash wraps on overflow in unchecked arithmetic. For example, "ab" gives 97·31+98
            // = 3105.
            foreach (char c in user) h = h * 31 + c;
            // h % 360 lies between -359 and 359, so its absolute value is a hue index from 0 to
            // 359. For "ab", 3105 % 360 = 225, giving a hue of 0.625 at fixed saturation and
            // brightness.
            return Color.HSVToRGB((Mathf.Abs(h % 360)) / 360f, 0.45f, 0.95f);
        }

        // A round badge holding the first letter of the name, ringed and coloured from it.
        void Avatar(Rect r, string user, string name)
        {
            // The colour uses the user id when present and falls back to the display name, so an
            // unnamed id still gets a steady colour.
            Color c = NameColour(user ?? name);
            UIKit.Circle(r, UIKit.A(c, 0.25f));
            UIKit.Ring(r, UIKit.A(c, 0.9f));
            string letter = string.IsNullOrEmpty(name) ? "?" : name.Substring(0, 1).ToUpperInvariant();
            // The font size is divided by s because St appears to scale sizes itself. The letter
            // then fills about 42% of the badge at any UI scale.
            L.Label(r, letter, St(r.height * 0.42f / s, c, TextAnchor.MiddleCenter, UIKit.Face.Bold));
        }

        // Chat bubbles: your own lines sit on the right in the gold of this interface, others
        // on the left under their name, and the time below each. Looks like a messenger,
        // which is what people already expect.
        void DrawLines(Rect area, System.Collections.Generic.List<RealmNet.ChatLine> lines, ref Vector2 scroll, bool bubbles = false)
        {
            // An empty list shows a placeholder and returns before the scroll view is opened.
            if (lines.Count == 0)
            {
                L.Label(area, RealmNet.Connected ? "No messages yet. Say hello." : "Messages appear here when you're online.",
                    St(12.5f, UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Body));
                return;
            }
            var st = St(13, UIKit.Text, TextAnchor.UpperLeft, UIKit.Face.Body, wrap: true);
            float w = area.width - 18 * s;
            float nameH = 30 * s, pad = 10 * s;
            // The first pass measures every line, so the total content height is known before the
            // scroll view is opened.
            float[] heights = new float[lines.Count];
            float total = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                var l = lines[i];
                // Bubble text wraps within 68% of the width less padding. List text wraps in the
                // space right of the avatar.
                float textW = bubbles ? w * 0.68f - pad * 2 : w - nameH - pad * 3;
                float textH = st.CalcHeight(new GUIContent(Esc(l.text)), textW);
                // With s = 1 in list mode, a 17-unit text gives max(40, 17+26+10) = 53. In bubble
                // mode, others' lines get 16 more units than your own for the name header.
                heights[i] = bubbles
                    ? textH + pad * 2 + (l.mine ? 14 : 30) * s          // no name above your own lines
                    : Mathf.Max(nameH + pad, textH + 26 * s + pad);
                total += heights[i] + 6 * s;
            }
            // stick to the bottom while it's already there, so new messages scroll themselves
            // into view — but leave it where you put it if you've scrolled up to read.
            bool atBottom = scroll.y >= (total - area.height - 40 * s);
            if (lines.Count != chatSeen && atBottom) scroll.y = 1e6f;
            // The count is remembered after the check, so the jump to the bottom happens once per
            // change in line count.
            chatSeen = lines.Count;

            scroll = GUI.BeginScrollView(area, scroll, new Rect(0, 0, w, Mathf.Max(total, area.height)));
            float y = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                var l = lines[i];
                // The at field is Unix milliseconds, converted to local hours and minutes. Zero or
                // a negative value shows no time.
                string stamp = l.at > 0
                    ? System.DateTimeOffset.FromUnixTimeMilliseconds(l.at).LocalDateTime.ToString("HH:mm") : "";
                bool sys = l.ch == "system";

                if (bubbles)
                {
                    // The bubble is as wide as the text on one line, up to the wrap width, so
                    // short messages get narrow bubbles.
                    float bw = Mathf.Min(w * 0.68f - pad * 2, st.CalcSize(new GUIContent(Esc(l.text))).x) + pad * 2;
                    float header = l.mine ? 0 : 18 * s;
                    // Your bubbles are right-aligned 4 units from the edge. The box height leaves
                    // 14 units under it for the time stamp.
                    var box = new Rect(l.mine ? w - bw - 4 * s : 4 * s, y + header, bw, heights[i] - header - 14 * s);
                    if (!l.mine)
                        L.Label(new Rect(box.x + 4 * s, y, w, 16 * s), l.name, St(11, NameColour(l.user), TextAnchor.MiddleLeft, UIKit.Face.Bold));
                    UIKit.Pill(box, l.mine ? UIKit.A(Gold, 0.22f) : UIKit.A(UIKit.Bg3, 0.95f),
                        l.mine ? UIKit.A(Gold, 0.6f) : UIKit.Line2);
                    L.Label(new Rect(box.x + pad, box.y + pad * 0.8f, box.width - pad * 2, box.height - pad), Esc(l.text), st);
                    L.Label(new Rect(box.x, box.yMax + 1 * s, box.width, 13 * s), stamp,
                        St(10, UIKit.Text3, l.mine ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft, UIKit.Face.Body));
                }
                else
                {
                    var row = new Rect(0, y, w, heights[i]);
                    // Notices get a stronger gold fill and border than your own lines, 0.14
                    // against 0.08 and 0.7 against 0.35.
                    bool notice = l.ch == "notice";
                    UIKit.Pill(row, l.mine || notice ? UIKit.A(Gold, notice ? 0.14f : 0.08f) : UIKit.A(UIKit.Bg2, 0.75f),
                        l.mine || notice ? UIKit.A(Gold, notice ? 0.7f : 0.35f) : UIKit.Line);
                    if (l.mine || notice)
                        UIKit.Fill(new Rect(row.x, row.y + 6 * s, 3 * s, row.height - 12 * s), UIKit.A(Gold, 0.9f));
                    // System lines have no avatar, and their text starts at the left padding
                    // instead.
                    if (!sys) Avatar(new Rect(row.x + pad, row.y + pad * 0.6f, nameH, nameH), l.user, l.name);
                    float tx = sys ? row.x + pad : row.x + nameH + pad * 2;
                    // Name colour goes in this order: red for system lines, bright gold for yours
                    // or notices, green for friends, and the hashed colour for everyone else.
                    var nameSt = St(12.5f, sys ? UIKit.Danger : (l.mine || notice ? GoldHi : (Social.IsFriend(l.user ?? "") ? UIKit.Ok : NameColour(l.user))), TextAnchor.MiddleLeft, UIKit.Face.Bold);
                    L.Label(new Rect(tx, row.y + 5 * s, w - tx - 60 * s, 20 * s), l.name, nameSt);
                    if (l.role == "admin" || l.role == "mod")
                    {
                        // The role badge is placed after the measured width of the name, so it
                        // follows names of any length.
                        float nw = nameSt.CalcSize(new GUIContent(l.name)).x;
                        var badge = new Rect(tx + nw + 6 * s, row.y + 7 * s, (l.role == "admin" ? 46 : 36) * s, 16 * s);
                        Color rc = l.role == "admin" ? UIKit.Danger : GoldHi;
                        UIKit.Pill(badge, UIKit.A(UIKit.Bg0, 0.85f), UIKit.A(rc, 0.8f));
                        L.Label(badge, l.role == "admin" ? "ADMIN" : "MOD", St(9, rc, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                    }
                    L.Label(new Rect(row.xMax - 64 * s, row.y + 5 * s, 56 * s, 20 * s), stamp,
                        St(10.5f, UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Body));
                    // Message text starts 5 units above the avatar's bottom edge and fills the
                    // rest of the row height.
                    L.Label(new Rect(tx, row.y + nameH - 5 * s, w - tx - pad, heights[i] - 26 * s), Esc(l.text), st);
                }
                // The 6-unit gap must match the one added to total in the first pass, or the
                // scroll height would drift.
                y += heights[i] + 6 * s;
            }
            GUI.EndScrollView();
        }

        // Angle brackets are swapped out, so tags show as typed and nobody behind a loud
        // colour gets to loom over the box.
        static string Esc(string s) => RealmSupport.Mask(s ?? "").Replace("<", "‹").Replace(">", "›");

        // ── WHISPERS: a conversation list, and the open one ─────────────────
        // List on the left, thread on the right — so a new message lands on your left no
        // matter which conversation you're actually in. To start one, type a name above the
        // list instead of hunting for it there.
        void DrawWhispers(Rect body, Rect input)
        {
            // The conversation list is at most 176 scaled units wide, or 38% of the body if that
            // is narrower.
            var list = new Rect(body.x, body.y, Mathf.Min(176 * s, body.width * 0.38f), body.height);
            var thread = new Rect(list.xMax + 8 * s, body.y, body.xMax - list.xMax - 8 * s, body.height);

            UIKit.Pill(list, UIKit.A(UIKit.Bg1, 0.7f), UIKit.Line);
            float y = list.y + 4 * s;
            L.Label(new Rect(list.x + 6 * s, y, list.width, 16 * s), "To:", St(10.5f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            // The recipient name is capped at 40 characters.
            whisperTo = GUI.TextField(new Rect(list.x + 28 * s, y - 1 * s, list.width - 34 * s, 20 * s), whisperTo ?? "", 40,
                St(11.5f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Body));
            y += 24 * s;
            if (!string.IsNullOrWhiteSpace(whisperTo)
                && UIKit.GhostButton(new Rect(list.x + 6 * s, y, list.width - 12 * s, 22 * s), "Open"))
            {
                // The trimmed name is passed as both id and display name. The selection is stored
                // lowercased and matched against thread keys below.
                RealmNet.OpenThread(whisperTo.Trim(), whisperTo.Trim());
                chatThread = whisperTo.Trim().ToLowerInvariant();
                whisperTo = "";
            }
            y += 28 * s;

            // Rows are 44 units tall with 4-unit gaps. The loop stops once another row would not
            // fit, and there is no scrolling, so any further threads are not listed.
            foreach (var t in RealmNet.Threads.Values)
            {
                var row = new Rect(list.x + 4 * s, y, list.width - 8 * s, 44 * s);
                bool sel = chatThread == t.user;
                UIKit.Pill(row, sel ? UIKit.A(Gold, 0.16f) : UIKit.A(UIKit.Bg2, 0.6f), sel ? UIKit.A(Gold, 0.55f) : UIKit.Line);
                Avatar(new Rect(row.x + 6 * s, row.y + 7 * s, 30 * s, 30 * s), t.user, t.name);
                L.Label(new Rect(row.x + 42 * s, row.y + 4 * s, row.width - 70 * s, 18 * s), t.name,
                    St(12.5f, sel ? GoldHi : UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold));
                // The preview shows the thread's newest line, with "You: " added when it is yours.
                string last = t.lines.Count > 0 ? (t.lines[t.lines.Count - 1].mine ? "You: " : "") + t.lines[t.lines.Count - 1].text : "";
                L.Label(new Rect(row.x + 42 * s, row.y + 22 * s, row.width - 50 * s, 16 * s), Esc(last),
                    St(10.5f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body));
                if (t.unread > 0)
                {
                    var dot = new Rect(row.xMax - 24 * s, row.y + 5 * s, 20 * s, 16 * s);
                    UIKit.Pill(dot, new Color(0.85f, 0.25f, 0.2f));
                    L.Label(dot, t.unread.ToString(), St(10, Color.white, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                }
                // An invisible button over the whole row is drawn after the visuals, so a click
                // anywhere on the row selects that thread.
                if (GUI.Button(row, GUIContent.none, GUIStyle.none)) { chatThread = t.user; RealmNet.OpenThread(t.user, t.name); }
                y += 48 * s;
                if (y > list.yMax - 44 * s) break;
            }

            // the open thread
            if (chatThread != null && RealmNet.Threads.TryGetValue(chatThread, out var cur))
            {
                if (cur.unread > 0) RealmNet.OpenThread(cur.user, cur.name);   // read it the moment it's on screen
                Avatar(new Rect(thread.x, thread.y - 2 * s, 24 * s, 24 * s), cur.user, cur.name);
                // Shows online when the thread's user is in the current online list.
                bool here = RealmNet.Online.Exists(p => p.user == cur.user);
                L.Label(new Rect(thread.x + 30 * s, thread.y - 2 * s, thread.width, 24 * s), cur.name,
                    St(13.5f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold));
                UIKit.Circle(new Rect(thread.xMax - 70 * s, thread.y + 6 * s, 8 * s, 8 * s), here ? UIKit.Ok : UIKit.Text3);
                L.Label(new Rect(thread.xMax - 58 * s, thread.y - 2 * s, 58 * s, 24 * s), here ? "Online" : "Offline",
                    St(10.5f, here ? UIKit.Ok : UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Bold));
                DrawLines(new Rect(thread.x, thread.y + 26 * s, thread.width, thread.height - 26 * s), cur.lines, ref threadScroll, bubbles: true);
                // The lambda captures the open thread, so a message goes to the user shown in the
                // header.
                ChatInput(input, "Whisper to " + cur.name + "…", t => RealmNet.Whisper(cur.user, t));
            }
            else
            {
                L.Label(thread,
                    "Pick a conversation, or type a name under To.\nWhispers reach players in the 2D and 3D Realm, and wait for them if they're offline.",
                    St(12, UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Body, wrap: true));
            }
        }

        // ── PEOPLE: online now, with friends pulled to the top ───────────────
        void DrawPeople(Rect body)
        {
            // Friends are added first, whether online or not, so they always sit at the top. A
            // friend who is offline falls back to their id as the name.
            var rows = new System.Collections.Generic.List<(string user, string name, bool on, string where)>();
            foreach (var f in Social.Friends)
            {
                var p = RealmNet.Online.Find(x => x.user == f);
                rows.Add((f, p != null ? p.name : f, p != null, p?.where));
            }
            // Online players are added after the friends, leaving out friends (already listed) and
            // yourself.
            foreach (var p in RealmNet.Online)
                if (!Social.IsFriend(p.user) && p.user != RealmNet.Me)
                    rows.Add((p.user, p.name, true, p.where));

            float rowH = 30 * s;
            peopleScroll = GUI.BeginScrollView(body, peopleScroll,
                new Rect(0, 0, body.width - 18 * s, Mathf.Max(body.height, rows.Count * rowH + 24 * s)));
            float y = 0;
            if (rows.Count == 0)
                L.Label(new Rect(0, 0, body.width - 18 * s, body.height),
                    RealmNet.Connected ? "Nobody else is online right now." : "Go online to see who's in the Realm.",
                    St(12, UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Body));
            foreach (var (user, name, on, where) in rows)
            {
                bool friend = Social.IsFriend(user), muted = Social.IsMuted(user);
                // The dot is green for online friends, white for other online players, and muted
                // for those offline.
                UIKit.Circle(new Rect(4 * s, y + rowH / 2 - 4 * s, 8 * s, 8 * s), on ? (friend ? UIKit.Ok : Color.white) : UIKit.Text3);
                L.Label(new Rect(18 * s, y, body.width * 0.36f, rowH), name + (on && where == "app" ? "  (CAVE app)" : ""),
                    St(12.5f, friend ? UIKit.Ok : (on ? UIKit.Text : UIKit.Text3), TextAnchor.MiddleLeft, UIKit.Face.Bold));
                float bw = body.width - 18 * s, bt = 58 * s;
                // The four 58-unit buttons are placed from the right edge with 4-unit gaps between
                // them.
                if (UIKit.GhostButton(new Rect(bw - bt * 4 - 12 * s, y + 3 * s, bt, rowH - 6 * s), "Whisper"))
                { chatTab = 2; RealmNet.OpenThread(user, name); chatThread = user; }
                if (UIKit.GhostButton(new Rect(bw - bt * 3 - 8 * s, y + 3 * s, bt, rowH - 6 * s),
                        friend ? "Unfriend" : "Add friend"))
                {
                    if (friend) Social.Unfriend(user);
                    else chatNote = Social.RequestFriend(user, name);
                }
                if (UIKit.GhostButton(new Rect(bw - bt * 2 - 4 * s, y + 3 * s, bt, rowH - 6 * s), muted ? "Unmute" : "Mute"))
                    Social.ToggleMute(user);
                if (UIKit.GhostButton(new Rect(bw - bt, y + 3 * s, bt, rowH - 6 * s), "More"))
                { reportUser = user; reportName = name; }
                y += rowH;
            }
            GUI.EndScrollView();

            // The report form replaces the action panel while reporting is set. Both need a chosen
            // person.
            if (reportUser != null && reporting) DrawReportForm(body);
            else if (reportUser != null)
            {
                // the quieter things about a person, reached with More
                var row = new Rect(body.x, body.yMax - 66 * s, body.width, 64 * s);
                UIKit.Panel(row);
                L.Label(new Rect(row.x + 10 * s, row.y + 6 * s, row.width, 18 * s), reportName,
                    St(12.5f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold));
                float cw = (row.width - 50 * s) / 4;
                // Every action ends the panel and returns, so the remaining buttons are not
                // handled on the same frame.
                if (UIKit.GhostButton(new Rect(row.x + 10 * s, row.y + 30 * s, cw, 26 * s), "Qowm invite", Social.MyQowm != null))
                { chatNote = Social.InviteQowm(reportUser); reportUser = null; return; }
                if (UIKit.GhostButton(new Rect(row.x + 20 * s + cw, row.y + 30 * s, cw, 26 * s), Social.IsBlocked(reportUser) ? "Unblock" : "Block"))
                    { Social.ToggleBlock(reportUser); reportUser = null; return; }
                if (UIKit.GhostButton(new Rect(row.x + 30 * s + cw * 2, row.y + 30 * s, cw, 26 * s), "Report"))
                { reporting = true; reportCat = 0; reportText = ""; return; }
                if (UIKit.GhostButton(new Rect(row.x + 40 * s + cw * 3, row.y + 30 * s, cw, 26 * s), "Cancel")) reportUser = null;
            }
        }

        void DrawReportForm(Rect body)
        {
            var box = new Rect(body.x, body.yMax - 170 * s, body.width, 168 * s);
            UIKit.Panel(box);
            float bx = box.x + 10 * s, bw = box.width - 20 * s;
            float y = box.y + 8 * s;
            L.Label(new Rect(bx, y, bw, 18 * s), "Report " + reportName,
                St(12.5f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            y += 22 * s;
            var cats = RealmSupport.ReportCategories;
            if (UIKit.GhostButton(new Rect(bx, y, bw, 24 * s), $"Reason: {cats[reportCat]}  ›"))
                reportCat = (reportCat + 1) % cats.Length;
            y += 30 * s;
            UIKit.Pill(new Rect(bx, y, bw, 54 * s), UIKit.Bg1, UIKit.Line2);
            // The description is capped at 600 characters. The placeholder below is drawn only
            // while it is empty.
            reportText = GUI.TextArea(new Rect(bx + 6 * s, y + 4 * s, bw - 12 * s, 46 * s), reportText ?? "", 600,
                St(12f, UIKit.Text, TextAnchor.UpperLeft, UIKit.Face.Body, wrap: true));
            if (string.IsNullOrEmpty(reportText))
                L.Label(new Rect(bx + 8 * s, y + 4 * s, bw, 18 * s), "What happened? (optional)",
                    St(12f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Body));
            y += 60 * s;
            // Both buttons share the row equally, with a 10-unit gap between them.
            float bh = (bw - 10 * s) / 2;
            if (UIKit.GoldButton(new Rect(bx, y, bh, 26 * s), "Send report"))
            {
                // The form closes straight away. Any result message comes back later through the
                // callback into chatNote.
                RealmSupport.Report(reportUser, cats[reportCat], reportText, m => chatNote = m);
                reporting = false; reportUser = null;
            }
            if (UIKit.GhostButton(new Rect(bx + bh + 10 * s, y, bh, 26 * s), "Cancel"))
            { reporting = false; reportUser = null; }
        }
    }
}

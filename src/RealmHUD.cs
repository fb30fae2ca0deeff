/*
 * Draws a set of immediate-mode GUI panels, redrawn every frame: the stables list of mounts, a
 * smaller picker for owned mounts, the owner-tools tab of the settings sheet and the staff console
 * inside chat. State that must outlive a single frame, such as scroll offsets, open flags, tabs
 * and typed text, lives in the static fields declared here. Each drawing method lays out its rows
 * with a running y cursor that it advances after each row or grid. Buttons act as soon as they are
 * clicked, by calling into Mounts, Admin, RealmNet and the hero directly. The stables and picker
 * both route riding through RideMount.
 */
namespace Realm
{
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// Every interface with an opinion: the title, character creation, the ledger and the settings sheet,
/// plus gifting or buying equipment on the inspect sheet and quest talk being answered rather than
/// talked over. Painter's light, parchment panels, hover tooltips.
public partial class RealmHUD : MonoBehaviour
{
    /// <summary>
    /// Error text under the admin key field. A failed unlock sets it and a successful unlock clears
    /// it to null, which hides the label.
    /// </summary>
    private static string adminMsg;
    /// <summary>
    /// Scroll offset of the stables list. It is static, so the position holds from one frame to the
    /// next and while the window is reopened.
    /// </summary>
    private static Vector2 stableScroll;

    internal static bool showMounts;   // the mount carousel
    private static Vector2 mountScroll;
    private static Vector2 adminScroll;
    private static int chatTab;
    private static Rect chatRect;
    private static bool chatRectLoaded;
    private static bool chatDragging, chatResizing;
    private static Vector2 chatDragOff;
    /// <summary>
    /// Note shown under the chat line. CheckDone writes it with the refusal text of the last staff
    /// command, or null.
    /// </summary>
    private static string chatNote;
    private static string chatThread;   // user opened in the Messages tab
    private static Vector2 chatScroll, peopleScroll, threadScroll;
    private static string reportUser, reportName;          // codes and display names of who's being reported
    private static bool reporting;
    private static int reportCat;
    private static int tkCat;
    private static Vector2 tkScroll, inboxScroll;
    private static bool showGuide;
    private static int guideSkill;
    private static Vector2 skillGuideScroll;
    private static MonoBehaviour townThing;   // the interior being looked through
    private static HouseSpot townSpot;
    private static string houseNote;
    private static int ledgerTab;
    internal static bool introDone;
    internal static bool forceIntro;   // the Menu isn't enough, the title has to run too
    private static bool introImpact, introChime;
    private const float IntroLength = 3.6f;
    private static int loginTab;            // 0 sign in, 1 create account
    private static string inUser;           // user, name, email & password are fields of Net
    private static string loginMsg;
    private static bool upTerms, showTerms;
    private static string providerMsg;
    private static int forgotStep;
    private static bool forgotBusy;
    private static string fCode, fPass = "", fConfirm = "";
    internal static int mapTab;
    private static AtlasRegion mapHover;
    private static string selfBubble;
    private static float selfBubbleUntil;
    private static string menuUser;           // who the context menu is open on
    private static Vector2 menuAt;
    internal static string profileUser;
    private static Item previewItem;
    private static bool previewBuying;
    private static bool showRiddle;
    internal static bool showRoyal;
    internal static int royalTab;
    private static Vector2 wardScroll;
    internal static bool showSkills;
    internal static int skillsTab;
    internal static int exchangeTab;
    private static CookingFire townFire;
    private static Vector2 achScroll;
    private static Vector2 skillListScroll;
    private static Item[] guideWeapons, guideBodies;
    private static Vector2 guideScroll;
    private static int marketFilter;
    private static Vector2 marketScroll;
    internal static bool SearchTyping;
    internal static bool showSpellbook;
    private static Vector2 bookScroll;
    internal static bool showStats;
    private static float fpsMinReset;
    private static TownWin townWin;
    private static TownNpc townNpc;
    private static Waystone townStone;
    private static string questSel;
    private static MealShop townMeals;
    private static Vector2 mealsScroll;
    internal static int bankTab, bankSort;
    internal static bool bankDesc;
    private static Vector2 matVaultScroll, matPouchScroll;
    private static Workstation townStation;
    private static Vector2 craftScroll;
    internal static int anvilRecipe;
    private static Vector2 bankScroll;
    private static int questSort;
    private static Vector2 questScroll, travelScroll;

    /// The waypoint: the exact spot on the ground a quest, return or gathering site wants, plus
    /// what it was about (the name shown under the line). Always to an exact place now, never a rough "somewhere south".
    private const float TagRange = 22f;
    private const int MaxTags = 7;
    /// <summary>
    /// The code values are listed in the trailing comment. Zero means nothing is tracked.
    /// </summary>
    internal static int trackedGoal;   // 0 nothing, 1 quest, 2 dry a catch on a cooking fire, 3 travel, 4 gathering, 5 monster
    internal static string TrackedText;
    internal static Vector3? TrackedTarget;
    internal static Vector3? TrackedPointer;   // a point toward the target when it's too far for the minimap to hold
    private static string trackedVia;

    // Where named things stand, read off the world once instead of a tile drawn per name: Venn
    // shares a name with everything Venn gathers, and cook(8) with every stand the pass spread one amongst.
    private static float nextResolve;
    private static Dictionary<string, Vector3> places;

    // The cross-screen drag: press on a handle, drag anywhere, let go. kind: move, size, close.
    private static string dragKey, sizeKey, closeReq, pressKey;
    private static Vector2 pressAt, dragLast;
    private static Vector2 sizeStart;
    private static float sizeStartK;

    /// <summary>
    /// Starts true, so the help is shown until it is turned off.
    /// </summary>
    internal static bool showHelp = true;
    internal static bool showSettings;
    internal static bool showMap;                    // the world map sheet
    /// <summary>
    /// An instance field, unlike most of the state here, so it belongs to this component rather
    /// than being shared.
    /// </summary>
    private bool showInventory;
    internal static bool showInventoryShot;
    internal static int settingsTab;
    private int titleTab;           // 0 log in, 1 register, 2 heroes
    private Texture2D mark;

    // Banners: the world tells the hero what just happened (a quest begun, a gift, leaving a zone)
    private static string bannerTitle, bannerSub;
    private static Color bannerColor;
    private static bool restyling;
    private static string heroNote;
    private static float fadeFrom, fadeTo, fadeStart;
    private static string prayerTitle, prayerArabic, prayerSub;
    private static float prayerUntil;
    private static RenderTexture prayerBlur;
    private static bool windowOpen, windowWas;
    private static Rect lastWindow;
    private static Item bagMenu;
    private static Vector2 bagMenuAt;
    private static string priceCheck;           // "13x Ashwood Plank, about 45,000 gold"
    private static Vector2 settingsScroll;
    private static float settingsPageH;   // the Settings page's content height, found during layout

    /// <summary>
    /// The stables: every mount the hero may have, owned ones first, to buy, try free for a minute,
    /// equip or ride.
    /// </summary>
    private void DrawStable(Hero hero)
    {
        // Sizes are clamped so the window fits small screens. The width leaves 40 at the sides,
        // and the height is capped at 88% of the screen.
        float w = Mathf.Min(960 * s, Screen.width - 40 * s);
        float h = Mathf.Min(660 * s, Screen.height * 0.88f);
        // Window draws the frame with its title and hint. It returns the inner rect and reports a
        // click on the close control through close.
        Rect win = Window(w, h, "Stables", out bool close, "Buy a mount, or try one free for a minute  ·  R to ride, attacking hops you off");
        if (close) { CloseTown(); return; }
        GoldBadge(new Rect(win.xMax - 260 * s, win.y + 60 * s, 150 * s, 30 * s), hero.gold);

        var entries = new List<MountDef>();
        // Admin-only mounts are listed only when the hero already owns them or admin is unlocked.
        // Every other mount is always listed.
        foreach (MountDef m in Mounts.All)
            if (!m.adminOnly || Mounts.Owns(m.id) || Admin.Unlocked) entries.Add(m);
        // Owned mounts sort ahead of unowned ones, and within each group by required level. For
        // example, owned levels 30 and 5 with an unowned 1 give 5, 30, 1.
        entries.Sort((a, b) => Mounts.Owns(a.id) != Mounts.Owns(b.id) ? Mounts.Owns(a.id) ? -1 : 1 : a.level.CompareTo(b.level));

        float x = win.x + 30 * s, bw = w - 60 * s, y = win.y + 100 * s, rowH = 76 * s;
        Rect scrollArea = new Rect(x, y, bw, win.yMax - y - 20 * s);
        float cw = bw - 24 * s;
        // The content height is one row per entry, so the list scrolls once entries times rowH
        // exceeds the visible area.
        stableScroll = GUI.BeginScrollView(scrollArea, stableScroll, new Rect(0, 0, cw, entries.Count * rowH));

        float yy = 0;
        foreach (MountDef m in entries)
        {
            bool owned = Mounts.Owns(m.id), equipped = Mounts.Equipped == m.id;
            bool needsLevel = hero.level < m.level;
            Rect card = new Rect(0, yy, cw, rowH - 8 * s);
            // The card is highlighted when its mount is equipped and when the mouse is over it.
            UIKit.Card(card, equipped, card.Contains(Event.current.mousePosition));

            var orb = new Rect(card.x + 12 * s, card.y + (card.height - 44 * s) / 2f, 44 * s, 44 * s);
            UIKit.Circle(orb, UIKit.Bg0);
            // A mount's own glow colour wins when its alpha is above zero. Otherwise owned mounts
            // get the brighter gold ring.
            UIKit.Ring(orb, m.glow.a > 0 ? m.glow : owned ? GoldHi : Gold);
            UIKit.DrawIcon(new Rect(orb.x + 10 * s, orb.y + 10 * s, 24 * s, 24 * s), "horse-head", Color.Lerp(GoldHi, new Color(m.tint.r, m.tint.g, m.tint.b) * 0.8f, 0.4f));

            // Columns are placed from the right. The buttons take the last 250, the speed and
            // price column sits 170 to the left of them, and the name takes what remains.
            float rightEdge = card.xMax - 250 * s, midX = rightEdge - 170 * s;
            float colX = orb.xMax + 14 * s, nameW = midX - colX - 16 * s;
            // Rich-text tags shrink the flies and yours markers and colour the latter with the
            // success colour.
            string extra = (m.fly ? "  <size=11>· flies</size>" : "") + (owned ? "  <size=11><color=#" + UIKit.Hex(UIKit.Ok) + ">· yours</color></size>" : "");
            L.Label(new Rect(colX, card.y + 8 * s, nameW, 22 * s), m.name + extra, St(15, needsLevel && !owned ? UIKit.Text2 : UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            L.Label(new Rect(colX, card.y + 30 * s, nameW, 34 * s), m.desc, St(11.5f, UIKit.Text3, TextAnchor.UpperLeft, UIKit.Face.Body, true));
            L.Label(new Rect(midX, card.y + 10 * s, 160 * s, 20 * s), $"Speed ×{m.speed:0.00}", St(13, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            // The status line picks the first case that applies: owned, then admin-only, then
            // token-only, and otherwise the combat level needed and the gold price.
            L.Label(new Rect(midX, card.y + 32 * s, 160 * s, 30 * s),
                owned ? "Owned" : m.adminOnly ? "Admin and moderators" : m.tokenOnly ? "Token exclusive" : $"Combat {Combat.ToCombat(m.level)}  ·  {m.gold:N0} gold",
                St(11.5f, owned ? UIKit.Ok : needsLevel ? UIKit.Danger : UIKit.Text3, TextAnchor.UpperLeft, UIKit.Face.Body, true));

            var goldBtn  = new Rect(rightEdge, card.y + (card.height - 36 * s) / 2f, 112 * s, 36 * s);
            var equipBtn = new Rect(rightEdge + 120 * s, goldBtn.y, 118 * s, 36 * s);
            if (owned)
            {
                bool riding = equipped && Mounts.Riding;
                // The equip button is disabled for the mount already equipped, so clicking it
                // again does nothing.
                if (UIKit.GhostButton(goldBtn, equipped ? "Equipped" : "Equip", !equipped)) Mounts.Equip(m.id);
                // The town window closes only when the click leaves the hero riding. A dismount
                // keeps the stables open.
                if (UIKit.GoldButton(equipBtn, riding ? "Dismount" : "Ride")) { RideMount(m.id); if (Mounts.Riding) CloseTown(); }
            }
            else
            {
                // A free try is refused when the hero's level is too low and for admin-only
                // mounts. A successful try closes the window.
                if (UIKit.GhostButton(goldBtn, "Try free", !needsLevel && !m.adminOnly)) { Mounts.Try(m); CloseTown(); }
                // Buying needs the level, a mount that is neither admin- nor token-only, and at
                // least its gold price in hand.
                if (UIKit.GoldButton(equipBtn, "Buy", !needsLevel && !m.adminOnly && !m.tokenOnly && hero.gold >= m.gold)) Mounts.Buy(hero, m);
            }
            yy += rowH;
        }
        GUI.EndScrollView();
    }

    /// <summary>Ride the equipped mount, or the one named, getting off first if a different one is up.</summary>
    private static void RideMount(string id)
    {
        // Three cases. Riding this mount already means getting off. A different equipped mount is
        // swapped for this one. Then the hero mounts only if not already up.
        if (Mounts.Equipped == id && Mounts.Riding) { Mounts.Dismount(); return; }
        if (Mounts.Equipped != id) Mounts.Equip(id);
        if (!Mounts.Riding) Mounts.Mount();
    }

    private void DrawMountPicker(Hero hero)
    {
        var mine = new List<MountDef>();
        foreach (MountDef m in Mounts.All) if (Mounts.Owns(m.id)) mine.Add(m);

        float rowH = 58 * s;
        // The window grows by 58 per owned mount plus room for the header. It stops at 80% of the
        // screen height, after which the list scrolls.
        float w = 520 * s, h = Mathf.Min(130 * s + mine.Count * rowH, Screen.height * 0.8f);
        Rect win = Window(w, h, "Your mounts", out bool close, "Pick the one to ride  ·  R gets on or off the equipped mount");
        if (close) { showMounts = false; return; }

        float x = win.x + 30 * s, inner = w - 60 * s, y = win.y + 96 * s;
        var area = new Rect(x, y, inner, win.yMax - y - 16 * s);
        // The content is narrowed by 18 only when it overflows, which leaves room for the
        // scrollbar only when one appears.
        bool need = mine.Count * rowH > area.height;
        float cw = need ? inner - 18 * s : inner;
        mountScroll = GUI.BeginScrollView(area, mountScroll, new Rect(0, 0, cw, mine.Count * rowH));

        float yy = 0;
        foreach (MountDef m in mine)
        {
            bool equipped = Mounts.Equipped == m.id, riding = equipped && Mounts.Riding;
            var card = new Rect(0, yy, cw, rowH - 8 * s);
            UIKit.Card(card, equipped, card.Contains(Event.current.mousePosition));

            var orb = new Rect(card.x + 10 * s, card.y + 7 * s, 36 * s, 36 * s);
            UIKit.Circle(orb, UIKit.Bg0);
            UIKit.Ring(orb, m.glow.a > 0 ? m.glow : Gold);
            UIKit.DrawIcon(new Rect(orb.x + 7 * s, orb.y + 7 * s, 22 * s, 22 * s), "horse-head", GoldHi);

            L.Label(new Rect(orb.xMax + 12 * s, card.y + 4 * s, cw - 220 * s, 22 * s), m.name, St(14, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            L.Label(new Rect(orb.xMax + 12 * s, card.y + 24 * s, cw - 220 * s, 18 * s), $"Speed ×{m.speed:0.00}{(m.fly ? "  ·  flies" : "")}", St(11, UIKit.Text3));

            if (UIKit.GoldButton(new Rect(card.xMax - 120 * s, card.y + 8 * s, 110 * s, 34 * s), riding ? "Dismount" : "Ride"))
            {
                // Riding or dismounting from the picker always closes it, unlike the stables,
                // which stay open after a dismount.
                RideMount(m.id);
                showMounts = false;
            }
            yy += rowH;
        }
        GUI.EndScrollView();
    }

    private void DrawAdminTab(Rect c, float y)
    {
        Hero hero = Hero.Instance;
        float x = c.x, cw = c.width;

        // While admin is locked, the tab shows only the key field and returns before any tools are
        // drawn.
        if (!Admin.Unlocked)
        {
            L.Label(new Rect(x, y, cw, 44 * s), "Owner tools from the 2D Realm: gold, levels, notices, bosses, teleports and more. Enter your admin key to unlock them on this PC.", St(13, UIKit.Text2, TextAnchor.UpperLeft, UIKit.Face.Body, true));
            y += 56 * s;
            var row = new Rect(x, y, cw - 160 * s, 44 * s);
            UIKit.Pill(row, UIKit.A(UIKit.Bg0, .8f), UIKit.Line2);
            var inp = new GUIStyle(St(15, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold)) { padding = new RectOffset((int)(14 * s), 8, 0, 0) };
            // The key is masked and limited to 64 characters.
            adminKeyInput = GUI.PasswordField(row, adminKeyInput, '•', 64, inp);
            // The hint text is shown only while nothing is typed.
            if (string.IsNullOrEmpty(adminKeyInput)) L.Label(new Rect(row.x + 16 * s, row.y, row.width, row.height), "REALM-XXXX-XXXX-XXXX-XXXX", St(14, UIKit.Text3));
            bool locked = Admin.LockoutLeft > 0;
            // Enter submits the key just like the button, under the same conditions: something
            // typed and no lockout running.
            if (UIKit.GoldButton(new Rect(row.xMax + 12 * s, y, 148 * s, 44 * s), locked ? $"Wait {Admin.LockoutLeft:0}s" : "Unlock", !locked && adminKeyInput.Length > 0) || (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Return && adminKeyInput.Length > 0 && !locked))
            {
                // A failed attempt is told apart by the lockout. If LockoutLeft is now above zero
                // the wait message is shown, otherwise the wrong-key one. The field is emptied
                // either way.
                adminMsg = Admin.TryUnlock(adminKeyInput) ? null : Admin.LockoutLeft > 0 ? "Too many tries. Wait 30 seconds." : "That key isn't right.";
                adminKeyInput = "";
            }
            y += 56 * s;
            if (adminMsg != null) L.Label(new Rect(x, y, cw, 20 * s), adminMsg, St(12.5f, UIKit.Danger, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            return;
        }

        // The role comes from the online account. Only a key unlocked locally offers the Lock
        // button below.
        bool fromAccount = Admin.Role == "admin";
        L.Label(new Rect(x, y, cw, 22 * s), $"<color=#{UIKit.Hex(UIKit.Ok)}>●</color>  " + (fromAccount
            ? "Admin through your online account (" + RealmNet.MyName + ")  ·  staff tools are in the Admin tab of chat"
            : "Admin unlocked on this PC"), St(13.5f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold));
        if (!fromAccount && UIKit.GhostButton(new Rect(x + cw - 120 * s, y - 6 * s, 120 * s, 32 * s), "Lock")) Admin.Lock();
        y += 34 * s;

        if (hero == null)
        {
            L.Label(new Rect(x, y, cw, 40 * s), "Start or continue a hero to use the hero and world tools.", St(13, UIKit.Text3, TextAnchor.UpperLeft, UIKit.Face.Body, true));
            return;
        }

        // The hero and world buttons sit in a 4-wide grid. With cw 800 and gap 8, each button is
        // (800 - 24) / 4 = 194 wide.
        float bh = 32f * s, gap = 8f * s;
        int perRow = 4;
        float bw = (cw - gap * (perRow - 1)) / perRow;
        int i = 0;
        void Head(string t) { Section(x, ref y, cw, t); }
        // Btn places button number idx at column idx % 4 and row idx / 4, then increments idx.
        // Every button therefore takes a slot whether or not it is clicked.
        bool Btn(string label, ref int idx)
        {
            var r = new Rect(x + (idx % perRow) * (bw + gap), y + (idx / perRow) * (bh + gap), bw, bh);
            bool click = UIKit.GhostButton(r, label);
            idx++;
            return click;
        }

        Head("Hero");
        if (Btn("+10,000 gold", ref i))  { hero.gold += 10000;    RealmAudio.Play(Sfx.Coin); }
        if (Btn("+1,000,000 gold", ref i)){ hero.gold += 1000000; RealmAudio.Play(Sfx.Coin); }
        if (Btn("Combat skills +5", ref i)) Admin.AddCombat(hero, 5);
        if (Btn("Max combat (99)", ref i))  Admin.AddCombat(hero, 99);
        if (Btn("+20 potions", ref i))      hero.potions += 20;
        // Btn is tested first, so the button is drawn and its slot counted even when the bag is
        // full. The item is only rolled when there is room.
        if (Btn("Legendary item", ref i) && hero.bag.Count < Hero.BagSize)
        {
            Item leg = null;
            // Rolls repeat until one is legendary and bound to the hero's class, or until 80 rolls
            // have been made. In that case the last roll is added as it is.
            for (int tries = 0; tries < 80 && (leg == null || leg.rarity != Rarity.Legendary || leg.bindClass != hero.def.id); tries++)
                leg = ItemGen.Roll(hero.level + 1, 9, hero.def.id);
            hero.bag.Add(leg);
            Feed(leg.name, leg.Color, RealmIcons.ForItem(leg));
        }
        if (Btn("All skills +10", ref i))
        {
            // Each skill is capped at 99 by writing the XP for the target level.
            for (int k = 0; k < Skills.Xp.Length; k++)
            {
                // Each skill level rises by 10 but stops at 99: a level of 95 becomes 99, not 105.
                // Writing the XP for that level sets it directly.
                int target = Mathf.Min(99, Skills.Level((SkillId)k) + 10);
                Skills.Xp[k] = Skills.XpFor(target);
            }
        }
        if (Btn("Slayer +100 pts", ref i))    Slayer.Points += 100;
        if (Btn("All mounts", ref i))         { foreach (MountDef m in Mounts.All) Mounts.Grant(m.id); }
        if (Btn("Complete quests", ref i))    { foreach (QuestDef q in QuestLog.ActiveQuests()) QuestLog.Progress(q.id).state = QuestState.Ready; }
        if (Btn("Heal & mana", ref i))        { hero.Health.current = hero.Health.max; hero.mana = hero.MaxMana; }
        if (Btn("+35 of each material", ref i)) { foreach (MaterialDef def in Skills.Materials) if (!def.Cooked) Skills.Add(def.id, 35); }
        // The cursor skips the whole grid. The Hero section has 12 buttons, so i is 12, which
        // gives ceil(12 / 4) = 3 rows plus a small margin.
        y += (bh + gap) * Mathf.CeilToInt(i / (float)perRow) + 10 * s;

        Head("Cheats");
        float w3 = (cw - gap * 2) / 3;
        // Each toggle's returned state is written straight back, so the cheat flags change on the
        // frame they are clicked.
        Admin.God = UIKit.Toggle(new Rect(x + w3 - 60 * s, y, 60 * s, 30 * s), Admin.God);
        L.Label(new Rect(x, y, w3 - 70 * s, 30 * s), "God mode", St(13, UIKit.Text, TextAnchor.MiddleLeft));
        Admin.OneHit = UIKit.Toggle(new Rect(x + w3 * 2 + gap - 60 * s, y, 60 * s, 30 * s), Admin.OneHit);
        L.Label(new Rect(x + w3 + gap, y, w3 - 70 * s, 30 * s), "One-hit kills", St(13, UIKit.Text, TextAnchor.MiddleLeft));
        Admin.NoCooldowns = UIKit.Toggle(new Rect(x + cw - 60 * s, y, 60 * s, 30 * s), Admin.NoCooldowns);
        L.Label(new Rect(x + w3 * 2 + gap * 2, y, w3 - 70 * s, 30 * s), "No cooldowns", St(13, UIKit.Text, TextAnchor.MiddleLeft));
        y += 42 * s;

        Head("World");
        // i is reset so each section's grid starts again at column 0 and row 0.
        i = 0;
        if (Btn("Respawn all monsters", ref i)) RealmGame.Instance.RespawnAll();
        if (Btn("Summon sandstorm", ref i))     Weather.Summon();
        if (Btn("Market boom", ref i))          Market.ForceEvent(true);
        if (Btn("Market slump", ref i))         Market.ForceEvent(false);
        if (Btn("Summon world boss", ref i))    WorldBoss.Summon();
        if (Btn("+5 Season tiers", ref i))      Season.AddXp(100000f);
        if (Btn("Grant 1,000 CVT", ref i))      RoyalSouq.Credit(1000, "Admin grant");
        // A relic is created on each click but is added only while the bag has room.
        if (Btn("Relic for my class", ref i))   { var r = Combat.CreateRelic(Combat.LineOf(hero.def.id)); if (hero.bag.Count < Hero.BagSize) { hero.bag.Add(r); } }
        y += (bh + gap) * Mathf.CeilToInt(i / (float)perRow) + 10 * s;

        Head("Teleport");
        i = 0;
        // Each place pairs a label with a function. The position is computed only when its button
        // is clicked.
        foreach ((string label, var pos) in Admin.Places)
        {
            if (Btn(label, ref i))
            {
                Admin.Teleport(hero, pos(), label);
                // Closing the settings sheet after a teleport shows the hero at the destination.
                showSettings = false;
            }
        }
        y += (bh + gap) * Mathf.CeilToInt(i / (float)perRow) + 10 * s;

        Head("Server notice");
        var nrow = new Rect(x, y, cw - 140 * s, 36 * s);
        UIKit.Pill(nrow, UIKit.A(UIKit.Bg0, .8f), UIKit.Line2);
        var noticeStyle = new GUIStyle(St(13.5f, UIKit.Text, TextAnchor.MiddleLeft)) { padding = new RectOffset((int)(12 * s), 8, 0, 0) };
        // A notice is capped at 120 characters. Announce stays disabled while it is empty.
        adminNotice = GUI.TextField(nrow, adminNotice, 120, noticeStyle);
        if (UIKit.GoldButton(new Rect(nrow.xMax + 10 * s, y, 130 * s, 36 * s), "Announce", adminNotice.Length > 0))
        {
            // The notice shows only on this screen, as a banner and a feed line, and then the
            // field is emptied.
            Banner("Notice", adminNotice, UIKit.Accent2);
            Feed("Notice: " + adminNotice, UIKit.Accent2);
            adminNotice = "";
        }
        y += 46 * s;
    }

    /// <summary>
    /// The admin console inside the Lobby's chat: the server tools when your account is staff
    /// there, and this PC's god mode and hero commands.
    /// </summary>
    private void DrawAdminChat(Rect body, Rect input, Hero hero)
    {
        bool staff = Admin.IsStaff, admin = Admin.Role == "admin";
        float pw = body.width - 18 * s, hh = 26f * s, gap = 6 * s;
        float y = 0;
        // The scroll content height is fixed at 360, whatever the console draws.
        adminScroll = GUI.BeginScrollView(body, adminScroll, new Rect(0, 0, pw, 360 * s));
        // The target is trimmed and loses a leading @, so "  @name " becomes "name". Commands use
        // it as it stands.
        string who = adminTarget.Trim().TrimStart('@');

        void Seg(string t) { Section(0, ref y, pw, t); }

        // A row of connected segmented controls; returns whichever was clicked.
        bool Seg2(string[] labels, out int chosen, bool enabled = true)
        {
            chosen = -1;
            // The segments split the width equally, and each gets an invisible button over its
            // pill. Disabled segments draw dimmed and take no clicks.
            float bw = pw / labels.Length;
            for (int i = 0; i < labels.Length; i++)
            {
                var seg = new Rect(i * bw, y, bw, hh);
                UIKit.Pill(seg, enabled ? UIKit.Bg2 : UIKit.Bg1, enabled ? Gold : UIKit.Line);
                L.Label(seg, labels[i], St(12, enabled ? UIKit.Text : UIKit.Text3, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                if (enabled && GUI.Button(seg, GUIContent.none, GUIStyle.none)) chosen = i;
            }
            // The cursor advances one row whether or not anything was clicked, and chosen stays -1
            // if nothing was.
            y += hh + gap;
            return chosen >= 0;
        }

        // Send a moderation command about the name in the search box.
        void ActOnPlayer(string cmd, object amount = null, object item = null)
        {
            // Nothing is sent while offline. The result of the staff call goes to CheckDone, so a
            // refusal appears under the chat line.
            if (!RealmNet.CanPost) return;
            CheckDone(RealmNet.Staff(cmd, who, amount, item));
            // After a ban, when the home instance is set up, the feed shows the path of the
            // instance file under the persistent data folder.
            if (cmd == "ban" && Admin.HomeIsInstantiated)
                Feed($"To ban them off this account too: {Application.persistentDataPath}/{Admin.HomeInstanceFile}", UIKit.Accent2);
            RealmAudio.Play(Sfx.Click);
        }

        if (staff)
        {
            L.Label(new Rect(0, y, pw, 18 * s), (admin ? "Admin" : "Moderator") + "  ·  signed in as " + RealmNet.MyName + (RealmNet.CanPost ? "" : "  ·  not connected"),
                St(11.5f, admin ? UIKit.Danger : GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold));
            y += 22 * s;
            Seg("Player");
            var row = new Rect(0, y, pw, hh);
            UIKit.Pill(row, UIKit.Bg1, UIKit.Line2);
            // Names are capped at 40 characters.
            adminTarget = GUI.TextField(new Rect(row.x + 10 * s, row.y, row.width - 20 * s, row.height), adminTarget ?? "",
                40, St(12.5f, UIKit.Text, TextAnchor.MiddleLeft));
            if (adminTarget.Length == 0)
                L.Label(new Rect(row.x + 12 * s, row.y, row.width, row.height), "Type a name, or pick someone online below", St(12, UIKit.Text3));
            y += hh + 4 * s;

            // the people on right now, each a pill to fill the box with
            float cx = 0;
            foreach (RealmNet.Person p in RealmNet.Online)
            {
                if (p.user == RealmNet.Me) continue;
                // Each pill is as wide as its name plus 18. When the next pill would pass the
                // panel's edge, the row wraps by starting at x 0 one line lower.
                float pw2 = St(11, UIKit.Text).CalcSize(new GUIContent(p.name)).x + 18 * s;
                if (cx + pw2 > pw) { cx = 0; y += 22 * s; }
                // The pill matching the target is highlighted, ignoring case, so typing a name in
                // other letter case still marks it.
                bool picked = string.Equals(who, p.user, StringComparison.OrdinalIgnoreCase);
                var pr = new Rect(cx, y, pw2, 20 * s);
                UIKit.Pill(pr, picked ? UIKit.A(Gold, .25f) : UIKit.A(UIKit.Bg2, .8f), picked ? UIKit.A(Gold, .8f) : UIKit.Line);
                L.Label(pr, p.name, St(11, picked ? GoldHi : UIKit.Text, TextAnchor.MiddleCenter, UIKit.Face.Bold));
                if (GUI.Button(pr, GUIContent.none, GUIStyle.none)) adminTarget = p.user;
                cx += pw2 + 4 * s;
            }
            y += 26 * s;

            // Every moderation and gift action needs a target name and a live connection.
            bool ready = who.Length > 0 && RealmNet.CanPost;
            Seg("Moderate");
            if (Seg2(new[] { "Mute", "Unmute", "Kick", "Ban", "Unban" }, out int act, ready))
                ActOnPlayer(new[] { "mute", "unmute", "kick", "ban", "unban" }[act]);

            Seg("Gifts");
            var amt = new Rect(0, y, 110 * s, hh);
            UIKit.Pill(amt, UIKit.Bg1, UIKit.Line2);
            adminAmount = GUI.TextField(new Rect(amt.x + 10 * s, amt.y, amt.width - 20 * s, amt.height), adminAmount ?? "",
                12, St(12.5f, UIKit.Text, TextAnchor.MiddleLeft));
            // Commas are stripped before parsing, so "1,000" reads as 1000. Text that fails to
            // parse leaves 0, which keeps the gift buttons disabled.
            int.TryParse((adminAmount ?? "").Replace(",", ""), out int howMuch);
            // Three buttons share the width left after the amount field and four gaps.
            float bx = amt.xMax + gap, each = (pw - amt.width - gap * 4) / 3;
            if (UIKit.GhostButton(new Rect(bx, y, each, hh), "Give gold", ready && howMuch > 0)) ActOnPlayer("addgold", howMuch);
            // Potion and CVT gifts are capped at 1000 per click, while gold is sent uncapped.
            if (UIKit.GhostButton(new Rect(bx + each + gap, y, each, hh), "Give potions", ready && howMuch > 0)) ActOnPlayer("give", Mathf.Min(howMuch, 1000), "potions");
            if (UIKit.GhostButton(new Rect(bx + (each + gap) * 2, y, each, hh), "Give CVT", ready && howMuch > 0)) ActOnPlayer("give", Mathf.Min(howMuch, 1000), "cvt");
            y += hh + gap;

            if (admin)
            {
                Seg("Admin");
                if (Seg2(new[] { "Make moderator", "Remove moderator" }, out int act2, ready))
                    ActOnPlayer(act2 == 0 ? "mod" : "unmod");
                if (Seg2(new[] { "World boss for everyone", "Staff list" }, out int act3, RealmNet.CanPost))
                {
                    // Clearing who before the call makes these server-wide commands go out with no
                    // player named. ActOnPlayer reads the same local.
                    who = "";
                    ActOnPlayer(act3 == 0 ? "worldboss" : "staff");
                }
            }
        }
        else
        {
            L.Label(new Rect(0, y, pw, 36 * s), "Admin on this PC. Moderation (mute, kick, ban, gifts) needs an online account that the server lists as staff.",
                St(11.5f, UIKit.Text2, TextAnchor.UpperLeft, UIKit.Face.Body, true));
            y += 40 * s;
        }

        // The local hero tools need both an unlocked key and a hero in play, whatever the
        // account's staff role.
        if (Admin.Unlocked && hero != null)
        {
            Seg("My hero");
            float w3 = (pw - gap * 2) / 3;
            Admin.God = UIKit.Toggle(new Rect(w3 - 52 * s, y, 52 * s, 24 * s), Admin.God);
            L.Label(new Rect(0, y, w3 - 56 * s, 24 * s), "God mode", St(12, UIKit.Text, TextAnchor.MiddleLeft));
            Admin.OneHit = UIKit.Toggle(new Rect(w3 * 2 + gap - 52 * s, y, 52 * s, 24 * s), Admin.OneHit);
            L.Label(new Rect(w3 + gap, y, w3 - 56 * s, 24 * s), "One-hit kills", St(12, UIKit.Text, TextAnchor.MiddleLeft));
            Admin.NoCooldowns = UIKit.Toggle(new Rect(pw - 52 * s, y, 52 * s, 24 * s), Admin.NoCooldowns);
            L.Label(new Rect(w3 * 2 + gap * 2, y, w3 - 56 * s, 24 * s), "No cooldowns", St(12, UIKit.Text, TextAnchor.MiddleLeft));
            y += 32 * s;
            if (Seg2(new[] { "Heal", "+100,000 gold", "Max combat", "All owner tools…" }, out int act))
            {
                if (act == 0) { hero.Health.current = hero.Health.max; hero.mana = hero.MaxMana; }
                if (act == 1) { hero.gold += 100000; RealmAudio.Play(Sfx.Coin); }
                if (act == 2) Admin.AddCombat(hero, 99);
                // Opens the settings sheet at tab index 6 for the full set of owner tools.
                if (act == 3) { showSettings = true; settingsTab = 6; }
            }
        }

        GUI.EndScrollView();
        // Admins and moderators get different placeholders. Each line typed is passed to SendChat.
        ChatInput(input, admin ? "Notice to everyone, or a /command (/help)…" : "A /command, e.g. /mute name (/help)…", SendChat);
    }

    /// <summary>Shows why a staff command was refused under the chat line; null clears it.</summary>
    private void CheckDone(string refused) => chatNote = refused;

    /// <summary>
    /// The admin chat line: a /command goes the way the Lobby's do; other text is a notice to
    /// everyone from an admin, and a reminder of the commands for a moderator.
    /// </summary>
    private string SendChat(string text)
    {
        // Slash commands go through the same world send as the Lobby chat. Its return value is
        // passed back to the chat input.
        if (text.StartsWith("/")) return RealmNet.SendWorld(text);
        // Plain text becomes a server notice only for an admin. A moderator gets the reminder back
        // and nothing is sent.
        return Admin.Role == "admin" ? RealmNet.Staff("notice", text) : "Moderators use /commands here (/help).";
    }
}}

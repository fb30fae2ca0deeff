/*
 * Keeps a fixed table of quest definitions and the hero's progress on each, keyed by quest id.
 * Progress entries are created lazily as Available. Accept moves a quest to Active, the OnKill,
 * OnGather and OnVisit hooks count toward it and move it to Ready, and TurnIn pays gold, XP and
 * sometimes a legendary item before marking it Done. Level gating is never stored: StateOf reports
 * Locked for Available quests below their minimum level. The static constructor scales every
 * reward once before any of this runs, and Export and Import copy the progress table to and from
 * save data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>Quests: lore-rich objectives handed out in town and turned in for gold, XP and the odd
    /// legendary. Kill and boss quests tick off as foes die, gather quests as materials come in,
    /// visit quests on reaching a place.</summary>

    public class QuestDef
    {
        public string id, giver, title, lore, objective;
        public string place, material;        // visit target / gather material
        public QuestKind kind;
        public EnemyType target;
        /// <summary>
        /// count is the number of kills or gathered units needed for Kill, Boss and Gather quests.
        /// The gold and xp written in the table are base values that ScaleRewards multiplies in
        /// place.
        /// </summary>
        public int count = 1, gold, xp, minLevel = 1;
        public bool legendaryReward;
    }

    /// <summary>
    /// Saved and live progress for one quest. count measures progress toward QuestDef.count, and
    /// visit quests set it to 1 when they complete.
    /// </summary>
    [System.Serializable] public class QuestSave { public string id; public QuestState state; public int count; }

    /// <summary>The quest table and its runtime progress.</summary>
    public static class QuestLog
    {
        /// <summary>
        /// Every giver key used in All appears here. The completion toasts index this dictionary
        /// directly, so a new giver needs an entry or those toasts will throw.
        /// </summary>
        public static readonly Dictionary<string, string> Givers = new Dictionary<string, string>
        {
            { "rashida", "Elder Rashida" }, { "nasser", "Warden Nasser" }, { "sultan", "Captain Sultan" },
            { "hessa", "Hessa of the Slayer Circle" }, { "aisha", "Sage Aisha" }, { "rashid", "Captain Rashid" },
            { "juma", "Master Smith Juma" }
        };

        /// <summary>
        /// Get returns the first match, so ids must be unique. Marker and ActiveQuests walk this
        /// array in order, so the order decides how quests are listed.
        /// </summary>
        public static readonly QuestDef[] All =
        {
            new QuestDef { id="welcome", giver="rashida", kind=QuestKind.Visit, title="The Castle of KLD",
                lore="The plaza is our heart, but the Castle is everyone's home now: the market, the bank, the Exchange and the Watch itself. Touch the waystone and go see it.",
                objective="Travel to the Castle of KLD by waystone", place="castle", gold=50, xp=120 },
            new QuestDef { id="stings", giver="nasser", kind=QuestKind.Kill, target=EnemyType.Scorpion, count=12, gold=120, xp=260, minLevel=1,
                title="Stings on the Caravan Road", objective="Slay dune scorpions",
                lore="Scorpions have nested along the first caravan stretch. Every trader who comes in limping tells me the same story. Thin them out." },
            new QuestDef { id="lizards", giver="nasser", kind=QuestKind.Kill, target=EnemyType.SandLizard, count=10, gold=160, xp=380, minLevel=2,
                title="Lizards of the Long Dunes", objective="Slay sand lizards",
                lore="The sand lizards have grown bold enough to chase the water carts. Teach them where the road ends." },
            new QuestDef { id="bones", giver="sultan", kind=QuestKind.Kill, target=EnemyType.BoneGhoul, count=10, gold=300, xp=900, minLevel=4,
                title="Bones That Walk", objective="Slay bone ghouls in the Wadi",
                lore="The Wadi of Broken Caravans keeps its dead badly. They walk at dusk and they don't stop at the old road. Put them back down." },
            new QuestDef { id="shades", giver="hessa", kind=QuestKind.Kill, target=EnemyType.HollowShade, count=8, gold=320, xp=1000, minLevel=5,
                title="Shades of the Hollow", objective="Slay hollow shades",
                lore="Something under KLD is sending its shadows up into the Wadi. The Slayer Circle wants their numbers down before they find the city." },
            new QuestDef { id="vipers", giver="hessa", kind=QuestKind.Kill, target=EnemyType.PitViper, count=10, gold=450, xp=1500, minLevel=6,
                title="Vipers of the Sunken Shore", objective="Slay pit vipers on the Sunken Shore",
                lore="The vipers coil thickest around the Serpent Pit. Where they gather, their king is waking. Thin the shore so we can see what comes next." },
            new QuestDef { id="rats", giver="nasser", kind=QuestKind.Kill, target=EnemyType.ParkRat, count=15, gold=180, xp=420, minLevel=2,
                title="Rats in the Playground", objective="Slay gutter rats in the Playground Ruins",
                lore="Family Park was the city's garden before the Deep stirred. Now the playground belongs to rats the size of dogs. Take the waystone east and clear them out." },
            new QuestDef { id="maze", giver="rashida", kind=QuestKind.Visit, place="maze", gold=200, xp=600, minLevel=3,
                title="The Heart of the Maze", objective="Reach the heart of the Maze in Family Park",
                lore="When I was a girl we raced each other through the hedge maze in Family Park. The hedges grew wild and the hornets moved in, but they say the oldest palms in the city still grow at its heart. Find the way in." },
            new QuestDef { id="warriors", giver="rashida", kind=QuestKind.Visit, place="warriors", gold=60, xp=150, minLevel=1,
                title="Warriors of KLD", objective="Visit Saif at Warriors, beside KLD plaza",
                lore="The young ones used to spend every night at Warriors, the gaming café on the plaza. Now it is our guild hall. Saif posts work there every day: fishing, harvesting, cooking, hunting. Go and meet him." },
            new QuestDef { id="alain", giver="rashida", kind=QuestKind.Visit, place="alain", gold=100, xp=300, minLevel=1,
                title="The Garden City", objective="Travel to Al Ain by waystone",
                lore="Al Ain is where the old smiths still work, under the round tower of Al Jahili. The oasis gives wood, the mountain gives ore. Take the waystone and learn a trade." },
            new QuestDef { id="ore", giver="juma", kind=QuestKind.Gather, material="copper", count=15, gold=150, xp=250, minLevel=1,
                title="Ore for the Forge", objective="Mine copper ore in the foothills",
                lore="Every smith starts at the foot of the mountain. The copper rocks below Jebel Hafeet are easy work. Bring me a good pile." },
            new QuestDef { id="bars", giver="juma", kind=QuestKind.Gather, material="bronzebar", count=10, gold=220, xp=400, minLevel=1,
                title="The Smith's Apprentice", objective="Smelt bronze bars at the furnace",
                lore="Ore is only rock until the furnace has it. Smelt bronze bars, and when you have enough, try the anvil: a Bronze blade for your own school." },
            new QuestDef { id="ghafwood", giver="juma", kind=QuestKind.Gather, material="ghaf", count=12, gold=160, xp=260, minLevel=1,
                title="Wood from the Oasis", objective="Chop ghaf logs in Al Ain Oasis",
                lore="A blade needs a handle, and the best handles here come from the ghaf: the tree that lives where nothing else will. Cut some in the oasis." },
            new QuestDef { id="hafeetiron", giver="juma", kind=QuestKind.Gather, material="ironbar", count=15, gold=600, xp=1400, minLevel=3,
                title="Iron of Hafeet", objective="Smelt iron bars (Quarrying 15, Forging 15)",
                lore="Higher up the mountain the rock turns grey: iron. Mine it, smelt it, and you'll be ready for Iron and Steel at my anvil." },
            new QuestDef { id="king", giver="rashida", kind=QuestKind.Boss, target=EnemyType.HollowKing, count=1, gold=900, xp=1800, minLevel=3,
                title="The Hollow King", objective="Defeat the Hollow King in the Hollow Cave",
                lore="Something old has woken under the mountains north of the dunes. The Hollow King. Follow the path stones from the plaza to the cave mouth, break his golems, and bring the cave back to us." },
            new QuestDef { id="slayer", giver="hessa", kind=QuestKind.Visit, place="park", gold=80, xp=300, minLevel=2,
                title="The Slayer Circle", objective="Travel to Family Park by waystone",
                lore="The Circle hunts out of Family Park now. Master Jaber keeps the lodge by the south gate. Go and see him; he will give you work, and the work will make you dangerous." },
            new QuestDef { id="wyrm", giver="hessa", kind=QuestKind.Boss, target=EnemyType.GardenWyrm, count=1, gold=1800, xp=3000, minLevel=8, legendaryReward=true,
                title="The Garden Wyrm", objective="Slay the Garden Wyrm in the Old Amphitheatre",
                lore="Something nests in the old amphitheatre at the north of the park. It breathes fire down the aisles, beats the air flat with its wings and calls embers out of the sky. Watch the ground: it always warns you first." },
            new QuestDef { id="crabs", giver="rashid", kind=QuestKind.Kill, target=EnemyType.ReefCrab, count=15, gold=520, xp=2200, minLevel=7,
                title="Claws on the Corniche", objective="Slay reef crabs on Corniche Beach",
                lore="The reef crabs have come up out of the water and they will not go back. Families used to swim off this beach. Give it back to them." },
            new QuestDef { id="gulls", giver="rashid", kind=QuestKind.Kill, target=EnemyType.StormGull, count=12, gold=560, xp=2400, minLevel=8,
                title="Storm Over the Promenade", objective="Slay storm gulls on the Corniche",
                lore="Gulls, they say. Gulls do not take a man's arm off. Something under the water is driving them mad. Thin them out along the promenade." },
            new QuestDef { id="southgate", giver="rashid", kind=QuestKind.Visit, place="tunnels", gold=300, xp=1500, minLevel=9,
                title="Under the South Gate", objective="Enter the South Gate Tunnels",
                lore="The old South Gate leads down into tunnels older than the city. The drowned come up out of it at night. Go down the stair and see what keeps it." },
            new QuestDef { id="gatekeeper", giver="rashid", kind=QuestKind.Boss, target=EnemyType.Gatekeeper, count=1, gold=3500, xp=6000, minLevel=11, legendaryReward=true,
                title="The Gatekeeper", objective="Defeat the Gatekeeper in its vault",
                lore="At the bottom of the tunnels is a vault, and in the vault is the thing that keeps the gate. Its blade sweeps wide and it calls the drowned up out of the floor as it weakens. Watch the floor, kill the drowned quickly, and end it." },
            new QuestDef { id="rex", giver="sultan", kind=QuestKind.Boss, target=EnemyType.TyrantRex, count=1, gold=1500, xp=2500, minLevel=7, legendaryReward=true,
                title="The Caravan-Eater", objective="Defeat the Tyrant Rex in the Bone Quarry",
                lore="The bones in the quarry don't stay still. The Tyrant Rex is hunting by sound again. Dodge its charge, step out of its stomp, and stand still when it roars." },
            new QuestDef { id="serpent", giver="aisha", kind=QuestKind.Boss, target=EnemyType.SerpentKing, count=1, gold=2500, xp=4000, minLevel=9, legendaryReward=true,
                title="Three Heads, One Pearl", objective="Break the Serpent King in the Serpent Pit",
                lore="The pearl divers' story is true: only by breaking each head can the Serpent King be put back to sleep. Fire, frost and venom. Read each breath and move." }
        };

        /// <summary>
        /// Holds only the quests that have been queried through Progress or restored by Import. Any
        /// other quest counts as Available because Progress creates it that way on first access.
        /// </summary>
        static readonly Dictionary<string, QuestSave> progress = new Dictionary<string, QuestSave>();
        /// <summary>
        /// ScaleRewards changes the shared QuestDef objects in place, so running it twice would
        /// compound the rewards. This flag prevents that.
        /// </summary>
        static bool rewardsScaled;

        /// <summary>
        /// The static constructor runs before QuestLog is first used, so every reader of gold or xp
        /// sees the scaled values.
        /// </summary>
        static QuestLog() { ScaleRewards(); }

        /// <summary>
        /// Does a linear search over All and returns null for an unknown id.
        /// </summary>
        public static QuestDef Get(string id) => System.Array.Find(All, q => q.id == id);

        public static QuestSave Progress(string id)
        {
            // Creates an Available entry for any id it is asked about and stores it, so later
            // calls return the same object and changes to it persist.
            if (!progress.TryGetValue(id, out var s)) { s = new QuestSave { id = id, state = QuestState.Available }; progress[id] = s; }
            return s;
        }

        public static QuestState StateOf(QuestDef q, int heroLevel)
        {
            var s = Progress(q.id);
            // Locked is derived here and never stored. A quest goes back to showing Available once
            // the hero reaches minLevel. For example, lizards has minLevel 2, so a level 1 hero
            // sees it as Locked.
            if (s.state == QuestState.Available && heroLevel < q.minLevel) return QuestState.Locked;
            return s.state;
        }

        public static IEnumerable<QuestDef> ActiveQuests()
        {
            // Ready quests are included as well, so a finished quest stays listed until it is
            // turned in.
            foreach (var q in All)
            { var st = Progress(q.id).state; if (st == QuestState.Active || st == QuestState.Ready) yield return q; }
        }

        /// <summary>Marker drawn on a questgiver's nameplate: Ready wins over Available.</summary>
        public static char Marker(string giver, int heroLevel)
        {
            // Returns '?' as soon as any quest from this giver is Ready. Otherwise it returns '!'
            // if at least one is Available and not locked, and a space if neither. For example, if
            // ore is Ready, juma shows '?' even while other quests of his are Available.
            char m = ' ';
            foreach (var q in All)
            {
                if (q.giver != giver) continue;
                var st = StateOf(q, heroLevel);
                if (st == QuestState.Ready) return '?';
                if (st == QuestState.Available) m = '!';
            }
            return m;
        }

        public static void Accept(string id)
        {
            var q = Get(id); var s = Progress(id);
            if (q == null || s.state != QuestState.Available) return;
            // Resetting count makes progress start from zero when the quest is accepted.
            s.state = QuestState.Active; s.count = 0;
            RealmGame.Toast("New quest: " + q.title, UIKit.Accent2);
            RealmAudio.Play(Sfx.Pickup);
            // Standing in the place when it is accepted counts.
            if (q.kind == QuestKind.Visit && Hero.Instance != null)
            {
                var pos = Hero.Instance.transform.position;
                // && binds tighter than ||, so each place name is paired with its own region test.
                // Only castle, park, tunnels and alain are checked here; other visit places such
                // as maze and warriors complete only when OnVisit is called for them.
                bool here = q.place == "castle" && Regions.InCastle(pos) || q.place == "park" && Regions.InPark(pos)
                         || q.place == "tunnels" && Regions.InTunnels(pos) || q.place == "alain" && Regions.InAlAin(pos);
                // The quest was set Active above, so OnVisit moves it straight to Ready, along
                // with any other Active visit quest for the same place.
                if (here) OnVisit(q.place);
            }
            RealmGame.SaveSoon();
        }

        /// <summary>Counts a kill toward active kill and boss quests on that foe.</summary>
        public static void OnKill(EnemyType type)
        {
            foreach (var q in All)
            {
                // Only Kill and Boss quests whose target matches get this far, so a single kill
                // can advance several quests that share a foe.
                if (q.kind == QuestKind.Visit || q.kind == QuestKind.Gather || q.target != type) continue;
                var s = Progress(q.id);
                // Kills are counted only while a quest is Active. Once it is Ready, further kills
                // no longer change its count.
                if (s.state != QuestState.Active) continue;
                s.count++;
                // For example, stings needs 12: the twelfth scorpion kill after accepting the
                // quest moves it to Ready and shows the completion toast.
                if (s.count >= q.count)
                {
                    s.state = QuestState.Ready;
                    RealmGame.Toast("Quest complete: " + q.title + ". Return to " + Givers[q.giver] + ".", UIKit.Accent2);
                    RealmAudio.Play(Sfx.RareDrop);
                }
            }
        }

        public static void OnGather(string material)
        {
            foreach (var q in All)
            {
                if (q.kind != QuestKind.Gather || q.material != material) continue;
                var s = Progress(q.id);
                if (s.state != QuestState.Active) continue;
                // Each call counts as one unit. The count is incremented first and then compared,
                // so for bars the tenth bronze bar completes the quest.
                if (++s.count >= q.count)
                {
                    s.state = QuestState.Ready;
                    RealmGame.Toast("Quest complete: " + q.title + ". Return to " + Givers[q.giver] + ".", UIKit.Accent2);
                    RealmAudio.Play(Sfx.RareDrop);
                }
            }
        }

        public static void OnVisit(string place)
        {
            foreach (var q in All)
            {
                if (q.kind != QuestKind.Visit || q.place != place) continue;
                var s = Progress(q.id);
                if (s.state != QuestState.Active) continue;
                // A visit completes in one step. Setting count to 1 keeps it consistent with the
                // default target of 1.
                s.state = QuestState.Ready; s.count = 1;
                RealmGame.Toast("Quest complete: " + q.title + ". Return to " + Givers[q.giver] + ".", UIKit.Accent2);
            }
        }

        /// <summary>Scales quest gold by 2.5 and XP by 2, once.</summary>
        static void ScaleRewards()
        {
            if (rewardsScaled) return;
            rewardsScaled = true;
            // For example, stings goes from 120 gold and 260 XP to 300 gold and 520 XP. Because
            // every base gold value in the table is even, multiplying by 2.5 always gives a whole
            // number.
            foreach (var q in All) { q.gold = Mathf.RoundToInt(q.gold * 2.5f); q.xp = Mathf.RoundToInt(q.xp * 2f); }
        }

        public static void TurnIn(string id, Hero hero)
        {
            var q = Get(id); var s = Progress(id);
            // Nothing happens unless the quest exists, is Ready and a hero is given. This keeps a
            // second turn-in from paying twice.
            if (q == null || s.state != QuestState.Ready || hero == null) return;
            s.state = QuestState.Done;
            hero.gold += q.gold;
            hero.GainXp(q.xp);
            // The legendary item is only given when the bag has a free slot. If the bag is full,
            // the item is skipped, but the quest is still marked Done and the gold and XP are
            // still paid.
            if (q.legendaryReward && hero.bag.Count < Hero.BagSize)
            {
                Item reward = null;
                // Rolls at the hero's level plus one, up to 60 times, and stops at the first item
                // that is Legendary and bound to the hero's class id. If no roll matches, the last
                // one is kept anyway.
                for (int i = 0; i < 60 && (reward == null || reward.bindClass != hero.def.id || reward.rarity != Rarity.Legendary); i++)
                    reward = ItemGen.Roll(hero.level + 1, 9f, hero.def.id);
                hero.bag.Add(reward);
                RealmHUD.Feed(reward.name, reward.Color, RealmIcons.ForItem(reward));
            }
            // This shows q.gold, which is the scaled amount that was just added to the hero.
            RealmHUD.Feed("+" + q.gold.ToString("N0") + " gold", new Color(1f, 0.84f, 0.4f), "two-coins");
            RealmGame.Toast("Quest rewarded: " + q.title, UIKit.Accent2);
            RealmAudio.Play(Sfx.LevelUp);
            RealmGame.SaveSoon();
        }

        public static List<QuestSave> Export()
        {
            var l = new List<QuestSave>();
            // Each entry is copied into a new QuestSave, so later changes to the live progress do
            // not alter the exported list.
            foreach (var kv in progress) l.Add(new QuestSave { id = kv.Value.id, state = kv.Value.state, count = kv.Value.count });
            return l;
        }

        public static void Import(List<QuestSave> saved)
        {
            // Clearing first means any quest missing from the save starts again as Available the
            // next time Progress is called.
            progress.Clear();
            if (saved == null) return;
            // Null entries and ids not found in All are dropped, and a later duplicate id
            // overwrites an earlier one. Entries are copied so the caller's list is not shared
            // with the live table.
            foreach (var s in saved) if (s != null && Get(s.id) != null) progress[s.id] = new QuestSave { id = s.id, state = s.state, count = s.count };
        }
    }
}

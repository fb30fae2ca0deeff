// Quest givers and the board, the falaj path puzzle, the Grand Tour and its camera tour, and
// The Last Dance, played as a player does: E beside the NPC, clicks on the window's controls at their
// GUI positions (s = 1 on the stand-in's 1920x1080 screen, worked out from the HUD's layout code).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Realm.Tests.Game;

namespace Realm.Tests
{
    public class QuestTests
    {
        internal static TownNpc Npc(string name) => Interactables.All.OfType<TownNpc>().First(n => n.displayName == name);

        /// <summary>Kills a foe of the type near the hero through its health, as a blow does.</summary>
        internal static void Kill(Hero h, EnemyType type)
        {
            var foe = Enemy.Spawn(type, h.transform.position + new Vector3(6f, 0, 0), 1, false);
            Game.Steps(1);
            foe.Health.TakeDamage(foe.Health.max * 10f);
            Game.Steps(1);
        }

        static T Get<T>(System.Type t, string field) => (T)t.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>Turns each falaj tile by clicks until the water runs: a search over the tiles'
        /// turns from the inlet, then one click per quarter turn on each tile of the route.</summary>
        static void SolvePuzzle()
        {
            var pt = typeof(PathPuzzle);
            var tiles = Get<int[,]>(pt, "tiles");
            int inRow = Get<int>(pt, "inRow"), outRow = Get<int>(pt, "outRow");
            int Turn(int m) => ((m << 1) | (m >> 3)) & 0xF;
            var turns = new Dictionary<(int, int), int>();
            bool Walk(int c, int r, int from)
            {
                if (c < 0 || c >= 5 || r < 0 || r >= 4 || turns.ContainsKey((c, r))) return false;
                int m = tiles[c, r];
                for (int t = 0; t < 4; t++, m = Turn(m))
                {
                    if ((m & from) == 0) continue;
                    turns[(c, r)] = t;
                    if (c == 4 && r == outRow && (m & 2) != 0) return true;
                    if ((m & 1) != 0 && from != 1 && Walk(c, r - 1, 4)) return true;
                    if ((m & 4) != 0 && from != 4 && Walk(c, r + 1, 1)) return true;
                    if ((m & 2) != 0 && from != 2 && Walk(c + 1, r, 8)) return true;
                    if ((m & 8) != 0 && from != 8 && Walk(c - 1, r, 2)) return true;
                    turns.Remove((c, r));
                }
                return false;
            }
            Assert.True(Walk(0, inRow, 8));
            // The panel: 5x4 tiles of 92 centred on the screen, the first at (730, 355).
            foreach (var kv in turns)
                for (int i = 0; i < kv.Value; i++) Click(730 + kv.Key.Item1 * 92 + 46, 355 + kv.Key.Item2 * 92 + 46);
        }

        static string QuestSel => Get<string>(typeof(RealmHUD), "questSel");

        [Fact]
        public void GiversAndTheBoardListQuestsThatProgressByKillsGatheringAndVisitsAndPayAtHandInAfterTheFalajPuzzle()
        {
            var h = Game.Playing();
            // The window: 960 x 620 centred (its top left at 480, 220); the list at the left (rows of
            // 66 from y 362), the selected quest's button at the bottom right.
            const float BtnX = 1145, BtnY = 787;
            // The board in the castle lists every captain's quests and takes them; it selects the
            // first one open. Taken in the castle, the visit there is made at once.
            Use(h, Interactables.All.OfType<TownNpc>().First(n => n.role == NpcRole.QuestBoard && Regions.InCastle(n.Position)));
            Assert.True(RealmHUD.TownOpen);
            Assert.Equal("welcome", QuestSel);
            Click(BtnX, BtnY);
            Assert.Equal(QuestState.Ready, QuestLog.Progress("welcome").state);

            // Handed in to Rashida, its giver (an easy quest: paid at once).
            var rashida = Npc("Elder Rashida");
            int gold = h.gold;
            InputFeed.Press(KeyCode.E); Game.Steps(3);
            Use(h, rashida);
            Click(BtnX, BtnY);
            Assert.Equal(QuestState.Done, QuestLog.Progress("welcome").state);
            Assert.Equal(gold + QuestLog.Get("welcome").gold, h.gold);
            InputFeed.Press(KeyCode.E); Game.Steps(3);
            Assert.False(RealmHUD.TownOpen);

            // A visit on foot: Warriors, beside the plaza.
            Use(h, rashida);
            Assert.Equal("warriors", QuestSel);
            Click(BtnX, BtnY);
            Assert.Equal(QuestState.Active, QuestLog.Progress("warriors").state);
            InputFeed.Press(KeyCode.E); Game.Steps(3);
            h.Teleport(RealmGame.WarriorsPoint); Game.Steps(2);
            Assert.Equal(QuestState.Ready, QuestLog.Progress("warriors").state);

            // Kills: Nasser's scorpions count only scorpions.
            var nasser = Npc("Warden Nasser");
            Use(h, nasser);
            Assert.Equal("stings", QuestSel);
            Click(BtnX, BtnY);
            Assert.Equal(QuestState.Active, QuestLog.Progress("stings").state);
            InputFeed.Press(KeyCode.E); Game.Steps(3);
            h.Teleport(new Vector3(90f, 0f, 60f)); Game.Steps(10);
            for (int i = 0; i < 11; i++) Kill(h, EnemyType.Scorpion);
            Kill(h, EnemyType.SandLizard);
            Assert.Equal(11, QuestLog.Progress("stings").count);
            Kill(h, EnemyType.Scorpion);
            Assert.Equal(QuestState.Ready, QuestLog.Progress("stings").state);

            // A medium quest: the hand-in opens the falaj puzzle. Closed from its tab (minimised
            // first) it goes and pays nothing; opened again, solved by turning tiles, it pays.
            gold = h.gold;
            Use(h, nasser);
            Click(BtnX, BtnY);
            Assert.True(PathPuzzle.Open_);
            Click(1215, 286);   // the puzzle's minimise button
            Click(1050, 25);    // the close button on its tab
            Assert.False(PathPuzzle.Open_);
            Game.Steps(3);
            Assert.False(PathPuzzle.Open_);
            Assert.Equal(QuestState.Ready, QuestLog.Progress("stings").state);
            Click(BtnX, BtnY);
            Assert.True(PathPuzzle.Open_);
            SolvePuzzle();
            Assert.Equal(gold, h.gold);
            Click(960, 768);    // Claim the reward
            Assert.False(PathPuzzle.Open_);
            Assert.Equal(QuestState.Done, QuestLog.Progress("stings").state);
            Assert.Equal(gold + QuestLog.Get("stings").gold, h.gold);
            InputFeed.Press(KeyCode.E); Game.Steps(3);

            // Gathering: Juma's copper counts each ore mined.
            Use(h, Npc("Master Smith Juma"));
            Assert.Equal("ore", QuestSel);
            Click(BtnX, BtnY);
            InputFeed.Press(KeyCode.E); Game.Steps(3);
            Gather(h, "copper", 1);
            Assert.Equal(Skills.Count("copper"), QuestLog.Progress("ore").count);
            Assert.True(QuestLog.Progress("ore").count > 0);
            Assert.Empty(Game.Errors);
        }

        /// <summary>Gathers n of the material from the nearest nodes that give it, E beside each,
        /// waiting out a node's rest when none is ready.</summary>
        internal static void Gather(Hero h, string id, int n)
        {
            int want = Skills.Count(id) + n;
            var unreachable = new HashSet<GatherNode>();
            Skills.NeverFail = true;
            try
            {
                for (int k = 0; k < 24 && Skills.Count(id) < want; k++)
                {
                    var node = Interactables.All.OfType<GatherNode>().Where(g => g.yields.Contains(id) && g.MinLevel <= 1 && !unreachable.Contains(g))
                        .OrderBy(g => g.Ready ? 0 : 1).ThenBy(g => (g.Position - h.transform.position).sqrMagnitude).First();
                    // The monsters about are cleared first: a new hero can't work among them.
                    foreach (var e in Enemy.All.Where(e => e != null && (e.transform.position - node.Position).magnitude < 30f).ToList()) Object.Destroy(e.gameObject);
                    h.Teleport(node.Position + new Vector3(1.5f, 0, 0)); Game.Steps(2);
                    if (!ReferenceEquals(Interactables.Nearest(h.transform.position), node)) { unreachable.Add(node); continue; }   // out in deep water
                    Time.timeScale = 30f;
                    for (int i = 0; i < 200 && !node.Ready; i++) Game.Steps(1);
                    Time.timeScale = 1f;
                    InputFeed.Press(KeyCode.E); Game.Steps(2);
                    for (int i = 0; i < 600 && Gathering.Busy && Skills.Count(id) < want; i++) Game.Steps(1);
                    if (Gathering.Busy) { InputFeed.Press(KeyCode.E); Game.Steps(2); }
                }
            }
            finally { Skills.NeverFail = false; Time.timeScale = 1f; }
            Assert.True(Skills.Count(id) >= want, id);
        }

        [Fact]
        public void TheCameraTourStepsAndTheGrandTourStartsAtRashidaAdvancesByEachStepsKindAndPays()
        {
            // A new hero's camera tour: keys and the panel's buttons step it, Escape ends it for good.
            var h = Game.Play(HeroClass.SandKnight);
            InputFeed.Clear();
            Assert.True(Tutorial.Touring);
            Assert.Equal(0, Tutorial.TourStep);
            InputFeed.Press(KeyCode.RightArrow); Game.Steps(2);
            InputFeed.Press(KeyCode.Return); Game.Steps(2);
            Assert.Equal(2, Tutorial.TourStep);
            InputFeed.Press(KeyCode.LeftArrow); Game.Steps(2);
            Assert.Equal(1, Tutorial.TourStep);
            Assert.Equal(Tutorial.Tour[1].focus, Tutorial.TourFocus);
            // The panel (560 x 190, its top at 750): Back, then Next at the bottom right.
            Click(1036, 907);
            Assert.Equal(0, Tutorial.TourStep);
            Click(1036, 907);   // no Back on the first stop
            Assert.Equal(0, Tutorial.TourStep);
            Click(1156, 907);
            Assert.Equal(1, Tutorial.TourStep);
            Assert.False(RealmHUD.TownOpen);
            InputFeed.Press(KeyCode.Escape); Game.Steps(2);
            Assert.False(Tutorial.Touring);
            Assert.True(Tutorial.TourDone);
            Assert.Null(Tutorial.TourFocus);
            if (RealmHUD.BlocksGameInput) { InputFeed.Press(KeyCode.Escape); Game.Steps(3); }

            // The Grand Tour: not before Rashida; talking to her starts it; each step by its kind.
            Assert.False(Tutorial.QuestActive);
            Use(h, Npc("Salem"));
            InputFeed.Press(KeyCode.E); Game.Steps(3);
            Assert.Equal(-1, Tutorial.Stage);
            Use(h, Npc("Elder Rashida"));
            InputFeed.Press(KeyCode.E); Game.Steps(3);
            Assert.Equal(0, Tutorial.Stage);
            int gold = 0;
            for (int stage = 0; stage < Tutorial.Steps.Length; stage++)
            {
                Assert.Equal(stage, Tutorial.Stage);
                var step = Tutorial.Steps[stage];
                string first = step.target.Split('|')[0];
                if (step.kind == "gather") Gather(h, first, step.count);
                else if (step.kind == "kill")
                {
                    h.Teleport(new Vector3(90f, 0f, 60f)); Game.Steps(2);
                    for (int i = 0; i < step.count; i++) Kill(h, (EnemyType)System.Enum.Parse(typeof(EnemyType), step.target.Split('|')[i % 2]));
                }
                else
                {
                    gold = h.gold;
                    Use(h, Npc(first));
                    InputFeed.Press(KeyCode.E); Game.Steps(3);
                }
            }
            Assert.True(Tutorial.QuestDone);
            Assert.Equal(gold + 5000, h.gold);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void TheLastDanceStartsAtMarwanRunsItsElevenStepsAndPays()
        {
            var h = Game.Playing();
            var last = TouristClub.LastDance;
            var marwan = Npc("Marwan");
            // The club's own ghosts are far above a new hero: they are laid to rest first.
            foreach (var e in Enemy.All.Where(e => e != null && Regions.InTouristClub(e.transform.position)).ToList()) Object.Destroy(e.gameObject);
            Game.Steps(1);
            Use(h, marwan);                 // meeting him starts it and is its first step
            Assert.True(RealmHUD.TownOpen);
            Assert.Equal(1, last.Stage);
            InputFeed.Press(KeyCode.E); Game.Steps(3);
            int gold = 0, paid = 0;
            for (int stage = 1; stage < last.steps.Length; stage++)
            {
                Assert.Equal(stage, last.Stage);
                var step = last.steps[stage];
                if (step.kind == "kill")
                {
                    h.Teleport(TouristClub.Camp + new Vector3(0, 0, 20f)); Game.Steps(2);
                    for (int i = 0; i < step.count; i++) Kill(h, (EnemyType)System.Enum.Parse(typeof(EnemyType), step.target));
                }
                else if (step.kind == "gather" && step.target == "hamour") Gather(h, "hamour", step.count);
                else if (step.kind == "gather")
                {
                    // Cooked at the café's fire: E opens it, then its Cook button's call cooks the batch.
                    var fire = Interactables.All.OfType<CookingFire>().Where(f => Regions.InTouristClub(f.Position)).First();
                    Use(h, fire);
                    Skills.NeverFail = true;
                    Gathering.Cook(Skills.Get(step.target), step.count);
                    for (int i = 0; i < 400 && Gathering.Busy; i++) Game.Steps(1);
                    Skills.NeverFail = false;
                    InputFeed.Press(KeyCode.E); Game.Steps(3);
                }
                else if (step.kind == "build")
                {
                    var lanes = Interactables.All.OfType<QuestObject>().Single(q => q.id == "lanes");
                    Use(h, lanes);              // without the planks and nails nothing is built
                    Assert.Equal(stage, last.Stage);
                    foreach (var (item, n) in step.mats) Skills.Add(item, n);
                    int xp = Skills.Xp[(int)SkillId.Construction];
                    InputFeed.Press(KeyCode.E); Game.Steps(3);
                    Assert.Equal(0, Skills.Count("plank_ghaf"));
                    Assert.Equal(xp + step.xp, Skills.Xp[(int)SkillId.Construction]);
                }
                else if (step.kind == "find")
                {
                    var photos = Interactables.All.OfType<QuestObject>().Where(q => q.id == "photo").ToList();
                    // two photographs, then an earlier save is loaded: every photograph can be taken again
                    var earlier = new SaveData(); StoryQuest.Store(earlier);
                    Use(h, photos[2]); Use(h, photos[3]);
                    StoryQuest.Load(earlier);
                    for (int i = 0; i < photos.Count - 1; i++)
                    {
                        Use(h, photos[i]);
                        Use(h, photos[i]);      // a photograph is taken once
                        Assert.Equal(i + 1, last.Progress);
                    }
                    Use(h, photos[photos.Count - 1]);
                }
                else
                {
                    gold = h.gold; paid = Rewards;
                    Use(h, marwan);
                    InputFeed.Press(KeyCode.E); Game.Steps(3);
                }
                Assert.Equal(stage + 1, last.Stage);
            }
            Assert.True(last.Done);
            Assert.Equal(gold + 60000 + Rewards - paid, h.gold);
            Assert.True(Wardrobe.Owns("aura_memory"));
            Assert.Empty(Game.Errors);
        }
    }
}

using System;
using UnityEngine;

namespace Realm
{
    /// <summary>The first hours of a hero: the camera tour shown once to a new hero, and the Grand
    /// Tour, Elder Rashida's quest that walks them once round the Realm's people, trades and
    /// fights. Steps count ONLY while the quest is active, as story quests do.</summary>
    public static class Tutorial
    {
        /// <summary>
        /// A harness run (the same switches RealmNet checks): the tour, banners and saved prefs
        /// stay out of the way of automated sessions.
        /// </summary>
        public static bool TestRun { get; } = Array.Exists(Environment.GetCommandLineArgs(),
            x => x == "-realmSmokeTest" || x == "-realmShots" || x == "-realmPerf" || x == "-realmBossTest");

        // ---------- the Grand Tour ----------

        /// <summary>
        /// Targets must exist in the world: gather ids are what the nodes give, kill targets are
        /// EnemyType names and talk targets NPC display names, either joined by '|' when any of
        /// them will do. Gather targets stay single ids.
        /// </summary>
        public static readonly StoryQuest.Step[] Steps =
        {
            new StoryQuest.Step{ text="Meet Salem the merchant at his stall in the KLD plaza", kind="talk", target="Salem", count=1 },
            new StoryQuest.Step{ text="Pick 3 khalas dates from the plaza palms (Date Harvesting)", kind="gather", target="khalas", count=3 },
            new StoryQuest.Step{ text="Meet Saif at Warriors, the guild hall beside the plaza", kind="talk", target="Saif", count=1 },
            new StoryQuest.Step{ text="Slay 3 scorpions or sand lizards in the Dunes", kind="kill", target="Scorpion|SandLizard", count=3 },
            new StoryQuest.Step{ text="Visit a banker: Banker Hamad in the Castle of KLD, or any branch", kind="talk", target="Banker Hamad|Banker Mubarak|Banker Hessa|Teller Omar", count=1 },
            new StoryQuest.Step{ text="Take the waystone to Al Ain and meet Master Smith Juma", kind="talk", target="Master Smith Juma", count=1 },
            new StoryQuest.Step{ text="Mine 2 copper ore in the Jebel Hafeet foothills (Quarrying)", kind="gather", target="copper", count=2 },
            new StoryQuest.Step{ text="Catch 2 hamour on the Corniche or at the Family Park lake (Angling)", kind="gather", target="hamour", count=2 },
            new StoryQuest.Step{ text="Return to Elder Rashida in the KLD plaza", kind="talk", target="Elder Rashida", count=1 },
        };
        const string Giver = "Elder Rashida";
        const int RewardGold = 5000;

        public static int Stage { get; private set; } = -1;     // -1 not started · 0..n-1 active · n done
        static int progress;

        public static bool QuestActive => Stage >= 0 && Stage < Steps.Length;
        public static bool QuestDone => Stage >= Steps.Length;
        public static string Objective => QuestActive
            ? Steps[Stage].text + (Steps[Stage].count > 1 ? $"  ·  {progress} / {Steps[Stage].count}" : "")
            : null;

        static bool Matches(string target, string name) => Array.IndexOf(target.Split('|'), name) >= 0;

        static void Advance(int n)
        {
            progress += n;
            if (progress >= Steps[Stage].count)
            {
                Stage++; progress = 0;
                if (QuestDone)
                {
                    var h = Hero.Instance; if (h != null) h.gold += RewardGold;
                    RealmHUD.Banner("The Grand Tour", Giver + ": now you know the Realm, and the Realm knows you. +" + RewardGold.ToString("N0") + " gold.", UIKit.Accent2);
                    RealmAudio.Play(Sfx.LevelUp, 1f, .05f);
                }
                else
                {
                    RealmAudio.Play(Sfx.Pickup, 1f, .05f);
                    RealmHUD.Feed("The Grand Tour: " + Steps[Stage].text, UIKit.Accent2, "scroll-unfurled");
                }
            }
            RealmGame.SaveSoon();
        }

        /// <summary>Talking to Elder Rashida starts the quest; talking to a step's NPC advances it.</summary>
        public static void OnTalk(string npcName)
        {
            if (Stage < 0 && npcName == Giver)
            {
                Stage = 0; progress = 0;
                RealmHUD.Banner("The Grand Tour", Giver + ": walk the Realm once with my list, and come back to me.", UIKit.Accent2);
                RealmAudio.Play(Sfx.Pickup, 1f, .05f);
                RealmGame.SaveSoon();
            }
            else if (QuestActive && Steps[Stage].kind == "talk" && Matches(Steps[Stage].target, npcName)) Advance(1);
        }

        public static void OnKill(Enemy e)
        {
            if (e != null && QuestActive && Steps[Stage].kind == "kill" && Matches(Steps[Stage].target, e.type.ToString())) Advance(1);
        }

        public static void OnGather(string id, int n)
        {
            if (n > 0 && QuestActive && Steps[Stage].kind == "gather" && Steps[Stage].target == id) Advance(n);
        }

        // ---------- the camera tour ----------

        public class Stop
        {
            public string title, body;
            public Vector3? focus;     // where the camera looks; null follows the hero
        }

        public static readonly Stop[] Tour =
        {
            new Stop{ title="The KLD plaza", focus=new Vector3(0f, 0f, 4f),
                body="The heart of the Realm. Left-click the ground to walk, and click a monster to fight it. The wheel zooms; the arrow keys turn the camera." },
            new Stop{ title="Elder Rashida", focus=new Vector3(5f, 0f, -1f),
                body="Walk up to her and press E to talk. Her Grand Tour takes you once round the Realm and pays " + RewardGold.ToString("N0") + " gold at the end." },
            new Stop{ title="Salem's stall", focus=RealmGame.MerchantPoint,
                body="Salem buys and sells the basics: potions, tools and gear. Your bag is on I." },
            new Stop{ title="The waystone", focus=new Vector3(8.5f, 0f, -7f),
                body="Press E at a waystone to travel: the Castle of KLD, Al Ain, the Corniche and more. T opens a portal home from anywhere, and M shows the map." },
            new Stop{ title="Warriors", focus=RealmGame.WarriorsPoint,
                body="The guild hall. Saif posts contracts every day (fishing, harvesting, cooking, hunting), and the cooking fire is by the counter." },
            new Stop{ title="The Bone Quarry", focus=RealmGame.QuarryCenter,
                body="North over the dunes, where the Tyrant Rex hunts. Scorpions and sand lizards on the way are a new hero's first fights." },
            new Stop{ title="Off you go",
                body="Right click or 1 to 4 use your skills, Q drinks a potion, K shows your skills. The help screen can replay this tour." },
        };

        public static bool Touring { get; private set; }
        public static int TourStep { get; private set; }
        public static bool TourDone { get; private set; }
        public static Vector3? TourFocus => Touring ? Tour[TourStep].focus : null;

        public static void StartTour() { TourStep = 0; Touring = true; }

        /// <summary>Next on the last stop ends the tour.</summary>
        public static void Next()
        {
            if (TourStep >= Tour.Length - 1) EndTour();
            else TourStep++;
        }

        public static void Back() { if (TourStep > 0) TourStep--; }

        public static void EndTour()
        {
            Touring = false; TourStep = 0;
            if (!TourDone) { TourDone = true; RealmGame.SaveSoon(); }
        }

        // ---------- saves ----------

        /// <summary>
        /// grandTour holds Stage + 1, so 0 (and a save from before the tour) means not started.
        /// A null save starts fresh, and the camera tour is then shown again.
        /// </summary>
        public static void Load(SaveData s)
        {
            Touring = false; TourStep = 0;
            TourDone = s != null && s.tourDone;
            Stage = (s?.grandTour ?? 0) - 1;
            progress = s?.grandTourCount ?? 0;
        }

        public static void Store(SaveData s)
        {
            s.tourDone = TourDone;
            s.grandTour = Stage + 1;
            s.grandTourCount = progress;
        }
    }
}

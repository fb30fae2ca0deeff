// The hero list (RealmHUD.Heroes, state ChooseClass) and the settings sheet's Switch hero and Log out, as a
// guest on this computer. Clicks go to the controls' GUI positions at s = 1 on the 1920x1080 screen.
using System.IO;
using UnityEngine;
using Xunit;
using static Realm.Tests.AccountTests;

namespace Realm.Tests
{
    public class HeroSelectTests
    {
        // The right-hand panel: x 1416..1896, y 120..1056; its column starts at 1446, 420 wide.
        static readonly Vector2 NameField = new Vector2(1656, 187), Create = new Vector2(1656, 1001), Enter = new Vector2(1656, 1001),
            ChangeLook = new Vector2(1548.5f, 896), Delete = new Vector2(1656, 946), SaveLook = new Vector2(1763.5f, 1001),
            LogOutLink = new Vector2(84, 48);
        // The school cards, two a row from y 240; the pickers' cells (new hero: headwear row at 400, build and
        // height at 452; changing the look: 206 and 258).
        static Vector2 School(int i) => new Vector2(1548.5f + i % 2 * 215, 266 + i / 2 * 60);
        static float HeadwearX(int i) => 1449 + i * 103.5f + 51.75f;
        static float BuildX(int i) => 1449 + i * 66 + 33;
        static float HeightX(int i) => 1665 + i * 66 + 33;
        // The settings sheet (1000x660, centred).
        static readonly Vector2 SwitchHero = new Vector2(1034, 827), LogOut = new Vector2(1179, 827);

        /// <summary>A new game, offline, at the hero list as a guest on this computer.</summary>
        static void AtHeroList(System.Action before = null)
        {
            Game.Start();
            RealmNet.Enabled = false;
            before?.Invoke();
            ToLoginCard();
            Click(new Vector2(1267.2f, 626));   // "Play as a guest on this PC"
            Assert.Equal(RealmGame.State.ChooseClass, RealmGame.Current);
        }

        /// <summary>Makes a saved hero through the game's own calls and comes back to the hero list.</summary>
        static void SavedHero(HeroClass cls, int slot, string name)
        {
            RealmGame.Instance.StartGame(ClassDef.Get(cls), null, slot, name, null);
            Game.Steps(2);
            RealmGame.Instance.LeaveGame(false);
            Game.Steps(1);
        }

        [Fact]
        public void NewHero()
        {
            AtHeroList();
            Type(NameField, "R2");
            Click(Create);
            Assert.Equal("A name of 2 to 16 letters, please.", Hud("heroNote"));
            Assert.Equal(RealmGame.State.ChooseClass, RealmGame.Current);

            Type(NameField, "Layla");
            Click(School(2));
            Click(new Vector2(HeadwearX(2), 400));
            Click(new Vector2(BuildX(2), 452));
            Click(new Vector2(HeightX(0), 452));
            Click(Create);
            Assert.Equal(RealmGame.State.Playing, RealmGame.Current);
            var hero = Hero.Instance;
            Assert.Equal(HeroClass.DuneHunter, hero.def.id);
            Assert.Equal("Layla", hero.heroName);
            Assert.Equal((2, 2, 0), (HeroLooks.Current.headwear, HeroLooks.Current.build, HeroLooks.Current.height));
            var saved = RealmSave.LoadSlot(0);
            Assert.Equal(("Layla", HeroClass.DuneHunter, 2), (saved.heroName, saved.heroClass, saved.looks.headwear));
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void EnterTheRealmWithASavedHero()
        {
            int level = 0, combat = 0;
            AtHeroList(() =>
            {
                Accounts.PlayAsGuest();
                var game = RealmGame.Instance;
                game.StartGame(ClassDef.Get(HeroClass.NightViper), null, 1, "Saif", null);
                Game.Steps(2);
                var h = Hero.Instance;
                Combat.Add(CombatSkill.Attack, 60000); Combat.Add(CombatSkill.Strength, 60000);
                h.Recalc();
                h.gold = 4321;
                h.armor = Combat.Create(3, GearSlot.Body, Rarity.Rare, HeroClass.NightViper);
                h.bag.Add(Combat.Create(2, GearSlot.Head, Rarity.Common, HeroClass.NightViper));
                h.transform.position += new Vector3(30, 0, 30);
                level = h.level = Combat.PowerLevel; combat = Combat.CombatLevel;
                game.LeaveGame(true);
                // A save from before the slots: one file a class, named after it.
                File.WriteAllText(Path.Combine(RealmSave.Folder, "FalconSage.json"),
                    JsonUtility.ToJson(new SaveData { heroClass = HeroClass.FalconSage, heroName = "Old Hamad", gold = 77 }));
            });
            Assert.False(File.Exists(Path.Combine(RealmSave.Folder, "FalconSage.json")));
            Assert.Equal("Old Hamad", RealmSave.LoadSlot((int)HeroClass.FalconSage).heroName);

            Click(Enter);
            Assert.Equal(RealmGame.State.Playing, RealmGame.Current);
            var hero = Hero.Instance;
            Assert.Equal(("Saif", HeroClass.NightViper, 4321), (hero.heroName, hero.def.id, hero.gold));
            Assert.True(level > 1);
            Assert.Equal((level, combat), (hero.level, Combat.CombatLevel));
            Assert.Equal(GearSlot.Body, hero.armor.Slot);
            Assert.Equal(Rarity.Rare, hero.armor.rarity);
            Assert.Contains(hero.bag, it => it.Slot == GearSlot.Head);
            Assert.True(Vector3.Distance(RealmGame.TownPoint, hero.transform.position) < 1f);   // every hero comes back at the castle
            Assert.Equal(1, RealmSave.Slot);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void ChangeLookAndDeleteAHero()
        {
            AtHeroList();
            SavedHero(HeroClass.SandKnight, 0, "Noor");
            Click(ChangeLook);
            Click(new Vector2(HeadwearX(3), 206));
            Click(new Vector2(BuildX(0), 258));
            Click(SaveLook);
            var saved = RealmSave.LoadSlot(0);
            Assert.Equal((3, 0), (saved.looks.headwear, saved.looks.build));

            Click(Delete);
            Assert.True(RealmSave.Exists(0));   // asked once: only a question so far
            Click(Delete);
            Assert.False(RealmSave.Exists(0));
            Assert.Single(Directory.GetFiles(RealmSave.Folder, "slot0.deleted-*.json"));
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void SwitchHeroAndLogOut()
        {
            AtHeroList();
            RealmGame.Instance.StartGame(ClassDef.Get(HeroClass.FalconSage), null, 0, "Rashid", null);
            Game.Steps(2);
            void Settings()
            {
                if (Tutorial.Touring) { InputFeed.Press(KeyCode.Escape); Game.Steps(2); }
                InputFeed.Press(KeyCode.O);
                Game.Steps(2);
            }
            Settings();
            Hero.Instance.gold = 55;
            Click(SwitchHero);
            Assert.Equal(RealmGame.State.ChooseClass, RealmGame.Current);
            Assert.Null(Hero.Instance);
            Assert.True(Accounts.SignedIn);
            Assert.Equal(55, RealmSave.LoadSlot(0).gold);

            Click(Enter);
            Assert.Equal(RealmGame.State.Playing, RealmGame.Current);
            Settings();
            Click(LogOut);
            Assert.Equal(RealmGame.State.Title, RealmGame.Current);
            Assert.False(Accounts.SignedIn);

            Click(new Vector2(1267.2f, 626));   // a guest again, then "‹ Log out" on the hero list
            Assert.Equal(RealmGame.State.ChooseClass, RealmGame.Current);
            Click(LogOutLink);
            Assert.Equal(RealmGame.State.Title, RealmGame.Current);
            Assert.False(Accounts.SignedIn);
            Assert.Empty(Game.Errors);
        }
    }
}

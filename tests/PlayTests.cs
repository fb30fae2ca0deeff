// Playing a hero - moving, fighting, monster packs, dying, the portal home, loot and saving.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Realm.Tests
{
    /// <summary>
    /// Each test starts a new hero through Hero() and drives it through InputFeed, then steps
    /// frames with Game.Steps before it asserts; every test ends by asserting that no errors were
    /// logged.
    /// </summary>
    public class PlayTests
    {
        /// <summary>A new hero in play, the first-visit tour and help closed with Escape as a player does.</summary>
        internal static Hero Hero(HeroClass cls = HeroClass.SandKnight)
        {
            // The class defaults to SandKnight, and the 30 frames that follow let the camera
            // settle before a test reads its offset.
            var h = Game.Playing(cls);
            Game.Steps(30);                    // the camera settles on the hero
            return h;
        }

        /// <summary>Out in the open dunes, far from every pack.</summary>
        internal static readonly Vector3 Dunes = new Vector3(90f, 0f, 60f);
        /// <summary>
        /// The 40 frames after the teleport let the hero and camera settle in the dunes before a
        /// fight or walk begins.
        /// </summary>
        internal static void GoToDunes(Hero h) { h.Teleport(Dunes); Game.Steps(40); }

        /// <summary>
        /// WorldToScreenPoint gives pixels with y from the bottom; the depth in z is dropped.
        /// </summary>
        internal static Vector2 ScreenOf(Vector3 world) { var p = Camera.main.WorldToScreenPoint(world); return new Vector2(p.x, p.y); }
        /// <summary>A left click on a point of the world, through the mouse.</summary>
        internal static void ClickWorld(Vector3 world)
        {
            var p = ScreenOf(world);
            // InputFeed.Click takes GUI coordinates with y from the top, so the screen y is
            // flipped against the screen height.
            InputFeed.Click(new Vector2(p.x, UnityEngine.Screen.height - p.y));
        }
        /// <summary>
        /// Vector3 is a struct, so zeroing y changes only the copy; the result is the ground
        /// distance, ignoring height.
        /// </summary>
        static float Flat(Vector3 v) { v.y = 0; return v.magnitude; }
        static bool Toasted(string text) => RealmGame.Toasts.Any(t => t.text.Contains(text));

        [Fact]
        public void ClickAndHoldMovesTheHeroAndTheCameraFollowsZoomsOrbitsAndResets()
        {
            var h = Hero();
            var cam = Camera.main.GetComponent<IsoCamera>();
            // The camera's offset from the hero before walking, checked later to show that the
            // camera followed at the same offset.
            var offset = Camera.main.transform.position - h.transform.position;
            var to = h.transform.position + new Vector3(5f, 0, 0);
            ClickWorld(to);
            Game.Steps(60);
            Assert.True(Flat(h.transform.position - to) < 0.5f, "walked to " + h.transform.position);

            // holding the button keeps walking toward the cursor, past the first point under it
            var from = h.transform.position;
            // The cursor is held three units ahead; the walk must pass five units, so the hero
            // keeps going past that point.
            InputFeed.MoveMouse(ScreenOf(from + new Vector3(0, 0, 3f)));
            InputFeed.MouseDown(0);
            Game.Steps(45);
            InputFeed.MouseUp(0);
            Game.Steps(20);
            // The position 20 frames after release is compared with the one 10 frames later: under
            // 0.05 of drift means the hero has stopped.
            var stop = h.transform.position;
            Game.Steps(10);
            Assert.True(Flat(stop - from) > 5f, "held walk " + (stop - from));
            Assert.True(Flat(h.transform.position - stop) < 0.05f);   // let go, the hero stops
            Assert.True((Camera.main.transform.position - h.transform.position - offset).magnitude < 0.2f);   // the camera came along

            InputFeed.Scroll(2f); Game.Steps(2);
            // The scroll of 2 brings the distance from 17 to 14, checked to three decimals.
            Assert.Equal(17f - 3f, cam.distance, 3);
            InputFeed.KeyDown(KeyCode.LeftArrow); Game.Steps(15); InputFeed.KeyUp(KeyCode.LeftArrow); Game.Steps(1);
            // Home later restores a yaw of 45, and 15 frames of the left arrow bring it to 95.
            Assert.Equal(95f, cam.yaw, 0);
            var m = new Vector2(960f, 700f);
            InputFeed.MoveMouse(m); InputFeed.MouseDown(1); Game.Steps(1);
            InputFeed.MoveMouse(m + new Vector2(50f, 0)); Game.Steps(1);
            InputFeed.MouseUp(1); Game.Steps(1);
            // A 50 pixel right-drag, times 0.1 and times 4, adds 20 degrees: 95 becomes 115.
            Assert.Equal(95f + 50f * 0.1f * 4f, cam.yaw, 0);      // a right-drag orbits
            InputFeed.Press(KeyCode.Home); Game.Steps(2);
            Assert.Equal(45f, cam.yaw); Assert.Equal(50f, cam.pitch);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void ClickingAFoeFightsItSkillsAndPotionsSpendAndFoesChaseAndStrikeBack()
        {
            var h = Hero();
            GoToDunes(h);
            var foe = Enemy.Spawn(EnemyType.Scorpion, h.transform.position + new Vector3(4f, 0, 0), 3, true);
            var far = Enemy.Spawn(EnemyType.Scorpion, h.transform.position + new Vector3(-40f, 0, 0), 1);
            Game.Steps(1);
            var farHome = far.transform.position;
            // The floating texts are cleared so that only numbers from this fight are counted.
            Fx.Texts.Clear();
            var p = ScreenOf(foe.transform.position + Vector3.up * 0.5f);
            InputFeed.MoveMouse(p); InputFeed.MouseDown(0);          // click and hold on the foe
            bool hitShown = false, hurtShown = false;                 // the numbers that float up
            // The flags are OR-ed frame by frame across 75 frames, because a floating number may
            // fade before the loop ends.
            for (int i = 0; i < 75; i++)
            {
                Game.Steps(1);
                hitShown |= Fx.Texts.Any(t => t.kind == Fx.Kind.Hit || t.kind == Fx.Kind.Crit);
                hurtShown |= Fx.Texts.Any(t => t.kind == Fx.Kind.Hurt);
            }
            InputFeed.MouseUp(0); Game.Steps(1);
            Assert.True(foe.Health.current < foe.Health.max, "the foe took no hit");
            Assert.True(h.Health.current < h.Health.max, $"the foe did not strike back {foe.Health.current}/{foe.Health.max} hero {h.Health.current}/{h.Health.max} dist {Flat(foe.transform.position - h.transform.position)}");
            Assert.True(hitShown && hurtShown);
            // The far foe, 40 units off, gets no orders; moving over 0.3 from where it spawned
            // shows it wanders by itself.
            Assert.True(Flat(far.transform.position - farHome) > 0.3f, "the far foe did not wander");

            // a foe in sight comes for the hero
            var chaser = Enemy.Spawn(EnemyType.SandLizard, h.transform.position + new Vector3(0, 0, 9f), 1);
            Game.Steps(1);
            float gap = Flat(chaser.transform.position - h.transform.position);
            Game.Steps(30);
            // Over 30 frames the lizard spawned nine units away must close by more than two.
            Assert.True(Flat(chaser.transform.position - h.transform.position) < gap - 2f, "no chase");

            // key 1: Cleave costs mana and starts its cooldown; pressed again at once it does nothing
            var cleave = h.def.skills[Spellbook.Loadout[0]];
            float mana = h.mana;
            InputFeed.Press(KeyCode.Alpha1); Game.Steps(1);
            Assert.Equal(mana - h.ManaCost(cleave), h.mana, 0);
            // Cooldowns is indexed by loadout slot, so slot 0 is the key 1 just pressed.
            Assert.True(h.Cooldowns[0] > 0f);
            mana = h.mana;
            Game.Steps(2); InputFeed.Press(KeyCode.Alpha1); Game.Steps(1);
            // Mana may regenerate, so the check is only that the second press spent nothing.
            Assert.True(h.mana >= mana);
            // Mana is zeroed before the wait and again before the press, because it regenerates
            // over the cooldown's frames (30 a second).
            h.mana = 0f; Game.Steps((int)(cleave.cooldown * 30) + 2);
            h.mana = 0f; InputFeed.Press(KeyCode.Alpha1); Game.Steps(1);
            Assert.True(Toasted("Not enough mana"));

            // Q drinks a potion, then the pouch waits for its cooldown
            h.Health.current = h.Health.max * 0.4f;
            int potions = h.potions; float hp = h.Health.current;
            InputFeed.Press(KeyCode.Q); Game.Steps(1);
            Assert.Equal(potions - 1, h.potions);
            Assert.True(h.Health.current > hp + h.Health.max * 0.25f);
            // The second press in the next frame meets the pouch's cooldown: the count stays one
            // lower and a toast says when it is ready.
            InputFeed.Press(KeyCode.Q); Game.Steps(1);
            Assert.Equal(potions - 1, h.potions);
            Assert.True(Toasted("Potion ready in"));

            // shift + click swings where the hero stands: a foe beyond reach under the cursor takes no hit
            var distant = Enemy.Spawn(EnemyType.Scorpion, h.transform.position + new Vector3(-8f, 0, 0), 3, true);
            Game.Steps(30);
            float whole = distant.Health.current;
            InputFeed.MoveMouse(ScreenOf(distant.transform.position + Vector3.up * 0.5f));
            InputFeed.KeyDown(KeyCode.LeftShift); InputFeed.MouseDown(0); Game.Steps(1);
            InputFeed.MouseUp(0); InputFeed.KeyUp(KeyCode.LeftShift); Game.Steps(1);
            Assert.Equal(whole, distant.Health.current);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void PacksArePlacedAnEmptiedPackReturnsAfterItsDelayAndABossIntroducesItselfOnce()
        {
            var h = Hero();
            // Over 100 foes across at least eight zones shows that the packs were placed over the
            // map.
            Assert.True(Enemy.All.Count > 100);
            Assert.True(Enemy.All.Select(e => RealmGame.ZoneName(e.transform.position)).Distinct().Count() >= 8);
            var rex = Enemy.All.Single(e => e.type == EnemyType.TyrantRex);
            Assert.True(rex.isBoss);

            // The pack is picked by the "p0." prefix of its members' netIds.
            var pack = Enemy.All.Where(e => e.netId != null && e.netId.StartsWith("p0.")).ToList();
            Assert.NotEmpty(pack);
            // Ten times maximum health kills each member in one blow.
            foreach (var e in pack) e.Health.TakeDamage(e.Health.max * 10f);
            var t0 = Time.time;
            // A returned pack is any "p0." foe not in the old list; the killed ones still count
            // among the old members.
            Func<bool> back = () => Enemy.All.Any(e => e.netId != null && e.netId.StartsWith("p0.") && !pack.Contains(e));
            // The loop stops after 50 s of game time in case the pack never returns.
            Time.timeScale = 10f;                               // 45 s of game time in 135 frames
            while (!back() && Time.time - t0 < 50f) Game.Steps(1);
            Time.timeScale = 1f;
            // The return is expected close to 45 s, within about a frame of scaled time either
            // way.
            Assert.InRange(Time.time - t0, 44.6f, 45.7f);

            // Coming within 20 units of the rex shows its name banner.
            h.Teleport(rex.transform.position + new Vector3(0, 0, -20f));
            Game.Steps(1);
            Assert.Equal("THE TYRANT REX", Game.Hud<string>("bannerTitle"));
            h.Teleport(Dunes); Game.Steps(2);
            // The banner is overwritten with "-", so a second introduction would replace it and
            // fail the check below.
            RealmHUD.Banner("-", "-", Color.white);
            h.Teleport(rex.transform.position + new Vector3(0, 0, -20f));
            Game.Steps(1);
            Assert.Equal("-", Game.Hud<string>("bannerTitle"));     // once per session
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void AFallenHeroReturnsToTheCastleForATenthOfTheGold()
        {
            var h = Hero();
            GoToDunes(h);
            h.gold = 1000;
            while (!h.Health.Dead) h.Health.TakeDamage(h.Health.max);   // struck down, hit after hit
            Game.Steps(2);
            Assert.Equal(RealmGame.State.Dead, RealmGame.Current);
            // While the state is Dead, the click must leave the hero within 0.5 of the dunes
            // point.
            ClickWorld(h.transform.position + new Vector3(3f, 0, 0));   // the dead take no orders
            Game.Steps(10);
            Assert.True(Flat(h.transform.position - Dunes) < 0.5f);

            // The button's y works out to 345.6 + 230 − 76 + 24 = 523.6.
            InputFeed.Click(new Vector2(960f, 1080f * 0.32f + 230f - 76f + 24f));   // "Return to KLD · lose 10% gold"
            Game.Steps(3);
            Assert.Equal(RealmGame.State.Playing, RealmGame.Current);
            // 1000 gold less its 10% is 900.
            Assert.Equal(900, h.gold);
            Assert.True(Regions.InCastle(h.transform.position));
            Assert.Equal(h.Health.max, h.Health.current);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void TOpensAPortalHomeAfterTheChannelAndMovingBreaksIt()
        {
            var h = Hero();
            InputFeed.Press(KeyCode.T); Game.Steps(2);
            Assert.True(Toasted("already home"));
            Assert.Equal(0f, h.PortalProgress);

            GoToDunes(h);
            // After 15 frames, half a second of the 1.5 s channel, progress is about 0.33.
            InputFeed.Press(KeyCode.T); Game.Steps(15);
            Assert.True(h.PortalProgress > 0.2f);
            ClickWorld(h.transform.position + new Vector3(4f, 0, 0));   // walking off breaks the channel
            Game.Steps(60);
            Assert.Equal(0f, h.PortalProgress);
            Assert.False(Regions.InCastle(h.transform.position));

            // 40 frames are 1.33 s, still short of the 1.5 s channel; 8 more bring it to 1.6 s and
            // the hero is home.
            InputFeed.Press(KeyCode.T); Game.Steps(40);
            Assert.False(Regions.InCastle(h.transform.position));      // 1.5 s of channel
            Game.Steps(8);
            Assert.True(Regions.InCastle(h.transform.position));
            Assert.True(Toasted("Welcome home"));
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void AKillDropsLootGoldIsWalkedUpAndGearIsClickedIntoTheBag()
        {
            var h = Hero();
            GoToDunes(h);
            var foe = Enemy.Spawn(EnemyType.Scorpion, h.transform.position + new Vector3(5f, 0, 0), 2, true);
            Game.Steps(1);
            foe.Health.TakeDamage(foe.Health.max * 10f);
            Game.Steps(1);
            // The gold drop is the one pile with no item that is not a potion.
            var gold = LootDrop.All.Single(l => l.item == null && !l.potion);
            var gear = LootDrop.All.Single(l => l.item != null);                  // an elite drops one piece
            // For a level 2 foe, (1 + 2 × 0.6) × 3 = 6.6, so the pile lies between 3 × 6.6 − 1 =
            // 18.8 and 8 × 6.6 + 1 = 53.8.
            Assert.InRange(gold.gold, 3 * (1 + 2 * 0.6f) * 3 - 1, 8 * (1 + 2 * 0.6f) * 3 + 1);
            int purse;

            Vector3 Past(LootDrop l)
            {
                var d = l.transform.position - h.transform.position; d.y = 0;
                // The target is 2.5 units beyond the drop along the hero's line to it, so the walk
                // goes over the drop.
                return l.transform.position + d.normalized * 2.5f;
            }
            // The setting is kept and restored in finally, so a failed assert does not leave it
            // changed for later tests.
            bool auto = RealmSettings.AutoPickupGold;
            try
            {
                RealmSettings.AutoPickupGold = false;                               // the setting off: walking over leaves it
                ClickWorld(Past(gold)); Game.Steps(60);
                // A destroyed Unity object compares equal to null, so this shows the pile is still
                // there.
                Assert.True(gold != null);
                RealmSettings.AutoPickupGold = true;
                purse = h.gold;
                ClickWorld(Past(gold)); Game.Steps(60);
                Assert.True(gold == null);
                // The destroyed drop's C# fields can still be read, so gold.gold gives the amount
                // that was picked up.
                Assert.True(h.gold >= purse + gold.gold);
            }
            finally { RealmSettings.AutoPickupGold = auto; }

            // a full bag turns the piece away; with room, a click walks over and takes it
            var item = gear.item;
            while (h.bag.Count < Realm.Hero.BagSize) h.bag.Add(Combat.Create(0, GearSlot.Head, Rarity.Common, h.def.id));
            // The click aims 0.3 above the drop to land on it rather than on the ground.
            ClickWorld(gear.transform.position + Vector3.up * 0.3f); Game.Steps(60);
            Assert.True(gear != null);
            Assert.True(Toasted("Your bag is full"));
            h.bag.Clear();
            ClickWorld(gear.transform.position + Vector3.up * 0.3f); Game.Steps(60);
            Assert.True(gear == null);
            // The piece may be put straight on rather than into the bag, so either place counts.
            Assert.True(h.bag.Contains(item) || h.Gear.Contains(item));
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void TheGameAutosavesShowsGameSavedAndTheHeroComesBackAfterARestart()
        {
            var h = Hero();
            h.gold = 4321;
            h.potions = 5;
            var helm = Combat.Create(0, GearSlot.Head, Rarity.Rare, h.def.id);
            h.bag.Add(helm);
            int levels = Combat.TotalLevel;
            Combat.AwardFlat(h.def.id, 500f);                      // skill XP from a fight
            Assert.True(Combat.TotalLevel > levels);
            levels = Combat.TotalLevel; string weapon = h.weapon.name;
            var file = RealmSave.PathFor(0);
            Game.Steps(1);
            // One frame in, the save file does not yet hold the new gold.
            Assert.DoesNotContain("4321", File.ReadAllText(file));
            while (!File.ReadAllText(file).Contains("4321") && Time.unscaledTime < 12f) Game.Steps(1);
            // LastSaveTime matches the moment the file was written, to two decimals.
            Assert.Equal(Time.unscaledTime, RealmGame.LastSaveTime, 2);                   // "Game saved" shows
            float first = RealmGame.LastSaveTime;
            while (RealmGame.LastSaveTime == first && Time.unscaledTime < 25f) Game.Steps(1);
            // The second save must come one AutosaveInterval after the first, to one decimal.
            Assert.Equal(RealmGame.AutosaveInterval, RealmGame.LastSaveTime - first, 1);   // and again one interval later

            // restart: a new game in the same data folder; entering the realm with the slot's hero
            Game.Restart(Combat.Reset);                        // a new process knows no skill XP
            Accounts.PlayAsGuest();
            var save = RealmSave.LoadSlot(0);
            // The hero class comes from the saved data, and the hero is started from slot 0.
            RealmGame.Instance.StartGame(ClassDef.Get(save.heroClass), save, 0, null, null);   // "Enter the Realm"
            Game.Steps(3);
            var back = Realm.Hero.Instance;
            // A new Hero object is built from the save, not the old one reused.
            Assert.NotSame(h, back);
            Assert.Equal("Tester", back.heroName);
            Assert.Equal(4321, back.gold);
            Assert.Equal(5, back.potions);
            Assert.Equal(weapon, back.weapon.name);
            Assert.Contains(back.bag, it => it.name == helm.name && it.rarity == Rarity.Rare);
            // The total level equals the one after the award, so the skill XP was saved and loaded
            // back.
            Assert.Equal(levels, Combat.TotalLevel);
            Assert.Empty(Game.Errors);
        }
    }
}

// The stables and riding, and flying mounts, reached as a player does: the hero stands at a
// stable keeper, E opens the stables, clicks go to the window's buttons at their GUI positions (s = 1 on
// the stand-in's 1920x1080 screen, worked out from RealmHUD.DrawStable, DrawMountPicker and DrawDock).
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Realm.Tests
{
    public class MountTests
    {
        static Hero NewHero() => Game.Playing();

        static void Click(float x, float y) => Game.Click(x, y);
        static void Press(KeyCode k, int frames = 3) { InputFeed.Press(k); Game.Steps(frames); }
        static bool Toasted(string text) => RealmGame.Toasts.Any(t => t.text.Contains(text));

        /// <summary>Stands the hero at the stable keeper and presses E.</summary>
        static void OpenStables(Hero h, TownNpc keeper)
        {
            h.Teleport(keeper.Position);
            Game.Steps(2);
            Press(KeyCode.E);
            Assert.True(RealmHUD.TownOpen);
        }

        // Row r of the stables (owned first, then by level): its left button (Try free / Equip) and
        // its right one (Buy / Ride).
        static void Left(int row) => Click(1192, 334 + 76 * row);
        static void Right(int row) => Click(1315, 334 + 76 * row);

        [Fact]
        public void StablesSellForGoldAndLevelLendForAMinuteEquipAndRideAndRToggles()
        {
            var h = NewHero();
            var keeper = Interactables.All.OfType<TownNpc>().First(n => n.role == NpcRole.Stable);
            h.gold = 10000;
            OpenStables(h, keeper);
            // Rows: camel (level 1), Obsidian Stallion (token only), horse (level 4), ...
            Right(1);                                   // the token mount is not sold for gold
            Right(2);                                   // the horse needs a higher level
            Mounts.Buy(h, Mounts.Get("warden"));        // admin-only mounts are not listed, nor sold
            Assert.True(Toasted("Not for sale"));
            Assert.Empty(Mounts.Owned);
            Assert.Equal(10000, h.gold);
            Right(0);                                   // buy the camel: paid, owned and equipped
            Assert.Equal(new[] { "camel" }, Mounts.Owned);
            Assert.Equal(10000 - 600, h.gold);
            Assert.Equal("camel", Mounts.Equipped);
            Right(0);                                   // ride it: the stables close
            Assert.True(Mounts.Riding);
            Assert.False(RealmHUD.TownOpen);
            Assert.Equal(1.45f, Mounts.SpeedMult);
            Press(KeyCode.R);
            Assert.False(Mounts.Riding);
            Press(KeyCode.R);
            Assert.True(Mounts.Riding);

            // Riding into the tunnels gets you off, and R there is refused.
            h.Teleport(Regions.TunnelsCenter);
            Game.Steps(3);
            Assert.False(Mounts.Riding);
            Press(KeyCode.R);
            Assert.False(Mounts.Riding);
            Assert.True(Toasted("No room to ride down here."));

            // Any mount may be tried for a minute, then the equipped one comes back under the rider.
            OpenStables(h, keeper);
            Left(1);                                    // try the token-only stallion
            Assert.True(Mounts.Riding);
            Assert.Equal("stallion", Mounts.Current.id);
            Assert.NotNull(h.transform.Find("Mount Obsidian Stallion"));
            Time.timeScale = 15f;                       // a half second a frame
            Game.Steps(122);
            Time.timeScale = 1f;
            Game.Steps(2);
            Assert.Equal("camel", Mounts.Current.id);
            Assert.Null(h.transform.Find("Mount Obsidian Stallion"));
            Assert.NotNull(h.transform.Find("Mount Desert Camel"));
            Assert.DoesNotContain("stallion", Mounts.Owned);

            // A second mount; Equip picks the one R rides; the picker rides either.
            h.level = 4; h.gold = 5000;
            Press(KeyCode.R);
            OpenStables(h, keeper);
            Right(2);                                   // buy the horse: it is equipped at once
            Assert.Equal("horse", Mounts.Equipped);
            Left(0);                                    // equip the camel again
            Assert.Equal("camel", Mounts.Equipped);
            Press(KeyCode.E);
            Assert.False(RealmHUD.TownOpen);
            Click(1647, 195);                           // the mount button opens the picker
            Assert.True((bool)typeof(RealmHUD).GetField("showMounts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            Click(1125, 503 + 58 + 25);                 // Ride on its second row, the horse
            Assert.True(Mounts.Riding);
            Assert.Equal("horse", Mounts.Equipped);
            Assert.Equal(1.75f, Mounts.SpeedMult);
            Assert.NotNull(h.transform.Find("Mount Arabian Horse"));
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void FlyingMountsClimbAndDescendByKeysAndDockButtonsAndLand()
        {
            var h = NewHero();
            h.Teleport(new Vector3(90f, 0f, 60f));      // the open dunes
            Mounts.Grant("falcon");
            Mounts.Equip("falcon");
            Press(KeyCode.R, 60);
            Assert.True(Mounts.Flying);
            float cruise = Mounts.RiderLift;            // take-off settles about 3.2 m up
            Assert.True(cruise > 3f, "took off to " + cruise);
            InputFeed.KeyDown(KeyCode.Space); Game.Steps(15); InputFeed.KeyUp(KeyCode.Space); Game.Steps(30);
            float up = Mounts.RiderLift;
            Assert.True(up > cruise + 1f, "space climbed to " + up);
            // Holding the mouse on the dock's "Fly up" button climbs too, to the ceiling.
            InputFeed.MoveMouse(new Vector2(1315, 1080 - 980)); InputFeed.MouseDown(0); Game.Steps(60);
            InputFeed.MouseUp(0); Game.Steps(60);
            Assert.True(Mounts.RiderLift > up + 1f, "button climbed to " + Mounts.RiderLift);
            float top = Mounts.RiderLift;
            Assert.True(top < Mounts.MaxFly + 2.5f);
            // X comes down; the dock's "Fly down" brings it to the ground.
            InputFeed.KeyDown(KeyCode.X); Game.Steps(15); InputFeed.KeyUp(KeyCode.X); Game.Steps(30);
            Assert.True(Mounts.RiderLift < top - 1f, "x descended to " + Mounts.RiderLift);
            InputFeed.MoveMouse(new Vector2(1315, 1080 - 1018)); InputFeed.MouseDown(0); Game.Steps(90);
            InputFeed.MouseUp(0); Game.Steps(30);
            Assert.True(Mounts.Landed);
            Assert.True(Toasted("You land."));
            Assert.True(Mounts.Riding);
            Assert.Empty(Game.Errors);
        }
    }
}

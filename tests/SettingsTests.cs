/*
 * Drives the settings sheet, the HUD's movable windows and the statistics, performance and help
 * keys the way a player does: keys and clicks at fixed 1920x1080 positions. Each test then checks
 * the game statics those controls set, and that they come back after a restart in the same data
 * folder. Sheet holds the steps shared with WorldTests. Fresh clears the statics of the classes
 * that keep settings and empties the placed-window table, Restart quits and starts again through
 * Fresh, and Playing chains Fresh, Game.Start and Enter to reach a guest hero in play. Every test
 * ends with Sheet.Fresh in a finally block, so even a failing assertion leaves no changed statics
 * or placed windows for the next test.
 */
using System.Collections;
using System.Reflection;
using Realm;
using UnityEngine;
using Xunit;
using static Realm.Tests.Game;

namespace Realm.Tests
{
    /// <summary>Steps shared by SettingsTests and WorldTests: the settings sheet's layout, a fresh start
    /// and a restart in the same data folder.</summary>
    static class Sheet
    {
        /// <summary>
        /// Covers static and instance, public and non-public members, so the reflection below can
        /// reach private statics such as the wins table and the WinOf method.
        /// </summary>
        public const BindingFlags Any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        // The settings sheet at 1920x1080: tab i, and the control column of page row k.
        public static void Tab(int i) => Click(585, 314 + 48 * i);
        /// <summary>
        /// Page rows are 58 px apart from y 315: row 0 is at 315 and row 5 at 605.
        /// </summary>
        public static float RowY(int k) => 315 + 58 * k;
        /// <summary>
        /// Switch is the x of a row's on/off switch. Done and Reset are the x of the sheet's two
        /// bottom buttons, which sit at y Buttons.
        /// </summary>
        public const float Switch = 1393, Done = 1339, Reset = 841, Buttons = 827;

        /// <summary>What a new process starts from: the statics of the classes that keep settings (Game.ResetStatics),
        /// and no window placed yet.</summary>
        public static void Fresh()
        {
            // The wins dictionary is emptied as well, so no window starts at a place or size set
            // by an earlier test.
            Game.ResetStatics(typeof(RealmSettings), typeof(RealmAudio), typeof(RealmHUD), typeof(Lang), typeof(Holidays), typeof(PrayerTimes));
            ((IDictionary)typeof(RealmHUD).GetField("wins", Any).GetValue(null)).Clear();
        }

        /// <summary>Quits, then starts the game again in the same data folder (REALM_DATA unchanged).</summary>
        public static void Restart() => Game.Restart(Fresh);

        /// <summary>A new guest hero in play, the first tour ended and the help sheet put away.</summary>
        public static Hero Enter()
        {
            Accounts.PlayAsGuest();
            RealmGame.Instance.StartGame(ClassDef.Get(HeroClass.SandKnight), null, 0, "Tester", null);
            Game.Steps(5);
            // Escape is spent on the tour here, so a later Escape opens the settings sheet instead
            // (the first test relies on this).
            Key(KeyCode.Escape);   // ends the tour
            Key(KeyCode.H);        // the help sheet is open at first
            return Hero.Instance;
        }

        /// <summary>
        /// Fresh runs before Game.Start, so the start sees default statics and an empty window
        /// table, as a new process would.
        /// </summary>
        public static Hero Playing()
        {
            Fresh();
            Game.Start();
            return Enter();
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void SettingsTabsApplyTheirChangesKeepThemAcrossARestartAndResetToDefaults()
        {
            try
            {
                Sheet.Playing();
                Key(KeyCode.Escape);
                // Enter has already closed the tour and the help sheet, so this Escape opens
                // settings.
                Assert.True(Hud<bool>("showSettings"));

                Sheet.Tab(0);                                        // Graphics
                Click(1195, Sheet.RowY(0));                          // Quality: Low
                Click(Sheet.Switch, Sheet.RowY(2));                  // Bloom off
                Assert.Equal(0, RealmSettings.Quality);
                // Quality Low also reaches Unity's own QualitySettings: anti-aliasing 0 and a
                // shadow distance of 40.
                Assert.Equal(0, QualitySettings.antiAliasing);
                Assert.Equal(40f, QualitySettings.shadowDistance);
                Assert.False(RealmSettings.Bloom);
                Sheet.Tab(1);                                        // Display & colour
                Click(1369, Sheet.RowY(4));                          // Time of day: Dusk
                Click(1250, Sheet.RowY(5));                          // Brightness: half way
                Assert.Equal(2, RealmSettings.TimeOfDay);
                // Dusk sets the fog density to 0.013. After the restart the same value is checked
                // on RenderSettings.fogDensity.
                Assert.Equal(0.013f, Lighting.FogDensity);
                Assert.Equal(1.05f, RealmSettings.Brightness, 2);
                Sheet.Tab(2);                                        // Audio
                Click(1250, Sheet.RowY(0));                          // Master: 50%
                Assert.Equal(0.5f, RealmAudio.MasterVolume, 2);
                Sheet.Tab(3);                                        // Interface
                Click(1349, Sheet.RowY(0));                          // Arabic
                Click(1304, Sheet.RowY(1));                          // the fourth theme
                Assert.True(Lang.Arabic);
                // With Arabic on, Caps returns its text unchanged.
                Assert.Equal("Settings", UIKit.Caps("Settings"));    // Arabic has no capitals
                Assert.Equal(RealmSettings.Presets[3].accent, UIKit.Accent);
                Sheet.Tab(4);                                        // Accessibility
                Click(Sheet.Switch, Sheet.RowY(0));                  // Reduce motion
                Assert.False(RealmSettings.ShakeEnabled);
                Sheet.Tab(5);                                        // Gameplay
                Click(Sheet.Switch, Sheet.RowY(0));                  // Item labels off
                Assert.False(RealmSettings.AlwaysShowLoot);
                Click(Sheet.Done, Sheet.Buttons);
                Assert.False(Hud<bool>("showSettings"));

                // Every value below must have been read back from the data folder, since Fresh
                // inside Restart cleared the statics. Reduce motion is checked as ReduceMotion
                // true, the same switch that turned ShakeEnabled off.
                Sheet.Restart();
                Assert.Equal(0, RealmSettings.Quality);
                Assert.Equal(0, QualitySettings.antiAliasing);
                Assert.False(RealmSettings.Bloom);
                Assert.Equal(2, RealmSettings.TimeOfDay);
                Assert.Equal(0.013f, RenderSettings.fogDensity);
                Assert.Equal(1.05f, RealmSettings.Brightness, 2);
                Assert.Equal(0.5f, RealmAudio.MasterVolume, 2);
                Assert.True(Lang.Arabic);
                Assert.Equal(RealmSettings.Presets[3].accent, RealmSettings.Accent);
                Assert.True(RealmSettings.ReduceMotion);
                Assert.False(RealmSettings.AlwaysShowLoot);

                // The restart leaves no hero in play, so one is entered again. This time the sheet
                // is opened from the cog rather than with Escape.
                Sheet.Enter();
                Click(1597, 45);                                     // the cog
                Assert.True(Hud<bool>("showSettings"));
                // Reset puts back the defaults checked below. The second restart then shows that
                // the defaults were kept too.
                Click(Sheet.Reset, Sheet.Buttons);
                Assert.Equal(2, RealmSettings.Quality);
                Assert.Equal(4, QualitySettings.antiAliasing);
                Assert.True(RealmSettings.Bloom);
                Assert.Equal(0, RealmSettings.TimeOfDay);
                Assert.Equal(0.0042f, Lighting.FogDensity);
                Assert.Equal(1f, RealmSettings.Brightness);
                Assert.Equal(RealmSettings.Presets[0].accent, RealmSettings.Accent);
                Assert.False(RealmSettings.ReduceMotion);
                Key(KeyCode.Escape);
                Assert.False(Hud<bool>("showSettings"));
                // O opens the sheet on tab 2, where Escape opened it on the last tab chosen.
                Key(KeyCode.O);                                      // O opens on the Audio tab
                Assert.True(Hud<bool>("showSettings"));
                Assert.Equal(2, Hud<int>("settingsTab"));
                Sheet.Restart();
                Assert.Equal(2, RealmSettings.Quality);
                Assert.Equal(0, RealmSettings.TimeOfDay);
                Assert.Empty(Game.Errors);
            }
            finally { Sheet.Fresh(); }
        }

        /// <summary>
        /// Calls the private static WinOf with a window's key to get that window's record. WinField
        /// then reads one of the record's public fields by name.
        /// </summary>
        static object Win(string key) => typeof(RealmHUD).GetMethod("WinOf", Sheet.Any).Invoke(null, new object[] { key });
        static T WinField<T>(string key, string field) { var w = Win(key); return (T)w.GetType().GetField(field).GetValue(w); }

        [Fact]
        public void WindowsDragResizeMinimiseToATabRestoreCloseAndKeepTheirPlace()
        {
            try
            {
                const string help = "How to play";                   // 820 x 560 at (550, 250)
                Sheet.Playing();
                Key(KeyCode.H);
                Assert.True(Hud<bool>("showHelp"));
                // drag by the title bar
                InputFeed.MoveMouse(new Vector2(600, 1080 - 270)); InputFeed.MouseDown(0); Game.Steps(2);
                // InputFeed takes screen coordinates with y from the bottom, hence 1080 - y for
                // the GUI's top-down positions.
                InputFeed.MoveMouse(new Vector2(650, 1080 - 300)); Game.Steps(2);
                InputFeed.MoveMouse(new Vector2(700, 1080 - 370)); Game.Steps(2);
                InputFeed.MouseUp(0); Game.Steps(2);
                Assert.Equal(new Vector2(50, 70), WinField<Vector2>(help, "offset"));
                // resize by the bottom-right corner, now at (1420, 880)
                InputFeed.MoveMouse(new Vector2(1410, 1080 - 870)); InputFeed.MouseDown(0); Game.Steps(2);
                // The corner is pressed at (1410, 870) and dragged 82 px right and 56 px down.
                // That is a tenth of 820 and of 560, so the window's scale k becomes 1.1.
                InputFeed.MoveMouse(new Vector2(1492, 1080 - 926)); Game.Steps(2);
                InputFeed.MouseUp(0); Game.Steps(2);
                Assert.Equal(1.1f, WinField<float>(help, "k"), 3);
                // minimise with –, restore from its tab at the top, close with ×
                float k = 1.1f;
                // The window's top-left is now (600, 320), and its buttons scale with k. The
                // minimise button is 15 px in from the right and 15 px down: (600 + 805 * 1.1, 320
                // + 16.5) = (1485.5, 336.5).
                Click(600 + (820 - 15) * k, 320 + 15 * k);
                Assert.True(WinField<bool>(help, "min"));
                Assert.True(RealmHUD.SomeWindowMinimised);
                Click(900, 25);
                Assert.False(WinField<bool>(help, "min"));
                Assert.True(Hud<bool>("showHelp"));
                // The close button is 46 px in from the right and 38 px down: (600 + 774 * 1.1,
                // 320 + 41.8) = (1451.4, 361.8).
                Click(600 + (820 - 46) * k, 320 + 38 * k);
                Assert.False(Hud<bool>("showHelp"));

                // Only the place and the scale are checked after the restart. The window was
                // closed before it.
                Sheet.Restart();
                Assert.Equal(new Vector2(50, 70), WinField<Vector2>(help, "offset"));
                Assert.Equal(1.1f, WinField<float>(help, "k"), 3);
                Assert.Empty(Game.Errors);
            }
            finally { Sheet.Fresh(); }
        }

        [Fact]
        public void StatisticsHelpAndThePerformanceLineAnswerTheirKeys()
        {
            try
            {
                var hero = Sheet.Playing();
                Key(KeyCode.F2);
                Assert.True(Hud<bool>("showStats"));
                var e = Enemy.Spawn(EnemyType.Scorpion, hero.transform.position + new Vector3(5, 0, 5), 1);
                // A hit of three times the scorpion's full health kills it at once, and the kill
                // lands in the session statistics.
                e.TakeHit(e.Health.max * 3f);
                Game.Steps(3);
                Assert.Equal(1, GameStats.Session.kills);
                Key(KeyCode.F2);
                Assert.False(Hud<bool>("showStats"));

                Game.Steps(40);
                // No key has turned on the performance line; F3 then switches it off and on again.
                Assert.True(Hud<bool>("showPerf"));
                Assert.InRange(Hud<float>("fpsSmooth"), 29f, 31f);    // the frame loop's fixed 1/30 s step
                Key(KeyCode.F3);
                Assert.False(Hud<bool>("showPerf"));
                Key(KeyCode.F3);
                Assert.True(Hud<bool>("showPerf"));

                Key(KeyCode.H);
                Assert.True(Hud<bool>("showHelp"));
                // Replaying the tour closes the help sheet and starts the tutorial.
                Click(1235, 290);                                    // "Replay the tour"
                Assert.False(Hud<bool>("showHelp"));
                Assert.True(Tutorial.Touring);
                Assert.Empty(Game.Errors);
            }
            finally { Sheet.Fresh(); }
        }
    }
}

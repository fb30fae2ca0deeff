/*
 * Exercises the single-player world through the running game: the map and goal radar, prayer times
 * and their reminders, holiday themes and collectibles, sandstorms and time-of-day lighting, and
 * positional sound and music. Each fact starts a hero with Sheet.Playing and drives it with keys,
 * clicks and Game.Steps. It checks private HUD and system state through Hud<T> and reflection.
 * Every fact resets with Sheet.Fresh in a finally block, so a failed assert cannot leave an open
 * window, a changed setting or a moved hero for the next fact.
 */
using System;
using System.Collections;
using Realm;
using UnityEngine;
using Xunit;
using static Realm.Tests.Game;

namespace Realm.Tests
{
    /// <summary>
    /// Unlike the online tests, these need no server, so the class takes no fixture.
    /// </summary>
    public class WorldTests
    {
        /// <summary>
        /// Reads a field by name through reflection with the Sheet.Any binding flags, so private
        /// fields of HUD objects, cards and the audio system can be checked; a wrong name makes
        /// GetField return null and the GetValue call throw.
        /// </summary>
        static object Get(object o, string field) => o.GetType().GetField(field, Sheet.Any).GetValue(o);

        [Fact]
        public void MapShowsTheRealmAndThisRegionWithLayersAndCardsAndTheRadarPointsAtTheGoal()
        {
            // The finally block runs Sheet.Fresh even after a failed assert, undoing the hidden
            // map layer and the travel to Al Ain.
            try
            {
                var hero = Sheet.Playing();
                // the Grand Tour's goal is Elder Rashida, far off: the pointer goes by a waystone first
                var rashida = Array.Find(UnityEngine.Object.FindObjectsByType<TownNpc>(FindObjectsSortMode.None), n => n.displayName == "Elder Rashida");
                // TrackedTarget is the goal's own position, while TrackedPointer is a waystone's
                // arrival point; the stone must lie within 220 units of the hero and trackedVia
                // must name it.
                Assert.Equal(rashida.Position, Hud<Vector3?>("TrackedTarget"));
                var stone = Waystone.All.Find(w => w.Arrival == Hud<Vector3?>("TrackedPointer"));
                Assert.NotNull(stone);
                Assert.True((stone.Arrival - hero.transform.position).magnitude < 220f);
                Assert.NotNull(Hud<string>("trackedVia"));

                Key(KeyCode.M);                                      // the map window, 1200 x 720 at (360, 170)
                Assert.True(Hud<bool>("showMap"));
                // MoveMouse takes screen coordinates with y counted from the bottom, so 1080 - 706
                // puts the cursor at GUI point (1095, 706), the same spot clicked at the end to
                // travel.
                InputFeed.MoveMouse(new Vector2(1095, 1080 - 706)); Game.Steps(3);   // over Al Ain on the atlas
                Assert.Equal("Al Ain", Get(Hud<object>("mapHover"), "name"));
                // facts is a static dictionary keyed by place name; the hover card for Al Ain must
                // report people and gathering spots.
                var card = ((IDictionary)typeof(RealmHUD).GetField("facts", Sheet.Any).GetValue(null))["Al Ain"];
                Assert.True((int)Get(card, "people") > 0 && (int)Get(card, "gather") > 0);
                Click(1380, 442);                                    // the legend's Monsters row
                const int monsters = 1 << 3;                         // MapLayer.Monsters
                // Bit 3 is the value 8; the legend click must set that bit both in the HUD field
                // and in the saved preference.
                Assert.Equal(monsters, Hud<int>("mapHidden"));
                Assert.Equal(monsters, PlayerPrefs.GetInt("realm.map.hidden", 0));
                Click(1393, 206);                                    // "This region"
                Assert.Equal(1, Hud<int>("mapTab"));
                Click(1226, 206);                                    // "Whole Realm"
                // Back on the whole-realm tab the same atlas point travels there; the 30 steps let
                // the map close and the hero arrive.
                Click(1095, 706);                                    // travel to Al Ain
                Game.Steps(30);
                Assert.False(Hud<bool>("showMap"));
                Assert.True(Regions.InAlAin(hero.transform.position));
                Assert.Empty(Game.Errors);
            }
            finally { Sheet.Fresh(); }
        }

        /// <summary>Today's times as the game keeps them: the given prayers next to now, the rest well past.</summary>
        static void Schedule(params (int prayer, double seconds)[] moves)
        {
            // Six entries, indexed as the facts below use them (1 sunrise, 2 Dhuhr, 3 Asr, 4
            // Maghrib); every one starts six hours back, so no reminder fires for it.
            var t = new DateTime[6];
            for (int i = 0; i < t.Length; i++) t[i] = PrayerTimes.UaeNow.AddHours(-6);
            foreach (var (i, secs) in moves) t[i] = PrayerTimes.UaeNow.AddSeconds(secs);
            // Replaces the private cache the game reads today's times from, so the moved prayers
            // fall the given seconds from now.
            typeof(PrayerTimes).GetField("cache", Sheet.Any).SetValue(null, t);
        }

        [Fact]
        public void PrayerTimesNameTheNextPrayerForTheCityRemindAheadAndOnTimeAndCallIftarInRamadan()
        {
            try
            {
                Sheet.Playing();
                Key(KeyCode.Escape);
                Sheet.Tab(5);                                        // Gameplay
                Click(1400, Sheet.RowY(4));                          // "Prayer times for" ›
                Assert.Equal("Al Ain", PrayerTimes.Cities[PrayerTimes.City].name);
                var now = PrayerTimes.UaeNow;
                // Al Ain's coordinates; the comparison holds only when the next prayer is today,
                // since after the day's last prayer Next falls on tomorrow.
                var alAin = PrayerTimes.For(now.Date, 24.2075, 55.7447);
                var next = PrayerTimes.Next;
                Assert.NotEqual(1, next.index);                      // sunrise is no prayer
                Assert.True(next.at > now);
                if (next.at.Date == now.Date) Assert.Equal(alAin[next.index], next.at);
                Key(KeyCode.Escape);

                PrayerTimes.Reminders = true;                        // on only now: a real prayer's banner would take the clicks above
                // Dhuhr 5 s past opens its on-time banner; Asr 570 s ahead is 9.5 minutes, which
                // the reminder toast shows as 10.
                Schedule((2, -5), (3, 570));                         // Dhuhr just came, Asr in 9.5 minutes
                Game.Steps(2);
                Assert.True(RealmHUD.PrayerOpen);
                Assert.Equal("Time for Dhuhr", Hud<string>("prayerTitle"));
                Assert.EndsWith("Al Ain", Hud<string>("prayerSub"));
                Assert.Contains(RealmGame.Toasts, t => t.text.StartsWith("Asr in 10 minutes"));

                // In Ramadan the Maghrib banner becomes the iftar call and brings fireworks.
                Holidays.Mode = (int)Holiday.Ramadan;
                Schedule((4, -5));                                   // Maghrib
                Game.Steps(2);
                Assert.Equal("Iftar time", Hud<string>("prayerTitle"));
                Assert.NotNull(GameObject.Find("Firework"));         // iftar's fireworks
                Assert.Empty(Game.Errors);
            }
            finally { Sheet.Fresh(); }
        }

        /// <summary>
        /// Answers 1 when any transform under the enemy has "Pumpkin" in its name, else 0, so
        /// summing over spawns counts the dressed ones.
        /// </summary>
        static int Dressed(Enemy e)
        {
            foreach (var t in e.GetComponentsInChildren<Transform>()) if (t.name.Contains("Pumpkin")) return 1;
            return 0;
        }

        [Fact]
        public void HolidaysDressTownsAndEnemiesAndTheirCollectiblesEarnTheCosmetic()
        {
            try
            {
                // Fixed dates pin the holiday detection; a plain August day must give None.
                Assert.Equal(Holiday.Ramadan, Holidays.Detect(new DateTime(2025, 3, 10)));
                Assert.Equal(Holiday.EidAlFitr, Holidays.Detect(new DateTime(2025, 3, 31)));
                Assert.Equal(Holiday.EidAlAdha, Holidays.Detect(new DateTime(2025, 6, 6)));
                Assert.Equal(Holiday.Halloween, Holidays.Detect(new DateTime(2025, 10, 31)));
                Assert.Equal(Holiday.NationalDay, Holidays.Detect(new DateTime(2025, 12, 2)));
                Assert.Equal(Holiday.Christmas, Holidays.Detect(new DateTime(2025, 12, 25)));
                Assert.Equal(Holiday.None, Holidays.Detect(new DateTime(2025, 8, 1)));

                var hero = Sheet.Playing();
                Key(KeyCode.Escape);
                Sheet.Tab(5);
                // Two steps back with the left arrow from the starting theme land on Halloween.
                Click(1164, Sheet.RowY(5)); Click(1164, Sheet.RowY(5));   // "Holiday theme" ‹ ‹ : Halloween
                Key(KeyCode.Escape);
                Assert.Equal(Holiday.Halloween, Holidays.Current);
                Game.Steps(2);
                var decor = GameObject.Find("Holiday Halloween");
                Assert.NotNull(decor);
                Assert.True(decor.transform.childCount > 50);
                int dressed = 0;
                for (int i = 0; i < 20; i++)                         // about a third wear a pumpkin
                    dressed += Dressed(Enemy.Spawn(EnemyType.Scorpion, hero.transform.position + new Vector3(6 + i, 0, 6), 1));
                // A range of 1 to 19 out of 20 proves some but not all are dressed, and any random
                // split passes.
                Assert.InRange(dressed, 1, 19);

                // Worked: the year's count starts at Needed - 2, the boss's three drops take it to
                // Needed + 1, crossing Needed, so the reward cosmetic must be owned.
                Holidays.Counts["Halloween-" + PrayerTimes.UaeNow.Year] = Holidays.Needed - 2;
                var boss = Enemy.Spawn(EnemyType.TyrantRex, hero.transform.position + new Vector3(10, 0, 10), 5);
                boss.TakeHit(boss.Health.max * 3f);                  // a boss always drops three
                Game.Steps(2);
                Assert.Equal(Holidays.Needed + 1, Holidays.Count(Holiday.Halloween));
                Assert.True(Wardrobe.Owns(Holidays.RewardCosmetic(Holiday.Halloween)));

                // After a restart the chosen theme is read back from saved settings.
                Sheet.Restart();                                     // the choice is kept
                Assert.Equal(Holiday.Halloween, Holidays.Current);
                Assert.Empty(Game.Errors);
            }
            finally { Sheet.Fresh(); }
        }

        [Fact]
        public void SandstormsComeAndGoAndTheTimeOfDaySetsTheLightAndFog()
        {
            try
            {
                var hero = Sheet.Playing();
                hero.transform.position = new Vector3(40, 0, 60);    // the open Dunes
                Game.Steps(3);
                // With no storm, the fog is the plain lighting density.
                Assert.Equal(0f, Weather.Storm);
                Assert.Equal(Lighting.FogDensity, RenderSettings.fogDensity);

                Weather.Summon();                                    // the admin tools' "Summon sandstorm"
                // 150 steps let the summoned storm build past 0.3, with wind above 1.4 and fog
                // above 1.7 times normal.
                Game.Steps(150);
                Assert.True(Weather.Storm > 0.3f);
                Assert.True(Weather.WindBoost > 1.4f);
                Assert.True(RenderSettings.fogDensity > Lighting.FogDensity * 1.7f);
                Assert.Contains(RealmGame.Toasts, t => t.text.StartsWith("A sandstorm"));
                var weather = RealmGame.Instance.GetComponent<Weather>();
                // Zeroing the private timer ends the storm; 400 steps let it fade back to none and
                // the fog return to normal.
                typeof(Weather).GetField("timer", Sheet.Any).SetValue(weather, 0f);   // its time is up
                Game.Steps(400);
                Assert.Equal(0f, Weather.Storm);
                Assert.Equal(Lighting.FogDensity, RenderSettings.fogDensity);

                float daySun = Lighting.SunIntensity;
                RealmSettings.TimeOfDay = 2; Lighting.Apply();        // the settings' Time of day: Dusk
                Game.Steps(2);
                // Dusk sets its own fog density of 0.013 and a dimmer sun than the day's.
                Assert.Equal(0.013f, RenderSettings.fogDensity);
                Assert.Equal(Lighting.AmbientSky, RenderSettings.ambientSkyColor);
                Assert.True(Lighting.SunIntensity < daySun);
                Assert.Empty(Game.Errors);
            }
            finally { Sheet.Fresh(); }
        }

        /// <summary>
        /// Every audio source under the game object, looping music and one-shot effects alike.
        /// </summary>
        static AudioSource[] Sources() => RealmGame.Instance.GetComponentsInChildren<AudioSource>();
        static object Mood() => Get(RealmAudio.Instance, "currentMood");
        static float Voice(string clip)
        {
            // The first playing one-shot with the clip's name; 0 when none is playing, so a sound
            // out of hearing reads 0.
            var a = Array.Find(Sources(), s => s.isPlaying && !s.loop && s.clip.name == clip);
            return a == null ? 0f : a.volume;
        }

        [Fact]
        public void EffectsAndMusicAreMadeAtStartPlayByDistanceFollowZoneAndBossesAtTheSetVolumes()
        {
            try
            {
                var hero = Sheet.Playing();
                var clips = (IDictionary)Get(RealmAudio.Instance, "clips");
                // Every Sfx value must have a made clip, and there must be exactly three music
                // moods.
                foreach (Sfx sfx in Enum.GetValues(typeof(Sfx))) Assert.True(clips.Contains(sfx), sfx + " has no sound");
                var music = (IDictionary)Get(RealmAudio.Instance, "music");
                Assert.Equal(3, music.Count);
                Assert.Equal("Town", Mood().ToString());

                RealmAudio.Play(Sfx.Hit, hero.transform.position);
                float near = Voice("Hit");
                // At the hero the effect plays at its base 0.5, scaled by the effects and master
                // volumes and a further 0.7.
                Assert.Equal(0.5f * RealmAudio.SfxVolume * RealmAudio.MasterVolume * 0.7f, near, 4);
                Game.Steps(10);
                RealmAudio.Play(Sfx.Hit, hero.transform.position + new Vector3(15, 0, 0));
                // A quarter at 15 units makes the hearing range 30, so the crit at 40 units is
                // never played.
                Assert.Equal(near * 0.25f, Voice("Hit"), 4);         // half the hearing range: a quarter
                RealmAudio.Play(Sfx.Crit, hero.transform.position + new Vector3(40, 0, 0));
                Assert.Equal(0f, Voice("Crit"));                     // out of hearing

                hero.transform.position = new Vector3(40, 0, 60);    // out of town
                Game.Steps(3);
                Assert.Equal("Desert", Mood().ToString());
                // A boss within reach switches the music to Boss; once it is dead the mood returns
                // to the zone's Desert.
                var boss = Enemy.Spawn(EnemyType.TyrantRex, hero.transform.position + new Vector3(12, 0, 12), 5);
                Game.Steps(3);
                Assert.Equal("Boss", Mood().ToString());
                boss.TakeHit(boss.Health.max * 3f);
                Game.Steps(3);
                Assert.Equal("Desert", Mood().ToString());

                RealmAudio.MusicVolume = 0.2f; RealmAudio.SaveSettings();   // the settings' Music slider
                Game.Steps(150);
                var playing = Array.Find(Sources(), s => s.loop && s.isPlaying && s.clip == (AudioClip)music[MusicGen.Mood.Desert]);
                // After 150 steps the Desert track settles at the slider's 0.2 times master volume
                // times 0.75.
                Assert.Equal(0.2f * RealmAudio.MasterVolume * 0.75f, playing.volume, 3);
                Assert.Empty(Game.Errors);
            }
            finally { Sheet.Fresh(); }
        }
    }
}

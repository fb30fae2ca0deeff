/*
 * Starts the game through the Game helper and checks two outcomes: a plain start builds a
 * populated World and rests on the title screen, and a guest NightViper hero reaches play. Each
 * test ends by requiring that no errors were logged.
 */
using UnityEngine;
using Xunit;

namespace Realm.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartBuildsTheWorldAndShowsTheTitle()
        {
            var game = Game.Start(30);
            Assert.NotNull(GameObject.Find("World"));
            // More than a hundred children shows the world was filled in, not just its root object
            // created.
            Assert.True(GameObject.Find("World").transform.childCount > 100);
            Assert.Equal(RealmGame.State.Title, RealmGame.Current);
            Assert.NotNull(game.GetComponent<RealmHUD>());
            Assert.NotNull(game.GetComponent<Weather>());
            Assert.NotNull(Camera.main);
            Assert.Empty(Game.Errors);
        }

        [Fact]
        public void AGuestHeroEntersTheRealm()
        {
            var hero = Game.Play(HeroClass.NightViper, 30);
            Assert.NotNull(hero);
            Assert.Equal(RealmGame.State.Playing, RealmGame.Current);
            Assert.Equal(HeroClass.NightViper, hero.def.id);
            Assert.Empty(Game.Errors);
        }
    }
}

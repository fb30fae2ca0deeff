// The game's own command-line switches, each run end to end in the built example as a child process
// (the game reads its switches from the process's command line), judged by its log and exit code.
using System;
using Xunit;

namespace Realm.Tests
{
    public class SwitchTests
    {
        [Fact]
        public void SmokeTestPlaysEveryClassAndEndsOk()
        {
            var (code, log) = Game.RunExample(TimeSpan.FromMinutes(15), null, "-realmSmokeTest");
            Assert.Contains("[Realm] SMOKE OK", log);
            Assert.Empty(Game.Problems(log));
            Assert.Equal(0, code);
        }
    }
}

// The online part of the game's own -realmSmokeTest switch, run end to end as a child process against
// the server stand-in: accounts, cloud saves, support, chat, social, then (-realmNetBot) party and
// trade with netbot.
using System;
using Xunit;

namespace Realm.Tests
{
    public class OnlineSwitchTests
    {
        [Fact]
        public void SmokeTestOnlinePartPassesAgainstTheServerStandIn()
        {
            using var server = new ServerStandIn();
            var (code, output) = Game.RunExample(TimeSpan.FromSeconds(180), null, "-realmSmokeTest", "-realmNetOnly", "-realmServer", server.Start(), "-realmNetBot");
            Assert.True(code == 0, "exit " + code + "\n" + output);
            Assert.Contains("[Realm] cloud saves OK", output);
            Assert.Contains("[Realm] online OK", output);
            Assert.Contains("[Realm] SMOKE OK", output);
            Assert.Empty(Game.Problems(output));
        }
    }
}

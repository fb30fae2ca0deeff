// The game's own harness switches -realmBossTest, -realmPerf, -realmShots and -realmUpdateTest, each run
// end to end as a child process of the built example (copied next to this assembly), with a fresh
// data folder; the log and the exit code show whether the run reached its end.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Realm.Tests
{
    public class SwitchTests2 : IDisposable
    {
        // This test's folder: REALM_DATA is its "data", and the game's cache (its harness saves) lands beside it.
        readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "realm-tests", Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() { try { Directory.Delete(root, true); } catch (IOException) { } }

        [Fact]
        public void BossTestFightsTheChosenBossesAndQuits()
        {
            // A pack boss found in its lair and a class-dungeon boss spawned at its point.
            var (code, log) = Run(120, null, "-realmBossTest", "-bossOnly", "HollowKing,Saqr");
            Assert.True(code == 0, "exit " + code + "\n" + log);
            Assert.Empty(Game.Problems(log));
            var fights = Regex.Matches(log, @"^\[Realm\] boss (\w+) .+ dodge=\w+: (WIN|LOSS) in", RegexOptions.Multiline);
            Assert.Equal(2 * 2 * ClassDef.All.Length, fights.Count);
            Assert.All(fights, m => Assert.Contains(m.Groups[1].Value, new[] { "HollowKing", "Saqr" }));
            Assert.Contains(fights, m => m.Groups[1].Value == "HollowKing" && m.Groups[2].Value == "WIN");
            Assert.Contains(fights, m => m.Groups[1].Value == "Saqr" && m.Groups[2].Value == "WIN");
            var summary = Regex.Matches(log, @"^\[Realm\] BOSS SUMMARY (\w+) L\d+ (not )?dodging: win \d+/" + ClassDef.All.Length + ",", RegexOptions.Multiline);
            Assert.Equal(new[] { "HollowKing", "HollowKing", "Saqr", "Saqr" }, summary.Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void PerfToursItsScenesAndWritesItsTable()
        {
            string tag = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string table = Path.Combine(AppContext.BaseDirectory, "perf-" + tag + ".txt");
            try
            {
                var (code, log) = Run(120, null, "-realmPerf", "-perfTag", tag);
                Assert.True(code == 0, "exit " + code + "\n" + log);
                Assert.Empty(Game.Problems(log));
                Assert.Contains("[Realm] PERF", log);
                Assert.True(File.Exists(table), "no " + table);
                string text = File.ReadAllText(table);
                Assert.Contains("Realm perf  ·  " + tag, text);
                foreach (var scene in new[] { "castle", "dunes-combat", "family-park", "empty-quarter", "castle-cosmetics" })
                    Assert.Matches(new Regex("^" + scene + @" +\d+\.\d\d +\d+ +\d+\.\d\d +\d+\.\d\d ", RegexOptions.Multiline), text);
            }
            finally { File.Delete(table); }
        }

        [Fact]
        public void ShotsWalkItsFiveSpotsWithTheHeroKeptAlive()
        {
            // The walk (five spots, 1.5 s each) does not quit the game: the run stays in play until it
            // is closed. Once an autosave shows the session past the walk's length, "quit" closes it.
            string save = null;
            var (code, log) = Run(120, input =>
            {
                var until = DateTime.UtcNow.AddSeconds(90);
                while (Seconds(save = Directory.GetFiles(root, "slot*.json", SearchOption.AllDirectories).FirstOrDefault(f => f.Contains("shot-saves"))) < 7.5f)
                {
                    if (DateTime.UtcNow > until) throw new TimeoutException("no autosave past the walk");
                    Thread.Sleep(200);
                }
                input.WriteLine("quit");
            }, "-realmShots");
            Assert.True(code == 0, "exit " + code + "\n" + log);
            Assert.Empty(Game.Problems(log));
            using var doc = JsonDocument.Parse(File.ReadAllText(save));
            Assert.Equal(0, doc.RootElement.GetProperty("stats").GetProperty("deaths").GetInt32());
        }

        [Fact]
        public void UpdateTestAsksTheServerForTheNewestBuildAndQuits()
        {
            using var server = new ServerStandIn { Environment = { ["Logging__LogLevel__Microsoft.AspNetCore.Hosting.Diagnostics"] = "Information" } };
            var (code, log) = Run(60, null, "-realmUpdateTest", "-realmServer", server.Start());   // the server logs the requests it serves
            Assert.True(code == 0, "exit " + code + "\n" + log);
            Assert.Empty(Game.Problems(log));
            // This build carries no BuildStamp, so it never counts as out of date.
            Assert.Contains("[Realm] update test: newer False", log);
            var asked = new Regex(@"Request finished HTTP/1.1 GET \S+/download/info - 200");
            for (int i = 0; i < 50 && !asked.IsMatch(server.Log); i++) Thread.Sleep(100);
            Assert.Matches(asked, server.Log);
        }

        /// <summary>Game seconds played in the save at the path, or -1 while it is missing or being written.</summary>
        static float Seconds(string path)
        {
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                return doc.RootElement.GetProperty("stats").GetProperty("seconds").GetSingle();
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is ArgumentNullException || e is UnauthorizedAccessException) { return -1f; }
        }

        /// <summary>The built example with the switches, REALM_DATA at this test's "data" (see Game.RunExample).</summary>
        (int code, string log) Run(int seconds, Action<StreamWriter> during, params string[] args) =>
            Game.RunExample(TimeSpan.FromSeconds(seconds), Path.Combine(root, "data"), during, args);
    }
}

// The game's own harness switches -realmBossTest, -realmPerf, -realmShots and -realmUpdateTest, each run
// end to end as a child process of the built example (copied next to this assembly), with a fresh
// data folder; the log and the exit code show whether the run reached its end.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Realm.Tests
{
    public class SwitchTests2 : IDisposable
    {
        static readonly Regex ErrorLine = new Regex(@"^(Error|Exception)", RegexOptions.Multiline);
        // This test's folder: REALM_DATA is its "data", and the game's cache (its harness saves) lands beside it.
        readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "realm-tests", Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() { try { Directory.Delete(root, true); } catch (IOException) { } }

        [Fact]
        public void BossTestFightsTheChosenBossesAndQuits()
        {
            // A pack boss found in its lair and a class-dungeon boss spawned at its point.
            var (code, log) = Run("-realmBossTest -bossOnly HollowKing,Saqr", 120);
            Assert.True(code == 0, "exit " + code + "\n" + log);
            Assert.DoesNotMatch(ErrorLine, log);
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
                var (code, log) = Run("-realmPerf -perfTag " + tag, 120);
                Assert.True(code == 0, "exit " + code + "\n" + log);
                Assert.DoesNotMatch(ErrorLine, log);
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
            var (code, log) = Run("-realmShots", 120, input =>
            {
                var until = DateTime.UtcNow.AddSeconds(90);
                while (Seconds(save = Directory.GetFiles(root, "slot*.json", SearchOption.AllDirectories).FirstOrDefault(f => f.Contains("shot-saves"))) < 7.5f)
                {
                    if (DateTime.UtcNow > until) throw new TimeoutException("no autosave past the walk");
                    Thread.Sleep(200);
                }
                input.WriteLine("quit");
            });
            Assert.True(code == 0, "exit " + code + "\n" + log);
            Assert.DoesNotMatch(ErrorLine, log);
            using var doc = JsonDocument.Parse(File.ReadAllText(save));
            Assert.Equal(0, doc.RootElement.GetProperty("stats").GetProperty("deaths").GetInt32());
        }

        [Fact]
        public void UpdateTestAsksTheServerForTheNewestBuildAndQuits()
        {
            var server = StartServer(out string url, out StringBuilder served);
            try
            {
                var (code, log) = Run("-realmUpdateTest -realmServer " + url, 60);
                Assert.True(code == 0, "exit " + code + "\n" + log);
                Assert.DoesNotMatch(ErrorLine, log);
                // This build carries no BuildStamp, so it never counts as out of date.
                Assert.Contains("[Realm] update test: newer False", log);
                var asked = new Regex(@"Request finished HTTP/1.1 GET \S+/download/info - 200");
                for (int i = 0; i < 50 && !asked.IsMatch(Text(served)); i++) Thread.Sleep(100);
                Assert.Matches(asked, Text(served));
            }
            finally { try { server.Kill(true); server.WaitForExit(5000); } catch (InvalidOperationException) { } server.Dispose(); }
        }

        static string Text(StringBuilder b) { lock (b) return b.ToString(); }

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

        /// <summary>
        /// Runs the built example with the switches, REALM_DATA in a fresh folder and standard input
        /// piped (so frames run unpaced); during gets its input while it runs.
        /// </summary>
        (int code, string log) Run(string switches, int seconds, Action<StreamWriter> during = null)
        {
            var psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "RealmExample.dll") + "\" " + switches)
            { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            psi.Environment["REALM_DATA"] = Path.Combine(root, "data");
            var log = new StringBuilder();
            using var p = new Process { StartInfo = psi };
            p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            var work = Task.Run(() => during?.Invoke(p.StandardInput));
            work.ContinueWith(t => { try { p.Kill(true); } catch (InvalidOperationException) { } }, TaskContinuationOptions.OnlyOnFaulted);
            if (!p.WaitForExit(seconds * 1000)) { p.Kill(true); throw new TimeoutException("the game did not quit in " + seconds + " s\n" + Text(log)); }
            p.WaitForExit();
            work.Wait();
            return (p.ExitCode, Text(log));
        }

        /// <summary>The server stand-in on a free port (built first if it is not yet), logging the requests it serves.</summary>
        static Process StartServer(out string url, out StringBuilder served)
        {
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "server"))) root = Path.GetDirectoryName(root);
            string dir = Path.Combine(root, "stubs", "server"), dll = Path.Combine(dir, "bin", "Release", "net10.0", "RealmServer.dll");
            if (!File.Exists(dll)) Process.Start("dotnet", "build -c Release \"" + dir + "\"").WaitForExit();
            var psi = new ProcessStartInfo("dotnet", "\"" + dll + "\" --port 0") { RedirectStandardOutput = true, UseShellExecute = false };
            psi.Environment["Logging__LogLevel__Microsoft.AspNetCore.Hosting.Diagnostics"] = "Information";
            var p = new Process { StartInfo = psi };
            var log = served = new StringBuilder();
            var port = new TaskCompletionSource<string>();
            p.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                lock (log) log.AppendLine(e.Data);
                var m = Regex.Match(e.Data, @"listening on (http://\S+)");
                if (m.Success) port.TrySetResult(m.Groups[1].Value);
            };
            p.Start();
            p.BeginOutputReadLine();
            if (!port.Task.Wait(30000)) { p.Kill(true); throw new Exception("the server stand-in did not start"); }
            url = port.Task.Result;
            return p;
        }
    }
}

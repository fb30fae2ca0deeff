// The online part of the game's own -realmSmokeTest switch, run end to end as a child process against
// the server stand-in: accounts, cloud saves, support, chat, social, then (-realmNetBot) party and
// trade with netbot.
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Realm.Tests
{
    public class OnlineSwitchTests
    {
        [Fact]
        public void SmokeTestOnlinePartPassesAgainstTheServerStandIn()
        {
            Process server = StartServer(out string url);
            try
            {
                var (code, output) = RunExample("-realmSmokeTest -realmNetOnly -realmServer " + url + " -realmNetBot", 180);
                Assert.True(code == 0, "exit " + code + "\n" + output);
                Assert.Contains("[Realm] cloud saves OK", output);
                Assert.Contains("[Realm] online OK", output);
                Assert.Contains("[Realm] SMOKE OK", output);
                Assert.DoesNotMatch(new Regex(@"^(Error|Exception)", RegexOptions.Multiline), output);
            }
            finally { try { server.Kill(true); server.WaitForExit(5000); } catch (InvalidOperationException) { } server.Dispose(); }
        }

        /// <summary>The server stand-in on a free port (built first if it is not yet), with its URL.</summary>
        static Process StartServer(out string url)
        {
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "server"))) root = Path.GetDirectoryName(root);
            string dir = Path.Combine(root, "stubs", "server"), dll = Path.Combine(dir, "bin", "Release", "net10.0", "RealmServer.dll");
            if (!File.Exists(dll)) Process.Start("dotnet", "build -c Release \"" + dir + "\"").WaitForExit();
            var p = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" --port 0") { RedirectStandardOutput = true, UseShellExecute = false });
            var line = Task.Run(() => { string l; while ((l = p.StandardOutput.ReadLine()) != null && !l.Contains("listening on ")) { } return l; });
            if (!line.Wait(30000) || line.Result == null) { p.Kill(true); throw new Exception("the server stand-in did not start"); }
            url = Regex.Match(line.Result, @"http://\S+").Value;
            Task.Run(() => p.StandardOutput.ReadToEnd());                    // keeps its pipe drained
            return p;
        }

        /// <summary>Runs the built example (next to this assembly) with the switches and a fresh data folder.</summary>
        static (int code, string output) RunExample(string switches, int seconds)
        {
            var psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "RealmExample.dll") + "\" " + switches)
            { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            psi.Environment["REALM_DATA"] = Path.Combine(Path.GetTempPath(), "realm-tests", Guid.NewGuid().ToString("N"));
            using var p = Process.Start(psi);
            var err = p.StandardError.ReadToEndAsync();
            var output = p.StandardOutput.ReadToEndAsync();
            if (!p.WaitForExit(seconds * 1000)) { p.Kill(true); throw new TimeoutException("the game did not quit in " + seconds + " s"); }
            return (p.ExitCode, output.Result + err.Result);
        }
    }
}

// The game's own command-line switches, each run end to end in the built example as a child process
// (the game reads its switches from the process's command line), judged by its log and exit code.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Realm.Tests
{
    public class SwitchTests
    {
        [Fact]
        public void SmokeTestPlaysEveryClassAndEndsOk()
        {
            var (code, log) = Run(TimeSpan.FromMinutes(15), "-realmSmokeTest");
            Assert.Contains("[Realm] SMOKE OK", log);
            Assert.Empty(Problems(log));
            Assert.Equal(0, code);
        }

        /// <summary>
        /// Runs RealmExample.dll (copied beside this assembly by the project reference) with the
        /// switches and a fresh REALM_DATA, stdin closed so the host steps frames as fast as it can;
        /// returns the exit code and the whole output. A run past the limit is killed and fails.
        /// </summary>
        static (int code, string log) Run(TimeSpan limit, params string[] args)
        {
            string data = Path.Combine(Path.GetTempPath(), "realm-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            var psi = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = data, UseShellExecute = false,
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "RealmExample.dll"));
            foreach (var a in args) psi.ArgumentList.Add(a);
            psi.Environment["REALM_DATA"] = data;
            var log = new StringBuilder();
            using var p = new Process { StartInfo = psi };
            p.OutputDataReceived += (_, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
            p.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
            p.Start();
            p.StandardInput.Close();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            if (!p.WaitForExit((int)limit.TotalMilliseconds))
            {
                p.Kill(true);
                Assert.Fail($"{string.Join(" ", args)} still running after {limit}:\n{log}");
            }
            p.WaitForExit();   // drains the output
            lock (log) return (p.ExitCode, log.ToString());
        }

        /// <summary>The lines where an error or an exception was logged.</summary>
        static string[] Problems(string log) =>
            log.Split('\n').Where(l => l.StartsWith("Error") || l.Contains("Exception")).ToArray();
    }
}

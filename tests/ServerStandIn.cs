// The server stand-in (stubs/server) as a child process on a free port, for the tests that go online.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Realm.Tests
{
    /// <summary>The server stand-in, started on first use (a class fixture, or `using` in a test) and
    /// killed on Dispose. The test project builds it, in the test assembly's own configuration.</summary>
    public sealed class ServerStandIn : IDisposable
    {
        Process proc;
        readonly List<string> lines = new List<string>();
        public string Url { get; private set; }
        /// <summary>Environment variables for the server process, set before Start.</summary>
        public Dictionary<string, string> Environment { get; } = new Dictionary<string, string>();

        /// <summary>Everything the server has written to its standard output so far.</summary>
        public string Log { get { lock (lines) return string.Join("\n", lines); } }

        /// <summary>Starts the server with "--port 0" and the extra arguments (e.g. "--admin", "name"), once;
        /// gives its URL.</summary>
        public string Start(params string[] args)
        {
            if (proc != null) return Url;
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "server"))) root = Path.GetDirectoryName(root);
            string conf = typeof(ServerStandIn).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>().Configuration;
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            psi.ArgumentList.Add(Path.Combine(root, "stubs", "server", "bin", conf, "net10.0", "RealmServer.dll"));
            psi.ArgumentList.Add("--port");
            psi.ArgumentList.Add("0");
            foreach (var a in args) psi.ArgumentList.Add(a);
            foreach (var e in Environment) psi.Environment[e.Key] = e.Value;
            proc = new Process { StartInfo = psi };
            var ready = new ManualResetEventSlim();
            proc.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                lock (lines) lines.Add(e.Data);
                var m = Regex.Match(e.Data, @"listening on (http://\S+)");
                if (m.Success) { Url = m.Groups[1].Value; ready.Set(); }
            };
            proc.Start();
            proc.BeginOutputReadLine();
            Assert.True(ready.Wait(30000), "the server stand-in did not start");
            return Url;
        }

        public void Dispose()
        {
            if (proc == null) return;
            try { proc.Kill(true); proc.WaitForExit(5000); } catch (InvalidOperationException) { }
            proc.Dispose();
            proc = null;
        }
    }
}

// Runs the game in process as the example host does: a fresh data folder, the object "Realm" with
// RealmGame, and the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Realm;
using UnityEngine;
using Xunit;

namespace Realm.Tests
{
    public static class Game
    {
        public static readonly List<string> Errors = new List<string>();
        static bool hooked;

        /// <summary>Starts a new game in an empty data folder and steps until the world is built.</summary>
        public static RealmGame Start(int frames = 5)
        {
            FrameLoop.Reset();
            ResetStatics(typeof(RealmHUD));   // the windows a new process starts with
            string data = Path.Combine(Path.GetTempPath(), "realm-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("REALM_DATA", data);
            PrayerTimes.Reminders = false;   // they follow the wall clock: only the prayer test turns them on
            Errors.Clear();
            if (!hooked)
            {
                hooked = true;
                Application.logMessageReceived += (msg, stack, type) =>
                {
                    if (type == LogType.Error || type == LogType.Exception) Errors.Add(msg + "\n" + stack);
                };
            }
            var game = new GameObject("Realm").AddComponent<RealmGame>();
            Steps(frames);
            return game;
        }

        /// <summary>Starts a game and a new hero of the class in slot 0, as a guest on this computer.</summary>
        public static Hero Play(HeroClass cls = HeroClass.SandKnight, int frames = 3)
        {
            Start();
            Accounts.PlayAsGuest();
            RealmGame.Instance.StartGame(ClassDef.Get(cls), null, 0, "Tester", null);
            Steps(frames);
            return Hero.Instance;
        }

        public static void Steps(int n) { for (int i = 0; i < n; i++) FrameLoop.Step(); }

        /// <summary>A new hero in play (Play) with the first-visit tour and help closed as a player does.</summary>
        public static Hero Playing(HeroClass cls = HeroClass.SandKnight)
        {
            var h = Play(cls);
            EndTour();
            return h;
        }

        /// <summary>Escape ends the first-visit tour, and again closes the help if it still holds the keys.</summary>
        public static void EndTour()
        {
            InputFeed.Clear();
            Key(KeyCode.Escape);
            if (RealmHUD.BlocksGameInput) Key(KeyCode.Escape);
        }

        /// <summary>A press of the key, then the frames the game needs to answer it.</summary>
        public static void Key(KeyCode k) { InputFeed.Press(k); Steps(3); }

        /// <summary>A left click at the GUI point (s = 1 on the stand-in's 1920x1080 screen), then the frames the HUD needs.</summary>
        public static void Click(float x, float y, int frames = 3) { InputFeed.Click(new Vector2(x, y)); Steps(frames); }

        /// <summary>Stands the hero at the thing and presses E.</summary>
        public static void Use(Hero h, IInteractable it)
        {
            h.Teleport(it.Position);
            Steps(2);
            Assert.Same(it, Interactables.Nearest(h.transform.position));
            Key(KeyCode.E);
        }

        /// <summary>Steps frames (the web requests finish on their own threads) until the condition holds,
        /// for at most ms of wall-clock time; gives whether it holds.</summary>
        public static bool Until(Func<bool> done, int ms = 15000)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < ms) { Steps(1); Thread.Sleep(5); }
            return done();
        }

        /// <summary>Gold paid by achievements so far (they pay as they unlock, once a second).</summary>
        public static int Rewards => Achievements.All.Where(d => Achievements.Unlocked.Contains(d.id)).Sum(d => d.gold);

        /// <summary>A static field of the HUD (it keeps its windows' state in them).</summary>
        public static T Hud<T>(string field) => (T)typeof(RealmHUD).GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);

        /// <summary>Quits, then starts the game again in the same data folder (REALM_DATA unchanged);
        /// fresh, if given, runs between, to put back what a new process starts from (see ResetStatics).</summary>
        public static RealmGame Restart(Action fresh = null)
        {
            Application.Quit();
            Steps(1);
            FrameLoop.Reset();
            fresh?.Invoke();
            var game = new GameObject("Realm").AddComponent<RealmGame>();
            Steps(5);
            return game;
        }

        static Assembly pristine;

        /// <summary>Puts the types' static fields of value types and strings (not constants or readonly ones)
        /// back as a new process has them: as a second, untouched load of the game's assembly holds them.</summary>
        public static void ResetStatics(params Type[] types)
        {
            const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            pristine ??= new AssemblyLoadContext("pristine").LoadFromAssemblyPath(typeof(RealmGame).Assembly.Location);
            foreach (var t in types)
            {
                var p = pristine.GetType(t.FullName);
                foreach (var f in t.GetFields(statics))
                    if (!f.IsLiteral && !f.IsInitOnly && (f.FieldType.IsValueType || f.FieldType == typeof(string)))
                        f.SetValue(null, p.GetField(f.Name, statics).GetValue(null));
            }
        }

        /// <summary>
        /// Runs RealmExample.dll (copied beside this assembly by the project reference) with the switches,
        /// REALM_DATA and the working folder at data (a fresh folder if null) and standard input piped, so
        /// the host steps frames as fast as it can; returns the exit code and the whole output. A run past
        /// the limit is killed and fails.
        /// </summary>
        public static (int code, string log) RunExample(TimeSpan limit, string data, params string[] args) => RunExample(limit, data, null, args);

        /// <summary>As above; during gets the game's standard input while it runs (else it is closed at once).</summary>
        public static (int code, string log) RunExample(TimeSpan limit, string data, Action<StreamWriter> during, params string[] args)
        {
            data = Directory.CreateDirectory(data ?? Path.Combine(Path.GetTempPath(), "realm-tests", Guid.NewGuid().ToString("N"))).FullName;
            var psi = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = data, UseShellExecute = false,
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "RealmExample.dll"));
            foreach (var a in args) psi.ArgumentList.Add(a);
            psi.Environment["REALM_DATA"] = data;
            var log = new StringBuilder();
            string Text() { lock (log) return log.ToString(); }
            using var p = new Process { StartInfo = psi };
            p.OutputDataReceived += (_, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
            p.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            if (during == null) p.StandardInput.Close();
            var work = Task.Run(() => during?.Invoke(p.StandardInput));
            work.ContinueWith(t => { try { p.Kill(true); } catch (InvalidOperationException) { } }, TaskContinuationOptions.OnlyOnFaulted);
            if (!p.WaitForExit((int)limit.TotalMilliseconds))
            {
                p.Kill(true);
                Assert.Fail($"{string.Join(" ", args)} still running after {limit}:\n{Text()}");
            }
            p.WaitForExit();   // drains the output
            work.Wait();
            return (p.ExitCode, Text());
        }

        /// <summary>The lines of a log where an error or an exception was logged.</summary>
        public static string[] Problems(string log) =>
            log.Split('\n').Where(l => l.StartsWith("Error") || l.Contains("Exception")).ToArray();
    }
}

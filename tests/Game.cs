// Runs the game in process as the example host does: a fresh data folder, the object "Realm" with
// RealmGame, and the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using Realm;
using UnityEngine;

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
            string data = Path.Combine(Path.GetTempPath(), "realm-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("REALM_DATA", data);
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
    }
}

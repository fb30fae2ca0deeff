// The host's part of the game, standing where a Unity scene and player loop stood: it creates the
// object "Realm" with RealmGame and runs the engine stand-in's frame loop until Application.Quit.
// The game reads its own switches (-realmSmokeTest and the rest) from the process's command line.
// Lines on standard input feed the input device: "key K" (press), "down K", "up K", "move X Y",
// "click X Y" (GUI space), "type TEXT", "quit".
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

static class Program
{
    static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();

    static int Main()
    {
        bool live = !Console.IsInputRedirected;
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Enqueue(l); }) { IsBackground = true }.Start();
        new GameObject("Realm").AddComponent<Realm.RealmGame>();
        var clock = Stopwatch.StartNew();
        while (!FrameLoop.QuitRequested)
        {
            while (lines.TryDequeue(out var l)) Feed(l.Trim().Split(' ', 3));
            FrameLoop.Step();
            // Played by a person, a frame lasts as long as the game time it stands for.
            if (live) { var wait = FrameLoop.FrameCount * FrameLoop.FixedDeltaTime * 1000 - clock.ElapsedMilliseconds; if (wait > 0) Thread.Sleep((int)wait); }
        }
        return FrameLoop.ExitCode;
    }

    static void Feed(string[] w)
    {
        try
        {
            switch (w[0])
            {
                case "key": InputFeed.Press(Key(w[1])); break;
                case "down": InputFeed.KeyDown(Key(w[1])); break;
                case "up": InputFeed.KeyUp(Key(w[1])); break;
                case "move": InputFeed.MoveMouse(new Vector2(float.Parse(w[1]), float.Parse(w[2]))); break;
                case "click": InputFeed.Click(new Vector2(float.Parse(w[1]), float.Parse(w[2]))); break;
                case "type": InputFeed.Type(w.Length > 1 ? string.Join(" ", w, 1, w.Length - 1) : ""); break;
                case "quit": Application.Quit(); break;
            }
        }
        catch (Exception e) { Console.Error.WriteLine("input: " + e.Message); }
    }

    static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
}

using System.Collections;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;

namespace Realm
{
    // Updating, the proper way for a game that's already running: download the new build to
    // one side, unpack it beside the old one, and only then hand over - a small batch script
    // outlives us just long enough to swap the files and start the new copy. You never wait.
    public static class SelfUpdate
    {
        public enum State { Idle, Downloading, Unpacking, Ready, Failed }
        public static State Now { get; private set; } = State.Idle;
        public static float Progress { get; private set; }
        public static string Error = "";

        static string Install { get { return System.IO.Path.GetDirectoryName(Application.dataPath); } }
        static string Work { get { return System.IO.Path.Combine(Application.persistentDataPath, "update"); } }
        static string Staged { get { return System.IO.Path.Combine(Work, "unpacked"); } }

        /// The editor can't swap a running game, and the autopilot must never restart on a whim
        public static bool Supported { get { return Application.platform == RuntimePlatform.WindowsPlayer && !Tutorial.TestRun; } }

        public static void Begin()
        {
            // Ignored while working or ready. After Idle or Failed it can start again.
            if (!Supported || Now == State.Downloading || Now == State.Unpacking || Now == State.Ready) return;
            RealmNet.Ensure();
            RealmNet.Instance.StartCoroutine(Run());
        }

        static IEnumerator Run()
        {
            Now = State.Downloading; Progress = 0f; Error = "";
            try
            {
                // Clears leftovers from an earlier try, since extracting over files that already
                // exist fails.
                if (System.IO.Directory.Exists(Work)) System.IO.Directory.Delete(Work, true);
                System.IO.Directory.CreateDirectory(Work);
            }
            catch (System.Exception e) { Fail("Couldn't prepare the update folder: " + e.Message); yield break; }

            string zip = System.IO.Path.Combine(Work, "Realm3D.zip");
            // cache-bust with the time, so the CDN can't hand back last year's build
            using (var req = new UnityWebRequest(RealmNet.Url + "/download/Realm3D.zip?v=" + System.DateTime.UtcNow.Ticks, "GET"))
            {
                // A broken download deletes its partial file.
                req.downloadHandler = new DownloadHandlerFile(zip) { removeFileOnAbort = true };
                var op = req.SendWebRequest();
                while (!op.isDone) { Progress = req.downloadProgress; yield return null; }
                if (req.result != UnityWebRequest.Result.Success) { Fail("The download didn't finish (" + req.error + "). Try again in a minute."); yield break; }
            }

            Now = State.Unpacking; Progress = 1f;
            yield return null;               // let the panel change to "unpacking" before we work
            // Unpacking is pure file work - do it off the main thread so the game carries on
            // until the very last moment, when there's nothing left to lose.
            System.Exception err = null;
            // err is set on the worker thread and read only after the thread has ended.
            var unzip = new System.Threading.Thread(() =>
            {
                try { System.IO.Compression.ZipFile.ExtractToDirectory(zip, Staged); }
                catch (System.Exception e) { err = e; }
            });
            unzip.Start();
            while (unzip.IsAlive) yield return null;

            // The archive must hold Realm/Realm.exe; that Realm folder is what gets copied over
            // the install.
            if (err != null || !System.IO.File.Exists(System.IO.Path.Combine(Staged, "Realm", "Realm.exe")))
            { Fail("The update couldn't be unpacked: " + (err?.Message ?? "no Realm.exe inside")); yield break; }

            // Removing the zip is best-effort; a failure here doesn't stop the update.
            try { System.IO.File.Delete(zip); } catch { }
            Now = State.Ready;
        }

        // The autopilot doesn't open a panel that's waiting for YOUR go - it checks, and swaps if there's good news
        public static System.Collections.IEnumerator AutoTest()
        {
            UpdateCheck.Ask();
            // Waits up to 20 s, checking every 0.5 s of real time so time scale doesn't matter.
            for (float w = 0; w < 20f && !UpdateCheck.Newer; w += 0.5f) yield return new WaitForSecondsRealtime(0.5f);
            UnityEngine.Debug.Log("[Realm] update test: newer " + UpdateCheck.Newer);
            if (!UpdateCheck.Newer) { UnityEngine.Application.Quit(); yield break; }
            Begin();
            while (Now == State.Downloading || Now == State.Unpacking) yield return null;
            UnityEngine.Debug.Log("[Realm] update test: " + Now + " " + Error);
            if (Now == State.Ready) Restart(); else UnityEngine.Application.Quit();
        }


        static void Fail(string why) { Now = State.Failed; Error = why; UnityEngine.Debug.LogWarning("[Realm] update: " + why); }

        /// Hands over to the swapper and gets out of the way. The game closes; the new one opens.
        public static void Restart()
        {
            if (Now != State.Ready) return;
            // The script loops once a second while this process id still exists, so the files are
            // no longer locked when robocopy runs.
            string bat = System.IO.Path.Combine(Work, "apply-update.bat");
            string src = System.IO.Path.Combine(Staged, "Realm");
            int me = Process.GetCurrentProcess().Id;
            // Wait until we're really gone, then mirror the new files over the install and relaunch.
            // robocopy, not copy: it only touches what changed and survives a half-copied folder.
            System.IO.File.WriteAllText(bat, string.Join("\r\n", new[]
            {
                "@echo off",
                "title Updating Realm",
                ":wait",
                $"tasklist /fi \"PID eq {me}\" | find \"{me}\" >nul && (timeout /t 1 /nobreak >nul & goto wait)",
                $"robocopy \"{src}\" \"{Install}\" /E /R:3 /W:1 /NFL /NDL /NJH /NJS /NP >nul",
                $"start \"\" \"{System.IO.Path.Combine(Install, "Realm.exe")}\"",
                $"rmdir /s /q \"{Staged}\"",
                ""
            }));
            // Starts the script before quitting; the script waits for this process to end before
            // copying.
            Process.Start(new ProcessStartInfo("cmd.exe", $"/c \"{bat}\"") { CreateNoWindow = true, UseShellExecute = false, WorkingDirectory = Work });
            UnityEngine.Application.Quit();
        }

    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Realm
{
    /// <summary>
    /// Where saves live: each character slot carries a small file alongside it recording which revision
    /// this save was made at, and the digest of the text it wrote then, which is what tells an untouched copy from an edited one
    /// </summary>
    public static class CloudSaves
    {
        /// <summary>
        /// What is shown where a save is listed, updated when the server is asked for them
        /// </summary>
        public static string Note = "";
        public static bool Syncing { get; private set; }

        /// <summary>
        /// There is one flag per slot, six in all; the loop in SyncAll covers the same six.
        /// </summary>
        static readonly bool[] pending = new bool[RealmSave.MaxSlots];
        static float uploadAt;
        static Runner runner;

        /// <summary>
        /// Guest accounts never sync, even when they hold a token.
        /// </summary>
        static bool Online => RealmOnline.Token != null && Accounts.SignedIn && !Accounts.IsGuest;

        static void Ensure()
        {
            // One runner object is made and survives scene loads, so coroutines it runs are not
            // stopped when a scene changes.
            if (runner != null) return;
            var go = new GameObject("Cloud Saves");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<Runner>();
        }

        static string RevPath(int i) => RealmSave.PathFor(i) + ".rev";

        /// <summary>
        /// The digest is recorded with the revision it corresponds to, so that after an upload or a download the next sync can
        /// see at once whether the file has been written to since then, without having to ask the server
        /// </summary>
        static (int rev, string hash) Synced(int i)
        {
            try
            {
                var parts = File.ReadAllText(RevPath(i)).Split('|');
                // A missing or unreadable record reads as revision 0 with no digest, the same as a
                // slot that was never synced.
                return (int.Parse(parts[0]), parts.Length > 1 ? parts[1] : "");
            }
            catch { return (0, ""); }
        }

        static void MarkSynced(int i, int rev, string text)
        {
            // Because the digest is of the exact text sent or received, any later write to the
            // slot file shows up as changed.
            try { File.WriteAllText(RevPath(i), rev + "|" + Hash(text)); }
            catch (Exception e) { Debug.LogWarning("[Realm] cloud save mark: " + e.Message); }
        }

        static string Hash(string text)
        {
            using (var sha = SHA1.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""))).Replace("-", "");
        }

        static string Local(int i)
        {
            try { return File.Exists(RealmSave.PathFor(i)) ? File.ReadAllText(RealmSave.PathFor(i)) : null; }
            catch { return null; }
        }

        static void WriteLocal(int i, string text)
        {
            Directory.CreateDirectory(RealmSave.Folder);
            string path = RealmSave.PathFor(i), tmp = path + ".tmp";
            // The save is first written to a temporary file and then swapped in, so a failed write
            // leaves the old save whole.
            File.WriteAllText(tmp, text);
            if (File.Exists(path)) File.Replace(tmp, path, null);
            else File.Move(tmp, path);
        }

        /// <summary>
        /// The whole exchange is a coroutine the caller starts, which is what keeps the wire's failure as a message to show
        /// rather than an exception for the caller to remember to catch
        /// </summary>
        static IEnumerator Post(string path, string json, Action<long, string> done)
        {
            using (var req = new UnityWebRequest(RealmNet.Url + path, "POST"))
            {
                req.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
                req.downloadHandler = new DownloadHandlerBuffer();
                req.SetRequestHeader("Content-Type", "application/json");
                req.SetRequestHeader("Authorization", "Bearer " + RealmOnline.Token);
                // The timeout is in seconds; a request that times out or cannot connect reports
                // code 0.
                req.timeout = 15;
                yield return req.SendWebRequest();
                // The callback runs even when the request fails, with whatever code and text came
                // back.
                done(req.responseCode, req.downloadHandler?.text);
            }
        }

        static string Body(int i, int baseRev, string save)
            => MiniJson.Write(new Dictionary<string, object> { { "cls", $"slot{i}" }, { "base", baseRev }, { "save", save } });

        /// <summary>
        /// Asks the server for each slot's record and reconciles it: a slot the server has nothing in, or that only moved here, is put up;
        /// a slot the server moved is taken down, with a changed local copy kept aside first
        /// </summary>
        public static void Sync()
        {
            Ensure();
            runner.StartCoroutine(SyncAll());
        }

        static IEnumerator SyncAll()
        {
            if (!Online) yield break;
            Syncing = true;
            Note = "Syncing your heroes with the Realm server…";
            int moved = 0, fetched = 0, failed = 0;
            for (int i = 0; i < RealmSave.MaxSlots; i++)
            {
                long code = 0; string text = null;
                yield return Post("/api/r3d/char/get", MiniJson.Write(new Dictionary<string, object> { { "cls", $"slot{i}" } }), (c, t) => { code = c; text = t; });
                // Any non-200 reply skips this slot for this pass and leaves its local file as it
                // is.
                if (code != 200) { failed++; continue; }
                var got = MiniJson.Parse(text);
                int rev = (int)MiniJson.N(got, "rev");
                string server = MiniJson.S(got, "save") ?? "";
                string local = Local(i);

                // The legacy per-class saves are taken in once, for the first four slots, when neither this account nor this PC
                // has a save of its own in that slot, and no hero was deleted from that slot here
                if (rev == 0 && local == null && i < 4
                    && (!Directory.Exists(RealmSave.Folder) || Directory.GetFiles(RealmSave.Folder, $"slot{i}.deleted-*.json").Length == 0))
                {
                    long c2 = 0; string t2 = null;
                    yield return Post("/api/r3d/char/get", MiniJson.Write(new Dictionary<string, object> { { "cls", ((HeroClass)i).ToString() } }), (c, t) => { c2 = c; t2 = t; });
                    // The legacy save is looked up under the class name, so slot i stands for the
                    // hero class with the value i.
                    string legacy = c2 == 200 ? MiniJson.S(MiniJson.Parse(t2), "save") : null;
                    if (!string.IsNullOrEmpty(legacy))
                    {
                        try { WriteLocal(i, legacy); }
                        catch (Exception e) { Debug.LogWarning("[Realm] cloud save move: " + e.Message); failed++; continue; }
                        bool took = false;
                        // After the move this upload marks the slot synced, so the legacy save is
                        // not taken in a second time.
                        yield return Upload(i, true, ok => took = ok);
                        if (took) fetched++; else failed++;
                        continue;
                    }
                }
                var (baseRev, baseHash) = Synced(i);
                // A slot that has no local file never counts as changed.
                bool changed = local != null && Hash(local) != baseHash;

                if (rev == 0)
                {
                    if (local != null) // this account had nothing in this slot and this PC did: the local save is the heroes that already existed
                    {
                        bool ok = false;
                        yield return Upload(i, true, done => ok = done);
                        if (ok) moved++; else failed++;
                    }
                }
                else if (rev == baseRev)
                {
                    if (changed) // only this PC has moved
                    {
                        bool ok = false;
                        yield return Upload(i, true, done => ok = done);
                        if (!ok) failed++;
                    }
                }
                else // another device has written since this one last synced
                {
                    try
                    {
                        // The backup is kept only when the local copy differs from the server's,
                        // so an edit that already matches it is not saved twice.
                        if (changed && local != server) // keep what was written here in a dated file before the server's version replaces it
                            File.WriteAllText(Path.Combine(RealmSave.Folder, $"slot{i}.local-{DateTime.Now:yyyyMMdd-HHmm}.json"), local);
                        // The server's revision is recorded only after the file is written; if
                        // that write fails, the old record stays and the slot is tried again next
                        // sync.
                        WriteLocal(i, server);
                        MarkSynced(i, rev, server);
                        fetched++;
                    }
                    catch (Exception e) { Debug.LogWarning("[Realm] cloud save download: " + e.Message); failed++; }
                }
            }
            Syncing = false;
            // Failures are reported first, and the moved and fetched counts are shown only when
            // every slot succeeded.
            Note = failed > 0 ? "Some heroes couldn't sync; they stay on this PC and will sync next time."
                 : moved > 0 ? $"{moved} hero{(moved == 1 ? "" : "es")} moved to the Realm server."
                 : fetched > 0 ? $"{fetched} hero{(fetched == 1 ? "" : "es")} updated from the Realm server."
                 : "";
            var hud = UnityEngine.Object.FindAnyObjectByType<RealmHUD>();
            if (hud != null) hud.RefreshSaves();
        }

        /// <summary>
        /// Marks a slot as changed locally so that it is sent up a few seconds later, whether or not the rest of the game is frozen at the time
        /// </summary>
        public static void Queue(HeroClass c) => Queue((int)c);
        public static void Queue(int i)
        {
            if (!Online || i < 0 || i >= pending.Length) return;
            Ensure();
            pending[i] = true;
            // The timer is not pushed back by later saves, so a steady run of saves still uploads
            // about four seconds after the first one.
            if (uploadAt <= 0) uploadAt = Time.unscaledTime + 4f;
        }

        /// <summary>
        /// Removes a slot's save from the server and drops any upload still waiting for it
        /// </summary>
        public static void Delete(int i)
        {
            if (!Online) return;
            Ensure();
            // This indexes the array without checking its range, so an index outside 0 to 5
            // throws.
            pending[i] = false;
            runner.StartCoroutine(Post("/api/r3d/char/del", MiniJson.Write(new Dictionary<string, object> { { "cls", $"slot{i}" } }), (c, t) => { }));
        }

        static IEnumerator Upload(int i, bool quiet, Action<bool> done = null)
        {
            string local = Local(i);
            if (local == null || !Online) { done?.Invoke(false); yield break; }
            // The put carries the revision this copy was based on, so the server can turn it down
            // with 409 when another device has written since.
            int baseRev = Synced(i).rev;
            long code = 0; string text = null;
            yield return Post("/api/r3d/char/put", Body(i, baseRev, local), (c, t) => { code = c; text = t; });
            if (code == 409)
            {
                // Somewhere else wrote this slot since it was last synced here; what is here now is written over it at the server's revision
                int rev = (int)MiniJson.N(MiniJson.Parse(text), "rev");
                yield return Post("/api/r3d/char/put", Body(i, rev, local), (c, t) => { code = c; text = t; });
                if (code == 200 && !quiet) RealmGame.Toast("This hero was also saved on another PC; this session's progress is kept.");
            }
            if (code == 200)
            {
                // The revision recorded is the one the server returns for the accepted write.
                MarkSynced(i, (int)MiniJson.N(MiniJson.Parse(text), "rev"), local);
                done?.Invoke(true);
            }
            else
            {
                // The local file is always the primary copy, so a refused upload is not lost in any case; it is asked about again in thirty
                // seconds rather than on the next save, which for a quiet game could be a long time coming
                if (code != 0) Debug.LogWarning($"[Realm] cloud save refused ({code}): {text}");
                pending[i] = true;
                // A failure sets the retry thirty seconds ahead, even if another upload was due
                // sooner.
                uploadAt = Time.unscaledTime + 30f;
                done?.Invoke(false);
            }
        }

        private class Runner : MonoBehaviour
        {
            void Update()
            {
                // Uploads wait while a full sync is running, so the two never write the same slot
                // at the same time.
                if (uploadAt <= 0 || Time.unscaledTime < uploadAt || Syncing || !Online) return;
                // Pending flags are cleared before the uploads start; any upload that fails sets
                // its own flag and timer again.
                uploadAt = 0;
                for (int i = 0; i < pending.Length; i++)
                    if (pending[i]) { pending[i] = false; StartCoroutine(Upload(i, false)); }
            }
        }
    }
}

using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Realm
{
    // Asks the server whether a newer build is out. When offline it just quietly says nothing.
    public static class UpdateCheck
    {
        /// <summary>
        /// Set only once a fetch succeeds and the server stamp is more than a minute past this
        /// build's; it is never cleared again.
        /// </summary>
        public static bool Newer { get; private set; }
        public static string When = "";

        // Which build this one is: the stamp written into BuildStamp.txt when it was packed. Absent in
        // the editor, which therefore never calls itself out of date.
        public static long Mine
        {
            get
            {
                var t = Resources.Load<TextAsset>("BuildStamp");
                return t != null && long.TryParse(t.text.Trim(), out var v) ? v : 0;
            }
        }

        static bool asked;

        public static void Ask()
        {
            // The asked flag stops a second request for the rest of the session, even when the
            // first one failed.
            if (asked || !RealmNet.Enabled) return;
            asked = true;
            RealmNet.Ensure();
            RealmNet.Instance.StartCoroutine(Fetch());
        }

        static IEnumerator Fetch()
        {
            var req = UnityWebRequest.Get(RealmNet.Url + "/download/info");
            req.timeout = 8;
            yield return req.SendWebRequest();
            if (req.result == UnityWebRequest.Result.Success)
            {
                var info = MiniJson.Parse(req.downloadHandler.text);
                // A missing or unreadable stamp reads as 0, which can never count as newer.
                long stamp = (long)MiniJson.N(info, "stamp", 0);
                long mine = Mine;
                // A minute of slack for clocks; anything past that genuinely means new bytes.
                if (mine > 0 && stamp > mine + 60)
                {
                    Newer = true;
                    When = System.DateTimeOffset.FromUnixTimeSeconds(stamp).LocalDateTime.ToString("d MMM");
                }
            }
            // Disposed on every path, whether the request succeeded, failed or timed out.
            req.Dispose();
        }

        public static void Open()
        {
            Application.OpenURL(RealmNet.Url + "/#download");
        }
    }
}

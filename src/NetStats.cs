using UnityEngine;

namespace Realm
{
    // Live network numbers for the Settings screen, and a ping you can trust.
    //
    // Rates use a short window so the readout settles; the lifetime counters
    // are kept beside them for anyone who wants the running total.
    public static class NetStats
    {
        static int winIn, winOut;
        static long winBytesIn, winBytesOut;
        static float winStart;

        public static float InPerSec  { get; private set; }
        public static float OutPerSec { get; private set; }
        public static float KbInPerSec{ get; private set; }
        public static float KbOutPerSec { get; private set; }
        public static long  TotalIn   { get; private set; }
        public static long  TotalOut  { get; private set; }
        public static long  BytesIn   { get; private set; }
        public static long  BytesOut  { get; private set; }

        public static void Received(int bytes) { winIn++; winBytesIn += bytes; TotalIn++; BytesIn += bytes; }
        public static void Sent(int bytes)     { winOut++; winBytesOut += bytes; TotalOut++; BytesOut += bytes; }

        public static float PingMs { get; private set; } = -1;
        public static float PingBest { get; private set; } = -1;
        public static float PingWorst { get; private set; } = -1;
        static float nextPing;

        public static void Tick()
        {
            float now = Time.realtimeSinceStartup;
            float span = now - winStart;
            // Rates are recomputed only once at least a second has passed; e.g. 50 messages over
            // 1.25 s reads as 40 per second.
            if (span >= 1f)
            {
                // The .001 floor only guards division; span is at least 1 here.
                float per = 1f / Mathf.Max(.001f, span);
                InPerSec    = winIn      * per;
                OutPerSec   = winOut     * per;
                KbInPerSec  = winBytesIn * per / 1024f;
                KbOutPerSec = winBytesOut* per / 1024f;
                winIn = winOut = 0; winBytesIn = winBytesOut = 0; winStart = now;
            }
            // One ping every couple of seconds, smoothed so it settles rather
            // than jumping. The reply carries our own timestamp back, which
            // means there's no clock on the server to agree on.
            if (RealmOnline.Live && now >= nextPing)
            {
                nextPing = now + 2f;
                // Sends whole milliseconds of realtimeSinceStartup; OnPong parses the same value
                // back, so no server clock is involved.
                RealmOnline.SendRaw("ping", "at", (now * 1000f).ToString("0", System.Globalization.CultureInfo.InvariantCulture));
            }
            // Only the current ping is reset when offline; best and worst are kept.
            if (!RealmOnline.Live) PingMs = -1;
        }

        public static void OnPong(object msg)
        {
            if (!float.TryParse(MiniJson.S(msg, "at") ?? "",
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out float sentMs)) return;
            // The timestamp is our own, so both ends of the sum come from one
            // monotonic clock.
            float now = Time.realtimeSinceStartup * 1000f;
            float rtt = now - sentMs;
            // A stale echo, or one from before a reconnect, isn't a measurement.
            if (rtt < 0 || rtt > 30000) return;
            // First real one snaps straight to it; after that it glides.
            PingMs   = PingMs < 0 ? rtt : Mathf.Lerp(PingMs, rtt, .3f);
            PingBest = PingBest < 0 ? rtt : Mathf.Min(PingBest, rtt);
            // PingWorst starts at -1, so the first reply always replaces it.
            PingWorst= Mathf.Max(PingWorst, rtt);
        }

        public static Color Grade(float ms)
        {
            if (ms < 0)  return UIKit.Text3;
            if (ms < 80) return new Color(.45f, .9f, .5f);      // good
            if (ms < 160)return new Color(1f, .78f, .35f);      // fine
            return new Color(1f, .4f, .35f);                    // poor
        }
    }
}

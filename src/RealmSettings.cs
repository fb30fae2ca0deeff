/*
 * Holds every player option as a static field with a default, and keeps it in sync with
 * PlayerPrefs. Load reads each field once per run, using the field's current value as the fallback
 * for a missing key. Save writes every field back and flushes. Apply pushes frame pacing, shadows,
 * anti-aliasing and window mode into Unity. Load and Save use the same key for each field, built
 * as "realm.opt." plus a name for booleans, "realm.ui2." plus a name for colours, or written out
 * in full for numbers, so a key renamed on one side only would stop that value from persisting.
 */
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Personalisation and options, persisted to PlayerPrefs. Anything the
    /// player can change lives here so the HUD just reads the current values.
    /// </summary>
    public static class RealmSettings
    {
        public class ThemePreset
        {
            public string name;
            public Color accent, accent2;
            public ThemePreset(string n, Color a, Color b) { name = n; accent = a; accent2 = b; }
        }

        /// <summary>
        /// The result of TryParseHtmlString is ignored, so a malformed literal returns whatever
        /// colour the failed parse leaves in its out value, with no error.
        /// </summary>
        static Color H(string h) { ColorUtility.TryParseHtmlString(h, out var c); return c; }
        public static readonly ThemePreset[] Presets =
        {
            new ThemePreset("Realm Gold", H("#D4A64A"), H("#E8CB8C")),
            new ThemePreset("Rose Gold", H("#D9967E"), H("#F3C9B8")),
            new ThemePreset("Platinum", H("#BFC5CE"), H("#EEF1F5")),
            new ThemePreset("Emerald", H("#3FB37F"), H("#9BE0B5")),
            new ThemePreset("Sapphire", H("#5E9BF0"), H("#B9D6FF")),
            new ThemePreset("Crimson", H("#D9434A"), H("#F08A70")),
        };

        /// <summary>
        /// Static field initializers run in textual order, so Presets is already built here;
        /// declaring these two fields above Presets would index a null array when the type
        /// initializes.
        /// </summary>
        public static Color Accent = Presets[0].accent;
        public static Color Accent2 = Presets[0].accent2;
        public static float PanelOpacity = 0.74f;
        public static float UiScale = 1f;
        public static bool ShowNameplates = true;
        public static bool ShowMinimap = true;
        public static bool ShowQuestTracker = true;
        public static int Quality = 2; // 0 low, 1 medium, 2 high
        public static bool Bloom = true;
        public static bool ColourGrading = true;
        public static bool Shadows = true;
        public static bool Particles = true;
        public static bool DetailTextures = true; // world texture microdetail
        public static bool ScreenShake = true;
        public static bool DamageNumbers = true;
        public static bool ProfanityFilter = true;
        public static bool BarShine = true; // sheen sweep across resource bars
        public static int TimeOfDay;
        // Players tune their own picture: brightness, contrast and saturation.
        public static float Brightness = 1f, Contrast = 1f, Saturation = 1f;

        public static bool Fullscreen = true;
        public static bool VSync = true;
        public static int FpsLimit = 60;

        public static bool Comfort = true;
        public static bool ReduceMotion;
        public static bool LargeText;
        public static bool AlwaysShowLoot = true;
        public static bool AutoPickupGold = true;
        public static bool HighContrastLoot;

        /// <summary>
        /// Makes Load run once; it is set before the try, so a Load that throws part way is not
        /// retried.
        /// </summary>
        static bool loaded;

        // Particle strength, scaled by quality; zero when particles are off.
        public static float ParticleDensity
        {
            get
            {
                // Example: with Particles on and Quality 1 this returns 0.7, and any Quality
                // outside 0 and 1 falls to the default case and returns 1.
                if (!Particles) return 0f;
                switch (Quality) { case 0: return 0.4f; case 1: return 0.7f; default: return 1f; }
            }
        }
        // Screen-shake strength respects the comfort prefs.
        public static bool ShakeEnabled => ScreenShake && !ReduceMotion;

        public static void Load()
        {
            // Later calls are no-ops, so reloading from PlayerPrefs after startup would need this
            // flag cleared.
            if (loaded) return;
            loaded = true;
            // If a read throws, the fields read before it keep their loaded values and the rest
            // keep their current ones, because the empty catch hides the failure.
            try
            {
                Accent = GetColor("accent", Accent);
                Accent2 = GetColor("accent2", Accent2);
                PanelOpacity = PlayerPrefs.GetFloat("realm.ui2.opacity", PanelOpacity);
                UiScale = PlayerPrefs.GetFloat("realm.ui.scale", UiScale);
                ShowNameplates = GetBool("nameplates", ShowNameplates);
                ShowMinimap = GetBool("minimap", ShowMinimap);
                ShowQuestTracker = GetBool("tracker", ShowQuestTracker);
                // Quality and the other numbers are taken as stored, with no clamp to their
                // expected ranges.
                Quality = PlayerPrefs.GetInt("realm.gfx.quality", Quality);
                Bloom = GetBool("bloom", Bloom);
                ColourGrading = GetBool("grading", ColourGrading);
                Shadows = GetBool("shadows", Shadows);
                Particles = GetBool("particles", Particles);
                DetailTextures = GetBool("detail", DetailTextures);
                ScreenShake = GetBool("shake", ScreenShake);
                DamageNumbers = GetBool("dmgnum", DamageNumbers);
                ProfanityFilter = GetBool("profanity", ProfanityFilter);
                BarShine = GetBool("barshine", BarShine);
                Fullscreen = GetBool("fullscreen", Fullscreen);
                VSync = GetBool("vsync", VSync);
                FpsLimit = PlayerPrefs.GetInt("realm.fps2", FpsLimit);
                Comfort = GetBool("comfort", Comfort);
                ReduceMotion = GetBool("reducemotion", ReduceMotion);
                LargeText = GetBool("largetext", LargeText);
                HighContrastLoot = GetBool("hcloot", HighContrastLoot);
                AlwaysShowLoot = GetBool("showloot", AlwaysShowLoot);
                AutoPickupGold = GetBool("autogold", AutoPickupGold);
                TimeOfDay = PlayerPrefs.GetInt("realm.look.time", TimeOfDay);
                Brightness = PlayerPrefs.GetFloat("realm.look.bright", Brightness);
                Contrast = PlayerPrefs.GetFloat("realm.look.contrast", Contrast);
                Saturation = PlayerPrefs.GetFloat("realm.look.sat", Saturation);
            }
            catch { }
        }

        /// <summary>
        /// Writes the same keys Load reads, then PlayerPrefs.Save flushes them to disk, and any
        /// exception is swallowed.
        /// </summary>
        public static void Save()
        {
            try
            {
                SetColor("accent", Accent);
                SetColor("accent2", Accent2);
                PlayerPrefs.SetFloat("realm.ui2.opacity", PanelOpacity);
                PlayerPrefs.SetFloat("realm.ui.scale", UiScale);
                SetBool("nameplates", ShowNameplates);
                SetBool("minimap", ShowMinimap);
                SetBool("tracker", ShowQuestTracker);
                PlayerPrefs.SetInt("realm.gfx.quality", Quality);
                SetBool("bloom", Bloom);
                SetBool("grading", ColourGrading);
                SetBool("shadows", Shadows);
                SetBool("particles", Particles);
                SetBool("detail", DetailTextures);
                SetBool("shake", ScreenShake);
                SetBool("dmgnum", DamageNumbers);
                SetBool("profanity", ProfanityFilter);
                SetBool("barshine", BarShine);
                SetBool("fullscreen", Fullscreen);
                SetBool("vsync", VSync);
                PlayerPrefs.SetInt("realm.fps2", FpsLimit);
                SetBool("comfort", Comfort);
                SetBool("reducemotion", ReduceMotion);
                SetBool("largetext", LargeText);
                SetBool("hcloot", HighContrastLoot);
                SetBool("showloot", AlwaysShowLoot);
                SetBool("autogold", AutoPickupGold);
                PlayerPrefs.SetInt("realm.look.time", TimeOfDay);
                PlayerPrefs.SetFloat("realm.look.bright", Brightness);
                PlayerPrefs.SetFloat("realm.look.contrast", Contrast);
                PlayerPrefs.SetFloat("realm.look.sat", Saturation);
                PlayerPrefs.Save();
            }
            catch { }
        }

        /// <summary>
        /// Takes effect only when called. Changing the fields, or calling Load or ApplyPreset,
        /// changes nothing in Unity until this runs.
        /// </summary>
        public static void Apply()
        {
            // FPS cap: comfort mode caps at 60; otherwise honour the selected
            // target (0 or less = unlimited). With V-Sync on and comfort off,
            // V-Sync paces the frames instead of a cap.
            int desiredFps = Comfort ? (FpsLimit > 0 ? Mathf.Min(FpsLimit, 60) : 60) : FpsLimit;
            // V-Sync is used only when Comfort is off, so Comfort always paces frames with a cap
            // instead.
            QualitySettings.vSyncCount = (VSync && !Comfort) ? 1 : 0;
            // When V-Sync paces frames, the cap is cleared to -1 so the two do not fight.
            // Otherwise a desired rate of zero or less also becomes -1, which means no cap.
            Application.targetFrameRate = (VSync && !Comfort) ? -1 : (desiredFps <= 0 ? -1 : desiredFps);
            // Shadow distance is 0 when shadows are off, and otherwise 40, 65 or 90 for Quality 0,
            // 1 or anything else.
            QualitySettings.shadowDistance = !Shadows ? 0 : (Quality == 0 ? 40 : Quality == 1 ? 65 : 90);
            QualitySettings.shadows = Shadows ? ShadowQuality.All : ShadowQuality.Disable;
            QualitySettings.shadowResolution = Quality == 0 ? ShadowResolution.Low : Quality == 1 ? ShadowResolution.Medium : ShadowResolution.High;
            // Gives 4x anti-aliasing at Quality 2, 2x at Quality 1, and none for any other value.
            QualitySettings.antiAliasing = Quality == 2 ? 4 : Quality == 1 ? 2 : 0;
            // Touches the window mode only in a player build, and only when it differs, so
            // repeated Apply calls do not reset the window.
            if (!Application.isEditor && Screen.fullScreen != Fullscreen) Screen.fullScreen = Fullscreen;
        }

        /// <summary>
        /// Copies the preset colours into the live fields only; Save must still be called for them
        /// to persist.
        /// </summary>
        public static void ApplyPreset(ThemePreset p) { Accent = p.accent; Accent2 = p.accent2; }

        /// <summary>
        /// Colours are stored as six hex digits without the '#', so this adds it back before
        /// parsing. An empty or unparsable string falls back to def.
        /// </summary>
        static Color GetColor(string key, Color def)
        {
            string s = PlayerPrefs.GetString("realm.ui2." + key, "");
            if (string.IsNullOrEmpty(s)) return def;
            if (ColorUtility.TryParseHtmlString("#" + s, out var c)) return c;
            return def;
        }
        /// <summary>
        /// ToHtmlStringRGB drops alpha, so a saved accent always loads back fully opaque.
        /// </summary>
        static void SetColor(string key, Color c) => PlayerPrefs.SetString("realm.ui2." + key, ColorUtility.ToHtmlStringRGB(c));

        /// <summary>
        /// Booleans are stored as 1 for true and 0 for false; any other stored integer reads back
        /// as false.
        /// </summary>
        static bool GetBool(string key, bool def) => PlayerPrefs.GetInt("realm.opt." + key, def ? 1 : 0) == 1;
        static void SetBool(string key, bool v) => PlayerPrefs.SetInt("realm.opt." + key, v ? 1 : 0);
    }
}

using UnityEngine;

namespace Realm
{
    /// <summary>The interface language, English or Arabic, kept across runs. With Arabic on, UIKit
    /// draws in the Arabic font and L shapes the text.</summary>
    public static class Lang
    {
        const string PrefKey = "realm.lang.arabic";

        public static bool Arabic { get; private set; }

        public static void Load() { Arabic = PlayerPrefs.GetInt(PrefKey, 0) == 1; }

        public static void Set(bool arabic)
        {
            Arabic = arabic;
            PlayerPrefs.SetInt(PrefKey, arabic ? 1 : 0);
            PlayerPrefs.Save();
            UIKit.LanguageChanged();
        }
    }
}

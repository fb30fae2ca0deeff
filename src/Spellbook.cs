/*
 * Keeps the hero's action bar as static state. Loadout maps each of ten slots to an index into the
 * current class's skills (−1 when empty), and Keys maps each slot to its key. Assign and Bind keep
 * entries unique by swapping with any slot already holding the ability or key. Keys persist in
 * PlayerPrefs and the loadout in SaveData; Load restores both, then calls CheckUnlocks silently to
 * record how many abilities are known, so later level-ups can place new ones on free slots.
 */
using UnityEngine;

namespace Realm
{
    /// <summary>The action bar: ten slots holding learned abilities on keys 1–0, arranged in the
    /// Spellbook; the slot keys can be rebound.</summary>
    public static class Spellbook
    {
        public const int Slots = 10;
        public const int MainSlots = 6; // the top row
        /// <summary>
        /// Ability index per slot, −1 for empty; the first four skills start on keys 1 to 4.
        /// </summary>
        public static readonly int[] Loadout = new int[Slots] { 0, 1, 2, 3, -1, -1, -1, -1, -1, -1 };
        private static readonly KeyCode[] DefaultKeys = { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5,
                                                          KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Alpha0 };
        /// <summary>
        /// A copy, so rebinding never alters DefaultKeys, which ResetKeys and LoadKeys fall back
        /// to.
        /// </summary>
        public static readonly KeyCode[] Keys = (KeyCode[])DefaultKeys.Clone();
        public static bool ShotsUnlockAll; // every class's shots, whatever the level

        /// <summary>
        /// Checks the index against the class's skills before reading the unlock level;
        /// ShotsUnlockAll skips the level test.
        /// </summary>
        public static bool Unlocked(ClassDef d, int ability) =>
            ability >= 0 && ability < d.skills.Length && (ShotsUnlockAll || Combat.CombatLevel >= d.skills[ability].unlock);

        /// <summary>
        /// Returns null for a slot outside 0..9, an empty slot or an index the class lacks; it does
        /// not check Unlocked.
        /// </summary>
        public static SkillDef InSlot(ClassDef d, int slot)
        {
            int a = slot >= 0 && slot < Slots ? Loadout[slot] : -1;
            return a >= 0 && a < d.skills.Length ? d.skills[a] : null;
        }

        /// <summary>
        /// First slot holding ability, or −1; SlotOf(−1) therefore finds the first empty slot.
        /// </summary>
        public static int SlotOf(int ability)
        {
            for (int i = 0; i < Slots; i++) if (Loadout[i] == ability) return i;
            return -1;
        }

        public static void Assign(int slot, int ability)
        {
            if (slot < 0 || slot >= Slots) return;
            int from = SlotOf(ability);
            // Example: slot 0 holds 2 and slot 3 holds 5; Assign(0, 5) leaves slot 3 with 2 and
            // slot 0 with 5, so no ability sits on two keys.
            if (from >= 0) Loadout[from] = Loadout[slot]; // the two swap
            Loadout[slot] = ability;
            RealmGame.SaveSoon();
        }

        public static void Clear(int slot)
        {
            if (slot >= 0 && slot < Slots) { Loadout[slot] = -1; RealmGame.SaveSoon(); }
        }

        public static string KeyName(int slot)
        {
            var k = Keys[slot];
            // These ranges rely on consecutive KeyCode values; Mouse2 to Mouse6 show as M3 to M7,
            // counting Mouse0 as M1.
            if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) return ((int)k - (int)KeyCode.Alpha0).ToString();
            if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) return "Num" + ((int)k - (int)KeyCode.Keypad0);
            if (k >= KeyCode.Mouse2 && k <= KeyCode.Mouse6) return "M" + ((int)k - (int)KeyCode.Mouse0 + 1);
            if (k == KeyCode.Space) return "Space";
            if (k == KeyCode.BackQuote) return "`";
            if (k == KeyCode.Tab) return "Tab";
            return k.ToString();
        }

        /// <summary>
        /// Keys that Bind refuses and LoadKeys replaces with the slot default.
        /// </summary>
        private static readonly KeyCode[] Reserved =
        {
            KeyCode.Q, KeyCode.E, KeyCode.T, KeyCode.R, KeyCode.I, KeyCode.B, KeyCode.M, KeyCode.K, KeyCode.J,
            KeyCode.P, KeyCode.H, KeyCode.O, KeyCode.N, KeyCode.F1, KeyCode.F2, KeyCode.F3,
            KeyCode.Escape, KeyCode.Return, KeyCode.KeypadEnter, KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftAlt,
            KeyCode.RightAlt, KeyCode.Mouse0, KeyCode.Mouse1, KeyCode.Space, KeyCode.X, // movement basics keep their keys
        };

        public static bool IsReserved(KeyCode k) { foreach (var r in Reserved) if (r == k) return true; return false; }

        /// <summary>Rebind a skill slot (1-0); taking a key from another slot swaps them.</summary>
        public static void Bind(int slot, KeyCode k)
        {
            if (slot < 0 || slot >= Slots || k == KeyCode.None || IsReserved(k)) return;
            // A slot already holding k takes this slot's old key, so binding swaps: with slot 0 on
            // 1 and slot 4 on F, Bind(0, F) leaves slot 4 on 1.
            for (int i = 0; i < Slots; i++)
                if (i != slot && Keys[i] == k) Keys[i] = Keys[slot];
            Keys[slot] = k;
            SaveKeys();
        }

        public static void ResetKeys()
        {
            for (int i = 0; i < Slots; i++) Keys[i] = DefaultKeys[i];
            SaveKeys();
        }

        private static void SaveKeys()
        {
            // Test runs never write the saved bindings.
            if (Tutorial.TestRun) return;
            for (int i = 0; i < Slots; i++) PlayerPrefs.SetInt("realm.key.slot" + i, (int)Keys[i]);
            PlayerPrefs.Save();
        }

        public static void LoadKeys()
        {
            for (int i = 0; i < Slots; i++)
            {
                var k = (KeyCode)(Tutorial.TestRun ? (int)DefaultKeys[i] : PlayerPrefs.GetInt("realm.key.slot" + i, (int)DefaultKeys[i]));
                // A stored key that is now reserved falls back to that slot's default.
                Keys[i] = IsReserved(k) ? DefaultKeys[i] : k;
            }
        }

        /// <summary>From the save: each ability keeps its key (null → the defaults: keys 1-4 in order).</summary>
        public static void Load(SaveData s)
        {
            LoadKeys();
            // Defaults are set first, so a null save or a short array leaves the rest as skills 0
            // to 3 on the first four slots and the others empty.
            for (int i = 0; i < Slots; i++) Loadout[i] = i < 4 ? i : -1;
            // Saved entries outside −1..7 become empty; entries past ten are ignored.
            if (s?.loadout != null)
                for (int i = 0; i < Mathf.Min(Slots, s.loadout.Length); i++) Loadout[i] = s.loadout[i] >= -1 && s.loadout[i] < 8 ? s.loadout[i] : -1;
            // With knownCount cleared, the next CheckUnlocks only records the count.
            knownCount = -1;
            CheckUnlocks(false);
        }

        /// <summary>
        /// Stores a copy, so later edits to Loadout don't change the save object.
        /// </summary>
        public static void Store(SaveData s) => s.loadout = (int[])Loadout.Clone();

        /// <summary>
        /// Unlocked abilities at the last check; −1 means none recorded, which suppresses
        /// placement.
        /// </summary>
        private static int knownCount = -1;

        /// <summary>Called on load and on level-up: a newly unlocked shot lands on the first empty key.</summary>
        public static void CheckUnlocks(bool announce = true)
        {
            var h = Hero.Instance;
            // Without a hero nothing is counted and knownCount keeps its value.
            if (h == null) return;
            var d = h.def;
            int known = 0;
            for (int i = 0; i < d.skills.Length; i++) if (Unlocked(d, i)) known++;
            // Placement only runs when the unlocked count has grown since a recorded check.
            if (knownCount >= 0 && known > knownCount && announce)
            {
                // Candidates are unlocked and unslotted, with an unlock level above 0 that
                // CombatLevel has reached, so abilities open only through ShotsUnlockAll are not
                // placed.
                for (int i = 0; i < d.skills.Length; i++)
                    if (Unlocked(d, i) && SlotOf(i) < 0 && d.skills[i].unlock <= Combat.CombatLevel && d.skills[i].unlock > 0)
                    {
                        // rank counts skills with a lower unlock level; with levels 0, 0, 3, 5 and
                        // knownCount 2, reaching level 3 gives the third skill rank 2, which
                        // passes.
                        int rank = 0; for (int j = 0; j < d.skills.Length; j++) if (d.skills[j].unlock < d.skills[i].unlock) rank++;
                        if (rank >= knownCount) // only freshly earned ones, not any unplaced ability below the old count
                        {
                            // If no slot is empty, the ability stays unplaced and the banner says
                            // so.
                            int slot = SlotOf(-1);
                            if (slot >= 0) Loadout[slot] = i;
                            RealmHUD.Banner("New ability: " + d.skills[i].name, slot >= 0 ? "Placed on key " + KeyName(slot) + "  ·  open the Spellbook (N) to arrange" : "Open the Spellbook (N) to place it on a key", UIKit.Accent2);
                            RealmAudio.Play(Sfx.LevelUp);
                        }
                    }
                // Saves whenever the count grew, even if nothing was placed.
                RealmGame.SaveSoon();
            }
            knownCount = known;
        }
    }
}

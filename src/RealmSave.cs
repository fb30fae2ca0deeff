/*
 * Stores one hero per numbered slot as a JSON file and reads it back. SaveData is the flat record
 * that JsonUtility serializes. Save fills the core fields, then hands the record to each game
 * system's Store, and writes through a temp file. LoadSlot reverses the write. It rejects unknown
 * versions and classes, refills missing lists, and nulls item fields whose has-flag is false. It
 * then binds older items to the class. MigrateLegacy moves older per-class files into the slot
 * names, and Delete renames a slot file aside rather than removing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Field initializers supply defaults for anything absent from older JSON, since JsonUtility
    /// only overwrites fields present in the file.
    /// </summary>
    [Serializable]
    public class SaveData
    {
        /// <summary>Identifies the save format; loads refuse anything newer than
        ///  RealmSave.CurrentVersion.</summary>
        public int version = 1;
        public HeroClass heroClass;
        public string heroName;
        public GameStats.Data stats;
        public Looks looks = new Looks();
        public int level = 1;
        public float xp;
        public int gold;
        public int potions = 3;
        /// <summary>
        /// The has-flags, not the item fields, decide whether a slot is filled: LoadSlot nulls
        /// weapon, armor, head, legs and offhand whenever their flag is false.
        /// </summary>
        public bool hasWeapon;
        public bool hasArmor;
        public Item weapon;
        public Item armor;
        public List<Item> bag = new List<Item>();
        public int kills;
        public int bossKills;
        public int rexKills;
        public int serpentKills;
        public List<QuestSave> quests = new List<QuestSave>();
        public List<Item> bank = new List<Item>();
        public int bankGold;
        /// <summary>
        /// -1 means no slayer task.
        /// </summary>
        public int slayerTask = -1;
        public int slayerXp;
        public int slayerPoints;
        public int slayerStreak;
        public int slayerTasks;
        public int slayerCount;
        public int slayerTotal;
        /// <summary>
        /// Seven skill XP totals, one per skill index.
        /// </summary>
        public int[] skillXp = new int[7];
        public List<PouchSave> bankMats = new List<PouchSave>();
        public List<PouchSave> pouch = new List<PouchSave>();
        public List<PriceSave> prices = new List<PriceSave>();
        public List<ContractSave> contracts = new List<ContractSave>();
        public string mealFood;
        public string mealDrink;
        public float mealFoodLeft;
        public float mealDrinkLeft;
        public List<PouchSave> meals = new List<PouchSave>();
        public string contractDay;
        public List<string> mounts = new List<string>();
        public int[] combatXp;
        public string xpMode;
        public bool hasHead;
        public bool hasLegs;
        public bool hasOffhand;
        public Item head;
        public Item legs;
        public Item offhand;
        public List<string> cosmetics = new List<string>();
        public List<string> cosmeticsOn = new List<string>();
        public string mount;
        public string slayerMaster;
        public string seasonId;
        public float seasonXp;
        public bool seasonPremium;
        public List<string> seasonClaimed = new List<string>();
        public long nameGlow;
        public List<string> achievements = new List<string>();
        public bool houseOwned;
        public bool tourDone;
        public int[] made;
        public List<string> storyQuests = new List<string>();
        public int[] loadout;
        public List<string> houseSpots = new List<string>();
        public List<string> holidayCounts;
        public int grandTour;
        public int grandTourCount;
        public int houseFloor;
        public int houseWalls;
        public int slayerGroup;
        /// <summary>
        /// Written as local "yyyy-MM-dd HH:mm" text by Save.
        /// </summary>
        public string savedAt;
    }

    /// <summary>JSON save slots on disk, one file per slot.</summary>
    public static class RealmSave
    {
        /// <summary>
        /// Written into every save; LoadSlot refuses files with a higher version.
        /// </summary>
        public const int CurrentVersion = 1;
        static string folder;
        public const int MaxSlots = 6;
        public static int Slot = 0;

        /// <summary>
        /// Lazily defaults to a "saves" folder under persistentDataPath; assigning a folder also
        /// calls RoyalSouq.Reset.
        /// </summary>
        public static string Folder
        {
            get { return folder ?? (folder = Path.Combine(Application.persistentDataPath, "saves")); }
            set { folder = value; RoyalSouq.Reset(); }
        }

        /// <summary>Slot files: six independent heroes, one per family member.</summary>
        public static string PathFor(int slot)
        {
            // Slot 3 maps to "slot3.json" inside Folder.
            return Path.Combine(Folder, "slot" + slot + ".json");
        }

        public static string PathFor(HeroClass c)
        {
            // A class maps to the slot numbered by its enum value, which is also where
            // MigrateLegacy puts its old save.
            return PathFor((int)c);
        }

        /// <summary>Pre-slot saves were one file per class, named after the class.</summary>
        static string LegacyPath(HeroClass c)
        {
            return Path.Combine(Folder, c + ".json");
        }

        /// <summary>Adopts one-at-a-time saves into the slot format by moving them; an existing slot
        ///  is never overwritten, and a leftover revision file beside the old name is removed.</summary>
        public static void MigrateLegacy()
        {
            // Each class is handled in its own try, so one failing move is logged and the rest
            // still run.
            foreach (HeroClass c in Enum.GetValues(typeof(HeroClass)))
            {
                try
                {
                    string legacy = LegacyPath(c), slot = PathFor((int)c);
                    // Skipped when there is no old file or the slot already holds a save, so
                    // running this again has no effect.
                    if (!File.Exists(legacy) || File.Exists(slot)) continue;
                    File.Move(legacy, slot);
                    if (File.Exists(legacy + ".rev")) File.Delete(legacy + ".rev");
                    Debug.Log("[Realm] hero " + c + " moved into slot " + (int)c);
                }
                catch (Exception e) { Debug.LogWarning("[Realm] could not move an old save: " + e.Message); }
            }
        }

        /// <summary>True when the slot holds a save.</summary>
        public static bool Exists(int slot)
        {
            return File.Exists(PathFor(slot));
        }

        public static bool Exists(HeroClass c)
        {
            return Exists((int)c);
        }

        /// <summary>Load only if the save matches the asked class (compat; slot loads do not need it).</summary>
        public static SaveData Load(HeroClass c)
        {
            // Reads the class's slot and returns it only if the hero inside is that class;
            // otherwise null, as for a missing or unreadable file.
            SaveData data = LoadSlot((int)c);
            return data != null && data.heroClass == c ? data : null;
        }

        /// <summary>Load a slot by NUMBER, no matter who the hero inside is.</summary>
        public static SaveData LoadSlot(int slot)
        {
            try
            {
                string file = PathFor(slot);
                if (!File.Exists(file)) return null;
                SaveData data = JsonUtility.FromJson<SaveData>(File.ReadAllText(file));
                // Rejects empty parses, saves newer than this code, and classes outside 0 to 3;
                // these return null quietly, without the warning that exceptions log.
                if (data == null || data.version > CurrentVersion || (int)data.heroClass < 0 || (int)data.heroClass > 3)
                    return null;
                HeroClass cls = data.heroClass;
                // JSON without these fields leaves them null, so they are replaced with empty
                // objects before anything iterates them.
                if (data.looks == null) data.looks = new Looks();
                if (!data.hasWeapon) data.weapon = null;
                if (!data.hasArmor) data.armor = null;
                if (!data.hasHead) data.head = null;
                if (!data.hasLegs) data.legs = null;
                if (!data.hasOffhand) data.offhand = null;
                if (data.bag == null) data.bag = new List<Item>();
                if (data.bank == null) data.bank = new List<Item>();
                // Bag, bank, weapon and armor items are stamped with this save's class; Migrate
                // skips nulls, so the nulled slots above are safe to pass.
                foreach (Item it in data.bag) Migrate(it, cls);
                foreach (Item it in data.bank) Migrate(it, cls);
                Migrate(data.weapon, cls);
                Migrate(data.armor, cls);
                // A stored level of 0 or below comes back as 1.
                data.level = Mathf.Max(1, data.level);
                return data;
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Realm] could not read save in slot " + slot + ": " + e.Message);
                return null;
            }
        }

        /// <summary>Pre-class-binding items (no bindClass flag) are stamped to the class they were
        ///  read into, so a save-upgrade or swap can never hand a spear to an alt.</summary>
        static void Migrate(Item it, HeroClass c)
        {
            // Items whose bound is false are rebound; null items and items with bound true are
            // left alone.
            if (it == null || it.bound) return;
            it.bindClass = c;
            // The type is replaced with the class's own weapon or armor type, chosen by isWeapon.
            it.type = it.isWeapon ? Item.WeaponFor(c) : Item.ArmorFor(c);
        }

        /// <summary>Writes the hero into the current slot through a temp file and a replace.</summary>
        public static bool Save(Hero hero, RealmGame game)
        {
            // Without a hero nothing is written and false is returned.
            if (hero == null) return false;
            SaveData data = new SaveData
            {
                version = CurrentVersion,
                heroClass = hero.def.id,
                heroName = hero.heroName,
                looks = HeroLooks.Current?.Copy() ?? new Looks(),
                level = hero.level,
                xp = hero.xp,
                gold = hero.gold,
                potions = hero.potions,
                hasWeapon = hero.weapon != null,
                hasArmor = hero.armor != null,
                weapon = hero.weapon,
                armor = hero.armor,
                bag = new List<Item>(hero.bag),
                kills = game != null ? game.kills : 0,
                bossKills = game != null ? game.bossKills : 0,
                rexKills = game != null ? game.rexKills : 0,
                serpentKills = game != null ? game.serpentKills : 0,
                quests = QuestLog.Export(),
                bank = new List<Item>(Bank.Items),
                bankGold = Bank.Gold,
                savedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm")
            };
            // Each system writes its own fields into data; all of this must finish before the JSON
            // is produced below.
            Slayer.Store(data);
            Wardrobe.Store(data);
            House.Store(data);
            Tutorial.Store(data);
            StoryQuest.Store(data);
            Achievements.Store(data);
            Spellbook.Store(data);
            Holidays.Store(data);
            Season.Store(data);
            data.nameGlow = RoyalSouq.NameGlowUntil;
            Skills.Store(data);
            Meals.Store(data);
            GameStats.Store(data);
            Market.Store(data);
            Contracts.Store(data);
            Mounts.Store(data);
            data.bankMats = Bank.StoreMats();
            Combat.Store(data);
            // Head, legs and offhand follow the same flag-plus-item pattern as weapon and armor,
            // so LoadSlot can null them when empty.
            data.hasHead = hero.head != null;
            data.hasLegs = hero.legs != null;
            data.hasOffhand = hero.offhand != null;
            data.head = hero.head;
            data.legs = hero.legs;
            data.offhand = hero.offhand;
            try
            {
                Directory.CreateDirectory(Folder);
                // Writes to the current Slot, not to a slot derived from the hero's class.
                string file = PathFor(Slot);
                string tmp = file + ".tmp";
                // The full JSON goes to a .tmp file first, so a failed write leaves the previous
                // save in place.
                File.WriteAllText(tmp, JsonUtility.ToJson(data, true));
                // An existing save is swapped out with File.Replace and no backup copy; a first
                // save just renames the temp file.
                if (File.Exists(file)) File.Replace(tmp, file, null);
                else File.Move(tmp, file);
                // The cloud upload is queued only after the local file is in place; any exception
                // skips it and returns false.
                CloudSaves.Queue(Slot);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Realm] could not save: " + e.Message);
                return false;
            }
        }

        /// <summary>Removes a save (new adventure over it); the file is kept aside under a dated name.</summary>
        public static void Delete(HeroClass c)
        {
            Delete((int)c);
        }

        /// <summary>
        /// The save is renamed to "slotN.deleted-" plus a timestamp rather than erased, and any
        /// .rev file beside it is removed.
        /// </summary>
        public static void Delete(int slot)
        {
            try
            {
                string file = PathFor(slot);
                if (File.Exists(file))
                {
                    string tombstone = Path.Combine(Folder, "slot" + slot + ".deleted-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".json");
                    File.Move(file, tombstone);
                }
                if (File.Exists(file + ".rev")) File.Delete(file + ".rev");
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Realm] could not delete save: " + e.Message);
            }
            // Outside the try, so the cloud copy is deleted even when the local rename or removal
            // failed.
            CloudSaves.Delete(slot);
        }
    }
}

using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Which game-icons.net glyph stands for what. The names are the file
    /// names in Resources/Icons, so UIKit.Icon(name) draws them.
    /// </summary>
    public static class RealmIcons
    {
        public const string Potion = "health-potion";
        public const string Gold = "two-coins";
        public const string Bag = "swap-bag";
        public const string Settings = "cog";
        public const string Lock = "padlock";
        public const string Map = "treasure-map";
        public const string Quests = "scroll-unfurled";
        public const string Castle = "castle";
        public const string Swords = "crossed-swords";
        public const string Emblem = "eagle-emblem";

        public static string Skill(HeroClass c, int slot)
        {
            // Learnable crafts carry their own icon; the four base skills are
            // fixed per class.
            if (slot >= 4) return ClassDef.Get(c).skills[slot].icon ?? Lock;
            switch (c)
            {
                case HeroClass.SandKnight:
                    // Slots 0-3 index a four-entry array. A negative slot throws.
                    return new[]{"sword-spin","shield-bash","shield-reflect","earth-crack"}[slot];
                case HeroClass.NightViper:
                    return new[]{"backstab","shadow-follower","thrown-daggers","snake-bite"}[slot];
                case HeroClass.DuneHunter:
                    return new[]{"arrow-cluster","sprint","bird-claw","high-shot"}[slot];
                default:
                    return new[]{"fireball","frozen-orb","teleport","healing"}[slot];
            }
        }

        public static string School(HeroClass c)
        {
            switch (c)
            {
                case HeroClass.DuneHunter: return "hawk-emblem";
                case HeroClass.NightViper: return "stiletto";
                case HeroClass.SandKnight: return "visored-helm";
                default: return "sunbeams";
            }
        }

        /// <summary>Icon for a gear piece, keyed off its slot and type:
        /// crowns get their own glyph, unbound pieces a generic weapon or
        /// armour glyph, bound pieces one glyph per slot or type.</summary>
        public static string ForItem(Item it)
        {
            if (it == null) return null;
            // The "Crown" check comes first, so crowns get their own icon whether bound or not.
            if (it.name != null && it.name.StartsWith("Crown")) return "crown";
            if (!it.bound) return it.isWeapon ? "broadsword" : "breastplate";
            if (it.Slot == GearSlot.Head) return "visored-helm";
            if (it.Slot == GearSlot.Legs) return "leg-armor";
            if (it.Slot == GearSlot.Offhand) return "checked-shield";
            switch (it.type)
            {
                case ItemType.Sword: return "broadsword";
                case ItemType.Dagger: return "plain-dagger";
                case ItemType.Bow: return "pocket-bow";
                case ItemType.Staff: return "wizard-staff";
                case ItemType.Plate: return "breastplate";
                case ItemType.Leather: return "leather-armor";
                case ItemType.Mail: return "mail-shirt";
                default: return "robe";
            }
        }

        public static string TypeName(Item it)
        {
            // Helm, legs and offhand are named by slot, ahead of their type; other bound items use
            // the ItemType name.
            if (it.bound) return it.Slot == GearSlot.Head ? "Helm" : it.Slot == GearSlot.Legs ? "Legs" : it.Slot == GearSlot.Offhand ? "Shield" : it.type.ToString();
            return it.isWeapon ? "Weapon" : "Armour";
        }
    }
}

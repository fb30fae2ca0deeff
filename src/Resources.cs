/*
 * Defines a material's properties and three small serializable records the save uses for pouch
 * counts, prices and contracts.
 */
using UnityEngine;

namespace Realm
{
    public class MaterialDef
    {
        public string id, name, icon, desc;
        /// <summary>
        /// needs defaults to an empty array, so Crafted reads false instead of failing on a
        /// material with no ingredients.
        /// </summary>
        public SkillId skill; public int level; public int xp; public float basePrice; public string[] needs = System.Array.Empty<string>();
        /// <summary>Skill boost given when eaten; boostLv is 0 for anything that is not food.</summary>
        public SkillId boost; public bool boostAll; public int boostLv;
        /// <summary>
        /// A material counts as food only when boostLv is positive. Cooked depends on the skill
        /// alone, and Crafted on having at least one entry in needs.
        /// </summary>
        public bool Edible => boostLv > 0;
        public bool Cooked => skill == SkillId.Cooking;
        public bool Crafted => needs.Length > 0;
    }

    [System.Serializable] public class PouchSave { public string id; public int count; }
    [System.Serializable] public class PriceSave { public string id; public float price; }
    [System.Serializable] public class ContractSave { public int kind; public string target; public int count, progress; public bool claimed; }
}

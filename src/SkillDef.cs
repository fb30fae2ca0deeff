/*
 * Holds one skill's fixed numbers and display text, set once through the constructor, plus a short
 * label of its kind for the level-up panel.
 */
using UnityEngine;

namespace Realm
{
    public class SkillDef
    {
        public string name;
        public string description;
        public SkillKind kind;
        public float manaCost;
        public float cooldown;
        public float damageMult;
        /// <summary>
        /// The boss test bot reads this as a melee arc's reach, added to the target's radius.
        /// </summary>
        public float radius;
        public float range;
        public Color color;
        public int unlock;             // the level that grants it
        public string icon;            // emoji badge for the skill bar

        /// <summary>
        /// unlock and icon are optional: unlock defaults to 0 and icon to null.
        /// </summary>
        public SkillDef(string name, string description, SkillKind kind, float manaCost, float cooldown, float damageMult, float radius, float range, Color color, int unlock = 0, string icon = null)
        {
            this.name = name;
            this.description = description;
            this.kind = kind;
            this.manaCost = manaCost;
            this.cooldown = cooldown;
            this.damageMult = damageMult;
            this.radius = radius;
            this.range = range;
            this.color = color;
            this.unlock = unlock;
            this.icon = icon;
        }

        // What the skill does, in one short phrase, for the level-up panel.
        public string KindName
        {
            get
            {
                switch (kind)
                {
                    case SkillKind.MeleeArc: return "Melee";
                    case SkillKind.Dash: return "Charge";
                    case SkillKind.Projectile: return "Missile";
                    case SkillKind.Volley: return "Volley";
                    case SkillKind.Nova: return "Area around you";
                    case SkillKind.GroundBurst: return "Area at the cursor";
                    case SkillKind.Heal: return "Heal";
                    case SkillKind.Buff: return "Ward";
                    // Every kind not listed above, Blink included, reads as Teleport.
                    default: return "Teleport";
                }
            }
        }
    }
}

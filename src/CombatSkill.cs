/*
 * Names six combat skills, from Attack (value zero) through Magic (value five).
 */
namespace Realm
{
    public enum CombatSkill
    {
        Attack,
        Strength,
        Defence,
        Hitpoints,
        Ranged,
        Magic
    }
}

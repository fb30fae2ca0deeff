/*
 * Names nine skill kinds; MeleeArc is value zero and so the default.
 */
namespace Realm
{
    public enum SkillKind
    {
        MeleeArc,
        Dash,
        Projectile,
        Volley,
        Nova,
        GroundBurst,
        Heal,
        Buff,
        Blink
    }
}

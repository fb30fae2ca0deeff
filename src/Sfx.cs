/*
 * Names each sound-effect cue. Values count from zero in declaration order, so inserting a member
 * renumbers every later one.
 */
namespace Realm
{
    public enum Sfx
    {
        /// <summary>
        /// Swing is value zero, so a default Sfx is Swing.
        /// </summary>
        Swing,
        Hit,
        Crit,
        HeroHurt,
        HeroDeath,
        Arrow,
        Bolt,
        Fireball,
        Explosion,
        Frost,
        Poison,
        Blink,
        Heal,
        Buff,
        Dash,
        Coin,
        Potion,
        Pickup,
        RareDrop,
        Legendary,
        LevelUp,
        Portal,
        Click,
        MonsterDie,
        Bite,
        RexRoar,
        RexStomp,
        RexCharge,
        Warning,
        Hiss,
        FireBreath,
        FrostBreath,
        VenomBreath,
        HeadBreak,
        BossDie
    }
}

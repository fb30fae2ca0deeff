/*
 * Names gear slots; None is last (value five), while default(GearSlot) is Weapon.
 */
namespace Realm
{
    public enum GearSlot
    {
        Weapon,
        Body,
        Head,
        Legs,
        Offhand,
        None
    }
}

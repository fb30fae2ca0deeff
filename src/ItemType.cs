/*
 * Names eight item types, from Sword (value zero) to Robe (value seven).
 */
namespace Realm
{
    public enum ItemType
    {
        Sword,
        Dagger,
        Bow,
        Staff,
        Plate,
        Leather,
        Mail,
        Robe
    }
}

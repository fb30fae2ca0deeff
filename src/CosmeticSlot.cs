/*
 * Names four cosmetic slots; Back is value zero and so the default.
 */
namespace Realm
{
    public enum CosmeticSlot
    {
        Back,
        Cloak,
        Aura,
        Crown
    }
}

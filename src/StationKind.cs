/*
 * Names five station kinds; Furnace is value zero and so the default.
 */
namespace Realm
{
    public enum StationKind
    {
        Furnace,
        Anvil,
        Brazier,
        Loom,
        Bowyer
    }
}

/*
 * Names five rarity tiers, Common (value zero) through Legendary (value four).
 */
namespace Realm
{
    public enum Rarity
    {
        Common,
        Magic,
        Rare,
        Epic,
        Legendary
    }
}

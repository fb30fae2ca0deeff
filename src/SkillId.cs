/*
 * Names thirteen skills as implicit enum values, from Fishing (value zero) to Sleight (value
 * twelve).
 */
namespace Realm
{
    public enum SkillId
    {
        Fishing,
        PearlDiving,
        Harvesting,
        Cooking,
        Mining,
        Smithing,
        Woodcutting,
        Construction,
        Kindling,
        Artisanry,
        Bowcraft,
        Freerunning,
        Sleight
    }
}

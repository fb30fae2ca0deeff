/*
 * Names eleven NPC roles; Merchant is value zero, so a default NpcRole is Merchant.
 */
namespace Realm
{
    public enum NpcRole
    {
        Merchant,
        Banker,
        Exchange,
        QuestGiver,
        QuestBoard,
        SlayerMaster,
        Contracts,
        Stable,
        EstateAgent,
        Sawmill,
        Riddle
    }
}

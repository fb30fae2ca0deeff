/*
 * Names five quest states, Locked (value zero) through Done (value four), in declaration order.
 */
namespace Realm
{
    public enum QuestState
    {
        Locked,
        Available,
        Active,
        Ready,
        Done
    }
}

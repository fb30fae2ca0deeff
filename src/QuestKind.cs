/*
 * Names four quest kinds; Kill is value zero and so the default.
 */
namespace Realm
{
    public enum QuestKind
    {
        Kill,
        Boss,
        Visit,
        Gather
    }
}

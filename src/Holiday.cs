/*
 * Names holidays, with None as value zero, so a default Holiday means none.
 */
namespace Realm
{
    public enum Holiday
    {
        None,
        Halloween,
        Christmas,
        NationalDay,
        Ramadan,
        EidAlFitr,
        EidAlAdha
    }
}

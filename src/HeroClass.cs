/*
 * Names four hero classes; SandKnight is value zero and so the default.
 */
namespace Realm
{
    public enum HeroClass
    {
        SandKnight,
        NightViper,
        DuneHunter,
        FalconSage
    }
}

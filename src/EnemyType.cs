/*
 * Names every enemy kind. Values are numbered implicitly from zero in declaration order, so
 * inserting or reordering members changes the number behind each later name.
 */
namespace Realm
{
    public enum EnemyType
    {
        /// <summary>
        /// Scorpion is value zero, so a default EnemyType reads as Scorpion.
        /// </summary>
        Scorpion,
        SandLizard,
        BoneGhoul,
        HollowShade,
        TyrantRex,
        PitViper,
        SerpentKing,
        ParkRat,
        MarshToad,
        GardenWasp,
        FountainSlime,
        Thornback,
        Hornbrow,
        GardenWyrm,
        ReefCrab,
        CornicheEel,
        BrineSlime,
        StormGull,
        TunnelRat,
        DrownedSailor,
        GateBat,
        Gatekeeper,
        SandGolem,
        CaveBat,
        HollowKing,
        AlGhoul,
        Saqr,
        SandChampion,
        StarReader,
        Faceless,
        WadiRaider,
        Hyena,
        WadiWolf,
        HajarTroll,
        RockGolem,
        Wyvern,
        FrostWolf,
        Yeti,
        FrostGiant,
        Scarab,
        SandSpirit,
        Mummy,
        SandDrake,
        DrownedLifeguard,
        CafeShade,
        PinsetterWraith,
        ClubRevenant,
        /// <summary>
        /// LastDancer is the final member, value 47, giving 48 kinds.
        /// </summary>
        LastDancer
    }
}

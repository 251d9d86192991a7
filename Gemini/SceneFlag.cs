/*
 * Lists the kinds of scene. None comes first, so it is the default value of a SceneFlag field that
 * was never set.
 */
namespace Gemini
{
    /// <summary>
    /// シーンの種類
    /// </summary>
    public enum SceneFlag
    {
        None,
        Title,
        Home,
        Quest,
        PartyEdit,
        Gacha,
        Shop,
        Battle,
        BattleMap,
        Fishing,
        Craft,
        Cook,
        Shooting,
        ShootingTitle,
        HeadQuarter,
        Expedition,
        Vote,
        Present,
        Mission,
        DearEvent,
        UnitDetail,
        GuardianDetail,
    }
}

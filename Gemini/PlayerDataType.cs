/*
 * Twenty-two kinds, valued 0 to 21 by declaration order, so inserting one shifts the numbers of
 * every kind after it.
 */
namespace Gemini
{
    /// <summary>
    /// 並び替え・絞り込みの対象となるプレイヤーデータの種類
    /// </summary>
    public enum PlayerDataType
    {
        Unit,
        Guardian,
        Accessory,
        Weapon,
        Present,
        MealRecipe,
        CreationRecipe,
        DearPresent,
        FishingNote,
        UnitAlbum,
        GuardianAlbum,
        Friend,
        RaidQuest,
        VoteUnit,
        VoteGuardian,
        VoteAccessory,
        ExpeditionUnit,
        ProfileDegree,
        OfficeScenario,
        ChoosePickup,
        DefaultRecipe,
        SpeRecipe,
    }
}

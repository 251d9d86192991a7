/*
 * Lists the kinds of system sound effect, one for each common UI action.
 */
namespace Gemini
{
    /// <summary>
    /// システム効果音の種類。鳴らす音は SystemSESet が種類ごとに持つ。
    /// </summary>
    public enum SystemSE
    {
        Button,
        Cancel,
        Select,
        Unselect,
        GetItem,
        UseItem,
        Coin,
        Buy,
        Reward,
        StartQuest,
        Like,
        Dislike,
    }
}

/*
 * The seven kinds take 0 to 6 in declaration order; PlayerAccessory is the default.
 */
namespace Gemini
{
    /// <summary>
    /// 詳細画面に表示するデータの種類
    /// </summary>
    public enum DetailDataType
    {
        PlayerAccessory,
        Guardian,
        Accessory,
        Unit,
        PlayerUnit,
        VoteUnit,
        PlayerGuardian,
    }
}

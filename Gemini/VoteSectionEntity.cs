using UniRx;

namespace Gemini
{
    /// <summary>
    /// 投票セクションエンティティ
    /// </summary>
    public class VoteSectionEntity
    {
    }
}

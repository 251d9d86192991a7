namespace Gemini
{
    /// <summary>
    /// 共有エフェクトの種類
    /// </summary>
    public enum CommonEffectType
    {
    }
}

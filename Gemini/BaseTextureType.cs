/*
 * Background, Icon and Frame take 0, 1 and 2 in declaration order.
 */
namespace Gemini
{
    /// <summary>
    /// アイコン用シェーダーのテクスチャの枠（UnitIconSpriteShaderInfo）
    /// </summary>
    public enum BaseTextureType
    {
        Background,
        Icon,
        Frame,
    }
}

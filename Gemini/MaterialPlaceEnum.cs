/*
 * Three places, valued 0 to 2 by declaration order.
 */
namespace Gemini
{
    /// <summary>
    /// 素材の入手場所
    /// </summary>
    public enum MaterialPlaceEnum
    {
        Expedition,
        Shop,
        Fishing,
    }
}

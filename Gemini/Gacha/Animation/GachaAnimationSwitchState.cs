/*
 * Gacha animation switch states, valued zero for AllC up to six for RainbowRainbow.
 */
namespace Gemini.Gacha.Animation
{
    public enum GachaAnimationSwitchState
    {
        AllC,
        Bronze,
        Silver,
        Gold,
        Rainbow,
        SecretRainbow,
        RainbowRainbow
    }
}

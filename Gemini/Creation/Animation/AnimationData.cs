namespace Gemini.Creation.Animation
{
    /// <summary>
    /// A step of a creation animation: the UI animation controller's step (General.AnimationData),
    /// under the name the creation animations use.
    /// </summary>
    public class AnimationData : General.AnimationData
    {
    }
}

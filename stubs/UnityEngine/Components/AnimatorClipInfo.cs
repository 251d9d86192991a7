// Stand-in for Unity's rendering/audio/animation/particle/camera components: state is kept, nothing is drawn or heard.
namespace UnityEngine
{
    public struct AnimatorClipInfo
    {
        internal AnimatorClipInfo(AnimationClip clip)
        {
            this.clip = clip;
        }

        public AnimationClip clip { get; }
    }
}

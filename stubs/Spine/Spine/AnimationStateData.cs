// Stand-in for the Spine runtime's AnimationStateData: the skeleton data an AnimationState plays.
namespace Spine
{
	public class AnimationStateData
	{
		public SkeletonData SkeletonData { get; private set; }

		public AnimationStateData(SkeletonData skeletonData)
		{
			if (skeletonData == null) { throw new System.ArgumentNullException(nameof(skeletonData)); }
			SkeletonData = skeletonData;
		}
	}
}

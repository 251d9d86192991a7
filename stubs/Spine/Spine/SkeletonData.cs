// Stand-in for the Spine runtime's SkeletonData: a skeleton's bones and animations. The project ships
// no skeleton files, so the data is blank: it gains an empty animation (no duration) for each name a
// caller asks for, and has only the bones added to it.
namespace Spine
{
	public class SkeletonData
	{
		public string Name { get; set; }
		public ExposedList<BoneData> Bones { get; } = new ExposedList<BoneData>();
		public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();

		public Animation FindAnimation(string animationName)
		{
			if (animationName == null) { throw new System.ArgumentNullException(nameof(animationName)); }
			foreach (var animation in Animations)
			{
				if (animation.Name == animationName) { return animation; }
			}
			var added = new Animation(animationName, 0);
			Animations.Add(added);
			return added;
		}
	}

	public class BoneData
	{
		public string Name { get; private set; }
		/// <summary>
		/// Position in skeleton space.
		/// </summary>
		public float X { get; set; }
		public float Y { get; set; }
	}
}

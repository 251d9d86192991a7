// Stand-in for the Spine runtime's Skeleton: one posed instance of a SkeletonData, with its tint and
// flip. Nothing is drawn, so the pose is the bones' setup positions.
namespace Spine
{
	public class Skeleton
	{
		public SkeletonData Data { get; private set; }
		public ExposedList<Bone> Bones { get; } = new ExposedList<Bone>();
		public float R = 1, G = 1, B = 1, A = 1;
		public bool FlipX { get; set; }
		public bool FlipY { get; set; }

		public Skeleton(SkeletonData data)
		{
			if (data == null) { throw new System.ArgumentNullException(nameof(data)); }
			Data = data;
			foreach (var boneData in data.Bones)
			{
				Bones.Add(new Bone(boneData, this));
			}
		}

		public Bone FindBone(string boneName)
		{
			if (boneName == null) { throw new System.ArgumentNullException(nameof(boneName)); }
			foreach (var bone in Bones)
			{
				if (bone.Data.Name == boneName) { return bone; }
			}
			return null;
		}
	}

	public class Bone
	{
		public BoneData Data { get; private set; }
		public Skeleton Skeleton { get; private set; }

		public Bone(BoneData data, Skeleton skeleton)
		{
			Data = data;
			Skeleton = skeleton;
		}

		/// <summary>
		/// Position in skeleton space; a flipped skeleton mirrors it.
		/// </summary>
		public float WorldX { get { return Skeleton.FlipX ? -Data.X : Data.X; } }
		public float WorldY { get { return Skeleton.FlipY ? -Data.Y : Data.Y; } }
	}
}

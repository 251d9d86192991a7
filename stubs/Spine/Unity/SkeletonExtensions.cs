// Stand-in for Spine's Unity extensions (Spine.Unity): a skeleton's tint as a Color, and a bone's
// position in the world.
using UnityEngine;

namespace Spine.Unity
{
	public static class SkeletonExtensions
	{
		public static Color GetColor(this Skeleton s)
		{
			return new Color(s.R, s.G, s.B, s.A);
		}

		public static void SetColor(this Skeleton skeleton, Color color)
		{
			skeleton.R = color.r;
			skeleton.G = color.g;
			skeleton.B = color.b;
			skeleton.A = color.a;
		}

		public static Vector3 GetWorldPosition(this Bone bone, Transform spineGameObjectTransform)
		{
			return spineGameObjectTransform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY));
		}
	}
}

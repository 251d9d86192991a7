// Stand-in for Spine's BoneFollower (Spine.Unity): keeps its transform on a bone of a SkeletonRenderer,
// each frame after the skeleton has moved (LateUpdate).
using UnityEngine;

namespace Spine.Unity
{
	public class BoneFollower : MonoBehaviour
	{
		public SkeletonRenderer skeletonRenderer;
		public string boneName;
		/// <summary>
		/// The followed bone; null when the skeleton has no bone of that name.
		/// </summary>
		public Bone bone;

		public SkeletonRenderer SkeletonRenderer
		{
			get { return skeletonRenderer; }
			set
			{
				skeletonRenderer = value;
				bone = null;
			}
		}

		/// <summary>
		/// Follows the named bone; false when the skeleton has none of that name.
		/// </summary>
		public bool SetBone(string name)
		{
			boneName = name;
			bone = null;
			if (skeletonRenderer == null || skeletonRenderer.Skeleton == null || string.IsNullOrEmpty(name)) { return false; }
			bone = skeletonRenderer.Skeleton.FindBone(name);
			return bone != null;
		}

		public virtual void LateUpdate()
		{
			if (skeletonRenderer == null) { return; }
			if (bone == null || bone.Data.Name != boneName)
			{
				if (!SetBone(boneName)) { return; }
			}
			transform.position = bone.GetWorldPosition(skeletonRenderer.transform);
		}
	}
}

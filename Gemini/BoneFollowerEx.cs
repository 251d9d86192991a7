using System;
using UnityEngine;

namespace Spine.Unity.Gemini
{
	/// <summary>
	/// The game's bone follower: follows a bone of a skeleton like Spine's, at an offset in the
	/// skeleton's space, and lets its owner bend the result (constraint), as shadows that keep
	/// to the floor do.
	/// </summary>
	public class BoneFollowerEx : BoneFollower
	{
		/// <summary>Where the follower sits from the bone, in the skeleton's space.</summary>
		public Vector3 localPositionInBoneSpace;

		/// <summary>Called on the follower's transform after each follow step.</summary>
		public Action<Transform> constraint;

		/// <summary>Finds the bone to follow now rather than at the first follow step.</summary>
		public void Initialize()
		{
			SetBone(boneName);
		}

		public override void LateUpdate()
		{
			if (skeletonRenderer == null) { return; }
			if (bone == null || bone.Data.Name != boneName)
			{
				if (!SetBone(boneName)) { return; }
			}
			transform.position = bone.GetWorldPosition(skeletonRenderer.transform) + skeletonRenderer.transform.TransformDirection(localPositionInBoneSpace);
			constraint?.Invoke(transform);
		}
	}
}

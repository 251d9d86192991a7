// Stand-in for Spine's SkeletonRenderer (Spine.Unity): the component that keeps a Skeleton made from
// its SkeletonDataAsset. It renders nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonRenderer : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		/// <summary>
		/// Null until Initialize has run with a data asset.
		/// </summary>
		public Skeleton skeleton;
		public bool valid;
		readonly Dictionary<Material, Material> _customMaterialOverride = new Dictionary<Material, Material>();

		public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }

		public Skeleton Skeleton
		{
			get
			{
				Initialize(false);
				return skeleton;
			}
		}

		/// <summary>
		/// Materials to use in place of the ones the skeleton's atlas names.
		/// </summary>
		public Dictionary<Material, Material> CustomMaterialOverride { get { return _customMaterialOverride; } }

		public virtual void Awake()
		{
			Initialize(false);
		}

		/// <summary>
		/// Makes the skeleton from the data asset; does nothing when already made, unless overwrite.
		/// </summary>
		public virtual void Initialize(bool overwrite)
		{
			if (valid && !overwrite) { return; }
			ClearState();
			valid = false;
			skeleton = null;
			if (skeletonDataAsset == null) { return; }
			skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
			valid = true;
		}

		public virtual void ClearState()
		{
		}

		public virtual void LateUpdate()
		{
		}
	}
}

// Stand-in for Spine's SkeletonDataAsset (Spine.Unity): the asset that holds a skeleton's data. The
// project ships no skeleton files, so the data it gives is blank (see Spine.SkeletonData).
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
		SkeletonData _skeletonData;

		/// <summary>
		/// The data, made on the first call and kept until Clear.
		/// </summary>
		public SkeletonData GetSkeletonData(bool quiet)
		{
			if (_skeletonData == null)
			{
				_skeletonData = new SkeletonData { Name = name };
			}
			return _skeletonData;
		}

		public void Clear()
		{
			_skeletonData = null;
		}
	}
}

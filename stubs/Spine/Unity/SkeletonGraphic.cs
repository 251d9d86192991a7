// Stand-in for Spine's SkeletonGraphic (Spine.Unity): a UI graphic that keeps a Skeleton and an
// AnimationState made from its SkeletonDataAsset, advanced on the engine stand-in's frame loop
// (Update). It draws nothing: its mesh stays empty.
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
	public class SkeletonGraphic : MaskableGraphic
	{
		public SkeletonDataAsset skeletonDataAsset;
		public float timeScale = 1;
		Skeleton _skeleton;
		Spine.AnimationState _state;
		Mesh _lastMesh;

		public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }
		public bool IsValid { get { return _skeleton != null; } }

		public Spine.AnimationState AnimationState
		{
			get
			{
				Initialize(false);
				return _state;
			}
		}

		/// <summary>
		/// Makes the skeleton and its state from the data asset; does nothing when already made, unless
		/// overwrite.
		/// </summary>
		public void Initialize(bool overwrite)
		{
			if (IsValid && !overwrite) { return; }
			Clear();
			if (skeletonDataAsset == null) { return; }
			_skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
			_state = new Spine.AnimationState(new AnimationStateData(_skeleton.Data));
		}

		public void Clear()
		{
			if (_state != null) { _state.ClearTracks(); }
			_skeleton = null;
			_state = null;
		}

		void Update()
		{
			Update(Time.deltaTime);
		}

		public void Update(float deltaTime)
		{
			if (!IsValid) { return; }
			_state.Update(deltaTime * timeScale);
		}

		public void UpdateMesh()
		{
			if (_lastMesh == null) { _lastMesh = new Mesh(); }
		}

		public Mesh GetLastMesh()
		{
			return _lastMesh;
		}
	}
}

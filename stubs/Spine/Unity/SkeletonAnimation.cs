// Stand-in for Spine's SkeletonAnimation (Spine.Unity): a SkeletonRenderer with an AnimationState,
// advanced on the engine stand-in's frame loop (Update) by Time.deltaTime times timeScale.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonAnimation : SkeletonRenderer
	{
		/// <summary>
		/// Null until Initialize has run with a data asset.
		/// </summary>
		public Spine.AnimationState state;
		public float timeScale = 1;
		/// <summary>
		/// Whether the animation set through AnimationName loops.
		/// </summary>
		public bool loop;
		[SerializeField] string _animationName;

		public Spine.AnimationState AnimationState
		{
			get
			{
				Initialize(false);
				return state;
			}
		}

		/// <summary>
		/// The animation on track 0. Setting it plays the named animation there (with loop), or empties
		/// the track for null or empty.
		/// </summary>
		public string AnimationName
		{
			get
			{
				if (!valid) { return _animationName; }
				var entry = state.GetCurrent(0);
				return entry == null ? null : entry.Animation.Name;
			}
			set
			{
				Initialize(false);
				_animationName = value;
				if (!valid) { return; }
				if (string.IsNullOrEmpty(value))
				{
					state.ClearTrack(0);
				}
				else
				{
					state.SetAnimation(0, value, loop);
				}
			}
		}

		public override void Initialize(bool overwrite)
		{
			if (valid && !overwrite) { return; }
			base.Initialize(overwrite);
			if (!valid) { return; }
			state = new Spine.AnimationState(new AnimationStateData(skeleton.Data));
			if (!string.IsNullOrEmpty(_animationName))
			{
				state.SetAnimation(0, _animationName, loop);
			}
		}

		public override void ClearState()
		{
			if (state != null) { state.ClearTracks(); }
		}

		void Update()
		{
			Update(Time.deltaTime);
		}

		public void Update(float deltaTime)
		{
			if (!valid) { return; }
			state.Update(deltaTime * timeScale);
		}
	}
}

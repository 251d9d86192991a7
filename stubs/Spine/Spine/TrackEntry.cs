// Stand-in for the Spine runtime's TrackEntry: one animation playing on one track of an
// AnimationState, with its own clock.
namespace Spine
{
	public class TrackEntry
	{
		public int TrackIndex { get; internal set; }
		public Animation Animation { get; internal set; }
		public bool Loop { get; set; }
		/// <summary>
		/// Multiplies the time this entry is advanced by.
		/// </summary>
		public float TimeScale { get; set; } = 1;
		/// <summary>
		/// Seconds this entry has played (scaled by TimeScale).
		/// </summary>
		public float TrackTime { get; set; }
		/// <summary>
		/// Track time at which the entry ends and leaves its track; never when not set.
		/// </summary>
		public float TrackEnd { get; set; } = float.MaxValue;
		/// <summary>
		/// The part of the animation played: from AnimationStart to AnimationEnd (its duration at first).
		/// </summary>
		public float AnimationStart { get; set; }
		public float AnimationEnd { get; set; }
		public float MixDuration { get; set; }
		internal bool completeRaised;

		public event AnimationState.TrackEntryDelegate Start;
		public event AnimationState.TrackEntryDelegate End;
		public event AnimationState.TrackEntryDelegate Complete;

		/// <summary>
		/// Where in the animation the entry is: looping wraps around, a single play holds at the end.
		/// </summary>
		public float AnimationTime
		{
			get
			{
				var duration = AnimationEnd - AnimationStart;
				if (Loop)
				{
					return duration <= 0 ? AnimationStart : AnimationStart + TrackTime % duration;
				}
				return System.Math.Min(TrackTime + AnimationStart, AnimationEnd);
			}
		}

		/// <summary>
		/// True once the animation has played to its end at least once.
		/// </summary>
		public bool IsComplete
		{
			get { return TrackTime >= AnimationEnd - AnimationStart; }
		}

		internal void OnStart() { Start?.Invoke(this); }
		internal void OnEnd() { End?.Invoke(this); }
		internal void OnComplete() { Complete?.Invoke(this); }

		public override string ToString()
		{
			return Animation == null ? "<none>" : Animation.Name;
		}
	}
}

// Stand-in for the Spine runtime's AnimationState: keeps the current animation of each track and
// advances the tracks' clocks. Update raises Complete each time an entry's animation reaches its end
// (each loop when looping), and End when an entry leaves its track: when it is replaced, cleared, or
// its track time runs out (an empty animation set with a mix duration ends after that duration).
// Nothing is mixed or posed: the stand-in draws nothing.
using System.Collections.Generic;

namespace Spine
{
	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);

		static readonly Animation EmptyAnimation = new Animation("<empty>", 0);

		public AnimationStateData Data { get; private set; }
		/// <summary>
		/// The current entry of each track, by track index; empty tracks hold null.
		/// </summary>
		public ExposedList<TrackEntry> Tracks { get; } = new ExposedList<TrackEntry>();
		public float TimeScale { get; set; } = 1;

		public event TrackEntryDelegate Start;
		public event TrackEntryDelegate End;
		public event TrackEntryDelegate Complete;

		public AnimationState(AnimationStateData data)
		{
			if (data == null) { throw new System.ArgumentNullException(nameof(data)); }
			Data = data;
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			var animation = Data.SkeletonData.FindAnimation(animationName);
			if (animation == null) { throw new System.ArgumentException("Animation not found: " + animationName, nameof(animationName)); }
			return SetAnimation(trackIndex, animation, loop);
		}

		/// <summary>
		/// Plays the animation on the track from its start, in place of the track's current entry
		/// (which ends).
		/// </summary>
		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			if (animation == null) { throw new System.ArgumentNullException(nameof(animation)); }
			var entry = new TrackEntry
			{
				TrackIndex = trackIndex,
				Animation = animation,
				Loop = loop,
				AnimationEnd = animation.Duration,
			};
			var previous = GetCurrent(trackIndex);
			Tracks.EnsureSize(trackIndex + 1);
			Tracks.Items[trackIndex] = entry;
			if (previous != null) { RaiseEnd(previous); }
			entry.OnStart();
			Start?.Invoke(entry);
			return entry;
		}

		/// <summary>
		/// Plays nothing on the track: the current entry ends now and the empty entry leaves the track
		/// once mixDuration has passed.
		/// </summary>
		public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
		{
			var entry = SetAnimation(trackIndex, EmptyAnimation, false);
			entry.MixDuration = mixDuration;
			entry.TrackEnd = mixDuration;
			return entry;
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			if (trackIndex < 0 || trackIndex >= Tracks.Count) { return null; }
			return Tracks.Items[trackIndex];
		}

		public void ClearTracks()
		{
			for (var i = 0; i < Tracks.Count; i++)
			{
				ClearTrack(i);
			}
			Tracks.Clear();
		}

		public void ClearTrack(int trackIndex)
		{
			var entry = GetCurrent(trackIndex);
			if (entry == null) { return; }
			Tracks.Items[trackIndex] = null;
			RaiseEnd(entry);
		}

		/// <summary>
		/// Advances every track by delta seconds (times the state's and the entry's time scale).
		/// Events are raised after all tracks have moved, so a handler may set animations freely.
		/// </summary>
		public void Update(float delta)
		{
			delta *= TimeScale;
			var completed = new List<TrackEntry>();
			var ended = new List<TrackEntry>();
			for (var i = 0; i < Tracks.Count; i++)
			{
				var entry = Tracks.Items[i];
				if (entry == null) { continue; }
				var before = entry.TrackTime;
				var after = before + delta * entry.TimeScale;
				entry.TrackTime = after;
				var duration = entry.AnimationEnd - entry.AnimationStart;
				if (entry.Loop)
				{
					// Once per wrap; an animation of no length completes on every update.
					if (duration <= 0 || System.Math.Floor(after / duration) > System.Math.Floor(before / duration))
					{
						completed.Add(entry);
					}
				}
				else if (!entry.completeRaised && after >= duration)
				{
					// A single play completes once, on the first update that reaches its end.
					entry.completeRaised = true;
					completed.Add(entry);
				}
				if (after >= entry.TrackEnd)
				{
					Tracks.Items[i] = null;
					ended.Add(entry);
				}
			}
			foreach (var entry in completed)
			{
				entry.OnComplete();
				Complete?.Invoke(entry);
			}
			foreach (var entry in ended)
			{
				RaiseEnd(entry);
			}
		}

		void RaiseEnd(TrackEntry entry)
		{
			entry.OnEnd();
			End?.Invoke(entry);
		}
	}
}

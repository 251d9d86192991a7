/*
 * Adds audio clips to a Timeline audio track. TargetTrack must be called first, since it takes the
 * AudioTrack from the binding's source object; CreateTimelineClip then places a named clip at a
 * start time.
 */
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Gemini.Gacha.Animation
{
    public class EditTimelineCreateAudioAsset
    {
        private PlayableBinding _targetTrack = default;
        protected AudioTrack _audioTrack;

        public EditTimelineCreateAudioAsset TargetTrack(PlayableBinding track)
        {
            this._targetTrack = track;
            this._audioTrack = track.sourceObject as AudioTrack;
            return this;
        }

        public void CreateTimelineClip(string clipName, UnityEngine.AudioClip clip, double startTime, double endTime)
        {
            var timelineClip = _audioTrack.CreateClip(clip);
            timelineClip.displayName = clipName;
            timelineClip.start = startTime;
        }

    }

}

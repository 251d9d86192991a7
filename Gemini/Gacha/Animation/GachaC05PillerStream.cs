/*
 * Looks up the current stream's name in PillerTable, and leaves any stream not listed there
 * untouched. A listed track is muted unless its state list contains the current animation state,
 * and a muted track is still bound to its clip by display name. The one track that plays binds its
 * clip to the pillar root's position child, hides that child, and returns a time callback. Through
 * OnActivateClipTime, that callback shows the child for the clip's span.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Gemini.Gacha.Animation
{
    /// <summary>
    /// Handles the C05 pillar tracks: one pillar per rarity, and only the pillar of the best prize
    /// plays. A rank-up shows the gold pillar first (the rank-up stream turns it to rainbow).
    /// </summary>
    public class GachaC05PillerStream : GachaControlStreamBase
    {
        /// <summary>
        /// Set through SetC05PillerRoot; it is read only when a pillar track plays.
        /// </summary>
        private GameObject _c05PillerRoot;

        /// <summary>Each pillar track's clip and the animation states it plays in.</summary>
        private static readonly Dictionary<string, KeyValuePair<string, GachaAnimationSwitchState[]>> PillerTable =
            new Dictionary<string, KeyValuePair<string, GachaAnimationSwitchState[]>>
            {
                { GachaTimelineConfig.StreamNameC05PillerR, new KeyValuePair<string, GachaAnimationSwitchState[]>(GachaTimelineConfig.C05PillerRDisplayName, new[] { GachaAnimationSwitchState.AllC, GachaAnimationSwitchState.Bronze }) },
                { GachaTimelineConfig.StreamNameC05PillerSr, new KeyValuePair<string, GachaAnimationSwitchState[]>(GachaTimelineConfig.C05PillerSrDisplayName, new[] { GachaAnimationSwitchState.Silver }) },
                { GachaTimelineConfig.StreamNameC05PillerSsr, new KeyValuePair<string, GachaAnimationSwitchState[]>(GachaTimelineConfig.C05PillerSsrDisplayName, new[] { GachaAnimationSwitchState.Gold, GachaAnimationSwitchState.SecretRainbow, GachaAnimationSwitchState.RainbowRainbow }) },
                { GachaTimelineConfig.StreamNameC05PillerUr, new KeyValuePair<string, GachaAnimationSwitchState[]>(GachaTimelineConfig.C05PillerUrDisplayName, new[] { GachaAnimationSwitchState.Rainbow }) },
            };

        public GachaC05PillerStream() : base() { }

        public GachaC05PillerStream(PlayableDirector timeline, GachaAnimationSwitchState gachaAnimationState, GachaAnimationSetting gachaAnimationSetting)
            : base(timeline, gachaAnimationState, gachaAnimationSetting)
        {
        }

        /// <summary>
        /// Returns this so the call can be chained after the constructor.
        /// </summary>
        public GachaC05PillerStream SetC05PillerRoot(GameObject c05PillerRoot)
        {
            _c05PillerRoot = c05PillerRoot;
            return this;
        }

        protected override Action<float> OnEditControlTrack(PlayableBinding track)
        {
            KeyValuePair<string, GachaAnimationSwitchState[]> piller;
            // A stream outside the table gets no mute, no binding and no callback.
            if (!PillerTable.TryGetValue(_streamName, out piller))
            {
                return null;
            }
            // Checks that the current state is in the track's list. For example, Bronze plays only
            // the R pillar, while SecretRainbow and RainbowRainbow play the SSR pillar, so a
            // rank-up starts from the gold pillar.
            var plays = Array.IndexOf(piller.Value, _gachaAnimationState) >= 0;
            var editTrack = _editControl.TargetTrack(track, _streamName).SetMute(!plays);
            if (!plays)
            {
                // A muted track still has its clip bound by display name, but with no object and
                // no time callback.
                editTrack.SetReferenceValue(_controlTrack, piller.Key);
                return null;
            }
            // SetC05PillerRoot must be called first; the pillar stands at its position child.
            var pillerPos = _c05PillerRoot.transform.Find(GachaTimelineConfig.C05PillerRootPillerPosSearchName).gameObject;
            // Hidden up front, so the pillar appears only when the callback finds the time inside
            // the clip.
            pillerPos.SetActive(false);
            var clip = editTrack.SetReferenceValue(_controlTrack, piller.Key, pillerPos);
            // With no clip of that name, the position child stays hidden and nothing drives it.
            if (clip == null)
            {
                return null;
            }
            // Read once as floats; each call of the callback compares the time against these
            // captured bounds.
            var start = (float)clip.start;
            var end = (float)clip.end;
            return time => OnActivateClipTime(time, start, end, pillerPos);
        }
    }
}

/*
 * Maps each C05 rank-up stream to its clip's display name; the two SR-to-SSR streams share one
 * clip. Every listed track is muted except the SSR-to-UR track, and that one plays only for
 * SecretRainbow or RainbowRainbow. When it plays, it binds its clip to the orb root's position
 * child, hides the child, and returns a callback that shows it for the clip's span. Muted tracks
 * are bound by name alone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Gemini.Gacha.Animation
{
    /// <summary>
    /// Handles the C05 rank-up orb tracks. Only the gold-to-rainbow rank-up is ever drawn
    /// (GachaRankupProbability), so its track plays for a rank-up result and the others stay muted.
    /// </summary>
    public class GachaC05RankupStream : GachaControlStreamBase
    {
        /// <summary>
        /// Set through SetC05TamaRoot; it is read only for the playing SSR-to-UR track.
        /// </summary>
        private GameObject _c05TamaRoot;

        private static readonly Dictionary<string, string> RankupTable = new Dictionary<string, string>
        {
            { GachaTimelineConfig.StreamNameC05RankupR_Sr, GachaTimelineConfig.C05RankupR_SrDisplayName },
            { GachaTimelineConfig.StreamNameC05RankupSr_Ssr1, GachaTimelineConfig.C05RankupSr_SsrDisplayName },
            { GachaTimelineConfig.StreamNameC05RankupSr_Ssr2, GachaTimelineConfig.C05RankupSr_SsrDisplayName },
            { GachaTimelineConfig.StreamNameC05RankupSsr_Ur, GachaTimelineConfig.C05RankupSsr_UrDisplayName },
        };

        public GachaC05RankupStream() : base() { }

        public GachaC05RankupStream(PlayableDirector timeline, GachaAnimationSwitchState gachaAnimationState, GachaAnimationSetting gachaAnimationSetting)
            : base(timeline, gachaAnimationState, gachaAnimationSetting)
        {
        }

        /// <summary>
        /// Returns this so the call can be chained after the constructor.
        /// </summary>
        public GachaC05RankupStream SetC05TamaRoot(GameObject c05TamaRoot)
        {
            _c05TamaRoot = c05TamaRoot;
            return this;
        }

        /// <summary>
        /// For example, Gold or Rainbow gives false, so all four tracks stay muted; only the two
        /// rainbow states count as a rank-up.
        /// </summary>
        private bool IsRankup => _gachaAnimationState == GachaAnimationSwitchState.SecretRainbow
            || _gachaAnimationState == GachaAnimationSwitchState.RainbowRainbow;

        protected override Action<float> OnEditControlTrack(PlayableBinding track)
        {
            string displayName;
            // A stream outside the table is left without mute, binding or callback.
            if (!RankupTable.TryGetValue(_streamName, out displayName))
            {
                return null;
            }
            // Both conditions are needed: even in a rank-up state, the R-to-SR and both SR-to-SSR
            // tracks stay muted.
            var plays = IsRankup && _streamName == GachaTimelineConfig.StreamNameC05RankupSsr_Ur;
            var editTrack = _editControl.TargetTrack(track, _streamName).SetMute(!plays);
            if (!plays)
            {
                // A muted track keeps its clip bound by name, with no object and no callback.
                editTrack.SetReferenceValue(_controlTrack, displayName);
                return null;
            }
            // SetC05TamaRoot must be called first; the orb turns at its position child.
            var tamaPos = _c05TamaRoot.transform.Find(GachaTimelineConfig.C05TamaRootPosSearchName).gameObject;
            // Hidden first, so the orb appears only while the callback finds the time within the
            // clip.
            tamaPos.SetActive(false);
            var clip = editTrack.SetReferenceValue(_controlTrack, displayName, tamaPos);
            // With no matching clip, the orb stays hidden and no callback is returned.
            if (clip == null)
            {
                return null;
            }
            var start = (float)clip.start;
            var end = (float)clip.end;
            return time => OnActivateClipTime(time, start, end, tamaPos);
        }
    }
}

/*
 * Jumps the gacha timeline past its rank-up section. SkipRankupAnim is given the current time. If
 * the animation state is in the given list, and once the time is within 0.01 of the clip's end, it
 * moves the director to GachaTimelineConfig.RankupSkipTime and returns true. This happens only
 * once, and an earlier OnSkip call stops it entirely.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Gemini.Gacha.Animation
{
    public class GachaSkipRankupAnim
    {
        private PlayableDirector _timeline;
        private GachaAnimationSwitchState _gachaAnimationState;
        private bool _isClickedSkip;
        private bool _isSkiped;

        public GachaSkipRankupAnim(PlayableDirector timeline, GachaAnimationSwitchState gachaAnimationState)
        {
            this._timeline = timeline;
            this._gachaAnimationState = gachaAnimationState;
        }

        public void OnSkip()
        {
            this._isClickedSkip = true;
        }

        public bool SkipRankupAnim(float time, TimelineClip clip, List<GachaAnimationSwitchState> animList)
        {
            if (!animList.Contains(this._gachaAnimationState) || this._isSkiped || this._isClickedSkip)
            {
                return false;
            }

            if (clip.end - 0.01 <= time)
            {
                this._isSkiped = true;
                this._timeline.time = GachaTimelineConfig.RankupSkipTime;
                return true;
            }
            return false;
        }
    }
}

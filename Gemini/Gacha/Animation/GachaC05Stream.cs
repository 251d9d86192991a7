using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Gemini.Gacha.Animation
{
    /// <summary>
    /// Handles the C05 cut-in tracks (black screen, effect, character, water glow). The cut-in
    /// plays only when the best prize is of gold rarity or above; below that its tracks are muted.
    /// </summary>
    public class GachaC05Stream : GachaControlStreamBase
    {
        private GameObject _c05CutinRoot;

        public GachaC05Stream() : base() { }

        public GachaC05Stream(PlayableDirector timeline, GachaAnimationSwitchState gachaAnimationState, GachaAnimationSetting gachaAnimationSetting)
            : base(timeline, gachaAnimationState, gachaAnimationSetting)
        {
        }

        public GachaC05Stream SetC05CutinRoot(GameObject c05CutinRoot)
        {
            _c05CutinRoot = c05CutinRoot;
            return this;
        }

        private bool IsCutin => _gachaAnimationState >= GachaAnimationSwitchState.Gold;

        protected override Action<float> OnEditControlTrack(PlayableBinding track)
        {
            switch (_streamName)
            {
                case GachaTimelineConfig.StreamNameC05CutinBlack:
                    return Bind(track, GachaTimelineConfig.C05CutinBlackDisplayName, null);
                case GachaTimelineConfig.StreamNameC05CutinPos:
                    return Bind(track, GachaTimelineConfig.C05CutinPosDisplayName, GachaTimelineConfig.C05CutinPosSearchName);
                case GachaTimelineConfig.StreamNameC05CutinChara:
                    return Bind(track, GachaTimelineConfig.C05CutinCharaDisplayName, null);
                case GachaTimelineConfig.StreamNameC05SuimenGrow:
                    return Bind(track, GachaTimelineConfig.C05SuimenGrowDisplayName, null);
            }
            return null;
        }

        /// <summary>
        /// Mutes the track unless the cut-in plays, and binds its clip; a clip with a search name
        /// drives that child of the cut-in root, shown for the clip's span.
        /// </summary>
        private Action<float> Bind(PlayableBinding track, string displayName, string searchName)
        {
            var editTrack = _editControl.TargetTrack(track, _streamName).SetMute(!IsCutin);
            if (searchName == null || !IsCutin)
            {
                editTrack.SetReferenceValue(_controlTrack, displayName);
                return null;
            }
            var target = _c05CutinRoot.transform.Find(searchName).gameObject;
            target.SetActive(false);
            var clip = editTrack.SetReferenceValue(_controlTrack, displayName, target);
            if (clip == null)
            {
                return null;
            }
            var start = (float)clip.start;
            var end = (float)clip.end;
            return time => OnActivateClipTime(time, start, end, target);
        }
    }
}

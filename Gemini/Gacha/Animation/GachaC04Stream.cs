using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Gemini.Gacha.Animation
{
    /// <summary>
    /// Handles the C04 tracks, where the orb rises from the water: the splash and the ground spot
    /// are bound to their clips, and the orb's position object is shown for its clip's span.
    /// </summary>
    public class GachaC04Stream : GachaControlStreamBase
    {
        private GameObject _c04TamaRoot;

        public GachaC04Stream() : base() { }

        public GachaC04Stream(PlayableDirector timeline, GachaAnimationSwitchState gachaAnimationState, GachaAnimationSetting gachaAnimationSetting)
            : base(timeline, gachaAnimationState, gachaAnimationSetting)
        {
        }

        public GachaC04Stream SetC04TamaRoot(GameObject c04TamaRoot)
        {
            _c04TamaRoot = c04TamaRoot;
            return this;
        }

        protected override Action<float> OnEditControlTrack(PlayableBinding track)
        {
            switch (_streamName)
            {
                case GachaTimelineConfig.StreamNameC04Splash:
                    _editControl.TargetTrack(track, _streamName).SetReferenceValue(_controlTrack, GachaTimelineConfig.C04SplashDisplayName);
                    return null;
                case GachaTimelineConfig.StreamNameC04Groundspot:
                    _editControl.TargetTrack(track, _streamName).SetReferenceValue(_controlTrack, GachaTimelineConfig.C04GroundspotDisplayName);
                    return null;
                case GachaTimelineConfig.StreamNameC04TamaPos:
                    return InvokeStreamNameC04TamaPos(track);
            }
            return null;
        }

        /// <summary>SetC04TamaRoot must be called first; the orb's position object is its child.</summary>
        private Action<float> InvokeStreamNameC04TamaPos(PlayableBinding track)
        {
            var tamaPos = _c04TamaRoot.transform.Find(GachaTimelineConfig.C04TamaRootSearchChildName).gameObject;
            tamaPos.SetActive(false);
            var clip = _editControl.TargetTrack(track, _streamName).SetReferenceValue(_controlTrack, GachaTimelineConfig.C04TamaPosDisplayName, tamaPos);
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

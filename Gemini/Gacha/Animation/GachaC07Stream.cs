/*
 * Mutes or enables each C07 light track by comparing the animation state with that track's
 * threshold in LightTable. A track name not in the table is left alone. A muted track is given
 * only its display name. A track that shines gets its light object bound and returns a callback,
 * which passes the time and the clip's bounds to OnActivateClipTime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Gemini.Gacha.Animation
{
    /// <summary>
    /// Handles the C07 light tracks: the first light always shines, the second from silver and
    /// the third from gold rarity of the best prize; the others are muted.
    /// </summary>
    public class GachaC07Stream : GachaControlStreamBase
    {
        private GameObject _c07LightRoot;

        /// <summary>Each light track's object and the lowest animation state it shines in.</summary>
        private static readonly Dictionary<string, KeyValuePair<string, GachaAnimationSwitchState>> LightTable =
            new Dictionary<string, KeyValuePair<string, GachaAnimationSwitchState>>
            {
                { GachaTimelineConfig.StreamNameC07_1, new KeyValuePair<string, GachaAnimationSwitchState>(GachaTimelineConfig.C07_1LightSearchName, GachaAnimationSwitchState.AllC) },
                { GachaTimelineConfig.StreamNameC07_2, new KeyValuePair<string, GachaAnimationSwitchState>(GachaTimelineConfig.C07_2LightSearchName, GachaAnimationSwitchState.Silver) },
                { GachaTimelineConfig.StreamNameC07_3, new KeyValuePair<string, GachaAnimationSwitchState>(GachaTimelineConfig.C07_3LightSearchName, GachaAnimationSwitchState.Gold) },
            };

        public GachaC07Stream() : base() { }

        public GachaC07Stream(PlayableDirector timeline, GachaAnimationSwitchState gachaAnimationState, GachaAnimationSetting gachaAnimationSetting)
            : base(timeline, gachaAnimationState, gachaAnimationSetting)
        {
        }

        public GachaC07Stream SetC07LightRoot(GameObject c07LightRoot)
        {
            _c07LightRoot = c07LightRoot;
            return this;
        }

        protected override Action<float> OnEditControlTrack(PlayableBinding track)
        {
            KeyValuePair<string, GachaAnimationSwitchState> light;
            if (!LightTable.TryGetValue(_streamName, out light))
            {
                return null;
            }
            // This relies on enum order: with state Silver, lights 1 and 2 shine and light 3 is
            // muted.
            var shines = _gachaAnimationState >= light.Value;
            var editTrack = _editControl.TargetTrack(track, _streamName).SetMute(!shines);
            if (!shines)
            {
                // A muted track still gets its display name, but no object is bound and no
                // callback is returned.
                editTrack.SetReferenceValue(_controlTrack, GachaTimelineConfig.C07DisplayName);
                return null;
            }
            // SetC07LightRoot must be called first; each light is its direct child.
            var lightObj = _c07LightRoot.transform.Find(light.Key).gameObject;
            // The light is hidden here, and from then on its visibility is left to
            // OnActivateClipTime.
            lightObj.SetActive(false);
            var clip = editTrack.SetReferenceValue(_controlTrack, GachaTimelineConfig.C07DisplayName, lightObj);
            // Without a clip there is no time window, so the light stays hidden and no callback is
            // returned.
            if (clip == null)
            {
                return null;
            }
            // The bounds are copied once as floats, so the callback compares the time it is given
            // against them without reading the clip again.
            var start = (float)clip.start;
            var end = (float)clip.end;
            return time => OnActivateClipTime(time, start, end, lightObj);
        }
    }
}

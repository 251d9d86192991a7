/*
 * Binds the C03 light clip when the stream is gacha_c03_light_atsumaru and returns null for every
 * stream, so C03 adds no per-frame action. It lacks IClickedInvoke, so EditGachaTimeline leaves it
 * out of the skip list.
 */
namespace Gemini.Gacha.Animation
{
    using System;
    using UnityEngine;
    using UnityEngine.Playables;
    using UnityEngine.Timeline;

    /// <summary>
    /// Handles the C03 light track by binding its reference. It has no per-frame work.
    /// </summary>
    public class GachaC03Stream : GachaControlStreamBase
    {
        public GachaC03Stream()
        {
        }

        /// <summary>
        /// EditGachaTimeline calls this with the same director, drawn state and settings it gives
        /// every other stream.
        /// </summary>
        public GachaC03Stream(
            PlayableDirector timeline,
            GachaAnimationSwitchState gachaAnimationState,
            GachaAnimationSetting gachaAnimationSetting) : base(timeline, gachaAnimationState, gachaAnimationSetting
        )
        {
        }

        protected override Action<float> OnEditControlTrack(PlayableBinding track)
        {
            // Any stream name other than the one case returns null, which SetActivateAction
            // ignores.
            switch (_streamName)
            {
                case "gacha_c03_light_atsumaru":
                    return InvokeStreamNameC03LightAtsumaru(track);
            }

            return null;
        }

        private Action<float> InvokeStreamNameC03LightAtsumaru(PlayableBinding track)
        {
            // Binds the clip named gacha_c03_light, which is not the stream name.
            _editControl
                .TargetTrack(track, _streamName)
                .SetReferenceValue(_controlTrack, "gacha_c03_light");

            return null;
        }
        
        /// <summary>
        /// Not reached from the switch above, so this mute and binding are never applied.
        /// </summary>
        private Action<float> InvokeStreamNameC03Black(PlayableBinding track)
        {
            //ランクアップのみ表示
            _editControl
                .TargetTrack(track, _streamName)
                .SetMute(_gachaAnimationState == GachaAnimationSwitchState.Rainbow ||
                         _gachaAnimationState == GachaAnimationSwitchState.RainbowRainbow);
            // Binds the black clip whether or not the mute above applied.
            _editControl.SetReferenceValue(_controlTrack, "gacha_c03_black_1");
            return null;
        }
    }
}

/*
 * Handles the cut-02 control tracks. Chosen by stream name, it mutes the gacha_02 track. For
 * gacha_suimen_glow it binds the glow reference, schedules sound se_571 at the clip start, and
 * returns a per-frame action that plays that sound and toggles the C02 root within the clip
 * window. Skip forwards to the sound stream.
 */
using System;

namespace Gemini.Gacha.Animation
{
    using UnityEngine;
    using UnityEngine.Playables;
    using UnityEngine.Timeline;

    public class GachaC02Stream : GachaControlStreamBase,IClickedInvoke
    {
        private GameObject _c02GachaRoot;
        public GachaC02Stream()
        {
        }
        
        public GachaC02Stream(
            PlayableDirector timeline,
            GachaAnimationSwitchState gachaAnimationState,
            GachaAnimationSetting gachaAnimationSetting) : base(timeline, gachaAnimationState, gachaAnimationSetting
        )
        {
        }

        /// <summary>
        /// Must be called before EditControlTrack, since the glow action uses this root.
        /// </summary>
        public GachaC02Stream C02GachaRoot(GameObject root)
        {
            _c02GachaRoot = root;
            return this;
        }
        /// <summary>
        /// Created on first use and reused afterward.
        /// </summary>
        private GachaSeStream _gachaSeStream;
        public void Skip()
        {
            // Does nothing when no glow track has been handled.
            _gachaSeStream?.Skip();
        }

        protected override Action<float> OnEditControlTrack(PlayableBinding track)
        {
            switch (_streamName)
            {
                case "gacha_02":
                    return InvokeStreamNameC02(track);
                case "gacha_suimen_glow":
                    return InvokeStreamNameC02SuimenGlow(track);
            }

            // Null for other stream names; the caller ignores null actions.
            return null;
        }

        private Action<float> InvokeStreamNameC02(PlayableBinding track)
        {
            // The gacha_02 track is muted and gets no per-frame action.
            _editControl
                .TargetTrack(track, _streamName)
                .SetMute(true);
            
            return null;
        }

        private Action<float> InvokeStreamNameC02SuimenGlow(PlayableBinding track)
        {
            var gachaC02Pos = _c02GachaRoot.transform.Find("gacha_c02_pos");
            
            var clip=_editControl
                .TargetTrack(track, _streamName)
                .SetReferenceValue(_controlTrack, "gacha_suimen_glow");
            
            
            // Clip times are converted to floats once, when the action is built.
            float start = (float)clip.start;
            float end = (float)clip.end;
            if(_gachaSeStream==null) _gachaSeStream = new GachaSeStream();
            var playSe=_gachaSeStream.EditSeClip("se_571", start);

            // Both the sound action and the toggle receive the same frame time.
            return time =>
            {
                playSe?.Invoke(time);
                
                OnActivateClipTime(time, start, end, _c02GachaRoot);
            };
        }
    }
}

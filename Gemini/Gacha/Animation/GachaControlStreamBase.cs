/*
 * Base for gacha streams that edit Timeline Control Tracks. EditControlTrack records the track's
 * stream name and ControlTrack, then hands the track to the subclass hook. The action the hook
 * returns, or null, is the per-frame handler. OnActivateClipTime is the shared helper those
 * handlers use to show an object during a clip and hide it at the clip end.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Gemini.Gacha.Animation
{
    /// <summary>
    /// ガチャタイムラインストリーム定義のControlTrack用基底クラス
    /// </summary>
    public class GachaControlStreamBase : GachaStreamBase
    {
        protected EditTimelineControlTrack _editControl;
        /// <summary>ストリーム編集させるControlTrack</summary>
        protected ControlTrack _controlTrack;
        protected GachaAnimationSwitchState _gachaAnimationState;
        protected GachaAnimationSetting _gachaAnimationSetting;
        
        public GachaControlStreamBase() : base() { }
        
        public GachaControlStreamBase(PlayableDirector timeline,
            GachaAnimationSwitchState gachaAnimationState, 
            GachaAnimationSetting gachaAnimationSetting) : base(timeline)
        {
            _gachaAnimationState = gachaAnimationState;
            _gachaAnimationSetting = gachaAnimationSetting;
            _editControl = new EditTimelineControlTrack(timeline);
        }

        /// <summary>
        /// _streamName and _controlTrack are overwritten on each call, so a stream object handles
        /// one track at a time. _controlTrack is null when the source object is not a ControlTrack.
        /// </summary>
        public Action<float> EditControlTrack(PlayableBinding track)
        {
            _streamName = track.streamName;
            _controlTrack = track.sourceObject as ControlTrack;
            return OnEditControlTrack(track);
        }
        
        protected virtual Action<float> OnEditControlTrack(PlayableBinding track)
        {
            return null;
        }
        
        /// <summary>
        /// Sets only these three fields; _editControl is created only by the parameterized
        /// constructor.
        /// </summary>
        public GachaControlStreamBase SetBaseProperties(PlayableDirector timeline, GachaAnimationSwitchState gachaAnimationState, GachaAnimationSetting gachaAnimationSetting)
        {
            _mainTimeline = timeline;
            _gachaAnimationState = gachaAnimationState;
            _gachaAnimationSetting = gachaAnimationSetting;
            return this;
        }
        
        /// <summary>
        /// タイムライン演出の現在の再生秒数に応じた制御
        /// </summary>
        /// <param name="timelineTime">再生中のタイムライン時間</param>
        /// <param name="start">クリップのStart時間</param>
        /// <param name="end">クリップのEnd時間</param>
        /// <param name="activateObj">表示/非表示のオブジェクト</param>
        /// <returns>処理が行われたか</returns>
        protected bool OnActivateClipTime(float timelineTime, float start, float end, GameObject activateObj)
        {
            // Once the Timeline's graph is no longer valid, the method does nothing and returns
            // false.
            if (!_mainTimeline.playableGraph.IsValid())
            {
                return false;
            }
            
            //処理済みか？
            bool isOnActive = false;
            
            // Example with start 2 and end 5: at time 3 an inactive object is shown and true is
            // returned; at 4 nothing changes; at 5 or later it is hidden and false is returned. A
            // call landing exactly on end for an inactive object shows and hides it in the same
            // call.
            if (start <= timelineTime && timelineTime <= end && !activateObj.activeSelf)
            {
                activateObj.SetActive(true);
                isOnActive = true;
            }

            if (end <= timelineTime && activateObj.activeSelf)
            {
                activateObj.SetActive(false);
                isOnActive = false;
            }

            return isOnActive;
        }
    }
}

/*
 * Binds the C09 still-image and white cut-in Control Track streams of a gacha Timeline to objects
 * under the C09 main root. The result-background stream toggles the main root by timeline time and
 * hides the skip button when the root appears. The cut-in background and the four white cut-in
 * streams are only rebound at edit time and return no per-frame action. SetC09BgParam must supply
 * the roots before tracks are edited, since the edit methods dereference _c09MainRoot directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Gemini.Gacha.Animation
{
    /// <summary>
    /// ガチャC09静止画タイムラインストリーム定義
    /// </summary>
    public class GachaC09BgStream : GachaControlStreamBase
    {

        /// <summary>
        /// Invoked when the result background switches on. It is kept from the first SetC09BgParam
        /// call that passes a non-null value.
        /// </summary>
        private Action _hideSkipButton;
        
        /// <summary>C09演出のオブジェクトルート</summary>
        private GameObject _c09MainRoot;
        private GameObject _c09CutinBgRoot;
        
        /// <summary>編集進行中のStream名と追加Animation名のテーブル値</summary>
        /// <remarks>C09は4つある</remarks>
        private Dictionary<string, List<string>> _streamTable;


        
        public GachaC09BgStream() : base() { }
        
        //編集開始時に各親Timelineに子ストリームを派生させる
        public GachaC09BgStream(PlayableDirector timeline, GachaAnimationSwitchState gachaAnimationState, GachaAnimationSetting gachaAnimationSetting) : 
            base(timeline, gachaAnimationState, gachaAnimationSetting)
        {
            if (_streamName == null)
            {
                // Each entry maps a white cut-in stream to {display name, search name}. Streams
                // (1) and (3) bind c09_result_pos, and (2) and (4) bind c09_cutin_bg_pos, all
                // under the same display name.
                _streamTable = new Dictionary<string, List<string>>()
                {
                    {"gacha_c09_cutin_white (1)", new List<string>{"gacha_c09_cutin_white","c09_result_pos"}},
                    {"gacha_c09_cutin_white (2)", new List<string>{"gacha_c09_cutin_white","c09_cutin_bg_pos"}},
                    {"gacha_c09_cutin_white (3)", new List<string>{"gacha_c09_cutin_white","c09_result_pos"}},
                    {"gacha_c09_cutin_white (4)", new List<string>{"gacha_c09_cutin_white","c09_cutin_bg_pos"}}
                    
                };
            }
        }

        /// <summary>
        /// Each field is filled only while it is still null, so the first non-null value wins and
        /// later calls cannot replace it. Returns this for chaining.
        /// </summary>
        public GachaC09BgStream SetC09BgParam(GameObject c09MainRoot, GameObject c09CutinBgRoot, Action hideSkipButton)
        {
            if (_c09MainRoot == null)
            {
                _c09MainRoot = c09MainRoot;
            }

            if (_c09CutinBgRoot == null)
            {
                _c09CutinBgRoot = c09CutinBgRoot;
            }

            if (_hideSkipButton == null)
            {
                _hideSkipButton = hideSkipButton;
            }
            
            return this;
        }
        
        /// <summary>
        /// Controlトラックの編集処理を定義
        /// </summary>
        /// <param name="track"></param>
        /// <returns>編集処理デリゲート</returns>
        protected override Action<float> OnEditControlTrack(PlayableBinding track)
        {
            // Each listed stream is edited by its own method; every other track returns null.
            switch (_streamName)
            {
                case "gacha_c09_result_bg":
                    return InvokeStreamNameC09ResultBg(track);
                case "gacha_c09_cutin_bg":
                    return InvokeStreamNameC09CutinBg(track);
                case "gacha_c09_cutin_white (1)":
                case "gacha_c09_cutin_white (2)":
                case "gacha_c09_cutin_white (3)":
                case "gacha_c09_cutin_white (4)":
                    return InvokeWhiteCutinNumbers(track);
                default:
                    return null;
            }
        }

        private Action<float> InvokeStreamNameC09ResultBg(PlayableBinding track)
        {
            // The clip is bound to no object and its prefab is cleared, so the Timeline spawns
            // nothing; the returned action toggles _c09MainRoot instead. The clip asset must be a
            // ControlPlayableAsset, otherwise controlPlayableAsset is null.
            var clip = _editControl.TargetTrack(track, _streamName).SetReferenceValue(_controlTrack, "gacha_c09", null);
            var controlPlayableAsset = clip.asset as UnityEngine.Timeline.ControlPlayableAsset;
            controlPlayableAsset.prefabGameObject = null;
            // The root is hidden at edit time, so the first call of the returned action inside the
            // clip range is the one that shows it.
            _c09MainRoot.SetActive(false);
            
            var start = (float)clip.start;
            var end = (float)clip.end;
            // OnActivateClipTime returns true only on the call that switches the root on, so the
            // skip button is hidden once per appearance rather than on every frame.
            return (float timer) =>
            {
                if (OnActivateClipTime(timer, start, end, _c09MainRoot))
                {
                    _hideSkipButton?.Invoke();
                }
            };
        }
        
        private Action<float> InvokeStreamNameC09CutinBg(PlayableBinding track)
        {
            // Only renames and rebinds the clip, with no object. Returning null gives this track
            // no per-frame action.
            _editControl.TargetTrack(track, _streamName).SetReferenceValue(_controlTrack, "gacha_c09_cutin_bg", null);

            return null;
        }
        
        /// <summary>
        /// ガチャC09の白カットインのストリームを個別に検索して名前、オブジェクトを編集、追加処理を定義し返却する
        /// </summary>
        /// <param name="track"></param>
        /// <returns>編集処理デリゲート返却</returns>
        private Action<float> InvokeWhiteCutinNumbers(PlayableBinding track)
        {
            // The names routed here by the switch are the four table keys; any other name yields
            // null.
            if (_streamTable.ContainsKey(_streamName))
            {
                var c09CutinTableValue = _streamTable[_streamName];
                string cutinDisplayName = c09CutinTableValue[0];
                string cutinSearchName = c09CutinTableValue[1];
                return CreateStreamC09Bg(track, cutinDisplayName, cutinSearchName);
            }
            
            return null;
        }
        
        /// <summary>
        /// C09タイムラインストリームを個別に検索して名前、オブジェクトを編集処理定義し返却する
        /// </summary>
        /// <param name="track"></param>
        /// <param name="displayName">タイムライン上で表示される名前</param>
        /// <param name="searchName">Callback編集時に検索する名前</param>
        /// <returns>編集処理デリゲート返却</returns>
        private Action<float> CreateStreamC09Bg(PlayableBinding track, string displayName, string searchName)
        {
            // _c09MainRoot must already be set. The search name is looked up under that root.
            var root = _c09MainRoot.transform;
            var c09CutinWhiteObj = root.Find(searchName)?.gameObject;
            // The found child's game object, or null if the child is absent, is passed as the
            // clip's reference value.
            _editControl.TargetTrack(track, _streamName).SetReferenceValue(_controlTrack, displayName, c09CutinWhiteObj);
            
            // The edit-time binding alone drives this stream, so no per-frame action is returned.
            return null;
        }
    }
}

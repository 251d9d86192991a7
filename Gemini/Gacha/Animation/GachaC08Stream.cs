/*
 * Builds per-frame callbacks for the C08 Control Track streams of a gacha Timeline. Each stream
 * name picks a clip display name and a child of the C08 particle root. The clip is bound to that
 * child, and the returned action switches the child on and off by timeline time.
 * SetC08ParticleRoot must be called before tracks are edited, because every created stream looks
 * its object up under that root. The plain "Control Track" stream also schedules a sound effect,
 * which Skip blocks together with any later sound from the same stream object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Gemini.Gacha.Animation
{
    /// <summary>
    /// ガチャC08のタイムラインストリーム定義
    /// </summary>
    public class GachaC08Stream : GachaControlStreamBase, IClickedInvoke
    {
        /// <summary>C08演出のオブジェクトルート</summary>
        private GameObject _c08ParticleRoot;
        /// <summary>編集進行中のStream名と追加Animation名のテーブル値</summary>
        private Dictionary<string, List<string>> _streamTable;
        /// <summary>終了時間をクリップのEnd時間のままにするパーティクルの検索名リスト</summary>
        private List<string> _filterParticleNames;
        
        private GachaSeStream _seStream;
        
        public GachaC08Stream() : base() { }
        
        //編集開始時に各親Timelineに子ストリームを派生させる
        public GachaC08Stream(PlayableDirector timeline, GachaAnimationSwitchState gachaAnimationState, GachaAnimationSetting gachaAnimationSetting) : 
            base(timeline, gachaAnimationState, gachaAnimationSetting)
        {
            if (_streamTable == null)
            {
                // Maps a stream name to {display name, search name}. Only the streams listed here,
                // plus "Control Track", produce a callback; any other name ends with null.
                _streamTable = new Dictionary<string, List<string>>()
                {
                    {"gacha_c08 (1)", new List<string>{"c08_light_side_1","c08_light_top"}},    //白から白
                    {"gacha_c08 (2)", new List<string>{"c08_light_side_1","c08_star"}},         //白から白に押された時の星　Clipで星を殺してる
                    {"gacha_c08 (3)", new List<string>{"c08_light_side_2","c08_light_side_1"}}, //白から光
                    {"gacha_c08 (4)", new List<string>{"c08_light_side_2","c08_light_aura"}},   //白から光に押された時のオーラ
                    {"gacha_c08 (5)", new List<string>{"c08_light_side_3","c08_light_side_2"}}, //光から光
                    {"gacha_c08 (6)", new List<string>{"c08_light_3","c08_light_whitout_1"}},   //光から全部白
                    {"gacha_c08 (7)", new List<string>{"c08_whiteout_2","c08_light_whitout_2"}},//全部白からゲームシーン
                    {"gacha_c08 (8)", new List<string>{"c08_light_side_4","c08_light_side_3"}}  //光から光に押された時のオーラ
                };
                
            }

            if (_filterParticleNames == null)
            {
                _filterParticleNames = new List<string>()
                {
                    "c08_light_whitout_1","c08_light_whitout_2"
                };
            }
            
            if (_seStream == null)
            {
                // One sound stream per C08 stream object, so Skip on this object blocks every
                // sound scheduled through it.
                _seStream = new GachaSeStream();
            }
        }

        /// <summary>
        /// Returns this so the call can be chained after the constructor. It must run before
        /// EditControlTrack, because CreateStreamC08 dereferences the root.
        /// </summary>
        public GachaC08Stream SetC08ParticleRoot(GameObject c08ParticleRoot)
        {
            _c08ParticleRoot = c08ParticleRoot;
            return this;
        }
        
        /// <summary>
        /// Controlトラックの編集処理を定義
        /// </summary>
        /// <param name="track"></param>
        /// <returns>編集処理デリゲート</returns>
        protected override Action<float> OnEditControlTrack(PlayableBinding track)
        {
            // EditControlTrack sets _streamName just before this call. The track named "Control
            // Track" gets the light-start clip, and every other name goes through the table.
            switch (_streamName)
            {
                case "Control Track":
                    return InvokeStreamNameC08LightStart(track);
                default:
                    return InvokeStreamNameC08Numbers(track);
            }
        }

        private Action<float> InvokeStreamNameC08LightStart(PlayableBinding track)
        {
            return CreateStreamC08(track, "ControlPlayableAsset", "c08_light_start");
        }

        private Action<float> InvokeStreamNameC08Numbers(PlayableBinding track)
        {
            // A stream name that is not in the table yields null, so the caller gets no per-frame
            // action for that track.
            if (_streamTable.ContainsKey(_streamName))
            {
                var c08TableValue = _streamTable[_streamName];
                string c08DisplayName = c08TableValue[0];
                string c08SearchName = c08TableValue[1];
                return CreateStreamC08(track, c08DisplayName, c08SearchName);
            }
            
            return null;
        }
        
        /// <summary>
        /// C08演出タイムラインのストリームを個別に検索して名前、オブジェクトを編集、追加処理を定義し返却する
        /// </summary>
        /// <param name="displayName">タイムライン上で表示される名前</param>
        /// <param name="searchName">Callback編集時に検索する名前</param>
        /// <returns>編集処理デリゲート返却</returns>
        private Action<float> CreateStreamC08(PlayableBinding track, string displayName, string searchName)
        {
            // Transform.Find returns null when no child has that name, so a missing child throws
            // on the next line. The object is switched off so that only OnActivateClipTime shows
            // it.
            var root = _c08ParticleRoot.transform;
            var c08Obj = root.Find(searchName).gameObject;
            c08Obj.SetActive(false);
            
            var editTrack = _editControl.TargetTrack(track, _streamName);
            
            // SetReferenceValue returns the clip it edited. The clip's start and end are copied as
            // floats and captured by the returned action.
            var clip = editTrack.SetReferenceValue(_controlTrack, displayName, c08Obj);
            var start = (float)clip.start;
            var end = (float)clip.end;
            // Example: "gacha_c08 (6)" searches "c08_light_whitout_1", which is in the filter
            // list, so its clip end is kept. "gacha_c08 (1)" searches "c08_light_top", so its
            // object stays on until 21.6333 seconds.
            if (!_filterParticleNames.Contains(searchName))
            {
                end = 21.6333f;
            }
            
            Action<float> playSe = null;
            // Only the light-start stream plays a sound: se_583 fires 1.7 s before the clip
            // starts, so a clip starting at 3.0 s plays it at 1.3 s of timeline time. For other
            // streams playSe stays null.
            if ("Control Track" == _streamName)
            {
                float seStartTime = start - 1.7f;
                playSe = _seStream.EditSeClip("se_583", seStartTime);
            }
            
            // The action receives the current timeline time. It first lets the sound check its
            // start time, then toggles the C08 object for the clip range.
            return (float timer) =>
            {
                playSe?.Invoke(timer);
                //スター等のエフェクト生成削除
                OnActivateClipTime(timer, start, end, c08Obj);
            };
        }

        /// <summary>
        /// Sets the sound stream's skip flag and stops sound effects, so no later call of the
        /// returned actions plays se_583.
        /// </summary>
        public void Skip()
        {
            _seStream?.Skip();
        }
    }
}

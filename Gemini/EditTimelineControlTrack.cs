/*
 * Edits a control track of a Timeline played by one PlayableDirector. TargetTrack must be called
 * first to store a binding and a stream name. SetMute and SetReferenceValue then act only while
 * that binding's stream name matches the stored name. SetReferenceValue finds a clip by display
 * name and binds an object on the director under the key of the clip's source game object, so the
 * clip controls that object when it plays.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
namespace Gemini
{
    /// <summary>
    /// ControlTarckを編集できます
    /// </summary>
    public class EditTimelineControlTrack
    {
        private PlayableDirector _mainTimeline;
        /// <summary>
        /// Holds a default PlayableBinding until TargetTrack is called.
        /// </summary>
        private PlayableBinding _targetTrack;
        private string _streamName;

        private EditTimeline _editTimeline = new EditTimeline();

        public EditTimelineControlTrack(PlayableDirector timeline)
        {
            _mainTimeline = timeline;
        }
        /// <summary>
        /// 操作するトラックを指定します
        /// </summary>
        /// <param name="track">編集先のトラック タイムラインのPlayableBindingを取得</param>
        /// <param name="streamName">編集先のストリーム名</param>
        /// <returns>自分自身</returns>
        public EditTimelineControlTrack TargetTrack(PlayableBinding track, string streamName)
        {
            _targetTrack = track;
            _streamName = streamName;
            return this;
        }

        /// <summary>
        /// Trackをミュート(無効)にするか設定する
        /// </summary>
        /// <param name="isMute">ミュートへの変更</param>
        /// <returns>自分自身</returns>
        public EditTimelineControlTrack SetMute(bool isMute)
        {
            // Mutes through the binding's source object, cast to ControlTrack. When the stream
            // name does not match, nothing changes and the chain still continues.
            if (IsTargetTrack()) ((_targetTrack.sourceObject as ControlTrack) as TrackAsset).muted = isMute;

            return this;
        }

        /// <summary>
        /// 指定したControlTrackから指定したClip(ControlPlayableAsset)を取得し、 ControlPlayableAsset.sourceGameObject.exposedNameと sourceObjにRefernceValueをセットする
        /// </summary>
        /// <param name="controlTrack">基となるControlTrack </param>
        /// <param name="clipDisplayName">取得するClipの表示名</param>
        /// <returns>取得したClip、 見つからない場合はNull</returns>
        /// <param name="sourceObj">セットするRefrenceValue値</param>
        public TimelineClip SetReferenceValue(ControlTrack controlTrack, string clipDisplayName, Object sourceObj = null)
        {
            if (controlTrack == null) return null;
            // This check compares only the stored binding's stream name. The controlTrack argument
            // itself is not compared against the target.
            if (!IsTargetTrack()) return null;

            var clip = _editTimeline.GetClip(controlTrack, clipDisplayName);
            if (clip == null || clip.asset == null) return null;

            // The exposed name is the key the director uses to resolve this clip's source game
            // object. With the default null sourceObj, the key is set to null.
            PropertyName exposedName = (clip.asset as UnityEngine.Timeline.ControlPlayableAsset).sourceGameObject.exposedName;
            _mainTimeline.SetReferenceValue(exposedName, sourceObj);

            return clip;
        }
        /// <summary>
        /// ターゲットトラックと一緒かどうか
        /// </summary>
        /// <returns>判定結果</returns>
        public bool IsTargetTrack()
        {
            // Compares by name only, so any binding with the same stream name passes.
            return _targetTrack.streamName == _streamName;
        }
    }
}

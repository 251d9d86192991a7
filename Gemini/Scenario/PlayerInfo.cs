/*
 * Holds a character's Emote player and lip-sync audio source, both set in the inspector, plus
 * slide state that other code sets and reads. The three lip-sync methods fetch the
 * EmoteLipSynchControl from the LipSynch object on first use and cache it. They then point it at
 * another audio source, point it back at LipSynch, or switch lip sync on or off.
 */
using UnityEngine;

namespace Gemini.Scenario
{
    /// <summary>
    /// キャラクターオブジェクトに必要な情報保持用
    /// </summary>
    public class PlayerInfo : MonoBehaviour
    {
        /// <summary>
        /// Emote
        /// </summary>
        [SerializeField]
        private global::EmotePlayer emotePlayer;
        public global::EmotePlayer Emote
        {
            get => emotePlayer;
        }
        [SerializeField]
        private AudioSource lipSynch;
        public AudioSource LipSynch
        {
            get => lipSynch;
        }
        /// <summary>
        /// Filled lazily by whichever lip-sync method runs first and reused by the later calls.
        /// </summary>
        private global::EmoteLipSynchControl _emoteLipSyncControl;

        /// <summary>
        /// Emoteの初期ローカル座標
        /// </summary>
        /// <returns>スライド用</returns>
        public Vector3 UnitBaseLocalPosition
        {
            get;
            set;
        }
        /// <summary>
        /// スライド中かどうか
        /// </summary>
        public bool IsMoveAnim
        {
            get;
            set;
        }

        public void SetLipSyncAudioSource(AudioSource target)
        {
            if (this._emoteLipSyncControl == null)
            {
                this._emoteLipSyncControl = this.LipSynch.GetComponent<global::EmoteLipSynchControl>();
            }
            // Redirects lip sync to follow another source; SetDefaultLipSyncAudioSource points it
            // back at this object's own LipSynch.
            this._emoteLipSyncControl.targetAudio = target;
        }

        public void SetDefaultLipSyncAudioSource()
        {
            if (this._emoteLipSyncControl == null)
            {
                this._emoteLipSyncControl = this.LipSynch.GetComponent<global::EmoteLipSynchControl>();
            }
            this._emoteLipSyncControl.targetAudio = this.LipSynch;
        }

        /// <summary>
        /// リップシンクの有効無効の切り替え
        /// </summary>
        /// <param name="enable"></param>
        public void SetEnableLipSync(bool enable)
        {
            if (this._emoteLipSyncControl == null)
            {
                this._emoteLipSyncControl = this.LipSynch.GetComponent<global::EmoteLipSynchControl>();
            }
            // Toggles lip sync without changing which audio source it follows.
            this._emoteLipSyncControl.IsPlayingLipSync = enable;
        }
    }
}

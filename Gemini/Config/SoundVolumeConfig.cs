using UnityEngine;

namespace Gemini.Config
{
    /// <summary>
    /// サウンドにおいて設定するボリューム設定
    /// </summary>
    public static class SoundVolumeConfig
    {
        #region constant
        /// <summary>
        /// bgmのスライダー中央値の値
        /// </summary>
        private const float bgmSlideCenterValue = 0.5f;

        /// <summary>
        /// seのスライダー中央値の値
        /// </summary>
        private const float seSlideCenterValue = 0.5f;

        /// <summary>
        /// voiceのスライダー中央値の値
        /// </summary>
        private const float voiceSlideCenterValue = 0.35f;

        /// <summary>
        /// スライダーの中央値
        /// </summary>
        private const float slideCenter = 0.5f;
        #endregion

        /// <summary>
        /// Bool（ミュート設定）による音量の返却処理
        /// </summary>
        /// <param name="isMasterMute">MasterVolumeのミュート設定</param>
        /// <param name="isAudioMute">SettingもしくはOptionAppModalのミュート設定</param>
        /// <param name="volume">SettingもしくはOptionAppModalの音量設定</param>
        /// <returns>現在のミュート設定に対応した音量</returns>
        public static int SwitchBoolVolume(bool isMasterMute, bool isAudioMute, int volume)
        {
            // Either mute flag wins over the stored volume.
            if( isMasterMute || isAudioMute)
            {
                return 0;
            }
            return volume;
        }
        #region public SetMethod
        /// <summary>
        /// BGM音量を算出する
        /// </summary>
        /// <param name="val">スライダーの値</param>
        /// <returns>設定音量</returns>
        public static float CalcBgmVolume(float val)
        {
            return CalcVolume(bgmSlideCenterValue, val);
        }

        /// <summary>
        /// SE音量を算出する
        /// </summary>
        /// <param name="val">スライダーの値</param>
        /// <returns>設定音量</returns>
        public static float CalcSeVolume(float val)
        {
            return CalcVolume(seSlideCenterValue, val);
        }

        /// <summary>
        /// Voice音量を算出する
        /// </summary>
        /// <param name="val">スライダーの値</param>
        /// <returns>設定音量</returns>
        public static float CalcVoiceVolume(float val)
        {
            return CalcVolume(voiceSlideCenterValue, val);
        }
        #endregion

        #region private SetMethod
        /// <summary>
        /// 音量を算出する。　<br />
        /// スライダーが中央値以下の時 0 ~ 基準値 の間で算出。　<br />
        /// スライダーが中央値以上の時　基準値 ~ 1 の間で算出。　<br />
        /// </summary>
        /// <param name="baseValue">基準となる値</param>
        /// <param name="val">スライダーの現在値</param>
        /// <returns>音量</returns>
        private static float CalcVolume(float baseValue, float val)
        {
            // Below the centre this lerp reaches baseValue; above it, t goes past 1 and Mathf.Lerp
            // clamps it, so it stays at baseValue.
            var level1 = Mathf.Lerp( 0f, baseValue, val / slideCenter);
            // Below the centre t is negative and is clamped to 0, so this gives baseValue.
            var level2 = Mathf.Lerp( baseValue, 1f, (val - slideCenter) / slideCenter);
            // The two halves are blended by val itself. Example: with base 0.35 and val 0.25,
            // level1 = 0.175 and level2 = 0.35, so the result is about 0.219. At val 0.5 the
            // result equals the base; the curve runs from 0 at 0 to 1 at 1.
            return Mathf.Lerp(level1, level2, val);
        }
        #endregion
    }
}

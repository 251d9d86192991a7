/*
 * Creates time-triggered sound callbacks, each of which plays a sound effect or jingle once when
 * the given time is reached. All callbacks from one instance share a skip flag, so after Skip none
 * of them plays anything.
 */
using System;
using UnityEngine;

namespace Gemini.Gacha.Animation
{
    public class GachaSeStream
    {
        private bool _isSkip;
        
        public Action<float> EditSeClip(string seName, float startTime)
        {
            // isPlay is captured per callback, so each returned action plays at most once.
            bool isPlay = false;
            Action<float> playSe = null;
            playSe = (float timer) =>
            {
                if (_isSkip)
                {
                    return;
                }

                if (!isPlay && startTime <= timer)
                {
                    isPlay = true;
                    SingletonMonoBehaviour<Resource.Sound.AudioManager>.Instance.PlaySe(seName, 1.0f, false);
                    playSe = null;
                }
            };

            return playSe;
        }

        public Action<float> EditJingleClip(string jingleName, float startTime)
        {
            bool isPlay = false;
            Action<float> playJingle = null;
            // The jingle setting is created when the callback is built, not when it fires.
            BgmSetting jingleSetting = BgmSetting.CreateInstance(jingleName, true);
            playJingle = (float timer) =>
            {
                if (_isSkip)
                {
                    return;
                }

                if (!isPlay && startTime <= timer)
                {
                    isPlay = true;
                    jingleSetting.Play(true, false);
                    playJingle = null;
                }
            };
            
            return playJingle;
        }
        
        /// <summary>
        /// Stops sound effects and sets the flag for good; nothing in this class clears it.
        /// </summary>
        public void Skip()
        {
            SingletonMonoBehaviour<Resource.Sound.AudioManager>.Instance.StopSe();
            _isSkip = true;
        }
    }
}

/*
 * Drives the presentation around a shooting stage: loading the BGM and per-character voices, the
 * opening sequence, the win and loss screens, and the sound effects. Init runs first as a
 * coroutine and waits for StartTask, so the BGM clip and voice lists exist before the background
 * loads. StartScene then plays the BGM, a timed character animation, the start text and the start
 * voice of the controlled character. SetWin and SetFailer show their result object and call back
 * after a fixed delay. The voice methods read seven parallel lists built in StartTask, using the
 * player manager's current character index, while the effect methods read paths from the shooting
 * manager's config.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Service;
using Gemini.Resource.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    ///     シューティングの演出を制御する
    /// </summary>
    public class ShootingDirectingManager : MonoBehaviour
    {
        [SerializeField] public ShootingManager shootingManager;
        [SerializeField] private Animator charaAnimator;
        [SerializeField] private Animator textAnimator;
        [SerializeField] private Text startText;
        [SerializeField] private GameObject failerObject;
        [SerializeField] private GameObject winObject;

        [SerializeField] public BgmSetting bgmSetting;
        public AudioClip bgmClip;

        /// <summary>
        /// Each voice list holds one entry per character, in charaList order, so every list shares
        /// the same index range.
        /// </summary>
        private List<VoiceSetting> bombVoiceList = new List<VoiceSetting>();
        private List<VoiceSetting> damageVoiceList = new List<VoiceSetting>();

        private bool isScroll;

        private List<VoiceSetting> startVoiceList = new List<VoiceSetting>();
        private List<VoiceSetting> winVoiceList = new List<VoiceSetting>();
        private List<VoiceSetting> loseVoiceList = new List<VoiceSetting>();
        private List<VoiceSetting> changeVoiceList = new List<VoiceSetting>();
        private List<VoiceSetting> reservVoiceList = new List<VoiceSetting>();
        private float scrollTime;

        [SerializeField] public ShootingBackGroud backGround;

        private const int lunaticIdLine = 0; // ルナティックの識別

        /// <summary>
        /// Durations in seconds, passed to WaitForSeconds, so they run on scaled game time.
        /// </summary>
        private const float winDirectingTime = 3.0f;
        private const float lostDirectingTime = 5.0f;

        /// <summary>
        /// The BGM and voices must finish loading before the background starts, and the callback
        /// fires only after both are done.
        /// </summary>
        public IEnumerator Init(Action callback = null, string stageBgm = null)
        {
            var loadTask = StartTask(stageBgm); // BGM読み込み
            // WaitUntil checks the task once per frame, which lets the async load finish without
            // blocking the main thread.
            yield return new WaitUntil(() => loadTask.IsCompleted);
            // GetResult rethrows any exception from the load task, so a failed preload surfaces
            // here instead of being dropped silently.
            loadTask.GetAwaiter().GetResult();

            // The background starts loading only after the BGM and voices are ready, and Init
            // waits for it as a nested coroutine.
            yield return StartCoroutine(backGround.Init(shootingManager.backGroundPath));

            callback?.Invoke();

            // Ends the coroutine one frame after the callback has run.
            yield return null;
        }

        public IEnumerator StartScene(Action callback = null)
        {
            // The BGM plays only if StartTask produced a clip; otherwise the scene starts
            // silently.
            if (bgmClip != null && bgmSetting != null)
            {
                bgmSetting?.Play(true);
            }

            // The character animation runs for a fixed 3 seconds. Scrolling, the start text and
            // the start voice begin only after that.
            charaAnimator.SetBool("start", true);
            yield return new WaitForSeconds(3.0f);
            // Turning the animator off freezes the character in whatever pose it reached after
            // three seconds.
            charaAnimator.enabled = false;
            SetScrollMode(true);
            textAnimator.SetBool("start", true);

            if (!shootingManager.hideStageFlag)
            {
                // The displayed stage number comes from the service's total stage count, not from
                // the stage ID.
                startText.text = "STAGE" + ShootingService.Instance.GetTotalStageCount() + " START!";
            }
            else
            {
                // When hideStageFlag is set, fixed text replaces the computed stage count.
                startText.text = "STAGE999" + " START!";
            }

            backGround.SetScrollMode(true);
            shootingManager.directingManager.PlayVoiceStart();
            callback?.Invoke();
            yield return null;
        }

        /// <summary>
        /// Builds one voice per character in charaList, in the same order, so each list index
        /// matches nowControllCharaIndex. This must run after charaList is filled, or the Play
        /// methods will index out of range.
        /// </summary>
        public async Task StartTask(string bgmPath = null)
        {
            // The path is written into the shared BgmSetting before Preload, so Preload loads the
            // new path.
            if (bgmPath != null)
            {
                // A null path keeps whatever bgmPath is already set on the inspector BgmSetting.
                bgmSetting.bgmPath = bgmPath;
            }

            bgmClip = await bgmSetting.Preload();
            
            // Calling this again appends another full set to each list. The first set stays at the
            // front, so existing indices still resolve to the voices created first.
            foreach (var charaInfo in shootingManager.playerManager.charaList)
            {
                bombVoiceList.Add(VoiceSetting.CreateInstance(charaInfo.unitId.ToString(),
                    shootingManager.config.VoiceTypeBomb));
                damageVoiceList.Add(VoiceSetting.CreateInstance(charaInfo.unitId.ToString(),
                    shootingManager.config.VoiceTypeDamage));
                startVoiceList.Add(VoiceSetting.CreateInstance(charaInfo.unitId.ToString(),
                    shootingManager.config.VoiceTypeStart));
                winVoiceList.Add(VoiceSetting.CreateInstance(charaInfo.unitId.ToString(),
                    shootingManager.config.VoiceTypeWin));
                loseVoiceList.Add(VoiceSetting.CreateInstance(charaInfo.unitId.ToString(),
                    shootingManager.config.VoiceTypeLose));
                changeVoiceList.Add(VoiceSetting.CreateInstance(charaInfo.unitId.ToString(),
                    shootingManager.config.VoiceTypeChange));
                reservVoiceList.Add(VoiceSetting.CreateInstance(charaInfo.unitId.ToString(),
                    shootingManager.config.VoiceTypeBombReserv));
            }
        }

        private void Update()
        {
            // Pausing returns early, and nothing else runs here while unpaused.
            if (shootingManager.isPause)
            {
                return;
            }
        }

        public void SetScrollMode(bool inputEnable)
        {
            isScroll = inputEnable;
        }

        /// <summary>
        ///     勝ちの時
        /// </summary>
        public IEnumerator SetWin(Action winAction = null)
        {
            winObject.SetActive(true);
            // The clear jingle starts together with the win object, before the delay begins.
            AudioManager.Instance.PlayJingle(shootingManager.config.clearJingle, 1.0f);
            // The win callback runs after a fixed 3 seconds, and the loss callback after 5
            // seconds.
            yield return new WaitForSeconds(winDirectingTime);
            winAction?.Invoke();
        }

        /// <summary>
        ///     負けの時
        /// </summary>
        public IEnumerator SetFailer(Action failerAction = null)
        {
            // Only the failure object is shown here. The loss voice is played through
            // PlayVoiceLose, which callers invoke separately.
            failerObject.SetActive(true);
            yield return new WaitForSeconds(lostDirectingTime);
            failerAction?.Invoke();
        }

        /// <summary>
        /// A null path falls back to the shared config sound; an empty string is passed through as
        /// is.
        /// </summary>
        public void PlaySeShoot(string inputSePath = null)
        {
            if (inputSePath == null)
            {
                AudioManager.Instance.PlaySe(shootingManager.config.shootSePath);
            }
            else
            {
                AudioManager.Instance.PlaySe(inputSePath);
            }
        }

        /// <summary>
        /// Uses the same null fallback as PlaySeShoot, but with the bomb charge sound from the
        /// config.
        /// </summary>
        public void PlaySeBombCharge(string inputSePath = null)
        {
            if (inputSePath == null)
            {
                AudioManager.Instance.PlaySe(shootingManager.config.bombChargeSePath);
            }
            else
            {
                AudioManager.Instance.PlaySe(inputSePath);
            }
        }

        /// <summary>
        /// Uses the same null fallback as PlaySeShoot, with the bomb sound from the config.
        /// </summary>
        public void PlaySeBomb(string inputSePath = null)
        {
            if (inputSePath == null)
            {
                AudioManager.Instance.PlaySe(shootingManager.config.bombSePath);
            }
            else
            {
                AudioManager.Instance.PlaySe(inputSePath);
            }
        }

        public void PlaySeMonsterShoot()
        {
            // An empty path in the config disables this sound.
            if (shootingManager.config.monsterShootSePath.Length > 0)
            {
                AudioManager.Instance.PlaySe(shootingManager.config.monsterShootSePath);
            }
        }

        /// <summary>
        /// As in PlaySeMonsterShoot, only a non-empty path plays. Length is read directly, so the
        /// config path must not be null.
        /// </summary>
        public void PlaySeKill()
        {
            if (shootingManager.config.monsterKillSePath.Length > 0)
            {
                AudioManager.Instance.PlaySe(shootingManager.config.monsterKillSePath);
            }
        }

        /// <summary>
        /// Only a non-empty score item path from the config is played.
        /// </summary>
        public void PlaySeScoreItem()
        {
            if (shootingManager.config.scoreItemSePath.Length > 0)
            {
                AudioManager.Instance.PlaySe(shootingManager.config.scoreItemSePath);
            }
        }

        /// <summary>
        /// Only a non-empty reborn item path from the config is played.
        /// </summary>
        public void PlaySeRebornItem()
        {
            if (shootingManager.config.rebornItemSePath.Length > 0)
            {
                AudioManager.Instance.PlaySe(shootingManager.config.rebornItemSePath);
            }
        }

        /// <summary>
        /// The current index is read at call time, so after a character change the voice follows
        /// the newly controlled character. For example, index 1 plays the start voice built from
        /// the second entry in charaList.
        /// </summary>
        public void PlayVoiceStart()
        {
            startVoiceList[shootingManager.playerManager.nowControllCharaIndex].PlayVoice();
        }

        public void PlaySeDamageVoice()
        {
            damageVoiceList[shootingManager.playerManager.nowControllCharaIndex].PlayVoice();
        }

        public void PlayVoiceWin()
        {
            winVoiceList[shootingManager.playerManager.nowControllCharaIndex].PlayVoice();
        }

        public void PlayVoiceLose()
        {
            loseVoiceList[shootingManager.playerManager.nowControllCharaIndex].PlayVoice();
        }

        public void PlaySeBombVoice()
        {
            bombVoiceList[shootingManager.playerManager.nowControllCharaIndex].PlayVoice();
        }

        public void PlaySeChangeVoice()
        {
            changeVoiceList[shootingManager.playerManager.nowControllCharaIndex].PlayVoice();
        }

        public void PlayVoiceReserv()
        {
            reservVoiceList[shootingManager.playerManager.nowControllCharaIndex].PlayVoice();
        }
    }
}

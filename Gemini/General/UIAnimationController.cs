/*
 * Plays a list of animation clips one after another from a coroutine. Each clip gets a progress
 * value from 0 to 1 over its LimitTime. PlayAnimation builds a closure that tracks elapsed time
 * and the current clip, and the coroutine calls it once per frame until it reports that playback
 * is over. The flags for pause, complete and break are fields, so they affect every run started on
 * this component.
 */
#region

using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

#endregion


namespace General
{
    /// <summary>
    /// Clip receives progress clamped to 0 through 1; a LimitTime of 0 makes it get 1 at once.
    /// </summary>
    public class AnimationData
    {
        public float LimitTime { get; set; }
        public Action<float> Clip { get; set; }
    }

    public class UIAnimationController : MonoBehaviour
    {
        #region variable

        [SerializeField] [Range(0f, 10f)] private float animationSpeed = 1f;

        [SerializeField] private bool isLoop;

        [SerializeField] private bool isRealTime;

        /// <summary>
        /// isBreak stops the coroutine without calling onCompleted; isCompleted ends playback early
        /// but still calls onCompleted; isPause holds elapsed time still.
        /// </summary>
        private bool isBreak;
        private bool isCompleted;
        private bool isPause;

        #endregion


        #region property

        public bool IsLoop
        {
            // get
            get { return isLoop; }
            // set
            set { isLoop = value; }
        }

        public bool IsRealTime
        {
            // get
            get { return isRealTime; }
            // set
            set { isRealTime = value; }
        }

        public float AnimationSpeed
        {
            // get
            get { return animationSpeed; }
            // set
            set { animationSpeed = value; }
        }

        #endregion


        #region public method

        public void OnPlay()
        {
            isPause = false;
        }

        public void OnPause()
        {
            isPause = true;
        }

        public void OnCompleted()
        {
            isCompleted = true;
        }

        public void OnBreak()
        {
            isBreak = true;
        }

        public void PlayAnimation(Action onCompleted, AnimationData[] onPlayingAnims)
        {
            int counter = 0;
            float deltaTime = 0;
            float prevTime = Time.realtimeSinceStartup;
            var timeValue = .0f;
            isCompleted = false;
            isBreak = false;

            // アニメーション最大値チェック
            Func<bool> isCheckMaxCount = () => { return counter >= onPlayingAnims.Length; };

            // 再生するアニメーションが無い場合
            if (isCheckMaxCount())
            {
                // With an empty array, onCompleted runs right away and no coroutine starts.
                if (onCompleted != null)
                {
                    onCompleted();
                }

                return;
            }

            // 再生判定用
            Func<bool> isPlaying = () =>
            {
                // アニメーションの時間値を求める
                timeValue = onPlayingAnims[counter].LimitTime != 0f
                    ? deltaTime / onPlayingAnims[counter].LimitTime
                    : 1f;

                // 強制完了時
                if (isCompleted)
                {
                    // Forced completion sends 1 to the current clip and to every later one before
                    // finishing.
                    for (int i = counter; i < onPlayingAnims.Length; i++)
                    {
                        // アニメーション完了設定
                        onPlayingAnims[i].Clip(1);
                    }

                    return false;
                }

                // アニメーション処理
                var value = Mathf.Clamp(timeValue, 0f, 1f);
                // Example: with LimitTime 0.5 and 0.25 seconds elapsed, the clip gets 0.5.
                onPlayingAnims[counter].Clip(value);

                // 時間値が上回ったらループ要素に沿って処理を行う
                if (deltaTime >= onPlayingAnims[counter].LimitTime)
                {
                    // 再生時間の初期化
                    deltaTime -= onPlayingAnims[counter].LimitTime;

                    // カウンタアップ
                    counter++;
                    // With looping on, counter wraps to 0 and never reaches the length, so the run
                    // ends only through OnCompleted, OnBreak or the object going inactive.
                    counter = IsLoop ? counter % onPlayingAnims.Length : counter;
                }

                // アニメーションが最大数で無い場合は再生可能
                if (isCheckMaxCount())
                {
                    return false;
                }

                var nextTime = Time.realtimeSinceStartup;

                // リアルタイム有効の場合
                // 前回時間とあまり差延を使用する
                if (IsRealTime)
                {
                    // Real-time mode uses the wall-clock gap between frames, so Time.timeScale has
                    // no effect; while paused, the same value is sent to the clip every frame.
                    deltaTime += (nextTime - prevTime) * (isPause ? 0 : AnimationSpeed);
                }
                // 通常
                else
                {
                    deltaTime += Time.deltaTime * (isPause ? 0 : AnimationSpeed);
                }

                prevTime = nextTime;

                return true;
            };

            // The first call to isPlaying happens inside StartCoroutine, so the first clip gets 0
            // before this method returns.
            StartCoroutine(UpdateAnimation(onCompleted, isPlaying));
        }

        #endregion


        #region private method

        private IEnumerator UpdateAnimation(Action onCompleted, Func<bool> isPlaying)
        {
            while (true)
            {
                // Disabling the object ends the run silently, without onCompleted.
                if (gameObject == null || !gameObject.activeSelf || !gameObject.activeInHierarchy)
                {
                    yield break;
                }

                if (isBreak)
                {
                    yield break;
                }

                if (!isPlaying())
                {
                    break;
                }

                yield return null;
            }

            // Reached when playback finishes normally or after a forced completion.
            onCompleted?.Invoke();
        }

        #endregion
    }
}

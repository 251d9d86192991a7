/*
 * Runs one shared fade cycle over a list of ExpeditionInfo labels: fade in over 1, hold 4, fade
 * out over 1, wait 4, then repeat. A single timer and state serve every label, so all active
 * labels get the same alpha in the same pass. While isAnimation is false, Update resets to the
 * start of fade-in every frame, so switching it on always begins from alpha 0. Time advances by
 * TimeNode.UI.Delta after the labels are updated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gemini
{

    /// <summary>
    /// ExpeditionInfoのためのAlpha値の時間管理を行う
    /// Game側ではDeltaを作っていないのでUI呼び出しのDeltaを使う。
    /// </summary>
    public class ExpeditionInfoFadeTimeManager : MonoBehaviour
    {
        private readonly float feadTime = 1f;
        /// <summary>
        /// The fade-out wait follows fade-out and the fade-in wait follows fade-in, both in the
        /// same units as TimeNode.UI.Delta.
        /// </summary>
        private readonly float feadOutWaitTime = 4f;
        private readonly float feadInWaitTime = 4f;

        public enum AnimationState
        {
            Fadein,
            FadeinWait,
            Fadeout,
            FadeoutWait,
            /// <summary>
            /// Next is a one-pass state that zeroes the timer and returns to Fadein.
            /// </summary>
            Next
        }
        List<ExpeditionInfo> _infoList = new List<ExpeditionInfo>();
        private AnimationState _animationState = AnimationState.Fadein;
        private float _timer = 0;

        /// <summary>
        /// fase分けしたアニメーションサイクル
        /// </summary>
        public bool isAnimation = default;

        private void Update()
        {
            //ExpeditionInfoFadeTimeManager自身がアニメーションが開始時以外は更新しない
            if (isAnimation)
            {
                UpdateAnimation();
            }
            else
            {
                Init();
            }
        }


        /// <summary>
        /// 管理している情報リストのアニメーションのための値を更新する
        /// </summary>
        private void UpdateAnimation()
        {

            foreach (var info in this._infoList)
            {
                // Inactive labels are skipped, yet state changes happen inside this loop: once one
                // label ends a phase, later labels in the same pass already run the next phase.
                if (info.gameObject.activeSelf)
                    UpdateAnimation(info);
            }
            // The timer grows even with no active label, so a label shown later catches up: after
            // 3 idle units, fade-in sets alpha 1, carries 2 into FadeinWait and moves on.
            _timer += TimeNode.UI.Delta;
        }

        /// <summary>
        /// 対象情報のアニメーションのための値を更新する
        /// </summary>
        /// <param name="info">対象情報</param>
        private void UpdateAnimation(ExpeditionInfo info)
        {
            switch (_animationState)
            {
                case AnimationState.Fadein:
                    // With a fade time of 1 and the timer at 0.5, this sets alpha 0.5.
                    PlayFadeInAnimation(info, this.feadTime, () =>
                    {
                        SetNextState(AnimationState.FadeinWait);
                    });
                    break;
                case AnimationState.FadeinWait:
                    WaitAnimation(this.feadInWaitTime, () =>
                    {
                        SetNextState(AnimationState.Fadeout);
                    });
                    break;
                case AnimationState.Fadeout:
                    PlayFadeOutAnimation(info, this.feadTime, () =>
                    {
                        SetNextState(AnimationState.FadeoutWait);
                    });
                    break;
                case AnimationState.FadeoutWait:
                    WaitAnimation(this.feadOutWaitTime, () =>
                    {
                        SetNextState(AnimationState.Next);
                    });
                    break;
                case AnimationState.Next:
                    // Unlike the other transitions, this drops any leftover time instead of
                    // carrying it over.
                    SetNextState(AnimationState.Fadein);
                    this._timer = 0;
                    break;
            }
        }

        /// <summary>
        /// Alpha値が0から1が変化に要する時間を指定して時間値を割ってAlpha値に変換する
        /// </summary>
        /// <param name="info"></param>
        /// <param name="fadeTime"></param>
        /// <param name="toNext"></param>
        private void PlayFadeInAnimation(ExpeditionInfo info, float fadeTime, Action toNext)
        {
            try
            {
                // The clamp keeps alpha within 0 to 1 when the timer overshoots. On any exception
                // the label is set fully visible and the timer jumps to fadeTime, so the check
                // below ends the phase.
                var alpha = Mathf.Clamp(this._timer / fadeTime, 0f, 1f);
                info.UpdateAnimation(alpha);
            }
            catch
            {
                info.UpdateAnimation(1);
                this._timer = fadeTime;
            }

            if (fadeTime <= this._timer)
            {
                // Leftover time carries into the next phase: a timer of 1.02 leaves 0.02 for the
                // wait.
                this._timer -= fadeTime;
                if (toNext != null) toNext();
            }

        }

        /// <summary>
        /// Alpha値が1から0が変化に要する時間を指定して時間値を割ってAlpha値に変換する
        /// </summary>
        /// <param name="info"></param>
        /// <param name="fadeTime"></param>
        /// <param name="toNext"></param>
        private void PlayFadeOutAnimation(ExpeditionInfo info, float fadeTime, Action toNext)
        {
            try
            {
                var alpha = Mathf.Clamp(this._timer / fadeTime, 0f, 1f);
                // The ratio is inverted, so a timer of 0.25 gives alpha 0.75.
                info.UpdateAnimation(1 - alpha);
            }
            catch
            {
                info.UpdateAnimation(0);
                this._timer = fadeTime;
            }

            if (fadeTime <= this._timer)
            {
                this._timer -= fadeTime;
                if (toNext != null) toNext();
            }
        }

        /// <summary>
        /// 待機処理
        /// 時間値が超えたら、次のステートに変更する
        /// </summary>
        /// <param name="waitTime"></param>
        /// <param name="toNext"></param>
        private void WaitAnimation(float waitTime, Action toNext)
        {
            if (waitTime <= this._timer)
            {
                // A timer of 4.01 against a wait of 4 leaves 0.01 for the next phase.
                this._timer -= waitTime;
                if (toNext != null) toNext();
            }
        }

        /// <summary>
        /// 次のアニメーションステートをセットする
        /// </summary>
        /// <param name="nextState"></param>
        private void SetNextState(AnimationState nextState)
        {

            this._animationState = nextState;
        }

        /// <summary>
        /// 制御リストをクリーンする
        /// </summary>
        public void CleanList()
        {
            // Only the list is cleared; the timer and state continue.
            this._infoList.Clear();
        }


        /// <summary>
        /// 制御リストに追加する
        /// </summary>
        /// <param name="info"></param>
        public void AddInfo(ExpeditionInfo info)
        {
            // Duplicates are ignored, so a label is updated at most once per pass.
            if (!_infoList.Contains(info))
            {
                this._infoList.Add(info);
            }
        }

        /// <summary>
        /// 制御リストから削除する
        /// </summary>
        /// <param name="info"></param>
        public void RemoveInfo(ExpeditionInfo info)
        {
            // Removing a label that is not in the list does nothing.
            if (this._infoList.Contains(info))
            {
                this._infoList.Remove(info);
            }
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        private void Init()
        {
            // Called every frame while idle, holding the cycle at the start of fade-in.
            _timer = 0;
            _animationState = AnimationState.Fadein;
        }
    }
}

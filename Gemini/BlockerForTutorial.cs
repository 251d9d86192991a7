/*
 * Drives a full-screen tutorial blocker from the scene view's OnInvokeBlockerForTutorial stream.
 * Each event names a public method of this component, which is looked up by reflection and invoked
 * with no arguments. VisibleTutorialBlocker starts a micro coroutine that flips the blocker
 * object's active state every frame while isBlock holds. HideTutorialBlocker clears the flag,
 * disposes that coroutine and leaves the blocker hidden.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// チュートリアル用ブロッカー
    /// </summary>
    public class BlockerForTutorial : MonoBehaviour
    {
        [SerializeField] private GameObject screenBlocker;

        private IDisposable activeStream;
        private bool isBlock;

        private bool isInitialized = false;

        public void Bind(SceneModel model)
        {
            // Later calls return at once, so only one subscription is ever made, even if Bind is
            // called again with another model.
            if (this.isInitialized)
            {
                return;
            }

            this.isInitialized = true;

            model.View.OnInvokeBlockerForTutorial.Subscribe(arg =>
            {
                if (arg == null)
                {
                    return;
                }

                // A name that matches no public method yields null and is skipped. Matched methods
                // get no arguments, so only parameterless ones such as VisibleTutorialBlocker and
                // HideTutorialBlocker fit.
                this.GetType().GetMethod(arg.MethodName)?.Invoke(this, null);
            }).AddTo(this).AddTo(model).AddTo(model.View);
        }

        /// <summary>
        /// チュートリアル用のブロッカー（回転が始まる）
        /// </summary>
        public void VisibleTutorialBlocker()
        {
            // A second call while the coroutine runs does nothing, since only HideTutorialBlocker
            // clears activeStream.
            if (activeStream == null)
            {
                isBlock = true;
                activeStream = Observable
                    .FromMicroCoroutine(cancel => ActiveCoroutine())
                    .Subscribe(_ =>
                    {
                    });
            }
        }

        /// <summary>
        /// チュートリアル用のブロッカー（回転を止める）
        /// </summary>
        public void HideTutorialBlocker()
        {
            isBlock = false;
            activeStream?.Dispose();
            activeStream = null;
            // The explicit hide is needed because disposing the stream stops the coroutine before
            // its own final hide can run.
            this.ShowBlocker(false);
        }

        /// <summary>
        /// チュートリアル用のブロッカーの回転
        /// </summary>
        /// <returns>ブロッカーの回転</returns>
        private IEnumerator ActiveCoroutine()
        {
            while (isBlock)
            {
                // Inverting the current state each frame makes the blocker alternate between shown
                // and hidden on successive frames.
                this.ShowBlocker(!screenBlocker.activeSelf);
                yield return null;
            }

            this.ShowBlocker(false);
        }

        /// <summary>
        /// チュートリアル用のブロッカーの表示切替
        /// </summary>
        /// <param name="show">表示するかどうかのフラグ</param>
        private void ShowBlocker(bool show)
        {
            if (screenBlocker.activeSelf != show)
            {
                screenBlocker.SetActive(show);
            }
        }
    }
}

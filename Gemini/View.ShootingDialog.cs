/*
 * Gives shooting dialogs scale-in and scale-out coroutines. Each coroutine keeps the view's
 * NonAnimationBlock flag set while a 0.25 s BackEaseOut tween, timed by Time.deltaTime, runs, and
 * clears the flag when the tween ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class ShootingDialogBase : MonoBehaviour
    {
        [SerializeField]
        private Button dimmerButton;
        public Button DimmerButton => dimmerButton;
        /// <summary>
        /// Show divides its target scale by this value, so a subclass returning 2 opens the dialog
        /// at scale 0.5.
        /// </summary>
        protected virtual float magnification => 1f;

        public IEnumerator Show(SceneModel model)
        {
            // Waits one frame before blocking and scaling.
            yield return null;

            model.View.NonAnimationBlock = true;

            var transform = gameObject.transform as RectTransform;

            var goal = Vector3.one / magnification;
            var from = new Vector3(0, 0, 0);
            transform.localScale = from;
            transform.gameObject.SetActive(true);

            yield return CoroutineUtil.Move(
                (t) =>
                {
                    transform.localScale = Vector3.Lerp(from, goal, t);
                },
                CurveUtil.MakeEasing(CurveUtil.Easing.BackEaseOut),
                0.25f,
                () => Time.deltaTime
            );

            model.View.NonAnimationBlock = false;
        }

        public IEnumerator Close(SceneModel model)
        {
            model.View.NonAnimationBlock = true;

            var transform = gameObject.transform as RectTransform;
            // The starting scale is captured so it can be put back after the dialog is
            // deactivated.
            var from = transform.localScale;
            yield return CoroutineUtil.Move(
                (t) =>
                {
                    transform.localScale = Vector3.Lerp(from, new Vector3(0, 0, 0), t);
                },
                CurveUtil.MakeEasing(CurveUtil.Easing.BackEaseOut),
                0.25f,
                () => Time.deltaTime
            );
            transform.gameObject.SetActive(false);
            // The inactive dialog keeps the scale it had when shown, and the next Show resets it
            // to zero anyway.
            transform.localScale = from;

            model.View.NonAnimationBlock = false;
        }
    }
}

/*
 * Extension helpers for ObservableLongPointerDownTrigger. One gets the long-press stream from a
 * button's GameObject, adding the trigger if absent; the other turns an existing trigger on or
 * off.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Gemini
{
    public static class ObservableLongPointerDownExtensions
    {
        public static IObservable<PointerEventData> OnLongPointerDownAsObservable(this Button button, float IntervalSecond, bool ignoreButtonInteractable)
        {
            // A missing button yields an empty stream.
            if (button == null || button.gameObject == null) return Observable.Empty<PointerEventData>();
            return button.gameObject.GetOrAddComponent<ObservableLongPointerDownTrigger>().OnLongPointerDownAsObservable(button, IntervalSecond, ignoreButtonInteractable);
        }

        /// <summary>
        /// objの子要素が持っているObservableLongPointerDownTriggerを有効/無効設定する
        /// </summary>
        public static void SetLongPointerEnable(this GameObject obj, bool val)
        {
            if (obj != null)
            {
                // Finds the first trigger on obj or its children; only that one is toggled.
                var trigger = obj.GetComponentInChildren<ObservableLongPointerDownTrigger>();
                if (trigger != null)
                {
                    trigger.enabled = val;
                }
            }
        }
    }
}

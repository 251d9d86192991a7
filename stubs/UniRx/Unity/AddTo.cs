// Replacement for UniRx's AddTo(GameObject / Component): a subscription disposed when the object is destroyed.
using System;
using UniRx.Triggers;
using UnityEngine;

namespace UniRx
{
    public static partial class DisposableExtensions
    {
        /// <summary>Disposes the subscription when the GameObject is destroyed (at once if it already is).</summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null)
            {
                disposable.Dispose();
                return disposable;
            }
            var trigger = gameObject.GetComponent<ObservableDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<ObservableDestroyTrigger>();
            trigger.AddDisposableOnDestroy(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            if (gameObjectComponent == null)
            {
                disposable.Dispose();
                return disposable;
            }
            return AddTo(disposable, gameObjectComponent.gameObject);
        }
    }
}

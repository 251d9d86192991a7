// Replacement for UniRx.Triggers: components that turn Unity's messages and pointer events into
// observables, added to a GameObject on first use.
using System;
using UnityEngine;

namespace UniRx.Triggers
{
    /// <summary>Base of the trigger components: tells each subclass to end its streams when destroyed.</summary>
    public abstract class ObservableTriggerBase : MonoBehaviour
    {
        void OnDestroy() => RaiseOnCompletedOnDestroy();

        protected abstract void RaiseOnCompletedOnDestroy();
    }

    /// <summary>Disposes what was added to it when its GameObject is destroyed.</summary>
    [DisallowMultipleComponent]
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        bool calledDestroy;
        CompositeDisposable disposablesOnDestroy;

        void OnDestroy()
        {
            calledDestroy = true;
            disposablesOnDestroy?.Dispose();
        }

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (calledDestroy)
            {
                disposable.Dispose();
                return;
            }
            (disposablesOnDestroy ?? (disposablesOnDestroy = new CompositeDisposable())).Add(disposable);
        }
    }

    [DisallowMultipleComponent]
    public class ObservableUpdateTrigger : ObservableTriggerBase
    {
        Subject<Unit> update;
        void Update() => update?.OnNext(Unit.Default);
        public IObservable<Unit> UpdateAsObservable() => update ?? (update = new Subject<Unit>());
        protected override void RaiseOnCompletedOnDestroy() => update?.OnCompleted();
    }

    [DisallowMultipleComponent]
    public class ObservableLateUpdateTrigger : ObservableTriggerBase
    {
        Subject<Unit> lateUpdate;
        void LateUpdate() => lateUpdate?.OnNext(Unit.Default);
        public IObservable<Unit> LateUpdateAsObservable() => lateUpdate ?? (lateUpdate = new Subject<Unit>());
        protected override void RaiseOnCompletedOnDestroy() => lateUpdate?.OnCompleted();
    }

    [DisallowMultipleComponent]
    public class ObservableEnableTrigger : ObservableTriggerBase
    {
        Subject<Unit> onEnable;
        Subject<Unit> onDisable;
        void OnEnable() => onEnable?.OnNext(Unit.Default);
        void OnDisable() => onDisable?.OnNext(Unit.Default);
        public IObservable<Unit> OnEnableAsObservable() => onEnable ?? (onEnable = new Subject<Unit>());
        public IObservable<Unit> OnDisableAsObservable() => onDisable ?? (onDisable = new Subject<Unit>());

        protected override void RaiseOnCompletedOnDestroy()
        {
            onEnable?.OnCompleted();
            onDisable?.OnCompleted();
        }
    }
}

// The extensions stand in namespace UniRx, where the game's files find them with `using UniRx;` alone.
namespace UniRx
{
    using UniRx.Triggers;

    public static class ObservableTriggerExtensions
    {
        internal static T GetOrAdd<T>(GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }

        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            return GetOrAdd<ObservableUpdateTrigger>(component.gameObject).UpdateAsObservable();
        }

        public static IObservable<Unit> UpdateAsObservable(this GameObject gameObject)
        {
            if (gameObject == null) return Observable.Empty<Unit>();
            return GetOrAdd<ObservableUpdateTrigger>(gameObject).UpdateAsObservable();
        }

        public static IObservable<Unit> LateUpdateAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            return GetOrAdd<ObservableLateUpdateTrigger>(component.gameObject).LateUpdateAsObservable();
        }

        public static IObservable<Unit> OnEnableAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            return GetOrAdd<ObservableEnableTrigger>(component.gameObject).OnEnableAsObservable();
        }

        public static IObservable<Unit> OnDisableAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            return GetOrAdd<ObservableEnableTrigger>(component.gameObject).OnDisableAsObservable();
        }
    }
}

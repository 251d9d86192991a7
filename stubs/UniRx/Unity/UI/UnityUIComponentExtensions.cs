// Replacement for UniRx's UnityEvent and uGUI bridges (OnClickAsObservable, OnValueChangedAsObservable, ...).
using System;
using UnityEngine.Events;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class UnityEventExtensions
    {
        public static IObservable<Unit> AsObservable(this UnityEvent unityEvent)
        {
            return Rx.Create<Unit>(observer =>
            {
                UnityAction call = () => observer.OnNext(Unit.Default);
                unityEvent.AddListener(call);
                return System.Reactive.Disposables.Disposable.Create(() => unityEvent.RemoveListener(call));
            });
        }

        public static IObservable<T> AsObservable<T>(this UnityEvent<T> unityEvent)
        {
            return Rx.Create<T>(observer =>
            {
                UnityAction<T> call = observer.OnNext;
                unityEvent.AddListener(call);
                return System.Reactive.Disposables.Disposable.Create(() => unityEvent.RemoveListener(call));
            });
        }
    }

    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button) => button.onClick.AsObservable();

        /// <summary>Emits the current state at once, then each change.</summary>
        public static IObservable<bool> OnValueChangedAsObservable(this Toggle toggle)
        {
            return Rx.Defer(() => toggle.onValueChanged.AsObservable().StartWith(toggle.isOn));
        }

        /// <summary>Emits the current value at once, then each change.</summary>
        public static IObservable<float> OnValueChangedAsObservable(this Slider slider)
        {
            return Rx.Defer(() => slider.onValueChanged.AsObservable().StartWith(slider.value));
        }

        /// <summary>Emits the current text at once, then each change.</summary>
        public static IObservable<string> OnValueChangedAsObservable(this InputField inputField)
        {
            return Rx.Defer(() => inputField.onValueChanged.AsObservable().StartWith(inputField.text));
        }

        public static IObservable<string> OnEndEditAsObservable(this InputField inputField) => inputField.onEndEdit.AsObservable();
    }
}

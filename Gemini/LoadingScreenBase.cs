/*
 * Shared show and hide behavior for loading screens. Show activates the object and starts the
 * subclass's resource load, and Hide deactivates it and disposes the load subscription.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UniRx;

namespace Gemini
{
    public abstract class LoadingScreenBase : MonoBehaviour, ILoadingScreen
    {
        public abstract float Progress { get; set; }

        protected abstract Task LoadResourceAsync();

        public virtual string Message {
            set {}
        }

        public void Show() {
            gameObject.SetActive(true);

            // A repeated Show disposes the previous subscription before starting a new load.
            if (loadingDisposable != null) {
                loadingDisposable.Dispose();
            }

            loadingDisposable = Observable.ReturnUnit().Subscribe(async _ => {
                await LoadResourceAsync();
            });
        }

        public void Hide() {
            gameObject.SetActive(false);
            if (loadingDisposable != null) {
                loadingDisposable.Dispose();
                // Clearing the reference keeps the next Show from disposing it a second time.
                loadingDisposable = null;
            }
        }

        private System.IDisposable loadingDisposable;
    }
}

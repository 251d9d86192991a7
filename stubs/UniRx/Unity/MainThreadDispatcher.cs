// Replacement for UniRx's MainThreadDispatcher: a hidden object whose MonoBehaviour runs the coroutines
// that UniRx starts (Observable.FromCoroutine, StartAsCoroutine, awaiting a coroutine).
using System.Collections;
using UnityEngine;

namespace UniRx
{
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        static MainThreadDispatcher instance;

        static MainThreadDispatcher Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("MainThreadDispatcher");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<MainThreadDispatcher>();
                }
                return instance;
            }
        }

        public static new Coroutine StartCoroutine(IEnumerator routine) => ((MonoBehaviour)Instance).StartCoroutine(routine);

        public static new void StopCoroutine(Coroutine coroutine)
        {
            if (instance != null && coroutine != null) ((MonoBehaviour)instance).StopCoroutine(coroutine);
        }
    }
}

using GeServerAgent.Core.Exception;
using GeServerAgent.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;

namespace GeServerAgent.Unity.Component {
    /// <summary>
    /// Singleton component that turns queued POST requests into coroutines, one coroutine per
    /// request.
    /// </summary>
    public class GePoster : MonoBehaviour {
        #region SingletonMonoBehaviour
        private static GePoster _instance;
        private static bool _applicationIsQuitting = false;

        public static GePoster Instance
        {
            get
            {
                // abort getting instance if already in quit state
                if (_applicationIsQuitting)
                    return null;

                // Reuses a GePoster already in the scene. Otherwise it creates one on a
                // DontDestroyOnLoad object, so it survives scene loads.
                if (_instance == null)
                {
                    _instance = (GePoster)FindObjectOfType(typeof(GePoster));

                    if (_instance == null)
                    {
                        var singleton = new GameObject(typeof(GePoster).ToString());
                        _instance = singleton.AddComponent<GePoster>();
                        DontDestroyOnLoad(singleton);
                    }
                }

                return _instance;
            }
        }

        #endregion


        #region postメソッド

        /// <summary>
        /// Both queues receive entries in the same order. Each Add dequeues exactly one coroutine,
        /// so the two must stay in step.
        /// </summary>
        Queue<IEnumerator> _postRoutineQueue = new Queue<IEnumerator>();
        ReactiveCollection<RequestEntity> _requestQueue = new ReactiveCollection<RequestEntity>();
        readonly object _queueLock = new object();
        bool _hasQueueItem;


        private class RequestEntity {
            public string Url { get; set; }
            public Dictionary<string, string> PostData { get; set; }
        }

        public void StartPost(string url, Dictionary<string, string> postData, Action<string, Exception> callback)
        {
            RequestEntity requestEntity = new RequestEntity{ Url = url, PostData = postData };
            // The coroutine is enqueued before the entry is added, because the Add notification
            // may dequeue it immediately.
            lock (_queueLock)
            {
                _postRoutineQueue.Enqueue(PostRoutine(requestEntity, callback));
                _requestQueue.Add(requestEntity);
            }
        }

        /// <summary>
        /// Sends the data as a UTF-8 JSON body and calls callback once. On success it passes the
        /// response text. On failure it passes null and an exception.
        /// </summary>
        private static IEnumerator PostRoutine(RequestEntity requestEntity, Action<string, Exception> callback)
        {
            UnityWebRequest request = new UnityWebRequest(requestEntity.Url, "POST");
            string requestJson = GeJson.ToJson(requestEntity.PostData);
            var sendData = Encoding.UTF8.GetBytes(requestJson);
            request.uploadHandler = new UploadHandlerRaw(sendData);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.isNetworkError)
            {
                GeLogger.Warning("GePoster.PostRoutine ClientNetworkException : " + requestJson);
                callback(null, new ClientNetworkException("cannot post: " + requestEntity.Url + " " + requestJson));
            }
            else if (request.isHttpError)
            {
                GeLogger.Warning("GePoster.PostRoutine ServerNetworkException : " + requestJson);
                string text = request.downloadHandler?.text;
                GeLogger.Debug("post response error: " + text);
                callback(null, new ServerNetworkException("cannot post: " + requestEntity.Url + " " + requestJson, text));
            }
            else if (500 == request.responseCode) {
                string text = request.downloadHandler?.text;
                GeLogger.Warning("GePoster.PostRoutine InternalServerError : " + requestJson);
                callback(null, new ServerNetworkException("internal server error", text));
            }
            else if (401 == request.responseCode) { //期限切れ
                string text = request.downloadHandler?.text;
                GeLogger.Debug("post response 401: " + text);
                callback(null, new ServerNetworkException("cannot post: " + requestEntity.Url + " " + requestJson, text));
            }
            else
            {
                callback(request.downloadHandler.text, null);
            }

            yield break;
        } 

        #endregion

        #region コンテキストを捕まえる   
        SynchronizationContext _context = null;
        int _mainThreadId;

        /// <summary>
        /// Call this from the main thread. The first call captures that thread's context and id,
        /// and later calls change nothing.
        /// </summary>
        public void SetContext()
        {
            if (null == _context)
            {
                _context = SynchronizationContext.Current;
                _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            }
        }

        /// <summary>
        /// If no context has been captured, the action is dropped. On the main thread it runs
        /// inline; on other threads it is posted to the captured context.
        /// </summary>
        public void PostMainThread(Action act)
        {
            if (null == _context)
            {
                return;
            }

            if (Thread.CurrentThread.ManagedThreadId == _mainThreadId)
            {
                act?.Invoke();
            }
            else
            {
                _context.Post(_ => act?.Invoke(), null);
            }
        }
        #endregion

        /// <summary>
        /// Each added entry starts the oldest queued coroutine and then removes the entry.
        /// StartCoroutine needs the main thread, so the work goes through PostMainThread.
        /// </summary>
        public void Bind()
        {
            _requestQueue
                .ObserveAdd()
                .Subscribe(x =>
                {
                    PostMainThread(() =>
                    {
                        lock (_queueLock)
                        {
                            StartCoroutine(_postRoutineQueue.Dequeue());
                            _requestQueue.Remove(x.Value);
                        }
                    });
                });
        }

        #region MonoBehaviourで作っているのでここは空
        private void Update()
        {
        } 
        #endregion
    }
}

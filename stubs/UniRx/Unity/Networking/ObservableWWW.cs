// Replacement for UniRx's ObservableWWW, over the Unity stand-in's UnityWebRequest: the request runs
// while the frame loop turns, and its progress and result come back as an observable.
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class ObservableWWW
    {
        /// <summary>Downloads the URL; emits the bytes once (or an error for a failed request).</summary>
        public static IObservable<byte[]> GetAndGetBytes(string url, Dictionary<string, string> headers = null, IProgress<float> progress = null)
        {
            return Rx.Create<byte[]>(observer =>
            {
                var request = UnityWebRequest.Get(url);
                if (headers != null)
                    foreach (var header in headers) request.SetRequestHeader(header.Key, header.Value);
                var operation = request.SendWebRequest();
                var stopped = false;
                FrameLoop.Add(FrameCountType.Update, () =>
                {
                    if (stopped) return false;
                    progress?.Report(request.downloadProgress);
                    if (!operation.isDone) return true;
                    if (!string.IsNullOrEmpty(request.error))
                        observer.OnError(new WWWErrorException(url, request.responseCode, request.error));
                    else
                    {
                        observer.OnNext(request.downloadHandler.data);
                        observer.OnCompleted();
                    }
                    request.Dispose();
                    return false;
                });
                return System.Reactive.Disposables.Disposable.Create(() =>
                {
                    if (stopped) return;
                    stopped = true;
                    if (!operation.isDone) request.Abort();
                    request.Dispose();
                });
            });
        }
    }

    public class WWWErrorException : Exception
    {
        public string Url { get; }
        /// <summary>
        /// This holds the raw response code as a long. UniRx's WWWErrorException gives an
        /// HttpStatusCode and has no Url, but it carries HasResponse, Text and ResponseHeaders.
        /// </summary>
        public long StatusCode { get; }
        public string RawErrorMessage { get; }

        public WWWErrorException(string url, long statusCode, string error) : base(url + " " + error)
        {
            Url = url;
            StatusCode = statusCode;
            RawErrorMessage = error;
        }
    }
}

/*
 * Downloads asset bundles through UnityWebRequestAssetBundle, either as an awaited Task that
 * returns a DownloadResult or as coroutines that write their DownloadResult into the shared
 * DownloadResults map under the bundle name. Each public entry point waits until the shared
 * _downloadingNum counter is below ten, then increments it, runs a private core method and
 * decrements it in a finally block. The core methods set a ten-second timeout and call themselves
 * again with a higher retry count when Unity reports a request timeout. They turn cancellation,
 * network, HTTP and handler failures into result objects instead of throwing. Callers of the
 * coroutine entry points read DownloadResults after the coroutine ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GeServerAgent.Model.Config;
using GeServerAgent.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;

namespace Gemini.Resource
{
    /// <summary>
    /// アセットバンドルファイルのダウンロードを行います
    /// 暗号化されたアセットバンドルはこのクラスでダウンロードを行わない事
    /// </summary>
    public class AssetBundleDownloader
    {
        /// <summary>
        /// True once the counter has reached the limit, so it means "no free slot" rather than "a
        /// download is running". Every entry point waits on it before incrementing.
        /// </summary>
        private bool _isDownloading
        {
            get{ return _downloadingNum >= MAX_DOWNLOAD_COUNT; }
        }
        
        /// <summary>
        /// Counts downloads currently inside an entry point. The Task path and both coroutine paths
        /// share it, so they all count against the same limit of ten.
        /// </summary>
        private int _downloadingNum = 0;
        
        /// <summary>
        /// In the Task path this is called once per frame while the request runs, with the URL as
        /// the first argument and Unity's progress value as the second.
        /// </summary>
        public delegate void DownloadProgressCallback(string assetBundleName, float progress);

        /// <summary>
        /// Assigned to UnityWebRequest.timeout, which is in seconds. The core methods retry a
        /// request that times out.
        /// </summary>
        private const int TIMEOUT_SECONDS = 10;
        /// <summary>
        /// Retry counts 0 through 5 each send a request, so one download makes at most six
        /// attempts. The call that arrives with count 6 returns a TimeoutException without sending
        /// anything.
        /// </summary>
        private const int MAX_RETRY_COUNT = 5;
        private const int MAX_DOWNLOAD_COUNT = 10;

        /// <summary>
        /// Each result built in this class sets a single field: AssetBundle on success, Cancelled
        /// on cancellation, or Error on failure.
        /// </summary>
        public class DownloadResult
        {
            public AssetBundle AssetBundle;
            public bool Cancelled;
            public Exception Error;
        }
        
        public async Task<DownloadResult> DownloadAssetBundle(string url,
            Hash128? hash = null,
            CancellationToken? token = null,
            DownloadProgressCallback progressCallback = null)
        {
            // Waits frame by frame until a slot is free. The count is raised only after the wait,
            // so calls that are still waiting do not hold a slot.
            await new WaitWhile(() => _isDownloading);

            _downloadingNum++;
            try
            {
                // 開発環境の場合は通信速度計測
                var sw = new System.Diagnostics.Stopwatch();
                // Timing runs only in the development environment. In other environments the
                // stopwatch is never started and never reported.
                if (EnvironmentConfig.Instance.CurrentEnvironment == EnvironmentConfig.Environment.DEVELOPMENT)
                {
                    sw.Start();
                }

                // Starts with retry count 0. DownloadCore recurses on timeouts and returns a
                // result, rather than throwing, for the failures it checks.
                var result = await DownloadCore(0, url, hash, token, progressCallback);
                
                if (EnvironmentConfig.Instance.CurrentEnvironment == EnvironmentConfig.Environment.DEVELOPMENT)
                {
                    StopWatchExtentions.StopAndReportWhenSlow(sw, "Download for url:" + url);
                }

                return result;
            }
            catch (Exception e)
            {
                // Unexpected exceptions are logged and wrapped, so the caller still receives a
                // result object. The finally block frees the slot either way.
                GeLogger.Error(e);
                return new DownloadResult() { Error = e };
            }
            finally
            {
                _downloadingNum--;
            }
        }

        /// <summary>
        /// コルーチンでダウンロード処理を行います
        /// </summary>
        public IEnumerator DownloadAssetBundleOnFrame(string url,
            string assetBundleName,
            Hash128? hash = null,
            CancellationToken? token = null,
            DownloadProgressCallback progressCallback = null)
        {
            // As in the Task version, the counter is decremented in a finally block, so it is
            // also released when this coroutine ends early.
            yield return new WaitWhile(() => _isDownloading);
            _downloadingNum++;
            try
            {

            // 開発環境の場合は通信速度計測
            var sw = new System.Diagnostics.Stopwatch();
            if (EnvironmentConfig.Instance.CurrentEnvironment ==EnvironmentConfig.Environment.DEVELOPMENT)
            {
                sw.Start();
            }

            // Runs the core as a nested coroutine. Every path through it adds an entry for
            // assetBundleName to DownloadResults before it ends, and the lookup below depends on
            // that.
            yield return DownloadCoreOnFrame(0, url, assetBundleName, hash, token, progressCallback);

            if (EnvironmentConfig.Instance.CurrentEnvironment == EnvironmentConfig.Environment.DEVELOPMENT)
            {
                StopWatchExtentions.StopAndReportWhenSlow(sw, "Download for url:" + url);
            }

            // Failures are only logged here. The full result, including Cancelled or AssetBundle,
            // stays in DownloadResults for the caller to read.
            if (DownloadResults[assetBundleName].Error != null)
            {
                GeLogger.Error(DownloadResults[assetBundleName].Error);
            }

            }
            finally
            {
            // Decremented after the result has been logged, or when the coroutine ends early.
            _downloadingNum--;
            }
        }

        /// <summary>
        /// Shared by both coroutine paths and keyed by asset bundle name. The Task path does not
        /// write to it.
        /// </summary>
        public HashMap<string, DownloadResult> DownloadResults { get; set; } = new HashMap<string, DownloadResult>(16);

        /// <summary>
        /// 実際にタスクとしてダウンロードする処理
        /// </summary>
        private async Task<DownloadResult> DownloadCore(int retryCount,
            string url,
            Hash128? hash,
            CancellationToken? token,
            DownloadProgressCallback progressCallback)
        {
            // Example: after six timeouts the call arrives with retryCount 6. The test 5 < 6
            // holds, so a TimeoutException result ends the chain.
            if (MAX_RETRY_COUNT < retryCount)
            {
                return new DownloadResult() { Error = new TimeoutException("target url is:" + url) };
            }

            // With a hash, the GetAssetBundle overload that takes a Hash128 is used; without one,
            // the plain request is used. Each retry creates its own request, and the using block
            // disposes this one on every return path.
            using (var request = hash.HasValue
                ? UnityWebRequestAssetBundle.GetAssetBundle(url, hash.Value)
                : UnityWebRequestAssetBundle.GetAssetBundle(url))
            {
                request.timeout = TIMEOUT_SECONDS;
                // タイムアウト判定
                var asyncOp = request.SendWebRequest();
                // Polled once per frame. It reports progress, and the wait ends either when the
                // request completes or when cancellation is requested, so a cancel does not have
                // to wait for the transfer to finish.
                await new WaitUntil(() =>
                {
                    progressCallback?.Invoke(url, asyncOp.progress);
                    return asyncOp.isDone || (token.HasValue && token.Value.IsCancellationRequested);
                });
                // Cancellation is checked before the error checks, so a cancelled request is
                // reported as Cancelled even if it also failed.
                if (token.HasValue)
                {
                    if (token.Value.IsCancellationRequested)
                    {
                        GeLogger.Warning("token.IsCancellationRequested");
                        request.Abort();
                        return new DownloadResult() { Cancelled = true };
                    }
                }
                
                // Only this exact error text triggers a retry. Any other error falls through to
                // the checks below and is returned without a retry.
                if ("Request timeout" == request.error)
                {
                    return await DownloadCore(retryCount + 1, url, hash, token, progressCallback);
                }
                
                //レスポンスコードによるログ
                LogingByResponseCode(request, token);
                // The logging call above writes a warning with the URL and, for HTTP errors, the
                // response code. Here the same two conditions are turned into error results.
                if (request.isNetworkError)
                {
                    return new DownloadResult() { Error = new Exception(request.error) };
                }

                if (request.isHttpError)
                {
                    return new DownloadResult() { Error = new Exception(request.error) };
                }
                // The cast gives null when the request's handler is not a
                // DownloadHandlerAssetBundle, which the next check turns into an error result.
                var handler = request.downloadHandler as DownloadHandlerAssetBundle;
                if (handler == null)
                {
                    return new DownloadResult() { Error = new Exception("handler is null") };
                }

                // ダウンロード
                await new WaitUntil(() =>
                {
                    // A second wait, this time for the handler itself to finish. It also ends
                    // early when cancellation is requested.
                    return handler.isDone || (token.HasValue && token.Value.IsCancellationRequested);
                });
                if (token.HasValue)
                {
                    if (token.Value.IsCancellationRequested)
                    {
                        request.Abort();
                        return new DownloadResult() { Cancelled = true };
                    }
                }

                // A finished handler can still hold no bundle. That case becomes an error result
                // rather than a success with a null AssetBundle.
                if (null == handler.assetBundle)
                {
                    return new DownloadResult() { Error = new Exception("handler.assetBundle is null") };
                }

                return new DownloadResult() { AssetBundle = handler.assetBundle };    
            }
        }

        private IEnumerator DownloadCoreOnFrame(int retryCount,
            string url,
            string assetBundleName,
            Hash128? hash,
            CancellationToken? token,
            DownloadProgressCallback progressCallback)
        {
            // Same retry limit as the Task path, but the outcome is written into DownloadResults
            // instead of being returned.
            if (MAX_RETRY_COUNT < retryCount)
            {
                DownloadResults.Add(assetBundleName, new DownloadResult() { Error = new TimeoutException("target url is:" + url) });
                yield break;
            }
            
            using (var request = hash.HasValue
                ? UnityWebRequestAssetBundle.GetAssetBundle(url, hash.Value)
                : UnityWebRequestAssetBundle.GetAssetBundle(url))
            {
                request.timeout = TIMEOUT_SECONDS;
                
                // Yielding the operation suspends the coroutine until the request has finished.
                // Unlike the Task path, the token is therefore only checked afterwards and cannot
                // stop the transfer early.
                yield return request.SendWebRequest();
                
                if (token.HasValue)
                {
                    if (token.Value.IsCancellationRequested)
                    {
                        request.Abort();
                        {
                            DownloadResults.Add(assetBundleName, new DownloadResult() { Cancelled = true });
                            yield break;
                        }
                    }
                }
                
                if ("Request timeout" == request.error)
                {
                    // The nested call adds the entry for this bundle name, so this level stops
                    // without adding one of its own.
                    yield return DownloadCoreOnFrame(retryCount + 1, url, assetBundleName, hash, token, progressCallback);
                    yield break;
                }
                
                //レスポンスコードによるログ
                LogingByResponseCode(request, token);
                if (request.isNetworkError)
                {
                    DownloadResults.Add(assetBundleName, new DownloadResult() { Error = new Exception(request.error) });
                    yield break;
                }
            
                if (request.isHttpError)
                {
                    DownloadResults.Add(assetBundleName, new DownloadResult() { Error = new Exception(request.error) });
                    yield break;
                }

                var handler = request.downloadHandler as DownloadHandlerAssetBundle;
                if (handler == null)
                {
                    DownloadResults.Add(assetBundleName, new DownloadResult() { Error = new Exception("handler is null") });
                    yield break;
                }

                // A second cancellation check made after the handler cast and before the bundle is
                // read.
                if (token.HasValue)
                {
                    if (token.Value.IsCancellationRequested)
                    {
                        request.Abort();
                        DownloadResults.Add(assetBundleName, new DownloadResult() { Cancelled = true });
                        yield break; 
                    }
                }

                if (null == handler.assetBundle)
                {
                    DownloadResults.Add(assetBundleName, new DownloadResult() { Error = new Exception("handler.assetBundle is null") });
                    yield break;
                }

                DownloadResults.Add(assetBundleName, new DownloadResult() { AssetBundle = handler.assetBundle });
                yield break;
                
            }
        }

        /// <summary>
        /// ReponseCodeによるログ出し
        /// </summary>
        private void LogingByResponseCode(DownloadHandlerAssetBundle handler,
            CancellationToken? token)
        {
            // Only writes warnings: it changes no state, returns nothing, and checks each
            // condition separately, so one call can log several lines.
            if (handler == null)
            {
                GeLogger.Warning("アセットバンドルのダウンロードハンドラの取得に失敗しました");
            }
            
            if (token.HasValue)
            {
                if (token.Value.IsCancellationRequested)
                {
                    GeLogger.Warning("token.IsCancellationRequested");
                }
            }
            
            if (null == handler.assetBundle)
            {
                GeLogger.Warning("handler.assetBundle is null");
            }
        }
        
        /// <summary>
        /// ReponseCodeによるログ出し
        /// </summary>
        private void LogingByResponseCode(UnityWebRequest request,
            CancellationToken? token)
        {
            // Logs only. The core methods create the matching error result themselves after
            // calling this.
            if (request.isNetworkError)
            {
                GeLogger.Warning($"アセットバンドルのダウンロードに失敗しました(url:{request.url})");
            }

            if (request.isHttpError)
            {
                GeLogger.Warning($"アセットバンドルのダウンロードに失敗しました(url:{request.url} responseCode:{request.responseCode})");
            }
        }

        
        /// <summary>
        /// Works like DownloadAssetBundleOnFrame but skips the timing and reports completion
        /// through notice.
        /// </summary>
        public IEnumerator DownloadAssetBundleOnCoroutine(string url,
            string assetBundleName,
            Hash128? hash = null,
            CancellationToken? token = null,
            DownloadProgressCallback progressCallback = null,
            Action<bool> notice = null)
        {
            yield return new WaitWhile(() => _isDownloading);

            _downloadingNum++;
            try
            {
            // Every path in the core adds an entry for assetBundleName before ending, so the
            // lookup below finds one.
            yield return DownloadCoreOnCoroutine(0, url, assetBundleName, hash, token, progressCallback);

            if (DownloadResults[assetBundleName].Error != null)
            {
                GeLogger.Error(DownloadResults[assetBundleName].Error);
            }
            }
            finally
            {

            _downloadingNum--;
            
            // Runs in the finally block after the slot is freed and passes true whether the
            // download succeeded, failed or was cancelled. The outcome has to be read from
            // DownloadResults.
            notice?.Invoke(true);
            }
        }
        
        /// <summary>
        /// Same steps as DownloadCoreOnFrame: wait for the request, check cancellation, retry on
        /// timeout, then record an error, cancelled or bundle result under assetBundleName.
        /// </summary>
        private IEnumerator DownloadCoreOnCoroutine(int retryCount,
            string url,
            string assetBundleName,
            Hash128? hash,
            CancellationToken? token,
            DownloadProgressCallback progressCallback)
        {
            if (MAX_RETRY_COUNT < retryCount)
            {
                DownloadResults.Add(assetBundleName, new DownloadResult() { Error = new TimeoutException("target url is:" + url) });
                yield break;
            }
            
            using (var request = hash.HasValue
                ? UnityWebRequestAssetBundle.GetAssetBundle(url, hash.Value)
                : UnityWebRequestAssetBundle.GetAssetBundle(url))
            {
                request.timeout = TIMEOUT_SECONDS;
                
                yield return request.SendWebRequest();
                
                if (token.HasValue)
                {
                    if (token.Value.IsCancellationRequested)
                    {
                        request.Abort();
                        {
                            DownloadResults.Add(assetBundleName, new DownloadResult() { Cancelled = true });
                            yield break;
                        }
                    }
                }
                
                if ("Request timeout" == request.error)
                {
                    // Retries recurse through this method, and the nested call is the one that
                    // adds the map entry.
                    yield return DownloadCoreOnCoroutine(retryCount + 1, url, assetBundleName, hash, token, progressCallback);
                    yield break;
                }
                
                //レスポンスコードによるログ
                LogingByResponseCode(request, token);
                if (request.isNetworkError)
                {
                    DownloadResults.Add(assetBundleName, new DownloadResult() { Error = new Exception(request.error) });
                    yield break;
                }
            
                if (request.isHttpError)
                {
                    DownloadResults.Add(assetBundleName, new DownloadResult() { Error = new Exception(request.error) });
                    yield break;
                }

                var handler = request.downloadHandler as DownloadHandlerAssetBundle;
                if (handler == null)
                {
                    DownloadResults.Add(assetBundleName, new DownloadResult() { Error = new Exception("handler is null") });
                    yield break;
                }

                if (token.HasValue)
                {
                    if (token.Value.IsCancellationRequested)
                    {
                        request.Abort();
                        DownloadResults.Add(assetBundleName, new DownloadResult() { Cancelled = true });
                        yield break; 
                    }
                }

                if (null == handler.assetBundle)
                {
                    DownloadResults.Add(assetBundleName, new DownloadResult() { Error = new Exception("handler.assetBundle is null") });
                    yield break;
                }

                // Success is the only path that stores a bundle, and it is reached only after
                // every error and cancellation check has passed.
                DownloadResults.Add(assetBundleName, new DownloadResult() { AssetBundle = handler.assetBundle });
                yield break;
                
            }
        }
    }
}

/*
 * Fetches one texture from a fixed URI with UnityWebRequestTexture and returns it from an
 * awaitable method. On cancellation, timeout, network or HTTP error, or a missing texture handler,
 * it returns null instead of throwing. DownloadAsync awaits the request and then the texture
 * handler. Each wait is a WaitUntil that also ends as soon as the optional token is cancelled, and
 * a cancellation then aborts the request.
 */
using System.Threading.Tasks;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UniRx;

namespace Gemini
{
    //! テクスチャのダウンロード支援クラス
    public class TextureDownloader
    {
        //! ダウンロード対象
        private readonly string uri;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="uri">ダウンロード対象のURL</param>
        public TextureDownloader(string uri)
        {
            this.uri = uri;
        }

        /// <summary>
        /// 非同期処理 : テクスチャのダウンロード
        /// </summary>
        /// <param name="token">キャンセル</param>
        public async Task<Texture2D> DownloadAsync(CancellationToken? token = null)
        {
            using (var req = UnityWebRequestTexture.GetTexture(this.uri))
            {
                var asyncOp = req.SendWebRequest();
                // The token is nullable, so without one the wait ends only when the request
                // completes.
                await new WaitUntil(() => asyncOp.isDone || (token.HasValue && token.Value.IsCancellationRequested));

                // キャンセル
                if (token != null)
                {
                    if (token.Value.IsCancellationRequested)
                    {
                        // Aborting stops the transfer in progress before returning, and the using
                        // block then disposes the request.
                        req.Abort();
                        return null;
                    }
                }

                // タイムアウト
                if ("Request timeout" == req.error)
                {
                    return null;
                }

                // エラーチェック
                if (req.isNetworkError == true || req.isHttpError == true)
                {
                    return null;
                }

                // テクスチャ情報の抽出
                var handler = req.downloadHandler as DownloadHandlerTexture;
                if(handler == null)
                {
                    return null;
                }

                // Waits separately for the texture handler, since request completion alone is not
                // relied on to mean the texture is ready.
                await new WaitUntil(() => handler.isDone || (token.HasValue && token.Value.IsCancellationRequested));

                // キャンセル
                if (token != null)
                {
                    if (token.Value.IsCancellationRequested)
                    {
                        req.Abort();
                        return null;
                    }
                }

                return handler.texture;
            }
        }
    }
}

/*
 * Gives PagePreloaderBase the preload step for GachaPageModel. No server data is fetched, so
 * preloading completes at once.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Utility;
using Gemini.Config;
using Gemini.Resource;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.Define;
using Gemini.Resource.Cache;
using UnityEngine.Events;
using static Gemini.Config.BannerImageConfig;

namespace Gemini.Gacha
{
    /// <summary>
    /// ガチャ画面の事前読み込みに使用するページモデルの事前読み込み定義
    /// </summary>
    public class GachaPagePreloader : PagePreloaderBase<GachaPageModel>
    {
        /// <summary>
        /// 事前にサーバーから取得しておきたいデータがある場合はここに処理を記述
        /// 記述がない場合はページ遷移を実行
        /// ページモデルに事前取得データを保存する流れが基本的な流れ
        /// </summary>
        protected override Task PagePreload()
        {
            // The task has already completed, so awaiting it continues straight away and leaves
            // the page model untouched.
            return Task.CompletedTask;
        }
    }
}

/*
 * Fills the gacha banner list. AddIcon creates a banner panel from the prefab and hides it with
 * zero alpha. It registers the panel in _listBody under the view id string right away and starts
 * loading the banner sprite from an asset bundle. When the sprite arrives, the panel is
 * initialized and made visible, unless the panel or the list has been destroyed in the meantime.
 * GetPanel and Select find entries by the same string key.
 */
using GeServerAgent.Utility;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using static Gemini.Config.BannerImageConfig;
using Gemini.Config;

namespace Gemini.Gacha
{
    public class GachaBannerList : ListBase
    {
        [SerializeField] private GachaBannerIconPanel gachaBannerIconPanelPrefab;
        public override string DefaultEmptyText => string.Empty;

        /// <summary>
        /// 開催中のガチャ一覧を追加
        /// </summary>
        public GachaBannerIconPanel AddIcon(long gachaViewId, string bannerImageResourceId)
        {
            try
            {
                var imageSetting = BannerImageSetting.CreateInstance(BannerType.Gacha, bannerImageResourceId, ImageSettingBase.LoadingType.AssetBundle);

                // プレハブから生成
                var icon = Instantiate(gachaBannerIconPanelPrefab);
                // A local copy of the id that the load callback captures.
                var viewId = gachaViewId;

                // Keeps the banner invisible until its sprite is set, so no blank image shows
                // while loading.
                icon.SetBannerImageAlpha(0);

                this.LazyLoadSprite(() => imageSetting.Load(true), (sprite) =>
                {
                    // Unity's overloaded == reports destroyed objects as null, so a panel
                    // destroyed before the load finished is skipped.
                    if (icon == null || icon.gameObject == null) return;

                    // Click wiring happens only here, after the sprite has loaded.
                    icon.Initialize(viewId, sprite);

                    if (_listBody == null || _listBody.gameObject == null)
                    {
                        // 読み込み完了時に格納先のリストが破棄されている場合はアイコンを削除
                        Destroy(icon.gameObject);
                        return;
                    }

                    // Shown only after the list has been found to still exist.
                    icon.SetBannerImageAlpha(1);
                });

                // Registered before the sprite loads, so GetPanel and Select can find the panel at
                // once.
                _listBody.Add(gachaViewId.ToString(), icon);
                return icon;
            }
            catch (System.Exception ex)
            {
                GeLogger.Error(ex);
                // A bare throw rethrows the logged exception and keeps its original stack trace.
                throw;
            }
        }

        private void LazyLoadSprite(System.Func<Task<Sprite>> imageSetting, System.Action<Sprite> callBack) 
        {
            // ReturnUnit emits one value, so the async lambda runs once. Load exceptions are
            // caught and logged here and never reach AddIcon's caller.
            var disposable = Observable.ReturnUnit().Subscribe(async _ =>
            {
                try
                {
                    var sprite = await imageSetting();
                    callBack?.Invoke(sprite);
                }
                catch (System.Exception ex)
                {
                    GeLogger.Error($"[GachaBannerList] Exception {ex}");
                }
            });

            // Ties the subscription to this component's lifetime.
            disposable.AddTo(this);
        }

        /// <summary>
        /// バナー一覧から指定のパネルを取得
        /// </summary>
        public GachaBannerIconPanel GetPanel(long gachaViewId)
        {
            // Returns null when _listBody is null; the direct cast throws if the stored entry is
            // not a GachaBannerIconPanel.
            return (GachaBannerIconPanel) _listBody?.Find(gachaViewId.ToString());
        }

        public IconBase Select(long gachaViewId)
        {
            // Turns the id into the same string key that AddIcon uses.
            return base.Select(gachaViewId.ToString());
        }
    }
}

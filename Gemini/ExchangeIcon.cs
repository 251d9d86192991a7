/*
 * Shows an exchange entry as a clickable banner. Initialize wires the click callback at once and
 * starts loading the banner sprite from an asset bundle without waiting for the load to finish.
 */
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using Gemini.Resource.Cache;
using System.Threading.Tasks;
using Gemini.Config;

namespace Gemini
{
    public class ExchangeIcon : IconBase
    {
        [SerializeField] private Image banner;

        public void Initialize(GeServerAgent.Model.Entity.ViewModel.Shop.ExchangeEntity exchange, System.Action onClick)
        {
            IconButton.OnClick(_ => onClick?.Invoke());
            // ReturnUnit emits once right away, so the async load starts here but Initialize
            // returns before it completes.
            Observable.ReturnUnit()
                .Subscribe(async _ =>
                {
                    await LoadImageAsync(exchange.BannerResourceId);
                });
        }

        private async Task LoadImageAsync(string bannerResourceId)
        {
            var sprite = await BannerImageSetting.CreateInstance(BannerImageConfig.BannerType.Exchange, bannerResourceId, ImageSettingBase.LoadingType.AssetBundle)
                .Load(true);
            // The banner reference may be gone by the time the load finishes, so the sprite is
            // assigned only if it is still present.
            if (this.banner != null)
            {
                this.banner.sprite = sprite;
            }
        }

        protected override void OnSelect()
        {

        }

        protected override void OnUnselect()
        {

        }
    }
}

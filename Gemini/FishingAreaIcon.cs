/*
 * Shows one fishing area as a clickable icon. Initialize writes the area name, starts loading the
 * banner from an asset bundle into the banner image, and wires the icon button. A click passes the
 * stored area to whatever handler the owner has set on OnClick.
 */
using Gemini.Config;
using GeServerAgent.Model.Entity.ViewModel.Area;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;

namespace Gemini
{
    public class FishingAreaIcon : IconBase
    {
        [SerializeField]
        private Text areaName;

        [SerializeField]
        private Image banner;

        public AreaEntity AreaEntity { get; private set; }

        public Action<AreaEntity> OnClick { get; set; }

        public void Initialize(AreaEntity area)
        {
            areaName.text = area.Name;

            // The name text stays visible as a fallback until the banner has loaded; the
            // completion callback then hides it.
            BannerImageSetting.CreateInstance(BannerImageConfig.BannerType.Area, area.BannerImageResourceId, ImageSettingBase.LoadingType.AssetBundle)
                .LazyLoadTo(banner, true, (image) =>
                {
                    areaName.gameObject.SetActive(false);
                });

            AreaEntity = area;
            IconButton.OnClick(button =>
            {
                OnClick?.Invoke(AreaEntity);
            }, 0.5f, null);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
    }
}

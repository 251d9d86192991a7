/*
 * Shows one banner per area returned by ExpeditionService.GetEffectiveAreas each time
 * ExpeditionModel's OnShowSelectArea fires, switching the view's layer flag to this layer first.
 * Each rebuild destroys the previous banners. Locked areas get a blocker and a lock image, and
 * tapping one loads the area's missions and then opens the release-condition panel. Open areas
 * show a New badge when flagged, and tapping one opens that area's quest map.
 */
using Gemini.Config;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Expedition;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Collections.Generic;
using Gemini.Expedition;

namespace Gemini
{
    public class ExpeditionSelectAreaLayer : ViewLayerBase
    {
        public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.ExpeditionSelectArea;
        protected override UiSceneType? MySceneType => UiSceneType.Expedition;

        [SerializeField]
        private Transform panelForReduction;

        [SerializeField]

        private ExpeditionAreaBanner expeditionAreaBannerPrefab;

        [SerializeField]
        private RectTransform content;

        private List<ExpeditionAreaBanner> areaBannerList;

        protected override void ViewLayerBind(SceneModel model)
        {
            // The subscription is added to Disposables, so it lasts as long as the layer's
            // disposables do.
            model.FindModel<ExpeditionModel>().OnShowSelectArea.Subscribe(_ =>
            {
                model.View.LayerFlag = ViewLayerFlagName.ExpeditionSelectArea;
                MakeAreaBanner(model);
            }).AddTo(Disposables);
        }

        private void MakeAreaBanner(SceneModel sceneModel)
        {
            ClearBanners();
            areaBannerList = new List<ExpeditionAreaBanner>();
            var effectAreas = ExpeditionService.Instance.GetEffectiveAreas();
            var expeditionModel = sceneModel.FindModel<ExpeditionModel>();
            foreach (var area in effectAreas)
            {
                // Banners are parented to content in the order GetEffectiveAreas returns the
                // areas.
                var areaBanner = Instantiate(this.expeditionAreaBannerPrefab, this.content);
                areaBannerList.Add(areaBanner);
                // The banner image is loaded from an asset bundle using area.Resource.
                BannerImageSetting.CreateInstance(BannerImageConfig.BannerType.Expedition, area.Resource, ImageSettingBase.LoadingType.AssetBundle).LoadTo(areaBanner.Banner);

                // エリアの開放条件が満たされていない場合はロックされた表示をつける
                if (area.IsLock)
                {
                    areaBanner.ActiveBlocker(string.Empty, true);
                    areaBanner.LockImage.gameObject.SetActive(true);
                    // The handler awaits the mission lookup before deploying the panel, so the
                    // panel opens only after the missions arrive.
                    areaBanner.IconButton.OnClick(async _ =>
                    {
                        areaBanner.Select();
                        var missions = await ExpeditionService.Instance.GetMissionsByAreaOrSpot(area.Id, null);
                        await expeditionModel.DeployExpeditionReleaseConditionPanel(area.AreaName, missions, this);
                    });
                }
                else
                {
                    areaBanner.NewImage.gameObject.SetActive(area.IsNew);
                    // バナーをタップするとエリア内容を表示する
                    areaBanner.IconButton.OnClick(_ =>
                    {
                        areaBanner.Select();
                        expeditionModel.ShowQuestMap(sceneModel, new ExpeditionQuestMapLayer.ShowArg(area.Id));
                    });
                }

                // Each banner is activated only after its lock state and click handler are set.
                areaBanner.gameObject.SetActive(true);
            }
        }

        private void ClearBanners()
        {
            // Also runs before the first build, when there is nothing to clear.
            if (this.areaBannerList == null) return;
            foreach (var banner in this.areaBannerList)
            {
                // banner != null uses Unity's object comparison, which treats banners already
                // destroyed elsewhere as null, so they are skipped.
                if (banner != null && banner.gameObject != null)
                {
                    Destroy(banner.gameObject);
                }
            }
            this.areaBannerList = null;
        }

        /// <summary>
        /// Marks the banner whose Id matches as selected and every other banner as unselected.
        /// areaBannerList must already be built, since it is null before MakeAreaBanner runs and
        /// after ClearBanners.
        /// </summary>
        private void SwitchSelectBanner(long selectAreaId)
        {
            foreach (var banner in this.areaBannerList)
            {
                if (banner.Id == selectAreaId)
                {
                    banner.Select();
                }
                else
                {
                    banner.Unselect();
                }
            }
        }

        protected override Task OnEnterViewLayer(bool isFirstEnter)
        {
            return Task.CompletedTask;
        }

        protected override Task OnLeaveViewLayer()
        {
            return Task.CompletedTask;
        }
    }
}

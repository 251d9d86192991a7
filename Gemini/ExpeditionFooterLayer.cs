/*
 * Runs the footer of the pre-expedition screen: buttons to the Info page, back, the expedition
 * event panel and a help web view, plus the next point reward's item icon, required points and
 * progress bar. ViewLayerBind wires the buttons once, moves elements for screens wider than 16:9,
 * and registers UpdateDisplay as ExpeditionModel's UpdatePointRewardAction. OnEnterViewLayer
 * builds the reward icon only while pointItem is still null, but it refreshes the point text and
 * bar on every entry. UpdateDisplay rebuilds the icon as well whenever the model calls it.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using Gemini.Expedition;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using System;
using TORVATRA.Unity;
using GeServerAgent.Model;
using GeServerAgent.Model.Config;
using UniRx;
using GeServerAgent.Model.Entity.ViewModel.Expedition;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace Gemini
{
    public class ExpeditionFooterLayer : ViewLayerBase
    {
        [SerializeField]
        private Button exchangeButton;
        [SerializeField]
        private Button overViewButton;
        [SerializeField]
        private Button eventButton;
        [SerializeField]
        private Image noEventButtonImage;
        [SerializeField]
        private Text expeditionPoint;
        [SerializeField]
        private Slider rewardBar; //Pointの進捗を反映するスライダー
        [SerializeField]
        private RectTransform rewardIcon;

        private ExpeditionPointRewardEntity displayPointRewad;

        [SerializeField]
        private Image footerBackButtonImage;
        [SerializeField]
        private Button footerBackButton;
        [SerializeField]
        private Transform ExpeditionPoint;
        private BaseItemEntity pointItem; //今回出すご褒美Icon

        public override ViewLayerFlagName MyLayerFlagName =>
            ViewLayerFlagName.PreExpedition;

        protected override UiSceneType? MySceneType => UiSceneType.Expedition;

        /// <summary>
        /// Help category appended to the help page URL that overViewButton opens.
        /// </summary>
        private const long htmlHelpCategoryId = 24;
        private SceneModel sceneModel;

        // Layout
        private const float LayoutWideFooterButtonsY = -18;
        /// <summary>
        /// Used with LayoutWideFooterButtonsY in place of the scene layout's Y positions when the
        /// screen is wider than 16:9.
        /// </summary>
        private const float LayoutWideExpeditionPoint = -269;

        protected override void ViewLayerBind(SceneModel model)
        {
            sceneModel = model;

            exchangeButton.OnClick(async _ =>
            {
                await model.Loader.LoadAsync(model, DestinationPageType.Info);
            });

            footerBackButton.OnClick(async _ =>
            {
                await BackAction();
            });

            var atlas = SpriteAtlasCache.Instance.MenuAtlas;
            footerBackButtonImage.sprite = Instantiate(atlas.GetSprite("backButton"));

            // Lets the expedition model trigger a full refresh of the reward display.
            this.sceneModel.FindModel<ExpeditionModel>().UpdatePointRewardAction = UpdateDisplay;
            var eventId = ExpeditionService.Instance.GetExpeditionDisplayEventID();
            // When there is no event ID, the button gets no click handler; its graphic is hidden
            // and noEventButtonImage is shown in its place.
            if (eventId != null)
            {
                eventButton.OnClick(async _ =>
                {
                    await sceneModel.View.Events.ShowPanelEvent(this, eventId.Value);
                });
            }
            else
            {
                eventButton.targetGraphic.gameObject.SetActive(false);
                noEventButtonImage.gameObject.SetActive(true);
            }

            // Only Y changes; each element keeps its X.
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                exchangeButton.transform.localPosition = new Vector2(exchangeButton.transform.localPosition.x, LayoutWideFooterButtonsY);
                overViewButton.transform.localPosition = new Vector2(overViewButton.transform.localPosition.x, LayoutWideFooterButtonsY);
                eventButton.transform.localPosition = new Vector2(eventButton.transform.localPosition.x, LayoutWideFooterButtonsY);
                ExpeditionPoint.localPosition = new Vector2(ExpeditionPoint.localPosition.x, LayoutWideExpeditionPoint);
            }

           overViewButton.OnClick(async _ =>
           {
               // Touches on the navigation drawer stay off while the web view is open and are
               // turned back on by the dialog's close event. AddTo ends that subscription together
               // with the dialog.
               NavigationDrawer.SetTouchEnabled(false);
               
               // The v query value is the current time to the second, so opens in different
               // seconds request different URLs.
               var noticeButtonUrl = $"{RestApiConfig.Instance.BaseEndpoint}/sub_html/howto_single/sp/{htmlHelpCategoryId}?v={DateTime.Now:yyyyMMddHHmmss}";
               var inGameWebView = await DialogPrefabCache.Instance.DeployInGameWebViewDialog(this);
               inGameWebView.OnDialogClose.Subscribe(unit =>
               {
                   NavigationDrawer.SetTouchEnabled(true);
               }).AddTo(inGameWebView);
               inGameWebView.Show(noticeButtonUrl);
           });
        }

        /// <summary>
        /// Handles back in priority order: the context back action if one is set, then the view
        /// layer history, then the loader's page history. Each later step runs only when the
        /// earlier one returns false, and any exception is logged and then rethrown to the caller.
        /// </summary>
        protected async Task BackAction()
        {
            try
            {
                bool result = false;
                if (sceneModel.View.ContextBackAction != null)
                {
                    result = await sceneModel.View.ContextBackAction();
                }

                if (result == false)
                {
                    if (sceneModel.View.ViewLayerHistoryBack() == false)
                    {
                        await sceneModel.Loader.HistoryBack();
                    }
                }
            }
            catch (Exception e)
            {
                GeLogger.Error(e);
                throw;
            }
        }

        //表示調整
        protected override Task OnEnterViewLayer(bool isFirstEnter)
        {
            // rewardInfo is only read while the icon has not been built yet; pointInfo is read on
            // every entry.
            ExpeditionPointRewardEntity rewardInfo = ExpeditionService.Instance.CurrentRewardInfo();
            PreExpeditionEntity pointInfo = ExpeditionService.Instance.GetPreExPeditionInfo();
            if (this.pointItem == null)
            {
                this.pointItem = ItemService.Instance.GetMasterItem(rewardInfo.ItemType, rewardInfo.SubID, rewardInfo.Quantity);
                CommonComponentPrefabCache.Instance.MakeItemIcon(
                    rewardIcon,
                    pointItem,
                    quantityDisplay: true);
            }

            expeditionPoint.text = pointInfo.RequiredPoint.ToString();

            rewardBar.value = pointInfo.ProgressRate;
            return Task.CompletedTask;
        }

        protected override Task OnLeaveViewLayer()
        {
            return Task.CompletedTask;
        }

        //遠征時点で確認できる最も端に近い報酬画像に描写更新
        private void UpdateDisplay()
        {
            ExpeditionPointRewardEntity rewardInfo = ExpeditionService.Instance.CurrentRewardInfo();
            PreExpeditionEntity pointInfo = ExpeditionService.Instance.GetPreExPeditionInfo();

            //報酬先を今表示している報酬に変更
            this.pointItem = ItemService.Instance.GetMasterItem(rewardInfo.ItemType, rewardInfo.SubID, rewardInfo.Quantity);
            // Removes the old icon first so the new one does not sit alongside it.
            if (rewardIcon.childCount > 0)
            {
                rewardIcon.DestroyChildren();
            }
            CommonComponentPrefabCache.Instance.MakeItemIcon(
                rewardIcon,
                pointItem,
                quantityDisplay: true);

            //報酬の進捗状況を遠征時点の最も早く取れる報酬に変更更新する
            expeditionPoint.text = pointInfo.RequiredPoint.ToString();
            rewardBar.value = pointInfo.ProgressRate;
            return;
        }
    }
}

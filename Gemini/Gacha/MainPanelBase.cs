/*
 * Serves as the shared base for gacha tab panels. It holds the page model, builds a banner pager
 * and a gacha type view panel when deployed, and runs the draw flow behind the confirmation
 * dialogs. Initialize stores the model once, and subclasses supply the tab type and the refresh,
 * deploy, undeploy and draw-button hooks. OnDeploy builds the shared UI before calling
 * OnDeployPanel, and RefreshGachaBanner then fills the pager from the current gacha view entity. A
 * confirmed draw calls the server, refreshes page state by gacha and payment type, shows the
 * result dialog and raises the draw-completed event on the page model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Config;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider.Model;
using GeServerAgent.Utility;
using UniRx;
using UnityEngine;

namespace Gemini.Gacha
{
    public abstract class MainPanelBase : DeployableComponentBase
    {
        /// <summary>
        /// Prefab cloned once in OnDeploy for every tab except Today; the clone is kept in
        /// scrollPager.
        /// </summary>
        [SerializeField]
        protected ScrollPager scrollPagerPrefab = default;

        /// <summary>
        /// Prefab cloned by MakePageAsync for each banner page, parented under the pager.
        /// </summary>
        [SerializeField]
        protected GachaViewPage gachaViewPagePrefab = default;

        /// <summary>
        /// Stays null on the Today tab, which is what makes RefreshGachaBanner and
        /// ResetPageScrollInterval do nothing there.
        /// </summary>
        protected ScrollPager scrollPager = default;

        /// <summary>
        /// Set only by the first Initialize call; every draw, lineup and notes handler reads the
        /// current gacha from it.
        /// </summary>
        protected GachaPageModel PageModel { get; private set; }

        /// <summary>
        /// Created by OnDeploy and cleared by OnUndeploy, so each deploy cycle builds and wires a
        /// new type view panel.
        /// </summary>
        private GachaTypeViewPanel _gachaTypeViewPanel = default;

        private bool _initialized = default;

        /// <summary>
        /// Chooses the pager, layout margins and lineup behavior in OnDeploy and whether banners
        /// are built.
        /// </summary>
        protected abstract GachaTabType GachaTabType { get; }

        /// <summary>
        /// Runs once per instance: later calls return at once and keep the first model, even if a
        /// different one is passed.
        /// </summary>
        public void Initialize(GachaPageModel pageModel)
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;

            PageModel = pageModel;
            // Tutorial mode is switched off before OnInitialize runs, so subclass setup sees the
            // non-tutorial state.
            PageModel.Tutorial.isTutorial = false;
            OnInitialize();
        }

        protected abstract void OnInitialize();

        /// <summary>
        /// Called again by the draw flow after a step-up draw so the subclass can redraw with the
        /// reloaded step entity.
        /// </summary>
        public async Task Refresh() => await OnRefresh();

        protected abstract Task OnRefresh();

        protected async Task RefreshGachaBanner()
        {
            // Since scrollPager is only created in OnDeploy, a call made before deployment also
            // returns here without building anything.
            if (GachaTabType == GachaTabType.Today || scrollPager == null)
            {
                return;
            }

            var pages = new List<RectTransform>();
            if (PageModel.CurrentGachaViewEntity.Pages.Any())
            {
                // Pages are built one at a time in descending Priority; for priorities 1, 3, 2 the
                // pager gets them in the order 3, 2, 1.
                foreach (var page in PageModel.CurrentGachaViewEntity.Pages.OrderByDescending(p => p.Priority))
                {
                    var pageRect = await MakePageAsync(page.ResourceId, page.UnitId);
                    // A null page means the pager went away during the load; the method returns
                    // without calling SetPages, so the pager's page list is not replaced.
                    if (pageRect == null || pageRect.gameObject == null)
                    {
                        return;
                    }
                    pages.Add(pageRect);
                }
            }
            else
            {
                // With no page entries a single banner is built from BannerResourceId with no unit
                // id attached.
                var pageRect = await MakePageAsync(PageModel.CurrentGachaViewEntity.BannerResourceId, null);
                if (pageRect == null || pageRect.gameObject == null)
                {
                    return;
                }
                pages.Add(pageRect);
            }
            scrollPager.SetPages(pages);
        }

        /// <summary>
        /// Loads the banner sprite from an asset bundle, then clones a page under the pager and
        /// returns its RectTransform, or null when the pager no longer exists.
        /// </summary>
        private async Task<RectTransform> MakePageAsync(string resourceId, long? unitId)
        {
            var sprite = await BannerImageSetting.CreateInstance(BannerImageConfig.BannerType.Gacha, resourceId, ImageSettingBase.LoadingType.AssetBundle).Load(true);
            // The pager is checked after the await because the panel can be torn down while the
            // sprite loads; Unity's overloaded == reports destroyed objects as null.
            if (scrollPager == null || scrollPager.gameObject == null)
            {
                return null;
            }

            var page = Instantiate(gachaViewPagePrefab, scrollPager.transform);
            // The page gets this panel's interval reset and unit detail methods as callbacks, plus
            // the UI camera.
            page.Initialize(sprite, unitId, ResetPageScrollInterval, ShowUnitDetailDialog, SceneModel.Camera.Ui);
            return page.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Guarded because it is handed to pages as a callback and can run when there is no pager,
        /// as on the Today tab.
        /// </summary>
        public void ResetPageScrollInterval()
        {
            if (scrollPager != null)
            {
                scrollPager.ResetInterval();
            }
        }

        /// <summary>
        /// Builds an empty unit entity for the id and opens a read-only detail dialog; nothing is
        /// shown when the service returns null.
        /// </summary>
        public void ShowUnitDetailDialog(long unitId)
        {
            var unitEntity = UnitService.Instance.CreateEmptyUnitEntity(unitId, 1, 1);

            if (unitEntity != null)
            {
                SceneModel.View.ShowDialog(new DetailDialogArgs() { unit = unitEntity, dataId = unitEntity.PlayerUnitId, dataType = DetailDataType.PlayerUnit, editable = false });
            }
        }

        /// <summary>
        /// The OK callback is built first and the parameters second; because the lambda captures
        /// the variable confirmationDialogParam, by the time OK runs it sees the finished
        /// parameters and passes them to the result dialog.
        /// </summary>
        public virtual async Task ShowConfirmationDialog(GachaPaymentEntity payment, long beforeAmount, long afterAmount)
        {
            GachaConfirmationDialog.ShowParameterType confirmationDialogParam = default;
            // This async lambda is an Action, so nothing awaits it; every exception is caught
            // inside and sent to ExceptionHandler instead of reaching the dialog.
            var onClickOkAction = new Action<GachaPaymentEntity, long?>(async (_payment, unitId) =>
            {
                try
                {
                    // For AnniversaryFixedGacha the whole body is skipped and pressing OK does
                    // nothing here.
                    if (!PageModel.CurrentGachaViewEntity.GachaType.Equals(GachaType.AnniversaryFixedGacha))
                    {
                        // One draw unless paid with an item, in which case the count comes from
                        // PageModel.nextGachaDrawCount.
                        var drawCount = 1;
                        if (payment.PaymentMethodType == GachaPaymentMethodType.Item)
                        {
                            drawCount = PageModel.nextGachaDrawCount;
                        }
                        GachaDrawResultEntity drawResult = null;
                        long? stepUpId = null;
                        // A step-up id is sent only for step-up gachas; other gachas pass null.
                        if (PageModel.CurrentGachaViewEntity.IsStepUpGacha)
                        {
                            stepUpId = PageModel.CurrentGachaViewEntity.GachaStepUpId;
                        }

                        // Tutorial draws use the tutorial endpoint, which takes no payment, count
                        // or step-up id.
                        if (PageModel.Tutorial.isTutorial)
                        {
                            drawResult = await GeServerAgent.ServerProvider.Model.Gacha.DrawTutorialGacha();
                        }
                        else
                        {
                            drawResult = await PageModel.DrawGachaAsync(_payment, drawCount, null, stepUpId);

                            // An item past its usage limit shows a message and ends the flow
                            // before any refresh, result dialog or completion event.
                            if (drawResult.ItemUsageState == ItemUsageState.OverUseLimit)
                            {
                                SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。", null);
                                return;
                            }
                        }

                        var isAvailableGachaDraw = true;
                        var isStepUpGachaDraw = false;
                        // A step-up draw reloads the current step from the service, stores it in
                        // the page model and refreshes the panel; the payment-specific refresh
                        // below is then skipped.
                        if (PageModel.CurrentGachaViewEntity.GachaType == GachaType.StepUpGacha)
                        {
                            var stepUpGachaEntity = await GachaService.Instance.LoadCurrentStepGacha(PageModel.CurrentGachaViewEntity.GachaStepUpId);
                            PageModel.SetStepUpGachaEntity(PageModel.CurrentGachaViewEntity.GachaStepUpId, stepUpGachaEntity);
                            isAvailableGachaDraw = false;
                            isStepUpGachaDraw = true;
                            await Refresh();
                        }
                        if (isAvailableGachaDraw)
                        {
                            switch (_payment.PaymentMethodType)
                            {
                                // For these payment types Complete is cleared, a page refresh is
                                // started, and the flow waits until Complete is true again, so the
                                // result dialog opens only after the refresh; if Complete is never
                                // set the wait never ends.
                                case GachaPaymentMethodType.Gems:
                                case GachaPaymentMethodType.Jewel:
                                case GachaPaymentMethodType.Coin:
                                case GachaPaymentMethodType.OneGachaTicket:
                                    PageModel.Complete = false;
                                    PageModel.GachaPageRefresh();
                                    await new WaitUntil(() => PageModel.Complete);
                                    break;
                                // Friend-point draws set the step-up flag too, so
                                // InvokeGachaDrawCompleted receives true as in the step-up case.
                                case GachaPaymentMethodType.FriendPoint:
                                    PageModel.RefreshFriendPoint();
                                    isStepUpGachaDraw = true;
                                    break;
                                case GachaPaymentMethodType.Item:
                                    PageModel.RefreshGachaTicketList();
                                    break;
                            }
                        }

                        // Deployed only after the refreshes above finish; it receives the draw
                        // result, count, page model and the confirmation parameters.
                        var resultDialog = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaResultDialog(this);

                        var onCloseAction = new Action(() =>
                        {
                        });
                        resultDialog.Show(new GachaResultDialog.ShowParameterType()
                        {
                            OnClose = onCloseAction,
                            DrawResult = drawResult,
                            ConfirmDialogParam = confirmationDialogParam,
                            DrawCount = drawCount,
                            GachaPageModel = PageModel,
                        });
                        // Raised after the result dialog is shown, with the flag chosen by gacha
                        // and payment type above.
                        PageModel?.InvokeGachaDrawCompleted(isStepUpGachaDraw);
                        drawResult = null;
                    }
                }
                catch (Exception e)
                {
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                }
            });

            // IsTutorial is read when the dialog opens, not when OK is pressed.
            confirmationDialogParam = new GachaConfirmationDialog.ShowParameterType(payment, PageModel)
            {
                OnClickOk = onClickOkAction,
                BeforeAmount = beforeAmount,
                AfterAmount = afterAmount,
                IsTutorial = PageModel.Tutorial.isTutorial,
            };

            // The dialog comes from the prefab cache, which is passed this panel, and is shown
            // with the finished parameters.
            var confirmationDialog = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaConfirmationDialog(this);
            confirmationDialog.Show(confirmationDialogParam);
        }

        /// <summary>
        /// Reruns a draw with the same steps as ShowConfirmationDialog, but starts it from the OK
        /// button of a message dialog rather than from the confirmation dialog.
        /// </summary>
        public async Task ShowForceDrowConfirmDialog(GachaPaymentEntity payment, long beforeAmount, long afterAmount)
        {
            GachaConfirmationDialog.ShowParameterType confirmationDialogParam = default;
            // Takes no arguments, so the draw uses the payment passed to this method.
            var onClickOkAction = new Action(async () =>
            {
                try
                {
                    if (!PageModel.CurrentGachaViewEntity.GachaType.Equals(GachaType.AnniversaryFixedGacha))
                    {
                        var drawCount = 1;
                        if (payment.PaymentMethodType == GachaPaymentMethodType.Item)
                        {
                            drawCount = PageModel.nextGachaDrawCount;
                        }
                        GachaDrawResultEntity drawResult = null;
                        long? stepUpId = null;
                        if (PageModel.CurrentGachaViewEntity.IsStepUpGacha)
                        {
                            stepUpId = PageModel.CurrentGachaViewEntity.GachaStepUpId;
                        }

                        if (PageModel.Tutorial.isTutorial)
                        {
                            drawResult = await GeServerAgent.ServerProvider.Model.Gacha.DrawTutorialGacha();
                        }
                        else
                        {
                            drawResult = await PageModel.DrawGachaAsync(payment, drawCount, null, stepUpId);

                            if (drawResult.ItemUsageState == ItemUsageState.OverUseLimit)
                            {
                                SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。", null);
                                return;
                            }
                        }

                        var isAvailableGachaDraw = true;
                        var isStepUpGachaDraw = false;
                        if (PageModel.CurrentGachaViewEntity.GachaType == GachaType.StepUpGacha)
                        {
                            var stepUpGachaEntity = await GachaService.Instance.LoadCurrentStepGacha(PageModel.CurrentGachaViewEntity.GachaStepUpId);
                            PageModel.SetStepUpGachaEntity(PageModel.CurrentGachaViewEntity.GachaStepUpId, stepUpGachaEntity);
                            isAvailableGachaDraw = false;
                            isStepUpGachaDraw = true;
                            await Refresh();
                        }
                        if (isAvailableGachaDraw)
                        {
                            switch (payment.PaymentMethodType)
                            {
                                case GachaPaymentMethodType.Gems:
                                case GachaPaymentMethodType.Jewel:
                                case GachaPaymentMethodType.Coin:
                                case GachaPaymentMethodType.OneGachaTicket:
                                    PageModel.Complete = false;
                                    PageModel.GachaPageRefresh();
                                    await new WaitUntil(() => PageModel.Complete);
                                    break;
                                case GachaPaymentMethodType.FriendPoint:
                                    PageModel.RefreshFriendPoint();
                                    isStepUpGachaDraw = true;
                                    break;
                                case GachaPaymentMethodType.Item:
                                    PageModel.RefreshGachaTicketList();
                                    break;
                            }
                        }

                        var resultDialog = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaResultDialog(this);

                        var onCloseAction = new Action(() =>
                        {
                        });
                        resultDialog.Show(new GachaResultDialog.ShowParameterType()
                        {
                            OnClose = onCloseAction,
                            DrawResult = drawResult,
                            ConfirmDialogParam = confirmationDialogParam,
                            DrawCount = drawCount,
                            GachaPageModel = PageModel,
                        });
                        PageModel?.InvokeGachaDrawCompleted(isStepUpGachaDraw);
                        drawResult = null;
                    }
                }
                catch (Exception e)
                {
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                }
            });

            // These parameters are only handed to the result dialog; the message dialog below is
            // what starts the draw.
            confirmationDialogParam = new GachaConfirmationDialog.ShowParameterType(payment, PageModel)
            {
                OnClickOk = null,
                BeforeAmount = beforeAmount,
                AfterAmount = afterAmount,
                IsTutorial = PageModel.Tutorial.isTutorial,
            };
            SceneModel.View.ShowMessageDialog("ガチャ再実行",
                "前回に実行されたガチャがエラーにより\r\n正しく行われませんでした。\r\n失敗したガチャを改めて実行いたします。",
                onClickOkAction);
        }

        /// <summary>
        /// Builds the shared pager and type view panel once per deploy cycle, then lets the
        /// subclass deploy its own content.
        /// </summary>
        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            if (scrollPager == null && GachaTabType != GachaTabType.Today)
            {
                // The pager is placed as the first sibling so later children of the panel render
                // above it; it is not recreated on later deploys because OnUndeploy keeps it.
                scrollPager = Instantiate(scrollPagerPrefab, transform);
                scrollPager.transform.SetAsFirstSibling();
                scrollPager.GetComponent<RectTransform>().SetStretchAnchor(new Vector2(2f, 0f));
            }

            if (_gachaTypeViewPanel == null)
            {
                // Default placement is right-anchored with 20 margins; AnnFixGacha and Today
                // change the margins below.
                var gachaTypeViewLayout = new LayoutOption()
                {
                    UseRightAnchor = true,
                    MarginRight = 20,
                    MarginTop = 20
                };

                switch (GachaTabType)
                {
                    case GachaTabType.AnnFixGacha:
                        gachaTypeViewLayout.MarginRight = -45;
                        break;
                    case GachaTabType.Today:
                        gachaTypeViewLayout.MarginTop = 30;
                        gachaTypeViewLayout.MarginRight = -20;
                        break;
                }

                _gachaTypeViewPanel = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaTypeViewPanel(
                    this,
                    gachaTypeViewLayout);
                // Gacha data for this tab is loaded before the lineup and notes handlers are
                // attached.
                await _gachaTypeViewPanel.LoadGachaData(GachaTabType);

                switch (GachaTabType)
                {
                    case GachaTabType.Today:
                        // The Today tab has no lineup, so its button is hidden and no lineup
                        // handler is set.
                        _gachaTypeViewPanel.LineupButton.gameObject.SetActive(false);
                        break;
                    case GachaTabType.Box:
                        // Box gachas show the box lineup using the target content of the current
                        // box entity.
                        _gachaTypeViewPanel.OnClickLineup = async () =>
                        {
                            var lineupDialog = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaBoxLineupDialog(this);
                            var showParameter = new GachaBoxLineupDialog.ShowParameterType()
                            {
                                GachaBoxContentEntity = PageModel.GetCurrentGachaBoxEntity().TargetGachaBoxContent,
                            };
                            lineupDialog.Show(showParameter);
                        };
                        break;
                    default:
                        _gachaTypeViewPanel.OnClickLineup = async () =>
                        {
                            try
                            {
                                var lineupDialog = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaLineupDialog(this);
                                var showParameter = new GachaLineupDialog.ShowParameterType()
                                {
                                    OnClickClose = () =>
                                    {
                                        lineupDialog.Hide();
                                    },
                                    PaymentId = PageModel.CurrentGachaViewEntity.GachaPayment.First().PaymentId,
                                };
                                lineupDialog.Show(showParameter);
                                await lineupDialog.Refresh();
                            }
                            catch (Exception e)
                            {
                                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                            }
                        };
                        break;
                }

                _gachaTypeViewPanel.OnClickNotes = () =>
                {
                    // With no current gacha the notes button does nothing.
                    if (PageModel.CurrentGacha != null)
                    {
                        // Joining a one-element array gives back the warning text, with null
                        // turned into an empty string; <br> tags then become newlines, and empty
                        // text opens no dialog.
                        string[] warningTextLines = { PageModel.CurrentGachaViewEntity.WarningText };
                        var warningText =
                            string.Join(Environment.NewLine, warningTextLines)
                                .Replace("<br>", "\n");
                        if (!string.IsNullOrEmpty(warningText))
                        {
                            SceneModel.View.ShowMessageDialog("注意事項", warningText, () => { }, null, true,
                                TextAnchor.MiddleLeft, ParagraphLayout.AnchorX.Left);
                        }
                    }
                };
            }

            // Runs last, so subclasses can rely on the pager and type view panel already existing.
            await OnDeployPanel();
        }

        protected abstract Task OnDeployPanel();

        protected abstract void OnUndeployPanel();

        public override void OnUndeploy()
        {
            // Only the type view panel is dropped; scrollPager and the initialized flag are kept,
            // so a redeploy reuses the pager and skips Initialize.
            _gachaTypeViewPanel = null;
            OnUndeployPanel();
        }

        /// <summary>
        /// Each subclass starts its own draw for the pressed button type, for example through
        /// ShowConfirmationDialog.
        /// </summary>
        public abstract Task OnClickGachaDrawButton(GachaButtonType buttonType);
    }
}

/*
 * Shows the units a chosen-unit draw can target and opens a confirmation dialog when one is
 * clicked. OnPanelDeploy sets up the lineup list and the close button. LoadLineupData, run from
 * the owning dialog's Refresh, then fetches the lineup for a payment and installs the unit click
 * handler. The handler reads TicketAmount and AfterAmount when a unit is clicked, not when the
 * handler is installed.
 */
using System;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using static GeServerAgent.ServerProvider.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Gacha
{
    /// <summary>
    /// 指定召喚ダイアログパネル
    /// </summary>
    public class GachaChoosenDialogPanel : DialogPanelBase<GachaChoosenDialog, GachaChoosenDialog.ShowParameterType>
    {
        /// <summary>
        /// Set from the owning dialog's parameter, and run by the close button.
        /// </summary>
        public Action OnClickClose { get; set; }

        [SerializeField] private RectTransform lineupScrollAreaRoot;
        [SerializeField] private Button closeButton;

        private GachaLineupList _gachaLineupList;

        /// <summary>ダイアログを閉じる時のアニメーションを有効にする</summary>
        public override bool UseDialogFrame => true;
        /// <summary>
        /// Passed to the confirmation dialog as its before amount.
        /// </summary>
        public long TicketAmount { get; set; }
        public long AfterAmount { get; set; }

        public async Task LoadLineupData(GachaPaymentEntity payment, Action<GachaPaymentEntity, long?> action)
        {
            //未所持を含んだ完全な召喚対象リストを準備
            var lineup = await GeServerAgent.ServerProvider.Model.Gacha.LoadCurrentGachaLineup(payment.PaymentId);

            _gachaLineupList?.LoadLineupList(lineup);

            // Pads the lineup to at least four entries with zero-probability rows. For example, 2
            // units become 2 placeholders plus the 2 real ones.
            var listCount = lineup.Count;
            while (listCount < 4)
            {
                var blankEntry = new GachaLineupEntity {Probability = 0f};
                lineup.Add(blankEntry);
                listCount++;
            }

            var gachaModel = SceneModel.FindModel<GachaPageModel>();
            // Replaces the previous handler on each load, so only the latest payment and action
            // are used.
            _gachaLineupList.OnClickUnit = async unitEntity =>
            {
                var confirmDialog = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaChoosenConfirmationDialog(this);
                // Hide is passed as OnClick, so pressing OK in the confirmation also hides this
                // selection dialog.
                confirmDialog.Show(
                    new GachaChoosenConfirmationDialog.ShowParameterType(payment)
                    {
                        GachaPageModel = SceneModel.FindModel<GachaPageModel>(),
                        OnClick = _parentDialog.Hide,
                        OnClickOk = action,
                        UnitId = (long)unitEntity.UnitId,
                        BeforeAmount = TicketAmount,
                        AfterAmount = AfterAmount
                    });
            };

        }

        private void Bind()
        {
            // The button does not hide the panel itself. Closing depends entirely on the handler
            // the caller supplies.
            closeButton.OnClick(_ => { OnClickClose?.Invoke(); });
        }

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Set on every deploy, outside the one-time setup below.
            Title = "選択可能なユニット";

            // The lineup list is deployed and the close button bound only once per deploy, to
            // avoid duplicate handlers.
            if (null == _gachaLineupList)
            {
                // The list width is read from the scroll area's rect at deploy time, so the list
                // matches that area's width.
                _gachaLineupList = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaLineupList(this,
                    new ListLayoutOption
                    {
                        Width = (int) lineupScrollAreaRoot.rect.width,
                    }, lineupScrollAreaRoot);

                Bind();
            }
        }

        protected override void OnPanelUndeploy()
        {
            _gachaLineupList = null;

            OnClickClose = null;
        }
    }
}

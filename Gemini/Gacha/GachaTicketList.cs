/*
 * Lists owned gacha tickets, one icon per payment, keyed by the payment id string. Each icon's
 * buttons open the lineup dialog or start a single or ten draw. A draw first clamps the count to
 * the tickets owned, then shows either a unit-choice dialog or a plain confirmation. Both dialogs
 * share one OK handler that performs the draw, updates the ticket count and opens the result
 * dialog. FindIcon and GetGatchaTicketSum read back the registered icons.
 */
using UniRx;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Gacha
{
    public class GachaTicketList : ListBase
    {
        [SerializeField] private GachaTicketIconPanel gachaTicketIconPrefab;        // ガチャチケットアイコンプレファブ

        public override string DefaultEmptyText { get => "ガチャチケットを所持していません"; }

        public async Task<GachaTicketIconPanel> AddIcon(CurrentTicketGachaEntity ticketGacha, GachaPageModel pageModel)
        {
            var payment = ticketGacha.GachaPayment;

            GachaTicketIconPanel icon = GameObject.Instantiate(gachaTicketIconPrefab);
            // Loading is awaited before handlers are attached and the icon is added to the list.
            await icon.LoadGachaTicketIconPanel(ticketGacha, this);

            icon.OnClickLineup = async () =>
            {
                var lineupDialog = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaLineupDialog(this);
                // Closing undeploys the lineup dialog rather than only hiding it.
                lineupDialog.Show(new GachaLineupDialog.ShowParameterType() { OnClickClose = () => { lineupDialog.Undeploy(true); }, PaymentId = payment.PaymentId });
            };

            icon.OnClickGacha = async () =>
            {
                await ShowConfirnationDialog(ticketGacha, 1, pageModel, icon);
            };
            
            icon.OnClickContinuityGacha = async () =>
            {
                await ShowConfirnationDialog(ticketGacha, 10, pageModel, icon);
            };

            // This string key is the id that FindIcon expects.
            _listBody.Add(payment.PaymentId.ToString(), icon);

            return icon;
        }

        protected async Task ShowConfirnationDialog(CurrentTicketGachaEntity ticketGacha, int drawCount, GachaPageModel pageModel, GachaTicketIconPanel icon)
        {
            // Shortens multi draws to the owned quantity when at least one ticket is held, so with
            // 4 tickets a ten draw becomes 4 and leaves 0. With 0 tickets nothing is clamped, and
            // the next check rejects the draw.
            if (GachaConst.SingleDrawCount < drawCount && drawCount > ticketGacha.PossessionQuantity && ticketGacha.PossessionQuantity > 0)
            {
                drawCount = ticketGacha.PossessionQuantity;
            }

            long beforeAmount = ticketGacha.PossessionQuantity;
            // The remainder is computed here, before confirmation, and the OK handler later
            // applies this value instead of reading the quantity again.
            long afterAmount = ticketGacha.PossessionQuantity - drawCount;

            if (afterAmount < 0)
            {
                SceneModel.View.ShowConfirmDialog("確認", "チケットが足りません");
                return;
            }

            GachaConfirmationDialog.ShowParameterType confirmationDialogParam = null;

            {
                var gachaPageModel = this.SceneModel.FindModel<GachaPageModel>();
                // Stores the count on the page model before any dialog opens.
                gachaPageModel.nextGachaDrawCount = drawCount;

                // The handler captures the confirmationDialogParam variable, not its current null
                // value, so by the time it runs it sees the object assigned below.
                Action<GachaPaymentEntity, long?> onClickOk = async (GachaPaymentEntity _payment, long? unitId) =>
                {
                    try
                    {
                        var drawResult = await gachaPageModel.DrawGachaAsync(_payment, drawCount, unitId);

                        // An expired result returns before any ticket count is changed.
                        if (drawResult.ItemUsageState == ItemUsageState.Expired)
                        {
                            SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。");
                            return;
                        }

                        // Sets the local entity and the icon text to the precomputed remainder,
                        // then asks the page model to refresh the ticket list.
                        ticketGacha.PossessionQuantity = (int)afterAmount;
                        icon.reWritePossessionQuantity((int)afterAmount);
                        
                        pageModel.RefreshGachaTicketList();

                        var resultDialog = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaResultDialog(this);

                        Action action = () => { };

                        // The result dialog gets the confirmation parameters for another draw,
                        // except for choose-type gachas, where IsOnceAgain is false.
                        resultDialog.Show(new GachaResultDialog.ShowParameterType()
                        {
                            OnClose = action,
                            DrawResult = drawResult,
                            DrawCount = drawCount,
                            ConfirmDialogParam = confirmationDialogParam,
                            GachaPageModel = pageModel,
                            IsOnceAgain = ticketGacha.GachaType != GachaType.Choose
                        });

                        // Signals completion only after the result dialog has been shown.
                        gachaPageModel.InvokeGachaDrawCompleted(false);
                    }
                    catch (Exception e)
                    {
                        // Any failure lands here; a failed draw request leaves the ticket count
                        // unchanged because the update comes after it.
                        SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                    }
                };

                confirmationDialogParam = new GachaConfirmationDialog.ShowParameterType(ticketGacha.GachaPayment, pageModel)
                {
                    OnClickOk = onClickOk,
                    BeforeAmount = beforeAmount,
                    AfterAmount = afterAmount
                };

                // Choose-type gachas go through the choice dialog, which receives the same OK
                // handler and amounts; other types show the confirmation dialog with the prepared
                // parameters.
                if (ticketGacha.GachaType == GachaType.Choose)
                {
                    var choosenDialog = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaChoosenDialog(this);
                    
                    choosenDialog.Show(new GachaChoosenDialog.ShowParameterType()
                    {
                        TicketAmount = beforeAmount,
                        AfterAmount = afterAmount,
                        OnClickClose = () => { choosenDialog.Hide(); },
                        Payment = ticketGacha.GachaPayment,
                        OnClickOk = onClickOk
                    });
                    
                    // The choice dialog is refreshed only after Show has been called.
                    await choosenDialog.Refresh();
                }
                else
                {
                    var dialog = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaConfirmationDialog(this);
                    dialog.Show(confirmationDialogParam);
                }
            }
        }

        public GachaTicketIconPanel FindIcon(string id)
        {
            IconBase gachaTicketIconPanel = _listBody.Find(id);

            if (gachaTicketIconPanel != null)
            {
                // The cast throws InvalidCastException if the entry under this id is some other
                // IconBase type.
                return (GachaTicketIconPanel)gachaTicketIconPanel;
            }
            else
            {
                return null;
            }
        }

        public int GetGatchaTicketSum()
        {
            int sum = 0;
            foreach (var item in _listBody.IconMap.Values)
            {
                // Entries that are not ticket panels, or that have no ticket entity, give null and
                // are skipped.
                var amount = (item as GachaTicketIconPanel)?.TicketGacha?.PossessionQuantity;

                if (amount != null)
                {
                    sum += (int)amount;
                }
            }
            return sum;
        }
    }
}

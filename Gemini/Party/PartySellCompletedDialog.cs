/*
 * Shows the outcome of a party sale. Deploy creates the panel from the serialized prefab the first
 * time and keeps it. Each show then scales the panel on screens wider than 16:9 and hands the
 * before and after money and the sale price to the panel's Refresh.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Money;

namespace Gemini.Party
{
    public class PartySellCompletedDialog : DialogComponentBase<PartySellCompletedDialog.ShowParameter>
    {
        /// <summary>
        /// Carries the money snapshots from before and after the sale, plus the price the sale
        /// brought in. The panel reads all three fields.
        /// </summary>
        public class ShowParameter
        {
            public MoneyEntity BeforeMoney;

            public MoneyEntity AfterMoney;

            public long SellPrice;
        }

        PartySellCompletedDialogPanel _dialogPanel;

        protected override void OnDialogShow(ShowParameter param)
        {
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                _dialogPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }
            
            _dialogPanel?.Refresh(param);
        }

        protected override void OnDialogHide()
        {
        }

        [UnityEngine.SerializeField]
        PartySellCompletedDialogPanel dialogPanelPrefab;

        protected override async Task OnDialogDeploy()
        {
            if (null == _dialogPanel)
            {
                _dialogPanel = await this.dialogPanelPrefab.Deploy(
                    this.dialogPanelPrefab,
                    this,
                    new Gemini.LayoutOption(),
                    null
                );
            }
        }

        protected override void OnDialogUndeploy()
        {
        }

        public System.Action OnOk;

        public System.Action OnCancel;
    }
}

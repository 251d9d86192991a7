/*
 * Fills the sale-result panel. Refresh writes the before and after amounts of gold, gold coins and
 * silver coins into paired text fields, and formats the sale price through a config label. Deploy
 * sets the fixed title and gold label and wires the close button to hide the owning dialog.
 */
using System.Threading.Tasks;

namespace Gemini.Party
{
    public class PartySellCompletedDialogPanel : DialogPanelBase<PartySellCompletedDialog, PartySellCompletedDialog.ShowParameter>
    {
        public override bool UseDialogFrame
        {
            get { return true; }
        }

        /// <summary>
        /// Called by the dialog on every show, so all six money texts and the amount are rewritten
        /// each time. BeforeMoney and AfterMoney are read without null checks, so the caller must
        /// fill both.
        /// </summary>
        public void Refresh(PartySellCompletedDialog.ShowParameter showParameter)
        {
            var beforeMoney = showParameter.BeforeMoney;
            var afterMoney = showParameter.AfterMoney;
            var sellPrice = showParameter.SellPrice;

            this.possessionGoldBeforeText.text = beforeMoney.Gold.ToString();
            this.rarityGoldCoinBeforeText.text = beforeMoney.GoldCoins.ToString();
            this.raritySilverCoinBeforeText.text = beforeMoney.SilverCoins.ToString();

            // 金額の取得
            this.amountGoldText.text = Gemini.Config.PartySellDialogConfig.GetAmountLabel(sellPrice);

            this.possessionGoldAfterText.text = afterMoney.Gold.ToString();
            this.rarityGoldCoinAfterText.text = afterMoney.GoldCoins.ToString();
            this.raritySilverCoinAfterText.text = afterMoney.SilverCoins.ToString();
        }


        [UnityEngine.SerializeField]
        UnityEngine.UI.Text amountGoldText;

        [UnityEngine.SerializeField]
        UnityEngine.UI.Text possessionGoldLabel;

        [UnityEngine.SerializeField]
        UnityEngine.UI.Text possessionGoldBeforeText;
        [UnityEngine.SerializeField]
        UnityEngine.UI.Text possessionGoldAfterText;

        [UnityEngine.SerializeField]
        UnityEngine.UI.Text rarityGoldCoinBeforeText;
        [UnityEngine.SerializeField]
        UnityEngine.UI.Text rarityGoldCoinAfterText;

        [UnityEngine.SerializeField]
        UnityEngine.UI.Text raritySilverCoinBeforeText;
        [UnityEngine.SerializeField]
        UnityEngine.UI.Text raritySilverCoinAfterText;

        [UnityEngine.SerializeField]
        UnityEngine.UI.Button closeButton;

        /// <summary>
        /// Runs at deploy rather than at each show, so the title and label are set once per panel.
        /// </summary>
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            this.Title = "売却完了";

            this.possessionGoldLabel.text = "所持ゴルト";

            // The panel doesn't close itself: it asks its parent dialog to Hide. The 0.5f is
            // passed through to the button's OnClick helper along with the handler.
            this.closeButton.OnClick(b => this._parentDialog.Hide(), 0.5f);

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}

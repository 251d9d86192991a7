/*
 * Sets up and wires a frameless confirmation dialog for finishing a creation at once by paying
 * gems. Show draws the product icon, name and description and a gem icon with the required count.
 * It enables OK only when the player's total gems cover that count, and stores the OK callback.
 * OnPanelDeploy wires the buttons: OK runs the stored callback and then hides the parent dialog,
 * while Cancel only hides it. The buttons read the callback when clicked, so Show only has to run
 * before a click.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource.Cache;
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;

namespace Gemini
{
    public class CreationCompleteImmediatelyDialogPanel :
        DialogPanelBase<CreationCompleteImmediatelyDialog, CreationCompleteImmediatelyDialog.ShowParameter>
    {
        public override bool UseDialogFrame
        {
            get
            {
                return false;
            }
        }

        [SerializeField] private Text _recipeNameText;
        [SerializeField] private Text _descrption;
        [SerializeField] private RectTransform _itemIconArea;
        [SerializeField] private GameObject _requireItemsRoot;
        [SerializeField] private Button _okButton;
        [SerializeField] private Button _cancelButton;

        private Action _onOk;

        public async Task Show(CreationCompleteImmediatelyDialog.ShowParameter p)
        {
            // Long-click is turned off on the product icon created in _itemIconArea.
            SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance
                .MakeItemIcon(_itemIconArea, p.Recipe.DefaultItem).IsLongClickable = false;

            // 製造物
            _recipeNameText.text = p.Recipe.Name;
            _descrption.text = p.Recipe.DefaultItem.Description;

            // 消費アイテム
            var masterGem = ServerProvider.Model.Item.GetMasterItem(
                    ItemType.IndeterminateItem, 0L, p.RequiredGemCount);
            SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance
                .MakeItemIcon(_requireItemsRoot.GetComponent<RectTransform>(), masterGem)
                .ShowItemQuantity(true);

            // Equal counts pass: with 30 gems and a cost of 30 the button is enabled, and with 29
            // it is not.
            _okButton.interactable = (MoneyService.Instance.GetMoneyEntity().TotalGems >= p.RequiredGemCount);

            this._onOk = p.OnOK;
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            _okButton.OnClick(btn =>
            {
                // Null-conditional, so if Show never set a callback, OK still hides the dialog.
                _onOk?.Invoke();
                _parentDialog.Hide();
            });
            _cancelButton.OnClick(btn =>
            {
                _parentDialog.Hide();
            });

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}

/*
 * A confirmation panel shown before a sortie, with a key-item icon and a meal icon. Callers fill
 * these icons with SetKeyItem and SetMeal. The OK and close buttons are exposed as properties, and
 * this class adds no listeners to them. Deploying the panel only sets the dialog title.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Item;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class SallyConfirmDialogPanel : DialogPanelBase<SallyConfirmDialog, SallyConfirmDialog.ShowParameter>
    {
        [SerializeField]
        private ItemSelectIcon selectedKeyItem;
        [SerializeField]
        private CookingSelectIcon selectedMeal;
        [SerializeField]
        private Button okButton;
        [SerializeField]
        private Button closeButton;

        // 選択中のアイテムを表示するIcon
        public ItemSelectIcon SelectedKeyItem { get { return selectedKeyItem; } }
        public CookingSelectIcon SelectedMeal { get { return selectedMeal; } }
        // OKボタン
        public Button OkButton { get { return okButton; } }
        // 戻るボタン
        public Button CloseButton { get { return closeButton; } }

        public override bool UseDialogFrame { get { return true; } }

        public void SetKeyItem(QuestOpenItemEntity openItem)
        {
            // openItem must be non-null, since its Item is read here without a check.
            selectedKeyItem.Initialize(openItem.Item);
            // The count shown is the quest's needed quantity, not what is held.
            selectedKeyItem.SetNumInfo(true, "個使用", (openItem.NeedQuantity).ToString());
        }

        public void SetMeal(MealEntity meal)
        {
            // With no meal the icon root is hidden and a placeholder label is shown in its place.
            selectedMeal.ItemIconRoot.SetActive(meal != null);
            // 選択状態であれば料理情報を、未選択であれば文言を表示
            if (meal == null)
            {
                selectedMeal.CookingName = "料理未選択";
                // Returning early skips Initialize, so the hidden icon is not refilled when no
                // meal is chosen.
                return;
            }

            selectedMeal.Initialize(meal.Item);
        }

        protected override void OnPanelUndeploy()
        {
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // The title is set again on every deploy.
            Title = "出撃前確認";
            return Task.CompletedTask;
        }
    }
}

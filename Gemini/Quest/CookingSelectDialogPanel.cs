/*
 * Lays out the meal dialog's content: it finds its owning CookingSelectDialog, wires the close
 * button and deploys a grid list, which AddIcon later fills. The first entry is a "clear
 * selection" icon that either reports null to a caller callback or clears the quest meal. Each
 * meal icon gets a click handler that, only while an expedition model exists, opens a lazily
 * deployed quantity dialog that closes the parent when done.
 */
using UnityEngine;
using System.Threading.Tasks;
using UnityEngine.UI;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Item;
using System;
using Gemini.Expedition;
using Gemini.Resource.Cache;

namespace Gemini.Quest
{
    public class CookingSelectDialogPanel : DialogPanelBase<CookingSelectDialog, CookingSelectDialog.ShowParameter>
    {
        // 戻るボタンのプレファブ
        [SerializeField]
        private Button closeButton;
        // アイテム一覧コンテナ
        private QuestIconGridList _iconList;
        // パネルを所持するダイアログ
        private CookingSelectDialog _dialog;

        [SerializeField]
        private MealQuantitySelectDialog mealQuantitySelectDialog;

        private MealQuantitySelectDialog _mealQuantitySelectDialog;


        // ----- オーバーライド -----
        public override bool UseDialogFrame { get { return true; } }

        private string title = "料理選択";


        override protected async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            this.Title = this.title;

            // Assumes the panel sits directly under a CookingSelectDialog in the hierarchy;
            // _dialog is needed later for RemoveCookingSelect.
            var dialog = gameObject.transform.parent.GetComponent<CookingSelectDialog>();

            _dialog = dialog;

            closeButton.OnClick(button =>
            {
                dialog.Hide();
            });

            // Pixel sizes of the scrolling grid inside the dialog frame.
            ListLayoutOption listLayout = new ListLayoutOption
            {
                Width = 513,
                MarginTop = 70,
                MarginBottom = 110,
                MarginLeft = 51,
                SpacingScrollbarForSide = 12,
            };

            _iconList = await ListPrefabCache.Instance.DeployQuestIconGridList(this, listLayout);
        }

        override protected void OnPanelUndeploy()
        {
        }

        /// <summary>
        /// Requires OnPanelDeploy to have finished, because _iconList is created there.
        /// </summary>
        public void AddIcon(List<QuestIconBase> iconList, Action<long?, int?> onDecideFood, Dictionary<long, BaseItemEntity> needFoods)
        {
            // Clearing first means repeated shows do not stack duplicate icons.
            _iconList.Clear();

            _iconList.AddCookingSelectTopIcon().OnClick = () =>
            {
                // With a callback, "no meal" is reported as null id and null quantity and the
                // dialog closes; without one, the quest model's meal is cleared instead.
                if (onDecideFood != null)
                {
                    onDecideFood(null, null);
                    _parentDialog.Hide();
                    return;
                }
                _dialog.RemoveCookingSelect();
            };

            foreach (var icon in iconList)
            {
                _iconList.AddIcon(icon);

                // Each icon passed in is expected to carry a CookingSelectIcon component.
                CookingSelectIcon selectIcon = icon.GetComponent<CookingSelectIcon>();

                Func<Button, Task> onClicked = async button =>
                {
                    await OnClickExpeditionCooking(selectIcon.Id, onDecideFood, needFoods);
                };
                selectIcon.IconButton.OnClick(onClicked);
            }
        }

        private async Task OnClickExpeditionCooking(long mealID, Action<long?, int?> onDecideFood, Dictionary<long, BaseItemEntity> needFoods)
        {
            //遠征
            if (SceneModel.FindModel<ExpeditionModel>() != null)
            {
                // The quantity dialog is deployed on first use only and reused afterwards.
                if (_mealQuantitySelectDialog == null)
                {
                    //数量選択ダイアログの初期化
                    _mealQuantitySelectDialog = await MealQuantitySelectDialog.DeployAsDialog<MealQuantitySelectDialog>(mealQuantitySelectDialog, this);
                }
                // The trailing callback closes the parent dialog after a quantity is decided.
                _mealQuantitySelectDialog.Show(new MealQuantitySelectDialog.ShowParameter(
                    mealID, needFoods,
                    onDecideFood, () =>
                    {
                        this._parentDialog.Hide();
                    })
                    );
            }
        }

        public void CookingInfoDialogHide()
        {
            _parentDialog.Hide();
        }
    }
}

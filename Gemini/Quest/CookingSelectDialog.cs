/*
 * Builds the meal-selection dialog: after deploying its panel once, each show lists the player's
 * visible meals as icons and hands them to the panel. Clicking an icon sets the quest model's
 * current meal unless the dialog is in remaining mode, and a detail button opens an ability dialog
 * that can also pick the meal. Foods already required by the caller are hidden unless more are
 * held than needed. OnDialogDeploy must run before OnDialogShow, since showing writes into the
 * deployed panel.
 */
using UniRx;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource.Cache;
using Gemini.Expedition;
using GeServerAgent.Model.Entity.ViewModel.Expedition;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using System.Collections.Generic;
using System;
using GeServerAgent.Utility;

namespace Gemini.Quest
{
    public class CookingSelectDialog : PageDialogComponentBase<QuestModel, CookingSelectDialog.ShowParameter>
    {
        [SerializeField]
        private CookingSelectDialogPanel _cookingSelectDialogPanelPrefab;
        private CookingSelectDialogPanel _cookingSelectDialogPanel;

        /// <summary>
        /// Deployed again on every detail-button press and overwritten here; nothing else reads it.
        /// </summary>
        private ItemAbilityDetailDialog _cookingDetailDialog = null;

        /// <summary>
        /// Not read or invoked by any code here.
        /// </summary>
        internal Action<long> OnDetailButton { get; set; }

        // ----- オーバーライド -----
        override protected void OnDialogShow(ShowParameter param)
        {
            List<QuestIconBase> icons = new List<QuestIconBase>();

            CookingSelectIcon cookingIcon = SingletonMonoBehaviour<QuestComponentPrefabCache>.Instance.CookingSelectIcon;

            // Meals whose item reports IsShow() false are skipped before any icon is created.
            foreach (MealEntity meal in ItemService.Instance.GetAllMeals())
            {
                if (!meal.Item.IsShow())
                {
                    continue;
                }

                var icon = Instantiate(cookingIcon);
                icon.Initialize(meal.Item);

                // In remaining mode an icon click does nothing here, so selection is left to
                // handlers the panel attaches.
                icon.IconButton.OnClick(button =>
                {
                    if (!param.IsRemainingDialog)
                    {
                        PageModel.currentMeal.Value = meal;
                        Hide();
                    }
                });

                icon.DetailButton.OnClick(button =>
                {
                    ShowCookingDetailDialog(meal);
                });

                // An icon is listed only when more are held than needed; with Quantity 3 and a
                // NeedFoods entry of 3 it is left out, while 4 keeps it.
                var needFood = param.NeedFoods != null && param.NeedFoods.ContainsKey(meal.Item.Id) ? param.NeedFoods[meal.Item.Id] : null;
                if (needFood == null || meal.Item.Quantity > needFood.Quantity)
                    icons.Add(icon);
            }

            _cookingSelectDialogPanel.AddIcon(icons, param.OnDecideFood, param.NeedFoods);
        }

        override protected void OnDialogHide()
        {
        }

        override protected async Task OnDialogDeploy()
        {
            // The panel is deployed and cached once, so later deploys reuse it.
            if (_cookingSelectDialogPanel == null)
            {
                var panel = await _cookingSelectDialogPanelPrefab.Deploy<CookingSelectDialogPanel>(_cookingSelectDialogPanelPrefab, this, new LayoutOption { MarginTop = 35 });
                _cookingSelectDialogPanel = panel;

                // Screens wider than 16:9 get the panel scaled by the shared wide-screen factor.
                if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
                {
                    _cookingSelectDialogPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                }
            }
        }

        override protected void OnDialogUndeploy()
        {
        }

        public class ShowParameter
        {
            public Dictionary<long, BaseItemEntity> NeedFoods;
            public Boolean IsRemainingDialog { get; }
            public Action<long?, int?> OnDecideFood { get; }

            public ShowParameter(Dictionary<long, BaseItemEntity> needFoods = null, bool isRemaining = false, Action<long?, int?> onDecideFood = null)
            {
                IsRemainingDialog = isRemaining;
                OnDecideFood = onDecideFood;
                // The dictionary is copied so later edits to the caller's map do not change it;
                // the item entities themselves are shared.
                NeedFoods = needFoods == null ? null : new Dictionary<long, BaseItemEntity>(needFoods);
            }
        }

        protected async void ShowCookingDetailDialog(MealEntity meal)
        {
            // Runs as async void, so exceptions from deployment are not observed by the button
            // handler that starts it.
            _cookingDetailDialog = await DialogPrefabCache.Instance.DeployItemAbilityDetailDialog(this);

            var param = new ItemAbilityDetailDialog.ShowParameter
            {
                Item = meal.Item,
                OnSelectCallback = item =>
                {
                    // The selected item is turned into a meal entity before being stored, and this
                    // dialog closes behind the detail dialog.
                    SceneModel.FindModel<QuestModel>().currentMeal.Value = ItemService.Instance.MakeMeal(item);
                    Hide();
                }
            };
            _cookingDetailDialog.Show(param);
        }

        public void RemoveCookingSelect()
        {
            // With no current meal there is nothing to clear, so the dialog just closes.
            if (PageModel.currentMeal.Value == null)
            {
                GeLogger.Debug("PageModel.currentMeal.Value:");
                Hide();
                return;

            }
            GeLogger.Debug("PageModel.currentMeal.Value:" + PageModel.currentMeal.Value);
            PageModel.currentMeal.Value = null;
            Hide();
        }

        private void RemoveCurrentMeal(MealEntity meal)
        {

        }
    }
}

/*
 * Hosts a MealQuantitySelectPanel and forwards each show's parameters to it. The panel is deployed
 * on the first deploy and resized for wide screens. Every show calls the panel's Initialize with
 * the meal ID, the callbacks and the meals in NeedMeals.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Item;
using Gemini.Config;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Expedition;
using Gemini.Expedition;

namespace Gemini
{
    public class MealQuantitySelectDialog : PageDialogComponentBase<QuestModel, MealQuantitySelectDialog.ShowParameter>
    {
        [SerializeField]
        private MealQuantitySelectPanel MealQuantitySelectPanel;

        private MealQuantitySelectPanel _mealQuantityPanel;

        protected override async Task OnDialogDeploy()
        {
            // Later deploys reuse the panel that was already created.
            if (null == _mealQuantityPanel)
            {
                _mealQuantityPanel = await MealQuantitySelectPanel.Deploy(MealQuantitySelectPanel, this);
                ScreenUtil.TryResizeForWiderScreen(_mealQuantityPanel.transform);
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameter param)
        {
            SetDialogInfo(param.MealID, param.OnDecideFood, param.OnDialogHide, param.NeedMeals);
            return;
        }

        protected override void OnDialogUndeploy()
        {
        }

        /// <summary>
        /// Needs OnDialogDeploy to have run first, since _mealQuantityPanel is null until then.
        /// </summary>
        public void SetDialogInfo(long mealID, Action<long?, int?> onDecideFood, Action onDialogHide, Dictionary<long, BaseItemEntity> needMeals)
        {
            this._mealQuantityPanel.Initialize(mealID, onDecideFood, onDialogHide, needMeals);
            return;
        }

        /// <summary>
        /// Arguments for one show of the dialog. NeedMeals holds, per item ID, the quantity the
        /// panel subtracts from the owned amount, and OnDecideFood receives the chosen meal ID and
        /// count.
        /// </summary>
        public class ShowParameter
        {
            public long MealID { get; }
            public Dictionary<long, BaseItemEntity> NeedMeals { get; }

            public Action<long?, int?> OnDecideFood { get; }
            public Action OnDialogHide { get; }

            public ShowParameter(
                long id,
                Dictionary<long, BaseItemEntity> needMeals,
                Action<long?, int?> onDecideFood,
                Action onDialogHide)
            {
                MealID = id;
                // Copies the dictionary so later changes to the caller's dictionary do not reach
                // it; the entity objects inside are shared, not copied.
                NeedMeals = needMeals == null
                    ? null
                    : new Dictionary<long, BaseItemEntity>(needMeals);
                OnDecideFood = onDecideFood;
                OnDialogHide = onDialogHide;
            }
        }
    }
}

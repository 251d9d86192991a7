/*
 * A confirmation dialog before a sally. On deploy it creates its panel from the prefab once, wires
 * the panel's close button to Hide, and scales the panel on screens wider than 16:9. Each Show
 * passes the quest key item and the meal to the panel.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Item;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Gemini
{
    public class SallyConfirmDialog : DialogComponentBase<SallyConfirmDialog.ShowParameter>
    {
        [SerializeField]
        protected SallyConfirmDialogPanel dialogPanelPrefab;

        protected SallyConfirmDialogPanel _dialogPanel;
        public SallyConfirmDialogPanel DialogPanel { get { return _dialogPanel; } }

        protected override async Task OnDialogDeploy()
        {
            // The panel and its close subscription are created only on the first deploy, so later
            // deploys reuse them without adding more handlers.
            if (_dialogPanel == null)
            {
                _dialogPanel = await dialogPanelPrefab.Deploy<SallyConfirmDialogPanel>(
                    dialogPanelPrefab,
                    this,
                    new LayoutOption());

                _dialogPanel.CloseButton.OnClick(_ =>
                {
                    Hide();
                });
            }
            // Runs on every deploy; on narrower screens the panel's scale is left unchanged.
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                _dialogPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameter args)
        {
            _dialogPanel.SetKeyItem(args.QuestItem);
            _dialogPanel.SetMeal(args.Meal);
        }

        protected override void OnDialogUndeploy()
        {
        }

        public class ShowParameter
        {
            public QuestOpenItemEntity QuestItem;
            public MealEntity Meal;
            /// <summary>
            /// The two callbacks are not set by the constructor and must be assigned separately;
            /// OnDialogShow reads only QuestItem and Meal.
            /// </summary>
            public Action QuestItemDialogOpen;
            public Action MealDialogOpen;
            public ShowParameter(QuestOpenItemEntity questItem, MealEntity meal)
            {
                QuestItem = questItem;
                Meal = meal;
            }
        }
    }
}

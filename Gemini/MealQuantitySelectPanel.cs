/*
 * Dialog panel for choosing how many of one meal to use. Initialize looks up the meal item and
 * shows its icon, name and current count. It then binds plus and minus buttons that keep the count
 * between 0 and a limit, and a decide button that reports the meal ID and count and then calls
 * onDialogHide. Cancel hides the parent dialog, and the dimmer fades it out.
 */
using Gemini.Config;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Expedition;
using GeServerAgent.Model.Entity.ViewModel.Item;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Service;
using Gemini.Expedition;

namespace Gemini
{
    public class MealQuantitySelectPanel : DialogPanelBase<MealQuantitySelectDialog, MealQuantitySelectDialog.ShowParameter>
    {
        public override bool UseDialogFrame { get { return true; } }

        [SerializeField]
        private Text mealName;

        [SerializeField]
        private Text mealCountText;

        /// <summary>
        /// Shared by the plus, minus and decide handlers, and shown in mealCountText.
        /// </summary>
        private int mealCountNum = 0;

        [SerializeField]
        private Button plusButton; //食事のクオンティティを上げるボタン

        [SerializeField]
        private Button minusButton;　//食事のクオンティティを下げるボタン

        [SerializeField]
        private Button cancelButton; //キャンセルボタン

        [SerializeField]
        private Button decideButton; //決定ボタン

        [SerializeField]
        private RectTransform mealPos;

        private DialogDimmerButton _dimmer;

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = "料理数量";
            // キャンセルボタンで画面を戻す
            cancelButton.OnClick(_ =>
            {
                _parentDialog.Hide();
            });

            if (null == _dimmer)
            {
                // Deployed only on the first panel deploy; tapping it calls FadeOut on the parent
                // dialog.
                _dimmer = await DialogPrefabCache.Instance.DeployDialogDimmerButton(this);
                _dimmer.OnClick = () =>
                {
                    _parentDialog.FadeOut();
                };
            }
        }

        protected override void OnPanelUndeploy()
        {
        }

        public void Initialize(long mealID, Action<long?, int?> onDecideFood, Action onDialogHide, Dictionary<long, BaseItemEntity> needMeals)
        {
            var mealItem = ItemService.Instance.GetItem(ItemType.Item, mealID, null);
            SetDisplayInfo(mealItem);
            Bind(mealItem, mealID, onDecideFood, onDialogHide, needMeals);
            return;
        }

        //Meal情報をUIに反映
        private void SetDisplayInfo(BaseItemEntity itemInfo)
        {
            CommonComponentPrefabCache.Instance.MakeItemIcon(mealPos, itemInfo, quantityDisplay: true);
            mealName.text = itemInfo.Name;
            mealCountText.text = mealCountNum.ToString();
            return;
        }

        //各UIのアクションを指定
        private void Bind(BaseItemEntity itemInfo, long mealID, Action<long?, int?> onDecideFood, Action onDialogHide, Dictionary<long, BaseItemEntity> needMeals)
        {
            // The upper bound is the smaller of the cooking limit and the owned quantity minus any
            // quantity held in needMeals for this item. Owning 5 with 2 held gives 3; with a
            // cooking limit of 2, the count stops at 2.
            int limitCount = this.SceneModel.FindModel<ExpeditionModel>().LimitCookingNum;
            // A null dictionary, a missing key or a null entry all count as nothing held, so the
            // full owned quantity is usable.
            bool noReservation = needMeals == null || !needMeals.ContainsKey(itemInfo.Id) || needMeals[itemInfo.Id] == null;
            int limitQuantity = noReservation == true ? itemInfo.Quantity : itemInfo.Quantity - (needMeals[itemInfo.Id]).Quantity;

            plusButton.OnClick(_ =>
            {
                if (limitQuantity > mealCountNum && limitCount > mealCountNum)
                {
                    ++mealCountNum;
                    mealCountText.text = mealCountNum.ToString();
                }
            });

            minusButton.OnClick(_ =>
            {
                // Keeps the count from going below zero.
                if (mealCountNum > 0)
                {
                    --mealCountNum;
                    mealCountText.text = mealCountNum.ToString();
                }
            });

            var pageDialogViewLayer = DialogPrefabCache.Instance.GetPageDialogViewLayer();

            this.decideButton.OnClick(_ =>
            {
                // Passes the meal ID and the count, which may be 0, before the hide callback runs.
                onDecideFood?.Invoke((long?)mealID, mealCountNum);
                onDialogHide?.Invoke();
            });

            return;
        }
    }
}

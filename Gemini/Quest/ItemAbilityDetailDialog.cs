/*
 * Shows a dialog describing one item and the abilities it carries, with an optional select button.
 * OnDialogDeploy builds the panel from the serialized prefab once. OnDialogShow then fills that
 * panel: SetItem sets the header, the item's type picks which service supplies the abilities, and
 * each ability becomes one icon. When a callback is given, the select button hides the dialog and
 * hands the item back. OnDialogShow dereferences the panel field, so the deploy step must have run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Utility;
using Gemini.Resource;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Service;

namespace Gemini.Quest
{
    public class ItemAbilityDetailDialog : DialogComponentBase<ItemAbilityDetailDialog.ShowParameter>
    {
        public class ShowParameter
        {
            internal BaseItemEntity Item;
            /// <summary>
            /// Optional. When null, this dialog adds no click handler to the select button.
            /// </summary>
            internal Action<BaseItemEntity> OnSelectCallback;
        }

        [SerializeField] private ItemAbilityDetailDialogPanel _itemAbilityDetailDialogPanelPrefab;

        /// <summary>
        /// Created by OnDialogDeploy and used by every later show. It stays null until the deploy
        /// finishes.
        /// </summary>
        private ItemAbilityDetailDialogPanel _itemAbilityDetailDialogPanel;

        /// <summary>
        /// ダイアログが表示される際に、一度のみ呼ばれる
        /// </summary>
        protected override void OnDialogShow(ShowParameter param)
        {
            var questModel = SceneModel.FindModel<QuestModel>();

            var toggleIconList = new List<ToggleIcon>();

            var foldableList = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.FoldableList;
            var abilityDetailPrefab = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.AbilityDetail;
            // Runs before the type switch, so an unsupported item still gets its title, text and
            // icon before the method returns early.
            _itemAbilityDetailDialogPanel.SetItem(param.Item);
            var abilityList = new List<GeServerAgent.Model.Entity.ViewModel.Ability.AbilityEntity>();
            switch (param.Item.ItemType)
            {
                case GeServerAgent.Model.Entity.Define.ItemType.Accessory:
                    var accessorySpecAbilities = AccessoryService.Instance.GetAccessorySpecAbilities(param.Item.Id);
                    abilityList.AddRange(accessorySpecAbilities);
                    break;
                // Ingredients add no abilities, so the panel's list stays empty and shows its
                // empty-list text.
                case GeServerAgent.Model.Entity.Define.ItemType.Ingredients:
                    break;
                case GeServerAgent.Model.Entity.Define.ItemType.Dish:
                    var mealSpecAbilities = ItemService.Instance.GetMealSpecAbilities(param.Item.ItemType, param.Item.Id);
                    abilityList.AddRange(mealSpecAbilities);
                    break;
                // Any other type logs an error and returns, leaving no ability icons and no select
                // handler.
                default:
                    GeLogger.Error("Not support item type : " + param.Item.ItemType.ToString());
                    return;
            }
            // One call per ability; each call appends one icon to the panel's list in service
            // order.
            foreach (var ability in abilityList)
            {
                _itemAbilityDetailDialogPanel.SetAbilityList(ability);
            }

            // 「装備する」ボタン
            if (param.OnSelectCallback != null)
            {
                _itemAbilityDetailDialogPanel.SelectButton.OnClick(_ =>
                {
                    // Hide is called before the callback, so the item is handed back after the
                    // dialog has been asked to close.
                    Hide();
                    param.OnSelectCallback.Invoke(param.Item);
                });
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override async Task OnDialogDeploy()
        {
            // The null check makes later deploys reuse the first panel instead of creating
            // another.
            if (_itemAbilityDetailDialogPanel == null)
            {
                _itemAbilityDetailDialogPanel =
                    await _itemAbilityDetailDialogPanelPrefab.Deploy(_itemAbilityDetailDialogPanelPrefab, this, new LayoutOption());
            }
        }

        protected override void OnDialogUndeploy()
        {
        }
    }
}

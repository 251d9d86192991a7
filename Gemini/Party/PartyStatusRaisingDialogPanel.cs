/*
 * Keeps the list of materials chosen for raising one unit's stats, capped at 20 entries, and shows
 * an icon for each under selectedRoot. LoadUnitPanel sets the base unit and must come before the
 * other calls, which all read BaseEntity. Every add, remove or reset pushes a fresh
 * SelectedStatusRaisingInformation to the page model's detail panel and refreshes the material
 * selector for the unit's BattleAttribute. Tapping a selected icon removes one entry with that ID,
 * and the same ID may be selected more than once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Threading.Tasks;
using UnityEngine.UI;
using UniRx;
using System.Linq;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;

namespace Gemini.Party
{
    public class PartyStatusRaisingDialogPanel : DialogPanelBase<PartyStatusRaisingDialog, PartyStatusRaisingDialog.ShowParameter>
    {
        public override bool UseDialogFrame => true;

        [SerializeField] private PartyStatusRaisingMaterialSelectorPanel materialSelector;

        [SerializeField] private RectTransform selectedRoot;

        [SerializeField]
        private StatusRaisingLimitOverConfirmDialog limitOverConfirmDialog;

        public UnitEntity BaseEntity { get; set; }

        [SerializeField] private Button resetButton;

        /// <summary>
        /// Other code can observe this list through OnSelectedItemListChange. Each entry owns its
        /// icon GameObject, which must be destroyed when the entry leaves the list.
        /// </summary>
        private ReactiveCollection<SelectedStatusRaisingItem> _selectedItemList =
            new ReactiveCollection<SelectedStatusRaisingItem>();

        public IReadOnlyReactiveCollection<SelectedStatusRaisingItem> OnSelectedItemListChange =>
            _selectedItemList;

        /// <summary>
        /// Returns a snapshot copy, so changes made to it do not reach the selection.
        /// </summary>
        public List<SelectedStatusRaisingItem> SelectedItemList => _selectedItemList.ToList();

        private int MaxSelectedCount => 20;

        /// <summary>
        /// Once 20 entries are held, SelectMaterial silently ignores further picks.
        /// </summary>
        private bool HasMaxSelected => _selectedItemList.Count >= MaxSelectedCount;

        private PartyPageModel PartyPageModel { get; set; }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            PartyPageModel = SceneModel.FindModel<PartyPageModel>();

            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                // On wider screens the panel is also moved to a fixed position after scaling.
                ScreenUtil.SetPosition(gameObject, new Vector3(255, -320, 0));
            }

            resetButton.OnClick(_ => { ResetSelection(); });

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
        }

        private void ResetSelection()
        {
            // Icons are destroyed before Clear, since after clearing, the list no longer holds
            // their references.
            foreach (var item in _selectedItemList)
            {
                Destroy(item.LeftDisplayGameObject);
            }

            _selectedItemList.Clear();
            var partyModel = SceneModel.FindModel<PartyPageModel>();
            // After Clear the ID list is always empty, so the detail panel receives an empty
            // selection for BaseEntity.
            var selectedInformation = new SelectedStatusRaisingInformation(_selectedItemList.Select(item =>
                    item.MaterialId)
                .ToList(), BaseEntity);
            partyModel.StatusRaisingPanel.ShowUnitDetailPanel(selectedInformation);

            materialSelector.UpdateMaterialPanels(BaseEntity.BattleAttribute);
        }

        // 現在選んでいるマテリアルのIDを返す
        public IReadOnlyCollection<long> GetSelectedMaterialIdList()
        {
            // An empty selection yields a new empty list rather than null.
            if (_selectedItemList.Count <= 0)
            {
                return new List<long>();
            }

            return _selectedItemList
                .Select(material =>
                    (material.MaterialId))
                .ToList();
        }

        public List<long> GetSelectedMaterialIdListByRaisingStatusType(StatusRaisingType type)
        {
            if (_selectedItemList.Count <= 0)
            {
                return new List<long>();
            }

            // Same as GetSelectedMaterialIdList, but keeps only entries whose Type matches the
            // given type.
            return _selectedItemList
                .Where(material => material.Type == type)
                .Select(
                    material =>
                        (material.MaterialId))
                .ToList();
        }

        // ユニットパネルをロードする
        public void LoadUnitPanel(UnitEntity baseUnit)
        {
            BaseEntity = baseUnit;
            materialSelector.Initialize(BaseEntity.BattleAttribute);
            Refresh();
        }

        // ユニットパネルをリフレッシュする
        private void Refresh()
        {
            // Both steps push the detail panel and update the selector; after the reset, the
            // selection is empty.
            ResetSelection();
            UpdateSelectionMaterial();
        }

        private void UpdateSelectionMaterial()
        {
            var root = SceneModel.FindModel<PartyPageModel>();
            var info = new SelectedStatusRaisingInformation(GetSelectedMaterialIdList(), BaseEntity);
            root.StatusRaisingPanel.ShowUnitDetailPanel(info);

            materialSelector.UpdateMaterialPanels(BaseEntity.BattleAttribute);
        }

        public void SelectMaterial(StatusRaisingItemEntity item)
        {
            // When the selection is full, the pick is dropped without any message.
            if (HasMaxSelected)
            {
                return;
            }

            // The icon is built here, so it exists for as long as the entry stays in the list.
            var entry = new SelectedStatusRaisingItem
            {
                MaterialId = item.Id,
                LeftDisplayGameObject = MakeMaterialIcon(item, selectedRoot).gameObject,
                Type = item.StatusType
            };
            _selectedItemList.Add(entry);

            UpdateSelectionMaterial();
        }

        public void UnselectMaterial(IItemEntity item)
        {
            // Only the first entry with the ID is removed; if none matches, index is null and
            // nothing changes.
            var index =
                AlgoUtil.FirstIndex(_selectedItemList, material => material.MaterialId == item.Id);

            if (index != null)
            {
                Destroy(_selectedItemList[index.Value].LeftDisplayGameObject);
                _selectedItemList.RemoveAt(index.Value);

                UpdateSelectionMaterial();
            }
        }

        private ItemIcon MakeMaterialIcon(StatusRaisingItemEntity item, Transform parent)
        {
            var itemIcon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(parent, item);
            // Clicking the icon unselects by the clicked item's ID.
            itemIcon.OnClick = _item => { UnselectMaterial(_item); };

            return itemIcon;
        }

        /// <summary>
        /// 指定したアイテムIDの選択数を取得する
        /// </summary>
        public int GetSelectedMaterialCount(long materialId)
        {
            // Duplicates are counted, so choosing the same item three times gives 3.
            return _selectedItemList.Count(material => material.MaterialId == materialId);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and exceptions are not returned to them.
        /// Input is blocked only while the dialog deploys and is lifted right after Show, before
        /// the player answers. Confirming adds the item through SelectMaterial, which still applies
        /// the 20-entry cap; cancelling does nothing. limitOverPoint is passed to the dialog
        /// unchanged.
        /// </summary>
        public async void ShowLimitOverConfirmDialog(StatusRaisingItemEntity item, int limitOverPoint)
        {
            SceneModel.View.NonAnimationBlock = true;

            var dialog = await DialogComponentBase<StatusRaisingLimitOverConfirmDialog.ShowParameter>
                .DeployAsDialog<StatusRaisingLimitOverConfirmDialog>(limitOverConfirmDialog, this, null, null);

            var showParameter = new StatusRaisingLimitOverConfirmDialog.ShowParameter(() =>
            {
                SelectMaterial(item);
            }, () => { }, limitOverPoint);

            dialog.Show(showParameter);
            dialog.Refresh();

            SceneModel.View.NonAnimationBlock = false;
        }
    }
}

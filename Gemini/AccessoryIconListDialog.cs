/*
 * Hosts an accessory icon panel inside a dialog. On deploy it creates the panel once from the
 * prefab and keeps it until undeploy. On show it gives the panel the caller's refresh callback,
 * unit and full parameter object, then has it build icons in list or enhance mode according to
 * DialogType. On hide it brings the DetailModel view back to the front when the scene has one.
 */
using static Gemini.Util;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// 装備変更ダイアログに表示するアクセサリアイコンを活性/非活性にするためのダイアログ
    /// </summary>
    public class AccessoryIconListDialog : DialogComponentBase<AccessoryIconListDialog.ShowParameterType>
    {
        public class ShowParameterType
        {
            public AccessoryEntity BaseEquipment { get; set; } //ベース装備。装備可能アイテム一覧の取得用
            public Action<AccessoryEntity> OnRefresh { get; set; } //アイコン内の用途ダイアログから帰ってきた時に反映するためのメソッド
            /// <summary>
            /// Decides which panel builder runs on show; BaseEquipment is passed to both builders.
            /// </summary>
            public DialogType DialogType { get; set; }
            public UnitEntity Unit { get; set; }
            public string Title { get; set; }
            public bool isWeapon { get; set; }
        }


        #region SerializeFields

        [SerializeField] private AccessoryIconListDialogPanel accessoryIconListDialogPanelPrefab;

        #endregion

        #region Privates

        private AccessoryIconListDialogPanel _accessoryIconListDialogPanel;
        private AccessoryIconListDialog.ShowParameterType _param;

        #endregion

        protected override async Task OnDialogDeploy()
        {
            // The null check lets a repeated deploy reuse the existing panel; only undeploy clears
            // it, so the next deploy after that builds a new one.
            if (_accessoryIconListDialogPanel == null)
            {
                _accessoryIconListDialogPanel = await accessoryIconListDialogPanelPrefab.Deploy<AccessoryIconListDialogPanel>(
                    accessoryIconListDialogPanelPrefab, this, new LayoutOption());
            }
        }


        protected override void OnDialogHide() {
            // The null-conditional calls make hide do nothing when there is no scene model or it
            // holds no DetailModel.
            var detailModel = SceneModel?.FindModel<DetailModel>();
            detailModel?.ViewFront();
        }

        protected override void OnDialogUndeploy()
        {
            _accessoryIconListDialogPanel = null;
        }

        /// <summary>
        /// Being async void, this returns to the caller at the first await, so the icon build
        /// cannot be awaited by whoever shows the dialog.
        /// </summary>
        protected override async void OnDialogShow(ShowParameterType param)
        {
            _param = param;
            if (_accessoryIconListDialogPanel != null)
            {
                // These values are set on the panel before the icon build below starts.
                _accessoryIconListDialogPanel.OnRefresh = param.OnRefresh;
                _accessoryIconListDialogPanel.selectedUnit = param.Unit;
                _accessoryIconListDialogPanel.parameter = param;
            }

            // A DialogType other than List or Enhance builds no icons.
            switch (param.DialogType)
            {
                case DialogType.List:
                    await _accessoryIconListDialogPanel.CreateListIcons(param.BaseEquipment, param.Unit);
                    break;
                case DialogType.Enhance:
                    await _accessoryIconListDialogPanel.CreateEnhanceIcons(param.BaseEquipment);
                    break;
            }
        }


        //アイコンのタイプ
        public enum DialogType
        {
            List,    //一覧
            Enhance  //強化
        }
    }
}

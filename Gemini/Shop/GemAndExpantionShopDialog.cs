/*
 * Hosts the gem and expansion purchase panel, building it from its prefab on the first deploy and
 * passing the show parameters to its Refresh. ShowParameterType chooses between confirmation and
 * result display through IsConfirm and holds a callback that takes no arguments.
 */
using GeServerAgent.Model.Entity.ViewModel.Shop;
using System;
using GeServerAgent;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Shop
{
    /// <summary>
    /// ダイアログのロジック部分
    /// </summary>
    public class GemAndExpantionShopDialog : DialogComponentBase<GemAndExpantionShopDialog.ShowParameterType>
    {
        [SerializeField]
        private GemAndExpantionShopDialogPanel gemAndExpantionShopDialogPanelPrefab;
        private GemAndExpantionShopDialogPanel _gemAndExpantionShopDialogPanel;

        /// <inheritdoc />
        protected async override Task OnDialogDeploy()
        {
            // The panel is built only while no reference is held. OnDialogUndeploy clears the
            // reference so the next deploy builds it again.
            if (null == _gemAndExpantionShopDialogPanel)
            {
                // デプロイイベント後処理
                _gemAndExpantionShopDialogPanel = await gemAndExpantionShopDialogPanelPrefab.Deploy(gemAndExpantionShopDialogPanelPrefab, this, new LayoutOption());
            }
        }
        /// <inheritdoc />
        protected override void OnDialogHide()
        {
            // 非表示前処理
        }
        /// <inheritdoc />
        protected override void OnDialogShow(ShowParameterType param)
        {
            // 表示前処理
            if (null != _gemAndExpantionShopDialogPanel)
            {
                // If a show arrives before the panel exists, the parameters are not used.
                _gemAndExpantionShopDialogPanel.Refresh(param);
            }
        }
        /// <inheritdoc />
        protected override void OnDialogUndeploy()
        {
            // デプロイ解除前処理
            _gemAndExpantionShopDialogPanel = null;
        }
        /// <summary>
        /// ダイアログのデータ引数
        /// </summary>
        public class ShowParameterType
        {
            /// <summary>
            /// The panel's Refresh reads this entity directly, so it must be set before the dialog
            /// is shown.
            /// </summary>
            public ShopItemEntity shopItemEntity = null;
            public Action OnClickOk { get; set; }
            public string Title { get { return "購入確認"; } }
            /// <summary>
            /// When true, the panel shows the before and after amounts and calls OnClickOk only
            /// from the OK button. When false, it shows the result and calls OnClickOk when the
            /// panel is undeployed.
            /// </summary>
            public bool IsConfirm { get; set; }

            /// <summary>
            /// ショップのモデル
            /// </summary>
            public ShopPageModel ShopPageModel { get; private set; }

        }
    }
}

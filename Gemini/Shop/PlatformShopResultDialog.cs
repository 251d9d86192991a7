/*
 * Hosts the platform shop result panel. On the first deploy it builds the panel from its prefab
 * with a centered anchor layout, and each show passes the parameters to the panel's Refresh.
 * ShowParameterType carries the title, the bought count, the shop result, the item and a callback
 * with no arguments. Its constructor rejects a missing page model.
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
    public class PlatformShopResultDialog : DialogComponentBase<PlatformShopResultDialog.ShowParameterType>
    {
        [SerializeField]
        private PlatformShopResultDialogPanel platformShopResultDialogPanelPrefab;
        private PlatformShopResultDialogPanel _platformShopResultDialogPanel;

        /// <inheritdoc />
        protected async override Task OnDialogDeploy()
        {
            // The panel is built only while no reference is held. OnDialogUndeploy clears the
            // reference so a later deploy builds a new one.
            if (null == _platformShopResultDialogPanel)
            {
                // デプロイイベント後処理
                var panel = await platformShopResultDialogPanelPrefab.Deploy(platformShopResultDialogPanelPrefab, this, new LayoutOption
                {
                    UseCenterAnchor = true,
                });
                _platformShopResultDialogPanel = panel;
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
            if (null != _platformShopResultDialogPanel)
            {
                // If a show arrives before the panel exists, the parameters are not used.
                _platformShopResultDialogPanel.Refresh(param);
            }
        }
        /// <inheritdoc />
        protected override void OnDialogUndeploy()
        {
            // デプロイ解除前処理
            _platformShopResultDialogPanel = null;
        }
        /// <summary>
        /// ダイアログのデータ引数
        /// </summary>
        public class ShowParameterType
        {
            public ShopItemEntity shopItemEntity = null;
            public Action OnClickOk { get; set; }
            /// <summary>
            /// Unlike the other shop dialogs, the title has a setter and is filled from the
            /// constructor argument.
            /// </summary>
            public string Title { get; set; }
            public int BoughtCount { get; set; }
            public ShopResultEntity ShopResult { get; set; }

            /// <summary>
            /// ショップのモデル
            /// </summary>
            public ShopPageModel ShopPageModel { get; private set; }

            /// <summary>
            /// クラス 'PlatformShopResultDialog+ShowParameterType' の新しいインスタンスを初期化します。
            /// </summary>
            /// <param name="title"></param>
            public ShowParameterType(ShopPageModel pageModel, string title)
            {
                // The title is assigned before the null check, but a null page model still makes
                // the constructor throw, so the instance is never returned.
                this.Title = title;
                if (null == pageModel)
                {
                    throw new ArgumentException("pageModel is null");
                }
            }
        }
    }
}

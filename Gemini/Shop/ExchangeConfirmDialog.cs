/*
 * Hosts the exchange confirmation panel and passes data to it. On deploy it builds the panel from
 * its prefab only while no panel is held, then resizes it for wider screens. Each show passes the
 * parameters to the panel's Refresh. Undeploy drops the reference, so the next deploy builds a
 * fresh panel. ShowParameterType carries the shop item and the OK callback, which receives that
 * item and the chosen count.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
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
    public class ExchangeConfirmDialog : DialogComponentBase<ExchangeConfirmDialog.ShowParameterType>
    {
        [SerializeField]
        private ExchangeConfirmDialogPanel exchangeConfirmDialogPanelPrefab;
        private ExchangeConfirmDialogPanel _exchangeConfirmDialogPanel;

        /// <inheritdoc />
        protected async override Task OnDialogDeploy()
        {
            // The null check stops repeated deploys from creating a second panel while one is
            // still held.
            if (null == _exchangeConfirmDialogPanel)
            {
                // デプロイイベント後処理
                _exchangeConfirmDialogPanel = await exchangeConfirmDialogPanelPrefab.Deploy(exchangeConfirmDialogPanelPrefab, this, new LayoutOption());
                // Resizing happens only right after creation, so a reused panel keeps the layout
                // it was given then.
                ScreenUtil.TryResizeForWiderScreen(_exchangeConfirmDialogPanel.transform);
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
            if (null != _exchangeConfirmDialogPanel)
            {
                // If a show arrives while no panel exists, nothing is refreshed, so the parameters
                // are silently dropped.
                _exchangeConfirmDialogPanel.Refresh(param);
            }
        }

        /// <inheritdoc />
        protected override void OnDialogUndeploy()
        {
            // デプロイ解除前処理
            _exchangeConfirmDialogPanel = null;
        }

        /// <summary>
        /// ダイアログのデータ引数
        /// </summary>
        public class ShowParameterType
        {
            /// <summary>
            /// The panel's Refresh reads this entity without a null check, so it must be set before
            /// the dialog is shown.
            /// </summary>
            public ShopItemEntity shopItemEntity = null;

            /// <summary>
            /// 交換ボタン
            /// </summary>
            public Action<ShopItemEntity, int> OnClickOk { get; set; }

            /// <summary>
            /// ダイアログのタイトルテキストを取得する。
            /// </summary>
            public string Title { get { return "交換確認"; } }

            /// <summary>
            /// ショップのモデル
            /// </summary>
            public ShopPageModel ShopPageModel { get; private set; }

            /// <summary>
            /// クラス 'ExchangeConfirmDialog+ShowParameterType' の新しいインスタンスを初期化します。
            /// </summary>
            public ShowParameterType(ShopPageModel pageModel)
            {
                if (null == pageModel)
                {
                    // The constructor throws ArgumentException when no page model is passed,
                    // before anything else can use the instance.
                    throw new ArgumentException("pageModel is null");
                }
            }
        }
    }
}

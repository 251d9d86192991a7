/*
 * A dialog component that deploys its purchase-result panel from a prefab once and passes each
 * show's parameters, including the server's before and after quantities, to that panel.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using UnityEngine;

namespace Gemini.Shop
{
    public class ShopResultDialog : DialogComponentBase<ShopResultDialog.ShowParameterType>
    {
        public class ShowParameterType
        {
            public ShopItemEntity shopItemEntity;

            /// <summary>
            /// OKボタンクリック時処理
            /// </summary>
            public System.Action OnClickOk { get; set; }

            public string Title { get; set; }
            public int BoughtCount { get; set; }
            /// <summary>
            /// Supplies the before and after quantities for the possession line. The panel reads it
            /// without a null check.
            /// </summary>
            public ShopResultEntity ShopResult { get; set; }

            public ShopPageModel ShopPageModel { get; private set; }

            /// <summary>
            /// The title is set first, then a null page model is rejected with an
            /// ArgumentException.
            /// </summary>
            public ShowParameterType(ShopPageModel pageModel, string title)
            {
                this.Title = title;
                if (null == pageModel)
                {
                    throw new ArgumentException("pageModel is null");
                }
            }
        }

        [SerializeField]
        private ShopResultDialogPanel shopResultDialogPanelPrefab = null;

        private ShopResultDialogPanel _shopResultDialogPanel;

        protected override async Task OnDialogDeploy()
        {
            // Deploying again without undeploying reuses the existing panel.
            if (null == _shopResultDialogPanel)
            {
                _shopResultDialogPanel = await shopResultDialogPanelPrefab.Deploy<ShopResultDialogPanel>(shopResultDialogPanelPrefab, this);
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameterType param)
        {
            // A show that arrives before the panel exists changes nothing on screen.
            if (null != this._shopResultDialogPanel)
            {
                _shopResultDialogPanel.Refresh(param);
            }
        }

        protected override void OnDialogUndeploy()
        {
            // The next deploy builds a new panel from the prefab.
            _shopResultDialogPanel = null;
        }
    }
}

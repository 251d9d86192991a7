/*
 * A dialog component that deploys its purchase-confirmation panel from a prefab and passes each
 * show's parameters to it. The panel is created on the first deploy only and reused until
 * undeploy.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Shop
{
    public class ShopConfirmDialog : DialogComponentBase<ShopConfirmDialog.ShowParameterType>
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


            public ShopPageModel ShopPageModel { get; private set; }

            /// <summary>
            /// A null page model is rejected with an ArgumentException, so every parameter object
            /// is built against a page model.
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
        private ShopConfirmDialogPanel shopConfirmDialogPanelPrefab = null;

        private ShopConfirmDialogPanel _shopConfirmDialogPanel;

        protected override async Task OnDialogDeploy()
        {
            // The panel is deployed only when none exists, so deploying again without undeploying
            // reuses the same panel.
            if (null == _shopConfirmDialogPanel)
            {
                _shopConfirmDialogPanel = await shopConfirmDialogPanelPrefab.Deploy<ShopConfirmDialogPanel>(shopConfirmDialogPanelPrefab, this);
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameterType param)
        {
            // If the panel has not finished deploying, showing the dialog leaves its contents
            // unchanged.
            if (null != this._shopConfirmDialogPanel)
            {
                _shopConfirmDialogPanel.Refresh(param);
            }
        }

        protected override void OnDialogUndeploy()
        {
            // Dropping the reference makes the next deploy create a fresh panel from the prefab.
            _shopConfirmDialogPanel = null;
        }
    }
}

/*
 * Holds the shop screen's dialog prefabs and deploys each through its type's static
 * DeployAsDialog, passing the deployer and, for four of the five, an explicit null third argument.
 * The wrappers share no state and do not call one another, so moving from a confirm dialog to its
 * result dialog is driven by the caller.
 */
using System.Threading.Tasks;
using UnityEngine;
using Gemini.Shop;

namespace Gemini.Resource.Cache
{
    /// <summary>
    /// ショップページでで使用する Prefab のキャッシュ
    /// </summary>
    [Prefab("PrefabCache/" + nameof(ShopPagePrefabCache), true)]
    public class ShopPagePrefabCache : SingletonMonoBehaviour<ShopPagePrefabCache>
    {
        [SerializeField]
        private ExchangeConfirmDialog exchangeConfirmDialogPrefab;

        /// <summary>
        /// 交換確認ダイアログを配置する
        /// </summary>
        public async Task<ExchangeConfirmDialog> DeployExchangeConfirmDialog(IDeployerComponent deployer)
        {
            return await ExchangeConfirmDialog.DeployAsDialog(exchangeConfirmDialogPrefab, deployer, null);
        }

        /// <summary>
        /// The confirm and result dialogs are separate prefabs with separate wrappers. Nothing in
        /// this class removes one when the other is deployed.
        /// </summary>
        [SerializeField]
        private ShopConfirmDialog shopConfirmDialogPrefab;

        /// <summary>
        /// 購入確認ダイアログを配置する
        /// </summary>
        public async Task<ShopConfirmDialog> DeployShopConfirmDialog(IDeployerComponent deployer)
        {
            return await ShopConfirmDialog.DeployAsDialog(shopConfirmDialogPrefab, deployer, null);
        }

        [SerializeField]
        private ShopResultDialog shopResultDialogPrefab;

        /// <summary>
        /// 購入結果ダイアログを配置する
        /// </summary>
        public async Task<ShopResultDialog> DeployShopResultDialog(IDeployerComponent deployer)
        {
            return await ShopResultDialog.DeployAsDialog(shopResultDialogPrefab, deployer, null);
        }

        [SerializeField]
        private PlatformShopResultDialog platformShopResultDialogPrefab;

        /// <summary>
        /// ポイント購入結果ダイアログを配置する
        /// </summary>
        public async Task<PlatformShopResultDialog> DeployPlatformShopResultDialog(IDeployerComponent deployer)
        {
            return await PlatformShopResultDialog.DeployAsDialog(platformShopResultDialogPrefab, deployer,
                null);
        }


        [SerializeField]
        private GemAndExpantionShopDialog gemAndExpantionShopDialogPrefab;

        /// <summary>
        /// ダイアログ配置
        /// </summary>
        public async Task<GemAndExpantionShopDialog> DeployGemAndExpantionShopDialog(IDeployerComponent deployer)
        {
            // Omits the third argument that the other wrappers set to null, relying on
            // DeployAsDialog's default for it.
            return await GemAndExpantionShopDialog.DeployAsDialog(gemAndExpantionShopDialogPrefab, deployer);
        }
    }
}

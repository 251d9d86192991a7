/*
 * Builds the content of the point reward dialog. On deploy it sets the frame title and makes the
 * close button fade out the owning dialog. SetDisplayInfo turns each reward entry into a master
 * item and adds an icon for it, showing quantity and rarity, under the scroll view's content.
 */
using Gemini.UI;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Expedition;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// 遠征進行度報酬パネルコンポーネント.
    /// </summary>
    public class ExpeditionPointRewardPanel : DialogPanelBase<ExpeditionPointRewardDialog, ExpeditionPointRewardDialog.ShowParameter>
    {
        /// <summary>
        /// 閉じるボタン.
        /// </summary>
        [SerializeField]
        private Button closeButton = null;
        [SerializeField]
        private ScrollRect resultScroll = null;

        /// <inheritdoc/>
        public override bool UseDialogFrame { get => true; }

        /// <inheritdoc/>
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // The title shows in the dialog frame because UseDialogFrame returns true.
            Title = "報酬獲得";

            // 閉じるボタンにイベントを設定する
            closeButton.OnClick(_ =>
            {
                // Fades out the parent dialog that deployed this panel, not only the panel.
                _parentDialog.FadeOut();
            });

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        protected override void OnPanelUndeploy()
        {

        }

        /// <summary>
        /// 表示情報を設定する.
        /// </summary>
        /// <param name="rewardList">報酬リスト</param>
        public void SetDisplayInfo(List<ExpeditionPointRewardEntity> rewardList)
        {
            // Icons are added without clearing the content first, so each call adds to the icons
            // already there. An empty list adds nothing.
            foreach (var item in rewardList)
            {
                // アイテムアイコンを生成する
                BaseItemEntity itemEntity = ItemService.Instance.GetMasterItem(item.ItemType, item.SubID, item.Quantity);

                // Icons are not clickable here, and the quantity label is turned on right after
                // each icon is created.
                var itemIcon = CommonComponentPrefabCache.Instance.MakeItemIcon(resultScroll.content, itemEntity, buttonEnabled: false, rarityVisible: true);
                itemIcon.ShowItemQuantity(true);
            }

        }
    }
}

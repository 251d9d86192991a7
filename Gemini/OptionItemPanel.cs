/*
 * Fills an option item panel. On deploy it asks ListPrefabCache for a list laid out with the
 * serialized width and margins. It then builds item entities, adds one icon per entity and scrolls
 * the list to the top.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using Gemini.Resource.Cache;
using Gemini.Resource;

namespace Gemini
{
    // OptionItemのパネルクラス
    public class OptionItemPanel : DeployableComponentBase
    {
        // リストの幅
        [SerializeField] private int listWidth;

        // リストの上マージン
        [SerializeField] private int listMarginTop;

        // リストの下マージン
        [SerializeField] private int listMarginBottom;

        // オプションアイテムリスト
        private OptionItemList _optionItemList;

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Awaited first because Refresh uses _optionItemList, which stays null until the list
            // is deployed.
            await InitializeList();

            Refresh();
        }

        public override void OnUndeploy()
        {
        }

        // リスト初期化
        private async Task InitializeList()
        {
            var listLayoutOption = new ListLayoutOption
            {
                Width = listWidth,
                MarginTop = listMarginTop,
                MarginBottom = listMarginBottom
            };

            _optionItemList = await ListPrefabCache.Instance.DeployOptionItemList(this, listLayoutOption);
        }

        // 再描画
        private void Refresh()
        {
            var option1 = new OptionItemEntity();
            option1.Id = 1;
            option1.Quantity = 123;
            option1.LimitDate = new DateTime(2018, 2, 2);

            var option2 = new OptionItemEntity();
            option2.Id = 2;
            option2.Quantity = 55;
            option2.LimitDate = new DateTime(2018, 2, 24);

            var optionList = new List<OptionItemEntity>()
            {
                option1,
                option2
            };

            // オプションアイテムアイコンリスト
            _optionItemList.Clear();
            // The list is cleared beforehand so a repeated refresh does not stack icons; each
            // entity becomes one icon keyed by its Id.
            foreach (var optionItem in optionList)
            {
                _optionItemList.AddIcon(optionItem);
            }
            // Returns the view to the first item after the list is rebuilt.
            _optionItemList.ScrollToTop();
        }
    }
}

/*
 * Builds the shop page's tab menu with one TabMenuItem per ShopTabType value, in Enum.GetValues
 * order. Each item is stored in the ordered TabMenuItems list and in tabMenuItemMap, keyed by that
 * value.
 */
using System;
using System.Collections.Generic;

namespace Gemini.Shop
{
    /// <summary>
    /// ショップページのタブメニューのVM
    /// </summary>
    public class ShopPageTabMenuModel : TabMenuModelBase<ShopTabType>
    {
        /// <summary>
        /// ショップページのタブメニューのモデルを作成
        /// </summary>
        public ShopPageTabMenuModel()
        {
            // タブメニュー項目の作成
            TabMenuItems = new List<TabMenuItem>();
            tabMenuItemMap = new Dictionary<ShopTabType, TabMenuItem>();
            foreach (ShopTabType item in Enum.GetValues(typeof(ShopTabType)))
            {
                // Each tab gets the value's tab name, the ShopMain view-layer flag and the enum's
                // integer value as its id.
                var menu = new TabMenuItem(item.GetTabName(), ViewLayerFlagName.ShopMain, (int)item);
                TabMenuItems.Add(menu);
                tabMenuItemMap.Add(item, menu);
            }
        }
    }
}

/*
 * Builds the present page's tab menu with one TabMenuItem per PresentTabType value, in the order
 * Enum.GetValues returns them. Each item is stored both in the ordered TabMenuItems list and in
 * tabMenuItemMap, keyed by that value.
 */
using System;
using System.Collections.Generic;

namespace Gemini.Present
{
    /// <summary>
    /// プレゼントページのタブメニューのVM
    /// </summary>
    public class PresentPageTabMenuModel : TabMenuModelBase<PresentTabType>
    {
        /// <summary>
        /// プレゼントページのタブメニューのモデルを作成
        /// </summary>
        public PresentPageTabMenuModel()
        {
            // タブメニュー項目の作成
            TabMenuItems = new List<TabMenuItem>();
            tabMenuItemMap = new Dictionary<PresentTabType, TabMenuItem>();
            foreach (PresentTabType item in Enum.GetValues(typeof(PresentTabType)))
            {
                // Each tab gets the value's tab name, the PresentMain view-layer flag and the
                // enum's integer value as its id.
                var menu = new TabMenuItem(item.GetTabName(), ViewLayerFlagName.PresentMain, (int)item);
                TabMenuItems.Add(menu);
                tabMenuItemMap.Add(item, menu);
            }
        }
    }
}

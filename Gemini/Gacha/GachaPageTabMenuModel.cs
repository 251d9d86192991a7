/*
 * Builds the gacha page's tab menu. The constructor turns each of four fixed tab types into a
 * TabMenuItem from its label, view layer flag and enum value. It keeps the items both in an
 * ordered list and in a map keyed by type. GachaTabData pairs a label with a flag.
 */
using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using UnityEngine;

namespace Gemini.Gacha
{
    /// <summary>
    /// ガチャページのタブメニュータブの定義
    /// </summary>
    public class GachaPageTabMenuModel : TabMenuModelBase<GachaTabType>
    {
        public Dictionary<GachaTabType, TabMenuItem> TabMenuItemMap { get => tabMenuItemMap;}
        public GachaPageTabMenuModel()
        {
            // This order sets the order of TabMenuItems.
            var tabList = new List<GachaTabType>
            {
                GachaTabType.LimitedGacha,
                GachaTabType.GemGacha,
                GachaTabType.FriendGacha,
                GachaTabType.TicketGacha
            };

            TabMenuItems = new List<TabMenuItem>();
            tabMenuItemMap = new Dictionary<GachaTabType, TabMenuItem>();

            foreach (var tab in tabList)
            {
                // The enum value cast to int is the item's numeric id.
                var tabMenuItem = new TabMenuItem(tab.GetTabName(), tab.GetViewLayerFlagName(), (int)tab);
                TabMenuItems.Add(tabMenuItem);
                // Dictionary.Add throws on a duplicate key, so each tab type may appear in tabList
                // only once.
                tabMenuItemMap.Add(tab, tabMenuItem);
            }
        }
    }

    public class GachaTabData
    {
        /// <summary>
        /// タブ名
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        ///  画面遷移フラグ名
        /// </summary>
        public ViewLayerFlagName ViewLayerFlagName { get; set; }

        /// <summary>
        /// A tuple assignment sets both properties in one statement.
        /// </summary>
        public GachaTabData(string label, ViewLayerFlagName layer) => (Label, ViewLayerFlagName) = (label, layer);
    }
}

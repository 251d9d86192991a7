/*
 * Holds the tab items and current index; ChangeTab selects by layer flag, and OnTabClick is a
 * settable callback given an index.
 */
using System.Collections.Generic;

namespace Gemini
{
    /// <summary>
    /// TabMenuPanel が扱うタブメニューのモデル
    /// </summary>
    public interface ITabMenuModel
    {
        List<TabMenuItem> TabMenuItems { get; }

        int CurrentTabIndex { get; }

        void ChangeTab(ViewLayerFlagName layerFlag);

        System.Action<int> OnTabClick { get; set; }
    }
}

/*
 * Builds one tab entry per MissionTabType value in enum order. Each entry goes into the list and
 * into a map keyed by tab type, with the enum's integer value as its tab index and MissionMain as
 * the view layer.
 */
using System.Collections.Generic;

namespace Gemini {
    public class MissionPageTabMenuModel : TabMenuModelBase<MissionTabType>
    {
        public MissionPageTabMenuModel()
        {
            TabMenuItems = new List<TabMenuItem>();
            tabMenuItemMap = new Dictionary<MissionTabType, TabMenuItem>();
            foreach (MissionTabType missionTabType in System.Enum.GetValues(typeof(MissionTabType)))
            {
                var tabMenu = new TabMenuItem(missionTabType.GetTabName(), ViewLayerFlagName.MissionMain, (int)missionTabType);
                TabMenuItems.Add(tabMenu);
                // Dictionary.Add throws if two enum members yield the same key.
                tabMenuItemMap.Add(missionTabType, tabMenu);
            }
        }
    }
}

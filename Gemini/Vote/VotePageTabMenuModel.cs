/*
 * Builds one vote-page tab for each section id, labelled with the section's string, and all tabs
 * target the VoteMain layer. Both the list and the map hold the same TabMenuItem. ChangeTab does
 * nothing.
 */
using System.Collections.Generic;

namespace Gemini.Vote
{
    public class VotePageTabMenuModel : TabMenuModelBaseWithoutEnum
    {
        public VotePageTabMenuModel(Dictionary<long, string> sections)
        {
            this.TabMenuItems = new List<TabMenuItem>();
            this.tabMenuItemMap = new Dictionary<long, TabMenuItem>();
            foreach (var background in sections)
            {
                // A key already mapped is skipped, so the list and map stay in step.
                if (this.tabMenuItemMap.ContainsKey(background.Key))
                {
                    continue;
                }
                var item = new TabMenuItem(background.Value, ViewLayerFlagName.VoteMain, 0);
                this.TabMenuItems.Add(item);
                this.tabMenuItemMap.Add(background.Key, item);
            }
        }

        public override void ChangeTab(ViewLayerFlagName layerFlag)
        {

        }
    }
}

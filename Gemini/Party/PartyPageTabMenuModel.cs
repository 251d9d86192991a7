/*
 * Defines the party page's seven tabs, each with a label, a view layer and a tab type, and builds
 * a lookup from tab type to item. Both collections hold the same item objects.
 */
using System.Collections.Generic;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Home;


namespace Gemini.Party
{
    /// <summary>
    /// PartyPageのタブメニューのモデル
    /// </summary>
    public class PartyPageTabMenuModel : TabMenuModelBase<PartyTabType>
    {
        public PartyPageTabMenuModel()
        {
            // Each item pairs a label with the view layer it opens and uses the tab type's int
            // value as its index.
            TabMenuItems = new List<TabMenuItem>
            {
                new TabMenuItem("編成", ViewLayerFlagName.PartyEditMain, (int)PartyTabType.Edit),
                new TabMenuItem("ゲスト編成", ViewLayerFlagName.PartyGuestEditMain, (int)PartyTabType.GuestEdit),
                new TabMenuItem("一覧", ViewLayerFlagName.PartyListMain, (int)PartyTabType.List),
                new TabMenuItem("強化", ViewLayerFlagName.PartyEnchant1, (int)PartyTabType.Enhance),
                new TabMenuItem("神気の雫", ViewLayerFlagName.PartyStatusRaising, (int)PartyTabType.StatusRaising),
                new TabMenuItem("限界突破", ViewLayerFlagName.PartyLimitBreak, (int)PartyTabType.LimitBreak),
                new TabMenuItem("売却", ViewLayerFlagName.PartySaleMain, (int)PartyTabType.Sell),
            };

            // Each entry reads TabMenuItems[(int)type], so the list order must match PartyTabType
            // numbering; a tab inserted out of order would pair types with the wrong items.
            tabMenuItemMap = new Dictionary<PartyTabType, TabMenuItem>
            {
                {PartyTabType.Edit, TabMenuItems[(int)PartyTabType.Edit]},
                {PartyTabType.GuestEdit, TabMenuItems[(int)PartyTabType.GuestEdit]},
                {PartyTabType.List, TabMenuItems[(int)PartyTabType.List]},
                {PartyTabType.Enhance, TabMenuItems[(int)PartyTabType.Enhance]},
                {PartyTabType.StatusRaising, TabMenuItems[(int)PartyTabType.StatusRaising]},
                {PartyTabType.LimitBreak, TabMenuItems[(int)PartyTabType.LimitBreak]},
                {PartyTabType.Sell, TabMenuItems[(int)PartyTabType.Sell]},
            };
        }
    }
}

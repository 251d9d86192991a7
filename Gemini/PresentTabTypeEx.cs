/*
 * Maps each present tab to its label and to the item types it lists. PresentMainPanel uses
 * GetItemTypeList to filter unopened presents and to count pages.
 */
using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Present;
using GeServerAgent.Model.Service;

namespace Gemini
{
    public static class PresentTabTypeEx
    {
        public static string GetTabName(this PresentTabType presentTabType)
        {
            switch (presentTabType)
            {
                case PresentTabType.All: return "全て";
                case PresentTabType.Unit: return "ユニット";
                case PresentTabType.Guardian: return "ガーディアン";
                case PresentTabType.Accessory: return "装飾品";
                case PresentTabType.Item: return "アイテム";
                case PresentTabType.Received: return "受取履歴";
                // Any tab value not listed gets a placeholder label.
                default: return "未定義";
            }
        }

        /// <summary>
        /// Builds a new list on each call, and each typed tab gets its single type. The Received
        /// tab and unknown values give an empty list, which the panel never uses for filtering
        /// because Received shows the opened list unfiltered.
        /// </summary>
        public static List <ItemType> GetItemTypeList(this PresentTabType presentTabType)
        {
            List<ItemType> presents = new List<ItemType>();

            switch (presentTabType)
            {
                case PresentTabType.All: 
                    // All takes every ItemType value.
                    presents.AddRange((ItemType[])Enum.GetValues(typeof(ItemType)));
                    break;
                case PresentTabType.Unit:
                    presents.Add(ItemType.UNIT);
                    break;
                case PresentTabType.Guardian:
                    presents.Add(ItemType.GUARDIAN);
                    break;
                case PresentTabType.Accessory:
                    presents.Add(ItemType.ACCESSORY);
                    break;
                case PresentTabType.Item:
                    // Item is the complement of the three dedicated tabs, so any other ItemType
                    // value appears under both Item and All.
                    foreach (ItemType itemType in Enum.GetValues(typeof(ItemType)))
                    {
                        switch (itemType)
                        {
                            case  ItemType.UNIT:
                            case ItemType.GUARDIAN:
                            case ItemType.ACCESSORY:
                                break;
                            default:
                                presents.Add(itemType);
                                break;
                        }
                    }
                    break;
            }

            return presents;
        }
    }
}

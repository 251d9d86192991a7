/*
 * Pairs an item category with its item type list for one tab, and exposes the category's Id cast
 * to ItemCategoryType, recomputed on every read.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using System.Collections.Generic;

namespace Gemini
{
    public class ItemTabData
    {
        public ItemCategoryEntity Category { get; set; }
        public ItemCategoryType ItemCategoryType => (ItemCategoryType)Category.Id;
        public List<ItemType> ItemTypeList { get; set; }

        public ItemTabData(ItemCategoryEntity category, List<ItemType> itemTypeList)
        {
            Category = category;
            ItemTypeList = itemTypeList;
        }
    }
}

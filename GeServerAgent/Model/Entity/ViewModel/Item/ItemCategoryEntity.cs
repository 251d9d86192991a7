using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>A tab of the item screen; Id is the ItemCategoryType.</summary>
    public class ItemCategoryEntity
    {
        public long Id { get; set; }
        public string Name { get; set; }
        /// <summary>The item types the tab lists.</summary>
        public List<ItemType> ItemTypeList { get; set; } = new List<ItemType>();
    }
}

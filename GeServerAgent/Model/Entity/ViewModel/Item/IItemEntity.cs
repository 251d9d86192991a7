using System;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>An item the player holds, or a master item shown as a guest copy.</summary>
    public interface IItemEntity
    {
        long Id { get; set; }
        ItemType ItemType { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        string ResourceId { get; set; }
        int Quantity { get; set; }
        Rarity? Rarity { get; set; }
        DateTime UpdatedAt { get; set; }
        DateTime? CreatedAt { get; set; }
        DateTime? StartAt { get; set; }
        DateTime? EndAt { get; set; }
        bool Having { get; }

        long GetPrimaryKey();
        bool IsNew();
        bool IsGained();
    }
}

using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Accessory;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Enhancing an accessory with other accessories of its kind: each material adds one plus
    /// value and the plus values it carried, up to the accessory's MaxPlusValue.
    /// </summary>
    public partial class EnhanceAccessoryService
    {
        public static EnhanceAccessoryService Instance { get; } = new EnhanceAccessoryService();

        /// <summary>The plus value the materials would give, before it is held to the cap.</summary>
        public int GetPlusValue(AccessoryEntity accessory, IEnumerable<IEnhanceableEntity> materials)
        {
            return accessory.PlusValue + materials.OfType<AccessoryEntity>().Sum(m => 1 + m.PlusValue);
        }

        public bool IsMaxLevel(AccessoryEntity accessory, IEnumerable<IEnhanceableEntity> materials)
        {
            return GetPlusValue(accessory, materials) >= accessory.MaxPlusValue;
        }

        /// <summary>The accessory as the materials would leave it.</summary>
        public IEnhanceableEntity GetSpecByAfterEnhance(AccessoryEntity accessory, IEnumerable<IEnhanceableEntity> materials)
        {
            var after = accessory.DeepClone();
            AccessoryService.SetPlusValue(after, System.Math.Min(GetPlusValue(accessory, materials), accessory.MaxPlusValue));
            return after;
        }

        /// <summary>Whether a material accessory is of SR or higher.</summary>
        public bool ContainsHighRarity(IEnumerable<long> materialPlayerAccessoryIds)
        {
            var all = AccessoryService.Instance.GetAllAccessoryInEntity();
            return materialPlayerAccessoryIds.Any(id => all.Any(a => a.PlayerAccessoryId.Value == id && a.Rarity >= Rarity.SR));
        }
    }
}

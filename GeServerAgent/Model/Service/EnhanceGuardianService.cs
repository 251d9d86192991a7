using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Guardian;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Enhancing a guardian with other guardians of its kind: each material adds one plus value
    /// and the plus values it carried, up to the guardian's MaxPlusValue.
    /// </summary>
    public partial class EnhanceGuardianService
    {
        public static EnhanceGuardianService Instance { get; } = new EnhanceGuardianService();

        /// <summary>The plus value the materials would give, before it is held to the cap.</summary>
        public int GetPlusValue(GuardianEntity guardian, IEnumerable<IEnhanceableEntity> materials)
        {
            return guardian.PlusValue + materials.OfType<GuardianEntity>().Sum(m => 1 + m.PlusValue);
        }

        public bool IsMaxLevel(GuardianEntity guardian, IEnumerable<IEnhanceableEntity> materials)
        {
            return GetPlusValue(guardian, materials) >= guardian.MaxPlusValue;
        }

        /// <summary>The guardian as the materials would leave it.</summary>
        public IEnhanceableEntity GetSpecByAfterEnhance(GuardianEntity guardian, IEnumerable<IEnhanceableEntity> materials)
        {
            var after = GuardianService.Instance.MakeGuestGuardianEntity(guardian.GuardianId, guardian.PlayerGuardianId, 0);
            GuardianService.SetPlusValue(after, System.Math.Min(GetPlusValue(guardian, materials), guardian.MaxPlusValue));
            after.IsLock = guardian.IsLock;
            after.CreatedAt = guardian.CreatedAt;
            return after;
        }

        /// <summary>Whether a material guardian is of SR or higher.</summary>
        public bool ContainsHighRarity(IEnumerable<long> materialPlayerGuardianIds)
        {
            return materialPlayerGuardianIds.Select(id => GuardianService.Instance.GetGuardian(id)).Any(g => g != null && g.Rarity >= Rarity.SR);
        }
    }
}

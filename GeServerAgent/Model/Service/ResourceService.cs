using System.Linq;
using GeServerAgent.Core;
using GeServerAgent.Model.Entity.ViewModel.Resource;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// How stand images are placed: masters "unit_resource_view_setting" (by unit and variation)
    /// and "guardian_resource_view_setting" (by guardian), whose fields are the entity's.
    /// </summary>
    public partial class ResourceService
    {
        public static ResourceService Instance { get; } = new ResourceService();

        /// <summary>The unit's setting for the variation; null when the master has none.</summary>
        public ResourceViewSettingEntity GetUnitResourceViewSetting(long unitId, int variationNo = 0)
        {
            var row = MasterData.GetRows("unit_resource_view_setting")
                .FirstOrDefault(r => r.GetLong("unit_id") == unitId && r.GetInt("variation_number") == variationNo);
            return ToEntity(row);
        }

        /// <summary>The guardian's setting; null when the master has none.</summary>
        public ResourceViewSettingEntity GetGuardianResourceViewSetting(long guardianId)
        {
            return ToEntity(MasterData.GetRows("guardian_resource_view_setting").FirstOrDefault(r => r.GetLong("guardian_id") == guardianId));
        }

        static ResourceViewSettingEntity ToEntity(DataRecord row)
        {
            if (row == null)
            {
                return null;
            }
            var entity = new ResourceViewSettingEntity();
            foreach (var property in typeof(ResourceViewSettingEntity).GetProperties())
            {
                property.SetValue(entity, row.GetInt(property.Name));
            }
            return entity;
        }
    }
}

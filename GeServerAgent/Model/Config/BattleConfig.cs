using System.Linq;
using GeServerAgent.Core;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Config
{
    /// <summary>Battle settings from the master data.</summary>
    public static class BattleConfig
    {
        /// <summary>How an attribute fares against another: normal, good, bad.</summary>
        public enum AttributeCorrelationType
        {
            Nom,
            Gd,
            Bd,
        }

        /// <summary>
        /// Master attribute_correlation (attribute, target_attribute, correlation Gd/Bd); a pair not
        /// listed is normal.
        /// </summary>
        public static AttributeCorrelationType GetAttributeCorrelationType(BattleAttribute attribute, BattleAttribute targetAttribute)
        {
            var row = MasterData.GetRows("attribute_correlation")
                .FirstOrDefault(r => r.GetString("attribute") == attribute.ToString() && r.GetString("target_attribute") == targetAttribute.ToString());
            return row != null && row.GetString("correlation") == "Gd" ? AttributeCorrelationType.Gd
                : row != null && row.GetString("correlation") == "Bd" ? AttributeCorrelationType.Bd
                : AttributeCorrelationType.Nom;
        }
    }
}

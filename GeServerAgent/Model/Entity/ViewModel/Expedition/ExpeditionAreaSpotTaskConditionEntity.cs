using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Expedition
{
    /// <summary>A condition of an expedition spot on the squad sent: what is counted, compared how, against what values.</summary>
    public class ExpeditionAreaSpotTaskConditionEntity
    {
        public ExpeditionTaskConditionCategory ConditionCategory { get; set; }
        public ExpeditionTaskConditionType TaskConditionType { get; set; }
        public QuantityCompareType? QuantityCompareType { get; set; }
        public int? Quantity { get; set; }
        /// <summary>Up to two values (ids, levels, names) the condition tests, as text; empty when unused.</summary>
        public string ConditionValue1 { get; set; }
        public string ConditionValue2 { get; set; }
        public string Description { get; set; }
    }
}

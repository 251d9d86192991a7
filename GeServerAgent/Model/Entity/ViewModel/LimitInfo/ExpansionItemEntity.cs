using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.LimitInfo
{
    /// <summary>A shop item that raises a limit (ExpansionType) by ExpansionValue.</summary>
    public class ExpansionItemEntity
    {
        public long ExpansionItemId { get; set; }
        public ExpansionType ExpansionType { get; set; }
        public int ExpansionValue { get; set; }
        public string ResourceId { get; set; }
    }
}

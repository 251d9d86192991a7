using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>A material that raises one status value of a unit.</summary>
    public class StatusRaisingItemEntity : BaseItemEntity
    {
        public StatusRaisingType StatusType { get; set; }
        public int Value { get; set; }
    }
}

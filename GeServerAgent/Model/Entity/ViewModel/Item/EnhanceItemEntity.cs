using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>A material that gives a unit experience when it is enhanced.</summary>
    public class EnhanceItemEntity : BaseItemEntity
    {
        public int ExpValue { get; set; }
        public EnhanceItemAttribute EnhanceItemAttribute { get; set; }
    }
}

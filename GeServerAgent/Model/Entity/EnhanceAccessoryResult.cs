using GeServerAgent.Model.Entity.ViewModel.Accessory;

namespace GeServerAgent.Model.Entity
{
    /// <summary>
    /// The server's answer to an accessory enhance: the accessory after it.
    /// </summary>
    public class EnhanceAccessoryResult
    {
        public AccessoryEntity after { get; set; }
    }
}

using GeServerAgent.Model.Entity.ViewModel.Accessory;

namespace GeServerAgent.Model.Entity
{
    /// <summary>
    /// The server's answer to an accessory enhance: the accessory before and after it.
    /// </summary>
    public class EnhanceAccessoryResult
    {
        public AccessoryEntity before { get; set; }

        public AccessoryEntity after { get; set; }
    }
}

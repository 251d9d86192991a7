using System.Collections.Generic;

namespace GeServerAgent.Model.Entity.ViewModel.Gacha
{
    /// <summary>The player's progress through a step-up gacha.</summary>
    public class GachaStepUpEntity
    {
        public long GachaStepUpId { get; set; }
        public int CurrentStep { get; set; }
        public int MaxStep { get; set; }
        public string ButtonResourceId { get; set; }
        public List<GachaPaymentEntity> GachaPayments { get; set; } = new List<GachaPaymentEntity>();

        /// <summary>True once every step has been drawn.</summary>
        public bool IsFinish => CurrentStep > MaxStep;
    }
}

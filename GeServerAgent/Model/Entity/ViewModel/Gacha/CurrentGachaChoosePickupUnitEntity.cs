namespace GeServerAgent.Model.Entity.ViewModel.Gacha
{
    /// <summary>The unit the player chose as the pick-up of a choose-pick-up gacha; 0 while none is chosen.</summary>
    public class CurrentGachaChoosePickupUnitEntity
    {
        public long gachaId { get; set; }
        public long unitId { get; set; }

        public bool isChoosen() => unitId != 0;
    }
}

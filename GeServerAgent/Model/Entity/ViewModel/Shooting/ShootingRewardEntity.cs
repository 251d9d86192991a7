namespace GeServerAgent.Model.Entity.ViewModel.Shooting
{
    /// <summary>A reward of the shooting game and the total score it needs.</summary>
    public class ShootingRewardEntity
    {
        public long rewardId { get; set; }
        public long requireScore { get; set; }
    }
}

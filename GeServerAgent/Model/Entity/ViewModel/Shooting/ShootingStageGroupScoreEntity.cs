namespace GeServerAgent.Model.Entity.ViewModel.Shooting
{
    /// <summary>One of the best total scores of a group of shooting stages.</summary>
    public class ShootingStageGroupScoreEntity
    {
        public long stageGroupId { get; set; }
        public long score { get; set; }
    }
}

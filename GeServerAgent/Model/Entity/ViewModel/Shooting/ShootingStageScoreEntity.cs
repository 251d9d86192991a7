namespace GeServerAgent.Model.Entity.ViewModel.Shooting
{
    /// <summary>One of the best scores of a shooting stage.</summary>
    public class ShootingStageScoreEntity
    {
        public long stageId { get; set; }
        public long score { get; set; }
    }
}

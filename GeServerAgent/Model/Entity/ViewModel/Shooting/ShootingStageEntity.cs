namespace GeServerAgent.Model.Entity.ViewModel.Shooting
{
    /// <summary>A shooting stage: what comes after it, the scenarios around it and its background.</summary>
    public class ShootingStageEntity
    {
        public long stageId { get; set; }
        /// <summary>0 or below for the last stage of its group.</summary>
        public long nextStageId { get; set; }
        public int stageGroupId { get; set; }
        /// <summary>Empty when there is no scenario.</summary>
        public string beforeSenarioPath { get; set; }
        public string afterSenarioPath { get; set; }
        public string backgroundPath { get; set; }
    }
}

namespace GeServerAgent.Model.Entity.ViewModel.Fishing
{
    /// <summary>A player's place in a fishing ranking: the catch, its score (1/100 units) and the leader unit.</summary>
    public class FishingRankingEntity
    {
        public int Rank { get; set; }
        public long PlayerId { get; set; }
        public string PlayerName { get; set; }
        public long FishingExp { get; set; }
        public string SeafoodName { get; set; }
        public long Score { get; set; }
        public long LeaderUnitId { get; set; }
        public long LeaderPlayerUnitId { get; set; }
        public int LeaderBurstLevel { get; set; }
    }
}

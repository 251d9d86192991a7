using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Mob;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace GeServerAgent.Model.Entity.ViewModel.Vote
{
    /// <summary>A candidate of a vote section: the one entity it is (by section type), its votes and the player's votes.</summary>
    public class VoteEventSectionContentEntity
    {
        public long ContentId { get; set; }
        public long VoteQuantity { get; set; }
        public long PlayerVoteQuantity { get; set; }
        public UnitEntity UnitEntity { get; set; }
        public GuardianEntity GuardianEntity { get; set; }
        public AccessoryEntity AccessoryEntity { get; set; }
        public BaseItemEntity ItemEntity { get; set; }
        public SoundAlbumEntity SoundEntity { get; set; }
        public MobEntity MobEntity { get; set; }

        /// <summary>Takes the player's new vote total for the candidate; the candidate's total moves by the difference.</summary>
        public void ChangeVoteQuantity(long playerTotalVoteQuantity)
        {
            VoteQuantity += playerTotalVoteQuantity - PlayerVoteQuantity;
            PlayerVoteQuantity = playerTotalVoteQuantity;
        }
    }
}

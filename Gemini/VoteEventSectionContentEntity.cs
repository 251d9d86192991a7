/*
 * Holds one votable entry of a vote event section: its content id, the total votes, the player's
 * own votes and the entity it represents. The constructor takes the id and counts as required
 * values and each kind of entity as an optional argument; any kind not passed stays null. The
 * entity references and counts have private setters. After construction, only ChangeVoteQuantity
 * can alter the player's count, and only ContentId remains publicly settable.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Mob;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini
{
    /// <summary>
    /// 投票セクションエンティティ
    /// </summary>
    public class VoteEventSectionContentEntity
    {
        /// <summary>
        /// contentId
        /// </summary>
        public long ContentId { get; set; }

        /// <summary>
        /// ユニットエンティティ
        /// </summary>
        public UnitEntity UnitEntity { get; private set; }

        /// <summary>
        /// ガーディアンエンティティ
        /// </summary>
        public GuardianEntity GuardianEntity { get; private set; }

        /// <summary>
        /// アクセサリエンティティ
        /// </summary>
        public AccessoryEntity AccessoryEntity { get; private set; }

        /// <summary>
        /// アイテムエンティティ
        /// </summary>
        public BaseItemEntity ItemEntity { get; private set; }

        /// <summary>
        /// サウンドエンティティ
        /// </summary>
        public SoundAlbumEntity.SoundAlbumTrackEntity SoundEntity { get; private set; }

        /// <summary>
        /// モブエンティティ
        /// </summary>
        public MobEntity MobEntity { get; private set; }

        /// <summary>
        /// 得票
        /// </summary>
        public long VoteQuantity { get; private set; }

        /// <summary>
        /// ユーザの得票
        /// </summary>
        public long PlayerVoteQuantity { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="contentId">contentId</param>
        /// <param name="voteQuantity">得票数</param>
        /// <param name="playerVoteQuantity">自分の得票数</param>
        /// <param name="unitEntity">ユニット</param>
        /// <param name="guardianEntity">ガーディアン</param>
        /// <param name="accessoryEntity">アクセサリ</param>
        /// <param name="itemEntity">アイテム</param>
        /// <param name="soundEntity">サウンド</param>
        /// <param name="mobEntity">モブ</param>
        public VoteEventSectionContentEntity(
            long contentId,
            long voteQuantity,
            long playerVoteQuantity,
            UnitEntity unitEntity = null,
            GuardianEntity guardianEntity = null,
            AccessoryEntity accessoryEntity = null,
            BaseItemEntity itemEntity = null,
            SoundAlbumEntity.SoundAlbumTrackEntity soundEntity = null,
            MobEntity mobEntity = null
        )
        {
            // Every argument, null entities included, is stored exactly as given; the assignment
            // order has no effect.
            ContentId = contentId;
            UnitEntity = unitEntity;
            GuardianEntity = guardianEntity;
            AccessoryEntity = accessoryEntity;
            ItemEntity = itemEntity;
            VoteQuantity = voteQuantity;
            PlayerVoteQuantity = playerVoteQuantity;
            SoundEntity = soundEntity;
            MobEntity = mobEntity;
        }

        /// <summary>
        /// 投票（取り消し）
        /// </summary>
        /// <param name="playerVoteQuantity">投票数</param>
        public void ChangeVoteQuantity(long playerVoteQuantity)
        { 
            // Overwrites the player's count rather than adding to it. With 5 votes,
            // ChangeVoteQuantity(3) leaves 3, not 8, so lowering the count means passing the new,
            // smaller value. The overall VoteQuantity is left unchanged.
            PlayerVoteQuantity = playerVoteQuantity;

        }
    }
}

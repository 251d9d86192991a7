using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Mob;
using GeServerAgent.Model.Entity.ViewModel.Vote;
using GeServerAgent.Model.Service.Internal;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Vote events: their sections, the tickets the player votes with and the ranking.
    ///
    /// Masters: "vote_event" (vote_event_id, name, icon_resource_id, background_resource_id,
    /// start_at, end_at, display_start_at, mask_start_at, mask_end_at), "vote_event_section"
    /// (section_id, vote_event_id, section_name, section_type, end_at, background_resource_id,
    /// ticket_item_id) and "vote_event_content" (content_id, section_id, sub_id, item_type, name,
    /// resource_path). The player's section "votes" (section_id, content_id, quantity) holds the
    /// player's votes; the tickets are items.
    /// </summary>
    public class VoteEventService
    {
        public static VoteEventService Instance { get; } = new VoteEventService();

        /// <summary>The answer to a vote: the ticket left and the player's votes for the content in all.</summary>
        public class VoteTaskResult
        {
            public BaseItemEntity ItemEntity { get; set; }
            public long PlayerTotalVoteValue { get; set; }
        }

        /// <summary>The votes every content of the current vote event has, and the player's.</summary>
        public class VoteData
        {
            public List<VoteRankingData> VoteRankingList { get; set; } = new List<VoteRankingData>();
            public List<PlayerVoteData> PlayerVoteDataList { get; set; } = new List<PlayerVoteData>();
        }

        /// <summary>A content of a section and everyone's votes for it; SubId names the unit, guardian, accessory or item.</summary>
        public class VoteRankingData
        {
            public long SectionId { get; set; }
            public long ContentId { get; set; }
            public long SubId { get; set; }
            public ItemType ItemType { get; set; }
            public long Quantity { get; set; }
            public SoundAlbumEntity.SoundAlbumTrackEntity SoundEntity { get; set; }
            public MobEntity MobEntity { get; set; }
        }

        public class PlayerVoteData
        {
            public long SectionId { get; set; }
            public long ContentId { get; set; }
            public long Quantity { get; set; }
        }

        /// <summary>The vote event held now, or null.</summary>
        public VoteEventEntity GetCurrentVoteEvent()
        {
            var now = ServerClock.Now;
            return MasterData.GetRows("vote_event")
                .Where(r => EventService.ReadTime(r, "start_at") <= now && now <= EventService.ReadTime(r, "end_at"))
                .Select(MakeVoteEvent)
                .FirstOrDefault();
        }

        public VoteEventEntity GetByVoteId(long voteEventId)
        {
            return MasterData.GetRows("vote_event").Where(r => r.GetLong("vote_event_id") == voteEventId).Select(MakeVoteEvent).FirstOrDefault();
        }

        /// <summary>The sections of the vote event held now; null when none is held.</summary>
        public List<VoteEventSectionEntity> GetCurrentVoteEventSection()
        {
            var voteEvent = GetCurrentVoteEvent();
            if (voteEvent == null)
            {
                return null;
            }
            return MasterData.GetRows("vote_event_section")
                .Where(r => r.GetLong("vote_event_id") == voteEvent.Id)
                .Select(MakeSection)
                .ToList();
        }

        public VoteSectionType? GetSectionType(long sectionId)
        {
            var row = GetSectionRow(sectionId);
            return row == null ? (VoteSectionType?)null : EventService.ParseEnum<VoteSectionType>(row.GetString("section_type"));
        }

        /// <summary>The item that votes in a section; null when the section takes none.</summary>
        public long? GetTicketId(long sectionId)
        {
            var row = GetSectionRow(sectionId);
            return row != null && row.Has("ticket_item_id") ? row.GetLong("ticket_item_id") : (long?)null;
        }

        /// <summary>The ticket of a section with the quantity the player holds; null when the section takes none.</summary>
        public BaseItemEntity GetTicketBySectionId(long sectionId)
        {
            var ticketId = GetTicketId(sectionId);
            return ticketId.HasValue ? EventService.MakeItem(ticketId.Value) : null;
        }

        /// <summary>The tickets of a vote event's sections, each once.</summary>
        public List<BaseItemEntity> GetTicketByVoteId(long voteEventId)
        {
            return MasterData.GetRows("vote_event_section")
                .Where(r => r.GetLong("vote_event_id") == voteEventId && r.Has("ticket_item_id"))
                .Select(r => r.GetLong("ticket_item_id"))
                .Distinct()
                .Select(EventService.MakeItem)
                .ToList();
        }

        /// <summary>Loads everyone's votes in the vote event held now, and the player's.</summary>
        public async Task<VoteData> GetVoteData()
        {
            var voteEvent = GetCurrentVoteEvent();
            var data = await ApiClient.Post("vote/load", new Dictionary<string, string> { { "vote_event_id", RaidService.ToText(voteEvent?.Id ?? 0) } });
            var contents = MasterData.GetRows("vote_event_content").ToDictionary(r => r.GetLong("content_id"));
            var result = new VoteData();
            foreach (var ranking in data["ranking"].Children<JObject>())
            {
                DataRecord content;
                if (!contents.TryGetValue(ranking.Value<long>("content_id"), out content))
                {
                    continue;
                }
                result.VoteRankingList.Add(new VoteRankingData
                {
                    SectionId = content.GetLong("section_id"),
                    ContentId = content.GetLong("content_id"),
                    SubId = content.GetLong("sub_id"),
                    ItemType = content.Has("item_type") ? EventService.ParseEnum<ItemType>(content.GetString("item_type")) : ItemType.Item,
                    Quantity = ranking.Value<long>("quantity"),
                    SoundEntity = GetSectionType(content.GetLong("section_id")) == VoteSectionType.SoundTrack ? new SoundAlbumEntity.SoundAlbumTrackEntity
                    {
                        trackId = content.GetLong("sub_id"),
                        name = content.GetString("name"),
                        resourcePath = content.GetString("resource_path"),
                    } : null,
                    MobEntity = GetSectionType(content.GetLong("section_id")) == VoteSectionType.Enemy ? new MobEntity
                    {
                        id = content.GetLong("sub_id"),
                        name = content.GetString("name"),
                        resourcePath = content.GetString("resource_path"),
                    } : null,
                });
            }
            result.PlayerVoteDataList = PlayerDataService.Instance.GetSection("votes")
                .Select(r => new PlayerVoteData { SectionId = r.GetLong("section_id"), ContentId = r.GetLong("content_id"), Quantity = r.GetLong("quantity") })
                .ToList();
            return result;
        }

        /// <summary>Spends tickets on votes for a content of a section.</summary>
        public async Task<VoteTaskResult> Vote(long sectionId, long contentId, long ticketId, int quantity)
        {
            await ApiClient.Post("vote/vote", new Dictionary<string, string>
            {
                { "section_id", RaidService.ToText(sectionId) },
                { "content_id", RaidService.ToText(contentId) },
                { "ticket_item_id", RaidService.ToText(ticketId) },
                { "quantity", RaidService.ToText(quantity) },
            });
            var voted = PlayerDataService.Instance.GetSection("votes").FirstOrDefault(r => r.GetLong("section_id") == sectionId && r.GetLong("content_id") == contentId);
            return new VoteTaskResult
            {
                ItemEntity = EventService.MakeItem(ticketId),
                PlayerTotalVoteValue = voted?.GetLong("quantity") ?? 0,
            };
        }

        static DataRecord GetSectionRow(long sectionId)
        {
            return MasterData.GetRows("vote_event_section").FirstOrDefault(r => r.GetLong("section_id") == sectionId);
        }

        static VoteEventEntity MakeVoteEvent(DataRecord row)
        {
            return new VoteEventEntity
            {
                Id = row.GetLong("vote_event_id"),
                Name = row.GetString("name"),
                IconResourceId = row.GetString("icon_resource_id"),
                BackgroundResourceId = row.GetString("background_resource_id"),
                StartAt = EventService.ReadTime(row, "start_at"),
                EndAt = EventService.ReadTime(row, "end_at"),
                DisplayStartAt = EventService.ReadTime(row, "display_start_at"),
                MaskStartAt = EventService.ReadTime(row, "mask_start_at"),
                MaskEndAt = EventService.ReadTime(row, "mask_end_at"),
            };
        }

        static VoteEventSectionEntity MakeSection(DataRecord row)
        {
            return new VoteEventSectionEntity
            {
                Id = row.GetLong("section_id"),
                VoteEventId = row.GetLong("vote_event_id"),
                SectionName = row.GetString("section_name"),
                SectionType = EventService.ParseEnum<VoteSectionType>(row.GetString("section_type")),
                EndAt = EventService.ReadTime(row, "end_at"),
                BackgroundResouceId = row.GetString("background_resource_id"),
            };
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GeServerAgent.Core;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Event;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The events of the master "event" (event_id, name, event_type, start_at, end_at,
    /// banner_resource_id, destination_page_type, destination_id, exchange_id, exchange_end_at,
    /// reprint_regular_year_type): which is held now, the banners of the event list, and the
    /// reruns of regular events.
    /// </summary>
    public class EventService
    {
        public static EventService Instance { get; } = new EventService();

        /// <summary>The event of that type held now, or null.</summary>
        public EventEntity GetEvent(EventType eventType)
        {
            var now = ServerClock.Now;
            return MasterData.GetRows("event")
                .Where(r => ParseEnum<EventType>(r.GetString("event_type")) == eventType && IsHeld(r, now))
                .OrderByDescending(r => ReadTime(r, "start_at"))
                .Select(MakeEvent)
                .FirstOrDefault();
        }

        public EventEntity GetEventById(long eventId)
        {
            return MasterData.GetRows("event").Where(r => r.GetLong("event_id") == eventId).Select(MakeEvent).FirstOrDefault();
        }

        /// <summary>The event that a quest (master "quest": quest_id, event_id) belongs to.</summary>
        public EventEntity GetEventByQuestId(long questId)
        {
            var quest = MasterData.GetRows("quest").FirstOrDefault(r => r.GetLong("quest_id") == questId && r.Has("event_id"));
            return quest == null ? null : GetEventById(quest.GetLong("event_id"));
        }

        /// <summary>
        /// The banners of the event list: the events held now (isEvent), else the events that have
        /// ended and whose exchange is still open. Newest first.
        /// </summary>
        public List<EventDestinationEntity> GetEventDestination(bool isEvent)
        {
            var now = ServerClock.Now;
            return MasterData.GetRows("event")
                .Where(r => isEvent ? IsHeld(r, now) : r.Has("exchange_id") && ReadTime(r, "end_at") < now && now <= ReadTime(r, "exchange_end_at"))
                .OrderByDescending(r => ReadTime(r, "start_at"))
                .Select(r => new EventDestinationEntity
                {
                    BannerResourceId = r.GetString("banner_resource_id"),
                    DestinationPageType = r.Has("destination_page_type") ? ParseEnum<DestinationPageType>(r.GetString("destination_page_type")) : (DestinationPageType?)null,
                    DestinationId = r.Has("destination_id") ? r.GetLong("destination_id") : r.GetLong("event_id"),
                    ExchangeId = r.Has("exchange_id") ? r.GetLong("exchange_id") : (long?)null,
                })
                .ToList();
        }

        /// <summary>The reruns of the regular events first held in that year, that have begun.</summary>
        public List<EventEntity> GetReprintRegularEventsByYearType(ReprintRegularYearType yearType)
        {
            var now = ServerClock.Now;
            return MasterData.GetRows("event")
                .Where(r => r.Has("reprint_regular_year_type") && ParseEnum<ReprintRegularYearType>(r.GetString("reprint_regular_year_type")) == yearType && ReadTime(r, "start_at") <= now)
                .OrderBy(r => ReadTime(r, "start_at"))
                .Select(MakeEvent)
                .ToList();
        }

        static bool IsHeld(DataRecord row, DateTime now)
        {
            return ReadTime(row, "start_at") <= now && now <= ReadTime(row, "end_at");
        }

        static EventEntity MakeEvent(DataRecord row)
        {
            return new EventEntity
            {
                Id = row.GetLong("event_id"),
                Name = row.GetString("name"),
                StartAt = ReadTime(row, "start_at"),
                EndAt = ReadTime(row, "end_at"),
                BannerResourcePath = row.GetString("banner_resource_id"),
                ReprintRegularYearType = row.Has("reprint_regular_year_type") ? ParseEnum<ReprintRegularYearType>(row.GetString("reprint_regular_year_type")) : (ReprintRegularYearType?)null,
            };
        }

        /// <summary>A time written as the server writes it; a missing time reads as the latest time there is.</summary>
        internal static DateTime ReadTime(DataRecord row, string name)
        {
            return row.Has(name) ? DateTime.ParseExact(row.GetString(name), ServerClock.TimeFormat, CultureInfo.InvariantCulture) : DateTime.MaxValue;
        }

        internal static T ParseEnum<T>(string value) where T : struct
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        /// <summary>An item of the master "item" with the quantity the player holds (section "items": item_id, count).</summary>
        internal static BaseItemEntity MakeItem(long itemId)
        {
            var master = MasterData.GetRows("item").FirstOrDefault(r => r.GetLong("item_id") == itemId);
            var held = PlayerDataService.Instance.GetSection("items").FirstOrDefault(r => r.GetLong("item_id") == itemId);
            ItemType itemType;
            return new BaseItemEntity
            {
                Id = itemId,
                ItemType = master != null && Enum.TryParse(master.GetString("item_type"), out itemType) ? itemType : ItemType.Item,
                Name = master?.GetString("name"),
                Description = master?.GetString("description"),
                ResourceId = itemId.ToString(CultureInfo.InvariantCulture),
                Quantity = held?.GetInt("count") ?? 0,
            };
        }
    }
}

/*
 * Lists and receives the player's presents. Both list methods first post "present/load" and only
 * then read the "presents" section through Presents, which splits the records by their received
 * flag and maps each one to a PresentEntity. Open posts the chosen ids and turns the response into
 * a result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Present;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The player's present box, the player's "presents" section (player_present_id, item_type,
    /// item_id, quantity, plus_value, title, description, param1, limit_at, received, received_at).
    /// </summary>
    public partial class PresentService
    {
        public static PresentService Instance { get; } = new PresentService();

        /// <summary>The presents received, newest first ("present/load").</summary>
        public async Task<List<PresentEntity>> OpendList()
        {
            await ApiClient.Post("present/load");
            // A missing time becomes DateTime.MaxValue, so a received present with no received_at
            // sorts ahead of every dated one.
            return Presents(true).OrderByDescending(p => p.LimitDate).ToList();
        }

        /// <summary>The presents waiting to be received ("present/load").</summary>
        public async Task<List<PresentEntity>> UnOpendList()
        {
            await ApiClient.Post("present/load");
            // Waiting presents keep the section's record order, since nothing sorts them.
            return Presents(false).ToList();
        }

        /// <summary>Receives presents ("present/open"); with autoSell, what the player cannot hold more of is sold.</summary>
        public async Task<PresentOpenResultEntity> Open(List<long> playerPresentIds, bool autoSell)
        {
            // The ids go as one semicolon-joined string, so ids 5 and 9 become "5;9", and autoSell
            // goes as "1" or "0".
            var data = await ApiClient.Post("present/open", new Dictionary<string, string>
            {
                { "player_present_ids", string.Join(";", playerPresentIds) },
                { "auto_sell", autoSell ? "1" : "0" },
            });
            // Only these two fields of the response are kept.
            return new PresentOpenResultEntity
            {
                HasAvailableGachaTicket = data.Value<bool>("has_available_gacha_ticket"),
                ReceivedMessage = data.Value<string>("received_message"),
            };
        }

        static IEnumerable<PresentEntity> Presents(bool received)
        {
            // LimitDate holds received_at for received presents and limit_at for waiting ones. The
            // query is lazy, so the records are read only when the caller enumerates it.
            return ItemRecords.Section("presents").Where(r => r.GetBool("received") == received).Select(r => new PresentEntity
            {
                PlayerPresentId = r.GetLong("player_present_id"),
                ItemType = r.GetEnum<ItemType>("item_type"),
                SubId = r.GetLong("item_id"),
                Quantity = r.GetLong("quantity"),
                PlusValue = r.GetNullableLong("plus_value"),
                PresentTitle = r.GetString("title"),
                Description = r.GetString("description"),
                Param1 = r.GetString("param1"),
                LimitDate = (received ? r.GetTime("received_at") : r.GetTime("limit_at")) ?? System.DateTime.MaxValue,
                IsReceived = received,
            });
        }
    }
}

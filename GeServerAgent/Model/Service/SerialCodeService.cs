using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.SerialCode;

namespace GeServerAgent.Model.Service
{
    /// <summary>Serial codes, which only the game server knows and checks.</summary>
    public partial class SerialCodeService
    {
        public static SerialCodeService Instance { get; } = new SerialCodeService();

        /// <summary>Enters a code ("serial_code/input"); the server names the item types, the game's RewardItem holds their numbers; the rewards of a good code go to the player's presents.</summary>
        public async Task<SerialCodeResultEntity> InputSerialCode(string code)
        {
            var data = await ApiClient.Post("serial_code/input", new Dictionary<string, string> { { "code", code } });
            return new SerialCodeResultEntity
            {
                result_status = data.Value<int>("result_status"),
                campaign_name = data.Value<string>("campaign_name"),
                reward_items = data["reward_items"].Select(r => new RewardItem
                {
                    item_type = (int)(ItemType)Enum.Parse(typeof(ItemType), r.Value<string>("item_type")),
                    item_id = r.Value<long>("item_id"),
                    quantity = r.Value<int>("quantity"),
                }).ToList(),
            };
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Battle formations: master "battle_formation" (battle_formation_id, name, description,
    /// level, price, positions: the BattleFormationPosition of each slot, ";" between) and the
    /// formations the player owns, player data "battle_formations" (battle_formation_id, level).
    /// </summary>
    public partial class BattleFormationService
    {
        public static BattleFormationService Instance { get; } = new BattleFormationService();

        /// <summary>The formation with the player's level and ownership; null when the master has none of that id.</summary>
        public BattleFormationEntity GetBattleFormation(long battleFormationId)
        {
            var row = MasterData.GetRows("battle_formation").FirstOrDefault(r => r.GetLong("battle_formation_id") == battleFormationId);
            return row == null ? null : ToEntity(row);
        }

        /// <summary>Reads the player's formations again ("battle_formation/list") and returns every formation of the master.</summary>
        public async Task<List<BattleFormationEntity>> LoadSelectableBattleFormations()
        {
            await ApiClient.Post("battle_formation/list");
            return MasterData.GetRows("battle_formation").Select(ToEntity).OrderBy(f => f.BattleFormationId).ToList();
        }

        /// <summary>Buys a formation with gold ("battle_formation/purchase"); null when the server did not sell it.</summary>
        public async Task<BattleFormationEntity> PurchaseBattleFormation(long battleFormationId)
        {
            var data = await ApiClient.Post("battle_formation/purchase", new Dictionary<string, string>
            {
                ["battle_formation_id"] = battleFormationId.ToString(CultureInfo.InvariantCulture),
            });
            return data.Value<bool>("purchased") ? GetBattleFormation(battleFormationId) : null;
        }

        static BattleFormationEntity ToEntity(DataRecord row)
        {
            var id = row.GetLong("battle_formation_id");
            var owned = PlayerDataService.Instance.GetSection("battle_formations").FirstOrDefault(r => r.GetLong("battle_formation_id") == id);
            return new BattleFormationEntity
            {
                BattleFormationId = id,
                BattleFormationName = row.GetString("name"),
                BattleFormationDescription = row.GetString("description"),
                Level = owned != null ? owned.GetInt("level") : row.GetInt("level"),
                Price = row.GetLong("price"),
                IsHaving = owned != null,
                Positions = (row.GetString("positions") ?? string.Empty)
                    .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => (BattleFormationPosition)Enum.Parse(typeof(BattleFormationPosition), p))
                    .ToList(),
            };
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Shooting;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The shooting game: a run plays the stages of a group one after another. Stages, the
    /// player's shooting units' specs and the total-score rewards are masters (shooting_stage,
    /// shooting_unit, shooting_reward); the player's units and scores are sections
    /// (shooting_units, shooting_stage_scores, shooting_group_scores). The run's stage and its
    /// stage scores so far are held here; scores are written to the server.
    /// </summary>
    public partial class ShootingService
    {
        public static ShootingService Instance { get; } = new ShootingService();

        long _selectStageId;
        readonly List<long> _cacheScores = new List<long>();
        readonly List<ShootingUnitEntity> _units = new List<ShootingUnitEntity>();
        readonly List<ShootingRewardEntity> _rewards = new List<ShootingRewardEntity>();

        public long GetSelectStageId()
        {
            return _selectStageId;
        }

        public void SetSelectStageId(long stageId)
        {
            _selectStageId = stageId;
        }

        /// <summary>The stage of the master; null for a stage the server does not know (a hidden one).</summary>
        public ShootingStageEntity GetShootingStage(long stageId)
        {
            var row = MasterData.GetRows("shooting_stage").FirstOrDefault(s => s.GetLong("stage_id") == stageId);
            if (row == null)
            {
                return null;
            }
            return new ShootingStageEntity
            {
                stageId = stageId,
                nextStageId = row.GetLong("next_stage_id"),
                stageGroupId = row.GetInt("stage_group_id"),
                beforeSenarioPath = row.GetString("before_scenario_path") ?? string.Empty,
                afterSenarioPath = row.GetString("after_scenario_path") ?? string.Empty,
                backgroundPath = row.GetString("background_path"),
            };
        }

        /// <summary>Loads the player's shooting units and scores; the units are held for the run.</summary>
        public async Task LoadGameData()
        {
            await ApiClient.Post("shooting/load");
            _units.Clear();
            foreach (var mine in PlayerDataService.Instance.GetSection("shooting_units"))
            {
                var row = MasterData.GetRows("shooting_unit").FirstOrDefault(u => u.GetLong("shooting_unit_id") == mine.GetLong("shooting_unit_id"));
                if (row == null)
                {
                    continue;
                }
                _units.Add(new ShootingUnitEntity
                {
                    shootingUnitId = row.GetLong("shooting_unit_id"),
                    unitId = row.GetLong("unit_id"),
                    hitPoint = row.GetLong("hit_point"),
                    powerPoint = row.GetLong("power_point"),
                    speedPoint = row.GetFloat("speed_point"),
                    shootCoolTime = row.GetFloat("shoot_cool_time"),
                    isPenetrating = row.GetBool("is_penetrating"),
                    bombChargeTime = row.GetFloat("bomb_charge_time"),
                    bombPowerPoint = row.GetFloat("bomb_power_point"),
                    homingTime = row.GetFloat("homing_time"),
                    bombStock = row.GetInt("bomb_stock"),
                    isInfinityBomb = row.GetBool("is_infinity_bomb"),
                    deadXRange = row.GetFloat("dead_x_range"),
                    deadYRange = row.GetFloat("dead_y_range"),
                });
            }
        }

        /// <summary>The units loaded for the run.</summary>
        public List<ShootingUnitEntity> GetShootingUnits()
        {
            return _units.ToList();
        }

        public ShootingUnitEntity GetShootingUnit(long shootingUnitId)
        {
            return _units.FirstOrDefault(unit => unit.shootingUnitId == shootingUnitId);
        }

        /// <summary>Lets go of the units of the last run.</summary>
        public void RemoveSelectUnits()
        {
            _units.Clear();
        }

        /// <summary>Starts a new run: no stage scores yet.</summary>
        public void CacheStageClear()
        {
            _cacheScores.Clear();
        }

        public void CacheStageScore(long score)
        {
            _cacheScores.Add(score);
        }

        /// <summary>The run's stage scores so far, in the order played.</summary>
        public List<long> GetCacheScores()
        {
            return _cacheScores.ToList();
        }

        /// <summary>The number of the stage being played in the run (1 for its first).</summary>
        public int GetTotalStageCount()
        {
            return _cacheScores.Count + 1;
        }

        /// <summary>The player's scores on the stage, best first.</summary>
        public Task<List<ShootingStageScoreEntity>> GetStageScoreList(long stageId)
        {
            return Task.FromResult(PlayerDataService.Instance.GetSection("shooting_stage_scores").Where(s => s.GetLong("stage_id") == stageId)
                .Select(s => new ShootingStageScoreEntity { stageId = stageId, score = s.GetLong("score") }).OrderByDescending(s => s.score).ToList());
        }

        /// <summary>The player's run totals on the stage group, best first.</summary>
        public Task<List<ShootingStageGroupScoreEntity>> GetStageGroupScoreList(long stageGroupId)
        {
            return Task.FromResult(PlayerDataService.Instance.GetSection("shooting_group_scores").Where(s => s.GetLong("stage_group_id") == stageGroupId)
                .Select(s => new ShootingStageGroupScoreEntity { stageGroupId = stageGroupId, score = s.GetLong("score") }).OrderByDescending(s => s.score).ToList());
        }

        /// <summary>Writes a stage's score (a coroutine that ends when the server has it).</summary>
        public IEnumerator WriteStageScore(long stageId, long score)
        {
            return Wait(ApiClient.Post("shooting/stage_score", new Dictionary<string, string>
            {
                ["stage_id"] = stageId.ToString(CultureInfo.InvariantCulture),
                ["score"] = score.ToString(CultureInfo.InvariantCulture),
            }));
        }

        /// <summary>Writes a run's total on the stage group.</summary>
        public IEnumerator WriteStageGroupScore(int stageGroupId, long score)
        {
            return Wait(ApiClient.Post("shooting/group_score", new Dictionary<string, string>
            {
                ["stage_group_id"] = stageGroupId.ToString(CultureInfo.InvariantCulture),
                ["score"] = score.ToString(CultureInfo.InvariantCulture),
            }));
        }

        /// <summary>Writes the run's stage scores so far as its total on the stage group.</summary>
        public IEnumerator WriteCacheScore(long stageGroupId)
        {
            return WriteStageGroupScore((int)stageGroupId, _cacheScores.Sum());
        }

        static IEnumerator Wait(Task task)
        {
            while (!task.IsCompleted)
            {
                yield return null;
            }
            task.GetAwaiter().GetResult();
        }

        /// <summary>The player's total score: the best run of each stage group, added up.</summary>
        public async Task<long> GetTotalScore()
        {
            await ApiClient.Post("shooting/load");
            return PlayerDataService.Instance.GetSection("shooting_group_scores").GroupBy(s => s.GetLong("stage_group_id")).Sum(group => group.Max(s => s.GetLong("score")));
        }

        /// <summary>Reads the total-score rewards from the master and holds them.</summary>
        public Task LoadRewardList()
        {
            _rewards.Clear();
            _rewards.AddRange(MasterData.GetRows("shooting_reward").GroupBy(r => r.GetLong("reward_id")).Select(group => new ShootingRewardEntity
            {
                rewardId = group.Key,
                requireScore = group.First().GetLong("require_score"),
                ItemList = group.Select(r => new BaseItemEntity
                {
                    Id = r.GetLong("item_id"),
                    ItemType = (ItemType)Enum.Parse(typeof(ItemType), r.GetString("item_type")),
                    Name = r.GetString("name"),
                    Quantity = r.GetInt("quantity"),
                }).ToList(),
            }).OrderBy(r => r.requireScore));
            return Task.CompletedTask;
        }

        public List<ShootingRewardEntity> GetRewardList()
        {
            return _rewards.ToList();
        }
    }
}

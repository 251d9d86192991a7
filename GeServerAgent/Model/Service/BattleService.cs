using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Battle;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service.Internal;
using GeServerAgent.Model.Service.Internal.Context;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The fights of a quest. Ready asks the server to open the fight at a spot of the map
    /// ("battle/ready") for one squad; each turn sends the medals used ("battle/turn") and the
    /// server answers with what each did to whom, which is applied to the units of the fight.
    /// </summary>
    public partial class BattleService
    {
        public static BattleService Instance { get; } = new BattleService();

        /// <summary>What a turn did: the commands of each side and their effects on the units.</summary>
        public class ComputedResult
        {
            public List<BattleCommandResultEntity> PlayerCommandResults { get; set; } = new List<BattleCommandResultEntity>();
            public List<BattleCommandResultEntity> EnemyCommandResults { get; set; } = new List<BattleCommandResultEntity>();
            public List<BattleCommandResultEntity> StatusCommandResultsAlly { get; set; } = new List<BattleCommandResultEntity>();
            public List<BattleCommandResultEntity> StatusCommandResultsEnemy { get; set; } = new List<BattleCommandResultEntity>();
            public List<UnitEndEffect> EndEffects { get; set; } = new List<UnitEndEffect>();
            /// <summary>Set when every medal of the player's commands is of one skill kind.</summary>
            public BattleLinkType LinkType { get; set; }
            public bool IsChangeSquad { get; set; }
            public bool IsChangeOnLimit { get; set; }
            public bool IsEscape { get; set; }
            public List<StageUnitEntity> SubstituteUnits { get; set; } = new List<StageUnitEntity>();
            public BattleFormationEntity NewFormation { get; set; }
            /// <summary>The allies whose HP the squad's abilities changed at the turn's start.</summary>
            public List<AbilityAppliedParameter> AbilityAppliedParameters { get; set; } = new List<AbilityAppliedParameter>();
        }

        /// <summary>An ally's HP after the squad's abilities acted on it.</summary>
        public class AbilityAppliedParameter
        {
            public int? Index { get; set; }
            public long? Hp { get; set; }
            public long? MaxHp { get; set; }
        }

        /// <summary>The effects that act on a unit at a turn's end (heal, poison...).</summary>
        public class UnitEndEffect
        {
            public StageUnitEntity StageUnit { get; set; }
            public List<EndEffectResult> Result { get; set; } = new List<EndEffectResult>();
        }

        BattleContext current = new BattleContext();
        int? specifiedTargetIndex;

        public bool Initialized { get; private set; }

        public void Initialize()
        {
            current = new BattleContext();
            specifiedTargetIndex = null;
            Initialized = true;
        }

        public BattleContext GetCurrentBattleContext() => current;

        /// <summary>The enemy the player's commands aim at first; null lets the server pick.</summary>
        public void ChangeSpecifiedTargetIndex(int index)
        {
            specifiedTargetIndex = index;
        }

        /// <summary>Opens the fight of the squad that stopped at the current event of the map.</summary>
        public Task ReadyOnMap()
        {
            var map = QuestService.Instance.Context.Stage.CurrentMap;
            return Ready(map.CurrentEventSquad.Entity.Key, map.CurrentEventNode.Value.Event.SpotKey);
        }

        /// <summary>Opens the fight of the squad with the enemies at the spot ("battle/ready").</summary>
        public async Task Ready(string squadKey, string spotKey)
        {
            var data = await ApiClient.Post("battle/ready", new Dictionary<string, string> { ["squad_key"] = squadKey, ["spot_key"] = spotKey });
            Open(spotKey, data["battle"] as JObject, QuestService.Instance.Context.Squads.FirstOrDefault(s => s.Entity.Key == squadKey)?.Entity);
        }

        /// <summary>The fight the server opened: the squad against the enemies of data.battle.</summary>
        internal void Open(string spotKey, JObject battle, StageSquadEntity squad)
        {
            battle = battle ?? new JObject();
            var enemies = battle["enemies"]?.Children<JObject>().Select(e => MakeStageUnit(e, false)).ToList() ?? new List<StageUnitEntity>();
            for (var i = 0; i < enemies.Count; i++)
            {
                enemies[i].Index = i;
                enemies[i].Id = i + 1;
                enemies[i].Key = new StageUnitKey { SquadNumber = 0, SlotNumber = i + 1 };
            }
            current = new BattleContext
            {
                SpotKey = spotKey,
                EnemyType = QuestData.ParseEnum<BattleMapEnemyType>(battle.Value<string>("enemy_type")),
                IsRaid = QuestService.Instance.Context.QuestType == QuestType.Raid,
                BackgroundResourceId = battle.Value<string>("background_resource_id"),
                BgmResourceId = battle.Value<string>("bgm_resource_id"),
                AllyBattleSquad = new BattleSquad
                {
                    SquadNumber = squad?.SquadNumber ?? 0,
                    Units = squad?.Units ?? new List<StageUnitEntity>(),
                    Guardian = squad?.Guardian,
                    BattleFormation = squad?.BattleFormation,
                },
                EnemyBattleSquad = new BattleSquad { Units = enemies },
            };
            specifiedTargetIndex = null;
        }

        /// <summary>The commands auto play makes: each living ally that can act uses its medal, up to three; a full gauge bursts when auto burst is on.</summary>
        public BattleCommandListEntity MakeAutoCommand(BattleAutoBurstType autoBurst, BattleAutoGuardianType autoGuardian)
        {
            var commands = current.AllyBattleSquad.Units.Where(u => u.IsAlive).Take(3).Select(unit =>
            {
                var burst = autoBurst != BattleAutoBurstType.Mannual && unit.BurstMedal != null && !unit.BurstSealed
                    && unit.CurrentBurstGage >= System.Math.Max(1, unit.BurstGageMaxCount);
                return new BattleCommandEntity(unit, burst ? unit.BurstMedal : MedalOf(unit), true);
            }).ToList();
            return new BattleCommandListEntity(commands);
        }

        /// <summary>Plays a turn with the player's commands ("battle/turn").</summary>
        public Task<ComputedResult> TurnStart(BattleCommandListEntity commands) => Compute("battle/turn", commands);

        /// <summary>Plays the guardian's command ("battle/guardian"); the enemies do not answer it.</summary>
        public Task<ComputedResult> ComputeGuardianCommand(BattleCommandListEntity commands) => Compute("battle/guardian", commands);

        async Task<ComputedResult> Compute(string api, BattleCommandListEntity commands)
        {
            var sent = new JArray(commands.Commands.Select(c => new JObject
            {
                ["unit_index"] = c.CommandUserEntity.Guardian != null ? -1 : c.CommandUserEntity.Index ?? 0,
                ["medal_id"] = c.Medal?.MedalId ?? 0,
                ["burst"] = c.Medal != null && c.Medal.IsBurstMedal,
            }));
            var parameters = new Dictionary<string, string> { ["commands"] = sent.ToString(Newtonsoft.Json.Formatting.None) };
            if (specifiedTargetIndex.HasValue)
            {
                parameters["target_index"] = specifiedTargetIndex.Value.ToString(CultureInfo.InvariantCulture);
            }
            var data = await ApiClient.Post(api, parameters);

            var result = new ComputedResult
            {
                PlayerCommandResults = ReadResults(data["player_results"], true, commands),
                EnemyCommandResults = ReadResults(data["enemy_results"], false, null),
                IsEscape = data.Value<bool?>("is_escape") ?? false,
            };
            var types = commands.Commands.Select(c => c.Medal?.BattleMedalType ?? BattleMedalType.None).Distinct().ToList();
            result.LinkType = commands.Commands.Count >= 3 && types.Count == 1 && (int)types[0] >= 1 && (int)types[0] <= 3
                ? (BattleLinkType)types[0] : BattleLinkType.None;
            var quest = QuestService.Instance.Context;
            if (api == "battle/turn")
            {
                quest.TotalTurn = quest.TotalTurn + 1;
            }
            if (result.LinkType != BattleLinkType.None)
            {
                quest.LinkPoint = quest.LinkPoint + 1;
            }
            current.Won = data.Value<bool?>("is_win") ?? false;
            current.Lost = data.Value<bool?>("is_lose") ?? false;
            if (current.Won)
            {
                var treasures = QuestService.Instance.Context.Stage?.BattleTreasures;
                if (treasures != null && current.SpotKey != null)
                {
                    treasures[current.SpotKey] = new BattleTreasureCount { GoldCount = data.Value<int?>("gold") ?? 0, BoxCount = data.Value<int?>("boxes") ?? 0 };
                }
            }
            return result;
        }

        /// <summary>Reads one side's commands: who acted with which medal, and each effect on a unit, applied to that unit.</summary>
        List<BattleCommandResultEntity> ReadResults(JToken results, bool byAlly, BattleCommandListEntity commands)
        {
            var list = new List<BattleCommandResultEntity>();
            foreach (var item in results?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var user = FindUnit(item.Value<int>("user_index"), byAlly);
                if (user == null) continue;
                var command = commands?.Commands.FirstOrDefault(c => c.CommandUserEntity == user) ?? new BattleCommandEntity(user, MedalOf(user));
                var entity = new BattleCommandResultEntity { Command = command };
                foreach (var effect in item["effects"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                {
                    var isAlly = effect.Value<bool>("is_ally");
                    var target = FindUnit(effect.Value<int>("target_index"), isAlly);
                    if (target == null) continue;
                    var before = target.CurrentHitPoint.GetValueOrDefault();
                    target.CurrentHitPoint = effect.Value<int>("hp");
                    var damage = effect.Value<long>("damage");
                    var unitEffect = new BattleCommandResultEntity.UnitEffect { TargetUnit = target, IsMainTarget = true };
                    unitEffect.StepEffects.Add(new BattleCommandResultEntity.CommandStepEffect
                    {
                        EffectType = BattleMedalEffectType.CharDamage,
                        Step = 1,
                        OrderNumber = 1,
                        Damage = damage,
                        HpDelta = target.CurrentHitPoint.GetValueOrDefault() - before,
                        IsDiedThisEffect = before > 0 && !target.IsAlive,
                        StepUnitStatus = new BattleCommandResultEntity.StepUnitStatus
                        {
                            CurrentHitPoint = target.CurrentHitPoint,
                            MaxHitPoint = target.MaxHitPoint,
                            BurstGage = target.CurrentBurstGage,
                            StatusEffects = target.BattleStatusEffects,
                        },
                    });
                    (isAlly ? entity.AllyUnitEffects : entity.EnemyUnitEffects).Add(unitEffect);
                }
                list.Add(entity);
            }
            return list;
        }

        StageUnitEntity FindUnit(int index, bool isAlly)
        {
            if (isAlly && index < 0) return current.AllyBattleSquad.Guardian;
            return (isAlly ? current.AllyBattleSquad : current.EnemyBattleSquad).Units.FirstOrDefault(u => u.Index == index);
        }

        /// <summary>The medal a unit uses: its active skill medal, else a plain attack of its good kind.</summary>
        static MedalEntity MedalOf(StageUnitEntity unit) =>
            unit.ActiveSkillMedal ?? unit.NextSkillMedal ?? unit.Unit?.UsableSkillMedals.FirstOrDefault()
            ?? new MedalEntity { Name = "攻撃", BattleMedalType = BattleMedalType.Power };

        public void SetTutorialBurstGage(int slot, int value) => SetBurstGage(current.AllyBattleSquad, slot, value);

        public void SetTutorialEnemyBurstGage(int slot, int value) => SetBurstGage(current.EnemyBattleSquad, slot, value);

        public void SetTutorialSkillMedal(int slot, BattleMedalType type) => SetSkillMedal(current.AllyBattleSquad, slot, type);

        public void SetTutorialEnemySkillMedal(int slot, BattleMedalType type) => SetSkillMedal(current.EnemyBattleSquad, slot, type);

        static void SetBurstGage(BattleSquad squad, int slot, int value)
        {
            var unit = squad.Units.FirstOrDefault(u => u.Key?.SlotNumber == slot);
            if (unit != null) unit.CurrentBurstGage = value;
        }

        /// <summary>The tutorial's next medal for the unit in the slot: its own medal of the kind, else one of that kind.</summary>
        static void SetSkillMedal(BattleSquad squad, int slot, BattleMedalType type)
        {
            var unit = squad.Units.FirstOrDefault(u => u.Key?.SlotNumber == slot);
            if (unit == null) return;
            unit.ActiveSkillMedal = unit.SkillMedalSets.Select(s => s.Medal).FirstOrDefault(m => m.BattleMedalType == type)
                ?? new MedalEntity { Name = type.ToString(), BattleMedalType = type };
        }

        /// <summary>A unit of a fight from the server's answer (unit_id or enemy_id, level, name, attribute, hit_point, max_hit_point, attack, defense, activity).</summary>
        internal static StageUnitEntity MakeStageUnit(JObject unit, bool isAlly)
        {
            var maxHp = unit.Value<int?>("max_hit_point") ?? unit.Value<int>("hit_point");
            var entity = new StageUnitEntity
            {
                Id = unit.Value<long?>("player_unit_id"),
                IsAlly = isAlly,
                UnitType = isAlly ? UnitType.Unit : QuestData.ParseEnum<UnitType>(unit.Value<string>("unit_type")),
                UnitId = unit.Value<long?>("unit_id") ?? unit.Value<long?>("enemy_id") ?? 0,
                Name = unit.Value<string>("name"),
                Level = unit.Value<int?>("level"),
                BattleAttribute = QuestData.ParseEnum<BattleAttribute>(unit.Value<string>("attribute")),
                MaxHitPoint = maxHp,
                CurrentHitPoint = unit.Value<int>("hit_point"),
                CurrentAttack = unit.Value<int>("attack"),
                CurrentDefense = unit.Value<int>("defense"),
                CurrentActivity = unit.Value<int?>("activity"),
                BurstGageMaxCount = 100,
                IsActionable = true,
                IsSelectableMedal = isAlly,
                IsBoss = unit.Value<bool?>("is_boss") ?? false,
            };
            if (isAlly)
            {
                entity.Unit = CommonQuestService.MakeUnit(entity.UnitId, entity.Level ?? 1);
                entity.Unit.PlayerUnitId = entity.Id ?? 0;
            }
            else
            {
                entity.Enemy = CommonQuestService.MakeEnemy(entity.UnitId);
            }
            return entity;
        }
    }
}

using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.Internal;
using Xunit;

namespace Gemini.Tests
{
    [Collection("EngineLoop")]
    public class QuestServiceTests
    {
        static int Stamina() => PlayerDataService.Instance.Core.GetInt("stamina");

        [Fact]
        public void StartedStageSetsOutThePartyOnRoutesTheGameReads()
        {
            using var session = new ServerSession().Initialize();
            var stage = CommonQuestService.Instance.GetQuestStage(QuestType.Area, 10101);
            var stamina = Stamina();

            var state = CommonQuestService.Instance.StartQuest(stage, 1, "", null, false);
            ServerSession.RunFrames(state);

            Assert.Equal(QuestStartState.Success, state.Result);
            Assert.Equal(stamina - 5, Stamina());
            var map = QuestService.Instance.Context.Stage.CurrentMap;
            Assert.NotEmpty(map.Squads);
            Assert.All(map.Squads, squad => Assert.True(squad.IsAlive && !squad.Entity.IsGuest));
            // The route's attribute is that of the first enemy on it (a goblin of earth).
            Assert.Equal(BattleAttribute.Earth, new BattleMapRoute(map, 1).BattleAttribute);
        }

        [Fact]
        public void SquadsFightTheirWayToTheGoalAndTheClearIsCounted()
        {
            using var session = new ServerSession().Initialize();
            var stage = CommonQuestService.Instance.GetQuestStage(QuestType.Area, 10201);
            Assert.False(AreaService.Instance.IsChallengeableStage(20101));
            ServerSession.RunFrames(CommonQuestService.Instance.StartQuest(stage, 1, "", null, false));
            var map = QuestService.Instance.Context.Stage.CurrentMap;
            map.Squads.ForEach(squad => squad.SetRoute(0));

            var fights = 0;
            var turns = 0;
            for (var step = 0; step < 2000 && map.State != BattleMapStateType.Goal; step++)
            {
                map.Move(1f / 30f);
                if (map.State != BattleMapStateType.Event) continue;
                map.ExecuteEvent();
                if (map.CurrentEventNode.Value.Event.EventType == BattleMapEventType.Enemy)
                {
                    fights++;
                    ServerSession.RunFrames(BattleService.Instance.ReadyOnMap());
                    var battle = BattleService.Instance.GetCurrentBattleContext();
                    while (!battle.IsWin() && !battle.IsLose())
                    {
                        var turn = BattleService.Instance.TurnStart(BattleService.Instance.MakeAutoCommand(BattleAutoBurstType.Mannual, default));
                        ServerSession.RunFrames(turn);
                        turns++;
                    }
                    Assert.True(battle.IsFinished());
                    // The map shown again after the fight routes its squads anew; they keep their place.
                    var at = map.CurrentEventSquad.EventNode;
                    map.Squads.ForEach(squad => squad.SetRoute(0));
                    Assert.Same(at, map.CurrentEventSquad.EventNode);
                    map.CurrentEventNode.Value.Event.Complete();
                }
                map.EndEvent();
            }

            Assert.Equal(BattleMapStateType.Goal, map.State);
            Assert.Equal(2, fights);
            // The next battle turn of the quest follows every turn fought so far.
            Assert.Equal(turns + 1, (int)QuestService.Instance.Context.TotalTurn);
            // The treasure box on the way and both fights' gold count towards what was picked up.
            var acquired = CommonQuestService.Instance.GetAcquiredTreasures();
            Assert.Equal(50 + 100 + 500, acquired.GoldQuantity);
            var gold = PlayerDataService.Instance.Core.GetLong("gold");
            var clear = CommonQuestService.Instance.ClearStage();
            ServerSession.RunFrames(clear);
            Assert.Equal(gold + 140 + 650, PlayerDataService.Instance.Core.GetLong("gold"));
            Assert.True(AreaService.Instance.IsChallengeableStage(20101));
            // The result screen reads a first clear from the stage under way.
            Assert.Equal(1, QuestService.Instance.Context.Stage.CurrentState.Entity.ClearCount);
        }

        [Fact]
        public void AStartWithoutStaminaOrKeyIsRefusedAndTakesNothing()
        {
            using var session = new ServerSession().Initialize();
            var stamina = Stamina();
            session.Server.Player["stamina"] = 3;
            var state = CommonQuestService.Instance.StartQuest(CommonQuestService.Instance.GetQuestStage(QuestType.Area, 10101), 1, "", null, false);
            ServerSession.RunFrames(state);
            Assert.Equal(QuestStartState.NeedRecoverStamina, state.Result);

            // The deep section takes two keys; the player holds two, picks the key, and starts once.
            session.Server.Player["stamina"] = stamina;
            var deep = DungeonService.Instance.GetDungeonQuestStages(601).Single(s => s.SectionNumber == 2);
            DungeonService.Instance.SelectSectionKey(deep.SectionId, DungeonService.Instance.GetSectionChallengeKey(deep.SectionId).Single());
            var first = DungeonService.Instance.StartDungeonStage(deep);
            ServerSession.RunFrames(first);
            Assert.NotNull(first.Result);
            Assert.Equal(deep.StageId, DungeonService.Instance.GetCurrentDungeonStage().StageId);
            var again = DungeonService.Instance.StartDungeonStage(deep);
            ServerSession.RunFrames(again);
            Assert.Null(again.Result);
        }
    }
}

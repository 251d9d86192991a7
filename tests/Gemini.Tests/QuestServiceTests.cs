using System.Linq;
using System.Threading.Tasks;
using Gemini;
using Gemini.Quest;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.Internal;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Gemini.Tests.ScenePieces;

namespace Gemini.Tests
{
    [Collection("EngineLoop")]
    public class QuestServiceTests : System.IDisposable
    {
        public void Dispose() => Clear();

        static int Stamina() => PlayerDataService.Instance.Core.GetInt("stamina");

        /// <summary>The party screen's sortie button, as its click calls it.</summary>
        class SallyLayer : QuestPartyViewLayer
        {
            public Task Click(Button button) => OnSallyButton(button);
        }

        /// <summary>The party screen over the quest page of the first stage, its first party chosen.</summary>
        static SallyLayer PartyScreen(ServerSession session)
        {
            // Every unit is home: with one away, the button asks first.
            session.Server.PlayerData["expedition_units"].Children().ToList().ForEach(unit => unit.Remove());
            session.Initialize();
            var scene = Scene();
            var quest = Layer<QuestModel>(scene);
            quest.SelectedQuestType = QuestType.Main;
            quest.currentStage.Value = CommonQuestService.Instance.GetQuestStage(QuestType.Area, 10101);
            quest.selectedPartyNumber.Value = 1;
            var party = Fill(Layer<SallyLayer>(scene.transform.parent));
            party.Bind(scene);
            return party;
        }

        [Fact]
        public void TheSortieButtonStartsTheStageAndSetsOutThePartyOnRoutesTheGameReads()
        {
            using var session = new ServerSession();
            var party = PartyScreen(session);
            var stamina = Stamina();

            ServerSession.RunFrames(party.Click(Field<Button>(party, "sallyButton")));

            Assert.Equal(stamina - 5, Stamina());
            Assert.Equal(stamina - 5, session.Server.Player.Value<int>("stamina"));
            var map = QuestService.Instance.Context.Stage.CurrentMap;
            Assert.NotEmpty(map.Squads);
            Assert.All(map.Squads, squad => Assert.True(squad.IsAlive && !squad.Entity.IsGuest));
            // The route's attribute is that of the first enemy on it (a goblin of earth).
            Assert.Equal(BattleAttribute.Earth, new BattleMapRoute(map, 1).BattleAttribute);
        }

        [Fact]
        public void AFriendsGuestSquadSetOutFromThePartyScreenFightsInTheFriendsFormation()
        {
            using var session = new ServerSession();
            var party = PartyScreen(session);
            // The friend picked on the friend list, as its icon's click sets it: Sora, whose squad stands in the wedge.
            party.SceneModel.FindModel<QuestModel>().currentGuestSquad.Value = CommonQuestService.Instance.GetGuestSquads(QuestType.Area, 10101).Single(g => g.FriendId == 10000003);
            ServerSession.RunFrames(party.Click(Field<Button>(party, "sallyButton")));

            // The guest squad alone takes the lower route, to the two slimes, and fights them.
            var map = QuestService.Instance.Context.Stage.CurrentMap;
            var guest = map.Squads.Single(squad => squad.Entity.IsGuest);
            guest.SetRoute(1);
            while (map.State != BattleMapStateType.Event) map.Move(1f / 30f);
            var battle = Battle(Scene());
            battle.State = BattleLogicState.Standby;
            Play(() => battle.State == BattleLogicState.Command);
            Assert.Equal(2, guest.Entity.BattleFormationId);
        }

        /// <summary>The map's result screen bound on the scene as its prefab holds it, and the map model it follows gone to the state given.</summary>
        static BattleMapClearBinder ResultScreen(SceneModel scene, BattleMapState state)
        {
            var battleMap = Layer<BattleMapModel>(scene);
            // The map's squads, as the map screen set them out.
            QuestService.Instance.Context.Squads.ForEach(squad => battleMap.UnitGroups.Add(new BattleMapUnitGroup { squad = squad }));
            var result = FillDeep(Layer<BattleMapClearBinder>(scene.transform.parent), 2);
            Field<ScrollRect>(result, "itemScroll").verticalScrollbar = new GameObject("scrollbar").AddComponent<Scrollbar>();
            Asset(Field<CommonNumberToggle>(Field<CommonNumberToggleGroup>(result, "toggleGroup"), "togglePrefab")).gameObject.AddComponent<Toggle>();
            result.Bind(scene);
            battleMap.State = state;
            return result;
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
            // The map cleared, its result screen reports the clear.
            var scene = Scene();
            var quest = Layer<QuestModel>(scene);
            ResultScreen(scene, BattleMapState.Clear);
            for (var until = System.DateTime.UtcNow.AddSeconds(10); PlayerDataService.Instance.Core.GetLong("gold") == gold && System.DateTime.UtcNow < until;)
            {
                ServerSession.RunFrames(Task.Delay(1));
            }
            Assert.Equal(gold + 140 + 650, PlayerDataService.Instance.Core.GetLong("gold"));
            Assert.True(AreaService.Instance.IsChallengeableStage(20101));
            // The result screen reads a first clear from the stage under way.
            Assert.True(quest.IsReleseQuest);
        }

        [Fact]
        public void AQuestBattleOnTheBattleScreenGoesFromStandbyThroughCommandToAWinOverTheEnemiesOnTheField()
        {
            using var session = new ServerSession().Initialize();
            ServerSession.RunFrames(CommonQuestService.Instance.StartQuest(CommonQuestService.Instance.GetQuestStage(QuestType.Area, 10101), 1, "", null, false));
            // The squads take the lower route, whose first spot holds two slimes.
            var map = QuestService.Instance.Context.Stage.CurrentMap;
            map.Squads.ForEach(squad => squad.SetRoute(1));
            while (map.State != BattleMapStateType.Event) map.Move(1f / 30f);

            var battle = Battle(Scene());
            Assert.Equal(new long[] { 2, 2 }, battle.Enemies.Select(e => e.Entity.UnitId));
            battle.State = BattleLogicState.Standby;
            Play(() => battle.State == BattleLogicState.Command);
            // The auto button pressed once: auto play against all but bosses.
            battle.AutoBattle = BattleAutoType.HalfMannual;
            Play(() => battle.State == BattleLogicState.Win);

            Assert.All(battle.Enemies, enemy => Assert.True(enemy.IsDead));
            // The battle screen closed, its units' clocks go with it.
            battle.Model.RemoveLayer(nameof(BattleModel));
            Assert.Empty(TimeNode.Battle.Children);
        }

        [Fact]
        public void EnteringADungeonSectionFromThePartyScreenTakesItsKeyOnceAndTheNextFloorNone()
        {
            using var session = new ServerSession().Initialize();
            int Keys() => session.Server.PlayerData["items"].Single(i => i.Value<string>("item_id") == "13").Value<int>("count");
            var floors = DungeonService.Instance.GetDungeonQuestStages(601).Where(s => s.SectionNumber == 1).ToList();
            var scene = Scene();
            var quest = Layer<QuestModel>(scene);
            quest.SelectedQuestType = QuestType.ChapterDungeon;
            quest.currentStage.Value = floors[0];
            quest.selectedPartyNumber.Value = 1;
            var party = Fill(Layer<SallyLayer>(scene.transform.parent));
            // The party list the screen shows (no squad of it empty).
            var list = Layer<QuestIconGridList>(party);
            Set(list, "_listBody", Layer<ListBody>(list));
            Set(party, "listPanel", Layer<QuestIconListPanel>(party));
            Field<QuestIconListPanel>(party, "listPanel")._iconList = list;
            party.Bind(scene);
            // The key the player picked for the section, and the toggle that skips the confirmation.
            DungeonService.Instance.SelectSectionKey(floors[0].SectionId, DungeonService.Instance.GetSectionChallengeKey(floors[0].SectionId).First());
            Field<Toggle>(party, "skipSallyConfirm").isOn = true;

            ServerSession.RunFrames(party.Click(Field<Button>(party, "sallyButton")));
            Assert.Equal(floors[0].StageId, DungeonService.Instance.GetCurrentDungeonStage().StageId);
            Assert.Equal(2 - 1, Keys());

            // The floor cleared, the next action dialog's next button starts the next floor.
            var gold = session.Server.Player.Value<long>("gold");
            var panel = Fill(Layer<DungeonNextActionDialogPanel>(scene.transform.parent));
            panel.SceneModel = scene;
            // The dialog the panel sits in, as deploying it sets it.
            Set(panel, "_parentDialog", Layer<DungeonNextActionDialog>(scene.transform.parent));
            Deploy(panel);
            Field<Button>(panel, "nextButton").onClick.Invoke();
            Until(() => DungeonService.Instance.GetCurrentDungeonStage().StageId == floors[1].StageId);

            Assert.Equal(floors[1].StageId.ToString(), session.Server.PlayerData["dungeon"].Single().Value<string>("stage_id"));
            Assert.Equal(1, Keys());
            // The first floor's gold came with its clear.
            Assert.Equal(gold + 100, session.Server.Player.Value<long>("gold"));

            // The player escapes on the second floor: the server empties the dungeon and the result screen shows the floor.
            var result = ResultScreen(scene, BattleMapState.Escape);
            Until(() => Field<Text>(result, "stageNameText").text == floors[1].StageName);
            Assert.Empty(session.Server.PlayerData["dungeon"]);
        }

        /// <summary>The map screen's header, its retreat as the map menu's exit button calls it.</summary>
        class MapHeader : BattleMapHeaderBinder
        {
            public Task Retreat() => Exit();
        }

        [Fact]
        public void RetreatOnADungeonFloorShowsThePullBackDialogOnceAndItsCancelClosesTheDialogLayer()
        {
            using var session = new ServerSession().Initialize();
            var floor = DungeonService.Instance.GetDungeonQuestStages(601).First(s => s.SectionNumber == 1);
            DungeonService.Instance.SelectSectionKey(floor.SectionId, DungeonService.Instance.GetSectionChallengeKey(floor.SectionId).First());
            ServerSession.RunFrames(CommonQuestService.Instance.StartQuest(floor, 1, "", null, false));
            var scene = Scene();
            var layer = Dialogs(scene).GetPageDialogViewLayer();
            FillAll(Field<DungeonPullBackDialog>(Cached<Gemini.Resource.Cache.QuestComponentPrefabCache>(), "dungeonPullBackDialog"));
            var header = Layer<MapHeader>(scene.transform.parent);
            header.SceneModel = scene;

            ServerSession.RunFrames(header.Retreat());
            Assert.Single(layer.ActiveDialogComponents);
            Click(Field<Button>(scene.GetComponentInChildren<DungeonPullBackDialogPanel>(), "cancelButton"));

            // The floor goes on: no dialog is left over the map.
            Assert.Empty(layer.ActiveDialogComponents);
            Assert.Equal(floor.StageId, DungeonService.Instance.GetCurrentDungeonStage().StageId);
        }

        [Fact]
        public void AnActionEffectPlayedByTheGamesPlayerMovesItsUserToTheTargetAndEnds()
        {
            using var session = new ServerSession().Initialize();
            var scene = Scene();
            // An effect whose start moves the user over half a second to a step above the target, then ends.
            var data = ScriptableObject.CreateInstance<ActionEffectData>();
            var move = data.GetValue(data.MakeNode(ActionEffectData.ValueType.Move, new Rect()));
            move.Move_Location = ActionEffectData.LocationType.Target;
            move.Move_Offset = new Vector3(0, 1, 0);
            move.Move_Length = 0.5f;
            var end = data.GetValue(data.MakeNode(ActionEffectData.ValueType.End, new Rect()));
            data.Attach(data.GetValue(data.FindRoot(ActionEffectData.ValueType.Start)).ID, move.ID, false);
            data.Attach(move.ID, end.ID, false);
            var user = Make("user").transform;
            var player = new CommonActionPlayer(scene, data, user, Vector3.zero, TimeNode.Root) { TargetOrigin = new Vector3(4, 0, 0) };

            var play = player.PlayAsync();
            Pass(0.25f);
            Assert.InRange(user.position.x, 1f, 3f);
            Pass(0.5f);
            ServerSession.RunFrames(play);

            Assert.Equal(new Vector3(4, 1, 0), user.position);
            Assert.True(player.IsDisposed);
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
            var first = CommonQuestService.Instance.StartQuest(deep, 1, "", null, false);
            ServerSession.RunFrames(first);
            Assert.Equal(QuestStartState.Success, first.Result);
            Assert.Equal(deep.StageId, DungeonService.Instance.GetCurrentDungeonStage().StageId);
            var again = CommonQuestService.Instance.StartQuest(deep, 1, "", null, false);
            ServerSession.RunFrames(again);
            Assert.Equal(QuestStartState.NotChallengeable, again.Result);
        }
    }
}

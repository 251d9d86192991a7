using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Gemini;
using Gemini.Quest;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.Internal;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Gemini.Tests
{
    [Collection("EngineLoop")]
    public class QuestServiceTests : System.IDisposable
    {
        public void Dispose() => Resume();

        /// <summary>
        /// An error the game meets stops it (the error handler's abort stops its clocks), as the
        /// scenes' missing assets do after a job is done: each test starts and leaves it running.
        /// </summary>
        internal static void Resume()
        {
            Time.timeScale = 1f;
            TimeNode.Root.Paused = false;
        }

        static int Stamina() => PlayerDataService.Instance.Core.GetInt("stamina");

        /// <summary>The party screen's sortie button, as its click calls it.</summary>
        class SallyLayer : QuestPartyViewLayer
        {
            public Task Click(Button button) => OnSallyButton(button);
        }

        [Fact]
        public void TheSortieButtonStartsTheStageAndSetsOutThePartyOnRoutesTheGameReads()
        {
            using var session = new ServerSession();
            // Every unit is home: with one away, the button asks first.
            session.Server.PlayerData["expedition_units"].Children().ToList().ForEach(unit => unit.Remove());
            session.Initialize();
            var scene = Scene();
            var quest = Layer<QuestModel>(scene);
            quest.SelectedQuestType = QuestType.Main;
            quest.currentStage.Value = CommonQuestService.Instance.GetQuestStage(QuestType.Area, 10101);
            quest.selectedPartyNumber.Value = 1;
            var party = Layer<SallyLayer>(scene.transform.parent);
            Fill(party);
            party.Bind(scene);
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
            var battleMap = Layer<BattleMapModel>(scene);
            var result = Layer<BattleMapClearBinder>(scene.transform.parent);
            Fill(result);
            Field<ScrollRect>(result, "itemScroll").verticalScrollbar = new GameObject("scrollbar").AddComponent<Scrollbar>();
            result.Bind(scene);
            battleMap.State = BattleMapState.Clear;
            for (var until = System.DateTime.UtcNow.AddSeconds(10); PlayerDataService.Instance.Core.GetLong("gold") == gold && System.DateTime.UtcNow < until;)
            {
                ServerSession.RunFrames(Task.Delay(1));
            }
            Assert.Equal(gold + 140 + 650, PlayerDataService.Instance.Core.GetLong("gold"));
            Assert.True(AreaService.Instance.IsChallengeableStage(20101));
            // The result screen reads a first clear from the stage under way.
            Assert.True(quest.IsReleseQuest);
        }

        /// <summary>The dungeon's next-action panel, deployed as its dialog deploys it.</summary>
        class DeployedNextActionPanel : DungeonNextActionDialogPanel
        {
            public Task Deploy() => OnPanelDeploy(null, null);
        }

        [Fact]
        public void TheDungeonsNextButtonClearsTheFloorAndStartsTheNext()
        {
            using var session = new ServerSession().Initialize();
            var floors = DungeonService.Instance.GetDungeonQuestStages(601).Where(s => s.SectionNumber == 1).ToList();
            ServerSession.RunFrames(DungeonService.Instance.StartDungeonStage(floors[0]));
            var gold = session.Server.Player.Value<long>("gold");

            var scene = Scene();
            var panel = Layer<DeployedNextActionPanel>(scene.transform.parent);
            Fill(panel);
            panel.SceneModel = scene;
            // The dialog the panel sits in, as deploying it sets it.
            Set(panel, "_parentDialog", Layer<DungeonNextActionDialog>(scene.transform.parent));
            ServerSession.RunFrames(panel.Deploy());
            Field<Button>(panel, "nextButton").onClick.Invoke();
            for (var until = System.DateTime.UtcNow.AddSeconds(10); DungeonService.Instance.GetCurrentDungeonStage().StageId != floors[1].StageId && System.DateTime.UtcNow < until;)
            {
                ServerSession.RunFrames(Task.Delay(1));
            }

            Assert.Equal(floors[1].StageId, DungeonService.Instance.GetCurrentDungeonStage().StageId);
            Assert.Equal(floors[1].StageId.ToString(), session.Server.PlayerData["dungeon"].Single().Value<string>("stage_id"));
            // The first floor's gold came with its clear.
            Assert.Equal(gold + 100, session.Server.Player.Value<long>("gold"));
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

        /// <summary>
        /// The scene's frame as the boot scene holds it (root, model, view and loader models), with
        /// no loader data: the boot is not run and loading a scene brings up no layers.
        /// </summary>
        internal static SceneModel Scene()
        {
            var rootObject = new GameObject("SceneRoot");
            rootObject.AddComponent<SceneRoot>().enabled = false;
            var model = Layer<SceneModel>(rootObject.transform);
            // The sound effects' player and the buttons' sound, as the audio manager's prefab holds them.
            var se = AudioManager.Instance.gameObject.AddComponent<SoundComponent>();
            se.Initialize(0);
            Set(AudioManager.Instance, "seComponent", se);
            var systemSe = ScriptableObject.CreateInstance<SystemSESet>();
            Set(systemSe, "button", ScriptableObject.CreateInstance<SESetting>());
            Set(AudioManager.Instance, "systemSeSet", systemSe);
            Set(model, "view", model.gameObject.AddComponent<SceneViewModel>());
            Set(model, "loader", model.gameObject.AddComponent<SceneLoaderModel>());
            // As the root's start does first: errors are shown on this scene.
            ExceptionHandler.Instance.Initialize(model);
            Resume();
            return model;
        }

        /// <summary>A layer of the scene, a child of the scene model as the loader adds it.</summary>
        internal static T Layer<T>(Component parent) where T : Component
        {
            var layer = new GameObject(typeof(T).Name);
            layer.transform.SetParent(parent.transform, false);
            return layer.AddComponent<T>();
        }

        /// <summary>Sets a serialized field, as the scene file does.</summary>
        internal static void Set(object target, string name, object value) => FieldOf(target, name).SetValue(target, value);

        /// <summary>Gives a layer its serialized objects and components (prefabs as blanks of their kind), as its prefab holds them.</summary>
        internal static void Fill(Component layer)
        {
            for (var type = layer.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetCustomAttribute<SerializeField>() == null || field.GetValue(layer) != null) continue;
                    var held = new GameObject(field.Name);
                    held.AddComponent<RectTransform>();
                    held.transform.SetParent(layer.transform, false);
                    if (field.FieldType == typeof(GameObject)) field.SetValue(layer, held);
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract) field.SetValue(layer, held.AddComponent(field.FieldType));
                }
            }
        }

        internal static T Field<T>(object target, string name) => (T)FieldOf(target, name).GetValue(target);

        static FieldInfo FieldOf(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) return field;
            }
            throw new System.MissingFieldException(target.GetType().Name, name);
        }
    }
}

/*
 * Preloads the battle for the current tutorial stage. LoadBattle resolves the stage's quest and
 * battle map, syncs the map's spots, and picks the first spot whose key contains "ボス". It then
 * starts the quest, readies the battle service for the first squad of the current map at that
 * spot, and finally loads the Battle scene. Each step is awaited in that order. Exceptions are
 * passed to ExceptionHandler and do not reach the caller.
 */
namespace Gemini
{
    using GeServerAgent.Model.Entity.Define;
    using GeServerAgent.Model.Entity.ViewModel.Quest;
    using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
    using GeServerAgent.Model.Entity.ViewModel.BattleMap;
    using GeServerAgent.Model.Service;
    using GeServerAgent.Model.Entity.ViewModel.Tutorial;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Linq;
    using GeServerAgent.Utility;

    public static class BattleLoadUtil
    {
        /// <summary>
        /// チュートリアル中かつデータが存在する場合にデータを先読み
        /// </summary>
        /// <param name="model"></param>
        /// <param name="tutorial"></param>
        /// <returns></returns>
        public static async Task LoadBattle(SceneModel model, TutorialEntity tutorial)
        {
            try
            {
                // Outside the tutorial, the method logs an error and returns without loading
                // anything.
                if (!TutorialInfo.Instance.IsTutorialActive())
                {
                    GeLogger.Error("チュートリアル中ではないので使えません");
                    return;
                }

                var areaStageId = tutorial.AreaZoneStageId.Value;
                var questEntity = CommonQuestService.Instance.GetQuestStage(QuestType.Area, areaStageId);
                var battleMapEntity = BattleMapService.Instance.FindBattleMap(questEntity.BattleMapId);

                var spots= new List<BattleMapEntity.Spot>();
                // The sync is awaited before Routes is scanned, so the scan runs only after it
                // completes.
                await battleMapEntity.SyncMapSpotInfo(QuestType.Area, areaStageId);
                // Several routes can list the same spot, so the Contains check keeps each spot
                // once. The list follows route order, and its first entry becomes the target.
                foreach (var route in battleMapEntity.Routes)
                {
                    foreach (var spot in route.Spots)
                    {
                        if (spot.SpotKey.Contains("ボス") && !spots.Contains(spot))
                        {
                            spots.Add(spot);
                        }
                    }
                }

                // First throws when no matching spot exists; the exception goes to the catch
                // below.
                var targetSpot = spots.First();

                if (questEntity == null)
                {
                    GeLogger.Warning("questEntity null");
                }
                // The party and quest services are initialised here, if needed, before StartQuest
                // runs.
                if (!PartyService.Instance.Initialized)
                {
                    PartyService.Instance.Initialize();
                }
                if (!QuestService.Instance.Initialized)
                {
                    QuestService.Instance.Initialize();
                }

                // get guest entity
                GuestSquadEntity guestEntity = CommonQuestService.Instance
                    .GetGuestSquads(QuestType.Area, areaStageId)
                    .FirstOrDefault();

                // If the stage offers a guest squad, the first one is used and the quest starts as
                // AnotherUser with that squad's primary key. Otherwise it starts as NewGame with
                // an empty key.
                if (guestEntity == null)
                {
                    // start auto quest
                    await CommonQuestService.Instance.StartQuest(
                        questEntity,
                        Constants.AreaStartType.NewGame,
                        "",
                        null);
                }
                else
                {
                    // start quest with guest user
                    await CommonQuestService.Instance.StartQuest(
                        questEntity,
                        Constants.AreaStartType.AnotherUser,
                        guestEntity.GetPrimaryKey(),
                        null);
                }

                // This is read after StartQuest has been awaited. The first squad on the current
                // map is the one sent into battle.
                var squadId = QuestService.Instance.Context.Stage.CurrentMap.Squads.First().Entity.Key;

                if (!BattleService.Instance.Initialized)
                {
                    BattleService.Instance.Initialize();
                }

                if (targetSpot == null)
                {
                    GeLogger.Warning("spot null");
                }

                // The battle is readied for the squad and spot before the scene loader is asked
                // for SceneFlag.Battle.
                await BattleService.Instance.Ready(squadId, targetSpot.SpotKey);
                await model.Loader.Load(SceneFlag.Battle);

            }
            catch (System.Exception e)
            {
                // Because the exception is handled here, an awaiting caller sees the task complete
                // normally.
                ExceptionHandler.Instance.Handle(e);
            }
        }
    }
}

/*
 * Extension methods on SceneLoaderModel that turn navigation requests into scene loads. LoadAsync
 * maps a DestinationPageType to a scene flag and optional view layer, a quest or shop load, a
 * dialog, or an external URL. The LoadQuestAsync overloads resolve a quest stage, set the
 * selections on QuestModel, build a view-layer history, preload a background and then load the
 * Quest scene with that history. LoadShopAsync writes the starting tab and exchange settings into
 * ShopPageModel before loading the Shop scene. LoadForMissionChallgeAsync takes the first
 * uncleared condition of a mission and routes to the matching screen, mostly through LoadAsync. In
 * each path the page models are written before the scene load is awaited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Area;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Service;
using GeServerAgent.Security;
using GeServerAgent.Utility;
using Gemini.Party;
using UnityEngine;
using UniRx;

namespace Gemini
{
    /// <summary>
    /// Stateless apart from one static scene model field; every public method takes the loader and
    /// scene model explicitly and awaits the scene load it starts.
    /// </summary>
    public static class SceneLoaderModelExtensions
    {
        /// <summary>
        /// Scene model read by CloseDialog to reach the tutorial's common dialog layer; no public
        /// method here assigns it.
        /// </summary>
        private static SceneModel _sceneModel;
        /// <summary>
        /// Maps one destination to one action: scene-plus-layer loads for gacha, party edit and
        /// dear-event pages, plain scene loads for whole scenes, LoadQuestAsync for quest types,
        /// LoadShopAsync for shop tabs, and non-scene actions for dialog, serial code and URL.
        /// destId is used only by Raid and destUrl only by Url.
        /// </summary>
        public static async Task LoadAsync(this SceneLoaderModel loader, SceneModel model,
            GeServerAgent.Model.Entity.Define.DestinationPageType destPage, long? destId = null, string destUrl = null)
        {
            switch (destPage)
            {
                case DestinationPageType.Box:
                    // The four box destinations all open the Gacha scene and differ only in the
                    // starting view layer, whereas Gacha below loads the scene without naming a
                    // layer.
                    await loader.Load(model, SceneFlag.Gacha, ViewLayerFlagName.GachaGemMain, true);
                    break;
                case DestinationPageType.FriendBox:
                    await loader.Load(model, SceneFlag.Gacha, ViewLayerFlagName.GachaFriendPointlMain, true);
                    break;
                case DestinationPageType.TicketBox:
                    await loader.Load(model, SceneFlag.Gacha, ViewLayerFlagName.GachaTicketMain, true);
                    break;
                case DestinationPageType.LimitedBox:
                    await loader.Load(model, SceneFlag.Gacha, ViewLayerFlagName.GachaLimitedMain, true);
                    break;
                case DestinationPageType.Gacha:
                    await loader.Load(SceneFlag.Gacha, true);
                    break;
                case DestinationPageType.Thebes:
                    // Thebes maps to the Regular quest type; this overload looks up the current
                    // stage itself and only keeps it if it is of the requested type.
                    await loader.LoadQuestAsync(model, GeServerAgent.Model.Entity.Define.QuestType.Regular);
                    break;
                case DestinationPageType.Event:
                    await loader.LoadQuestAsync(model, GeServerAgent.Model.Entity.Define.QuestType.Event);
                    break;
                case DestinationPageType.ReprintRegularEvent:
                    await loader.LoadQuestAsync(model, GeServerAgent.Model.Entity.Define.QuestType.EventReprintRegular);
                    break;
                case DestinationPageType.Dungeon:
                    await loader.LoadQuestAsync(model, GeServerAgent.Model.Entity.Define.QuestType.Dungeon);
                    break;
                case DestinationPageType.DayOfWeek:
                    await loader.LoadQuestAsync(model, GeServerAgent.Model.Entity.Define.QuestType.WeekDay);
                    break;
                case DestinationPageType.Raid:
                    // Raid is the only quest destination that forwards destId, which makes
                    // LoadQuestAsync open that raid directly.
                    await loader.LoadQuestAsync(model, GeServerAgent.Model.Entity.Define.QuestType.Raid, destId: destId);
                    break;
                case DestinationPageType.Present:
                    await loader.Load(SceneFlag.Present, true);
                    break;
                // Home has no case body, so the call completes without loading any scene.
                case DestinationPageType.Home:
                    break;
                case DestinationPageType.GemShop:
                    // Shop destinations map to tabs: GemShop to Point, StoneShop to Stone,
                    // TicketShop to Expansion and ExchangeShop to Exchange, each with the default
                    // exchange type and no exchange id.
                    await loader.LoadShopAsync(model, ShopTabType.Point);
                    break;
                case DestinationPageType.StoneShop:
                    await loader.LoadShopAsync(model, ShopTabType.Stone);
                    break;
                case DestinationPageType.TicketShop:
                    await loader.LoadShopAsync(model, ShopTabType.Expansion);
                    break;
                case DestinationPageType.ExchangeShop:
                    await loader.LoadShopAsync(model, ShopTabType.Exchange);
                    break;
                case DestinationPageType.PartyEdit:
                    await loader.Load(model, SceneFlag.PartyEdit, ViewLayerFlagName.PartyEditMain, true);
                    break;
                case DestinationPageType.Enhance:
                    // Enhance, LimitBreak, GrowthInquiry and Sale all open the PartyEdit scene at
                    // different starting layers; mission routing sets PartyPageModel's tab before
                    // some of these.
                    await loader.Load(model,SceneFlag.PartyEdit,ViewLayerFlagName.PartyEnchant1, true);
                    break;
                case DestinationPageType.LimitBreak:
                    await loader.Load(model, SceneFlag.PartyEdit, ViewLayerFlagName.PartyLimitBreak, true);
                    break;
                case DestinationPageType.GrowthInquiry:
                    await loader.Load(model,SceneFlag.PartyEdit, ViewLayerFlagName.PartyStatusRaising, true);
                    break;
                case DestinationPageType.Sale:
                    await loader.Load(model,SceneFlag.PartyEdit, ViewLayerFlagName.PartySaleMain, true);
                    break;
                case DestinationPageType.BackYard:
                    // BackYard opens the HeadQuarter scene, Workshop the Craft scene and Pantry
                    // the Cook scene.
                    await loader.Load(SceneFlag.HeadQuarter, true);
                    break;
                case DestinationPageType.Fishing:
                    await loader.Load(SceneFlag.Fishing, true);
                    break;
                case DestinationPageType.Workshop:
                    await loader.Load(SceneFlag.Craft, true);
                    break;
                case DestinationPageType.Pantry:
                    await loader.Load(SceneFlag.Cook, true);
                    break;
                case DestinationPageType.DearComment:
                    await loader.Load(model,SceneFlag.DearEvent, ViewLayerFlagName.DearEventMain, true);
                    break;
                case DestinationPageType.FriendSelect:
                    await loader.Load(model,SceneFlag.DearEvent,ViewLayerFlagName.FriendMain, true);
                    break;
                case DestinationPageType.MissionDialog:
                    // Shows the mission dialog on the current view instead of changing scene.
                    model.View.ShowDialog("PanelMissionDialog", null);
                    break;
                case DestinationPageType.Expedition:
                    await loader.Load(SceneFlag.Expedition, true);
                    break;
                case DestinationPageType.TransferLogIn:
                    // The null-conditional call means nothing happens when no HomeModel is found.
                    model.FindModel<HomeModel>()?.ShowSerialCode();
                    break;
                case DestinationPageType.Url:
                    // destUrl defaults to null, so callers choosing Url must pass it.
                    Application.OpenURL(destUrl);
                    break;
                default:
                    // Destinations without a case only write a debug log entry.
                    GeLogger.Debug("return");
                    break;
            }
        }

        private static void OpenUrl(SceneModel model, string url)
        {
        }

        /// <summary>
        /// Closes each dialog in the tutorial's common dialog list by calling Close on its
        /// CommonDialog component.
        /// </summary>
        private static void CloseDialog()
        {
            foreach (var commonDialogObj in _sceneModel.View.Tutorial.CommonDialogLayer.CommonDialogList)
            {
                commonDialogObj.GetComponent<CommonDialog>().Close();
            }
        }
        /// <summary>
        /// Uses the quest service's current stage only when its QuestType equals the requested one;
        /// for example a current Event stage with a Regular request passes null, so the history
        /// stays at QuestMain alone.
        /// </summary>
        public static async Task LoadQuestAsync(this SceneLoaderModel loader, SceneModel model,GeServerAgent.Model.Entity.Define.QuestType questType,  bool isAppearNewZone = false,long? destId = null)
        {
            // The null-conditional chain yields null when there is no stage context or no current
            // state.
            var entity = ServerProvider.Model.Quest.Context.Stage?.CurrentState?.Entity;
            entity = entity != null && entity.QuestType == questType ? entity : null;
            await loader.LoadQuestAsync(model, questType,entity, isAppearNewZone,destId);
        }

        /// <summary>
        /// Core quest loader: sets QuestModel selections for the quest type, builds the view-layer
        /// history pushed into the Quest scene, preloads the right background, then loads the scene
        /// unless a tutorial holds it back.
        /// </summary>
        public static async Task LoadQuestAsync(this SceneLoaderModel loader, SceneModel model,
            GeServerAgent.Model.Entity.Define.QuestType questType, QuestStageEntity stage, bool isAppearNewZone = false,long? destId = null, bool clickable = true)
        {
            // An unclickable load blocks input until the quest screen has loaded.
            if (!clickable)
            {
                model.View.Block = true;
            }
            // Every history starts at QuestMain and branches append layers in order; for example a
            // Regular stage without a new zone yields QuestMain, QuestMap, QuestStageList, while
            // Raid replaces the list with QuestRaid alone.
            List<ViewLayerFlagName> layerHistory = new List<ViewLayerFlagName>
                {ViewLayerFlagName.QuestMain};
            // クエストサービスからデータを取得
            QuestService service = ServerProvider.Model.Quest;
            QuestModel quest = model.FindModel<QuestModel>();
            // If the service or QuestModel is missing no selection is made and the history remains
            // QuestMain only.
            if (service != null && quest != null)
            {
                // Both the selected and the initial quest type take the requested type; Dungeon
                // branches set InitialQuestType again to the same value.
                quest.SelectedQuestType = questType;
                quest.InitialQuestType = questType;
                switch (questType)
                {
                    case GeServerAgent.Model.Entity.Define.QuestType.Regular:
                        if (stage != null)
                        {
                            //mapに遷移後はそのエリアを表示する
                            AreaZoneEntity zone = isAppearNewZone ? AreaService.Instance.GetLatestZone(stage.Difficulty) : AreaService.Instance.GetZone(stage.ParentId);
                            // quest.CurrentArea is taken from this call by the area-map preload
                            // further down when isAppearNewZone is set.
                            quest.SetArea(ServerProvider.Model.Area.GetArea(zone.AreaId), false);
                            quest.currentAreaZone.Value = zone;
                            layerHistory.Add(ViewLayerFlagName.QuestMap);
                            quest.IsAppearNewZone = isAppearNewZone;
                            // When a new zone appears the history stops at the map so the stage
                            // list is not stacked above it.
                            if (!isAppearNewZone)
                            {
                                layerHistory.Add(ViewLayerFlagName.QuestStageList);
                            }
                        }
                        break;
                    case GeServerAgent.Model.Entity.Define.QuestType.WeekDay:
                        if (stage != null)
                        {
                             // Time is synchronized before the weekday availability check so it
                             // runs against the synchronized time.
                             await TimeService.Instance.Synchoronize();
                             // If the weekday quest cannot be challenged the history stays at
                             // QuestMain; if it can but no matching quest is found, the stage list
                             // is still pushed without changing currentDayOfWeekQuest.
                             if (service.CanChallengeWeekQuest(stage.ParentId))
                             {
                                 DayOfWeekQuestEntity dowQuest = service.GetDayOfWeekQuests().FirstOrDefault(x => x.DayOfWeekQuestId == stage.ParentId);
                                 layerHistory.Add(ViewLayerFlagName.QuestStageList);
                                 if (dowQuest != null)
                                 {
                                     quest.currentDayOfWeekQuest.Value = dowQuest;
                                 }
                             }                            
                        }
                        break;
                    case GeServerAgent.Model.Entity.Define.QuestType.Dungeon:
                        // A dungeon stage already in progress takes precedence: the passed stage
                        // is ignored and the history stays at QuestMain.
                        if(ServerProvider.Model.Dungeon.GetCurrentDungeonStage() != null)
                        {
                            quest.InitialQuestType = GeServerAgent.Model.Entity.Define.QuestType.Dungeon;
                            break;
                        }
                        if (stage != null)
                        {
                            DungeonQuestEntity dungeonQuest =
                                ServerProvider.Model.Dungeon.GetOpenedDungeonQuests()
                                    .FirstOrDefault(x => x.DungeonQuestId == stage.ParentId);
                            if (dungeonQuest != null)
                            {
                                // The stage's section is stored on the dungeon quest so the stage
                                // list opens at that section.
                                dungeonQuest.SelectedSectionId = stage.SectionId;
                                quest.currentDungeonQuest.Value = dungeonQuest;
                                layerHistory.Add(ViewLayerFlagName.QuestStageList);
                            }
                            else
                            {
                                // With no opened dungeon quest matching the stage's parent, the
                                // load falls back to QuestMain only.
                                quest.InitialQuestType = GeServerAgent.Model.Entity.Define.QuestType.Dungeon;
                            }
                        }
                        break;
                    case GeServerAgent.Model.Entity.Define.QuestType.Event:
                        // For events the stage list is pushed whenever a stage is given, even if
                        // the event quest lookup finds nothing.
                        EventQuestEntity eventQuest = null;
                        if (stage != null)
                        {
                            eventQuest =service.GetEventQuests().FirstOrDefault(x => x.EventQuestId == stage.ParentId);
                            if (eventQuest != null)
                            {
                                quest.currentEventQuest.Value = eventQuest;
                            }
                            layerHistory.Add(ViewLayerFlagName.QuestStageList);
                        }
                        break;
                    case GeServerAgent.Model.Entity.Define.QuestType.EventReprintRegular:
                        EventQuestEntity regularQuest = null;
                        if (stage != null)
                        {
                            // A reprint event is found in two steps: event quest by the stage's
                            // parent id, then the event by that quest's EventId.
                            regularQuest =service.GetEventQuestById(stage.ParentId);
                            if (regularQuest != null)
                            {
                                quest.currentReprintRegularEvent.Value = EventService.Instance.GetEventById(regularQuest.EventId);
                            }
                            layerHistory.Add(ViewLayerFlagName.QuestStageList);
                        }
                        break;
                    case GeServerAgent.Model.Entity.Define.QuestType.Raid:
                        // An explicit raid id wins over the raid quest held by the raid service.
                        if (destId.HasValue)
                        {
                            quest.currentRaid.Value = ServerProvider.Model.Raid.GetRaid(destId.Value);
                            layerHistory = new List<ViewLayerFlagName> {ViewLayerFlagName.QuestRaid};
                            break;
                        }

                        // Without a destId the raid service's current raid quest is used; if there
                        // is none the history stays at QuestMain.
                        if (ServerProvider.Model.Raid.Raid.RaidQuest != null)
                        {
                            quest.currentRaidQuest.Value = ServerProvider.Model.Raid.Raid.RaidQuest;
                            // currentRaid is taken from the raid quest just assigned so the two
                            // stay consistent.
                            quest.currentRaid.Value = quest.currentRaidQuest.Value.Raid;
                            layerHistory = new List<ViewLayerFlagName> {ViewLayerFlagName.QuestRaid};
                            break;
                        }
                        break;
                }
            }


            TutorialInfo tutorial = TutorialInfo.Instance;
            // A Regular load that reveals a new zone preloads the area map image built from the
            // area's background resource id; every other load preloads the quest model's own
            // background setting.
            if (isAppearNewZone && questType == GeServerAgent.Model.Entity.Define.QuestType.Regular)
            {
                BackgroundImageSetting areaMapSetting = BackgroundImageSetting.CreateInstance("AreaMap/" + quest.CurrentArea.BackgroundImageResourceId);
                await areaMapSetting.Preload();
            }
            else
            {
                BackgroundImageSetting questBgSetting = quest.GetBgSetting();
                await questBgSetting.Preload();
            }
            if (!tutorial.IsTutorialActive())
            {
                // Reloading while already in the Quest scene clears the scene's current data
                // first; this only happens outside the tutorial.
                if (loader.CurrentScene == SceneFlag.Quest)
                {
                    loader.ClearCurrentData();
                }

                // The layer history is passed as an array in the order built above.
                await loader.LoadWithHistory(model, SceneFlag.Quest, layerHistory.ToArray(), true, 3.5f, true);
            }
            else if (tutorial.GetNextTutorial()?.StepNumber != 5)
            {
                // ステップ5は手動で開始（チュートリアル中にもクエストのダンジョン未選択で開いてほしいため）
                await loader.LoadWithHistory(model, SceneFlag.Quest, layerHistory.ToArray(), true, 3.5f, true);
            }
            // Releases the input block set at the start of an unclickable load.
            if (!clickable)
            {
                model.View.Block = false;
            }
        }
        /// <summary>
        /// Dungeon section overload: delegates with the section's first stage, so the stage's
        /// ParentId and SectionId drive the dungeon lookup.
        /// </summary>
        public static async Task LoadQuestAsync(this SceneLoaderModel loader, SceneModel model, GeServerAgent.Model.Entity.Define.QuestType questType,  DungeonQuestSectionEntity section, bool isAppearNewZone = false,long? destId = null, bool clickable = true)
        {
            await LoadQuestAsync(loader, model, questType, section.firstStage, isAppearNewZone,destId, clickable);
        }

        /// <summary>
        /// Defaults open the Point tab with ShopItem exchange type and no exchange id.
        /// </summary>
        public static async Task LoadShopAsync(this SceneLoaderModel loader, SceneModel model, ShopTabType shopType = ShopTabType.Point,
            ExchangeType exchangeType = ExchangeType.ShopItem, long? exchangeId = null)
        {
            // Input is blocked for the duration of the shop scene load and released afterwards.
            model.View.Block = true;
            ShopPageModel pageModel = model.FindModel<ShopPageModel>();
            // The initial tab, exchange type and exchange id are written before the Shop scene
            // load is awaited.
            pageModel.InitialShopTabType = shopType;
            pageModel.InitialShopExchangeType = exchangeType;
            pageModel.InitialShopExchangeId = exchangeId;
            await loader.Load(SceneFlag.Shop, true);
            model.View.Block = false;
        }

        /// <summary>
        /// Only the first uncleared condition, in list order, decides the destination; conditions
        /// not matched by any case load nothing.
        /// </summary>
        public static async Task LoadForMissionChallgeAsync(this SceneLoaderModel loader, SceneModel model, GeServerAgent.Model.Entity.ViewModel.Mission.MissionEntity mission)
        {
            GeServerAgent.Model.Entity.ViewModel.Mission.MissionEntity.Condition condition =
                mission.Conditions.FirstOrDefault(x => !x.IsCleared);
            
            // A mission with no uncleared condition, including one with no conditions, returns
            // without navigating.
            if (condition == null)
            {
                return;
            }

            switch (condition.ConditionType)
            {
                // Stage-clear and star conditions go to the quest screen, at a specific stage when
                // both quest type and stage id are known.
                case MissionConditionType.PassStage1:
                case MissionConditionType.PassStage2:
                case MissionConditionType.PassStage3:
                case MissionConditionType.PassStage4:
                case MissionConditionType.PassStage5:
                case MissionConditionType.PassStage6:
                case MissionConditionType.TotalStar:
                case MissionConditionType.AreaTotalStar:
                    QuestModel quest = model.FindModel<QuestModel>();
                    if (condition.QuestType != null && condition.StageId != null)
                    {
                        CommonQuestService questService = CommonQuestService.Instance;
                        quest.InitialQuestType = (GeServerAgent.Model.Entity.Define.QuestType) condition.QuestType;
                        if (condition.QuestType == GeServerAgent.Model.Entity.Define.QuestType.Regular)
                        {
                            ViewLayerFlagName[] layerHistory;
                            // A Regular stage that is not yet challengeable opens the latest stage
                            // instead, with a fixed main, map, stage-list history loaded through
                            // model.Loader; the break then leaves the outer switch.
                            if (!GeServerAgent.Model.Service.AreaService.Instance.IsChallengeableStage((long)condition.StageId))
                            {
                                layerHistory = new[]
                                {
                                    ViewLayerFlagName.QuestMain,
                                    ViewLayerFlagName.QuestMap,
                                    ViewLayerFlagName.QuestStageList
                                };
                                quest.SetLatestStage();
                                await model.Loader.LoadWithHistory(model, SceneFlag.Quest, layerHistory, true);
                                break;
                            }
                        }
                        // Otherwise the stage is resolved by type and id and handed to the stage
                        // overload with default options.
                        QuestStageEntity stage = questService.GetQuestStage((GeServerAgent.Model.Entity.Define.QuestType)condition.QuestType,
                            (long)condition.StageId);
                        await loader.LoadQuestAsync(model, (GeServerAgent.Model.Entity.Define.QuestType) condition.QuestType, stage);
                    }
                    else
                    {
                        // Without a stage id only the initial quest type is set when known, and
                        // the Quest scene loads without a history.
                        if (condition.QuestType != null)
                        {
                            quest.InitialQuestType = (GeServerAgent.Model.Entity.Define.QuestType) condition.QuestType;
                        }
                        await loader.Load(SceneFlag.Quest, true);
                    }
                    break;
                case MissionConditionType.ReprintRegularQuestStageStar:
                    QuestModel quest2 = model.FindModel<QuestModel>();
                    // Any quest type other than EventReprintRegular, null included, is treated as
                    // Event.
                    quest2.InitialQuestType = condition.QuestType == GeServerAgent.Model.Entity.Define.QuestType.EventReprintRegular ? GeServerAgent.Model.Entity.Define.QuestType.EventReprintRegular : GeServerAgent.Model.Entity.Define.QuestType.Event;
                    if (quest2.InitialQuestType == GeServerAgent.Model.Entity.Define.QuestType.EventReprintRegular)
                    {
                        // For reprints the event is looked up from the condition's TargetId as a
                        // quest id.
                        model.FindModel<QuestModel>().currentReprintRegularEvent.Value = EventService.Instance.GetEventByQuestId((long)condition.TargetId);
                    }
                    await loader.Load(SceneFlag.Quest, true);
                    break;
                case MissionConditionType.GachaPlay:
                    // Gacha play missions open the Gem box page of the Gacha scene.
                    await loader.LoadAsync(model, DestinationPageType.Box);
                    break;
                case MissionConditionType.LevelUpCharacter:
                case MissionConditionType.EvolutionCharacter:
                case MissionConditionType.LimitOverCharacter:
                case MissionConditionType.EnhanceCharacter:
                case MissionConditionType.FeverEnhanceCharacter:
                case MissionConditionType.FeverCardPower:
                case MissionConditionType.FeverSkillPower:
                    // Growth-related conditions first select the Enhance tab on PartyPageModel,
                    // then open the Enhance layer.
                    model.FindModel<PartyPageModel>().InitializeTabType = PartyTabType.Enhance;
                    await loader.LoadAsync(model, DestinationPageType.Enhance);
                    break;
                case MissionConditionType.LimitBreakCharacter:
                    // Limit break routes directly without setting a party tab.
                    await loader.LoadAsync(model, DestinationPageType.LimitBreak);
                    break;
                case MissionConditionType.CompleteDearCommentSelectFriend:
                    await loader.LoadAsync(model, DestinationPageType.DearComment);
                    break;
                case MissionConditionType.ShareQuest:
                case MissionConditionType.Drink:
                    // Both ShareQuest and Drink lead to the BackYard destination, which is the
                    // HeadQuarter scene.
                    await loader.LoadAsync(model, DestinationPageType.BackYard);
                    break;
                case MissionConditionType.FishQuest: //フィッシング
                    await loader.LoadAsync(model, DestinationPageType.Fishing);
                    break;
                case MissionConditionType.CollectionCook:
                    await loader.LoadAsync(model, DestinationPageType.Pantry);
                    break;
                case MissionConditionType.CraftMaterials: //工房（クラフト素材）
                    await loader.LoadAsync(model, DestinationPageType.Workshop);
                    break;
                case MissionConditionType.RankFriend:
                    await loader.LoadAsync(model, DestinationPageType.FriendSelect);
                    break;
                case MissionConditionType.RankUpFriend:
                    // Set on FriendModel before the same friend select route that RankFriend uses.
                    model.FindModel<FriendModel>().SpecifyIndex = 3;
                    await loader.LoadAsync(model, DestinationPageType.FriendSelect);
                    break;
                case MissionConditionType.StatusRaising:
                    // Each party condition sets the matching PartyPageModel tab before routing to
                    // its PartyEdit layer.
                    model.FindModel<PartyPageModel>().InitializeTabType = PartyTabType.StatusRaising;
                    await loader.LoadAsync(model, DestinationPageType.GrowthInquiry);
                    break;
                case MissionConditionType.EditParty:
                    model.FindModel<PartyPageModel>().InitializeTabType = PartyTabType.Edit;
                    await loader.LoadAsync(model, DestinationPageType.PartyEdit);
                    break;
                case MissionConditionType.SellCharacter:
                    model.FindModel<PartyPageModel>().InitializeTabType = PartyTabType.Sell;
                    await loader.LoadAsync(model, DestinationPageType.Sale);
                    break;
                case MissionConditionType.ExploreExpeditionTickets:
                case MissionConditionType.GetMonsterDrops:
                case MissionConditionType.GetInmuMaterials:
                case MissionConditionType.GetCoins:
                case MissionConditionType.GetShopkeeperSilverKeys:
                case MissionConditionType.ExploreExpeditionTotalTicket:
                case MissionConditionType.GetMonsterDropsTotal:
                    // All expedition-related conditions share the plain Expedition scene load.
                    await loader.LoadAsync(model, DestinationPageType.Expedition);
                    break;
            }
        }
    }
}

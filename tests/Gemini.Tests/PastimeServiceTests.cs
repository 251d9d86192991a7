using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Gemini;
using Gemini.Cooking;
using Gemini.Expedition;
using Gemini.Fishing;
using Gemini.Fishing.Animation;
using Gemini.Gacha;
using Gemini.Resource.Cache;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.Internal;
using GeServerAgent.Model.Entity.ViewModel.Expedition;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using Newtonsoft.Json.Linq;
using Spine.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using Xunit;
using static Gemini.Tests.ServerSession;

namespace Gemini.Tests
{
    /// <summary>
    /// The pastimes (fishing, expeditions, the headquarters, recipes, shooting) through their
    /// screens' own panels and handlers, against the game server stand-in and its shipped data.
    /// </summary>
    [Collection("EngineLoop")]
    public class PastimeServiceTests : IDisposable
    {
        public void Dispose()
        {
            ScenePieces.Clear();
        }

        static int Held(string section, string key, long id, string field)
        {
            return PlayerDataService.Instance.GetSection(section).Where(row => row.GetLong(key) == id).Sum(row => row.GetInt(field));
        }

        [Fact]
        public void ACatchFromTheHitButtonTakesABaitAndShowsItsBoxAndItsFormation()
        {
            using var session = new ServerSession();
            // At Forest Lake the first cast (the server's draws are seeded) brings up its treasure
            // box, whose first catch teaches the Fortress.
            session.Server.PlayerData["fishing_status"][0]["fishing_zone_id"] = "3";
            session.Initialize();
            var exp = FishService.Instance.GetFishingStatus().Exp;
            var drawn = session.Server.PlayerData["gacha_box_draws"].ToDictionary(d => (string)d["detail_id"], d => (string)d["acquired_quantity"]);
            var scene = ScenePieces.Scene();
            ScenePieces.World(scene);
            ScenePieces.Sounds();
            ScenePieces.Fill(ScenePieces.Fill(ScenePieces.Field<FishingLogList>(ScenePieces.Lists(), "fishingLogListPrefab")).GetComponentInChildren<FishingLogIcon>(true));
            ScenePieces.Dialogs(scene);
            ScenePieces.ItemIcons();
            ScenePieces.AssetHost(session);
            ScenePieces.Make("4-DialogCanvas");
            // The angler, the player's home unit, as its animation bundle holds it.
            ScenePieces.UnitAnimation(1001);
            ScenePieces.Layer<FishingModel>(scene).ReadPlayerFishingStatus();
            var box = ScenePieces.Fill(ScenePieces.Field<FishingGachaResultDialog>(ScenePieces.Cached<FishingPagePrefabCache>(), "fishingGachaResultDialogPrefab"));
            ScenePieces.Fill(ScenePieces.Field<FishingGachaResultIcon>(ScenePieces.Fill(ScenePieces.Field<FishingGachaResultDialogPanel>(box, "dialogPanelPrefab")), "fishingGachaIconPrefab"));
            var panel = ScenePieces.Panel<FishingMainPanel>(scene);
            ScenePieces.Fill(ScenePieces.Field<BoxGachaReseltAnimation>(panel, "boxGachaReseltAnimationPrefab"));
            ScenePieces.Fill(ScenePieces.Field<GachaNewComerPanel>(panel, "GachaNewComerPanelPrefab"));
            ScenePieces.Field<GameObject>(ScenePieces.Fill(ScenePieces.Field<FishingAnimationPanel>(panel, "fishingAnimationPanelPrefab")), "splashParticleObj").AddComponent<ParticleSystem>();
            ScenePieces.Set(ScenePieces.Fill(ScenePieces.Field<FishingMainSpineWorld>(panel, "fishingMainSpineWorldPrefab")), "fishingBears", new SkeletonAnimation[0]);
            RunFrames(panel.OnDeploy(panel, new LayoutOption()));
            // The angler takes a moment to come in (the game's delays count its time).
            var started = panel.InitializeAsync();
            Play(() => started.IsCompleted);
            var messages = new List<SceneViewModel.CommonDialogArgs>();
            scene.View.OnCommonDialog.Subscribe(dialog => { messages.Add(dialog); dialog.ok(); });

            ScenePieces.Field<Button>(panel, "startButton").onClick.Invoke();
            var hit = ScenePieces.Field<Button>(panel, "hitButton");
            Play(() => hit.gameObject.activeSelf);
            hit.onClick.Invoke();
            var shown = ScenePieces.Field<FishingGachaResultDialogPanel>(ScenePieces.Field<FishingGachaResultDialog>(panel, "_fishingGachaResultDialog"), "_dialogPanel");
            Play(() => shown != null && shown.gameObject.activeInHierarchy);

            // One bait taken, and the box's score (5, and 30 for its size) added.
            Assert.Equal(9, FishService.Instance.GetFishingBait(1).Quantity);
            Assert.Equal(exp + 35, FishService.Instance.GetFishingStatus().Exp);
            Assert.Contains(messages, m => m.text.Contains("Fortress"));
            Assert.Contains(session.Server.PlayerData["battle_formations"], f => (string)f["battle_formation_id"] == "4");
            // The box dialog shows the one prize the server drew from the box.
            var prize = (string)session.Server.PlayerData["gacha_box_draws"].Single(d => !drawn.TryGetValue((string)d["detail_id"], out var was) || was != (string)d["acquired_quantity"])["detail_id"];
            var icon = ScenePieces.Field<RectTransform>(shown, "_parentIconRoot").GetComponentsInChildren<FishingGachaResultIcon>().Single();
            Assert.Equal(new Dictionary<string, string> { ["101"] = "Gacha Ticket×1", ["102"] = "Enhance Stone M×1", ["103"] = "Gold×1000" }[prize], ScenePieces.Field<Text>(icon, "_itemDescription").text);

            // With the box emptied, the next casts (the second would draw the box) bring up no box: the lake's trout.
            session.Server.PlayerData["gacha_box_draws"] = JArray.Parse("[{detail_id:'101',acquired_quantity:'1'},{detail_id:'102',acquired_quantity:'4'},{detail_id:'103',acquired_quantity:'5'}]");
            var start = ScenePieces.Field<Button>(panel, "startButton");
            foreach (var trout in new[] { 1, 2 })
            {
                Play(() => start.gameObject.activeSelf);
                start.onClick.Invoke();
                Play(() => hit.gameObject.activeSelf);
                hit.onClick.Invoke();
                Play(() => Held("fishing_seafoods", "seafood_id", 1005, "caught_count") == trout);
            }
            Assert.Equal(1, Held("fishing_seafoods", "seafood_id", 1006, "caught_count"));
        }

        /// <summary>Plays frames of the game's time until the condition holds, or fails after twenty seconds.</summary>
        static void Play(Func<bool> done)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            while (!done() && DateTime.UtcNow < until)
            {
                EngineLoop.RunFrame();
                System.Threading.Thread.Sleep(1);
            }
            Assert.True(done());
        }

        [Fact]
        public void PickingABaitInTheBaitDialogEquipsIt()
        {
            using var session = new ServerSession().Initialize();
            var scene = ScenePieces.Scene();
            var fishing = ScenePieces.Layer<FishingModel>(scene);
            fishing.ReadPlayerFishingStatus();
            // The caches as their prefabs hold them: the icons' atlases, a list body, the bait list
            // and the item icon.
            var baits = ScenePieces.Fill(ScenePieces.Field<FishingBaitList>(ScenePieces.Lists(), "fishingBaitListPrefab"));
            ScenePieces.Fill(ScenePieces.Field<FishingBaitIcon>(baits, "fishingBaitIcon"));
            ScenePieces.ItemIcons();
            var panel = ScenePieces.Panel<FishingBaitDialogPanel>(scene);
            var dialog = ScenePieces.Layer<FishingBaitDialog>();
            ScenePieces.Set(panel, "_parentDialog", dialog);
            ScenePieces.Deploy(panel);
            var icon = ScenePieces.Field<FishingBaitList>(panel, "_fishingBaitList").FindIcon(2);

            icon.OnClick(icon.FishingBaitEntity);
            ScenePieces.Until(() => !dialog.gameObject.activeSelf);

            Assert.Equal("2", (string)session.Server.PlayerData["fishing_status"][0]["fishing_bait_id"]);
            Assert.Equal(2, fishing.fishingBaitId.Value);
            Assert.Equal(3, fishing.CurrentFishingBait.Quantity);
        }

        [Fact]
        public void TheFishingNoteCrownsEachCaughtFishByItsLargestSize()
        {
            using var session = new ServerSession().Initialize();
            var icon = Note(ScenePieces.Scene()).FindIcon(1001);

            // Its largest catch, 31.00, reaches the first crown's size alone.
            Assert.Equal(new[] { true, false, false }, ScenePieces.Field<Image[]>(icon, "crowns").Select(crown => crown.gameObject.activeSelf));
        }

        /// <summary>The fishing note's list of fish, deployed with its entry as the prefab holds it: one image for each of the three crowns.</summary>
        static FishingSeafoodList Note(SceneModel scene)
        {
            ScenePieces.TabMenus();
            ScenePieces.Atlases();
            var entry = ScenePieces.Field<FishingSeafoodIcon>(ScenePieces.Fill(ScenePieces.Field<FishingSeafoodList>(ScenePieces.Lists(), "seafoodListPrefab")), "seafoodIcon");
            ScenePieces.Set(entry, "crowns", new Image[3]);
            ScenePieces.FillDeep(entry, 0);
            var panel = ScenePieces.Panel<FishingNoteDialogPanel>(scene);
            ScenePieces.Deploy(panel);
            return ScenePieces.Field<FishingSeafoodList>(panel, "_seafoodList");
        }

        [Fact]
        public void AFishTappedInTheNoteOpensItsDetailWithItsZonesAndTheCrownsOfItsLargestCatch()
        {
            using var session = new ServerSession().Initialize();
            var scene = ScenePieces.Scene();
            var note = Note(scene);
            var dialogs = ScenePieces.Dialogs(scene);
            // The detail as its prefab holds it: three crown images for each size, and zone buttons, each with its label.
            var detail = ScenePieces.Field<FishingDetailDialogPanel>(ScenePieces.FillAll(ScenePieces.Field<FishingDetailDialog>(ScenePieces.Cached<FishingPagePrefabCache>(), "fishingDetailDialogPrefab")), "fishingDetailDialogPanelPrefab");
            ScenePieces.Set(detail, "maxCrownImage", new Image[3]);
            ScenePieces.Set(detail, "minCrownImage", new Image[3]);
            ScenePieces.FillDeep(detail, 0);
            var zones = Enumerable.Range(0, 3).Select(_ => ScenePieces.Make("zone", typeof(RectTransform), typeof(Image), typeof(Button))).ToList();
            zones.ForEach(zone => { zone.transform.SetParent(detail.transform, false); ScenePieces.Make("label", typeof(RectTransform), typeof(Text)).transform.SetParent(zone.transform, false); });
            ScenePieces.Set(detail, "districtButtons", zones.Select(zone => zone.GetComponent<Button>()).ToList());

            ScenePieces.Click(ScenePieces.Field<Button>(note.FindIcon(1001), "detailButton"));
            FishingDetailDialogPanel shown = null;
            ScenePieces.Until(() => (shown = dialogs.GetPageDialogViewLayer().GetComponentInChildren<FishingDetailDialogPanel>()) != null);

            // Its largest catch, 31.00, reaches the first crown's size alone; it is caught at Harbor Pier alone.
            Assert.Equal("Harbor Pier", ScenePieces.Field<List<Button>>(shown, "districtButtons")[0].GetComponentInChildren<Text>().text);
            Assert.Equal(new[] { true, false, false }, ScenePieces.Field<Image[]>(shown, "maxCrownImage").Select(crown => crown.gameObject.activeSelf));
        }

        [Fact]
        public void TheCatchResultCrownsTheCatchAndTheLargestCatchBySize()
        {
            using var session = new ServerSession().Initialize();
            var scene = ScenePieces.Scene();
            ScenePieces.Atlases();
            // The result as its prefab holds it: three crown objects for each size.
            var panel = ScenePieces.Panel<FishingResultDialogPanel>(scene);
            ScenePieces.Set(panel, "c_crown", Enumerable.Range(0, 3).Select(_ => ScenePieces.Make("crown")).ToArray());
            ScenePieces.Set(panel, "t_crown", Enumerable.Range(0, 3).Select(_ => ScenePieces.Make("crown")).ToArray());

            // A 31.00 catch reaches the first crown's size; the largest caught, 52.00, the second's.
            panel.SetResult(new FishingResultEntity { ItemType = ItemType.Seafood, ItemId = 1002, Name = "Black Porgy", ResourceId = "seafood_1002", Record = 3100, Min = 2050, Max = 5200, AcquisitionScore = 20, TotalScore = 20 }, 1001);

            Assert.Equal(new[] { true, true, false }, ScenePieces.Field<GameObject[]>(panel, "c_crown").Select(crown => crown.activeSelf));
            Assert.Equal(new[] { true, false, false }, ScenePieces.Field<GameObject[]>(panel, "t_crown").Select(crown => crown.activeSelf));
        }

        [Fact]
        public void TheRankingPanelMeasuresThePlayersGapToTheNextRewardBorder()
        {
            using var session = new ServerSession().Initialize();
            var ranking = Run(FishService.Instance.GetCurrentFishEventRanking());
            var panel = ScenePieces.Make("ranking").AddComponent<FishingRankingPanel>();

            Assert.Equal(3, ranking.MyRank.Rank);
            Assert.Equal(2, panel.GetBorder(ranking));
            Assert.Equal(4820, panel.GetBorderScore(ranking));
        }

        [Fact]
        public void TheFishingLevelBarPassesEachLevelReached()
        {
            using var session = new ServerSession().Initialize();

            Assert.Equal(new List<long> { 150, 300, 350 }, FishService.FishingUtil.GetLevelUpSequence(100, 250));
            Assert.True(FishService.FishingUtil.IsFishingLevelUp(250, 350));
            Assert.Equal(0.5f, FishService.FishingUtil.GetCurrnetLevelProgress(225));
            Assert.Equal(0, FishService.FishingUtil.GetRequiredExpForLevelUp(900));
        }

        [Fact]
        public void AReturnedSquadsResultThatCrossesAPointRewardGivesItOnce()
        {
            using var session = new ServerSession();
            // Ten points short of the second reward (five stones); squad 2 is back from the Lighthouse (20 points).
            session.Server.PlayerData["expedition_status"][0]["point"] = "140";
            session.Initialize();

            // The squad's slot on the expedition page, whose result button asks for what it brought
            // and shows it in the result dialog, as their prefabs hold them.
            var scene = ScenePieces.Scene();
            ScenePieces.Layer<HomeModel>(scene);
            ScenePieces.Dialogs(scene);
            ScenePieces.ItemIcons();
            ScenePieces.Cached<AnimationPrefabCache>();
            var slot = ScenePieces.Fill(ScenePieces.Layer<ExpeditionSquadObject>(scene));
            var result = ScenePieces.FillAll(ScenePieces.Field<ExpeditionResultDialog>(slot, "reslutDialogPrefab"));
            var rewards = ScenePieces.Field<ExpeditionPointRewardPanel>(ScenePieces.FillAll(ScenePieces.Field<ExpeditionPointRewardDialog>(ScenePieces.Field<ExpeditionResultPanel>(result, "ExpeditionResultPanel"), "pointRewardDialogPrefab")), "expeditionPointRewardPanel");
            ScenePieces.Field<ScrollRect>(rewards, "resultScroll").content = ScenePieces.Layer<RectTransform>(rewards);
            ScenePieces.Field<GameObject>(slot, "InSortie").SetActive(false);
            ScenePieces.Set(slot, "sceneModel", scene);
            slot.BindResultButton(2, Inactive<PreExpeditionLayer>());
            ScenePieces.Field<Button>(slot, "resultButton").onClick.Invoke();
            ScenePieces.Until(() => ExpeditionService.Instance.GetExpeditionSquad(2) == null);

            Assert.Null(ExpeditionService.Instance.GetAllExpditionSquad().Single(u => u.UnitId == 1002).PlayerExpeditionProgressId);
            Assert.Equal(160, ExpeditionService.Instance.GetPreExPeditionInfo().Point);
            Assert.Equal(30 + 5, Held("items", "item_id", 2, "count"));
            // The result screen counts the reward reached, shows it in its dialog and the 240 points to the next.
            var shown = scene.GetComponentInChildren<ExpeditionResultPanel>();
            ScenePieces.Pass(5);
            Assert.Equal(2, ScenePieces.Field<List<ExpeditionPointRewardEntity>>(shown, "pointRewardList").Single().ID);
            Assert.Equal("240", ScenePieces.Field<Text>(shown, "remainingPoint").text);
            Assert.Equal(0.04f, ScenePieces.Field<Slider>(shown, "resultSlider").value, 3);
            Assert.Equal("Enhance Stone S", scene.GetComponentInChildren<ExpeditionPointRewardPanel>().GetComponentInChildren<ItemIcon>().ItemEntity.Name);
            // The rewards passed before (the first is a stamina potion) are not given again: the potion is the unit's bonus alone.
            Assert.Equal(5 + 1, Held("items", "item_id", 1, "count"));
        }

        [Fact]
        public void ASquadSentFromTheUnitSelectDialogIsCalledBackFromItsSlot()
        {
            using var session = new ServerSession().Initialize();
            var scene = ScenePieces.Scene();
            ScenePieces.WrapUnitLists();
            ScenePieces.Dialogs(scene);
            ScenePieces.IconCaches();
            ScenePieces.ItemIcons();
            ScenePieces.AssetHost(session);
            ScenePieces.UnitAnimation(1001);
            ScenePieces.Layer<HomeModel>(scene);
            var expedition = ScenePieces.Fill(ScenePieces.Layer<ExpeditionModel>(scene));
            // The page's first squad slot, empty, as the page sets it up; the page shows a squad
            // sent in its slot.
            var slot = ScenePieces.Fill(ScenePieces.Layer<ExpeditionSquadObject>(scene));
            ScenePieces.Field<GameObject>(slot, "InSortie").SetActive(false);
            foreach (var name in new[] { "skeletonGraphicsList", "skeletonSubGraphicsList" })
            {
                ScenePieces.Set(slot, name, Enumerable.Range(0, 3).Select(_ => ScenePieces.Layer<SkeletonGraphic>(slot)).ToList());
            }
            // The page's layer, bound to the scene, deploys the page's dialogs.
            var page = Inactive<PreExpeditionLayer>();
            ScenePieces.Set(page, "<SceneModel>k__BackingField", scene);
            slot.StartCoroutine(slot.SetSquadInfoAsync(1, false, scene, page));
            expedition.UpdateSquadFunc = number => slot.ReSotrie(number, ExpeditionService.Instance.GetExpeditionSquad(number));
            // The unit select dialog for the Fishing Village, with unit 1 chosen (as a result's
            // re-expedition opens it).
            var select = ScenePieces.Fill(ScenePieces.Field<ExpeditionUnitSelectDialog>(expedition, "unitSelectDialogPrefab"));
            var panel = ScenePieces.Fill(ScenePieces.Field<ExpeditionUnitSelectPanel>(select, "ExpeditionUnitSelectPanel"));
            foreach (var name in new[] { "description", "missionProgress" })
            {
                ScenePieces.Set(panel, name, Enumerable.Range(0, 3).Select(_ => ScenePieces.Layer<Text>(panel)).ToList());
            }
            foreach (var name in new[] { "checkMark", "sortieButtonImage" })
            {
                ScenePieces.Set(panel, name, Enumerable.Range(0, 3).Select(_ => ScenePieces.Layer<Image>(panel)).ToList());
            }
            scene.View.OnCommonDialog.Subscribe(dialog => dialog.ok());
            RunFrames(expedition.DeployExpeditionUnitSelectPanel(new ExpeditionUnitSelectDialog.ShowParameter(ExpeditionService.Instance.GetExpeditionQuestInfo(101), 1, null, null, new List<long> { 1 }, true), page));
            var shown = ScenePieces.Field<ExpeditionUnitSelectPanel>(ScenePieces.Field<ExpeditionUnitSelectDialog>(expedition, "_unitSelectDialog"), "_expeditionUnitSelectPanel");

            ScenePieces.Field<Button>(shown, "sortieButton").onClick.Invoke();
            ScenePieces.Until(() => ScenePieces.Field<Text>(slot, "questName").text == "Fishing Village");
            Assert.Equal(25000 - 100, PlayerDataService.Instance.Core.GetLong("gold"));
            ScenePieces.Field<Button>(slot, "cancelButton").onClick.Invoke();
            ScenePieces.Until(() => ExpeditionService.Instance.GetExpeditionSquad(1) == null);

            Assert.Equal(25000, PlayerDataService.Instance.Core.GetLong("gold"));
            Assert.Null(ExpeditionService.Instance.GetAllExpditionSquad().Single(u => u.PlayerUnitId == 1).PlayerExpeditionProgressId);
            Assert.False(ScenePieces.Field<GameObject>(slot, "InSortie").activeSelf);
        }

        [Fact]
        public void OpeningTheExpeditionPageRestartsTheDaysChallenges()
        {
            using var session = new ServerSession().Initialize();
            Assert.Equal(2, ExpeditionService.Instance.GetMapQuestInfo(101).RemainingCount);
            var scene = ScenePieces.Scene();
            scene.AddLayer(ScenePieces.Make("expedition").AddComponent<ExpeditionModel>().gameObject);

            ServerSession.RunFrames(Inactive<PreExpeditionPreloader>().Preload(scene));

            Assert.Equal(3, ExpeditionService.Instance.GetMapQuestInfo(101).RemainingCount);
        }

        [Fact]
        public void AUnitAlreadyOutCannotBeSentAgain()
        {
            using var session = new ServerSession().Initialize();

            var start = ExpeditionService.Instance.ExpeditionStart(101, 1, new List<long> { 2 }, null, 0);

            Assert.Throws<ApiError>(() => ServerSession.RunFrames(start));
            Assert.Null(ExpeditionService.Instance.GetExpeditionSquad(1));
        }

        [Fact]
        public void AQuestEdgeOnTheExpeditionMapDiscardsOutsideTheMapsFrameWhereTheFrameIsNow()
        {
            var frame = (RectTransform)ScenePieces.Make("backgroundInsideFrame", typeof(RectTransform)).transform;
            frame.sizeDelta = new Vector2(400, 300);
            var edge = ScenePieces.Make("spotEdge", typeof(RectTransform), typeof(Image), typeof(CalcDiscardRange)).GetComponent<CalcDiscardRange>();
            edge.GetComponent<Image>().material = new Material(Shader.Find("UI/Default"));
            edge.Initialize(frame);
            // The map's frame moves after its edges are made.
            frame.anchoredPosition = new Vector2(100, 50);
            EngineLoop.RunFrame();

            Assert.Equal(new Vector4(-100, -100, 300, 200), ScenePieces.Field<Vector4>(edge, "maskRange"));
        }

        [Fact]
        public void TheHeadquartersBuildsAFacilityForItsMaterialsAndOpensItWhenFinished()
        {
            using var session = new ServerSession().Initialize();
            Assert.False(HeadQuarterService.Instance.IsAffordConstructCount(11));
            Assert.False(HeadQuarterService.Instance.IsConstructable(12, 1));
            var model = HeadQuarter(ScenePieces.Scene());
            var place = model.Places.Single(p => p.Entity.PlaceId == 3);

            ServerSession.RunFrames(model.Construct(place, 1020, 1));
            Assert.True(place.IsConstructing);
            Assert.Equal(25000 - 1500, PlayerDataService.Instance.Core.GetLong("gold"));
            Assert.Null(Complete(model, place, false));

            Assert.Same(place, Complete(model, place, true));
            Assert.True(place.IsOpened);
            Assert.Equal(1, place.Entity.FacilityLevel);
            Assert.False(HeadQuarterService.Instance.IsAffordConstructCount(1020));
        }

        /// <summary>The headquarters' model in the scene, as its scene holds it (blank facility atlases), with the player's places.</summary>
        static HeadQuarterModel HeadQuarter(SceneModel scene)
        {
            var model = ScenePieces.Make("hq").AddComponent<HeadQuarterModel>();
            scene.AddLayer(model.gameObject);
            model.StageData = ScriptableObject.CreateInstance<HeadQuarterStageData>();
            foreach (var name in new[] { "facilityAtlasSetting", "facilityIconAtlasSetting" })
            {
                var atlas = ScriptableObject.CreateInstance<SpriteAtlasSetting>();
                ScenePieces.Set(atlas, "resource", new SpriteAtlas());
                ScenePieces.Set(model, name, atlas);
            }
            ServerSession.RunFrames(model.InitializeAsync(scene));
            return model;
        }

        [Fact]
        public void TheLevelUpButtonShowsATemplesBonusesAndRaisesTheSelectedFacilityForItsMaterials()
        {
            using var session = new ServerSession().Initialize();
            var scene = ScenePieces.Scene();
            ScenePieces.Dialogs(scene);
            var model = HeadQuarter(scene);
            // The headquarters' buttons and its level-up dialog, bound as the scene binds its layers.
            var buttons = ScenePieces.Fill(ScenePieces.Layer<HeadQuarterButtonLayer>(scene));
            buttons.Bind(scene);
            var levelUp = ScenePieces.Fill(ScenePieces.Layer<HeadQuarterEnhanceLayer>(scene));
            var shown = levelUp.gameObject.AddComponent<ViewLayer>();
            // Its rows of the facility's abilities (now and at the next level), as their prefab holds them.
            var abilities = ScenePieces.Field<AbilityFoldableList>(levelUp, "abilityListPrefab");
            abilities.gameObject.SetActive(false);
            ScenePieces.Fill(ScenePieces.Field<FoldableList>(ScenePieces.Fill(abilities), "foldableList")).gameObject.AddComponent<LayoutElement>();
            abilities.gameObject.SetActive(true);
            foreach (var list in new[] { "abilityListScroll", "nextAbilityListScroll" })
            {
                ScenePieces.Field<ScrollRect>(levelUp, list).content = ScenePieces.Layer<RectTransform>(levelUp);
            }
            levelUp.Bind(scene);
            scene.View.OnCommonDialog.Subscribe(dialog => dialog.ok());
            // The temple of fire (level 2) shows what its units gain now and at level 3.
            model.Select(model.Places.Single(p => p.Entity.PlaceId == 1));
            ScenePieces.Field<Button>(buttons, "lvUpButton").onClick.Invoke();
            ScenePieces.Until(() => shown.IsVisible);
            Assert.Equal(("+40", "+70", "+4"), (ScenePieces.Field<Text>(levelUp, "hpBonusText").text, ScenePieces.Field<Text>(levelUp, "nextHpBonusText").text, ScenePieces.Field<Text>(levelUp, "nextActivityBonusText").text));
            ScenePieces.Field<Button>(levelUp, "closeButton").onClick.Invoke();
            ScenePieces.Pass(0.2f);
            // The kitchen (level 1), whose second level takes 6000 gold and three potions.
            model.Select(model.Places.Single(p => p.Entity.PlaceId == 2));

            ScenePieces.Field<Button>(buttons, "lvUpButton").onClick.Invoke();
            ScenePieces.Until(() => shown.IsVisible);
            ScenePieces.Field<Button>(levelUp, "constructButton").onClick.Invoke();
            ScenePieces.Until(() => model.Places.Single(p => p.Entity.PlaceId == 2).IsEnhancing);

            Assert.Equal("Enhancing", (string)session.Server.PlayerData["head_quarter_places"][1]["state"]);
            Assert.Equal(25000 - 6000, PlayerDataService.Instance.Core.GetLong("gold"));
            Assert.Equal(5 - 3, Held("items", "item_id", 1, "count"));
        }

        /// <summary>
        /// The headquarters' scene, its model and its bound button layer, and its material dialog as its prefab holds
        /// it, not yet bound.
        /// </summary>
        static (SceneModel, HeadQuarterModel, HeadQuarterButtonLayer, HeadQuarterConstructionMaterialInfoLayer) MaterialInfo()
        {
            var scene = ScenePieces.Scene();
            ScenePieces.Dialogs(scene);
            ScenePieces.Atlases();
            var model = HeadQuarter(scene);
            var buttons = ScenePieces.Fill(ScenePieces.Layer<HeadQuarterButtonLayer>(scene));
            buttons.Bind(scene);
            var info = Player.BootScene.BlankAssets(ScenePieces.Fill(ScenePieces.Layer<HeadQuarterConstructionMaterialInfoLayer>(scene)));
            ScenePieces.Field<ScrollRect>(info, "scroll").content = ScenePieces.Layer<RectTransform>(info);
            return (scene, model, buttons, info);
        }

        [Fact]
        public void TheDemolitionDialogCanBeConfirmedAfterAFastCompletionTheGemsDidNotCover()
        {
            using var session = new ServerSession().Initialize();
            // The material dialog and its material icons, as their prefabs hold them.
            var (scene, model, buttons, info) = MaterialInfo();
            var shown = info.gameObject.AddComponent<ViewLayer>();
            var icon = ScenePieces.Asset(ScenePieces.Layer<MaterialRarityIcon>());
            (icon.backImage, icon.materialIcon, icon.frameImage, icon.numberText) = (ScenePieces.Layer<Image>(icon), ScenePieces.Layer<Image>(icon), ScenePieces.Layer<Image>(icon), ScenePieces.Layer<Text>(icon));
            ScenePieces.Set(ScenePieces.Field<MaterialRarityIconSet>(info, "iconSet"), "MaterialRarityIconPrefab", icon);
            info.Bind(scene);
            var ok = ScenePieces.Field<Button>(info, "okButton");
            // The kitchen's second level is under way, 20 gems from done, and no gems are left.
            session.Server.Player["gems"] = 0;
            session.Server.Player["paid_gems"] = 0;
            var kitchen = model.Places.Single(p => p.Entity.PlaceId == 2);
            ServerSession.RunFrames(model.Enhance(kitchen));
            model.Select(kitchen);
            ScenePieces.Field<Button>(buttons, "completeButton").onClick.Invoke();
            ScenePieces.Until(() => shown.IsVisible);
            Assert.False(ok.interactable);
            ScenePieces.Field<Button>(info, "closeButton").onClick.Invoke();
            ScenePieces.Until(() => !shown.IsVisible);

            // The temple of fire is to be demolished instead.
            model.Select(model.Places.Single(p => p.Entity.PlaceId == 1));
            ScenePieces.Field<Button>(buttons, "destructButton").onClick.Invoke();
            ScenePieces.Until(() => shown.IsVisible);

            Assert.Equal("解体する", ScenePieces.Field<Text>(info, "okButtonText").text);
            Assert.True(ok.interactable);
        }

        /// <summary>
        /// The headquarters' material dialog, switched in and out in 0.2 s with no fade by a switch of
        /// the given kind and setting as its prefab holds it, its layer initialized as the scene's view
        /// adds it, and shown for demolishing the temple of fire; with its close button.
        /// </summary>
        static (ViewLayer, T, Button) SwitchedDialog<T>(string setting, object value) where T : ViewLayerSwitch
        {
            var (scene, model, buttons, info) = MaterialInfo();
            var layerSwitch = info.gameObject.AddComponent<T>();
            ScenePieces.Set(layerSwitch, setting, value);
            layerSwitch.Time = 0.2f;
            var shown = info.gameObject.AddComponent<ViewLayer>();
            shown.Initialize();
            info.Bind(scene);
            model.Select(model.Places.Single(p => p.Entity.PlaceId == 1));
            ScenePieces.Field<Button>(buttons, "destructButton").onClick.Invoke();
            ScenePieces.Pass(1);
            return (shown, layerSwitch, ScenePieces.Field<Button>(info, "closeButton"));
        }

        [Fact]
        public void ADialogThatSlidesWithoutFadingComesToItsPlaceAndSlidesAwayWhenClosed()
        {
            using var session = new ServerSession().Initialize();
            var (shown, slide, close) = SwitchedDialog<ViewLayerSwitchMove>("moveDelta", new Vector2(0, 300));
            var place = (RectTransform)slide.transform;
            Assert.Equal((true, Vector2.zero, 1f), (shown.IsVisible, place.anchoredPosition, slide.GetComponent<CanvasGroup>().alpha));
            close.onClick.Invoke();
            ScenePieces.Pass(1);

            Assert.Equal((false, new Vector2(0, -300)), (shown.IsVisible, place.anchoredPosition));
        }

        [Fact]
        public void ADialogThatTurnsInTurnsBackByItsAngleWhenClosed()
        {
            using var session = new ServerSession().Initialize();
            var (shown, turn, close) = SwitchedDialog<ViewLayerSwitchRotate>("angleDelta", 90f);
            Assert.Equal((true, 0f), (shown.IsVisible, MathF.Round(turn.transform.localEulerAngles.z) % 360));
            close.onClick.Invoke();
            ScenePieces.Pass(1);

            Assert.Equal((false, 270f), (shown.IsVisible, MathF.Round(turn.transform.localEulerAngles.z)));
        }

        /// <summary>The place whose construction the model reports finished; null for one it reports unfinished.</summary>
        static HeadQuarterPlace Complete(HeadQuarterModel model, HeadQuarterPlace place, bool forced)
        {
            var done = new TaskCompletionSource<HeadQuarterPlace>();
            using (model.OnSuccessConstruction.Subscribe(p => done.TrySetResult(p)))
            using (model.OnFailConstruction.Subscribe(p => done.TrySetResult(null)))
            {
                model.CompleteConstruction(place, forced);
                ServerSession.RunFrames(Task.WhenAny(done.Task, Task.Delay(5000)));
            }
            Assert.True(done.Task.IsCompleted, "the model reported nothing");
            return done.Task.Result;
        }

        [Fact]
        public void TheCreationPanelStartsARecipeForItsMaterialsAndItGivesItsItemAndFormationWhenFinished()
        {
            using var session = new ServerSession().Initialize();
            var scene = ScenePieces.Scene();
            var creation = ScenePieces.Make("creation").AddComponent<CreationPageModel>();
            scene.AddLayer(creation.gameObject);
            creation.recipeType = RecipeType.Cook;
            creation.SelectRecipe(Run(RecipeService.Instance.GetAllRecipes(RecipeType.Cook)).Single(r => r.Id == 2));
            RecipeProgressEntity started = null;
            creation.OnStartCreation.Subscribe(progress => started = progress);
            var panel = Inactive<CreationRecipeCreationPanel>();
            panel.SceneModel = scene;
            ((ReactiveProperty<int>)ScenePieces.Field<ReactiveProperty<int>>(panel, "quantity")).Value = 2;

            ServerSession.RunFrames(panel.StartRecipe());

            Assert.Equal(TimeSpan.FromSeconds(600), started.CompleteAt - started.StartAt);
            Assert.Equal(24, Held("items", "item_id", 2, "count"));
            Assert.Contains(session.Server.PlayerData["recipe_progress"], row => (string)row["recipe_id"] == "2" && (string)row["quantity"] == "2");

            // The cooking page's panel, bound as its scene does; its countdown's end asks the
            // server first, which keeps the unfinished recipe going.
            var page = ScenePieces.Panel<CreationsPanel>(scene);
            ScenePieces.Set(page, "buttonImages", new[] { ScenePieces.Make("cook").AddComponent<Image>(), ScenePieces.Make("craft").AddComponent<Image>() });
            page.Bind(RecipeType.Cook);
            creation.CompleteCreation();
            ScenePieces.Until(() => !scene.View.NonAnimationBlock);
            Assert.NotNull(RecipeService.Instance.GetRecipeProgress(RecipeType.Cook));

            // Completing at once, as the gem dialog's OK does (the result's animation needs the
            // scene's world and characters, which are not here).
            typeof(CreationsPanel).GetMethod("Complete", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { true, null });
            ScenePieces.Until(() => RecipeService.Instance.GetRecipeProgress(RecipeType.Cook) == null);

            Assert.DoesNotContain(session.Server.PlayerData["recipe_progress"], row => (string)row["recipe_id"] == "2");
            Assert.Equal(2, Held("items", "item_id", 102, "count"));
            // Its first making teaches its formation, which the party's formation list holds.
            Assert.True(Run(BattleFormationService.Instance.LoadSelectableBattleFormations()).Single(f => f.BattleFormationId == 7).IsHaving);
        }

        [Fact]
        public void TheRecipeDialogWithNoBackgroundSetShowsItsFirstRecipeInItsDetail()
        {
            using var session = new ServerSession().Initialize();
            var scene = ScenePieces.Scene();
            var creation = ScenePieces.Make("creation").AddComponent<CreationPageModel>();
            scene.AddLayer(creation.gameObject);
            creation.recipeType = RecipeType.Cook;
            ScenePieces.ItemIcons();
            ScenePieces.Fill(ScenePieces.Field<RecipeIcon>(ScenePieces.Fill(ScenePieces.Field<RecipeList>(ScenePieces.Lists(), "recipeListPrefab")), "recipeIcon"));
            ScenePieces.FillDeep(ScenePieces.Field<Pager>(ScenePieces.Cached<CommonComponentPrefabCache>(), "pagerPrefab"), 1);
            // The recipe dialog's panel as its prefab holds it, set with neither background image.
            var panel = ScenePieces.FillAll(ScenePieces.Panel<CreationDialogPanel>(scene));
            ScenePieces.Field<Dropdown>(ScenePieces.Field<CreationRecipeListPanel>(panel, "listPanelPrefab"), "dropDown").options.Add(new Dropdown.OptionData { text = "10" });

            ScenePieces.Deploy(panel);

            ScenePieces.Until(() => creation.CurrentSelectRecipe != null);
            // The page's first cooking recipe, selected as the list comes up, fills the detail.
            Assert.Equal("Fish Stew", ScenePieces.Field<Text>(ScenePieces.Field<CreationRecipeDetailPanel>(panel, "_detailPanel"), "recipeNameText").text);
        }

        [Fact]
        public void CancellingTheCookingOnTheCookingPageGivesItsMaterialsBack()
        {
            using var session = new ServerSession();
            // A fish stew (a potion and two stones) cooking for an hour more.
            var now = DateTime.Now;
            session.Server.PlayerData["recipe_progress"].Add(new JObject { ["recipe_id"] = "1", ["quantity"] = "1", ["start_at"] = now.ToString("yyyy-MM-dd HH:mm:ss"), ["complete_at"] = now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss") });
            session.Initialize();
            var scene = ScenePieces.Scene();
            ScenePieces.World(scene);
            ScenePieces.Sounds();
            // The cook, the player's home unit, as its animation bundle holds it.
            ScenePieces.UnitAnimation(1001);
            ScenePieces.ItemIcons();
            scene.AddLayer(ScenePieces.Make("creation").AddComponent<CreationPageModel>().gameObject);
            // The cooking page's panel, bound and shown as its scene does.
            var page = ScenePieces.Panel<CreationsPanel>(scene);
            ScenePieces.Set(page, "buttonImages", new[] { ScenePieces.Make("cook").AddComponent<Image>(), ScenePieces.Make("craft").AddComponent<Image>() });
            ScenePieces.Fill(ScenePieces.Field<CookingMainSpineWorld>(page, "cookingMainSpineWorldPrefab"));
            page.Bind(RecipeType.Cook);
            RunFrames(page.OnShow(RecipeType.Cook));
            scene.View.OnCommonDialog.Subscribe(dialog => dialog.ok());

            page.CancelButton.onClick.Invoke();
            ScenePieces.Until(() => RecipeService.Instance.GetRecipeProgress(RecipeType.Cook) == null);

            Assert.DoesNotContain(session.Server.PlayerData["recipe_progress"], row => (string)row["recipe_id"] == "1");
            Assert.Equal(5 + 1, Held("items", "item_id", 1, "count"));
            Assert.Equal(30 + 2, Held("items", "item_id", 2, "count"));
        }

        [Fact]
        public void ALostRunWritesItsStageScoreAndTheGroupTotalSoFar()
        {
            using var session = new ServerSession().Initialize();
            var score = ScenePieces.Make("score").AddComponent<ShootingScoreManager>();
            score.scoreText = score.gameObject.AddComponent<Text>();
            score.shootingManager = Inactive<ShootingManager>();
            ShootingService.Instance.CacheStageClear();
            ShootingService.Instance.CacheStageScore(5000);
            score.AddScore(3000);
            score.AddItemScore(1000);

            var write = new TaskCompletionSource<bool>();
            score.StartCoroutine(Then(score.WriteLoseScore(5, 2), write));
            ServerSession.RunFrames(write.Task);

            Assert.Equal("4,000", score.scoreText.text);
            Assert.Contains(session.Server.PlayerData["shooting_stage_scores"], row => (string)row["stage_id"] == "5" && (string)row["score"] == "4000");
            Assert.Equal(12500 + 9000, Run(ShootingService.Instance.GetTotalScore()));
            Assert.Equal(3, ShootingService.Instance.GetTotalStageCount());
        }

        [Fact]
        public void AStagePlayedOnTheShootingManagerToItsEndWritesItsScore()
        {
            using var session = new ServerSession().Initialize();
            var manager = PlayStageTwo(1);
            var scores = session.Server.PlayerData["shooting_stage_scores"];
            var until = DateTime.UtcNow.AddSeconds(30);
            while (scores.Count(row => (string)row["stage_id"] == "2") < 2 && DateTime.UtcNow < until)
            {
                EngineLoop.RunFrame();
            }

            Assert.True(manager.isClear);
            // The monster's 100 and the bonus for losing no one.
            Assert.Contains(scores, row => (string)row["stage_id"] == "2" && (string)row["score"] == "10100");
        }

        [Fact]
        public void AMonsterUnderFireTakesAtMostOneHitAQuarterSecond()
        {
            using var session = new ServerSession().Initialize();
            // One monster that takes many shots.
            var manager = PlayStageTwo(100);

            var hits = new List<float>();
            var hp = 100L;
            var until = DateTime.UtcNow.AddSeconds(30);
            while (hits.Count < 3 && DateTime.UtcNow < until)
            {
                EngineLoop.RunFrame();
                var target = manager.monsterManager.monsterList.FirstOrDefault(m => m != null);
                if (target == null || target.Hp == hp) continue;
                hp = target.Hp;
                hits.Add(Time.time);
            }

            Assert.Equal(3, hits.Count);
            Assert.All(hits.Skip(1).Zip(hits), pair => Assert.True(pair.First - pair.Second >= 0.25f, $"hits {pair.Second} and {pair.First}"));
        }

        // Stage 2 played on the shooting manager, as the title screen leaves it (the player's shooting
        // units loaded and stage 2 chosen), on a map of one monster, 100 points, that comes in a second
        // after the start (no music: the art is not here). The view layer starts its managers; the
        // manager's own start plays the stage, and the player keeps the shot button down.
        static ShootingManager PlayStageTwo(long hitPoint)
        {
            ServerSession.RunFrames(ShootingService.Instance.LoadGameData());
            ShootingService.Instance.SetSelectStageId(2);
            var monster = ScriptableObject.CreateInstance<ShootingMonsterSettings>();
            monster.monsterId = 7;
            monster.hitPoint = hitPoint;
            var map = ScriptableObject.CreateInstance<ShootingMapData>();
            map.stageId = 2;
            map.stageBgmPath = string.Empty;
            map.monsterList.Add(new ShootingMapData.STGMonster { monsterId = 7, spawnTime = 1 });
            var manager = ScenePieces.ShootingScene(ScenePieces.Scene(), map, monster);
            manager.StartCoroutine(manager.Init());
            manager.inputManager.OnClickShoot();
            return manager;
        }

        static IEnumerator Then(IEnumerator routine, TaskCompletionSource<bool> done)
        {
            yield return routine;
            done.SetResult(true);
        }

        /// <summary>A component on an inactive object, as a prefab holds it before it is shown.</summary>
        static T Inactive<T>() where T : Component
        {
            var holder = ScenePieces.Make(typeof(T).Name);
            holder.SetActive(false);
            return holder.AddComponent<T>();
        }

    }
}

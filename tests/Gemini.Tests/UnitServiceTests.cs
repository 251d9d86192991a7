/*
 * Checks the unit, guardian, accessory and status-raising services, and the party page panels that
 * call them, against a new ServerSession in each test. A test either edits the server's masters or
 * player data before Initialize, or it initializes first. It then builds the UI it needs with the
 * ScenePieces helpers and drives it by clicks, toggles and button events. It runs frames with
 * Until or ServerSession.RunFrames until the requests end. The assertions compare the panels'
 * texts with what the services hold afterwards, read through the Gold and ItemCount helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gemini.Party;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.Internal;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Gemini.Tests.ScenePieces;

namespace Gemini.Tests
{
    /// <summary>The unit services against the game server stand-in.</summary>
    [Collection("EngineLoop")]
    public class UnitServiceTests : IDisposable
    {
        /// <summary>
        /// A new session for each test: a new server with its own data and a new download cache.
        /// </summary>
        readonly ServerSession _session = new ServerSession();

        public void Dispose()
        {
            // The session's Dispose restores the previous synchronization context and stops the
            // server; Clear runs after it.
            _session.Dispose();
            Clear();
        }

        /// <summary>
        /// The assertions take 25000 as the gold the player holds before each change.
        /// </summary>
        static long Gold => PlayerDataService.Instance.Core.GetLong("gold");

        /// <summary>
        /// Sums the counts of every row with that item id, so split stacks count together, and an
        /// item with no rows gives 0.
        /// </summary>
        static int ItemCount(long itemId) => PlayerDataService.Instance.GetSection("items").Where(r => r.GetLong("item_id") == itemId).Sum(r => r.GetInt("count"));

        [Fact]
        public void HeartIconShowsTheUnitsFriendshipAgainstItsLimit()
        {
            // Initialize must come before the icon is set, because the icon reads the friendship
            // data that the session loads.
            _session.Initialize();
            var icon = Hearts(Make("heart", typeof(RectTransform)).AddComponent<UnitHeartIcon>());
            // The hearts list and its element type are private, so the test reads their value and
            // root fields by reflection.
            var hearts = Field<IList>(icon, "hearts");
            var heartType = hearts[0].GetType();

            // Aria has 12000 points, but no copy is evolved at its level cap: the limit stays at 100%.
            icon.SetUnit(1001);

            // The shown value is the point total over 100: 12000 points shows as "120".
            Assert.Equal("120", ((Text)heartType.GetField("value").GetValue(hearts[0])).text);
            // Only the first heart is active; the second, which would show points past the limit,
            // stays hidden.
            Assert.True(((GameObject)heartType.GetField("root").GetValue(hearts[0])).activeSelf);
            Assert.False(((GameObject)heartType.GetField("root").GetValue(hearts[1])).activeSelf);
        }

        [Fact]
        public void EnhanceConfirmGivesTheForeseenExperienceAndUsesUpTheMaterials()
        {
            // With no chance of a great success, the gained experience cannot exceed the forecast,
            // so the result can be checked against it exactly.
            _session.Server.Masters["game_config"] = _session.Server.Masters["game_config"].Replace("enhance_great_success_percent,10", "enhance_great_success_percent,0");
            _session.Initialize();
            var enhance = EnhanceUnitService.Instance;
            var bel = UnitService.Instance.GetUnit(2);
            // Unit 5 is the material that the confirm consumes.
            var material = UnitService.Instance.GetUnit(5);
            var items = new Dictionary<long, int> { [3] = 2 };
            // The forecast is taken before the confirm, while unit 5 and the items are still held.
            var foreseen = enhance.GetAcquiredExp(bel, new List<IEnhanceableEntity> { material }, items);
            // The material cost for unit 5 and the two items, taken from the gold at the end.
            Assert.Equal(600, enhance.GetNecessaryMaterialMoney(new List<long> { 5 }, items));

            // The confirm panel as Show leaves it for Bel with unit 5 and two items 3.
            var page = PartyPage();
            // These private fields are the ones Show would fill; setting them directly leaves the
            // confirm panel in the same state without running Show.
            var panel = Panel<PartyEnhanceUnitDialogConfirmPanel>(page.GetComponentInParent<SceneModel>());
            panel.EnhanceTargetType = EnhanceTargetType.Unit;
            Set(panel, "_baseEntity", bel);
            Set(panel, "_materialPlayerEntityIds", new List<long> { 5 });
            Set(panel, "_materialItems", items);
            var deleted = new List<long>();
            // Collects the ids that the page reports as deleted, so the test can check that only
            // the material is removed.
            page.OnDeleteUnit.Subscribe(deleted.Add);

            // Waits for the first unit result dialog event, which ShowUnitResultDialog raises once
            // the enhance request has returned.
            var result = FirstOf(page.EnhancePanel.OnShowUnitResultDialog, () => panel.ShowUnitResultDialog());

            Assert.Equal(1100, foreseen);
            // Bel's 2900 experience plus the forecast 1100 gives 4000.
            Assert.Equal(2900 + 1100, (long)result.after.Exp);
            // The level comes from the service's own table for 4000 experience, and the test pins
            // it at 18.
            Assert.Equal(enhance.GetLevel(bel, 4000), (int)result.after.Level);
            Assert.Equal(18, (int)result.after.Level);
            Assert.Equal(new List<long> { 5 }, deleted);
            Assert.Null(UnitService.Instance.GetUnit(5));
            // Two of item 3 are used up, leaving 6.
            Assert.Equal(6, ItemCount(3));
            // The 600 gold that was forecast is taken.
            Assert.Equal(25000 - 600, Gold);
        }

        /// <summary>The player's unit, as the server holds it before the session starts.</summary>
        Newtonsoft.Json.Linq.JObject ServerUnit(string playerUnitId) => _session.Server.PlayerData["units"].Children<Newtonsoft.Json.Linq.JObject>().First(u => u.Value<string>("player_unit_id") == playerUnitId);

        /// <summary>A result panel's four limit break marks.</summary>
        static Image[] UncapImages() => Enumerable.Range(0, 4).Select(i => Make("uncap" + i, typeof(RectTransform)).AddComponent<Image>()).ToArray();

        /// <summary>
        /// The party page's limit break layer, with the pieces it deploys, entered; the unit picked
        /// in its list is broken through its command panel and confirm dialog.
        /// </summary>
        PartyLimitBreakViewLayer BreakLimit(long playerUnitId)
        {
            // BreakLimit builds every prefab the limit break layer deploys before it binds the
            // layer; a prefab left unfilled would stop the flow at the panel that deploys it.
            AssetHost(_session);
            var scene = PartyPage().GetComponentInParent<SceneModel>();
            IconCaches();
            WrapUnitLists();
            Fill(Field<LimitBreakItemIcon>(Fill(Field<LimitBreakItemList>(ListPrefabCache.Instance, "limitBreakItemListPrefab")), "limitBreakIcon"));
            Fill(Cached<CommonComponentPrefabCache>().ItemIconPrefab);
            FrameWindows();
            Sounds();
            Dialogs(scene);
            FillAll(Field<PartyLimitBreakConfirmationDialog>(Cached<PartyPagePrefabCache>(), "partyLimitBreakConfirmationDialogPrefab"));
            var layer = FillAll(Layer<PartyLimitBreakViewLayer>(scene.transform.parent));
            // The command panel gets a two-entry sprite list; null sprites are enough, because no
            // image is drawn.
            Set(Field<LimitBreakCommandPanel>(layer, "commandPrefab"), "limitButtonSprite", new List<Sprite> { null, null });
            // The result dialog and the evolution result panel each get four mark images, because
            // both show the four limit break marks.
            Set(Field<LimitBreakResultDialogPanel>(FillAll(Field<LimitBreakResultDialog>(layer, "limitBreakResultDialog")), "resultDialogPanelPrefab"), "uncapImages", UncapImages());
            var evolution = FillAll(Field<EvolutionPanel>(layer, "evolutionPanelPrefab"));
            Set(Field<EvolutionResultPanel>(FillAll(Field<EvolutionResultDialog>(evolution, "evolutionResultDialog")), "dialogPanelPrefab"), "uncapImages", UncapImages());
            // The layer is bound before its flag is set, so the flag change reaches the layer.
            layer.Bind(scene);
            scene.View.LayerFlag = ViewLayerFlagName.PartyLimitBreak;

            // Picking the unit in the layer's list opens the command panel, which is read next.
            ClickUnit(layer, playerUnitId);
            var command = Field<LimitBreakCommandPanel>(layer, "_commandPanel");
            Field<Button>(command, "okButton").onClick.Invoke();
            // The detail panel appears only after OK, and its limit break button sends the request
            // only after the dialog below is confirmed.
            Until(() => Field<LimitBreakDetailPanel>(layer, "_limitBreakDetail") != null);
            Click(Field<Button>(command, "limitBreakButton"));
            Until(() => scene.GetComponentInChildren<PartyLimitBreakConfirmationDialogPanel>() != null);
            // The request is sent from the confirmation dialog's OK.
            Field<Button>(scene.GetComponentInChildren<PartyLimitBreakConfirmationDialogPanel>(), "okButton").onClick.Invoke();
            return layer;
        }

        [Fact]
        public void TheLimitBreakLayerBreaksThePickedUnitsLimitForItsMaterials()
        {
            // Set before Initialize, so the session loads level 40; the server's rows hold values
            // as strings.
            ServerUnit("6")["level"] = "40";
            _session.Initialize();

            var layer = BreakLimit(6);
            // Returns null until the result dialog panel exists, so Until's check stays false
            // until then.
            Func<Text> maxLevel = () => layer.transform.parent.GetComponentInChildren<LimitBreakResultDialogPanel>() is LimitBreakResultDialogPanel shown ? Field<Text>(shown, "maxLevelValue") : null;
            // The test waits for text, not just for the panel, because the text is filled after
            // the panel appears.
            Until(() => maxLevel()?.text.Length > 0);

            var after = UnitService.Instance.GetUnit(6);
            // One break, from 0 to 1.
            Assert.Equal(1, (int)after.UncapCount);
            // The level stays at 40; the cap goes from 40 to the highlighted 50.
            Assert.Equal("40 → 40/<color=#FFEB0DFF>50</color>", maxLevel().text);
            // The materials and the 1000 gold are taken for one break.
            Assert.Equal(2, ItemCount(6));
            Assert.Equal(25000 - 1000, Gold);
        }

        [Fact]
        public void TheFourthLimitBreakEvolvesTheUnitThroughItsEvolutionPanels()
        {
            // A unit at level 70 with three breaks, so the next break is its fourth.
            ServerUnit("6")["level"] = "70";
            ServerUnit("6")["uncap_count"] = "3";
            // Exactly four of item 6, so the assertions can check that this break uses them all.
            _session.Server.PlayerData["items"].Children<Newtonsoft.Json.Linq.JObject>().First(i => i.Value<string>("item_id") == "6")["count"] = "4";
            _session.Initialize();

            var layer = BreakLimit(6);
            // On the fourth break the layer shows its evolution panel instead of the limit break
            // result dialog.
            Until(() => Field<EvolutionPanel>(layer, "_evolutionPanel")?.gameObject.activeSelf == true);
            // The first tap ends the evolution's animation, the next shows its result.
            var screen = Field<Button>(Field<EvolutionPanel>(layer, "_evolutionPanel"), "screen");
            Click(screen);
            Click(screen);
            // The result panel appears only after both taps on the screen.
            Until(() => layer.transform.parent.GetComponentInChildren<EvolutionResultPanel>() != null);

            var after = UnitService.Instance.GetUnit(6);
            Assert.Equal(4, (int)after.UncapCount);
            // The cap rises from 70 to 80.
            Assert.Equal(80, after.MaxLevel);
            // All four of item 6 and 4000 gold are spent.
            Assert.Equal(0, ItemCount(6));
            Assert.Equal(25000 - 4000, Gold);
            Assert.Equal("70 → <color=#FFEB0DFF>70</color>/<color=#FFEB0DFF>80</color>", Field<Text>(layer.transform.parent.GetComponentInChildren<EvolutionResultPanel>(), "maxLevelValue").text);
        }

        /// <summary>The party page's sale layer with its sale dialogs as their prefabs hold them, bound and shown.</summary>
        PartySellViewLayer SaleLayer(out SceneModel scene)
        {
            // SaleLayer initializes the session itself, so its callers must not initialize it
            // again.
            _session.Initialize();
            scene = PartyPage().GetComponentInParent<SceneModel>();
            IconCaches();
            WrapUnitLists();
            Sounds();
            Dialogs(scene);
            var dialogs = Cached<PartyPagePrefabCache>();
            FillAll(Field<PartySellDialog>(dialogs, "partySellDialogPrefab"));
            FillAll(Field<PartySellCompletedDialog>(dialogs, "partySellCompletedDialogPrefab"));
            var layer = FillAll(Layer<PartySellViewLayer>(scene.transform.parent));
            layer.Bind(scene);
            // The sale layer shows itself when the scene's layer flag becomes PartySaleMain, which
            // is why the layer is bound first.
            scene.View.LayerFlag = ViewLayerFlagName.PartySaleMain;
            return layer;
        }

        /// <summary>Sells unit 5 on the sale layer: picks it, presses sell and confirms.</summary>
        static void SellUnitFive(PartySellViewLayer layer, SceneModel scene)
        {
            // SellUnitFive expects unit 5 to be listed, so the layer must already be showing.
            ClickUnit(layer, 5);
            Field<Button>(Field<SellCommandPanel>(layer, "_sellCommandPanel"), "sellButton").onClick.Invoke();
            Until(() => scene.GetComponentInChildren<PartySellDialogPanel>() != null);
            Field<Button>(scene.GetComponentInChildren<PartySellDialogPanel>(), "okButton").onClick.Invoke();
            // Returns only once the completed dialog exists, by which time the sale has been
            // answered.
            Until(() => scene.GetComponentInChildren<PartySellCompletedDialogPanel>() != null);
        }

        [Fact]
        public void TheSaleLayerSellsTheUnitPickedForItsGold()
        {
            var layer = SaleLayer(out var scene);
            SellUnitFive(layer, scene);

            // Unit 5 sells for 200 gold, so the player ends with 25200.
            Assert.Equal("200ゴルト", Field<Text>(scene.GetComponentInChildren<PartySellCompletedDialogPanel>(), "amountGoldText").text);
            Assert.Null(UnitService.Instance.GetUnit(5));
            Assert.Equal(25000 + 200, Gold);
            // The layer lists only the units that may be sold: the locked and organized ones are left out.
            Assert.Equal(new long[] { 6 }, Field<WrapUnitList>(layer, "_unitList").GetAllData().Cast<WrapUnitListViewData>().Select(data => (long)data.Unit.PlayerUnitId));
        }

        [Fact]
        public void TheSaleLayersRowsShowWhatThePlayerPickedAfterTheListIsRebuilt()
        {
            var layer = SaleLayer(out var scene);
            // The filter dialog is built so that the sort button at the next step can deploy it.
            var filter = FillAll(Field<ListFilterDialog>(Cached<DialogPrefabCache>(), "listFilterDialogPrefab"));
            // The option buttons get a Text, so the filter's option labels can be found by their
            // text.
            Field<Button>(Field<ListFilterDialogPanel>(filter, "dialogPanelPrefab"), "panelButtonPrefab").gameObject.AddComponent<Text>();
            // Waits until the list's icons are bound to units; clicking earlier would act on empty
            // rows.
            Until(() => layer.GetComponentsInChildren<WrapUnitIcon>().Any(icon => icon.Data?.Unit != null));

            // The player hides the abilities and sorts by HP in the filter, then sells a unit: the list is built again.
            Click(Field<Button>(layer, "abilityDisplayChangeButton"));
            // The sort button opens the filter dialog; the test waits for its panel before
            // picking.
            Field<ListFilterComponent>(layer, "_listFilter").OnClickSortButton();
            Until(() => scene.GetComponentInChildren<ListFilterDialogPanel>() != null);
            // Picks the option labelled HP高い順, the HP sort.
            Click(scene.GetComponentInChildren<ListFilterDialogPanel>().GetComponentsInChildren<Text>().First(label => label.text == "HP高い順").GetComponent<Button>());
            SellUnitFive(layer, scene);

            // The unit left shows its HP, the stat it is sorted by, not its level, and no abilities.
            Frames(1);
            // After the sale only unit 6 is left, so Single fails if the rebuilt list still shows
            // unit 5 or an extra row.
            var left = layer.GetComponentsInChildren<WrapUnitIcon>().Single(icon => icon.Data?.Unit != null);
            // The sort info text shows unit 6's HP, the stat picked in the filter.
            Assert.Equal(UnitService.Instance.GetUnit(6).HitPoint.Value.ToString(), Field<Text>(left, "_sortInfoText").text);
            // The abilities hidden before the sale stay hidden after the list is rebuilt.
            Assert.False(Field<UnitIconShowAbility>(left, "_unitIconShowAbility").gameObject.activeSelf);
        }

        [Fact]
        public void StatusRaisingConfirmShowsTheGainAndRaisesTheUnit()
        {
            _session.Initialize();
            var raising = StatusRaisingService.Instance;
            var aria = UnitService.Instance.GetUnit(1);
            // HP is raised by 20 of 200; nineteen seeds of 10 would go 10 past the limit.
            Assert.Equal(10, raising.CalculateLimitOverPoint(aria, Enumerable.Repeat(7L, 19), GeServerAgent.Model.Entity.Define.StatusRaisingType.HitPoint));

            var page = PartyPage();
            var panel = Panel<PartyStatusRaisingDialogConfirmPanel>(page.GetComponentInParent<SceneModel>());
            // Deploy gives the confirm panel its pieces before Show fills them.
            Deploy(panel);
            // Aria with three seeds: two of item 7 and one of item 8.
            ServerSession.RunFrames(panel.Show(new List<GameObject>(), aria, new List<long> { 7, 7, 8 }));
            var hitPoint = Field<Text>(panel, "hitPointPlusRightText");
            // The text shows the HP plus after the raise, highlighted.
            Assert.Equal("<color=yellow>40</color>", hitPoint.text);

            // The OK button plays a sound, so the sound is set up before the click.
            ButtonSound();
            var okButton = Field<Button>(panel, "okButton");
            // Waits for the result dialog event that the OK button's request leads to.
            var result = FirstOf(page.StatusRaisingPanel.OnShowUnitResultDialog, () => okButton.onClick.Invoke());

            // Aria's HP plus becomes 40.
            Assert.Equal(40, (int)result.after.statusRaising.HitPointPlus);
            Assert.Equal(5, (int)result.after.statusRaising.AttackPlus);
            // The HP rises by 20 over the value read before the confirm.
            Assert.Equal(aria.HitPoint + 20, (int)result.after.HitPoint);
            // The service's copy of Aria carries the new plus, not only the result.
            Assert.Equal(40, (int)UnitService.Instance.GetUnit(1).statusRaising.HitPointPlus);
            // Two of item 7 are used, leaving 18.
            Assert.Equal(18, ItemCount(7));
        }

        /// <summary>The confirm panel of a guardian's or accessory's enhance, deployed with its OK button.</summary>
        static PartyEnhanceNotUnitDialogConfirmPanel EnhanceConfirm(PartyPageModel page, EnhanceTargetType target)
        {
            var panel = Panel<PartyEnhanceNotUnitDialogConfirmPanel>(page.GetComponentInParent<SceneModel>());
            panel.EnhanceTargetType = target;
            // The OK button is a BlueLongButton built by hand; its text, holder and the panel's
            // _okButton are set as deployment would set them.
            var okButton = Fill(Layer<BlueLongButton>());
            Set(okButton, "_text", Field<object>(okButton, "textForBlue"));
            Set(Field<object>(panel, "okButtonHolder"), "deployedButton", okButton);
            Set(panel, "_okButton", okButton.Button);
            return panel;
        }

        [Fact]
        public void GuardianConfirmShowsThePlusAndGrowsItByCopiesOfItsKind()
        {
            _session.Initialize();
            var undine = GuardianService.Instance.GetGuardian(2);
            var copy = GuardianService.Instance.GetGuardian(3);
            // The service answers this enhance with an ApiError, which RunFrames rethrows.
            Assert.Throws<ApiError>(() => ServerSession.RunFrames(GuardianService.Instance.EnhanceGuardian(2, new List<long> { 1 })));

            // The confirm panel shown for Undine with a copy of her.
            var page = PartyPage();
            var panel = EnhanceConfirm(page, EnhanceTargetType.Guardian);
            // Shown twice, as when the player cancels the confirmation and picks the copy again: one confirm sends one request.
            ServerSession.RunFrames(panel.Show(new List<GameObject>(), undine, new List<IEnhanceableEntity> { copy }, new List<long> { 3 }, new Dictionary<long, int>()));
            ServerSession.RunFrames(panel.Show(new List<GameObject>(), undine, new List<IEnhanceableEntity> { copy }, new List<long> { 3 }, new Dictionary<long, int>()));
            // The panel forecasts plus 2 for Undine with one copy.
            Assert.Equal("+2", Field<Text>(panel, "afterPlusText").text);
            var errors = 0;
            // Counts every error that the exception handler reports from here on.
            ExceptionHandler.Instance.OnEventOccurs.Subscribe(_ => errors++);

            // ShowNotUnitResultDialog sends the enhance; the first guardian result event gives the
            // enhanced guardian.
            var after = (GuardianEntity)FirstOf(page.EnhancePanel.OnShowGuardianResultDialog, panel.ShowNotUnitResultDialog);
            // Frames run for 500 ms after the result, so a second request would have time to fail
            // and be counted.
            ServerSession.RunFrames(System.Threading.Tasks.Task.Delay(500));
            Assert.Equal(0, errors);

            // The plus grows to 2, the value the panel forecast.
            Assert.Equal(2, (int)after.PlusValue);
            Assert.True(after.Attack > undine.Attack);
            // The copy is used up.
            Assert.Null(GuardianService.Instance.GetGuardian(3));
        }

        [Fact]
        public void AccessoryConfirmEnhancesTheEquippedAccessoryByACopy()
        {
            _session.Initialize();
            var accessories = AccessoryService.Instance;
            // Accessory 1 as worn by unit 1, and accessory 3 on no unit, used as the material.
            var equipped = accessories.GetPlayerAccessory(1, 1);
            var copy = accessories.GetPlayerAccessory(3, null);
            var page = PartyPage();
            var panel = EnhanceConfirm(page, EnhanceTargetType.Accessory);
            ServerSession.RunFrames(panel.Show(new List<GameObject>(), equipped, new List<IEnhanceableEntity> { copy }, new List<long> { 3 }, new Dictionary<long, int>()));
            var changed = new List<GeServerAgent.Model.Entity.ViewModel.Accessory.AccessoryEntity>();
            // Subscribed after Show, so only changes from the confirm are caught.
            page.OnAccessoryChanged.Subscribe(changed.Add);

            var result = FirstOf(page.EnhancePanel.OnShowAccessoryResultDialog, panel.ShowNotUnitResultDialog);

            // The forecast on the panel matches the plus the server returns.
            Assert.Equal("+" + result.after.PlusValue, Field<Text>(panel, "afterPlusText").text);
            Assert.True(result.after.PlusValue > equipped.PlusValue);
            // The enhanced accessory stays on unit 1.
            Assert.Equal(1L, (long)result.after.PlayerUnitId);
            // The page reports the change once, with the same entity as the result.
            Assert.Same(result.after, changed.Single());
            // The copy no longer appears among the accessories.
            Assert.Null(accessories.GetAllAccessories().FirstOrDefault(a => a.PlayerAccessoryId == 3));
        }

        [Fact]
        public void TheSkillMedalDialogsResultNamesTheMedalWhoseEnhanceWasClicked()
        {
            _session.Initialize();
            var page = PartyPage();
            var scene = page.GetComponentInParent<SceneModel>();
            Sounds();
            AssetHost(_session);
            Dialogs(scene);
            var prefab = Fill(Field<PartyEnhanceSkillMedalDialog>(Cached<PartyPagePrefabCache>(), "partyEnhanceSkillMedalDialogPrefab"));
            // The list panel's three medal slots, each with its button, texts and medal image.
            var list = Fill(Field<PartyEnhanceSkillMedalDialogPanel>(prefab, "dialogPanelPrefab"));
            // MedalSkill is a private nested type, so the three slots are built by reflection.
            var slotType = typeof(PartyEnhanceSkillMedalDialogPanel).GetNestedType("MedalSkill", BindingFlags.NonPublic);
            var slots = Array.CreateInstance(slotType, 3);
            for (var i = 0; i < slots.Length; i++)
            {
                var slot = Activator.CreateInstance(slotType);
                foreach (var field in slotType.GetFields())
                {
                    // For array fields the part's component is the array's element type.
                    var kind = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                    var part = Make(field.Name + i, typeof(RectTransform), kind);
                    part.transform.SetParent(list.transform, false);
                    // Array fields get a one-element Image array, so this only fits arrays of
                    // Image.
                    field.SetValue(slot, field.FieldType.IsArray ? new[] { part.GetComponent<Image>() } : (object)part.GetComponent(kind));
                }
                slots.SetValue(slot, i);
            }
            // The built slots replace the list panel's medalSkills before the prefab is filled.
            Set(list, "medalSkills", slots);
            Fill(Field<PartyEnhanceSkillMedalResultContent>(Fill(Field<PartyEnhanceSkillMedalDialogConfirmPanel>(prefab, "confirmPanelPrefab")), "resultPrefab"));
            FillAll(prefab);
            // As the enhance layer's skill enhance button shows it for Aria, whose skill medals are Flare and Blaze Wave.
            var layer = Layer<PartyEnhanceViewLayer>(scene.transform.parent);
            // Its scene, as its binding sets it.
            Set(layer, "<SceneModel>k__BackingField", scene);
            // Deploys the medal dialog from the prefab cache for this layer and returns the dialog
            // instance.
            var shown = ServerSession.Run(PartyPagePrefabCache.Instance.DeployPartyEnhanceSkillMedalDialog(layer));
            shown.Show(new PartyEnhanceSkillMedalDialog.ShowParameter(UnitService.Instance.GetUnit(1)));
            // The unit's stand image is loaded by the image manager's worker: it is done with it before the clicks.
            Until(() => !Field<ReactiveProperty<bool>>(Field<object>(Resource.ImageManager.Instance, "_lazyWorker"), "_queueJobProcessing").Value);
            // The slots are read from the deployed dialog's panel, not from the prefab's list.
            var medals = Field<Array>(Field<PartyEnhanceSkillMedalDialogPanel>(shown, "_dialogPanel"), "medalSkills");
            // Slot 1, the second of Aria's medals, holds Blaze Wave.
            Assert.Equal("Blaze Wave", ((Text)slotType.GetField("nameText").GetValue(medals.GetValue(1))).text);

            Click((Button)slotType.GetField("enhanceButton").GetValue(medals.GetValue(1)));
            Until(() => Field<PartyEnhanceSkillMedalDialogConfirmPanel>(shown, "_confirmPanel") != null);
            // The confirm's OK raises OnCommonDialog; the first event carries the result prefab
            // and its callbacks.
            var result = FirstOf(scene.View.OnCommonDialog, () => Click(Field<Button>(Field<PartyEnhanceSkillMedalDialogConfirmPanel>(shown, "_confirmPanel"), "okButton")));
            // The test calls onInstantiate as the common dialog would, which fills the result
            // content.
            result.onInstantiate(result.prefab, result.ok, result.cancel);

            // The name shown is the one the test expects for the second medal, the one whose
            // button was clicked.
            Assert.Equal("メダルスキル2", Field<Text>(result.prefab.GetComponent<PartyEnhanceSkillMedalResultContent>(), "medalNameText").text);
        }

        [Fact]
        public void TheDetailPanelsLockToggleLocksTheUnitAgainstSale()
        {
            _session.Initialize();
            // The unit detail panel deployed in the scene, with the icon caches it draws from.
            IconCaches();
            var panel = Panel<UnitDetailPanel>(Scene());
            // Deployed with null arguments before Show, as the panel needs its pieces first.
            ServerSession.RunFrames(panel.OnDeploy(null, null));
            panel.Show(UnitService.Instance.GetUnit(5));
            var toggle = Field<Toggle>(panel, "protectionToggle");
            // Unit 5 starts unlocked.
            Assert.False(toggle.isOn);

            var locks = new Subject<UnitEntity>();
            // The panel's callback is forwarded to a subject, so FirstOf can wait for it.
            panel.OnUnitLockOrUnlock = (unit, isOn) => locks.OnNext(unit);

            // Setting isOn runs the toggle's handler, which sends the lock request.
            var locked = FirstOf(locks, () => toggle.isOn = true);

            Assert.True(locked.IsLock);
            Assert.True(UnitService.Instance.GetUnit(5).IsLock);
            // A locked unit is no longer sellable.
            Assert.False(UnitService.Instance.IsSellableUnit(UnitService.Instance.GetUnit(5)));
        }

        [Fact]
        public void TheDetailPanelsSDToggleSavesEachUnitShownAndPlacesItsFigure()
        {
            _session.Initialize();
            AssetHost(_session);
            IconCaches();
            var panel = Panel<UnitDetailPanel>(Scene());
            // The detail panel draws the heart icon, so its hearts are built before it deploys.
            Hearts(Field<UnitHeartIcon>(panel, "unitHeartIcon"));
            ServerSession.RunFrames(panel.OnDeploy(null, null));

            // Aria, then Bel (variation 1), then Dana.
            foreach (var id in new long[] { 1, 2, 4 })
            {
                panel.Show(UnitService.Instance.GetUnit(id));
                Field<Toggle>(panel, "SDImageChangeToggle").isOn = true;
                // Waits for the saved flag and for the panel's refresh animation to end before the
                // next unit, so one unit's request does not overlap the next.
                Until(() => UnitService.Instance.GetUnit(id).IsUnevolutionSDDisplay && !Field<bool>(panel, "IsInProcessRefreshAnimation"));
                // The name shown belongs to the unit just saved.
                Assert.Equal(UnitService.Instance.GetUnit(id).UnitName, Field<Text>(panel, "unitNameText").text);
            }
            // The figure's position after the last unit shown.
            Assert.Equal(new Vector2(-2, 0), ((RectTransform)Field<Transform>(panel, "unitSkeletonTransform")).anchoredPosition);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnAccessoryPickedForAnEmptySlotOfTheDetailPanelIsEquipped(bool onThePartyPage)
        {
            _session.Initialize();
            AssetHost(_session);
            // The office page's scene has no party page model.
            var scene = onThePartyPage ? PartyPage().GetComponentInParent<SceneModel>() : Layer<Office.OfficePageModel>(Scene()).GetComponentInParent<SceneModel>();
            Sounds();
            IconCaches();
            FrameWindows();
            Dialogs(scene);
            var icon = Asset(Fill(Field<WrapAccessoryIcon>(Fill(Field<WrapAccessoryList>(Lists(), "wrapAccessoryListPrefab")), "_iconPrefab")));
            // The icon button gets the back image as its graphic.
            Field<Button>(icon, "iconButton").image = Field<Image>(icon, "backImage");
            var panel = Panel<UnitDetailPanel>(scene);
            var list = FillAll(Field<AccessoryIconListDialogPanel>(FillAll(Field<AccessoryIconListDialog>(panel, "accessoryIconListDialogPrefab")), "accessoryIconListDialogPanelPrefab"));
            Buttons();
            Fill(Field<BlueLongButtonHolder>(Field<AccessoryDetailPanel>(list, "_accessoryDetailPrefab"), "detailButtonHolder"));
            ServerSession.RunFrames(panel.OnDeploy(null, null));
            panel.Show(UnitService.Instance.GetUnit(3));

            // The first accessory button of unit 3 opens the accessory list.
            Click(Field<List<AccessoryIcon>>(panel, "accessoryButtons")[0].IconButton);
            // Waits until the list icons carry data before picking one.
            Until(() => scene.GetComponentInChildren<WrapAccessoryIcon>()?.Data != null);
            // Picks accessory 2; Single fails if it is listed twice or not at all.
            Click(Field<Button>(scene.GetComponentsInChildren<WrapAccessoryIcon>().Single(shown => shown.Data.Accessory?.PlayerAccessoryId == 2), "iconButton"));
            Click(Field<Button>(scene.GetComponentInChildren<AccessoryIconListDialogPanel>(), "_okButton"));
            // Waits until accessory 2 is held on unit 3.
            Until(() => AccessoryService.Instance.GetPlayerAccessory(2, 3) != null);

            // Unit 3 now wears one ornament, with accessory id 502.
            Assert.Equal(502, (long)Assert.Single(UnitService.Instance.GetUnit(3).getOrnamentList()).AccessoryId);
            // The server's second accessory row now names unit 3.
            Assert.Equal("3", (string)_session.Server.PlayerData["accessories"][1]["equipped_unit_id"]);
            // The list dialog is closed after the OK.
            Assert.Null(scene.GetComponentInChildren<AccessoryIconListDialog>());
        }

        [Fact]
        public void TheAbilityTabShowsTheAbilitiesOfTheAccessoryPicked()
        {
            // Dana has no ability of her own; her ring gives none and her pendant gives Lucky Find.
            _session.Server.PlayerData["accessories"][0]["equipped_unit_id"] = "4";
            // Both accessory rows are moved to unit 4 before Initialize.
            _session.Server.PlayerData["accessories"][1]["equipped_unit_id"] = "4";
            _session.Initialize();
            IconCaches();
            var accessoryIcon = AccessoryIconResourceCache.Instance.AccessoryIconPrefab;
            // The accessory icon button gets the back image as its graphic.
            accessoryIcon.IconButton.image = Field<Image>(accessoryIcon, "backImage");
            Asset(Fill(Field<AbilityIcon>(Fill(Field<AbilityIconList>(Lists(), "abilityIconListPrefab")), "AbilityIconPrefab")));
            var panel = Panel<UnitAbilityDetailComponent>(Scene());
            // Seven accessory toggles, so the panel has one toggle for each index it uses.
            var toggles = Enumerable.Range(0, 7).Select(_ => Layer<Toggle>(panel)).ToList();
            Set(panel, "accessoryToggles", toggles);
            ServerSession.RunFrames(panel.OnDeploy(null, null));
            // OnDeploy must run before LoadUnitAsync fills the tabs for unit 4.
            ServerSession.RunFrames(panel.LoadUnitAsync(UnitService.Instance.GetUnit(4)));

            Field<Toggle>(panel, "accessoryAbilityToggle").isOn = true;
            // Picking the third toggle shows the abilities of that accessory.
            toggles[2].isOn = true;

            // Only active icons count, because hidden icons stay in the hierarchy.
            var shown = panel.GetComponentsInChildren<AbilityIcon>().Where(icon => icon.gameObject.activeSelf);
            Assert.Equal("Lucky Find", Field<Text>(Assert.Single(shown), "titleText").text);
        }

        [Fact]
        public void TheStatusDetailTabShowsNoAccessoryInASlotTheNextUnitLeavesEmpty()
        {
            _session.Initialize();
            Lists();
            var common = Cached<CommonComponentPrefabCache>();
            Asset(Fill(common.FoldableList));
            Asset(Fill(common.UnitParameterDetail));
            var panel = Panel<UnitStatusMoreDetailComponent>(Scene());

            // Aria wears the Iron Ring; Bel, shown next on the same tab, wears nothing.
            ServerSession.RunFrames(panel.LoadUnitAsync(UnitService.Instance.GetUnit(1)));
            // The ring text names Aria's ring.
            Assert.Equal("リング(Iron Ring)", Field<UnitParameterDetail>(panel, "attackParameter").AccessoryRingDetailText);
            ServerSession.RunFrames(panel.LoadUnitAsync(UnitService.Instance.GetUnit(2)));

            // Loading Bel clears the ring text and its value, so nothing is left over from Aria.
            Assert.Equal("", Field<UnitParameterDetail>(panel, "attackParameter").AccessoryRingDetailText);
            Assert.Equal("", Field<UnitParameterDetail>(panel, "attackParameter").ParameterFromAccessoryRing);
        }

        [Fact]
        public void TheBooksBelLikesAreGivenFromThePresentScreenAtTwiceTheirValue()
        {
            _session.Initialize();
            AssetHost(_session);
            var scene = Scene();
            Sounds();
            var presents = Layer<DearEventPresentModel>(scene);
            Layer<Office.OfficePageModel>(scene);
            ItemIcons();
            Fill(Field<ItemList>(Lists(), "itemListPrefab"));
            Atlases();
            // The binder's panel is filled and its heart icon built before Bind.
            var binder = Fill(Layer<DearEventPresentBinder>(scene.transform.parent));
            var panel = Fill(Field<DearEventPresentPanel>(binder, "_dearEventPresentPanel"));
            Hearts(Field<UnitHeartIcon>(panel, "unitHeartIcon"));
            binder.Bind(scene);
            // Opens the present screen for Bel.
            ServerSession.RunFrames(presents.TransitionDearPresent(scene, UnitService.Instance.GetUnit(2)));
            // Waits until the list shows item 203.
            Until(() => Field<ItemList>(binder, "_itemList")?.FindIcon("203") != null);

            // Five at a time: the three books held are given.
            Field<Toggle>(panel, "autoSellToggle").isOn = true;
            // With the toggle on, one click gives all three books held.
            Click(Field<ItemList>(binder, "_itemList").FindIcon("203").IconButton);
            // Waits until no book 203 is left.
            Until(() => ItemCount(203) == 0);

            // 3000 points plus three books at 600 each gives 4800.
            Assert.Equal(3000 + 3 * 600, UnitService.Instance.GetFriendshipPoint(1002));
            // Once the heart's effect has played, the books are gone from the list.
            Pass(1f);
            // The icon is removed only after the heart's effect, so Pass runs one second first.
            Until(() => Field<ItemList>(binder, "_itemList").FindIcon("203") == null);
            // Aria is past 100% and not evolved: no gift is taken.
            Assert.False(UnitService.Instance.CanGiftItem(1001, 203));
        }
    }
}

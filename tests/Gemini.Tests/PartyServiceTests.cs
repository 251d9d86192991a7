/*
 * Tests cover the party page's features: squad editing, guardian moves, auto organization,
 * dissolution, formation purchase, friends, party names, party copying, supports and the profile
 * page. The player's actions are driven by clicking the panels' buttons, and `Until` waits until
 * client models and the server's player data agree. The session is a field, so each test instance
 * opens its own; Dispose disposes it and then calls Clear. Prefabs reached through private fields
 * are prepared with Fill, FillAll and Asset before the buttons that deploy them are pressed.
 * Server-side rule checks are exercised through SaveSquads and asserted as ApiError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gemini.Party;
using Gemini.Resource.Cache;
using GeServerAgent;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.Internal;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Gemini.Tests.ScenePieces;
using static Gemini.Tests.ServerSession;

namespace Gemini.Tests
{
    /// <summary>Parties, squads, formations and friends against the game server stand-in.</summary>
    [Collection("EngineLoop")]
    public class PartyServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so every test starts from a freshly initialized
        /// session.
        /// </summary>
        readonly ServerSession _session = new ServerSession().Initialize();

        public void Dispose()
        {
            // The session is disposed before Clear runs.
            _session.Dispose();
            Clear();
        }

        /// <summary>The party page's scene with what its edit screens deploy: sounds, art, icons, windows, dialogs and buttons.</summary>
        SceneModel EditScene()
        {
            // The scene is the SceneModel above the party page that PartyPage builds. The calls
            // below add the pieces the edit screens deploy into it.
            var scene = PartyPage().GetComponentInParent<SceneModel>();
            Sounds();
            AssetHost(_session);
            Icons();
            FrameWindows();
            Dialogs(scene);
            Buttons();
            return scene;
        }

        [Fact]
        public void TheEditDialogSavesTheLeaderAndFormationChosenForTheSquad()
        {
            var party = ServerProvider.Model.Party;
            // Party 1 is made active; the edit dialog is opened on its squads.
            party.ActivePartyNumber = 1;
            var scene = EditScene();
            // Before the dialog opens, the unit lists are wrapped and the prefab chain is
            // prepared: the formation panel's member icon, list header, leader dialog, formation
            // dialog and its list item icons, and the edit panel.
            WrapUnitLists();
            var cache = Cached<PartyPagePrefabCache>();
            Fill(Fill(Field<SquadBattleFormationPanel>(cache, "squadBattleFormationPanelPrefab")).GetComponentInChildren<SquadMemberIcon>(true));
            Fill(Field<ListHeader>(cache, "listHeaderPrefab"));
            Fill(Field<BlueLongButtonHolder>(Field<LeaderSelectDialogPanel>(FillAll(Field<LeaderSelectDialog>(cache, "leaderSelectDialogPrefab")), "dialogPanelPrefab"), "cancelButtonHolder"));
            var formations = FillAll(Field<BattleFormationSelectDialogPanel>(FillAll(Field<BattleFormationSelectDialog>(DialogPrefabCache.Instance, "battleFormationSelectDialogPrefab")), "dialogPanelPrefab"));
            formations.gameObject.AddComponent<DragAndDropSystem>();
            var icon = Fill(Field<BattleFormationIcon>(Asset(Fill(Field<BattleFormationSelectDialogListItem>(formations, "listItemPrefab"))), "battleFormationIconPrefab"));
            // The formation icon gets nine Image cells made here, named cell0 to cell8.
            Set(icon, "cells", Enumerable.Range(0, 9).Select(i => Make("cell" + i, typeof(RectTransform)).AddComponent<Image>()).ToArray());
            var editor = FillAll(Field<PartyEditDialogPanel>(FillAll(Field<PartyEditDialog>(cache, "partyEditDialogPrefab")), "partyEditDialogPanelPrefab"));
            Fill(Field<BlueMediumButton>(editor, "leaderChangeButton"));
            var saved = false;
            // As a squad member's icon on the party panel opens it.
            ServerSession.RunFrames(PartyEditDialog.ShowDialog(new PartyEditDialog.DialogArgs { Squads = party.GetSquads(1, true), InitialSquadNumber = 1, InitialSlotNumber = 1, OnEditFix = () => saved = true }, Panel<PartyPanel>(scene)));
            // The dialog's panel is read from the static instance the dialog keeps.
            var panel = PartyEditDialog._dialogInstance._partyEditDialogPanel;

            Click(Field<BlueMediumButton>(panel, "leaderChangeButton").Button);
            // The lambda searches anew each time for the leader dialog's icon of player unit 2, so
            // Until can wait for the dialog and its list to appear.
            Func<UnitIcon> bel = () => scene.GetComponentInChildren<LeaderSelectDialogPanel>()?.GetComponentsInChildren<UnitIcon>().FirstOrDefault(unit => unit.UnitEntity?.PlayerUnitId == 2);
            Until(() => bel() != null);
            Click(bel().IconButton);
            Click(Field<Button>(panel, "formationChangeButton"));
            // The wait lasts until the formation dialog is shown with more than one item, so
            // formation 2 is in the list before it is picked.
            Until(() => scene.GetComponentInChildren<BattleFormationSelectDialogPanel>() is BattleFormationSelectDialogPanel shown && Field<List<BattleFormationSelectDialogListItem>>(shown, "items")?.Count > 1);
            var chooser = scene.GetComponentInChildren<BattleFormationSelectDialogPanel>();
            Click(Field<Button>(Field<List<BattleFormationSelectDialogListItem>>(chooser, "items").Single(item => item.BattleFormation.BattleFormationId == 2), "button"));
            Click(Field<Button>(chooser, "okButton"));
            // The fix button saves the squad, and `saved` turns true once OnEditFix is called.
            Click(Field<Button>(panel, "fixButton"));
            Until(() => saved);

            var squad = party.GetSquads(1)[0];
            Assert.Equal(2L, squad.LeaderPlayerUnitId);
            Assert.Equal(2L, squad.BattleFormationId);
            // The server stores the chosen leader and formation as strings in squad 0's row.
            Assert.Equal(("2", "2"), ((string)_session.Server.PlayerData["squads"][0]["leader_player_unit_id"], (string)_session.Server.PlayerData["squads"][0]["battle_formation_id"]));
        }

        /// <summary>An option group of a dialog with its one option on: value 0, the only attribute and condition the game names.</summary>
        static Toggle[] Option(Component panel, string group)
        {
            // The toggle is named after the group with suffix 0. It is parented under the group's
            // transform without keeping world position, joined to the group and switched on.
            var toggle = Make(group + "0", typeof(RectTransform), typeof(Toggle), typeof(ToggleValue)).GetComponent<Toggle>();
            toggle.transform.SetParent(Field<ToggleGroup>(panel, group).transform, false);
            toggle.group = Field<ToggleGroup>(panel, group);
            toggle.isOn = true;
            // A one-element array is returned because the dialog's toggle fields are arrays.
            return new[] { toggle };
        }

        [Fact]
        public void ThePartyEditLayerMovesAGuardianBetweenSquadsAndAutoOrganizesThePartyBySpeedAroundItsSupport()
        {
            var scene = EditScene();
            // The tab menus, lists, animations, the auto dialog with its option groups, the pager
            // and the list header are all prepared before the layer is built.
            TabMenus();
            Lists();
            Cached<AnimationPrefabCache>();
            var auto = FillAll(Field<PartyAutoDialogPanel>(FillAll(Field<PartyAutoDialog>(DialogPrefabCache.Instance, "partyAutoDialogPrefab")), "dialogPanelPrefab"));
            Set(auto, "AttributeGroupFirstToggles", Option(auto, "AttributeGroupFirst"));
            Set(auto, "AttributeGroupOthersToggles", Option(auto, "AttributeGroupOthers"));
            Option(auto, "OrganizationGroupOthers");
            Asset(Fill(Field<PagerButton>(Fill(Field<Pager>(CommonComponentPrefabCache.Instance, "pagerPrefab")), "pagerButtonPrefab")));
            Fill(Field<ListHeader>(Cached<PartyPagePrefabCache>(), "listHeaderPrefab"));
            // The edit layer sits beside the scene under its parent, and its party panel, support
            // icon, squad panel, icons and nine formation cells are prepared before Bind.
            var layer = FillAll(Layer<PartyEditViewLayer>(scene.transform.parent));
            var party = FillAll(Field<PartyPanel>(layer, "partyPanelPrefab"));
            party.gameObject.AddComponent<DragAndDropSystem>();
            Asset(Fill(Field<SupportIcon>(Field<SupportUnitList>(party, "supportUnitListPrefab"), "supportIcon")));
            var squad = FillAll(Field<SquadPanel>(party, "squadPanelPrefab"));
            Asset(Fill(Field<SquadPanelIcon>(squad, "squadPanelIconPrefab")));
            Set(Asset(Fill(Field<BattleFormationIcon>(squad, "battleFormationIconPrefab"))), "cells", Enumerable.Range(0, 9).Select(i => Make("cell" + i, typeof(RectTransform)).AddComponent<Image>()).ToArray());
            // Every common dialog this flow shows is confirmed.
            scene.View.OnCommonDialog.Subscribe(dialog => dialog.ok());
            layer.Bind(scene);
            // Switching the layer flag to PartyEditMain makes the bound layer build its
            // PartyPanel, which Until waits for.
            scene.View.LayerFlag = ViewLayerFlagName.PartyEditMain;
            Until(() => layer.PartyPanel != null);
            // The guardian dialog, guardian list and remove icon prefabs have to be ready before
            // the guardian button is pressed.
            FillAll(Field<GuardianIconListEditDialogPanel>(FillAll(Field<GuardianIconListEditDialog>(Cached<PartyPagePrefabCache>(), "guardianIconListEditDialogPrefab")), "guardianIconListEditDialogPanelPrefab"));
            Fill(Field<GuardianList>(Cached<ListPrefabCache>(), "guardianListPrefab"));
            Fill(ListPrefabCache.Instance.RemoveIconPrefab);

            // Squad 1's guardian dialog takes Undine (guardian 2) from squad 2.
            Click(Field<Button>(Field<SquadGuardianPanel>(layer.PartyPanel.SquadPanels[0], "_guardianPanel"), "selectGuardianButton"));
            // A new search runs on every call, so Until can wait for the guardian dialog's icon
            // for guardian 2.
            Func<GuardianIcon> undine = () => scene.GetComponentsInChildren<GuardianIcon>().FirstOrDefault(icon => icon.Guardian?.PlayerGuardianId == 2);
            Until(() => undine() != null);
            Click(undine().IconButton);
            Click(Field<Button>(scene.GetComponentInChildren<GuardianIconListEditDialogPanel>(), "okButton"));
            Until(() => ServerProvider.Model.Party.GetSquads(1)[0].PlayerGuardianId == 2);
            // Squad 2 loses the guardian it gave up, so guardian 2 is held by one squad only.
            Assert.Null(ServerProvider.Model.Party.GetSquads(1)[1].PlayerGuardianId);

            Click(Field<Button>(layer.EditCommandPanel, "autoOrganizeButton"));
            Until(() => scene.GetComponentInChildren<PartyAutoDialogPanel>() != null);
            Click(Field<Button>(scene.GetComponentInChildren<PartyAutoDialogPanel>(), "OkButton"));
            // Waiting for the auto dialog to disappear means the organization has finished.
            Until(() => scene.GetComponentInChildren<PartyAutoDialogPanel>() == null);

            // Cecil, Aria, Elle and one Bel by speed; Dana is the party's support.
            var squads = ServerProvider.Model.Party.GetSquads(1);
            // The unit ids are sorted before comparing because their order in the squad is not
            // checked. Squad 2 ends up empty, and squad 1's panel shows four unit icons.
            Assert.Equal(new[] { 1001L, 1002, 1003, 1005 }, squads[0].GetAllUnits().Select(unit => (long)unit.UnitId).OrderBy(id => id));
            Assert.Empty(squads[1].GetAllUnits());
            Assert.Equal(4, layer.PartyPanel.SquadPanels[0].SquadPanelIcons.Count(icon => icon.UnitIcon != null));
        }

        [Fact]
        public void DissolutionBreaksUpTheChosenSquadsButTheFirstSquadKeepsAUnit()
        {
            var party = ServerProvider.Model.Party;
            party.ActivePartyNumber = 1;
            var scene = Scene();
            var panel = Panel<DissolutionDialogPanel>(scene);
            // There are five toggles, one for each squad the dialog offers. Show switches on those
            // whose squads hold units.
            var toggles = Enumerable.Range(0, 5).Select(i => Make("toggle" + i, typeof(RectTransform)).AddComponent<Toggle>()).ToArray();
            Set(panel, "_toggles", toggles);
            Deploy(panel);
            ButtonSound();
            var confirmed = new Subject<UniRx.Unit>();
            // The confirm callback pushes into a Subject, so FirstOf can press OK and wait for the
            // confirmation.
            panel.Show(() => confirmed.OnNext(UniRx.Unit.Default), null, false);
            // Only squads 1 and 2 hold units.
            Assert.Equal(new[] { true, true, false, false, false }, toggles.Select(t => t.isOn));

            // The dissolution's own confirmation dialog is answered with OK.
            scene.View.OnCommonDialog.Subscribe(dialog => dialog.ok());
            FirstOf(confirmed, () => Field<Button>(panel, "_okButton").onClick.Invoke());

            var squads = party.GetSquads(1, true);
            // Squad 1 keeps only unit 1 in the first of its six slots, and squad 2 holds no unit.
            Assert.Equal(new long?[] { 1, null, null, null, null, null }, squads[0].SquadPlayerUnitIds.OrderBy(kv => kv.Key).Select(kv => kv.Value));
            Assert.Empty(squads[1].SquadPlayerUnitIds.Values.Where(id => id.HasValue));
            // The first squad is down to its last unit: it is no more offered.
            panel.Show(() => { }, null, false);
            // Shown again, the dialog makes squad 1's toggle non-interactive because it has one
            // unit left.
            Assert.False(toggles[0].interactable);

            // Exchanging slot 1 of squad 1 with slot 1 of the empty squad 2 returns an empty
            // result.
            Assert.Empty(party.ExchangeSquadViewUnits(squads[0], 1, squads[1], 1));
            squads[0].SquadPlayerUnitIds[1] = null;
            // Saving squad 1 with its last slot cleared is refused with ApiError. Reloading shows
            // leader 1 unchanged, so the server kept the squad.
            Assert.Throws<ApiError>(() => ServerSession.RunFrames(party.SaveSquads(1, new Dictionary<string, GeServerAgent.Model.Entity.ViewModel.Squad.SquadEntity> { { squads[0].Key, squads[0] } })));
            Assert.Equal(1L, party.GetSquads(1)[0].LeaderPlayerUnitId);
        }

        [Fact]
        public void UnitTwiceInAPartyIsRefused()
        {
            var party = ServerProvider.Model.Party;
            var squad = party.GetSquads(1, true)[2];
            // Unit 1, already in squad 1 of party 1, is placed into the third squad's slot 1.
            squad.SquadPlayerUnitIds[1] = 1;

            Assert.Throws<ApiError>(() => ServerSession.RunFrames(party.SaveSquads(1, new Dictionary<string, GeServerAgent.Model.Entity.ViewModel.Squad.SquadEntity> { { squad.Key, squad } })));
            // After the refused save, the reloaded third squad still has slot 1 empty.
            Assert.Null(party.GetSquads(1)[2].SquadPlayerUnitIds[1]);
        }

        [Fact]
        public void TheFormationDialogsBuyButtonBuysTheFormationOnlyWithEnoughGold()
        {
            ServerProvider.Model.Party.ActivePartyNumber = 1;
            var scene = Scene();
            IconCaches();
            // This cache is created as a new component rather than through Cached.
            var cache = Fill(Make("PartyPagePrefabCache").AddComponent<Gemini.Resource.Cache.PartyPagePrefabCache>());
            Fill(Fill(Field<SquadBattleFormationPanel>(cache, "squadBattleFormationPanelPrefab")).GetComponentInChildren<SquadMemberIcon>());
            var panel = Panel<BattleFormationSelectDialogPanel>(scene);
            panel.gameObject.AddComponent<DragAndDropSystem>();
            var icon = Fill(Field<BattleFormationIcon>(Fill(Field<BattleFormationSelectDialogListItem>(panel, "listItemPrefab")), "battleFormationIconPrefab"));
            Set(icon, "cells", Enumerable.Range(0, 9).Select(i => Make("cell" + i, typeof(RectTransform)).AddComponent<Image>()).ToArray());
            Deploy(panel);
            // Refresh lists the formations for squad 1 of party 1, and the item list is read from
            // the panel afterwards.
            ServerSession.RunFrames(panel.Refresh(new BattleFormationSelectDialog.DialogArgs(ServerProvider.Model.Party.GetSquads(1, true)[0], null)));
            var items = Field<List<BattleFormationSelectDialogListItem>>(panel, "items");
            ButtonSound();
            var messages = new List<string>();
            // Every dialog's text is recorded, and every dialog is confirmed so the purchase flow
            // can go on.
            scene.View.OnCommonDialog.Subscribe(dialog =>
            {
                messages.Add(dialog.text);
                dialog.ok();
            });

            // Skip(1) passes over the first dialog the press shows and waits for the next. For
            // formation 4 the last text must be the failure message compared below.
            FirstOf(scene.View.OnCommonDialog.Skip(1), () => Field<Button>(items.Single(i => i.BattleFormation.BattleFormationId == 4), "buyButton").onClick.Invoke());
            Assert.Equal("陣形の購入に失敗しました", messages.Last());

            var bought = items.Single(i => i.BattleFormation.BattleFormationId == 3);
            FirstOf(scene.View.OnCommonDialog.Skip(1), () => Field<Button>(bought, "buyButton").onClick.Invoke());

            // After formation 3 is bought it is owned, its buy button is hidden, position index 5
            // is BACK_2, and gold stands at 17000.
            Assert.True(bought.BattleFormation.IsHaving);
            Assert.False(Field<Button>(bought, "buyButton").gameObject.activeSelf);
            Assert.Equal(BattleFormationPosition.BACK_2, ServerProvider.Model.BattleFormation.GetBattleFormation(3).Positions[5]);
            Assert.Equal(17000, PlayerDataService.Instance.Core.GetLong("gold"));
        }

        [Fact]
        public void AcceptedRequestShowsAsANewFriendUntilTheListIsChecked()
        {
            var scene = Scene();
            var home = Make("Home").AddComponent<HomeModel>();
            // A HomeModel layer is added so its FriendNotice can be checked along with the friend
            // model's notice.
            scene.AddLayer(home.gameObject);
            var model = Make("Friend").AddComponent<FriendModel>();
            scene.AddLayer(model.gameObject);
            model.Initialize(scene);
            // Initialize, InitializeAsync and LoadFriendsAsync run in that order before the
            // pending list is read, which must hold exactly one request.
            ServerSession.RunFrames(model.InitializeAsync(scene));
            ServerSession.RunFrames(model.LoadFriendsAsync());
            var kai = model.pendingFriends.Single();

            var friends = FriendService.Instance;
            var accepted = friends.Accept(kai.FriendId);
            ServerSession.RunFrames(accepted);
            // Accept's result is an empty string on success. Requesting the same player again
            // after acceptance gives a non-empty result.
            Assert.Equal(string.Empty, accepted.Result);
            var again = friends.Request(kai.FriendId);
            ServerSession.RunFrames(again);
            Assert.NotEmpty(again.Result);

            ServerSession.RunFrames(model.LoadFriendsAsync());
            Assert.Empty(model.pendingFriends);
            Assert.Equal(3, model.myFriends.Count);
            // After reloading, the request has moved to the friends, now three, and the new friend
            // turns on both the model's notice and the home notice.
            Assert.True(model.Notice.Value && home.FriendNotice);
            // Checking the Approve friends clears both notices and leaves no unchecked friend.
            ServerSession.RunFrames(model.CheckFriendAsync(FriendRequestStatusType.Approve));
            Assert.False(model.Notice.Value || home.FriendNotice);
            Assert.False(friends.IsExistsUncheckedFriend(model.myFriends, FriendRequestStatusType.Approve));
        }

        [Fact]
        public void AFriendRequestWhoseFriendCountCannotBeReadShowsTheError()
        {
            // The search tab deployed and bound as the friend page does, with a random search's results.
            var scene = Scene();
            Icons();
            Buttons();
            Fill(Field<FriendIcon>(Fill(Field<FriendIconList>(Lists(), "friendIconListPrefab")), "friendIcon"));
            var model = Layer<FriendModel>(scene);
            var panel = Panel<FriendSearchPanel>(scene);
            Fill(Field<ButtonHolderMediumNarrow>(panel, "buttonHolder"));
            // The panel's OnDeploy runs before Initialize, as deploying it would.
            RunFrames(panel.OnDeploy(panel, null));
            panel.Initialize(scene, model);
            Click(Field<Button>(panel, "RandomButton"));
            // The random search fills searchedFriends, and the wait lasts until it has at least
            // one entry.
            Until(() => model.searchedFriends.Count > 0);
            var errors = new List<SceneViewModel.ExceptionDialogArgs>();
            scene.View.OnShowExceptionDialog.Subscribe(errors.Add);
            // From here on the server answers friend/list with code 6, so the friend count the
            // request reads cannot be loaded.
            _session.Server.SetApi("friend/list", _ => new Newtonsoft.Json.Linq.JObject { ["code"] = 6, ["message"] = "unavailable" });

            Click(panel.FriendList.FindIcon(model.searchedFriends.First().FriendId).OfferButton);

            // The test passes once at least one exception dialog is shown.
            Until(() => errors.Count > 0);
        }

        [Fact]
        public void ThePartyNameEditedIsTrimmedSavedAndAnnounced()
        {
            var scene = Scene();
            var name = Panel<PartyNameComponent>(scene);
            ServerSession.RunFrames(name.OnDeploy(null, null));
            // The component shows party 2, whose current name the input must display.
            name.Show(2);
            var messages = new List<string>();
            scene.View.OnCommonDialog.Subscribe(dialog => messages.Add(dialog.text));
            var input = Field<InputField>(name, "inputField");
            Assert.Equal("Second Party", input.text);

            // A leading ideographic space (U+3000) and a trailing ASCII space are both trimmed.
            input.onEndEdit.Invoke("\u3000Raiders ");
            // The input is not interactable while the save runs, so the wait for it to become
            // interactable again waits out the save.
            Until(() => input.interactable);

            Assert.Equal("Raiders", PartyService.Instance.GetParty(2).Name);
            Assert.Equal("Raiders", (string)_session.Server.PlayerData["parties"][1]["name"]);
            // Exactly one common dialog announces the change, and the input then shows the trimmed
            // name.
            Assert.Equal("第2パーティの名前を「Raiders」に変更しました。", Assert.Single(messages));
            Assert.Equal("Raiders", input.text);
        }

        [Fact]
        public void TheCopyConfirmDialogCopiesTheActivePartyToThePartiesChosen()
        {
            var party = ServerProvider.Model.Party;
            party.ActivePartyNumber = 1;
            var scene = Scene();
            Dialogs(scene);
            FrameWindows();
            Lists();
            // The confirm dialog's panel and its party icon prefab are prepared before the dialog
            // is deployed.
            Asset(Fill(Field<PartyCopyPartyIcon>(Field<PartyCopyConfirmDialogPanel>(FillAll(Field<PartyCopyConfirmDialog>(Cached<PartyPagePrefabCache>(), "partyCopyConfirmDialogPrefab")), "panelPrefab"), "partyIconPrefab")));
            var copied = false;
            // As the copy select dialog's OK shows it, with party 3 chosen.
            var dialog = Run(PartyPagePrefabCache.Instance.DeployPartyCopyConfirmDialogPrefab(Panel<PartyCopySelectDialogPanel>(scene)));
            dialog.Show(new PartyCopyConfirmDialog.ShowParameter { SelectedPartyNumbers = new List<int> { 3 }, OnConfirm = () => copied = true, OnCancel = () => { } });
            var panel = Field<PartyCopyConfirmDialogPanel>(dialog, "_panel");
            // The source shown is the active party 1's name.
            Assert.Equal("Main Party", Field<Text>(panel, "originalPartyName").text);

            Click(Field<Button>(panel, "okButton"));
            Until(() => copied);

            var squads = party.GetSquads(3);
            Assert.Equal(1L, squads[0].LeaderPlayerUnitId);
            Assert.Equal(new long?[] { 1, 2 }, squads[0].SquadPlayerUnitIds.Values.Where(id => id.HasValue));
            Assert.Equal(3L, squads[1].LeaderPlayerUnitId);
            // Party 3 gets the active party's squads: squad 1 has leader 1 with units 1 and 2, and
            // squad 2 has leader 3. The dialog is closed afterwards.
            Assert.Null(scene.GetComponentInChildren<PartyCopyConfirmDialog>());
        }

        [Fact]
        public void AUnitPickedInTheSupportDialogJoinsTheActivePartysSupports()
        {
            ServerProvider.Model.Party.ActivePartyNumber = 1;
            var scene = Scene();
            Sounds();
            IconCaches();
            Dialogs(scene);
            FrameWindows();
            WrapUnitLists();
            var party = Panel<PartyPanel>(scene);
            // The list's area in the panel, as large as the prefab lays it out.
            Field<RectTransform>(Field<SupportUnitSelectDialogPanel>(FillAll(Field<SupportUnitSelectDialog>(party, "supportUnitSelectDialogPrefab")), "panelPrefab"), "rectTransform").sizeDelta = new Vector2(1000, 500);
            var confirmed = false;
            // As the party panel's support button shows it.
            var dialog = Run(DialogComponentBase<SupportUnitSelectDialog.ShowParameter>.DeployAsDialog(Field<SupportUnitSelectDialog>(party, "supportUnitSelectDialogPrefab"), party));
            dialog.Show(new SupportUnitSelectDialog.ShowParameter { OnConfirm = () => confirmed = true });

            // Unit 5 is picked in the dialog before OK is pressed.
            ClickUnit(dialog, 5);
            Click(Field<Button>(Field<SupportUnitSelectDialogPanel>(dialog, "_panel"), "okButton"));
            Until(() => confirmed);

            // Party 1's active supports become units 4 and 5, and the server's support rows for
            // party number 1 list the same two.
            Assert.Equal(new long[] { 4, 5 }, UnitService.Instance.GetActiveSupportUnits().Select(unit => (long)unit.PlayerUnitId).OrderBy(id => id));
            Assert.Equal(new[] { "4", "5" }, _session.Server.PlayerData["support_units"].Where(row => (string)row["party_number"] == "1").Select(row => (string)row["player_unit_id"]).OrderBy(id => id));
        }

        [Fact]
        public void TheProfilePageSavesTheSelfIntroductionWrittenInItsDialog()
        {
            var scene = Scene();
            Sounds();
            AssetHost(_session);
            Icons();
            FrameWindows();
            Dialogs(scene);
            Layer<HomeModel>(scene);
            // The home character of the scene's world, whose unit the page keeps as the favorite.
            var world = Make("SceneWorld", typeof(SceneWorld));
            world.transform.SetParent(scene.transform.parent, false);
            Make("HomeCharacterBinder", typeof(HomeCharacterBinder)).transform.SetParent(world.transform, false);
            Set(scene.GetComponentInParent<SceneRoot>(), "world", world.GetComponent<SceneWorld>());
            var menu = Panel<HomeMenuDialogPanel>(scene);
            var panel = FillAll(Field<ProfilePageDialogPanel>(FillAll(Field<ProfilePageDialog>(menu, "profilePageDialogPrefab")), "panelPrefab"));
            FillAll(Field<SelfIntroductionSettingDialog>(panel, "selfIntroductionSettingDialogPrefab"));
            Hearts(Field<UnitHeartIcon>(panel, "unitHeartIcon"));
            Fill(Field<SquadIcon>(panel, "guestSquadIcon"));
            // The page gets five rarity images made here.
            Set(panel, "raritylIconImageList", Enumerable.Range(0, 5).Select(i => Make("rarity" + i, typeof(RectTransform)).AddComponent<Image>()).ToList());
            // The stamp atlas reuses the cache's common component atlas setting.
            Set(panel, "stampAtlasSetting", Field<SpriteAtlasSetting>(SpriteAtlasCache.Instance, "commonComponentAtlasSetting"));
            // As the home menu's profile button shows it.
            var dialog = Run(DialogComponentBase<ProfilePageDialog.ShowParameterType>.DeployAsDialog(Field<ProfilePageDialog>(menu, "profilePageDialogPrefab"), menu));
            // The dialog shows the player's own profile, loaded from the server, with the favorite
            // unit.
            dialog.Show(new ProfilePageDialog.ShowParameterType { isOwnProfile = true, playerProfileEntity = Run(ProfileService.Instance.GetMyProfileInfo()), unitEntity = UnitService.Instance.GetFavoriteUnit() });
            var page = Field<ProfilePageDialogPanel>(dialog, "_panel");

            Click(Field<Button>(page, "editButton"));
            // The edit button has to be pressed before the self-introduction button.
            Click(Field<Button>(page, "selfIntroductionChangeButton"));
            Until(() => scene.GetComponentInChildren<SelfIntroductionSettingDialogPanel>() != null);
            var writing = scene.GetComponentInChildren<SelfIntroductionSettingDialogPanel>();
            Field<InputField>(writing, "inputField").text = "Out fishing";
            Click(Field<Button>(writing, "okButton"));
            Click(Field<Button>(page, "changeDecisionButton"));
            // The text written is confirmed in the writing dialog and then saved by
            // changeDecisionButton. The wait lasts until the server's profile row holds the new
            // text.
            Until(() => (string)_session.Server.PlayerData["profile"][0]["self_introduction"] == "Out fishing");

            Assert.Equal("Out fishing", Run(ProfileService.Instance.GetMyProfileInfo()).SelfIntroduction);
            // A fresh profile load and the page's text both show the saved introduction.
            Assert.Equal("Out fishing", Field<Text>(page, "selfIntroductionText").text);
        }
    }
}

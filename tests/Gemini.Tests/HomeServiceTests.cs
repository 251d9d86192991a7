/*
 * Runs the title, home, tutorial, option and service code against the game server held by a
 * ServerSession, and checks what reaches the server as well as what the screens show. xUnit builds
 * the class once per test, so each test gets a fresh session, and Dispose clears the static
 * ScenePieces state and disposes that session afterwards. Tests in the "EngineLoop" collection do
 * not run in parallel with each other. Home builds a HomeModel on a scene layer. Visit loads its
 * status and resources and then initializes it. Play and Close pump frames until the screens have
 * done their work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gemini;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.Internal;
using Newtonsoft.Json.Linq;
using Player;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Gemini.Tests
{
    /// <summary>The title, the home and the tutorial, through their screens, against the game server stand-in.</summary>
    [Collection("EngineLoop")]
    public class HomeServiceTests : IDisposable
    {
        /// <summary>
        /// Initialize returns the session itself, so creating and setting it up fit in one field
        /// initializer.
        /// </summary>
        readonly ServerSession _session = new ServerSession().Initialize();

        public void Dispose()
        {
            // ScenePieces is reached statically, so what it built would otherwise carry over into
            // the next test.
            ScenePieces.Clear();
            _session.Dispose();
        }

        [Fact]
        public void TheTutorialRunsFromItsFirstStepToItsEndOnTheServer()
        {
            // Step 0 on the server, loaded through player/load, makes the client start the
            // tutorial from its beginning.
            _session.Server.Player["tutorial_step"] = 0;
            ServerSession.RunFrames(ApiClient.Post("player/load"));
            var scene = ScenePieces.Scene();
            Home(scene);
            scene.AddLayer(ScenePieces.Make("Gacha").AddComponent<GachaPageModel>().gameObject);
            var tutorial = ScenePieces.ScenarioDialogs(scene);
            // Collects scenario ids, plus a "battle" marker, in the order they happen, for the
            // exact sequence checked at the end.
            var played = new List<string>();

            // The opening movie over, the home plays the tutorial.
            _ = tutorial.PlayTutorial(() => Task.CompletedTask, () => Task.CompletedTask);
            // At most 1500 one-frame steps; the loop stops as soon as TutorialInfo no longer
            // reports the tutorial active.
            for (var frame = 0; frame < 1500 && TutorialInfo.Instance.IsTutorialActive(); frame++)
            {
                ScenePieces.Frames(1);
                // The dialog, its panel and its parameters are private fields read by reflection;
                // a panel with OnScenarioEnd set means a scenario is waiting to be ended.
                var dialog = ScenePieces.Field<Gemini.Scenario.ScenarioMainDialog>(tutorial, "_scenarioMainDialog");
                var panel = dialog == null ? null : ScenePieces.Field<Gemini.Scenario.ScenarioMainDialogPanel>(dialog, "_scenarioMainDialogPanel");
                if (panel?.OnScenarioEnd != null)
                {
                    // The tutorial's scenarios are not here: each ends as its last command ends it,
                    // after what its clicks do (the gacha's free draw, a gift in the office).
                    var scenario = ScenePieces.Field<Gemini.Scenario.ScenarioMainDialog.ShowParameterType>(dialog, "_param").ScenarioResourceId;
                    // Steps 006 and 009 also make the server calls that their clicks would make,
                    // before the scenario is ended.
                    played.Add(scenario);
                    if (scenario == "tutorial_006") ServerSession.Run(GachaService.Instance.DrawTutorialGacha());
                    if (scenario == "tutorial_009") ServerSession.Run(UnitService.Instance.GiftItemForTutorial(1001, 203, 1));
                    // The handler is cleared before it is called, so the next frame cannot end the
                    // same scenario twice unless something sets a new handler.
                    var end = panel.OnScenarioEnd;
                    panel.OnScenarioEnd = null;
                    end();
                }
                else if (dialog == null && TutorialInfo.Instance.GetNextTutorial().StepNumber == 5 && !played.Contains("battle"))
                {
                    // The tutorial's battle won, the battle plays the tutorial on.
                    played.Add("battle");
                    // The "battle" entry added above limits this second PlayTutorial call to at
                    // most one. It runs only when no dialog is open and the next tutorial step is
                    // number 5.
                    _ = tutorial.PlayTutorial(() => Task.CompletedTask, () => Task.CompletedTask, false);
                }
            }
            // The client loop ending is not enough: the server's saved step must also reach 10
            // before the assertions.
            ScenePieces.Until(() => _session.Server.Player.Value<int>("tutorial_step") == 10);

            // The battle comes between tutorial_004 and tutorial_005, and tutorial_008 is never
            // played as a scenario here.
            Assert.Equal(new[] { "tutorial_003", "tutorial_004", "battle", "tutorial_005", "tutorial_006", "tutorial_007", "tutorial_009", "tutorial_010" }, played);
            Assert.False(TutorialInfo.Instance.IsTutorialActive());
        }

        [Fact]
        public void TitleClearsTheCacheFromItsDialogAndItsTapAsksForTheHome()
        {
            // The asset host that the cleared cache's loader starts again from is this server.
            Program.UseServer(_session.Server);
            var scene = ScenePieces.Scene();
            ScenePieces.AssetLoader();
            ScenePieces.Sounds();
            var title = ScenePieces.Fill(ScenePieces.Layer<Gemini.Title.TitleLayerBind>());
            title.Bind(scene);
            var dialogs = new List<string>();
            // Each common dialog is recorded by its title and confirmed at once with ok(), so the
            // confirmation and the result dialog of the clear both go through without input.
            scene.View.OnCommonDialog.Subscribe(dialog => { dialogs.Add(dialog.title); dialog.ok(); });
            var clicked = false;
            // This replaces the server's title/click handler so that it records the call and
            // answers with an empty JSON object.
            _session.Server.SetApi("title/click", request => { clicked = true; return _session.Server.Answer(new JObject()); });
            // An empty file under temporaryCachePath must be gone after the clear.
            var cached = Path.Combine(Application.temporaryCachePath, "cached");
            File.WriteAllText(cached, string.Empty);
            // The game's own installed data is no cache: it stays.
            var installed = Path.Combine(Application.dataPath, "installed");
            File.WriteAllText(installed, string.Empty);

            ScenePieces.Field<Button>(title, "cacheClearButton").onClick.Invoke();
            // There are two dialogs in order: the confirmation of the cache clear, then the notice
            // of its success.
            Assert.Equal(new[] { "キャッシュクリア", "キャッシュクリア成功" }, dialogs);
            Assert.False(File.Exists(cached));
            Assert.True(File.Exists(installed));

            ScenePieces.Field<Button>(title, "screenButton").onClick.Invoke();
            // The tap's work runs over frames; 90 are pumped before checking that the server
            // received title/click.
            ScenePieces.Frames(90);
            Assert.True(clicked);
            // The loader's private history is read by reflection. Its first entry having
            // BackSceneFlag Home shows that the tap asked for the home scene.
            var history = ScenePieces.Field<System.Collections.IEnumerable>(scene.Loader, "_sceneHistories").Cast<object>().First();
            Assert.Equal(SceneFlag.Home, history.GetType().GetProperty("BackSceneFlag").GetValue(history));
        }

        [Fact]
        public void TheHomeShowsTheDaysLoginBonusOnceAndItReachesThePlayer()
        {
            var scene = ScenePieces.Scene();
            var home = Home(scene);
            ScenePieces.Voices();
            ScenePieces.Atlases();
            ScenePieces.Fill(ScenePieces.Cache<Gemini.Resource.Cache.CommonComponentPrefabCache>().ItemIconPrefab);
            var layer = ScenePieces.Fill(ScenePieces.Layer<HomeLoginBonusLayer>());
            layer.gameObject.AddComponent<ViewLayer>();
            ScenePieces.Fill(ScenePieces.Field<HomeLoginBonusIcon>(layer, "iconPrefab"));
            ScenePieces.Fill(ScenePieces.Field<HomeLoginBonusIcon>(layer, "beginnerBigIcon"));
            layer.Bind(scene);
            // The layer's private state is compared by its ToString name, for example "Message1".
            Func<string> state = () => ScenePieces.Field<object>(layer, "state").ToString();

            Visit(scene, home);
            // The stand image, as its art would be (the art is not here).
            var stand = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            home.Resource.LoginBonuses.ForEach(bonus => typeof(HomeModelResource.LoginBonus).GetProperty("Character").SetValue(bonus, stand));
            home.GoToNextState();
            // Message1, then the item dialog, then Message2: each wait lets the layer's animations
            // finish before the next button is pressed.
            Play(() => state() == "Message1");
            ScenePieces.Field<Button>(layer, "nextButton").onClick.Invoke();
            var close = ScenePieces.Field<Button>(layer, "itemDialogCloseButton");
            Play(() => close.interactable);
            // The dialog names the day's bonus, two Stamina Potions, as its first line.
            Assert.StartsWith("Stamina Potion×2\n", ScenePieces.Field<Text>(layer, "itemDialogDescriptionText").text);
            close.onClick.Invoke();
            Play(() => state() == "Message2");
            ScenePieces.Field<Button>(layer, "nextButton").onClick.Invoke();
            // After the second message the home moves on to InLoginPopup.
            Play(() => home.CurrentState == HomeState.InLoginPopup);

            // The last unopened present is the bonus itself: a Recovery item with sub id 1 and
            // quantity 2, matching the Stamina Potion×2 shown.
            var present = ServerSession.Run(PresentService.Instance.UnOpendList()).Last();
            Assert.Equal((ItemType.Recovery, 1L, 2L), (present.ItemType, present.SubId, present.Quantity));
            ServerSession.RunFrames(HomeService.Instance.LoadHomeStatus(1001, false));
            // A fresh status load lists no login bonus, so the same day's bonus would not be shown
            // again.
            Assert.Empty(home.Status.LoginBonuses);
        }

        [Fact]
        public void APopupHiddenOnOneVisitStaysHiddenOnTheNext()
        {
            var scene = ScenePieces.Scene();
            var home = Home(scene);
            var popup = ScenePieces.FillDeep(ScenePieces.Layer<HomeLoginPopupBinder>(), 0);
            var close = ScenePieces.Field<Button[]>(popup, "closeButtons");
            popup.Bind(scene);
            var check = ScenePieces.Field<Toggle>(popup, "checkButton");

            // No login bonus layer in this scene: each visit goes on past it to the popups.
            Visit(scene, home);
            home.GoToNextState();
            home.GoToNextState();
            // Only the first popup has its hide toggle ticked before it is closed.
            check.isOn = true;
            Close(close[0], popup);
            // The next popup's hide toggle starts unticked: it is closed without touching it.
            Close(close[1], popup);
            Visit(scene, home);
            home.GoToNextState();
            home.GoToNextState();
            // On the second visit only one close is needed, because only one popup is still shown.
            Close(close[0], popup);

            ServerSession.RunFrames(HomeService.Instance.LoadHomeStatus(1001, false));
            // Only the popup closed without its toggle ticked stays in the status, so the reloaded
            // list holds just id 2.
            Assert.Equal(new long[] { 2 }, home.Status.PopupImages.Select(p => p.PopupImageId));
        }

        [Fact]
        public void JukeboxOkLeavesTheHomePlayingTheTracksShownOn()
        {
            var scene = ScenePieces.Scene();
            var home = Home(scene);
            ScenePieces.Sounds();
            ScenePieces.Set(home.SoundAlbumAtlasSetting, "resource", new UnityEngine.U2D.SpriteAtlas());
            ScenePieces.Dialogs(scene);
            var prefab = ScenePieces.Layer<JukeboxDialog>();
            var panel = ScenePieces.Fill(ScenePieces.Fill(prefab).GetComponentInChildren<JukeboxDialogPanel>());
            ScenePieces.Set(panel, "_parent", prefab);
            ScenePieces.Fill(ScenePieces.Fill(ScenePieces.Field<SoundAlbumInformation>(panel, "soundAlbumInformationPrefab")).GetComponentsInChildren<SoundTrackIcon>(true).Single());

            // As the home's jukebox button deploys and shows it; the home plays 101 and 201.
            var buttons = ScenePieces.Layer<HomeButtonBinder>();
            buttons.SceneModel = scene;
            // The dialog is deployed with the home's button binder as owner, and the task is run
            // to completion before Show is called.
            var dialog = ServerSession.Run(DialogComponentBase<JukeboxDialog.ShowParameter>.DeployAsDialog(prefab, buttons));
            dialog.Show(new JukeboxDialog.ShowParameter());
            // Icons are keyed by the track id held in their private track field. Icons without a
            // track are dropped, and ToDictionary would throw on a repeated id.
            var icons = dialog.GetComponentsInChildren<SoundTrackIcon>(true).Select(i => (icon: i, track: ScenePieces.Field<GeServerAgent.Model.Entity.ViewModel.Item.SoundAlbumEntity.SoundAlbumTrackEntity>(i, "track")))
                .Where(i => i.track != null).ToDictionary(i => i.track.trackId, i => i.icon);
            // With 101 and 201 on beforehand, turning 102 on and 201 off should leave 101 and 102
            // on.
            ScenePieces.Field<Button>(icons[102], "homeSettingOnButton").onClick.Invoke();
            ScenePieces.Field<Button>(icons[201], "homeSettingOffButton").onClick.Invoke();
            ScenePieces.Field<Button>(dialog.GetComponentInChildren<JukeboxDialogPanel>(true), "okButton").onClick.Invoke();
            ScenePieces.Until(() => !dialog.gameObject.activeSelf);

            // A track counts as shown on when its barImageForSettingOn object is active.
            var shownOn = icons.Where(i => ScenePieces.Field<Button>(i.Value, "barImageForSettingOn").gameObject.activeSelf).Select(i => i.Key).ToList();
            Assert.Equal(new long[] { 101, 102 }, shownOn.OrderBy(id => id));
            // The server's album list must agree with the dialog: its isHomeSetting tracks,
            // sorted, equal the ones shown on.
            Assert.Equal(shownOn.OrderBy(id => id), ServerSession.Run(HomeService.Instance.GetSoundAlbumList()).SelectMany(a => a.trackList).Where(t => t.isHomeSetting).Select(t => t.trackId).OrderBy(id => id));
        }

        /// <summary>The home model of a scene, with its resources as the prefab holds them and the asset loader they load with.</summary>
        static HomeModel Home(SceneModel scene)
        {
            ScenePieces.AssetLoader();
            var home = BootScene.BlankAssets(ScenePieces.Make("Home").AddComponent<HomeModel>());
            scene.AddLayer(home.gameObject);
            // Visit later loads popups and login bonuses through home.Resource, which starts here
            // as a new HomeModelResource.
            ScenePieces.Set(home, "resource", new HomeModelResource());
            return home;
        }

        /// <summary>Enters the home as its status reload does: the status with its popups and login bonuses; the home starts its steps again.</summary>
        static void Visit(SceneModel scene, HomeModel home)
        {
            ServerSession.RunFrames(HomeService.Instance.LoadHomeStatus(1001, false));
            // This runs after the status load, because both resource loads take their lists from
            // home.Status; Initialize comes last, once they are in.
            ServerSession.RunFrames(home.Resource.LoadPopupsAsync(home.Status.PopupImages));
            ServerSession.RunFrames(home.Resource.LoadLoginBonusAsync(home.Status.LoginBonuses));
            home.Initialize(scene);
        }

        /// <summary>Runs frames of the game's own length until the condition holds, or fails after ten seconds.</summary>
        static void Play(Func<bool> done)
        {
            // A wall-clock deadline rather than a frame count is used. The final assert checks the
            // condition again, so a timeout fails instead of passing.
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!done() && DateTime.UtcNow < until)
            {
                ScenePieces.Frames(1);
            }
            Assert.True(done());
        }

        /// <summary>Closes the popup shown with a close button, then moves on as the dialog's "Next" animation does.</summary>
        static void Close(Button button, HomeLoginPopupBinder popup)
        {
            button.onClick.Invoke();
            // Thirty frames let the click's close run before OnNext is called directly.
            ScenePieces.Frames(30);
            popup.OnNext();
        }

        [Fact]
        public void TheOptionBinderSavesTheSettingsWhenItsDialogCloses()
        {
            var scene = ScenePieces.Scene();
            var layer = ScenePieces.Make("option", typeof(RectTransform));
            layer.AddComponent<ViewLayer>();
            layer.AddComponent<OptionBinder>().Bind(scene);
            // This entry is taken before the dialog closes; the end of the test expects this same
            // entry to hold the new values.
            var saved = _session.Server.PlayerData["option"][0];
            OptionService.Instance.OptionData.BgmVolume = 35;
            OptionService.Instance.OptionData.MasterMute = true;

            scene.View.HideDialog(new OptionDialogArgs());
            Func<bool> held = () => PlayerDataService.Instance.GetSection("option").Single().GetBool("MasterMute");
            // The loop allows up to 3000 frames with a 1 ms sleep between them and stops once the
            // player data section reads MasterMute as true.
            for (var frame = 0; frame < 3000 && !held(); frame++)
            {
                EngineLoop.RunFrame(0f);
                Thread.Sleep(1);
            }

            Assert.True(held());
            // The stored values are strings: 35 as "35" and true as "True", as bool.ToString
            // writes it.
            Assert.Equal(("35", "True"), ((string)saved["BgmVolume"], (string)saved["MasterMute"]));
        }


        [Fact]
        public void HeaderFiguresCountTheExperienceStillNeeded()
        {
            // level 12 with 3400 exp; level 13 begins at 3900
            var parameter = HomeService.Instance.GetCachedHomeStatusParameter();

            Assert.Equal(12, parameter.Level);
            Assert.Equal(3900, parameter.NextLevelExpTarget);
            // The figure is the experience still needed, 3900 − 3400 = 500, not the experience
            // gained within level 12.
            Assert.Equal(500, parameter.NextLevelExp);
        }

        [Fact]
        public void UiTutorialPlaysWhatIsUnseenInOrder()
        {
            var service = TutorialUiSceneService.Instance;
            // Fishing starts as completed. Gacha has scenes 1 and 2 unseen, in that order.
            Assert.True(service.IsCompleted(UiSceneType.Fishing));
            Assert.Equal(new long[] { 1, 2 }, service.GetTutorialUiSceneOrderEntity(UiSceneType.Gacha).ConvertAll(o => o.TutorialUiSceneId));

            ServerSession.RunFrames(service.SaveTutorialUiScene(1));

            // After scene 1 is saved as seen, Gacha's first unseen scene is the one that plays
            // ui_tutorial_gacha_02.
            Assert.Equal("ui_tutorial_gacha_02", service.GetTutorialUiSceneOrderEntity(UiSceneType.Gacha)[0].TutorialUiScene.ScenarioResourceId);
        }

        [Fact]
        public void TokenTheServerDidNotGiveIsRefused()
        {
            var valid = AuthService.Instance.ValidateApiToken();
            ServerSession.RunFrames(valid);
            // The token from the session's login validates.
            Assert.True(valid.Result);

            RestApiConfig.Instance.CurrentToken = "not-given";
            var refused = AuthService.Instance.ValidateApiToken();
            ServerSession.RunFrames(refused);
            // A token the server never issued gives false as the task's result rather than an
            // exception.
            Assert.False(refused.Result);
        }
    }
}

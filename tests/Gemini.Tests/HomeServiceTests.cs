using System;
using System.Linq;
using System.Threading;
using Gemini;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.Internal;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Gemini.Tests
{
    /// <summary>The home area's services against the game server stand-in.</summary>
    [Collection("EngineLoop")]
    public class HomeServiceTests : IDisposable
    {
        readonly ServerSession _session = new ServerSession().Initialize();

        public void Dispose()
        {
            ScenePieces.Clear();
            _session.Dispose();
        }

        [Fact]
        public void TutorialStepIsSavedOnTheServer()
        {
            _session.Server.Player["tutorial_step"] = 1;
            ServerSession.RunFrames(ApiClient.Post("player/load"));
            var tutorial = TutorialInfo.Instance;
            Assert.Equal(2, tutorial.GetNextTutorial().StepNumber);

            tutorial.ProgressTutorial();
            ServerSession.RunFrames(tutorial.SaveTutorial());

            Assert.Equal(2, (int)_session.Server.Player["tutorial_step"]);
            Assert.Equal(3, tutorial.GetNextTutorial().StepNumber);
        }

        [Fact]
        public void ALoginPopupCheckedNotToShowAgainIsLeftOutOfTheNextHomeStatus()
        {
            ServerSession.RunFrames(HomeService.Instance.LoadHomeStatus(1001, false));
            var scene = ScenePieces.Scene();
            var home = ScenePieces.Make("home").AddComponent<HomeModel>();
            scene.AddLayer(home.gameObject);
            ScenePieces.Set(home, "resource", new HomeModelResource());
            home.Resource.Popups.AddRange(home.Status.PopupImages.Select(p => new HomeModelResource.Popup(p, null)));
            var popup = ScenePieces.Make("popup").AddComponent<HomeLoginPopupBinder>();
            var check = popup.gameObject.AddComponent<Toggle>();
            ScenePieces.Set(popup, "checkButton", check);
            ScenePieces.Set(popup, "closeButtons", new[] { ScenePieces.Make("close").AddComponent<Button>(), ScenePieces.Make("next").AddComponent<Button>() });
            ScenePieces.Set(popup, "popupImage", popup.gameObject.AddComponent<Image>());
            ScenePieces.Set(popup, "dialogAnim", popup.gameObject.AddComponent<Animator>());
            popup.Bind(scene);
            home.Initialize(scene);
            home.GoToNextState();
            home.GoToNextState();

            check.isOn = true;
            ServerSession.RunFrames(popup.Close());
            popup.OnNext();
            check.isOn = false;
            ServerSession.RunFrames(popup.Close());
            popup.OnNext();

            Assert.Equal(HomeState.InRaidDefeat, home.CurrentState);
            Assert.Equal(new[] { "1" }, _session.Server.PlayerData["hidden_popups"].Select(p => (string)p["popup_image_id"]));
            ServerSession.RunFrames(HomeService.Instance.LoadHomeStatus(1001, false));
            Assert.Equal(new long[] { 2 }, home.Status.PopupImages.Select(p => p.PopupImageId));
        }

        [Fact]
        public void TheOptionBinderSavesTheSettingsWhenItsDialogCloses()
        {
            var scene = ScenePieces.Scene();
            var layer = ScenePieces.Make("option", typeof(RectTransform));
            layer.AddComponent<ViewLayer>();
            layer.AddComponent<OptionBinder>().Bind(scene);
            var saved = _session.Server.PlayerData["option"][0];
            OptionService.Instance.OptionData.BgmVolume = 35;
            OptionService.Instance.OptionData.MasterMute = true;

            scene.View.HideDialog(new OptionDialogArgs());
            Func<bool> held = () => PlayerDataService.Instance.GetSection("option").Single().GetBool("MasterMute");
            for (var frame = 0; frame < 3000 && !held(); frame++)
            {
                EngineLoop.RunFrame(0f);
                Thread.Sleep(1);
            }

            Assert.True(held());
            Assert.Equal(("35", "True"), ((string)saved["BgmVolume"], (string)saved["MasterMute"]));
        }


        [Fact]
        public void HeaderFiguresCountTheExperienceStillNeeded()
        {
            // level 12 with 3400 exp; level 13 begins at 3900
            var parameter = HomeService.Instance.GetCachedHomeStatusParameter();

            Assert.Equal(12, parameter.Level);
            Assert.Equal(3900, parameter.NextLevelExpTarget);
            Assert.Equal(500, parameter.NextLevelExp);
        }

        [Fact]
        public void UiTutorialPlaysWhatIsUnseenInOrder()
        {
            var service = TutorialUiSceneService.Instance;
            Assert.True(service.IsCompleted(UiSceneType.Fishing));
            Assert.Equal(new long[] { 1, 2 }, service.GetTutorialUiSceneOrderEntity(UiSceneType.Gacha).ConvertAll(o => o.TutorialUiSceneId));

            ServerSession.RunFrames(service.SaveTutorialUiScene(1));

            Assert.Equal("ui_tutorial_gacha_02", service.GetTutorialUiSceneOrderEntity(UiSceneType.Gacha)[0].TutorialUiScene.ScenarioResourceId);
        }

        [Fact]
        public void TokenTheServerDidNotGiveIsRefused()
        {
            var valid = AuthService.Instance.ValidateApiToken();
            ServerSession.RunFrames(valid);
            Assert.True(valid.Result);

            RestApiConfig.Instance.CurrentToken = "not-given";
            var refused = AuthService.Instance.ValidateApiToken();
            ServerSession.RunFrames(refused);
            Assert.False(refused.Result);
        }
    }
}

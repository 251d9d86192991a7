using System.Linq;
using System.Threading.Tasks;
using Gemini.Scenario;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Gemini.Tests.ScenePieces;
using static Gemini.Tests.ServerSession;

namespace Gemini.Tests
{
    [Collection("EngineLoop")]
    public class ScenarioTests
    {
        [Fact]
        public void UnitEpisodeOpensByFriendshipAndIsNoLongerNewOnceViewed()
        {
            using var session = new ServerSession().Initialize();
            var service = ScenarioService.Instance;

            var episodes = Run(service.GetUnitScenarios(1001));
            Assert.Equal(new long[] { 101, 102, 103 }, episodes.Select(e => e.Id));
            Assert.Equal(new[] { true, true, false }, episodes.Select(e => e.IsReleased));
            Assert.Equal(new[] { false, true, false }, episodes.Select(e => e.IsNew));
            Assert.True(episodes[2].IsProhibited);
            Assert.False(Run(service.ViewUnitScenario(103)));
        }

        [Fact]
        public void ClickingANewEpisodeMarksItViewed()
        {
            using var session = new ServerSession().Initialize();
            try
            {
                var scene = Scene();
                Atlases();
                var panel = Fill(Layer<EpisodePanel>());
                panel.Show(scene, Run(ScenarioService.Instance.GetUnitScenarios(1001)).Single(e => e.Id == 102));
                var newIcon = Field<Image>(panel, "newIcon").gameObject;
                Assert.True(newIcon.activeSelf);

                panel.episodeButton.onClick.Invoke();
                Until(() => !newIcon.activeSelf);

                Assert.False(newIcon.activeSelf);
                Assert.Contains(session.Server.PlayerData["viewed_unit_scenarios"], v => (string)v["scenario_id"] == "102");
                Assert.False(Run(ScenarioService.Instance.GetUnitScenarios(1001)).Single(e => e.Id == 102).IsNew);
            }
            finally
            {
                Clear();
            }
        }

        [Fact]
        public void AlbumListsBegunStoriesAndOnlyTheChaptersRead()
        {
            using var session = new ServerSession().Initialize();
            var service = ScenarioService.Instance;

            Assert.Equal(new long[] { 1, 2 }, service.GetMainStoryTitles().Select(t => t.Id));
            Assert.Equal(new long[] { 12, 11 }, service.GetEventStoryTitles().Select(t => t.Id));
            Assert.Equal(new[] { "main_01_001", "main_01_002" }, service.GetMainStoryScenarios(2).Select(s => s.ScenarioResourceId));
            Assert.Equal(new[] { "prologue_001", "prologue_002" }, service.GetTutorialScenarios().Select(s => s.ScenarioResourceId));
            Assert.Equal(new[] { "ui_quest_001", "ui_quest_002" }, service.GetPlaybackUiSceneStories().Single(s => (int)s.UiSceneType == 39).ScenarioResourceIds);
        }

        [Fact]
        public void ScenarioTextBecomesCommandsWithNumbersFittedToTheirFieldsAndBadEntriesSkipped()
        {
            var commands = ScenarioJsonFileHelper.CreateCommandListFromText(@"[
{""$type"": ""Gemini.Scenario.ScTalk"", ""$path"": ""ep"", ""$guid"": ""a"", ""unitID"": 1001, ""slot"": 2, ""once"": true, ""voice"": null, ""scenario"": ""やあ""},
{""$type"": ""Gemini.Scenario.ScTalk"", ""$path"": ""ep"", ""$guid"": ""b"", ""slot"": 1.5},
{""$type"": ""Gemini.Scenario.ScEmStand"", ""$path"": ""ep"", ""$guid"": ""c"", ""offsetX"": 12.5, ""fadeinTime"": 300}
]");

            Assert.Equal(new[] { "a", "c" }, commands.Select(c => c.Guid));
            var talk = (ScTalk)commands[0];
            Assert.Equal((1001L, 2, "やあ", null), (talk.unitID, talk.slot, talk.scenario, talk.voice));
            Assert.True(Field<bool>(talk, "once"));
            Assert.Equal(12.5f, Field<float>(commands[1], "offsetX"));
            Assert.Equal(300f, Field<float>(commands[1], "fadeinTime"));
        }

        [Fact]
        public void MessageShowsRubyBasesCharacterByCharacterAndAutoPlayWaitsForTheVoice()
        {
            var go = new GameObject("message");
            var text = go.AddComponent<Text>();
            var message = go.AddComponent<RubyModifyManager>();
            var completed = 0;
            message.OnComplete += () => completed++;
            message.WaitTime = 0.1f;
            message.SetPlayingVoiceFlagFromTo(true);
            message.OnPlayScenarioText(true);
            message.SetAutoPlayFlag(true);
            EngineLoop.RunFrame(0f);

            message.SetText("【剣:つるぎ】を");
            EngineLoop.RunFrame(0.1f);
            Assert.Equal("剣", text.text);
            EngineLoop.RunFrame(0.1f);
            EngineLoop.RunFrame(0.1f);
            Assert.Equal("剣を", text.text);
            Assert.Equal(0, completed);

            message.OnPlayScenarioText(false);
            EngineLoop.RunFrame(0.1f);
            Assert.Equal(1, completed);
            Object.DestroyImmediate(go);
        }
    }
}

/*
 * Tests for the scenario features: unit episodes and the album read from the session's player
 * data, scenario text parsed into commands, and stories played on a scenario dialog built by
 * ScenePieces. Each test sets up its own ServerSession and scene pieces and drives the game by
 * invoking button clicks and running engine frames. Run waits for a task's result, and Until, Pass
 * and EngineLoop.RunFrame advance time until a callback or a field shows the outcome. ScenePieces
 * keeps made objects and singletons in static state, so every test's objects are destroyed
 * afterwards.
 */
using System.Collections.Generic;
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
    /// <summary>
    /// xunit runs classes in the same collection one at a time, which keeps tests from sharing the
    /// engine loop and the static singletons at once.
    /// </summary>
    [Collection("EngineLoop")]
    public class ScenarioTests : System.IDisposable
    {
        /// <summary>
        /// xunit makes a new instance for each test and disposes it afterwards, so Clear destroys
        /// that test's made objects and resumes game time after every test.
        /// </summary>
        public void Dispose() => Clear();

        [Fact]
        public void UnitEpisodeOpensByFriendshipAndIsNoLongerNewOnceViewed()
        {
            using var session = new ServerSession().Initialize();
            var service = ScenarioService.Instance;

            // Run waits for the task and returns its result, so the list of unit 1001's episodes
            // is read here.
            var episodes = Run(service.GetUnitScenarios(1001));
            Assert.Equal(new long[] { 101, 102, 103 }, episodes.Select(e => e.Id));
            Assert.Equal(new[] { true, true, false }, episodes.Select(e => e.IsReleased));
            // Of the two released episodes, only 102 is still new.
            Assert.Equal(new[] { false, true, false }, episodes.Select(e => e.IsNew));
            Assert.True(episodes[2].IsProhibited);
            // Viewing 103, the unreleased and prohibited episode, is expected to return false.
            Assert.False(Run(service.ViewUnitScenario(103)));
        }

        [Fact]
        public void ClickingANewEpisodeMarksItViewedAndRead()
        {
            using var session = new ServerSession().Initialize();
            // Scene sets the engine loop's synchronization context, so the click handler's
            // continuations run when frames are run below.
            var scene = Scene();
            Atlases();
            // Fill gives each serialized field a blank object, as the prefab would.
            var panel = Fill(Layer<EpisodePanel>());
            panel.Show(scene, Run(ScenarioService.Instance.GetUnitScenarios(1001)).Single(e => e.Id == 102));
            var newIcon = Field<Image>(panel, "newIcon").gameObject;
            Assert.True(newIcon.activeSelf);

            panel.episodeButton.onClick.Invoke();
            // The click handler finishes asynchronously, so frames run until the icon hides,
            // failing after five seconds.
            Until(() => !newIcon.activeSelf);

            Assert.False(newIcon.activeSelf);
            Assert.Contains(session.Server.PlayerData["viewed_unit_scenarios"], v => (string)v["scenario_id"] == "102");
            // Episode 102 of unit 1001 is recorded under the resource id unit_1001_ep2.
            Assert.Contains(session.Server.PlayerData["read_scenarios"], r => (string)r["scenario_resource_id"] == "unit_1001_ep2");
            Assert.False(Run(ScenarioService.Instance.GetUnitScenarios(1001)).Single(e => e.Id == 102).IsNew);
        }

        [Fact]
        public void AlbumListsBegunStoriesAndOnlyTheChaptersRead()
        {
            using var session = new ServerSession().Initialize();
            var service = ScenarioService.Instance;

            Assert.Equal(new long[] { 1, 2 }, service.GetMainStoryTitles().Select(t => t.Id));
            // The event titles are expected in the order 12, then 11, as the service returns them.
            Assert.Equal(new long[] { 12, 11 }, service.GetEventStoryTitles().Select(t => t.Id));
            Assert.Equal(new[] { "main_01_001", "main_01_002" }, service.GetMainStoryScenarios(2).Select(s => s.ScenarioResourceId));
            Assert.Equal(new[] { "prologue_001", "prologue_002" }, service.GetTutorialScenarios().Select(s => s.ScenarioResourceId));
            // The entry is picked by its UI scene type cast to int.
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

            // Only a and c remain, so commands[1] below is the ScEmStand entry.
            Assert.Equal(new[] { "a", "c" }, commands.Select(c => c.Guid));
            var talk = (ScTalk)commands[0];
            // unitID 1001 becomes a long, slot becomes an int, and the null voice stays null.
            Assert.Equal((1001L, 2, "やあ", null), (talk.unitID, talk.slot, talk.scenario, talk.voice));
            Assert.True(Field<bool>(talk, "once"));
            Assert.Equal(12.5f, Field<float>(commands[1], "offsetX"));
            // The integer 300 is read into a float field as 300f.
            Assert.Equal(300f, Field<float>(commands[1], "fadeinTime"));
        }

        /// <summary>
        /// The script goes talk, wait, a goto that jumps to the label "after" past Bel's "not
        /// heard" talk, then a last talk. The first talk's text holds ruby markup.
        /// </summary>
        const string Talks = @"[
{""$type"": ""Gemini.Scenario.ScTalk"", ""$path"": ""talks"", ""$guid"": ""1"", ""imageId"": """", ""unitID"": 1001, ""name"": ""Aria"", ""scenario"": ""【剣:つるぎ】を""},
{""$type"": ""Gemini.Scenario.ScWait"", ""$path"": ""talks"", ""$guid"": ""2"", ""waitTime"": 200},
{""$type"": ""Gemini.Scenario.ScGotoLabel"", ""$path"": ""talks"", ""$guid"": ""3"", ""labelName"": ""after""},
{""$type"": ""Gemini.Scenario.ScTalk"", ""$path"": ""talks"", ""$guid"": ""4"", ""imageId"": """", ""name"": ""Bel"", ""scenario"": ""not heard""},
{""$type"": ""Gemini.Scenario.ScLabel"", ""$path"": ""talks"", ""$guid"": ""5"", ""labelName"": ""after""},
{""$type"": ""Gemini.Scenario.ScTalk"", ""$path"": ""talks"", ""$guid"": ""6"", ""imageId"": """", ""name"": ""Bel"", ""scenario"": ""またね""}
]";

        /// <summary>Plays the commands on the scenario dialog of the scene, as a screen shows a story.</summary>
        static ScenarioMainDialogPanel Play(List<ScenarioCommand> commands, System.Action onEnd)
        {
            // ScenarioDialog builds the whole scenario dialog setup on a new scene and deploys the
            // dialog.
            var dialog = ScenarioDialog(Scene());
            dialog.Show(new ScenarioMainDialog.ShowParameterType { CommandList = commands, IsBackSceneFlag = true, OnScenarioEnd = onEnd });
            // The dialog's panel is private, so it is read by reflection.
            return Field<ScenarioMainDialogPanel>(dialog, "_scenarioMainDialogPanel");
        }

        [Fact]
        public void TalksClickedThroughReachTheirEnd()
        {
            using var session = new ServerSession().Initialize();
            var ended = false;
            var window = Field<ScenarioMainMessageWindowPanel>(Play(ScenarioJsonFileHelper.CreateCommandListFromText(Talks), () => ended = true), "_scenarioMainMessageWindowPanel");
            // There are at most 100 clicks, each followed by two frames of 0.02 s. The loop stops
            // as soon as OnScenarioEnd sets ended.
            for (var i = 0; i < 100 && !ended; i++)
            {
                window.Blocker.onClick.Invoke();
                EngineLoop.RunFrame(0.02f);
                EngineLoop.RunFrame(0.02f);
            }
            Assert.True(ended);
        }

        [Fact]
        public void TalksShownAtOnceInAutoPlayReachTheirEnd()
        {
            using var session = new ServerSession().Initialize();
            var ended = false;
            var commands = ScenarioJsonFileHelper.CreateCommandListFromText(Talks);
            // The speed command is placed before all the talks, so it applies from the first one.
            commands.Insert(0, new ScSysScenarioMessageSpeed("100"));
            var buttons = Field<ScenarioMainButtonPanel>(Play(commands, () => ended = true), "_scenarioMainButtonPanel");
            buttons.GetButtonPanel(ScenarioMainButtonPanel.ButtonPanelType.Auto).Button.onClick.Invoke();
            // There are at most 200 frames of 0.05 s, ten seconds of game time, with no clicks.
            for (var frame = 0; frame < 200 && !ended; frame++) EngineLoop.RunFrame(0.05f);
            Assert.True(ended);
        }

        [Fact]
        public void TheEditorGivesBackTheRowsItLoads()
        {
            // Each command becomes a dictionary of its fields, the rows the editor works on.
            var rows = ScenarioJsonFileHelper.CreateCommandListFromText(Talks).Select(ScenarioJsonFileHelper.ParseCommandToDictionary).ToList();
            var editor = Make("ScenarioEditTool").AddComponent<Gemini.ScenarioEditor.ScenarioEditTool>();
            editor.ProcessKeyValuesDictionary(rows);
            // The editor must return rows equal to those it loaded.
            Assert.Equal(rows, editor.GetKeyValuesDictionary());
            // The dictionary keeps unitID as a long.
            Assert.Equal(1001L, rows[0]["unitID"]);
        }

        [Fact]
        public void ThePictureBooksVoiceListForAUnitListsItsVoicesOpenByItsFriendship()
        {
            using var session = new ServerSession().Initialize();
            // Sounds sets up the audio and voice managers that the voice list uses.
            Sounds();
            var prefab = Panel<PictureBookUnitVoicePanel>(Scene());
            // The player list prefab and the parts it holds are filled one level deep.
            FillDeep(Field<PlayerList>(Lists(), "playerListPrefab"), 1);
            var voices = Run(prefab.Deploy(prefab, prefab));

            // The list is built for the first unit whose unit id is 1002.
            voices.CreateUnitVoices(UnitService.Instance.GetUnitsByUnitId(1002).First());

            var icons = Field<ListBody>(Field<PlayerList>(voices, "_playerList"), "_listBody").GetAllIcon();
            Assert.Equal(new[] { "Touch", "Lock", "Birthday", "Party" }, icons.Select(i => Field<Text>(i, "episodeName").text));
            // Only the first two voices have interactable buttons.
            Assert.Equal(new[] { true, true, false, false }, icons.Select(i => Field<CanvasGroup>(i, "buttonGroup").interactable));
        }

        [Fact]
        public void MessageShowsRubyBasesCharacterByCharacterAndAutoPlayWaitsForTheVoice()
        {
            var go = new GameObject("message");
            var text = go.AddComponent<Text>();
            var message = go.AddComponent<RubyModifyManager>();
            var completed = 0;
            message.OnComplete += () => completed++;
            // Each character takes 0.1 s to appear.
            message.WaitTime = 0.1f;
            message.SetPlayingVoiceFlagFromTo(true);
            message.OnPlayScenarioText(true);
            message.SetAutoPlayFlag(true);
            // One zero-length frame runs before any text is set.
            EngineLoop.RunFrame(0f);

            message.SetText("【剣:つるぎ】を");
            EngineLoop.RunFrame(0.1f);
            // After one 0.1 s frame only the ruby base 剣 is shown; the reading つるぎ never appears
            // in the text.
            Assert.Equal("剣", text.text);
            EngineLoop.RunFrame(0.1f);
            EngineLoop.RunFrame(0.1f);
            Assert.Equal("剣を", text.text);
            // The text is complete, yet OnComplete has not fired, because the playing flags are
            // still set.
            Assert.Equal(0, completed);

            // Clearing this flag lets auto play finish, and OnComplete fires once on the next
            // frame.
            message.OnPlayScenarioText(false);
            EngineLoop.RunFrame(0.1f);
            Assert.Equal(1, completed);
            // This object was not made through Make, so Clear would not destroy it.
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void TheBattleTutorialsStoryAnimationGivesWayWhenTheBattleHasNoEnemy()
        {
            using var session = new ServerSession().Initialize();
            var scene = Scene();
            // The battle model layer is added with nothing loaded into it.
            Layer<BattleModel>(scene);
            // The scene loader is set to report the battle scene as loaded.
            Loaded(scene, SceneFlag.Battle);
            var ended = false;
            var story = @"[{""$type"": ""Gemini.Scenario.ScStory"", ""$path"": ""s"", ""$guid"": ""1"", ""sceneType"": ""battle"", ""command"": ""animation"", ""value"": ""tutorial1""}]";
            // IsTutorial is static, and the finally block resets it so a failure cannot leak it
            // into later tests.
            Gemini.Resource.ScenarioPlayerManager.IsTutorial = true;
            try
            {
                ScenarioDialog(scene).Show(new ScenarioMainDialog.ShowParameterType { CommandList = ScenarioJsonFileHelper.CreateCommandListFromText(story), IsBackSceneFlag = true, OnScenarioEnd = () => ended = true });
                // Twenty frames of 0.1 s run, two seconds of game time.
                Pass(2f);
            }
            finally { Gemini.Resource.ScenarioPlayerManager.IsTutorial = false; }
            Assert.True(ended);
        }

        [Fact]
        public void AWindowAndAMoveSavedAsScenarioTextKeepTheirVerticalDirection()
        {
            var loader = new CommandLoader(null);
            // Each tab-separated line is built into a command by the loader.
            var built = new TsvData("showWindow\tplain\tbottom\t0\t40\nmove\t1\t500\t0\t40").Lines.Select(l => loader.MakeCommand(l)).ToList();
            // The commands make a full round trip, from dictionaries to JSON text and back to
            // commands.
            var loaded = ScenarioJsonFileHelper.CreateCommandListFromText(ScenarioJsonFileHelper.ParseDictionaryListToJson(built.Select(ScenarioJsonFileHelper.ParseCommandToDictionary).ToList()));
            // Loaded commands are initialized through the loader, so their derived vectors are set
            // as the built ones are.
            loaded.ForEach(c => c.Instance(loader).InitializeConstructor());

            // The line's values 0 and 40 give the window an offset of (0, -40).
            Assert.Equal(new Vector2(0, -40), Field<Vector2>(built[0], "offset"));
            Assert.Equal(Field<Vector2>(built[0], "offset"), Field<Vector2>(loaded[0], "offset"));
            Assert.Equal(Field<Vector2>(built[1], "movePos"), Field<Vector2>(loaded[1], "movePos"));
        }

        [Fact]
        public void APortraitPushedBehindForACrossFadeStaysWhereItStood()
        {
            using var session = new ServerSession().Initialize();
            var stands = Field<ScenarioMainCharacterStandPanel>(Play(ScenarioJsonFileHelper.CreateCommandListFromText(Talks), () => { }), "_scenarioMainCharacterStandPanel");
            // The stand image is given a 1×1 sprite so that it has something to show.
            stands.StandImages[0].sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            stands.StandImages[0].rectTransform.anchoredPosition = new Vector2(-300, 40);

            stands.BehindStandImage(0);
            // The back image must take over the stand image's position of (-300, 40).
            Assert.Equal(new Vector2(-300, 40), stands.BackStandImages[0].rectTransform.anchoredPosition);
        }

        [Fact]
        public void AutoPlayComesBackWhenTheLogIsClosed()
        {
            using var session = new ServerSession().Initialize();
            var panel = Play(ScenarioJsonFileHelper.CreateCommandListFromText(Talks), () => { });
            var buttons = Field<ScenarioMainButtonPanel>(panel, "_scenarioMainButtonPanel");
            buttons.GetButtonPanel(ScenarioMainButtonPanel.ButtonPanelType.Auto).Button.onClick.Invoke();
            buttons.GetButtonPanel(ScenarioMainButtonPanel.ButtonPanelType.Log).Button.onClick.Invoke();
            // Opening the log turns auto play off.
            Assert.False(panel.ScenarioMainModel.IsAutoPlay);

            Field<Button>(Field<ScenarioMainLogPanel>(panel, "_scenarioMainLogPanel"), "backButton").onClick.Invoke();
            // The log's back button turns auto play back on.
            Assert.True(panel.ScenarioMainModel.IsAutoPlay);
        }

        [Fact]
        public void ABackgroundVoiceStillLoadingWhenTheStoryClosesIsNotPlayed()
        {
            using var session = new ServerSession().Initialize();
            // Asset loading is pointed at the session's server, so the voice load completes.
            AssetHost(session);
            var panel = Play(ScenarioJsonFileHelper.CreateCommandListFromText(Talks), () => { });
            var bgv = panel.ScenarioMainModel.ScenarioBgvManager;
            var loaded = false;
            // The callback sets loaded once the load finishes.
            bgv.LoadAndPlayBgv(1001, false, () => loaded = true);
            // The scene's UI camera holds its screen filter, which closing the story turns off.
            panel.SceneModel.Camera.Ui.gameObject.AddComponent<Gemini.CameraEffect.PostEffect>();
            // The dialog is hidden while the voice is still loading.
            Field<ScenarioMainDialog>(panel, "_parentDialog").Hide();

            Until(() => loaded);
            // Once the load completes, no sound controller has been kept for the voice.
            Assert.Null(Field<Gemini.Resource.Sound.ISoundController>(bgv, "_bgvSoundController"));
        }
    }
}

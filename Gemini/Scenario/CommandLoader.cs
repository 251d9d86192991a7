/*
 * Turns scenario text into a chain of ScenarioCommand objects linked through nextCommand, and
 * preloads their assets before the first command is handed to a callback. Load and Reload take the
 * JSON route when ScenarioCommandList is already set, and otherwise parse tab-separated rows from
 * TextData or EncodingUtf8Str. Each route links the commands, groups tutorial set-medal commands
 * by focus block in ScSetMedalTable, rebuilds DisposeList, and clears IsCompletedPreload before
 * awaiting the preloads and sets it afterwards. Preloaded sprites and asset bundles live in a
 * counted cache filled by SaveResourceData and PreloadCacheData and released by
 * DisposePreloadList. The tutorial region forwards medal focus and battle-state waits to the
 * BattleModel found in the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using ILine = Gemini.Scenario.TsvData.ILine;

namespace Gemini.Scenario
{
    /// <summary>
    /// Central loader shared by every command it builds: each factory hands the new command this
    /// instance through Instance(this), and the load routines later read the commands back to link
    /// them and collect their disposables and preloaders.
    /// </summary>
    public class CommandLoader
    {
        /// <summary>
        /// Set by OnPreload to the first command in the JSON list that implements IFullVoice, or
        /// null when none does; the TSV routes leave it as it was.
        /// </summary>
        public IFullVoice FullVoice;
        /// <summary>
        /// OnPreload and both TSV routes replace this with the IDisposable commands of the list
        /// they load, while LoadSubJsonCommands appends to it so the main scenario's entries stay.
        /// </summary>
        public List<IDisposable> DisposeList { get; set; } = new List<IDisposable>();
        /// <summary>
        /// Key is the number of ScFocus commands seen before a command, and each list holds the
        /// ScTutorialSetMedal commands of that block. Example: SetMedal, SetMedal, Focus, SetMedal
        /// gives key 0 two entries and key 1 one entry.
        /// </summary>
        public Dictionary<int, List<ISetMedal>> ScSetMedalTable = new Dictionary<int, List<ISetMedal>>();
        /// <summary>
        /// Grows with each sub scenario load and is only trimmed inside the skip-episode action,
        /// which drops entries that are null or whose GetCommand returns null.
        /// </summary>
        public List<IEpisodeLastCommand> EpisodeLastCommandList = new List<IEpisodeLastCommand>();

        /// <summary>
        /// Stays null when the constructor receives null; ProgressAimation then does nothing, while
        /// FindBattleModel and the skip-episode action read it without a check.
        /// </summary>
        public ScenarioMainModel ScenarioMainModel { get; }

        /// <summary>
        /// プリロード用配列
        /// </summary>
        private List<PreloadCacheCounter> PreloaderCacheDataList { get; set; } = new List<PreloadCacheCounter>();

        /// <summary>
        /// プリロード用Stream変数。
        /// </summary>
        private IDisposable _preloadStream;

        /// <summary>
        /// Each entry is one run of consecutive IFocusBattleMedal commands, enqueued in chain order
        /// by AddFocusBattleMedalTable and taken one run per SendScenarioFocusBattleMedal call.
        /// </summary>
        private Queue<List<IFocusBattleMedal>> _focusBattleMedalQueue = new Queue<List<IFocusBattleMedal>>();

        /// <summary>
        /// Battle states that end the wait set up by SetWaitingNextTurnForBattle; the first emitted
        /// state found in this list fires the callback.
        /// </summary>
        private List<BattleLogicState> _stateNextFilter = new List<BattleLogicState>
        {
            BattleLogicState.Standby,
            BattleLogicState.Exit,
            BattleLogicState.Lose,
            BattleLogicState.Win,
            BattleLogicState.Return
        };

        /// <summary>
        /// A null model returns early without throwing, so the loader can exist with no
        /// ScenarioMainModel.
        /// </summary>
        public CommandLoader(ScenarioMainModel model)
        {
            // Only assignment of the get-only ScenarioMainModel property, so it can't be set
            // later.
            if (model == null)
            {
                return;
            }

            ScenarioMainModel = model;
        }

        /// <summary>
        /// Incremented once for every TSV row whose first cell is empty, which MakeCommand treats
        /// as a talk row; InitProgress resets it before a reload counts only the rows it keeps.
        /// </summary>
        public int ScenarioLength { get; set; }
        /// <summary>
        /// Only reset to 0 by InitProgress here.
        /// </summary>
        public int ScenarioCnt { get; set; }
        /// <summary>
        /// Source for the TSV routes; when TextData is null they parse EncodingUtf8Str instead.
        /// </summary>
        public TextAsset TextData { get; set; }
        /// <summary>
        /// Non-null selects the JSON route in Load and Reload; Load fills it from TextData only
        /// when it is still null.
        /// </summary>
        public List<ScenarioCommand> ScenarioCommandList { get; set; }
        public string EncodingUtf8Str { get; set; }

        /// <summary>
        /// Called first by both reload methods so the counts reflect only the commands that the
        /// reload keeps.
        /// </summary>
        void InitProgress()
        {
            ScenarioLength = 0;
            ScenarioCnt = 0;
        }

        /// <summary>
        /// JSON text is parsed only when no list exists yet and the asset name does not contain
        /// ".tsv"; a ".tsv" asset with no list therefore falls through to LoadTsvCommands.
        /// </summary>
        public void Load(System.Action<ScenarioCommand> onCompletedPreload)
        {
            if (TextData != null && ScenarioCommandList == null && !TextData.name.Contains(".tsv"))
            {
                // Parsing the asset once here makes later Load and Reload calls see a non-null
                // list and stay on the JSON route.
                ScenarioCommandList = ScenarioJsonFileHelper.CreateCommandListFromText(TextData.text);
            }

            if (ScenarioCommandList != null)
            {
                // ScEmptyを入れて
                // シナリオ終了判定を消す
                var emptyCommand = new ScEmpty();
                // The check relies on how a freshly created ScEmpty compares for equality with
                // commands already in the list.
                if (!ScenarioCommandList.Contains(emptyCommand))
                {
                    // Appended last, the ScEmpty becomes the final command, and LoadJsonCommands
                    // gives it a null nextCommand.
                    ScenarioCommandList.Add(emptyCommand);
                }

                // Line numbers follow list order from 0, so the appended ScEmpty receives Count -
                // 1.
                var index = 0;
                foreach (var command in ScenarioCommandList)
                {
                    // InitializeConstructor runs on the instance returned by Instance(this) before
                    // the Line number is set.
                    command.Instance(this).InitializeConstructor();
                    command.Line = index++;
                }

                // The return keeps a JSON load from also running the TSV parser.
                LoadJsonCommands(onCompletedPreload);
                return;
            }

            LoadTsvCommands(onCompletedPreload);
        }


        /// <summary>
        /// val is a fraction from 0 to 1; the null-conditional chain skips the view update when the
        /// model or its scene model is missing.
        /// </summary>
        private void ProgressAimation(float val)
        {
            if (this?.ScenarioMainModel?.SceneModel != null)
            {
                this.ScenarioMainModel.SceneModel.View.SetLoadingProgress(val);
            }
        }

        /// <summary>
        /// The JSON branch only looks up a label in the existing list, while the TSV branch
        /// re-parses the text and rebuilds the command chain from the label onward.
        /// </summary>
        public void Reload(ScenarioCommand mine, string labelName, Action<ScenarioCommand> onCompletedPreload)
        {
            if (ScenarioCommandList != null)
            {
                ReloadJsonCommands(mine, labelName, onCompletedPreload);
                return;
            }

            ReloadTsvCommands(labelName, onCompletedPreload);
        }

        /// <summary>
        /// Matches by Guid and passes the first match to the callback; with no match the callback
        /// receives null, and a null callback makes the method return with no effect.
        /// </summary>
        public void SearchForTargetCommand(ScenarioCommand taregt, System.Action<ScenarioCommand> onSearchCommand)
        {
            // Requires ScenarioCommandList to be set, since Where is applied to it directly.
            foreach (var command in ScenarioCommandList.Where(command => taregt.Guid == command.Guid))
            {
                if (onSearchCommand == null)
                {
                    return;
                }
                onSearchCommand(command);
                return;
            }

            if (onSearchCommand != null)
            {
                onSearchCommand(null);
            }
        }

        /// <summary>
        /// Jsonから入手したデータを読み込みを開始するよ
        /// </summary>
        public void LoadJsonCommands(Action<ScenarioCommand> onCompletedPreload)
        {
            // Counts ScFocus commands seen so far and serves as the ScSetMedalTable key for the
            // current block.
            var medalIndex = 0;

            // 各コマンドから次のコマンドを特定してポインタを設定
            for (var i = 0; i < ScenarioCommandList.Count; i++)
            {
                // The index wraps to 0 only for the last element, and that 0 is turned into a null
                // nextCommand. Example: with 3 commands, i = 2 gives next = 0, so the last command
                // ends the chain.
                var next = (i + 1) % ScenarioCommandList.Count;
                ScenarioCommand command = ScenarioCommandList[i];
                command.nextCommand = next == 0 ? null : ScenarioCommandList[next];

                var checkKey = medalIndex;
                // The first command seen for a key creates that key's list and is then checked
                // like any other command, so an ScFocus or ScTutorialSetMedal on a fresh key is
                // still counted or stored.
                if (!ScSetMedalTable.ContainsKey(checkKey))
                {
                    ScSetMedalTable.Add(checkKey, new List<ISetMedal>());
                }

                // GetType equality matches only these exact types, so subclasses of ScFocus or
                // ScTutorialSetMedal are neither counted nor stored.
                if (command.GetType() == typeof(ScFocus))
                {
                    medalIndex++;
                }
                else if (command.GetType() == typeof(ScTutorialSetMedal))
                {
                    ScSetMedalTable[checkKey].Add(command as ISetMedal);
                }
            }

            // ReturnUnit emits a single value, so the async handler runs once; its exceptions are
            // caught inside the handler because Subscribe does not observe the returned task.
            _preloadStream = Observable.ReturnUnit().Subscribe(async _ =>
            {
                try
                {
                    await OnPreload(onCompletedPreload);
                    _preloadStream?.Dispose();
                    _preloadStream = null;
                }
                catch (Exception ex)
                {
                    // 先行ローダの破棄
                    _preloadStream?.Dispose();
                    _preloadStream = null;

                    // The stream is disposed before the exception is handed on, so a failed
                    // preload leaves no subscription behind.
                    ExceptionHandler.Instance.Handle(ex);
                }
            });
        }

        /// <summary>
        /// コマンドロード＆プリロード処理
        /// </summary>
        private async Task OnPreload(System.Action<ScenarioCommand> onCompletedPreload)
        {
            //---- 全体のプリロードが完了済みか
            IsCompletedPreload = false;

            //---- Disposeリストの作成
            DisposeList = ScenarioCommandList.Where(c => c is IDisposable)
                .Select(c => c as IDisposable)
                .ToList();

            // Only the first IFullVoice command is kept; later ones are ignored.
            FullVoice = ScenarioCommandList.Where(c => c is IFullVoice)
                .Select(c => c as IFullVoice)
                .FirstOrDefault();

            // This query is lazy, and PreloadData enumerates it twice: once for Count and once for
            // the loop.
            var preloaders = ScenarioCommandList.Where(c => c is IPreloadable)
                .Select(c => c as IPreloadable);

            // Progress goes to 0 before and to 1 after the preloads so the loading view starts and
            // ends at fixed values even when no command is preloaded.
            ProgressAimation(0);

            // prepare()でのarg指定はできない
            await PreloadData(preloaders);

            ProgressAimation(1);

            //---- 全体のプリロードが完了
            IsCompletedPreload = true;

            // 最初のコマンドを指定
            var firstCommand = ScenarioCommandList.FirstOrDefault();
            // Grouping runs only when some command is an ScFocusBattleMedal; without one the queue
            // is left as it is and the first command is returned as is.
            if (ScenarioCommandList.Where(cmd => cmd is ScFocusBattleMedal).FirstOrDefault() != null)
            {
                // When the scenario opens with a medal command, a fresh ScFocusBattleMedals
                // wrapper is handed out in place of the first command so that the run is played as
                // one group.
                if (firstCommand is IFocusBattleMedal)
                {
                    var medalsCommand = new ScFocusBattleMedals();
                    medalsCommand.Instance(this).InitializeConstructor();
                    // The wrapper starts past the first medal command, and that command is
                    // added to the group. The recursion then overwrites this nextCommand with the
                    // first non-medal command.
                    medalsCommand.nextCommand = firstCommand.nextCommand;
                    // リストをループして各ブロック毎に纏める
                    AddFocusBattleMedalTable(medalsCommand, firstCommand);
                    onCompletedPreload?.Invoke(ScenarioCommandList.Count > 0 ? medalsCommand : null);
                }
                else
                {
                    // With a null wrapper the recursion walks the chain from the first command,
                    // inserts a wrapper in front of every medal run it meets, and fills the queue.
                    AddFocusBattleMedalTable(null, firstCommand);
                    onCompletedPreload?.Invoke(ScenarioCommandList.Count > 0 ? ScenarioCommandList[0] : null);
                }
            }
            else
            {
                onCompletedPreload?.Invoke(ScenarioCommandList.Count > 0 ? ScenarioCommandList[0] : null);
            }
        }

        public void LoadSubJsonScenario(System.Action<List<ScenarioCommand>> onCompletedPreload, List<ScenarioCommand> loadSubCommands)
        {
            loadSubCommands.Add(new ScEpisodeLast());

            var index = ScenarioCommandList.Count;
            ScenarioCommandList.AddRange(loadSubCommands);
            foreach (var command in loadSubCommands)
            {
                command.Instance(this).InitializeConstructor();
                command.Line = index++;
            }

            LoadSubJsonCommands(onCompletedPreload, loadSubCommands);
        }

        private void LoadSubJsonCommands(System.Action<List<ScenarioCommand>> onCompletedPreload, List<ScenarioCommand> loadSubCommands)
        {
            // Sub blocks take keys after the ones already in the table. Example: keys 0 to 2
            // present means the first sub block uses key 3.
            var medalIndex = ScSetMedalTable.Count;

            // 各コマンドから次のコマンドを特定してポインタを設定
            for (var i = 0; i < loadSubCommands.Count; i++)
            {
                // The added ScEpisodeLast is last, so it gets a null nextCommand; the sub chain is
                // not linked to the main chain here.
                var next = (i + 1) % loadSubCommands.Count;
                ScenarioCommand command = loadSubCommands[i];
                command.nextCommand = next == 0 ? null : loadSubCommands[next];

                var checkKey = medalIndex;
                if (!ScSetMedalTable.ContainsKey(checkKey))
                {
                    ScSetMedalTable.Add(checkKey, new List<ISetMedal>());
                }

                if (command.GetType() == typeof(ScFocus))
                {
                    medalIndex++;
                }
                else if (command.GetType() == typeof(ScTutorialSetMedal))
                {
                    ScSetMedalTable[checkKey].Add(command as ISetMedal);
                }
            }

            // The async lambda is invoked without being awaited; failures are only logged, and
            // onCompletedPreload is not called then.
            new Func<Task>(async () =>
            {
                try
                {
                    IsCompletedPreload = false;

                    // Appending keeps the main scenario's disposables while the sub commands are
                    // added.
                    DisposeList.AddRange(loadSubCommands.Where(c => c is IDisposable)
                        .Select(c => c as IDisposable)
                        .ToList());

                    var episodeLastCommands = loadSubCommands.Where(c => c is IEpisodeLastCommand)
                        .Select(c => c as IEpisodeLastCommand)
                        .ToList();
                    if (episodeLastCommands.Count > 0)
                    {
                        EpisodeLastCommandList.AddRange(episodeLastCommands);
                    }

                    // Tested against the accumulated list, so a sub load with no episode-last
                    // command still installs the action when earlier loads added some.
                    if (EpisodeLastCommandList.Count > 0)
                    {
                        // Prunes dead entries, then makes the current command jump to the first
                        // remaining entry's command by setting its nextCommand and its state to
                        // Next; with no entries left the hook is removed. Entries are not removed
                        // after a jump, so a second skip targets the same entry while its command
                        // is still set.
                        System.Action OnSkipEpisode = () =>
                        {
                            // Walks backward so RemoveAt does not shift the entries that are still
                            // to be checked.
                            for (var i = EpisodeLastCommandList.Count - 1; i >= 0; i--)
                            {
                                if (EpisodeLastCommandList[i] != null && EpisodeLastCommandList[i].GetCommand() != null)
                                {
                                    continue;
                                }

                                EpisodeLastCommandList.RemoveAt(i);
                            }

                            if (EpisodeLastCommandList.Count > 0)
                            {
                                // First() is the earliest remaining entry, that is, the oldest sub
                                // load still holding a command.
                                ScenarioMainModel.Command.nextCommand = EpisodeLastCommandList.First().GetCommand();
                                ScenarioMainModel.Command.state = ScenarioCommand.State.Next;
                            }
                            else
                            {
                                ScenarioMainModel.OnSkipEpisode = null;
                            }
                        };
                        ScenarioMainModel.OnSkipEpisode = OnSkipEpisode;
                    }
                    else
                    {
                        ScenarioMainModel.OnSkipEpisode = null;
                    }

                    // Only the sub commands are preloaded; commands already loaded are not touched
                    // again.
                    var preloaders = loadSubCommands
                        .Where(c => c is IPreloadable)
                        .Select(c => c as IPreloadable);

                    ProgressAimation(0);

                    // prepare()でのarg指定はできない
                    await PreloadData(preloaders);

                    ProgressAimation(1);

                    //---- 全体のプリロードが完了
                    IsCompletedPreload = true;

                    // Receives the caller's list, now ending with the added ScEpisodeLast.
                    onCompletedPreload?.Invoke(loadSubCommands);
                }
                catch (Exception e)
                {
                    LogUtility.PrintError($"LoadSubJsonCommandsエラー: {e.ToString()}");
                }
            }).Invoke();
        }

        /// <summary>
        /// Does not re-parse or preload; it returns the first ScLabel named labelName at or after
        /// mine's position, or null when none matches.
        /// </summary>
        public void ReloadJsonCommands(ScenarioCommand mine, string labelName, Action<ScenarioCommand> onCompletedPreload)
        {
            InitProgress();

            // When mine is not in the list the index is null and the search starts at the first
            // command.
            var index = AlgoUtil.FirstIndex(ScenarioCommandList, mine);
            var startIndex = index ?? 0;
            // The search includes mine itself if it is an ScLabel, and the exact GetType test
            // skips subclasses of ScLabel.
            var labels = ScenarioCommandList.Skip(startIndex).Where(c => c.GetType() == typeof(ScLabel)).Select(c => c as ScLabel);

            ScenarioCommand command = null;

            foreach (var label in labels.Where(label => labelName == label.LabelName))
            {
                command = label;
                break;
            }

            // Called with null when no label matches.
            onCompletedPreload?.Invoke(command);
        }

        /// <summary>
        /// ScTalkを作る
        /// </summary>
        public ScTalk MakeTalk(ILine line)
        {
            // Columns 4 to 6 are joined with newlines. Example: "A", "", "C" gives "A\n\nC",
            // keeping the empty middle line, "A", "B", "" gives "A\nB", and "A", "", "" stays "A".
            var text1 = line.GetString(4, "");
            var text2 = line.GetString(5, "");
            var text3 = line.GetString(6, "");
            if (text2.Length > 0 || text3.Length > 0)
            {
                text1 += "\n" + text2;
            }

            if (text3.Length > 0)
            {
                text1 += "\n" + text3;
            }

            // Column 2 is passed last and column 3 before the joined text, so the arguments do not
            // follow column order; column 1 defaults to -1.
            return new ScTalk(
                line.GetString(0, ""),
                line.GetInt(1, -1),
                line.GetString(3, ""),
                text1,
                line.GetString(2, "")).Instance(this);
        }

        /// <summary>
        /// ScEmSpeedを作る
        /// </summary>
        public ScEmSpeed MakeEmSpeed(ILine line)
        {
            // Column 0 holds the operation code, so this and most other factories read their
            // arguments from column 1 on.
            return new ScEmSpeed(
                line.GetInt(1, 0),
                line.GetFloat(2, 1.0f)).Instance(this);
        }

        /// <summary>
        /// ScEmFaceを作る
        /// </summary>
        public ScEmFace MakeEmFace(ILine line)
        {
            return new ScEmFace(
                line.GetInt(1, 0),
                line.GetString(2, "")).Instance(this);
        }

        /// <summary>
        /// ScEmAnimationを作る
        /// </summary>
        public ScEmAnimation MakeEmAnimation(ILine line)
        {
            // Mixes lookups: column 1 by position, the slot by the name "slot", and wait and skip
            // as flags that are true when the row has those keys.
            return new ScEmAnimation(
                line.GetInt(1, 0),
                line.GetInt("slot", 0),
                line.GetString(3, ""),
                line.Has("wait"),
                line.Has("skip")).Instance(this);
        }

        /// <summary>
        /// ScMessageWindowを作る
        /// </summary>
        public ScMessageWindow MakeMessageWindow(ILine line)
        {
            // Defaults give a "bottom" window with both offsets at 0.
            return new ScMessageWindow(
                line.GetString(1, ""),
                line.GetString(2, "bottom"),
                line.GetFloat(3, 0f),
                line.GetFloat(4, 0f)).Instance(this);
        }

        /// <summary>
        /// ScBGMを作る
        /// </summary>
        public ScBGM MakeBGM(ILine line, bool isR18 = false)
        {
            // isR18 is passed to Instance instead of to the constructor, so the same command type
            // serves both age routes.
            return new ScBGM(
                line.GetString(1, ""),
                line.GetBool(2, true)).Instance(this, isR18);
        }

        /// <summary>
        /// ScSoundEffectを作る
        /// </summary>
        public ScSoundEffect MakeSoundEffect(ILine line, bool isR18 = false)
        {
            // Only column 1 is read; the second constructor argument is always false.
            return new ScSoundEffect(
                line.GetString(1, ""),
                false).Instance(this, isR18);
        }

        /// <summary>
        /// ScFadeを作る
        /// </summary>
        public ScFade MakeFade(ILine line)
        {
            // Passes column 0, the operation code, so one factory serves both "fadeIn" and
            // "fadeOut" rows and ScFade receives which one it is.
            return new ScFade(
                line.GetString(0, ""),
                line.GetString(1, "black"),
                line.GetFloat(2, 1000.0f)).Instance(this);
        }

        /// <summary>
        /// ScEmStandを作る
        /// </summary>
        public ScEmStand MakeEmStand(ILine line)
        {
            // Eleven columns with defaults; a short row takes every missing value from its
            // default, for example a scale of 100 when column 7 is absent.
            return new ScEmStand(
                line.GetInt(1, 1),
                line.GetString(2, ""),
                line.GetString(3, "平常"),
                line.GetString(4, "center"),
                line.GetFloat(5, 0f),
                line.GetFloat(6, 0f),
                line.GetFloat(7, 100f),
                line.GetString(8, "off"),
                line.GetString(9, "front"),
                line.GetString(10, "off"),
                line.GetString(11, "hide")
            ).Instance(this);
        }

        /// <summary>
        /// ScEmCharacterMoveを作る
        /// </summary>
        public ScEmCharacterMove MakeEmCharacterMove(ILine line)
        {
            // Column 0 is passed so the command receives its operation code; x and y are read by
            // name rather than by position.
            return new ScEmCharacterMove(
                    line.GetString(0, ""),
                    line.GetInt(1, 0),
                    line.GetFloat(2, 1000f),
                    line.GetFloat("x", 0f),
                    line.GetFloat("y", 0f)
            ).Instance(this);
        }

        /// <summary>
        /// ScEmCharacterMoveを作る
        /// </summary>
        public ScEmCharacterMove MakeEmCharacterLeave(ILine line)
        {
            // Same as MakeEmCharacterMove except that the default duration is 1500 instead of
            // 1000.
            return new ScEmCharacterMove(
                    line.GetString(0, ""),
                    line.GetInt(1, 0),
                    line.GetFloat(2, 1500f),
                    line.GetFloat("x", 0f),
                    line.GetFloat("y", 0f)
            ).Instance(this);
        }

        /// <summary>
        /// ScBGを作る
        /// </summary>
        public ScBG MakeBG(ILine line, bool isR18 = false)
        {
            // Default duration is 500, with column 3 false and column 4 "none" when missing.
            return new ScBG(
                line.GetString(1, ""),
                line.GetFloat(2, 500f),
                line.GetBool(3, false),
                line.GetString(4, "none")).Instance(this, isR18);
        }

        /// <summary>
        /// ScStandClearを作る
        /// </summary>
        public ScStandClear MakeStandClear(ILine line)
        {
            // A missing column 1 gives -1.
            return new ScStandClear(
                line.GetInt(1, -1)).Instance(this);
        }

        /// <summary>
        /// ScEmClearを作る
        /// </summary>
        public ScEmClear MakeEmClear(ILine line)
        {
            return new ScEmClear(
                line.GetInt(1, -1)).Instance(this);
        }

        /// <summary>
        /// ScFilterを作る
        /// </summary>
        public ScFilter MakeFilter(ILine line)
        {
            return new ScFilter(
                line.GetString(1, "sepia"),
                line.GetString(2, "on")).Instance(this);
        }

        /// <summary>
        /// ScBGFadeを作る
        /// </summary>
        public ScBGFade MakeBGFade(ILine line)
        {
            return new ScBGFade(
                line.GetString(1, "black"),
                line.GetFloat(2, 500.0f)).Instance(this);
        }

        /// <summary>
        /// ScGotoLabelを作る
        /// </summary>
        public ScGotoLabel MakeGotoLabel(ILine line)
        {
            return new ScGotoLabel(
                line.GetString(1, "")).Instance(this);
        }

        /// <summary>
        /// ScLabelを作る
        /// </summary>
        public ScLabel MakeLabel(ILine line)
        {
            return new ScLabel(
                line.GetString(1, "")).Instance(this);
        }

        /// <summary>
        /// ScEmReverseを作る
        /// </summary>
        public ScEmReverse MakeEmReverse(ILine line)
        {
            return new ScEmReverse(
                line.GetInt(1, 1),
                line.GetString(2, "on")).Instance(this);
        }

        /// <summary>
        /// ScEmYesNoAnimationを作る
        /// </summary>
        public ScEmYesNoAnimation MakeEmYesNoAnimation(ILine line)
        {
            // Column 0 lets the command tell "yes" rows from "no" rows, since both reach this
            // factory.
            return new ScEmYesNoAnimation(
                line.GetString(0, ""),
                line.GetInt(1, 0),
                line.GetFloat(2, 600f),
                line.GetFloat(3, 20f)).Instance(this);
        }

        /// <summary>
        /// ScEmPushAnimationを作る
        /// </summary>
        public ScEmPushAnimation MakeEmPushAnimation(ILine line)
        {
            return new ScEmPushAnimation(
                line.GetInt(1, 0)).Instance(this);
        }

        /// <summary>
        /// ScWaitを作る
        /// </summary>
        public ScWait MakeWait(ILine line)
        {
            // A missing column 1 gives 1000.
            return new ScWait(
                line.GetFloat(1, 1000f)).Instance(this);
        }

        /// <summary>
        /// ScChoicesを作る
        /// </summary>
        public ScChoices MakeChoice(ILine line)
        {
            return new ScChoices(
                line.GetString(1, ""),
                line.GetString(2, ""),
                line.GetString(3, ""),
                line.GetString(4, "")).Instance(this);
        }

        /// <summary>
        /// ScStartを作る
        /// </summary>
        public ScStart MakeStart(ILine line)
        {
            // Defaults give a "black" start with duration 1000 and age "all".
            return new ScStart(
                line.GetString(1, "black"),
                line.GetString(2, ""),
                line.GetString(3, ""),
                line.GetFloat(4, 1000f),
                line.GetString(5, "all")).Instance(this);
        }

        /// <summary>
        /// ScLinkを作る
        /// </summary>
        public ScLink MakeLink(ILine line)
        {
            return new ScLink(
                line.GetString(1, ""),
                line.GetString(2, ""),
                line.GetString(3, "")).Instance(this);
        }

        /// <summary>
        /// ScSkipを作る
        /// </summary>
        public ScSkip MakeSkip(ILine line)
        {
            return new ScSkip(
                line.GetString(1, "on")).Instance(this);
        }

        /// <summary>
        /// ScAgeModeを作る
        /// </summary>
        public ScAgeMode MakeAgeMode(ILine line, bool isR18)
        {
            // Passes the whole line along with column 0, so the command can read its own remaining
            // cells.
            return new ScAgeMode(line.GetString(0, ""), line).Instance(this, isR18);
        }

        /// <summary>
        /// ScScenarioLoadを作る
        /// </summary>
        public ScScenarioLoad MakeScenarioLoad(ILine line)
        {
            return new ScScenarioLoad(
                line.GetString(1, "")).Instance(this);
        }

        /// <summary>
        /// ScSummaryを作る
        /// </summary>
        public ScSummary MakeSummary(ILine line)
        {
            // The fourth argument is a fixed text, not read from the row.
            return new ScSummary(
                line.GetString(1, ""),
                line.GetString(2, ""),
                line.GetString(3, ""),
                "あらすじ").Instance(this);
        }

        /// <summary>
        /// ScEmLayerを作る
        /// </summary>
        public ScEmLayer MakeEmLayer(ILine line)
        {
            return new ScEmLayer(
                line.GetInt(1, 0),
                line.GetString(2, "front")).Instance(this);
        }

        public ScChangeScene MakeChangeScene(ILine line)
        {
            return new ScChangeScene(
                line.GetString(1, "")).Instance(this);
        }

        /// <summary>
        /// ScSetAgeを作る
        /// </summary>
        public ScSetAge MakeSetAge(ILine line)
        {
            return new ScSetAge(
                line.GetString(1, "all")).Instance(this);
        }

        /// <summary>
        /// ScStandを作る
        /// </summary>
        public ScStand MakeStand(ILine line, bool isR18 = false)
        {
            return new ScStand(
                line.GetInt(1, 0),
                line.GetString(2, ""),
                line.GetString(3, ""),
                line.GetFloat(4, 0f),
                line.GetFloat(5, 0f),
                line.GetString(6, "off"),
                line.GetString(7, "front")).Instance(this, isR18);
        }

        /// <summary>
        /// ScBGTransparentを作る
        /// </summary>
        public ScBGTransparent MakeBGTransparent(ILine line)
        {
            return new ScBGTransparent(
                line.GetString(1, "white"),
                line.GetFloat(2, 100f),
                line.GetString(3, "off")).Instance(this);
        }

        /// <summary>
        /// ScBGSwitchByFadeを作る
        /// </summary>
        public ScBGSwitchByFade MakeBGSwitchByFade(ILine line, bool isR18 = false)
        {
            // Column 1 has a fixed file name as its default.
            return new ScBGSwitchByFade(
                line.GetString(1, "bg_00210001.png"),
                line.GetFloat(2, 1000f)).Instance(this);
        }

        /// <summary>
        /// ScBgZoomを作る
        /// </summary>
        public ScBgZoom MakeBgZoom(ILine line, bool isR18 = false)
        {
            // Default scale is 1 while the other three values default to 0.
            return new ScBgZoom(
                    line.GetFloat(1, 0f),
                    line.GetFloat(2, 0f),
                    line.GetFloat(3, 1f),
                    line.GetFloat(4, 0f)).Instance(this, isR18);
        }

        /// <summary>
        /// ScFourFaceWindowを作る
        /// </summary>
        public ScFourFaceWindow MakeFourFaceWindow(ILine line, bool isR18 = false)
        {
            return new ScFourFaceWindow(
                    line.GetString(1, "leftUp"),
                    line.GetString(2, ""),
                    line.GetString(3, "white"),
                    line.GetString(4, ""),
                    line.GetString(5, "white")).Instance(this, isR18);
        }

        /// <summary>
        /// Cleared at the start of each load's preload work and set after it; overlapping loads
        /// share this one flag.
        /// </summary>
        public bool IsCompletedPreload { get; private set; }

        /// <summary>
        /// isEnemy is true only for "setEnemyMedal" rows, as set in MakeCommand.
        /// </summary>
        public ScTutorialSetMedal MakeSetMedal(ILine line, bool isEnemy = false)
        {
            return new ScTutorialSetMedal(
                line.GetInt(1, 0),
                line.GetString(2, ""),
                line.GetInt(3, 0),
                isEnemy).Instance(this);
        }

        public ScSystem MakeSystem(ILine line)
        {
            return new ScSystem(
                line.GetString(1, ""),
                line.GetString(2, ""),
                line.GetString(3, "")).Instance(this);
        }

        public ScStory MakeStory(ILine line)
        {
            return new ScStory(
                line.GetString(1, ""),
                line.GetString(2, ""),
                line.GetString(3, "")).Instance(this);
        }

        public ScClick MakeClick(ILine line)
        {
            return new ScClick(
                line.GetString(1, ""),
                line.GetString(2, ""),
                line.GetString(3, "")).Instance(this);
        }

        public ScFocus MakeFocus(ILine line)
        {
            return new ScFocus(
                line.GetString(1, ""),
                line.GetString(2, ""),
                line.GetString(3, "")).Instance(this);
        }

        public ScFace MakeFace(ILine line)
        {
            return new ScFace(
                line.GetInt(1, 0),
                line.GetString(2, ""),
                line.GetString(3, "off"),
                line.GetString(4, "hide")).Instance(this);
        }

        public ScCharacterClear MakeChClear(ILine line)
        {
            return new ScCharacterClear(
                line.GetInt(1, 0),
                line.GetBool(2, false)).Instance(this);
        }

        public ScCharacterMove MakeCharacterMove(ILine line)
        {
            return new ScCharacterMove(
                line.GetInt(1, 0),
                line.GetFloat(2, 0f),
                line.GetFloat(3, 0f),
                line.GetFloat(4, 0)).Instance(this);
        }

        public ScCharacterLeave MakeCharacterLeave(ILine line)
        {
            return new ScCharacterLeave(
                line.GetInt(1, 0),
                line.GetFloat(2, 0),
                line.GetFloat(3, 0),
                line.GetFloat(4, 0)).Instance(this);
        }

        /// <summary>
        /// プリロードしたデータをキャッシュとして保存する
        /// </summary>
        public void SaveResourceData(string resourceName, bool isEmote, object data)
        {
            // Returns early when the name is already cached, so a second save neither replaces the
            // data nor raises the count.
            if (IsLoadedCacheData(resourceName, isEmote))
            {
                return;
            }

            // isEmote picks which field is filled: an AssetBundle for emotes, a Sprite otherwise.
            // The "as" casts store null when data is of the other type.
            if (isEmote == true)
            {
                var emote = data as AssetBundle;
                // Entries saved here are marked IsLock, which PreloadCacheData does not set.
                var counter = new PreloadCacheCounter()
                {
                    IsLock = true,
                    ResourceName = resourceName,
                };
                counter.SetDataAndAddCount(new PreloadCacheData
                {
                    IsEmote = isEmote,
                    EmoteData = emote
                });
                PreloaderCacheDataList.Add(counter);
            }
            else
            {
                var image = data as Sprite;
                var counter = new PreloadCacheCounter()
                {
                    IsLock = true,
                    ResourceName = resourceName,
                };
                counter.SetDataAndAddCount(new PreloadCacheData
                {
                    IsEmote = isEmote,
                    SpriteData = image
                });
                PreloaderCacheDataList.Add(counter);
            }
        }

        /// <summary>
        /// プリロードしたデータをキャッシュとして保存する
        /// </summary>
        public async Task PreloadCacheData(string resourceName, bool isEmote, Func<Task<object>> preload)
        {
            // The counter joins the list before the load is awaited, so a request for the same
            // name during that await finds it and only adds a count while its data is still null.
            if (IsLoadedCacheData(resourceName, isEmote) == false)
            {
                var counter = new PreloadCacheCounter();
                var cacheData = new PreloadCacheData { IsEmote = isEmote };
                PreloaderCacheDataList.Add(counter);

                counter.ResourceName = resourceName;
                // The count is raised once for this first request, before the data exists.
                counter.SetDataAndAddCount(cacheData);

                if (isEmote == true)
                {
                    // The awaited result is cast with "as", so a result of another type leaves the
                    // field null.
                    var emote = await preload() as AssetBundle;
                    cacheData.EmoteData = emote;
                }
                else
                {
                    var image = await preload() as Sprite;
                    cacheData.SpriteData = image;
                }
            }
            else
            {
                // A repeated request raises the count of the existing entry and does not load
                // again.
                PreloaderCacheDataList.FirstOrDefault(d => d.IsMatch(resourceName, isEmote))?.AddCount();
            }
        }

        /// <summary>
        /// キャッシュデータを取得する
        /// </summary>
        public PreloadCacheCounter GetCacheData(string resourceName, bool isEmote = false)
        {
            // Returns the first counter whose IsMatch accepts the name and flag, or null when
            // nothing is cached.
            return PreloaderCacheDataList?.FirstOrDefault(d => d.IsMatch(resourceName, isEmote));
        }

        /// <summary>
        /// キャッシュデータが存在するか
        /// </summary>
        public bool IsLoadedCacheData(string resourceName, bool isEmote)
        {
            return GetCacheData(resourceName, isEmote) != null;
        }

        /// <summary>
        /// プリロードしているリストの破棄
        /// </summary>
        public void DisposePreloadList()
        {
            // Disposes every counter before clearing the list, so Resources.UnloadUnusedAssets
            // below can reclaim what they released.
            foreach (var counter in PreloaderCacheDataList)
            {
                if (counter != null)
                {
                    counter.Dispose();
                }
            }

            PreloaderCacheDataList.Clear();

            // 立ち絵のタイプキャッシュをクリア
            Gemini.Resource.UnitEmoteType2Manager.Instance.ClearCache();

            // The returned operation is not awaited, so unloading may still be in progress when
            // GC.Collect runs.
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }

        /// <summary>
        /// プリロード処理
        /// </summary>
        private async Task PreloadData(IEnumerable<IPreloadable> preloaders)
        {
            // Only ScTalk, ScBG, ScStand and ScEmStand are preloaded; other IPreloadable commands
            // are skipped on this route. Example: 4 such commands report progress 0.25, 0.5, 0.75
            // and 1. With none, the loop never runs, so max = 0 is never divided by.
            var max = preloaders.Count(c => c is ScTalk || c is ScBG || c is ScStand || c is ScEmStand) * 1.0f;
            var loadedCount = 0.0f;
            foreach (var cmd in preloaders.Where(c => c is ScTalk || c is ScBG || c is ScStand || c is ScEmStand))
            {
                try
                {
                    // A failing Preload is swallowed so the remaining commands still load and
                    // progress still reaches the end.
                    await cmd.Preload();
                }
                catch { }

                try
                {
                    // Progress is raised before the report, and errors from the view are swallowed
                    // as well.
                    ProgressAimation(++loadedCount / max);
                }
                catch { }
            }
        }

        /// <summary>
        /// シナリオコマンド作成
        /// </summary>
        public virtual ScenarioCommand MakeCommand(ILine line, bool isR18 = false)
        {
            // Comment rows give null, which the TSV routes filter out.
            if (line.IsComment)
            {
                return null;
            }

            var operationCode = line.GetString(0, "");
            // Dispatch compares column 0 case-sensitively; each case returns, so there is no
            // fall-through except "all" into "r18".
            switch (operationCode)
            {
                case "emspeed":
                    return MakeEmSpeed(line);
                // "emface" and "face" both build through MakeFace, and "emclear" and "clear" both
                // through MakeChClear.
                case "emface":
                    return MakeFace(line);
                case "emanim":
                    return MakeEmAnimation(line);
                case "showWindow":
                    return MakeMessageWindow(line);
                case "bgm":
                    return MakeBGM(line, isR18);
                case "se":
                    return MakeSoundEffect(line, isR18);
                case "fadeIn":
                    return MakeFade(line);
                case "fadeOut":
                    return MakeFade(line);
                case "emstand":
                    return MakeEmStand(line);
                case "leave":
                    return MakeCharacterLeave(line);
                case "move":
                    return MakeCharacterMove(line);
                case "image":
                    return MakeBG(line, isR18);
                case "clear":
                    return MakeChClear(line);
                case "emclear":
                    return MakeChClear(line);
                case "filter":
                    return MakeFilter(line);
                case "fade":
                    return MakeBGFade(line);
                case "goto":
                    return MakeGotoLabel(line);
                case "label":
                    return MakeLabel(line);
                case "reverse":
                    return MakeEmReverse(line);
                case "yes":
                    return MakeEmYesNoAnimation(line);
                case "no":
                    return MakeEmYesNoAnimation(line);
                case "push":
                    return MakeEmPushAnimation(line);
                case "wait":
                    return MakeWait(line);
                case "choices":  // 選択肢
                    return MakeChoice(line);
                case "start":    // 開始画面
                    return MakeStart(line);
                case "link":     // URLリンク
                    return MakeLink(line);
                case "skip":
                    return MakeSkip(line);
                case "all":
                case "r18":
                    // Rebuilds the row without its first cell as tab-joined text and parses it
                    // again. Example: "r18", "bgm", "x.ogg" becomes "bgm\tx.ogg\t", which then
                    // builds a BGM command with isR18 true. A nested "all" row passes false even
                    // if the outer call had true.
                    var tsv = new TsvData();
                    var valueCount = line.Count - 1;
                    var values = line.Values.Skip(1).Take(valueCount);
                    var data = "";
                    foreach (var value in values)
                    {
                        data += value + "\t";
                    }

                    tsv.Load(data);
                    return MakeCommand(tsv.GetLine(0), line.GetString(0, "") == "r18");
                case "scenarioLoad":
                    return MakeScenarioLoad(line);
                case "scenarioSkip":
                    return MakeSummary(line);
                case "layer":
                    return MakeEmLayer(line);
                case "changeScene":
                    return MakeChangeScene(line);
                case "setAge":
                    return MakeSetAge(line);
                case "stand":
                    return MakeStand(line, isR18);
                case "transparent":
                    return MakeBGTransparent(line);
                case "moveMap":
                    return MakeBGSwitchByFade(line);
                case "zoom":
                    return MakeBgZoom(line);
                case "fourFaceWindow":
                    return MakeFourFaceWindow(line);
                case "setMedal":
                    return MakeSetMedal(line);
                case "setEnemyMedal":
                    return MakeSetMedal(line, true);
                case "system":
                    return MakeSystem(line);
                case "story":
                    return MakeStory(line);
                case "click":
                    return MakeClick(line);
                case "focus":
                    return MakeFocus(line);
                case "face":
                    return MakeFace(line);
            }

            // データ
            if (operationCode == ""
                || operationCode.Length == 13                   // 主にSS(吹出し演出)
                || operationCode.Contains("Extra"))             // 主にEX(吹出し演出)
            {
                return MakeTalk(line);
            }

            return null;
        }

        /// <summary>
        /// Tsvから入手したデータを読み込みを開始するよ
        /// </summary>
        public void LoadTsvCommands(Action<ScenarioCommand> onCompletedPreload)
        {
            // The TSV text is read from TextData, or from EncodingUtf8Str when TextData is null.
            var tsv = new TsvData(TextData?.text ?? EncodingUtf8Str);
            var cmds = tsv.Lines
                .Select(l =>
                {
                    // Counted before MakeCommand runs, so a row counted here may still give null
                    // and be dropped.
                    if (l.GetString(0, "") == "")
                    {
                        ScenarioLength += 1; // ScenarioProgress.OnStepDoubleTouch() と ReloadJsonCommands() を参照
                    }

                    return MakeCommand(l);
                })
                .Where(c => c != null)
                .ToList();

            var medalIndex = 0;
            // 各コマンドから次のコマンドを特定してポインタを設定
            for (var i = 0; i < cmds.Count; i++)
            {
                var next = (i + 1) % cmds.Count;
                ScenarioCommand command = cmds[i];
                // Line is the position among the kept commands, not the TSV row number.
                command.Line = i;
                // The last command gets null here, which the terminator below replaces.
                command.nextCommand = next == 0 ? null : cmds[next];

                var checkKey = medalIndex;
                if (!ScSetMedalTable.ContainsKey(checkKey))
                {
                    ScSetMedalTable.Add(checkKey, new List<ISetMedal>());
                }

                if (command.GetType() == typeof(ScFocus))
                {
                    medalIndex++;
                }
                else if (command.GetType() == typeof(ScTutorialSetMedal))
                {
                    ScSetMedalTable[checkKey].Add(command as ISetMedal);
                }
            }

            // シナリオの最後のサイン
            ScenarioCommand lastCommand = cmds.LastOrDefault();
            if (lastCommand != null)
            {
                // The terminating ScEmpty sits outside cmds, so it is not preloaded, disposed or
                // given a Line, and no ScEmpty is added when cmds is empty.
                lastCommand.nextCommand = new ScEmpty();
            }

            // Not awaited by the caller; unlike PreloadData, every IPreloadable command is
            // preloaded here and no progress is reported.
            new Func<Task>(async () =>
            {
                //---- 全体のプリロードが完了済みか
                IsCompletedPreload = false;

                //---- Disposeリストの作成
                DisposeList = cmds.Where(c => c is IDisposable)
                    .Select(c => c as IDisposable)
                    .ToList();

                var preloaders = cmds.Where(c => c is IPreloadable)
                    .Select(c => c as IPreloadable);

                foreach (var cmd in preloaders)
                {
                    // A failing Preload is logged and the loop goes on, so completion is still
                    // signalled.
                    try
                    {
                        await cmd.Preload();
                    }
                    catch (Exception e)
                    {
                        LogUtility.PrintError($"LoadTsvCommandsエラー: {e.ToString()}");
                    }
                }

                //---- 全体のプリロードが完了
                IsCompletedPreload = true;

                // Passes null when the text produced no commands.
                onCompletedPreload?.Invoke(cmds.Count > 0 ? cmds[0] : null);
            }).Invoke();
        }

        /// <summary>
        /// Tsvから入手したデータを再読み込みを開始するよ
        /// </summary>
        public void ReloadTsvCommands(string labelName, Action<ScenarioCommand> onCompletedPreload)
        {
            // Unlike the JSON reload, this re-parses the whole text and rebuilds and preloads the
            // chain from the label onward.
            InitProgress();

            var tsv = new TsvData(TextData?.text ?? EncodingUtf8Str);

            // Captured by both lambdas; ToList runs the Select in row order, so the flag switches
            // on at the first matching row and every row before it is dropped.
            var isMatched = false;
            var cmds = tsv.Lines
                .Select(l =>
                {
                    var cells = l.Values.ToArray();
                    for (var i = 0; i < cells.Length; i++)
                    {
                        // Once a row has both "label" and labelName in the next cell, isMatched
                        // stays true. Every row from that one onward is kept, including the label
                        // row itself. The label name in the next cell must match exactly.
                        if (cells[i].IndexOf("label") >= 0 && i + 1 < cells.Length && cells[i + 1] == labelName)
                        {
                            isMatched = true;
                        }
                    }

                    if (!isMatched)
                    {
                        return null;
                    }

                    if (l.GetString(0, "") == "")
                    {
                        ScenarioLength += 1; // ScenarioProgress.OnStepDoubleTouch() と ReloadJsonCommands() を参照
                    }

                    return MakeCommand(l);
                })
                .Where(c => c != null)
                .ToList();

            // labelタグがない場合gotoタグに飛ばす
            if (cmds.Count <= 0)
            {
                cmds = tsv.Lines
                    .Select(l =>
                    {
                        var cells = l.Values.ToArray();
                        for (var i = 0; i < cells.Length; i++)
                        {
                            if (cells[i].IndexOf("goto") >= 0 && i + 1 < cells.Length && cells[i + 1] == labelName)
                            {
                                isMatched = true;
                                return null;
                            }
                        }

                        if (!isMatched)
                        {
                            return null;
                        }

                        if (l.GetString(0, "") == "")
                        {
                            ScenarioLength += 1; // ScenarioProgress.OnStepDoubleTouch() と ReloadJsonCommands() を参照
                        }

                        return MakeCommand(l);
                    })
                    .Where(c => c != null)
                    .ToList();
            }

            // The table is rebuilt from the kept commands only, so keys restart at 0 for the
            // reloaded part.
            ScSetMedalTable.Clear();
            ScSetMedalTable = new Dictionary<int, List<ISetMedal>>();

            var medalIndex = 0;
            // 各コマンドから次のコマンドを特定してポインタを設定
            for (var i = 0; i < cmds.Count; i++)
            {
                var next = (i + 1) % cmds.Count;
                ScenarioCommand command = cmds[i];
                // Unlike LoadTsvCommands, this loop leaves Line unchanged.
                command.nextCommand = next == 0 ? null : cmds[next];

                var checkKey = medalIndex;
                if (!ScSetMedalTable.ContainsKey(checkKey))
                {
                    ScSetMedalTable.Add(checkKey, new List<ISetMedal>());
                }

                if (command.GetType() == typeof(ScFocus))
                {
                    medalIndex++;
                }
                else if (command.GetType() == typeof(ScTutorialSetMedal))
                {
                    ScSetMedalTable[checkKey].Add(command as ISetMedal);
                }
            }

            // シナリオの最後のサイン
            ScenarioCommand lastCommand = cmds.LastOrDefault();
            if (lastCommand != null)
            {
                lastCommand.nextCommand = new ScEmpty();
            }

            // Same fire-and-forget preload as LoadTsvCommands, run over the reloaded commands
            // only.
            new Func<Task>(async () =>
            {
                //---- 全体のプリロードが完了済みか
                IsCompletedPreload = false;

                //---- Disposeリストの作成
                DisposeList = cmds.Where(c => c is IDisposable)
                    .Select(c => c as IDisposable)
                    .ToList();

                var preloaders = cmds.Where(c => c is IPreloadable)
                    .Select(c => c as IPreloadable);

                foreach (var cmd in preloaders)
                {
                    try
                    {
                        await cmd.Preload();
                    }
                    catch (Exception e)
                    {
                        LogUtility.PrintError($"ReloadTsvCommandsエラー: {e.ToString()}");
                    }
                }

                //---- 全体のプリロードが完了
                IsCompletedPreload = true;

                onCompletedPreload?.Invoke(cmds.Count > 0 ? cmds[0] : null);
            }).Invoke();
        }

        #region チュートリアル用関数

        /// <summary>
        /// Only empties the medal queue; ScSetMedalTable and the subscriptions made on the battle
        /// model stay.
        /// </summary>
        public void ClearTutorialData()
        {
            _focusBattleMedalQueue.Clear();
        }

        /// <summary>
        /// バトルモデルを探す
        /// </summary>
        private void FindBattleModel(System.Action<BattleModel> callBack)
        {
            // The callback runs at once when a BattleModel is found; with none, nothing happens
            // and the callback is dropped.
            var battleModel = this.ScenarioMainModel.SceneModel.FindModel<BattleModel>();
            if (battleModel == null)
            {
                return;
            }

            if (callBack != null)
            {
                callBack.Invoke(battleModel);
            }
        }

        /// <summary>
        /// カップのバトルメダルを押せるようにする
        /// </summary>
        public void SendScenarioClickBattleMedals(ScenarioClickBattleMedals message)
        {
            var msg = message;
            FindBattleModel(battleModel =>
            {
                // First() takes only the first Compute state and completes, and AddTo ends the
                // subscription with the battle model if Compute never comes.
                battleModel.OnState
                    .Where(s => s == BattleLogicState.Compute)
                    .First()
                    .Subscribe(_ =>
                    {
                        // The state is switched before the message is told, so OnState sees the
                        // Action state.
                        this.ScenarioMainModel.BattleState = BattleModelLogicState.Action;
                        msg?.OnState();
                    })
                    .AddTo(battleModel);
            });
        }

        /// <summary>
        /// カップの左にボードを表示して指定したメダルが動かないようにする
        /// </summary>
        public void SendScenarioFocusMedalBoard()
        {
            FindBattleModel(battleModel =>
            {
                // The board is shown inside the message window panel's FocusImageRoot.
                battleModel.Tutorial.SendScenarioFocusMedalBoard(new ScenarioFocusMedalBoard(this.ScenarioMainModel.ScenarioMainMessageWindowPanel.FocusImageRoot));
            });
        }

        /// <summary>
        /// カップの左のボードを隠して指定した以外のメダルが動けるようにする
        /// </summary>
        public void SendScenarioRestoreMedalBoard()
        {
            FindBattleModel(battleModel => { battleModel.Tutorial.SendScenarioRestoreMedalBoard(); });
        }

        /// <summary>
        /// リストに登録してあるメダルナンバーをバトルモデルのチュートリアルに1つずつ送る
        /// </summary>
        public void SendScenarioFocusBattleMedal()
        {
            // One queued run per call; with an empty queue, nothing is sent.
            if (_focusBattleMedalQueue.Count > 0)
            {
                FindBattleModel(battleModel =>
                {
                    // Dequeued inside the callback, so the run stays queued when no battle model
                    // is found.
                    var medals = _focusBattleMedalQueue.Dequeue();
                    // The same squad numbers are sent for removal before and after each medal of
                    // the run is sent.
                    battleModel.Tutorial.SendRemoveSquadNumberList(medals.Select(item => item.SquadNumber));

                    foreach (var medal in medals)
                    {
                        battleModel.Tutorial.SendMessageScenarioFocusBattleMedal(new ScenarioFocusBattleMedal(this.ScenarioMainModel, medal.SquadNumber));
                    }

                    battleModel.Tutorial.SendRemoveSquadNumberList(medals.Select(item => item.SquadNumber));
                });
            }
        }

        /// <summary>
        /// ブロックが移動するよう設定したメダルのアニメーションを再生する
        /// </summary>
        public void PlayScenarioFocusBattleAnimation()
        {
            FindBattleModel(battleModel => { battleModel.Tutorial.PlayScenarioFocusBattleMedalAnimation(); });
        }

        /// <summary>
        /// メダルのアニメーションを止める
        /// </summary>
        public void StopScenarioFocusBattleAnimation()
        {
            FindBattleModel(battleModel => { battleModel.Tutorial.StopScenarioFocusBattleMedalAnimation(); });
        }

        /// <summary>
        /// 次のターンを進めるのを待つ
        /// </summary>
        public void SetWaitingNextTurnForBattle(System.Action callBack)
        {
            var act = callBack;
            FindBattleModel(battleModel =>
            {
                // First() limits the callback to the first state found in _stateNextFilter; act is
                // also set to null after the call so it can't run twice.
                battleModel.OnState.Where(s => _stateNextFilter.Contains(s)).First().Subscribe(_ =>
                {
                    act?.Invoke();
                    act = null;
                }).AddTo(battleModel);
            });
        }

        /// <summary>
        /// ブロック単位でバトルメダルコマンドをまとめる
        /// </summary>
        private void AddFocusBattleMedalTable(ScFocusBattleMedals medalsCommand, ScenarioCommand command, List<IFocusBattleMedal> list = null)
        {
            // Walks the chain through nextCommand, one recursive call per command, and stops at
            // null or an ScEmpty. Example: T1, M1, M2, T2, ScEmpty becomes T1 → wrapper → T2, and
            // the queue gets [M1, M2].
            if (command == null || command is ScEmpty)
            {
                return;
            }

            var medalCommand = command as IFocusBattleMedal;

            // コマンドがバトルメダルだったらリストに格納して次のコマンドを読み込む
            if (medalCommand != null)
            {
                // Built at the first medal of a run and passed down, so consecutive medals share
                // one list.
                if (list == null)
                {
                    list = new List<IFocusBattleMedal>();
                }

                list.Add(medalCommand);
                AddFocusBattleMedalTable(medalsCommand, command.nextCommand, list);
                return;
            }

            if (medalsCommand != null)
            {
                // Points the wrapper past the run to the first non-medal command, so medals in the
                // run are reached only through the queue.
                medalsCommand.nextCommand = command;
            }

            if (list != null)
            {
                // The run is queued once it ends, that is, when a non-medal command follows it.
                _focusBattleMedalQueue.Enqueue(list);
            }

            var nextCmd = command.nextCommand;
            if (nextCmd is IFocusBattleMedal)
            {
                var nextMedalsCommand = new ScFocusBattleMedals();
                nextMedalsCommand.Instance(this).InitializeConstructor();
                // A new wrapper is spliced between this command and the next run; the run's first
                // medal is then added to that wrapper's list.
                command.nextCommand = nextMedalsCommand;
                AddFocusBattleMedalTable(nextMedalsCommand, nextCmd);
            }
            else
            {
                // No run follows, so the walk goes on with no wrapper and no list.
                AddFocusBattleMedalTable(null, command.nextCommand);
            }
        }

        #endregion
    }
}

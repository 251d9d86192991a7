/*
 * Scenario command that applies per-scene settings from sceneType, command and value: retire
 * permission and result visibility on the battle map, retire permission, damage numbers and a
 * medal wait in battle, and message speed or UI visibility in scenario scenes. InvokeSceneModel
 * picks the handler, and each handler stores an act delegate that OnExecute calls every frame, so
 * how the command advances depends on whichever act was last set. Dispose runs and then clears
 * whatever actions SetDispose has gathered.
 */
using Gemini.ScenarioEditor;
using System;
using UniRx;
using UnityEngine;

namespace Gemini.Scenario
{
    /// <summary>
    /// 各画面のシステム設定を行うコマンド
    /// </summary>
    [ScenarioCommand(Category = "Other", DisplayName = "System Setting", SimpleDescription = "各画面のシステム設定")]
    public class ScSystem : ScSystemBase, IDisposable
    {
        /// <summary>シーンに実行する処理</summary>
        private Action act = null;

        /// <summary>終了時に必ず呼ばれる処理</summary>
        private Action onDispose = null;

        public ScSystem() { }
        public ScSystem(string sceneType, string command, string value) : base(sceneType, command, value) { }

        /// <summary>
        /// シナリオの実行中に呼ばれる処理
        /// </summary>
        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            // act is the per-frame step set by a handler; while it is null OnExecute does nothing.
            if (act != null)
            {
                act();
            }
        }

        /// <summary>
        /// 現在のsceneModelに従って処理を実行
        /// </summary>
        protected override void InvokeSceneModel()
        {
            // Outside a tutorial any sceneType without "scenario" in it advances without applying
            // anything; inside a tutorial every sceneType reaches the switch, where only three
            // exact values are handled.
            if (TutorialInfo.Instance.IsTutorialActive() == false
                && sceneType.Contains("scenario") == false)
            {
                ToNextState();
                return;
            }

            switch (sceneType)
            {
                case "battleMap":
                    InvokeBattleMap();
                    return;

                case "battle":
                    InvokeBattle();
                    return;

                case "scenario":
                    InvokeScenario();
                    return;
            }
        }

        /// <summary>
        /// 現在のModel毎にコマンドを実行
        /// </summary>
        private void InvokeBattleMap()
        {
            var battleModel = FindModel<BattleMapModel>();
            // On the battle map act advances on every OnExecute call without clearing itself.
            act = () =>
            {
                ToNextState();
            };
            // Outside a tutorial the command advances here, yet the settings below are still
            // applied.
            if (IsTutorialActive() == false) ToNextState();
            if (battleModel == null)
            {
                return;
            }

            switch (command)
            {
                case "retire":
                    // Only the exact string "on" grants permission; any other value, "off" or
                    // empty included, revokes it.
                    battleModel.IsPermissionRetire = value == "on" ? true : false;
                    return;

                case "result":
                    battleModel.IsVisibleResult = value == "on" ? true : false;
                    return;
            }
        }
        private void InvokeBattle()
        {
            var battleModel = FindModel<BattleModel>();
            // Unlike the battle map handler, this act clears itself after advancing once.
            act = () =>
            {
                ToNextState();
                act = null;
            };

            if (IsTutorialActive() == false) ToNextState();
            if (battleModel == null)
            {
                return;
            }

            switch (command)
            {
                case "retire":
                    battleModel.Tutorial.IsPermissionRetire = value == "on" ? true : false;
                    return;

                case "showDamage":
                    // Here the keyword is "visible", not "on".
                    battleModel.Tutorial.IsVisibleDmgNum = value == "visible" ? true : false;
                    return;

                case "nextMedal":
                    // For nextMedal act is dropped unless value is "wait"; with "wait" OnExecute
                    // advances only on the first frame the battle is in the Command state, then
                    // clears act.
                    act = null;
                    if (value == "wait")
                    {
                        act = () =>
                        {
                            if (battleModel.State == BattleLogicState.Command)
                            {
                                ToNextState();
                                act = null;
                            }
                        };
                    }
                    return;
            }
        }

        private void InvokeScenario()
        {
            // Default step for scenario commands not matched below: advance on the next OnExecute.
            act = () =>
            {
                ToNextState();
            };
            switch (command)
            {
                case "messageSpeed":
                    var floatParsed = 0f;
                    // The value is a percentage: "40" gives 0.4, an unparsable value gives 1, and
                    // the result is clamped to 0 to 1; the window wait time is the complement, 0.6
                    // in that example.
                    if (float.TryParse(value, out floatParsed) == false) floatParsed = 1f;
                    else floatParsed /= 100f;
                    floatParsed = Mathf.Clamp(floatParsed, 0f, 1f);
                    var floatInverted = 1f - floatParsed;

                    model.MessageSpeed = floatParsed;
                    model.ScenarioMainMessageWindowPanel.SetWaitTime(floatInverted);
                    return;

                case "ui":
                    // Tabs and newlines are stripped before the comparison, so "visible" followed
                    // by a newline still counts as visible.
                    var parseBool = (value.Replace("\t", "").Replace("\n", "") == "visible");
                    Action showScenarioUI = null;
                    // The canvases are looked up now but enabled only inside the delayed callback,
                    // after the message window has been reset.
                    if (parseBool)
                    {
                        var tutorialCanvasObject = GameObject.Find("PageDialogViewLayer");
                        var tutorialCanvasObjectCanvas = tutorialCanvasObject.GetComponent<Canvas>();
                        showScenarioUI = () =>
                        {
                            tutorialCanvasObjectCanvas.enabled = true;

                            var tutorialCanvasObjectGroup = tutorialCanvasObjectCanvas.GetComponent<CanvasGroup>();
                            if (tutorialCanvasObjectGroup != null)
                            {
                                tutorialCanvasObjectGroup.alpha = 1;
                            }

                            foreach (var canvasObject in model.ScenarioDialogCanvases)
                            {
                                if (canvasObject == null) continue;

                                canvasObject.enabled = true;
                            }
                        };
                    }
                    else
                    {
                        // Hiding the UI puts the battle command layer on its Medal state when a
                        // battle model exists, and blanks the message text.
                        var battleModel = FindModel<BattleModel>();
                        if (battleModel != null) battleModel.Tutorial.SetBattleCommandLayer(BattleCommandLayer.State.Medal);

                        model.ScenarioMainMessageWindowPanel.SetScenarioText(null, "", "");
                    }
                    // The message window can advance only while the UI is hidden.
                    model.ScenarioMainMessageWindowPanel.CanProceedMessage = !parseBool;
                    var onDelayCall = default(IDisposable);
                    // Panel changes wait two frames; act becomes a no-op below so OnExecute does
                    // not advance meanwhile, and this callback advances instead.
                    onDelayCall =
                        Observable.Return(Unit.Default)
                        .DelayFrame(2)
                        .Subscribe(_ =>
                        {
                            model.ScenarioMainButtonPanel.ShowAllButtons(parseBool);
                            model.ScenarioMainLogPanel.gameObject.SetActive(false);
                            model.ScenarioMainMessageWindowPanel.ShowMessageWindow(parseBool);
                            // In battle the scenario skip and log buttons stay hidden even when
                            // the UI is shown.
                            if (model.SceneModel.Loader.CurrentScene == SceneFlag.Battle)
                            {
                                model.ScenarioMainButtonPanel.ShowScenarioSkipButton(false);
                                model.ScenarioMainButtonPanel.ShowLogButton(false);
                            }
                            // シナリオ終了時にメッセージテキストを初期化。終了時にフェーダーが掛かるため一周回ってシナリオの再初期化が必要
                            model.ScenarioMainMessageWindowPanel.EndScenario();
                            model.ScenarioMainMessageWindowPanel.InvokeSystem();
                            // The subscription disposes itself after its single run.
                            onDelayCall?.Dispose();
                            onDelayCall = null;
                            showScenarioUI?.Invoke();
                            showScenarioUI = null;
                            ToNextState();
                        });
                    act = () => { };
                    return;
            }
        }

        /// <summary>終了時に必ず呼ばれる処理</summary>
        private void SetDispose(Action act)
        {
            // The first action is stored directly and later ones are chained; Dispose invokes them
            // all in order and clears them, so a second Dispose does nothing.
            if (onDispose == null)
            {
                onDispose = act;
                return;
            }
            onDispose += act;
        }

        /// <summary>終了時に必ず呼ばれる処理</summary>
        public void Dispose()
        {
            onDispose?.Invoke();
            onDispose = null;
        }
    }
}

/*
 * Shows up to four choice buttons and jumps the scenario to the target of the chosen one. Each
 * entry has the form "label:target". OnStart builds the buttons, a guarded selection action and a
 * per-frame auto-select check. While skip or auto play is on, OnExecute feeds an accumulated timer
 * into that check. The selection closes the buttons, reloads commands from the target and advances
 * the state. Dispose and the selection both tear down the pulsing highlight stream on the top
 * button.
 */
using Gemini.Resource.Sound;
using Gemini.ScenarioEditor;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "ProgressControl",
        DisplayName = "Choice Setting",
        SimpleDescription = "選択肢の設定")]
    public class ScChoices : ScenarioCommand, IDisposable
    {
        [SerializeField, Tooltip("選択肢1(移動先も指定)")]
        string choice1;
        [SerializeField, Tooltip("選択肢2(移動先も指定)")]
        string choice2;
        [SerializeField, Tooltip("選択肢3(移動先も指定)")]
        string choice3;
        [SerializeField, Tooltip("選択肢4(移動先も指定)")]
        string choice4;

        /// <summary>
        /// Filled from choice1 to choice4 by the four-argument constructor or by
        /// InitializeConstructor. OnStart enumerates it, so one of them must run first or the
        /// foreach throws.
        /// </summary>
        string[] choices;

        /// <summary>
        /// Tears down the pulse stream. It is set in OnStart and run by Dispose.
        /// </summary>
        Action onDispose = null;
        Action skipButtonAct;
        Action autoButtonAct;
        /// <summary>
        /// Seconds of scenario time spent in skip or auto play since OnStart. It grows only while
        /// one of those modes is on.
        /// </summary>
        float choiceTimer = 0;
        /// <summary>
        /// Built in OnStart and cleared in OnFinish, so automatic selection can happen only between
        /// those two calls.
        /// </summary>
        Action<float> invokeClicked = null;

        public ScChoices() { }

        public ScChoices(string inChoice1, string inChoice2, string inChoice3, string inChoice4)
        {
            choices = new string[4];
            choices[0] = choice1 = inChoice1;
            choices[1] = choice2 = inChoice2;
            choices[2] = choice3 = inChoice3;
            choices[3] = choice4 = inChoice4;
        }

        /// <summary>
        /// Copies the serialized fields into choices in order. Empty entries are kept here and are
        /// skipped only when the buttons are built.
        /// </summary>
        public override void InitializeConstructor()
        {
            choices = new string[4];
            choices[0] = choice1;
            choices[1] = choice2;
            choices[2] = choice3;
            choices[3] = choice4;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            //初期化
            choiceTimer = 0;
            //シナリオ終了の処理をはじいておく
            model.ScenarioMainMessageWindowPanel.EndScenario();

            // The pulse subscription is shared through this captured variable by the pulse
            // starter, the selection action and onDispose.
            IDisposable topFocusStream = null;
            Action disposeClickStream = () =>
             {
                 topFocusStream?.Dispose();
                 topFocusStream = null;
             };
            onDispose = () =>
            {
                disposeClickStream?.Invoke();
                disposeClickStream = null;
            };

            string[] firstChoice = null;
            // Latch so that only the first selection, whether clicked or automatic, is acted on.
            // Later calls return at once.
            bool isFirst = false;

            var invokeChoice = new Action<string[], int>((arg, choiceIndex) =>
            {
                if (isFirst)
                {
                    return;
                }
                isFirst = true;

                // Stops the pulse before the buttons go away. Nulling the captured action turns a
                // later Dispose into a no-op.
                disposeClickStream?.Invoke();
                disposeClickStream = null;

                SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Button);

                // The jump is deferred until the buttons have been removed. choiceIndex tells the panel
                // which button was chosen.
                model.ScenarioMainChoicesPanel.RemoveAllChoiceButton(choiceIndex, () =>
                {
                    //移動先を指定してロード
                    commandLoader.Reload(this, arg[1], command =>
                    {
                        nextCommand = command;

                        // Logs the chosen label (arg[0]), and only when the log button panel is
                        // active.
                        if (model.ScenarioMainButtonPanel.GetButtonPanel(ScenarioMainButtonPanel.ButtonPanelType.Log).gameObject.activeSelf)
                        {
                            model.ScenarioMainLogPanel.AddLogIcon("", arg[0], true);
                        }
                        // Advances the state once the command at the jump target has been stored
                        // as nextCommand.
                        ToNextState();
                    });
                });
                // In skip mode, the panel's OnCompleted is called right after the button removal
                // is requested.
                if (model.IsSkip)
                {
                    model.ScenarioMainChoicesPanel.OnCompleted();
                }
            });

            //選択肢表示
            int count = 0;
            foreach (var s in choices)
            {
                if (string.IsNullOrEmpty(s))
                {
                    continue;
                }
                // Part [0] is the button text and part [1] is the jump target passed to Reload.
                var choiceValues = s.Split(':');
                // firstChoice is the first non-empty entry. That entry is button 0 and the one
                // that skip and auto play pick.
                if (firstChoice == null)
                {
                    firstChoice = choiceValues;
                }
                // Only non-empty entries are counted, so index matches the button position. For
                // example, with choice1 "A:x", choice2 empty and choice3 "B:y", A gets 0 and B
                // gets 1.
                var index = count;
                ++count;

                model.ScenarioMainChoicesPanel.AddChoiceButton(choiceValues[0],
                    str =>
                    {
                        // A manual click turns auto play off before selecting.
                        commandLoader.ScenarioMainModel.IsAutoPlay = false;
                        invokeChoice?.Invoke(choiceValues, index);
                    });
            }

            //フォーカス
            var choiceList = model.ScenarioMainChoicesPanel.ScenarioChoicePanelList;
            // Only the first button in the panel list gets the pulse.
            var topFocusButton = choiceList[0].Button;
            Action topFocusAction = () =>
            {
                float gray = 0.9f;
                var colorTo = new Color(gray, gray, gray, 1);
                var colorFrom = Color.white;
                var scaleFrom = Vector3.one;
                var scaleTo = Vector3.one * 1.01f;
                float timer = 0;

                // Keeps a second EveryUpdate subscription from being created.
                if (topFocusStream != null)
                {
                    return;
                }

                topFocusStream = Observable.EveryUpdate().Subscribe(_ =>
                {
                    // pulse runs from 0 to 1 along a sine. Each frame, timer grows by 1.2 times
                    // the scenario delta and wraps at 1, so one cycle lasts about 0.83 s of
                    // scenario time. Over each cycle the color swings between white and 0.9 gray
                    // and the scale between 1 and 1.01.
                    float pulse = (Mathf.Sin(timer * Mathf.PI * 2) * 0.5f) + 0.5f;

                    var color = Color.Lerp(colorFrom, colorTo, pulse);
                    var col = topFocusButton.colors;
                    col.normalColor = color;
                    topFocusButton.colors = col;
                    topFocusButton.targetGraphic.color = color;

                    topFocusButton.transform.localScale = Vector3.Lerp(scaleFrom, scaleTo, pulse);

                    timer += TimeNode.Scenario.Delta * 1.2f;
                    timer %= 1;
                });
            };

            invokeClicked = (timer) =>
            {
                // The pulse starts the first time skip or auto play is seen, and the starter is
                // dropped after that.
                if (model.IsSkip || model.IsAutoPlay)
                {
                    topFocusAction?.Invoke();
                    topFocusAction = null;
                }

                // Auto play picks the first choice once choiceTimer reaches 1.0 and skip once it
                // reaches 0.2. A manual click before then wins because of the isFirst latch.
                if ((model.IsAutoPlay && timer >= 1.0f) || (model.IsSkip && timer >= 0.2f))
                {
                    invokeChoice?.Invoke(firstChoice, 0);
                }
            };

            // Moves to Running so that OnExecute polls on each Update.
            ToNextState();
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            // When the panel list holds no buttons, the command advances on its own.
            if (model.ScenarioMainChoicesPanel.ScenarioChoicePanelList.Count <= 0)
            {
                ToNextState();
                return;
            }

            if (model.IsSkip || model.IsAutoPlay)
            {
                // Uses the scenario time node's delta, not the delta argument.
                choiceTimer += TimeNode.Scenario.Delta;
            }

            invokeClicked?.Invoke(choiceTimer);
        }

        public override void OnFinish(ScenarioMainModel model)
        {
            // Clearing it stops any automatic selection once the command has finished.
            invokeClicked = null;
            base.OnFinish(model);
        }

        /// <summary>
        /// Runs onDispose once. A second call does nothing because the field is then null.
        /// </summary>
        public void Dispose()
        {
            onDispose?.Invoke();
            onDispose = null;
        }
    }
}

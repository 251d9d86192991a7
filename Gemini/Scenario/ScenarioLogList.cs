/*
 * Keeps the scrollable backlog of scenario lines. AddIcon builds one ScenarioLogIconPanel per
 * line, strips ruby markup, enlarges choice entries, caches the panel and adds it under a running
 * LogNo key. ClearAllLog empties the list, destroys the cached panels and restarts the numbering.
 * OnEnable waits one frame, then hides the background and the scroll shadow and resets the
 * scrollbar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    public class ScenarioLogList : ListBase
    {


        [SerializeField]
        private ScenarioLogIconPanel scenarioLogIconPanelPrefab;
        private static readonly string logNumFormat = "LogNo.{0}";
        private int logCounter
        {
            get;
            set;
        }

        protected override BodyType UseBodyType { get { return BodyType.VericalLayoutGroup; } }

        public override string DefaultEmptyText { get { return string.Empty; } }

        protected override Vector2 ListSpacing { get { return new Vector2(10, 0); } }

        private void OnEnable()
        {
            // The delayed work is disposed with this component or with Disposables, so each enable
            // queues its own one-frame callback.
            Observable.Return(Unit.Default).DelayFrame(1).Subscribe(_ => {
                this.BackgroundImage.color = Color.clear;
                this.ScrollShadowImage.color = Color.clear;

                // 最新のログが表示されるようにスクロールを末尾へ移動する。
                this._listBody.Scrollbar.ScrollBar.value = 0;
            }).AddTo(this).AddTo(Disposables);
        }

        List<IconBase> scenarioLogIconListCache = new List<IconBase>();
        /// <summary>
        /// Matches bracketed markup of the form 【text:text】. The match is non-greedy, so two
        /// annotations on one line are matched separately.
        /// </summary>
        Regex rubyFormat = new Regex(@"【.*?\:.*?】");
        StringBuilder scenarioBuilder = new StringBuilder();
        public void AddIcon(string characterName, string scenario, bool isChoice, Action onPlayVoice = null)
        {
            ScenarioLogIconPanel panel = Instantiate(scenarioLogIconPanelPrefab);

            scenarioBuilder.Clear();
            scenarioBuilder.Append(scenario);
            // ルビのログ表記
            foreach (Match match in rubyFormat.Matches(scenarioBuilder.ToString()))
            {
                var ruby = ScenarioUtil.GetSplitStrings(match.Value);
                var startIndex = scenarioBuilder.ToString().IndexOf("【");
                var strLog = scenarioBuilder.ToString();
                scenarioBuilder.Clear();
                scenarioBuilder.Append(strLog.Substring(0, startIndex) + ruby[0] + strLog.Substring(startIndex + match.Value.Length));
            }

            panel.SetScenarioLog(characterName, scenarioBuilder.ToString(), isChoice, onPlayVoice);
            panel.SetLogBind();

            // 選択肢の場合
            if (isChoice)
            {
                // Choice entries get a fixed preferred height of 100 in the vertical layout.
                panel.GetComponent<LayoutElement>().preferredHeight = 100;
            }
            scenarioLogIconListCache.Add(panel);

            // Keys follow logCounter, giving "LogNo.0", "LogNo.1" and so on, and stay unique until
            // ClearAllLog resets the counter.
            _listBody.Add(string.Format(logNumFormat, logCounter), panel);
            logCounter++;
        }

        public override void OnUndeploy()
        {
            scenarioLogIconListCache = null;
        }

        /// <summary>
        /// LogListの全消去
        /// </summary>
        public void ClearAllLog()
        {
            // The list body is emptied first, then each cached panel is destroyed, skipping any
            // whose object is already gone.
            Clear();
            foreach (var icon in scenarioLogIconListCache)
            {
                if (icon?.gameObject != null)
                {
                    Destroy(icon.gameObject);
                }
            }
            scenarioLogIconListCache.Clear();
            logCounter = 0;
        }
    }
}

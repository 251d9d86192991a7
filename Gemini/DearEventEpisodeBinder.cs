/*
 * Fills the episode screen for the unit chosen in DearEventPresentModel. Each OnEpisode event
 * clears the old episode panels, sets the unit's name and stand image, loads its scenarios from
 * ScenarioService and instantiates one EpisodePanel per scenario. A request counter shared across
 * these async handlers ensures that only the most recent unit's list is built. The present button
 * hands the selected unit to the present flow, and tutorial requests can fetch a built panel by
 * its position in the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
    /// <summary>
    /// 親愛度イベント・エピソード閲覧画面のビンダー
    /// </summary>
    /// <seealso cref="Gemini.DefaultBinder" />
    public class DearEventEpisodeBinder : DefaultBinder
    {
        /// <summary>
        /// エピソードパネルリスト
        /// </summary>
        List<EpisodePanel> unitEpisodePanel = new List<EpisodePanel>();

        /// <summary>
        /// エピソードパネル
        /// </summary>
        [SerializeField]
        private DearEventEpisodePanel episodePanel;

        /// <summary>
        /// 選択したエピソードパネル
        /// </summary>
        EpisodePanel _selectedPanel;

        /// <summary>
        /// 最新のエピソード表示要求の番号
        /// </summary>
        int episodeRequestId;

        /// <summary>
        /// ビンディング処理。
        /// OnStart から呼ばれる。
        /// </summary>
        /// <param name="model">SceneContext.Model</param>
        public override void Bind(SceneModel model)
        {
            var presentModel = model.FindModel<DearEventPresentModel>();
            var pageModel = model.FindModel<Office.OfficePageModel>();
            var size = this.episodePanel.EpisodePanel.GetComponent<RectTransform>().sizeDelta;

            presentModel.OnEpisode.Subscribe(async unit =>
            {
                try
                {
                    // Each event takes a new number. After the awaits below, a mismatch means a
                    // newer unit was chosen in the meantime, and this older result is dropped, so
                    // its episodes are not added.
                    var requestId = ++this.episodeRequestId;
                    this.episodePanel.CharacterName.text = unit.UnitName;
                    presentModel.SelectedUnit = unit;
                    // Both the tracked list and the existing panel objects are cleared before
                    // loading, so the indexes the tutorial uses start again at 0.
                    this.unitEpisodePanel.Clear();

                    foreach (var item in this.episodePanel.ScrollView.content.GetComponentsInChildren<EpisodePanel>())
                    {
                        UnityEngine.Object.Destroy(item.gameObject);
                    }

                    await this.episodePanel.SetStandImage(unit);

                    var dataList = await GeServerAgent.Model.Service.ScenarioService.Instance.GetUnitScenarios((long)unit.UnitId);

                    if (requestId != this.episodeRequestId)
                    {
                        return;
                    }

                    foreach (var data in dataList)
                    {
                        EpisodePanel icon = UnityEngine.Object.Instantiate(this.episodePanel.EpisodePanel, this.episodePanel.ScrollView.content.transform);

                        // Tracks a single selection: clicking another panel calls UnSelect on the
                        // previous one, and clicking the current panel again changes nothing.
                        icon.OnClick = () =>
                        {
                            if (this._selectedPanel != icon)
                            {
                                if (this._selectedPanel != null)
                                {
                                    this._selectedPanel.UnSelect();
                                }

                                this._selectedPanel = icon;
                            }
                        };

                        icon.Show(model, data);
                        this.unitEpisodePanel.Add(icon);
                    }

                    // Notified only after all panels for the latest request are built.
                    pageModel.Tutorial.EpisodeBinder.DeployedEpisodePanel();
                }
                catch (Exception e)
                {
                    // Errors from loading or building go to the shared handler instead of escaping
                    // the async subscription.
                    ExceptionHandler.Instance.Handle(e);
                }
            }).AddTo(this);

            this.episodePanel.PresentButton.OnClick(_ =>
            {
                // Without a selected unit the button does nothing. Otherwise it sends the episode
                // push and then the present push, and switches the view layer to the present
                // screen.
                if (presentModel.SelectedUnit != null)
                {
                    presentModel.PushEpisodeButton(presentModel.SelectedUnit);
                    presentModel.PushPresentButton(presentModel.SelectedUnit);
                    model.View.LayerFlag = ViewLayerFlagName.DearEventPresentMain;
                }
            });

            pageModel.Tutorial.EpisodeBinder.OnEpisodePanelSelectInfo
                .Subscribe(arg =>
                {
                    // ListNumber is an index into unitEpisodePanel, which holds the panels in
                    // creation order, so it must be smaller than the number of episodes built.
                    arg.SendEpisodePanel?.Invoke(this.unitEpisodePanel[arg.ListNumber]);
                }).AddTo(this).AddTo(this.Disposables);
        }
    }
}

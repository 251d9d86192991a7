/*
 * Tutorial relay for the episode list. One channel carries an episode selection, made of a list
 * number and a callback that takes an EpisodePanel. Another channel signals that the episode
 * panels were deployed, and a plain callback property passes a scenario resource id.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini.Tutorial
{
    public class DearEventEpisodePanelSelectInfo
    {
        /// <summary>
        /// Index into the episode list; its range is not checked here.
        /// </summary>
        public int ListNumber { get; set; }
        public Action<EpisodePanel> SendEpisodePanel { get; set; }
    }

    /// <summary>
    /// チュートリアルで使用する、部下紹介のEpisodeのView
    /// </summary>
    public class DearEventEpisodeBinderForTutorial
    {
        private Subject<DearEventEpisodePanelSelectInfo> _episodePanelSelectInfo = new Subject<DearEventEpisodePanelSelectInfo>();
        public IObservable<DearEventEpisodePanelSelectInfo> OnEpisodePanelSelectInfo { get { return _episodePanelSelectInfo; } }
        public void InvokeEpisodePanel(DearEventEpisodePanelSelectInfo episodePanelSelectInfo)
        {
            _episodePanelSelectInfo.OnNext(episodePanelSelectInfo);
        }

        /// <summary>
        /// Unit carries no data, so subscribers learn only that deployment happened.
        /// </summary>
        private Subject<Unit> _deployedEpisodePanel = new Subject<Unit>();
        public IObservable<Unit> OnDeployedEpisodePanel { get { return _deployedEpisodePanel; } }
        public void DeployedEpisodePanel()
        {
            _deployedEpisodePanel.OnNext(Unit.Default);
        }

        /// <summary>
        /// Unlike the subjects, this holds a single handler that each set replaces, and it is null
        /// until assigned.
        /// </summary>
        public Action<string> SendScenarioResourceId { get; set; }
    }
}

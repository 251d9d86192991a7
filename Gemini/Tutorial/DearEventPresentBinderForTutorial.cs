/*
 * Tutorial relay for the present list. Present icon selections and episode button infos pass
 * through Subjects, while the deployed state of the present icons is a ReactiveProperty that keeps
 * its value. IsDployedPresentIcon reads that value directly, and OnDeployedPresentIcon reports its
 * changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini.Tutorial
{
    public class DearEventPresentBinderEpisodeButtonInfo
    {
        public Action<Button> SendEpisodeButton { get; set; }
    }

    public class DearEventPresentIconSelectInfo
    {
        /// <summary>
        /// Position in the present list; it is not range-checked here.
        /// </summary>
        public int ListNumber { get; set; }
        public Action<ItemIcon> SendPresentIcon { get; set; }
    }

    /// <summary>
    /// チュートリアルで使用する、部下紹介の贈り物のView
    /// </summary>
    public class DearEventPresentBinderForTutorial
    {
        private Subject<DearEventPresentIconSelectInfo> _presentIcon = new Subject<DearEventPresentIconSelectInfo>();
        /// <summary>
        /// Starts as false. Unlike a Subject, it sends its current value to each new subscriber at
        /// once, and setting the same value again sends no notice.
        /// </summary>
        private ReactiveProperty<bool> _deployedPresentIcon = new ReactiveProperty<bool>();
        private Subject<DearEventPresentBinderEpisodeButtonInfo> _episodeButton = new Subject<DearEventPresentBinderEpisodeButtonInfo>();

        public IObservable<DearEventPresentIconSelectInfo> OnPresentIcon { get { return _presentIcon; } }
        public void InvokePresentIcon(DearEventPresentIconSelectInfo presentIconSelectInfo)
        {
            _presentIcon.OnNext(presentIconSelectInfo);
        }

        public IObservable<bool> OnDeployedPresentIcon { get { return _deployedPresentIcon; } }
        public bool IsDployedPresentIcon { get { return _deployedPresentIcon.Value; } }
        /// <summary>
        /// Calling this with true twice in a row notifies subscribers only once.
        /// </summary>
        public void DeployedPresentIcon(bool isDeploeyd)
        {
            _deployedPresentIcon.Value = isDeploeyd;
        }

        public IObservable<DearEventPresentBinderEpisodeButtonInfo> OnEpisodeButton { get { return _episodeButton; } }
        public void InvokeEpisodeButton(DearEventPresentBinderEpisodeButtonInfo episodeButtonInfo)
        {
            _episodeButton.OnNext(episodeButtonInfo);
        }
    }
}

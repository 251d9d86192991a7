/*
 * Event relay for the tutorial's command panel, with a present-button channel and an
 * episode-button channel. InvokeSendPresentButton and InvokeSendEpisodeButton push their info
 * objects to the current subscribers of the matching On property.
 */
using System;
using UnityEngine.UI;
using UniRx;

namespace Gemini.Tutorial
{
    public class DearEventCommandPanelPresentButtonInfo
    {
        /// <summary>
        /// Holds only a callback that takes a Button.
        /// </summary>
        public Action<Button> SendPresentButton { get; set; }
    }

    public class DearEventCommandPanelEpisodeButtonInfo
    {
        public Action<Button> SendEpisodeButton { get; set; }
    }

    /// <summary>
    /// チュートリアルで使用する、部下紹介のコマンドパネル（贈り物・エピソード）のModel
    /// </summary>
    public class DearEventCommandPanelForTutorial
    {
        /// <summary>
        /// Two subjects keep the channels apart; neither replays past events to subscribers that
        /// attach later.
        /// </summary>
        private Subject<DearEventCommandPanelPresentButtonInfo> _dearEventCommandPanelPresentButton = new Subject<DearEventCommandPanelPresentButtonInfo>();
        private Subject<DearEventCommandPanelEpisodeButtonInfo> _dearEventCommandPanelEpisodeButton = new Subject<DearEventCommandPanelEpisodeButtonInfo>();
        public IObservable<DearEventCommandPanelPresentButtonInfo> OnDearEventCommandPanelPresentButton { get { return _dearEventCommandPanelPresentButton; } }
        public IObservable<DearEventCommandPanelEpisodeButtonInfo> OnDearEventCommandPanelEpisodeButton { get { return _dearEventCommandPanelEpisodeButton; } }
        public void InvokeSendPresentButton(DearEventCommandPanelPresentButtonInfo presentButtonInfo)
        {
            _dearEventCommandPanelPresentButton.OnNext(presentButtonInfo);
        }
        public void InvokeSendEpisodeButton(DearEventCommandPanelEpisodeButtonInfo episodeButtonInfo)
        {
            _dearEventCommandPanelEpisodeButton.OnNext(episodeButtonInfo);
        }
    }
}

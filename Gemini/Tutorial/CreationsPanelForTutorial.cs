/*
 * Event hub for the tutorial's cooking list panel, with four separate channels: cooking button,
 * complete button, cooking timer and cooking completed. Each Invoke method pushes its info object
 * through its own Subject to whatever currently subscribes to the matching On property. Nothing is
 * stored, so a subscriber must be attached before the event is invoked.
 */
using System;
using UnityEngine.UI;
using UniRx;

namespace Gemini.Tutorial
{
    public class CreationsPanelCookingButtonInfo
    {
        /// <summary>
        /// Holds only a callback slot that takes a Button; the info object itself holds no button.
        /// </summary>
        public Action<Button> SendCookingStartButtonInfo { get; set; }
    }

    public class CreationsPanelCompleteButtonInfo
    {
        public Action<Button> SendCompleteButton { get; set; }
    }

    public class CreationsPanelCookingTimerInfo
    {
        /// <summary>
        /// Takes both a Text and a Slider, so a timer's label and its progress bar can be passed
        /// together.
        /// </summary>
        public Action<Text, Slider> SendCookingTimerInfo { get; set; }
    }

    /// <summary>
    /// Carries no data; the arrival of the event is the whole signal.
    /// </summary>
    public class CreationsPanelCookingCompletedInfo
    {
    }

    /// <summary>
    /// チュートリアルで使用する、料理一覧パネルのModel
    /// </summary>
    public class CreationsPanelForTutorial
    {
        /// <summary>
        /// Separate subjects keep the four event kinds apart, so subscribers of one channel never
        /// receive another channel's events.
        /// </summary>
        private Subject<CreationsPanelCookingButtonInfo> _creationsPanelCookingButtonInfo = new Subject<CreationsPanelCookingButtonInfo>();
        private Subject<CreationsPanelCompleteButtonInfo> _creationsPanelCompleteButtonInfo = new Subject<CreationsPanelCompleteButtonInfo>();
        private Subject<CreationsPanelCookingTimerInfo> _creationsPanelCookingTimerInfo = new Subject<CreationsPanelCookingTimerInfo>();
        private Subject<CreationsPanelCookingCompletedInfo> _creationsPanelCookingCompletedInfo = new Subject<CreationsPanelCookingCompletedInfo>();
        
        public IObservable<CreationsPanelCookingButtonInfo> OnCreationsPanelCookingButtonInfo { get { return _creationsPanelCookingButtonInfo; } }
        public void InvokeCreationsPanelCookingButtonInfo(CreationsPanelCookingButtonInfo cookingButtonInfo)
        {
            _creationsPanelCookingButtonInfo.OnNext(cookingButtonInfo);
        }

        public IObservable<CreationsPanelCompleteButtonInfo> OnCreationsPanelCompleteButtonInfo { get { return _creationsPanelCompleteButtonInfo; } }
        public void InvokeCreationsPanelCompleteButtonInfo(CreationsPanelCompleteButtonInfo completeButtonInfo)
        {
            _creationsPanelCompleteButtonInfo.OnNext(completeButtonInfo);
        }

        public IObservable<CreationsPanelCookingTimerInfo> OnCreationsPanelCookingTimerInfo { get { return _creationsPanelCookingTimerInfo; } }
        public void InvokeCreationsPanelCookingTimerInfo(CreationsPanelCookingTimerInfo cookingTimerInfo)
        {
            _creationsPanelCookingTimerInfo.OnNext(cookingTimerInfo);
        }

        public IObservable<CreationsPanelCookingCompletedInfo> OnCreationsPanelCookingCompletedInfo { get { return _creationsPanelCookingCompletedInfo; } }
        /// <summary>
        /// Subscribers run synchronously inside this call, so an exception they throw surfaces
        /// here.
        /// </summary>
        public void InvokeCreationsPanelCookingCompletedInfo(CreationsPanelCookingCompletedInfo cookingCompletedInfo)
        {
            _creationsPanelCookingCompletedInfo.OnNext(cookingCompletedInfo);
        }
    }
}

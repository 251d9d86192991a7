/*
 * Tutorial relay for the home footer: InvokeHomeFooterOfficeButton pushes an info object, whose
 * callback takes the office Button, to the current subscribers of OnHomeFooterOfficeButton.
 */
using System;
using UnityEngine.UI;
using UniRx;

namespace Gemini.Tutorial
{
    /// <summary>
    /// チュートリアルで使用する、オフィスボタンのModel
    /// </summary>
    public class HomeFooterOfficeButtonForTutorial
    {
        public Action<Button> SendFooterOfficeButtonToScenario { get; set; }
    }

    /// <summary>
    /// チュートリアルで使用する、フッター情報のModel
    /// </summary>
    public class HomeFooterInfoForTutorial
    {
        /// <summary>
        /// A Subject keeps no last value, so the event reaches only the subscribers present when it
        /// is invoked.
        /// </summary>
        private Subject<HomeFooterOfficeButtonForTutorial> _homeFooterOfficeButton = new Subject<HomeFooterOfficeButtonForTutorial>();

        public IObservable<HomeFooterOfficeButtonForTutorial> OnHomeFooterOfficeButton { get { return _homeFooterOfficeButton; } }
        public void InvokeHomeFooterOfficeButton(HomeFooterOfficeButtonForTutorial homeFooterOfficeButton)
        {
            _homeFooterOfficeButton.OnNext(homeFooterOfficeButton);
        }
    }
}

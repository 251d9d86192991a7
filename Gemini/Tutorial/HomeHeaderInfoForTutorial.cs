/*
 * Tutorial relay for the home header: InvokeHomeHeaderHomeButton pushes an info object, whose
 * callback takes the home Button, to the current subscribers of OnHomeHeaderHomeButton.
 */
using System;
using UnityEngine.UI;
using UniRx;

namespace Gemini.Tutorial
{
    /// <summary>
    /// チュートリアルで使用する、ホームに遷移するボタンのModel
    /// </summary>
    public class HomeHeaderHomeButtonForTutorial
    {
        public Action<Button> SendHeaderHomeButtonToScenario { get; set; }
    }

    /// <summary>
    /// チュートリアルで使用する、ヘッダー情報のModel
    /// </summary>
    public class HomeHeaderInfoForTutorial
    {
        /// <summary>
        /// Nothing is stored, so subscribers attached after an invoke miss that event.
        /// </summary>
        private Subject<HomeHeaderHomeButtonForTutorial> _homeHeaderHomeButton = new Subject<HomeHeaderHomeButtonForTutorial>();

        public IObservable<HomeHeaderHomeButtonForTutorial> OnHomeHeaderHomeButton { get { return _homeHeaderHomeButton; } }
        public void InvokeHomeHeaderHomeButton(HomeHeaderHomeButtonForTutorial homeHeaderHomeButton)
        {
            _homeHeaderHomeButton.OnNext(homeHeaderHomeButton);
        }
    }
}

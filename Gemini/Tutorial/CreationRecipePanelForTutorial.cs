/*
 * Event relay for the tutorial's recipe panel. InvokeCookingStartButtonInfo pushes an info object,
 * whose callback takes a Button, to the current subscribers of OnCookingStartButtonInfo.
 */
using System;
using UnityEngine.UI;
using UniRx;

namespace Gemini.Tutorial
{
    public class CreationRecipePanelCookingStartButtonInfo
    {
        public Action<Button> SendCookingStartButton { get; set; }
    }

    /// <summary>
    /// チュートリアルで使用する、料理レシピパネルのModel
    /// </summary>
    public class CreationRecipePanelForTutorial
    {
        /// <summary>
        /// OnNext delivers synchronously and nothing is replayed to subscribers that attach later.
        /// </summary>
        private Subject<CreationRecipePanelCookingStartButtonInfo> _cookingStartButtonInfo = new Subject<CreationRecipePanelCookingStartButtonInfo>();
        
        public IObservable<CreationRecipePanelCookingStartButtonInfo> OnCookingStartButtonInfo { get { return _cookingStartButtonInfo; } }
        public void InvokeCookingStartButtonInfo(CreationRecipePanelCookingStartButtonInfo cookingStartButtonInfo)
        {
            _cookingStartButtonInfo.OnNext(cookingStartButtonInfo);
        }
    }
}

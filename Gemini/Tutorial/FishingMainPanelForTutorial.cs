/*
 * Event hub for the tutorial's fishing screen, with three channels: fishing start, hit and cooking
 * scene button. Each Invoke method pushes its info object, which holds only a callback taking a
 * Button, through its own Subject to the current subscribers of the matching On property. Events
 * sent before a subscriber attaches are not replayed.
 */
using System;
using UnityEngine.UI;
using UniRx;

namespace Gemini.Tutorial
{
    /// <summary>
    /// チュートリアルで使用する、釣り開始ボタンのModel
    /// </summary>
    public class FishingMainFishingStartButtonInfo
    {
        public Action<Button> SendFishingStartButton { get; set; }
    }

    public class FishingMainFishingHitButtonInfo
    {
        public Action<Button> SendFishingHitButton { get; set; }
    }

    public class FishingMainCookingSceneButtonInfo
    {
        public Action<Button> SendCookingSceneButton { get; set; }
    }

    /// <summary>
    /// チュートリアルで使用する、釣りメインパネルのModel
    /// </summary>
    public class FishingMainPanelForTutorial
    {
        /// <summary>
        /// One subject per button keeps each button's events apart.
        /// </summary>
        private Subject<FishingMainFishingStartButtonInfo> _fishingStartButtonInfo = new Subject<FishingMainFishingStartButtonInfo>();
        private Subject<FishingMainFishingHitButtonInfo> _fishingHitButtonInfo = new Subject<FishingMainFishingHitButtonInfo>();
        private Subject<FishingMainCookingSceneButtonInfo> _cookingSceneButtonInfo = new Subject<FishingMainCookingSceneButtonInfo>();

        public IObservable<FishingMainFishingStartButtonInfo> OnFishingStartButtonInfo { get { return _fishingStartButtonInfo; } }
        public void InvokeFishingStartButtonInfo(FishingMainFishingStartButtonInfo fishingStartButtonInfo)
        {
            _fishingStartButtonInfo.OnNext(fishingStartButtonInfo);
        }

        public IObservable<FishingMainFishingHitButtonInfo> OnFishingHitButtonInfo { get { return _fishingHitButtonInfo; } }
        public void InvokeFishingHitButtonInfo(FishingMainFishingHitButtonInfo fishingHitButtonInfo)
        {
            _fishingHitButtonInfo.OnNext(fishingHitButtonInfo);
        }

        public IObservable<FishingMainCookingSceneButtonInfo> OnCookingSceneButtonInfo { get { return _cookingSceneButtonInfo; } }
        /// <summary>
        /// Delivery happens synchronously within this call.
        /// </summary>
        public void InvokeCookingSceneButtonInfo(FishingMainCookingSceneButtonInfo cookingSceneButtonInfo)
        {
            _cookingSceneButtonInfo.OnNext(cookingSceneButtonInfo);
        }
    }
}

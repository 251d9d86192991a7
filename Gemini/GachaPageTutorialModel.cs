/*
 * Signals for the gacha tutorial. Each is a subject paired with a method that fires it and an
 * observable to subscribe to. They cover switching to the gem gacha, deploying the page binder,
 * starting the gacha animation, removing its panel, and method-invoke requests. The model also
 * keeps tutorial flags and a list of buttons whose taps should be refused, which IsBanButton
 * checks.
 */
using System;
using UniRx;
using System.Collections.Generic;
using UnityEngine.UI;


namespace Gemini
{
    public class GachaPageTutorialModel
    {

        private Subject<Unit> _switchGemGacha = new Subject<Unit>();
        public IObservable<Unit> OnSwitchGemGacha
        {
            get { return _switchGemGacha; }
        }

        public void SwitchGemGacha()
        {
            _switchGemGacha.OnNext(Unit.Default);
        }

        // ページを動的に生成しているので.
        private Subject<Unit> deployedGachaPageBinder = new Subject<Unit>();

        // ガチャ演出パネルをタップした時に、ガチャ演出の更新をする.
        private Subject<Unit> undeployGachaAnimationPanel = new Subject<Unit>();

        //ガチャアニメーションを開始する.
        private Subject<Unit> startGachaAnimation = new Subject<Unit>();

        public IObservable<Unit> OnDeployedGachaPageBinder
        {
            get { return deployedGachaPageBinder; }
        }

        public void DeployedGachaPageBinder()
        {
            deployedGachaPageBinder.OnNext(Unit.Default);
        }

        public IObservable<Unit> OnUndeployGachaAnimationPanel
        {
            get { return undeployGachaAnimationPanel; }
        }

        public IObservable<Unit> OnStartGachaAnimation
        {
            get { return startGachaAnimation; }
        }

        public void StartGachaAnimation()
        {
            startGachaAnimation.OnNext(Unit.Default);
        }

        /// <summary>
        /// Fires OnUndeployGachaAnimationPanel to subscribers. OnUndeployGachaAnimationAct is a
        /// separate plain callback and is not invoked here.
        /// </summary>
        public void UnDeployGachaAnimationPanel()
        {
            undeployGachaAnimationPanel.OnNext(Unit.Default);
        }

        // ガチャチュートリアル中.
        public bool isTutorial;

        /// <summary>
        /// そのゲームで良くある演出で普通に作るとGachaAnimationContorollerがUniRxを知らないので、
        /// 橋渡しできる窓口が必要です。
        /// </summary>
        public Action OnUndeployGachaAnimationAct { get; set; }

        /// <summary>
        /// ガチャのチュートリアルがガチャの世界か
        /// </summary>
        public bool IsTutorialGacha { get; set; }
        /// <summary>
        /// ガチャ画面に移ってもボタンをタップさせたくないとき用
        /// </summary>
        public List<Button> ButtonClickBanList = new List<Button>();

        /// <summary>
        /// Adds a button only once, so repeated calls leave a single entry.
        /// </summary>
        public void SetButtonClickBanList(Button targetBtn)
        {
            if (!ButtonClickBanList.Contains(targetBtn))
            {
                ButtonClickBanList.Add(targetBtn);
            }
        }

        /// <summary>
        /// Removing a button that is not in the list does nothing.
        /// </summary>
        public void RemoveButtonClickList(Button targetBtn)
        {
            if (ButtonClickBanList.Contains(targetBtn))
            {
                ButtonClickBanList.Remove(targetBtn);
            }
        }

        /// <summary>
        /// A list lookup, so its cost grows with the number of banned buttons.
        /// </summary>
        public bool IsBanButton(Button btn)
        {
            return ButtonClickBanList.Contains(btn);
        }

        /// <summary>
        /// 上下の位置を変更する必要が出てくるかもしれないので残しておこう
        /// </summary>
        private Subject<GachaInvokeMethodInfo> _invokeMethod = new Subject<GachaInvokeMethodInfo>();
        public IObservable<GachaInvokeMethodInfo> OnInvokeMethod
        {
            get { return _invokeMethod; }
        }

        /// <summary>
        /// Pushes the info to every current OnInvokeMethod subscriber. With none subscribed, it is
        /// dropped.
        /// </summary>
        public void Invoke(GachaInvokeMethodInfo arg)
        {
            _invokeMethod.OnNext(arg);
        }

    }

}

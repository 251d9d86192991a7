/*
 * Holds shared state for a tutorial on the home screen: playing flags, header and footer info, and
 * a list of buttons whose clicks are banned. Two UniRx subjects turn method calls into events.
 * DeployedHomeButtonBinder pushes to OnDeployedHomeButtonBinder, and Invoke pushes to
 * OnInvokeMethod. Only subscribers that are already attached get each notification, because
 * nothing is replayed.
 */
using Gemini.Tutorial;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine.UI;

namespace Gemini
{
    public class HomeTutorialModel
    {
        /// <summary>
        /// A plain Subject keeps no value, so subscribing after a call does not report that call.
        /// </summary>
        private Subject<Unit> deployedHomeButtonBinder = new Subject<Unit>();

        private HomeFooterInfoForTutorial _footer = new HomeFooterInfoForTutorial();
        private HomeHeaderInfoForTutorial _header = new HomeHeaderInfoForTutorial();

        /// <summary>
        /// Public and writable, so code can add to it directly and skip the duplicate check in
        /// SetButtonClickBanList.
        /// </summary>
        public List<Button> ButtonClickBanList = new List<Button>();

        private Subject<HomeInvokeMethodInfo> _invokeMethod = new Subject<HomeInvokeMethodInfo>();

        public HomeTutorialModel()
        {
            
        }

        /// <summary>
        /// シナリオをプレイしているか
        /// </summary>
        public bool IsPlayingScenario {get;set;}

        /// <summary>
        /// チュートリアルをプレイしているか
        /// </summary>
        public bool IsPlayingTutorial { get; set; }

        /// <summary>
        /// ボタンを各施設へのボタンへ張り替えたタイミングで呼ばれる
        /// </summary>
        /// <returns></returns>
        public IObservable<Unit> OnDeployedHomeButtonBinder { get { return deployedHomeButtonBinder; } }

        /// <summary>
        /// フッター情報
        /// </summary>
        public HomeFooterInfoForTutorial Footer { get { return _footer; } }

        /// <summary>
        /// ヘッダー情報
        /// </summary>
        public HomeHeaderInfoForTutorial Header { get { return _header; } }

        
        /// <summary>
        /// ジャンプ先の各施設へのボタンへ張り替えたタイミングで呼ばれる
        /// </summary>
        public void DeployedHomeButtonBinder()
        {
            deployedHomeButtonBinder.OnNext(Unit.Default);
        }

        /// <summary>
        /// ボタンクリック不可リストに保存
        /// </summary>
        /// <param name="targetBtn">ボタン</param>
        public void SetButtonClickBanList(Button targetBtn)
        {
            // The Contains check keeps each button in the list once when it is added through this
            // method.
            if (!ButtonClickBanList.Contains(targetBtn))
            {
                ButtonClickBanList.Add(targetBtn);
            }
        }

        /// <summary>
        /// ボタンクリック禁止リストから指定のボタンを削除
        /// </summary>
        /// <param name="targetBtn"></param>
        public void RemoveButtonClickList(Button targetBtn)
        {
            // List.Remove deletes only the first match, which clears the button fully only if it
            // was never added twice directly.
            if (ButtonClickBanList.Contains(targetBtn))
            {
                ButtonClickBanList.Remove(targetBtn);
            }
        }

        /// <summary>
        /// 指定したボタンがクリック禁止対象かどうかを調べる
        /// </summary>
        /// <param name="btn">ボタン</param>
        /// <returns>クリック禁止ならtrue</returns>
        public bool IsBanButton(Button btn)
        {
            return ButtonClickBanList.Contains(btn);
        }

        /// <summary>
        /// メソッドの呼び出しが要求された
        /// </summary>
        public IObservable<HomeInvokeMethodInfo> OnInvokeMethod { get { return _invokeMethod; } }

        /// <summary>
        /// メソッドを呼び出す（呼び出し命令を飛ばす）
        /// </summary>
        /// <param name="arg"></param>
        public void Invoke(HomeInvokeMethodInfo arg)
        {
            // OnNext runs every current subscriber synchronously, so their handlers finish before
            // Invoke returns.
            _invokeMethod.OnNext(arg);
        } 

        /// <summary>
        /// チュートリアルを終了した
        /// </summary>
        public Action CompletedTutorial { get; set; }
    }
}

/*
 * Dialog that owns one MultiGachaResultDialogPanel. It deploys the panel on first deploy, scales
 * it on screens wider than 16:9, and brings the skip button to the front before handing it to the
 * panel. Each show routes its parameters to the panel's normal or friend result setup according to
 * IsFriendGacha. Undeploy drops the panel and parameters, so the next deploy builds a fresh panel.
 */
using System;
using UnityEngine;
using GeServerAgent;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Security;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Item;
using System.Threading.Tasks;
using UniRx;
using UnityEngine.UI;

namespace Gemini.Gacha
{
    /// <summary>
    /// MultiGachaResultDialog
    /// </summary>
    public class MultiGachaResultDialog : DialogComponentBase<MultiGachaResultDialog.ShowParameterType>
    {
        #region Member

        /// <summary>
        /// ダイアログPanelのプレハブ。
        /// </summary>
        [SerializeField]
        private MultiGachaResultDialogPanel multiGachaResultDialogPanelPrefab;

        /// <summary>
        /// SkipButton。
        /// </summary>
        [SerializeField]
        private Button skipButton;

        /// <summary>
        /// ダイアログPanel。
        /// </summary>
        private MultiGachaResultDialogPanel _multiGachaResultDialogPanel;

        /// <summary>
        /// Parameters from the latest show; null before the first show and after undeploy.
        /// </summary>
        private ShowParameterType _param;

        #endregion

        #region Public Definition

        #region クラス定義

        /// <summary>
        /// Show用のパラメータクラス。
        /// </summary>
        public class ShowParameterType
        {
            /// <summary> ガチャの抽選結果</summary>
            public GachaDrawResultEntity DrawResult { get; set; }

            /// <summary> 確認ダイアログ用パラメータ</summary>
            public GachaConfirmationDialog.ShowParameterType ConfirmDialogParam{ get; set; }

            /// <summary> ページのモデル </summary>
            public GachaPageModel GachaPageModel { get; set; }

            /// <summary> ガチャを引いた回数 </summary>
            public int DrawCount { get; set; }
            
            /// <summary> フレンド召喚を行った際のチェック </summary>
            public bool IsFriendGacha { get; set; }

        }

        #endregion

        #endregion

        # region Public Override Property

        /// <summary>
        /// ダイアログのパネルを取得する
        /// </summary>
        public MultiGachaResultDialogPanel Panel
        {
            // Null until OnDialogDeploy completes, and again after undeploy.
            get { return _multiGachaResultDialogPanel; }
        }

        /// <summary>
        /// アニメーションするかどうか。
        /// </summary>
        public override bool Animation
        {
            get
            {
                // Always true, so this dialog always requests show/hide animation from its base.
                return true;
            }
        }

        #endregion

        #region Protected Override Method

        /// <summary>
        /// ダイアログ展開。
        /// </summary>
        protected override async Task OnDialogDeploy()
        {
            //コンテンツの展開
            if (this._multiGachaResultDialogPanel == null)
            {
                // The null check means repeated deploys reuse the panel until undeploy clears the
                // reference.
                _multiGachaResultDialogPanel =
                    await multiGachaResultDialogPanelPrefab.Deploy<MultiGachaResultDialogPanel>(
                        multiGachaResultDialogPanelPrefab, this, new LayoutOption {UseCenterAnchor = true});

                // On wider-than-16:9 screens, the panel uses the shared wide-screen scale.
                if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
                {
                    _multiGachaResultDialogPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                }

                //スキップボタンを手前に
                skipButton.transform.SetAsLastSibling();
                // SetAsLastSibling makes the skip button render above the panel, since later UI
                // siblings draw on top; the panel then receives the button for its own wiring.
                _multiGachaResultDialogPanel.SetSkipButton(skipButton);
            }
        }

        /// <summary>
        /// ダイアログ非表示。
        /// </summary>
        protected override void OnDialogHide()
        {

        }

        /// <summary>
        /// ダイアログ表示。
        /// </summary>
        /// <param name="param">パラメータ。</param>
        protected override void OnDialogShow(ShowParameterType param)
        {
            // Kept so the latest parameters remain available until undeploy.
            this._param = param;

            if (this._param.IsFriendGacha == false)
            {
                // Normal draws use SetResult, and friend draws use SetFriendGachaResult.
                _multiGachaResultDialogPanel.SetResult(param);
            }
            else
            {
                _multiGachaResultDialogPanel.SetFriendGachaResult(param);
            }
        }

        /// <summary>
        /// ダイアログ解除。
        /// </summary>
        protected override void OnDialogUndeploy()
        {
            // Clearing the panel reference makes the next OnDialogDeploy create a new one.
            this._multiGachaResultDialogPanel = null;
            this._param = null;
        }
        #endregion
    }
}

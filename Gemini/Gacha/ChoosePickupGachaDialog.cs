/*
 * Dialog that lets the player choose a pickup unit for a gacha. OnDialogShow stores the caller's
 * parameters. OnDialogDeploy creates the panel once. Refresh then passes the close callback and
 * the parameters to that panel, which fetches and shows the unit list. Undeploy clears both the
 * panel and the parameters, so Refresh only works after a show and a deploy, and before the next
 * undeploy.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider.Model;
using UnityEngine;

namespace Gemini.Gacha
{
    /// <summary>
    /// ピックアップガチャ ユニット選択ダイアログ
    /// </summary>
    public class ChoosePickupGachaDialog : DialogComponentBase<ChoosePickupGachaDialog.ShowParameterType>
    {
        /// <summary>
        /// このダイアログを呼ぶのに必要なパラメーター
        /// </summary>
        public class ShowParameterType
        {
            /// <summary>
            /// 「閉じる」ボタンを押したときに呼ばれます。
            /// 呼び出し元は空の処理をセット
            /// </summary>
            public Action OnClickClose { get; set; }

            /// <summary>
            /// ガチャ情報
            /// </summary>
            public GachaViewEntity Gacha { get; set; }

            /// <summary>
            /// 完了時に呼ばれるアクション
            /// </summary>
            public Action<CurrentGachaChoosePickupUnitEntity> CompleteAction { get; set; }
        }

        private ShowParameterType _param;
        private ChoosePickupGachaDialogPanel _choosePickupGachaDialogPanel;
        [SerializeField] private ChoosePickupGachaDialogPanel choosePickupGachaDialogPanelPrefab;

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameterType param)
        {
            // Kept until Refresh runs, because showing the dialog does not load the list by
            // itself.
            _param = param;
        }

        protected override async Task OnDialogDeploy()
        {
            if (_choosePickupGachaDialogPanel == null)
            {
                // Deployed only when no panel exists yet, so repeated deploys reuse the same
                // centred panel instead of stacking copies.
                var panel = await choosePickupGachaDialogPanelPrefab.Deploy<ChoosePickupGachaDialogPanel>(choosePickupGachaDialogPanelPrefab, this, new LayoutOption { UseCenterAnchor = true });
                _choosePickupGachaDialogPanel = panel;

                // On screens wider than 16:9 the panel is rescaled to the shared wide-screen
                // factor.
                if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
                {
                    _choosePickupGachaDialogPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                }
            }
        }

        protected override void OnDialogUndeploy()
        {
            // Clearing both references makes the next deploy build a fresh panel, and the next
            // show store new parameters.
            _choosePickupGachaDialogPanel = null;
            _param = null;
        }

        /// <summary>
        /// ピックアップユニット一覧を取得して表示します
        /// </summary>
        public async Task Refresh()
        {
            // The close callback is copied onto the panel here. The panel's close button reads
            // this property when it is clicked, so setting it after the panel's Bind still takes
            // effect.
            _choosePickupGachaDialogPanel.OnClickClose = _param.OnClickClose;

            // ピックアップユニットリストを表示します
            await _choosePickupGachaDialogPanel.LoadChoosePickupUnitList(_param);
        }
    }
}

/*
 * Dialog that shows the contents of a box gacha. Deploy creates the lineup panel once, centred,
 * and scales it on screens wider than 16:9. Show passes the box content entity to that panel, so
 * deploy must come first. Undeploy drops the panel and parameters so the next deploy starts fresh.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using UnityEngine;

namespace Gemini.Gacha
{
    /// <summary>
    /// 獲得ガチャ ラインナップ確認ダイアログ
    /// </summary>
    public class GachaBoxLineupDialog : DialogComponentBase<GachaBoxLineupDialog.ShowParameterType>
    {
        public class ShowParameterType
        {
            public CurrentGachaBoxEntity.CurrentGachaBoxContentEntity GachaBoxContentEntity { get; set; }
        }

        [SerializeField] private GachaBoxLineupDialogPanel boxGachaLineupDialogPanelPrefab;
        private GachaBoxLineupDialogPanel _boxGachaLineupDialogPanel;
        private ShowParameterType _param;

        /// <summary>
        /// Turns on the dialog base's animation for this dialog.
        /// </summary>
        public override bool Animation => true;
        
        protected override async Task OnDialogDeploy()
        {
            if (_boxGachaLineupDialogPanel == null)
            {
                // Built only when no panel exists, so a redeploy after undeploy creates a new one.
                var panel = await boxGachaLineupDialogPanelPrefab.Deploy<GachaBoxLineupDialogPanel>(boxGachaLineupDialogPanelPrefab, this, new LayoutOption {UseCenterAnchor = true});
                _boxGachaLineupDialogPanel = panel;

                if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
                {
                    _boxGachaLineupDialogPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                }
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameterType param)
        {
            _param = param;

            // This reaches the panel directly, so it needs the panel that deploy created.
            _boxGachaLineupDialogPanel.SetBoxLineUp(param.GachaBoxContentEntity);
        }

        protected override void OnDialogUndeploy()
        {
            // Clearing these makes the next deploy and show start fresh.
            _boxGachaLineupDialogPanel = null;
            _param = null;
        }
    }
}

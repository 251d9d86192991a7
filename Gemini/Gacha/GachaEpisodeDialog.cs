/*
 * Top-level component of the dialog that presents newly summoned units. It deploys its panel once.
 * On each show it sets the panel's close callback and passes the unit list to ShowNewUnits, and a
 * show that comes before the panel exists is ignored. Undeploy drops the panel reference so that a
 * later deploy creates a new one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using UnityEngine;

namespace Gemini.Gacha
{
    /// <summary>
    /// ガチャ召喚演出専用ダイアログトップページ
    /// </summary>
    public class GachaEpisodeDialog : DialogComponentBase<GachaEpisodeDialog.ShowParameterType>
    {
        [SerializeField] private GachaEpisodeDialogPanel gachaEpisodeDialogPanelPrefab;

        private GachaEpisodeDialogPanel _gachaEpisodeDialogPanel;

        protected override async Task OnDialogDeploy()
        {
            if (null == _gachaEpisodeDialogPanel)
            {
                _gachaEpisodeDialogPanel = await gachaEpisodeDialogPanelPrefab.Deploy(gachaEpisodeDialogPanelPrefab,
                    this, new LayoutOption());
            }
        }

        /// <summary>
        /// ガチャがキャンセルされたとき
        /// </summary>
        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameterType param)
        {
            if (null != _gachaEpisodeDialogPanel)
            {
                // The close callback is assigned first, before ShowNewUnits runs with the new
                // units.
                _gachaEpisodeDialogPanel.OnClickClose = param.OnClickClose;
                _gachaEpisodeDialogPanel.ShowNewUnits(param.Units);
            }
        }

        protected override void OnDialogUndeploy()
        {
            _gachaEpisodeDialogPanel = null;
        }

        public class ShowParameterType
        {
            public Action OnClickClose { get; set; }
            /// <summary>
            /// The list is passed to the panel as is, without being copied or checked.
            /// </summary>
            public List<UnitEntity> Units { get; set; }
        }
    }
}

/*
 * Dialog that plays the gacha draw animation. Deploy creates the animation panel once and makes
 * the dimmer transparent and non-clickable. Show then passes the draw result and the mode-change
 * callback to the panel. The panel only starts if deploy has already created it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using UnityEngine;

namespace Gemini.Gacha
{
    public class GachaAnimationDialog : DialogComponentBase<GachaAnimationDialog.ShowParameterType>
    {
        public class ShowParameterType
        {
            public GachaResultEntityInfo DrawResult { get; set; }

            public System.Action OnChangeGachaAnimationMode { get; set; }
        }

        [SerializeField] private GachaAnimationDialogPanel panelPrefab;
        private GachaAnimationDialogPanel _panel;

        protected override async Task OnDialogDeploy()
        {
            if (_panel == null)
            {
                _panel = await panelPrefab.Deploy<GachaAnimationDialogPanel>(panelPrefab, this, new LayoutOption());
            }

            // The dimmer stays in place but is invisible and ignores input, so the animation
            // canvas is seen unshaded.
            if (null != Dimmer.Image)
            {
                Dimmer.Image.SetAlpha(0);
                Dimmer.Interactable = false;
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameterType param)
        {
            if (_panel != null)
            {
                // The show is ignored when no panel is deployed, so deploy must run first.
                _panel.StartPlay(param);
            }
        }

        protected override void OnDialogUndeploy()
        {
            _panel = null;
        }
    }

    /// <summary>
    /// ガチャの結果
    /// </summary>
    public class GachaResultEntityInfo
    {
        /// <summary>
        /// Drawn units, each mapped to a flag; the items drawn are kept separately.
        /// </summary>
        public Dictionary<UnitEntity, bool> Units { get; set; }

        public List<BaseItemEntity> Items { get; set; }
    }
}

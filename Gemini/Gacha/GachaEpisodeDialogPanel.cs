/*
 * Steps a dialog through a list of newly obtained units one at a time, showing each unit's icon
 * and a description built from its name. ShowNewUnits resets the position to the first unit, and
 * the close button, wired when the panel is deployed, advances it. Only after the last unit does a
 * close press reach OnClickClose. One icon exists at a time, since each load and the undeploy
 * destroy the previous one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Gacha
{
    public class GachaEpisodeDialogPanel : DialogPanelBase<GachaEpisodeDialog, GachaEpisodeDialog.ShowParameterType>
    {
        [SerializeField]
        Transform iconRoot;
        [SerializeField]
        Text descriptionText;
        [SerializeField]
        Button closeButton;

        UnitIcon newUnitIcon;

        public override bool UseDialogFrame => true;
        public System.Action OnClickClose { get; set; }
        const string descriptionFormat = "{0}を獲得しました";

        private List<UnitEntity> _units { get; set; }
        /// <summary>
        /// Index of the unit on screen; ShowNewUnits sets it to 0 and each close press
        /// pre-increments it before comparing it with the list size.
        /// </summary>
        private int unitCount { get; set; }
        public void ShowNewUnits(List<UnitEntity> units)
        {
            gameObject.SetActive(true);
            this._units = units;
            this.unitCount = 0;

            if( this.unitCount < this._units.Count )
                this.LoadIcon( this._units[this.unitCount] );
        }

        private void Bind(SceneModel model)
        {
            closeButton.OnClick(async _ =>
            {
                // With three units, the first two presses show units 2 and 3 and the third reaches
                // OnClickClose; with an empty list the first press goes straight to OnClickClose.
                if (++this.unitCount < this._units.Count)
                    this.LoadIcon( this._units[this.unitCount] );
                else
                    OnClickClose?.Invoke();
            });
        }

        private void LoadIcon(UnitEntity unit)
        {
            if (newUnitIcon != null)
            {
                Destroy(newUnitIcon.gameObject);
                newUnitIcon = null;
            }

            descriptionText.text = string.Format(descriptionFormat, unit.UnitName);
            newUnitIcon = UnitIcon.GetInstance(unit, this.iconRoot.transform as RectTransform, isNewIcon: true, isFriendPanel: false);
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            this.Title = "新ユニット獲得！";
            this.Bind(deployer.SceneModel);
            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
            if (newUnitIcon != null)
            {
                Destroy(newUnitIcon.gameObject);
                newUnitIcon = null;
            }
            this.OnClickClose = null;
            this._units = null;
        }
    }
}

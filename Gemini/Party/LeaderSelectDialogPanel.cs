/*
 * Dialog panel that lists a squad's member units as icons and marks the current leader. Clicking
 * an icon passes that unit's PlayerUnitId to the show parameter's OnLeaderChange and then hides
 * the parent dialog, while the cancel button only hides it. Icons made in Refresh are kept in
 * _unitIcons and disposed together in OnPanelUndeploy.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.UI;

namespace Gemini.Party
{
    using GeServerAgent;
    using GeServerAgent.Model.Entity.ViewModel.Unit;
    using GeServerAgent.Model.Entity.ViewModel.Squad;
    using Gemini.Resource.Cache;
#pragma warning disable IDE0044

    using UnityEngine;

    public class LeaderSelectDialogPanel : DialogPanelBase<LeaderSelectDialog, LeaderSelectDialog.ShowParameter>
    {
        [SerializeField] Image unitAreaBackground;
        [SerializeField] RectTransform unitArea;
        [SerializeField] BlueLongButtonHolder cancelButtonHolder;
        [SerializeField] Text description;

        /// <summary>
        /// Icons created by Refresh; this panel owns them and disposes them only on undeploy.
        /// </summary>
        List<UnitIcon> _unitIcons = new List<UnitIcon>();

        public override bool UseDialogFrame => true;

        public void Refresh(LeaderSelectDialog.ShowParameter dialogParameter)
        {

            // The prompt is built from the squad name returned by GetName.
            description.text = dialogParameter.Squad.GetName() + "のリーダーにしたいユニットを選択してください。";
            // One icon is created for each member unit returned for the squad, in the order given.
            var units = ServerProvider.Model.Party.GetSquadMemberUnits(dialogParameter.Squad);
            foreach (UnitEntity unit in units)
            {
                var icon = UnitIcon.GetInstance(unit, unitArea, true, true);
                // The handler uses the unit passed with the click, not the loop variable, and
                // hides the dialog after the callback.
                icon.OnClick = (_unit, _unitIcon) =>
                {
                    dialogParameter.OnLeaderChange?.Invoke(_unit.PlayerUnitId);
                    _parentDialog.Hide();
                };
                // The leader mark is shown only on the icon whose PlayerUnitId equals the squad's
                // LeaderPlayerUnitId.
                icon.ShowLeaderIcon(unit.PlayerUnitId == dialogParameter.Squad.LeaderPlayerUnitId);
                // Every icon is forced to 100 by 100 inside unitArea.
                icon.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);

                _unitIcons.Add(icon);
            }
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Setup done once per deployment: title, cancel button and the unit area background.
            this.Title = "リーダー変更";

            cancelButtonHolder.Deploy(this).OnClick((_) =>
            {
                _parentDialog.Hide();
            });

            unitAreaBackground.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.CommonComponentAtlas.GetSprite("AdventureDialog_Textbg");
            // Sliced so the background sprite stretches to the area without distorting its
            // borders.
            unitAreaBackground.type = Image.Type.Sliced;

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
            // Disposes every icon from all Refresh calls and empties the list so none are disposed
            // twice.
            foreach (UnitIcon icon in _unitIcons)
            {
                icon.Dispose();
            }
            _unitIcons.Clear();
        }
    }
}

/*
 * Fills the party information dialog with one list row per squad slot and one for the guest squad,
 * and makes the close button hide the parent dialog. The owning dialog calls LoadAsync after
 * deployment. LoadAsync deploys each row prefab under the list container and waits for that row to
 * finish initialising before adding the next one, so rows appear in slot order. OnPanelDeploy sets
 * the title and scales the panel up on wider screens.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource;
using System;
using static Gemini.UnitIcon;
using System.Linq;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using UniRx;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Utility;
using GeServerAgent.Security;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini
{
    public class BattleMapPartyInfoDialogPanel : DialogPanelBase<BattleMapPartyInfoDialog, BattleMapPartyInfoDialog.ShowParameter>
    {
        [SerializeField] private Button closeButton = default;
        [SerializeField] private Button supportButton = default;
        [SerializeField] private BattleMapSquadListItem listItemPrefab = default;
        [SerializeField] private RectTransform list = default;
        public override bool UseDialogFrame => true;

        public async Task LoadAsync(BattleMapModel battleMapModel)
        {
            closeButton.OnClick((_) =>
            {
                _parentDialog.Hide();
            });

            // Slots 1 to 5 each get a row even when no non-guest group has that squad number. A
            // missing group reaches the row as null, and the row then shows its disabled overlay.
            for (int i = 1; i <= 5; ++i)
            {
                var unitGroup = battleMapModel.UnitGroups.FirstOrDefault(x => x.SquadNumber == i && x.IsGuest == false);
                await AddUnitGroupPanel(battleMapModel, unitGroup, $"第{i}部隊");
            }
            // Only the first guest group is shown; if there is none, the guest row is still added
            // with null.
            var guestUnitGroup = battleMapModel.UnitGroups.FirstOrDefault(x => x.IsGuest == true);
            await AddUnitGroupPanel(battleMapModel, guestUnitGroup, $"ゲスト");
        }

        private async Task AddUnitGroupPanel(BattleMapModel map, BattleMapUnitGroup ug, string ugName)
        {
            var listItem = await listItemPrefab.Deploy(listItemPrefab, this, new LayoutOption(), list);
            await listItem.InitAsync(map, ugName, ug);
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = "部隊情報";
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }
            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}

/*
 * Hosts the party information panel inside a page dialog that is bound to the battle map model. On
 * deploy it creates the panel from its prefab and hands it the page model, so the panel builds one
 * row per squad. Show, hide and undeploy do nothing, so all content is built once at deploy time.
 */
namespace Gemini
{
    using GeServerAgent.Model.Entity.ViewModel.BattleMap;
    using GeServerAgent.Model.Entity.ViewModel.Squad;
    using GeServerAgent.Model.Service;
    using GeServerAgent.Utility;
    using Gemini.Resource;
    using System;
    using System.Threading.Tasks;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;
    using static Gemini.UnitIcon;

    public class BattleMapPartyInfoDialog : PageDialogComponentBase<BattleMapModel, BattleMapPartyInfoDialog.ShowParameter>
    {
        public class ShowParameter
        {
            public ShowParameter() { }
        }
        [SerializeField] BattleMapPartyInfoDialogPanel dialogPanelPrefab = default;
        protected override async Task OnDialogDeploy()
        {
            try
            {
                // Loading waits for deployment so that the panel instance exists before its rows
                // are built.
                var p = await dialogPanelPrefab.Deploy(dialogPanelPrefab, this, new LayoutOption(), null);
                await p.LoadAsync(PageModel);
            }
            catch (Exception e)
            {
                // The error is logged and then rethrown, so the deploy step still sees the
                // failure.
                GeLogger.Error(e);
                throw;
            }
        }

        protected override void OnDialogUndeploy()
        {
        }

        protected override void OnDialogShow(ShowParameter param)
        {
        }

        protected override void OnDialogHide()
        {
        }
    }
}

/*
 * Shows a dialog for auto-organizing one guest squad. ShowDialog deploys the dialog from
 * PartyPagePrefabCache, keeps it in a static field so HideDialog can reach it, and shows it with
 * the given arguments. Deploy creates the panel only once, and each show passes the arguments on
 * to the panel. Undeploy clears the static reference.
 */
using GeServerAgent.Model.Entity.Define;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using static GeServerAgent.ServerProvider;
using GeServerAgent.Model.Service;
using System;
using GeServerAgent;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini;
public class GuestSingleSquadAutoDialog : DialogComponentBase<GuestSingleSquadAutoDialog.DialogArgs>
{
    [SerializeField] private GuestSingleSquadAutoDialogPanel dialogPanelPrefab;
    private GuestSingleSquadAutoDialogPanel _dialogPanel;

    private static GuestSingleSquadAutoDialog _dialogInstance;

    internal MonoBehaviour Parent => (MonoBehaviour)Deployer;
    /// <summary>
    /// SquadNumber picks the squad whose name is shown. OnOk receives the chosen attribute and
    /// option.
    /// </summary>
    public class DialogArgs
    {
        public int SquadNumber;
        public Action OnCancel;
        public Action<OrganizationAttributeType, OrganizationOptionStatusType> OnOk;
    }

    public static async Task ShowDialog(DialogArgs args, IDeployerComponent deployer)
    {
        _dialogInstance = await SingletonMonoBehaviour<PartyPagePrefabCache>.Instance.DeployGuestSingleSquadAutoDialog(deployer);
        _dialogInstance.Show(args);
    }
    /// <summary>
    /// Does nothing if no dialog has been shown, or after it has been undeployed.
    /// </summary>
    public static void HideDialog()
    {
        if (_dialogInstance != null)
        {
            _dialogInstance.Hide();
        }
    }
    protected override void OnDialogHide()
    {
    }

    protected override async Task OnDialogDeploy()
    {
        if (_dialogPanel == null)
        {
            _dialogPanel = await dialogPanelPrefab.Deploy(dialogPanelPrefab, this, new LayoutOption());
        }
    }

    protected override void OnDialogShow(DialogArgs param)
    {
        _dialogPanel.Initialize(param);
    }

    protected override void OnDialogUndeploy()
    {
        _dialogInstance = null;
    }
}

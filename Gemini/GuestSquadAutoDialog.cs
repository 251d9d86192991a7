/*
 * Shows a dialog for auto-organizing several guest squads at once. ShowDialog deploys the dialog
 * from DialogPrefabCache, keeps it in a static field for HideDialog and shows it. Deploy creates
 * the panel only once, show passes the arguments to it, and undeploy clears the static reference.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using static GeServerAgent.ServerProvider;
using UnityEngine;

namespace Gemini;
public class GuestSquadAutoDialog : DialogComponentBase<GuestSquadAutoDialog.DialogArgs>
{
    [SerializeField] private GuestSquadAutoDialogPanel dialogPanelPrefab;
    private GuestSquadAutoDialogPanel _dialogPanel;

    private static GuestSquadAutoDialog _dialogInstance;

    internal MonoBehaviour Parent => (MonoBehaviour)Deployer;
    public class DialogArgs
    {
        public System.Action OnCancel;
        /// <summary>
        /// Receives the chosen squad numbers together with the attribute and option.
        /// </summary>
        public System.Action<List<int>, OrganizationAttributeType, OrganizationOptionStatusType> OnOk;
    }

    public static async Task ShowDialog(DialogArgs args, IDeployerComponent deployer)
    {
        _dialogInstance = await SingletonMonoBehaviour<DialogPrefabCache>.Instance.DeployGuestSquadAutoDialog(deployer);
        _dialogInstance.Show(args);
    }

    /// <summary>
    /// Does nothing if no dialog is currently referenced.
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

/*
 * Hosts the panel for editing a squad's guardian: the dialog deploys the panel once and exposes it
 * through GuardianListEditDialogPanel. On each show it passes the caller's OnRefresh callback and
 * the full parameters to the panel, with Initialize called before the fill starts. The edit icons
 * are filled through a UniRx observable that emits at once, so the async fill isn't awaited and
 * OnDialogShow returns first.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using UnityEngine;
using UniRx;
using GeServerAgent.Security;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider;
using GeServerAgent.Model.Entity.ViewModel.Squad;

namespace Gemini
{
  public class GuardianIconListEditDialog : DialogComponentBase<GuardianIconListEditDialog.ShowParameterType>
  {
    public class ShowParameterType
    {
      public GuardianEntity BaseGuardian { get; set; }
      public Action<GuardianIcon> OnRefresh { get; set; }
      public SquadEntity BaseSquadEntity{ get; set; }
      public int SquadNumber { get; set; }
      public bool IsGuest { get; set; }
    }

    [SerializeField] GuardianIconListEditDialogPanel guardianIconListEditDialogPanelPrefab = null;

    GuardianIconListEditDialogPanel _guardianListEditDialogPanel = null;

    ShowParameterType _param;

    public GuardianIconListEditDialogPanel GuardianListEditDialogPanel => _guardianListEditDialogPanel;

    protected override async Task OnDialogDeploy()
    {
      if (_guardianListEditDialogPanel == null)
      {
        _guardianListEditDialogPanel = await guardianIconListEditDialogPanelPrefab.Deploy<GuardianIconListEditDialogPanel>(guardianIconListEditDialogPanelPrefab, this, new LayoutOption());
      }
    }

    protected override void OnDialogHide()
    {
    }

    protected override void OnDialogShow(ShowParameterType param)
    {
      _param = param;
      if(_guardianListEditDialogPanel != null)
      {
        _guardianListEditDialogPanel.OnRefresh = param.OnRefresh;
      }
      _guardianListEditDialogPanel.Initialize(param);
      
      Observable
        .ReturnUnit()
        .Subscribe(async _ => {
          await _guardianListEditDialogPanel.CreateGuardianEditIcons(param.BaseGuardian);
        });
    }

    protected override void OnDialogUndeploy()
    {
      // Dropping the panel makes the next OnDialogDeploy create a fresh one.
      _guardianListEditDialogPanel = null;
    }
  }
}

/*
 * Hosts the guardian picker panel: the dialog deploys the panel once, gives it the caller's
 * OnRefresh callback on each show, and then fills it according to DialogType. Edit adds a remove
 * icon when a guardian is already set and then the edit icons; Enhance lists copies of the base
 * guardian; List adds nothing here. Each fill is started through a UniRx observable that emits at
 * once, so the async work runs without being awaited and OnDialogShow returns before the icons
 * appear.
 */
using System;
using System.Collections.Generic;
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
  public class GuardianIconListDialog : DialogComponentBase<GuardianIconListDialog.ShowParameterType>
  {
    public enum DialogType
    {
      Edit,
      List,
      Enhance,
    }

    public class ShowParameterType
    {
      public GuardianEntity BaseGuardian { get; set; }
      public Action<GuardianIcon> OnRefresh { get; set; }
      public DialogType DialogType { get; set; }
      public int SquadNumber { get; set; }
    }
    
    [SerializeField] GuardianIconListDialogPanel guardianListDialogPanelPrefab = null;
    GuardianIconListDialogPanel _guardianListDialogPanel = null;

    ShowParameterType _param;

    protected override async Task OnDialogDeploy()
    {
      if (_guardianListDialogPanel == null)
      {
        _guardianListDialogPanel = await guardianListDialogPanelPrefab.Deploy<GuardianIconListDialogPanel>(guardianListDialogPanelPrefab, this, new LayoutOption());
      }
    }

    protected override void OnDialogHide()
    {
    }

    protected override void OnDialogShow(ShowParameterType param)
    {
      _param = param;
      if (_guardianListDialogPanel != null)
      {
        _guardianListDialogPanel.OnRefresh = param.OnRefresh;
      }

      switch (param.DialogType)
      {
        case DialogType.Edit:
          _guardianListDialogPanel.CreateEmptyIcon(param.BaseGuardian);

          Observable
            .ReturnUnit()
            .Subscribe(async _ => {
              await _guardianListDialogPanel.CreateGuardianEditIcons(param.BaseGuardian);
            });
          break;
        case DialogType.Enhance:
          Observable
            .ReturnUnit()
            .Subscribe(async _ => {
              await _guardianListDialogPanel.CreateGuardianEnhanceIcons(param.BaseGuardian);
            });
          break;
      }
    }

    protected override void OnDialogUndeploy()
    {
      // Dropping the panel lets OnDialogDeploy create a new one next time.
      _guardianListDialogPanel = null;
    }
  }
}

/*
 * Dialog that lists unit icons. Deploy creates the panel once at height 570 and resizes it for
 * wider screens. Each show stores the parameters, passes OnRefresh on to the panel, and fills the
 * list according to Mode. Edit builds editable icons. View builds an empty list in a dungeon or VS
 * Numbers, otherwise a given party's icons or the default set. Battle shows support units. The
 * empty message depends on the same two flags.
 */
using System.Threading.Tasks;
using UnityEngine;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using System.Collections.Generic;
using static GeServerAgent.ServerProvider;
using System;
using GeServerAgent.Model.Service;
using UniRx;

namespace Gemini
{
  public class UnitIconListDialog : DialogComponentBase<UnitIconListDialog.ShowParameterType>
  {
      [SerializeField]
      private UnitIconListDialogPanel unitIconListDialogPanelPrefab;
      private UnitIconListDialogPanel _unitIconListDialogPanel;
      private UnitIconListDialog.ShowParameterType _param;

      protected override async Task OnDialogDeploy()
      {
          if (_unitIconListDialogPanel == null)
          {
              UnitIconListDialogPanel iconListDialogPanel = await unitIconListDialogPanelPrefab.Deploy(unitIconListDialogPanelPrefab, this, new LayoutOption()
              {
                  Height = 570
              });
              _unitIconListDialogPanel = iconListDialogPanel;
              this._unitIconListDialogPanel.transform.TryResizeForWiderScreen();
          }
      }

      protected override void OnDialogHide()
    {
    }

    protected override void OnDialogShow(UnitIconListDialog.ShowParameterType param)
    {
      _param = param;
      string message = GetEmptySupportMessage(param.IsDungeon, param.IsVsNumbers);
      if (_unitIconListDialogPanel != null)
      {
        _unitIconListDialogPanel.OnRefresh = param.OnRefresh;
      }
      UnitIconListDialog.Mode mode = param.Mode;
      BattleModel battleModel;
      List<UnitEntity> units;
      switch (mode)
      {
        case UnitIconListDialog.Mode.Edit:
          // The async lambda is not awaited, so OnDialogShow returns before the icons are built.
          // AddTo ties the subscription to this component's lifetime.
          Observable.ReturnUnit().Subscribe(async (_) =>
          {
              await _unitIconListDialogPanel.CreateEditIcons();
          }).AddTo(this);
          break;
        case UnitIconListDialog.Mode.View:
          // In a dungeon or VS Numbers an empty list is passed, so only the message is shown.
          // Otherwise a given PartyNumber takes priority over the default view.
          Observable.ReturnUnit().Subscribe(async (_) =>
          {
              if (param.IsDungeon || param.IsVsNumbers)
                  await _unitIconListDialogPanel.CreateViewIcons(new List<UnitEntity>(), message);
              else if (param.PartyNumber.HasValue)
                  await _unitIconListDialogPanel.CreateViewIcons(param.PartyNumber.Value, message);
              else
                  await _unitIconListDialogPanel.CreateViewIcons(message);
          }).AddTo(this);
          break;
        case UnitIconListDialog.Mode.Battle:
          Observable.ReturnUnit().Subscribe(async (_) =>
          {
              // Uses the battle model's support units when a battle model is present, and
              // otherwise the quest context's support units.
              battleModel = SceneModel.FindModel<BattleModel>();
              units = null;
              if (param.IsDungeon || param.IsVsNumbers)
                  units = new List<UnitEntity>();
              else
                  units = battleModel != null ? battleModel.SupportUnits : QuestService.Instance.Context.SupportUnits;
              await _unitIconListDialogPanel.CreateViewIcons(units, message);
          }).AddTo(this);
            break;
      }
    }
    /// <summary>
    /// The dungeon flag is checked first, so when both flags are set the dungeon message is the one
    /// shown.
    /// </summary>
    private string GetEmptySupportMessage(bool isDungeon, bool isVsNumbers)
    {
      if (isDungeon)
        return "冥界ダンジョンではサポートユニットは出撃できません";
      if (isVsNumbers)
        return "VSナンバーズではサポートユニットは出撃できません";
      return "サポートユニットが編成されていません";
    }

    /// <summary>
    /// Dropping the reference makes the next deploy create a fresh panel.
    /// </summary>
    protected override void OnDialogUndeploy()
    {
      _unitIconListDialogPanel = null;
    }

    public class ShowParameterType
    {
      public Action<UnitIcon> OnRefresh { get; set; }
      public UnitIconListDialog.Mode Mode { get; set; }
      public bool IsDungeon { get; set; }
      public bool IsVsNumbers { get; set; }
      /// <summary>
      /// Used only in View mode, and only when neither the dungeon flag nor the VS Numbers flag is
      /// set.
      /// </summary>
      public int? PartyNumber { get; set; }
    }

    public enum Mode
    {
      Edit,
      View,
      Battle,
    }
  }
}

/*
 * Fills the guardian list inside the picker dialog for two uses: choosing a guardian for a squad
 * and choosing enhancement material. OnPanelDeploy creates the list once, the Create methods then
 * add icons to it, and taps on enabled icons report the chosen icon through OnRefresh, which the
 * dialog sets before filling. Select, Unselect, GetSelectedKeys and AddRemoveIcon forward to the
 * list and yield null or do nothing while it is not deployed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Service;
using GeServerAgent.Security;
using ServerProvider = GeServerAgent.ServerProvider;
using UnityEngine;
using System.Threading.Tasks;
using UnityEngine.UI;

namespace Gemini
{
  /// <summary>
  /// GuardianIconListDialogPanelはGuardianIconListDialogにシュッと出るパネル
  /// GuardianIconListDialogはダイアログを表示し, 中のGuardianIconListDialogPanel表示
  /// </summary>
  public class GuardianIconListDialogPanel : SelectedIconListDialogPanel<GuardianIconListDialog, GuardianIconListDialog.ShowParameterType, GuardianList, GuardianIcon>
  {
    GuardianList _guardianList = null;

    protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
    {
      if (ScreenUtil.ScreenIsWiderAspectThanDefault())
      {
        this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
      }
      Title = "ガーディアン選択";

      if (_guardianList != null)
        return;

      _guardianList = await ListPrefabCache.Instance.DeployGuardianList(this, new ListLayoutOption() { Width = (int)rectTransform.rect.width }, rectTransform);
    }

    /// <summary>
    /// Adds the remove icon only when a guardian is already set; tapping it reports null, meaning
    /// clear the slot.
    /// </summary>
    public void CreateEmptyIcon(GuardianEntity guardian)
    {
      if (guardian == null)
      {
        return;
      }

      var guardianEmptyIcon = _guardianList.AddRemoveIcon();
      guardianEmptyIcon.Initialize();
      guardianEmptyIcon.OnClick = () => {
        OnRefresh?.Invoke(null);
      };
    }

    public async Task CreateGuardianEditIcons(GuardianEntity guardian)
    {
      // 現在編成済みのキーのリストをとってくる
      var currentPartyNum = ServerProvider.Model.Party.ActivePartyNumber;
      // Gathers the guardian kinds (GuardianId, not the owned copy's id) placed in the active
      // party's squads; the kind of the guardian being replaced is dropped once, so its slot may
      // take that kind again.
      var squads = PartyService.Instance.GetSquads(currentPartyNum);
      var guardianIds = new List<long>(); // すでに使われているGuardianのIDリスト
      foreach(var squad in squads)
      {
        if(squad.PlayerGuardianId.HasValue)
        {
          long id = GuardianService.Instance.GetGuarianId(squad.PlayerGuardianId.Value);
          guardianIds.Add(id);
        }
      }

      if (guardian != null)
      {
        guardianIds.Remove(guardian.GuardianId.Value);
      }

      await ServerProvider.Model.Guardian.GetAllGuardians().BufferEach((entity, _) => {
        var icon = _guardianList.AddIcon(entity, GuardianIcon.UsingSituation.EquipSelect);
        icon.UseWideFrameOnSelect = true;
        // A copy whose kind is already in the party is disabled unless that very copy sits in a
        // squad. Example: squads hold copy 7 of kind 100 and nothing is being replaced; owned
        // copies 7 and 9 of kind 100 leave 7 clickable and 9 disabled.
        if (guardianIds.Contains(entity.GuardianId.Value))
        {
          bool isInSquad = false;
          foreach (var squad in squads)
          {
            if (squad.PlayerGuardianId == entity.PlayerGuardianId)
            {
              isInSquad = true;
              break;
            }
          }

          if (!isInSquad)
          {
            icon.SetInteractable(false);
            return true;
          }
        }

        icon.OnClick = (__) => {
          // Selecting by PlayerGuardianId highlights the tapped icon before the choice is
          // reported.
          _guardianList.Select(entity.PlayerGuardianId.ToString());
          OnRefresh?.Invoke(icon);
        };
        return true;
      }, 20);
    }

    /// <summary>
    /// Lists every owned copy of the base guardian's kind, with the base copy first. The base copy,
    /// locked copies and copies in any squad of any party are disabled; the rest report a tap as
    /// the chosen material.
    /// </summary>
    public async Task CreateGuardianEnhanceIcons(GuardianEntity baseGuardian)
    {
      var squads = PartyService.Instance.GetAllSquads();
      var playerGuardianIds = squads.Where(x => x.PlayerGuardianId != null).Select(squad => squad.PlayerGuardianId.Value).Distinct().ToList();

      await ServerProvider
        .Model.Guardian
        .GetAllGuardians()
        .FindAll(x => x.GuardianId == baseGuardian.GuardianId)
        .OrderBy(g => g.PlayerGuardianId == baseGuardian.PlayerGuardianId ? 0 : 1)
        .ToList()
        .BufferEach((entity, _) => {
          var icon = _guardianList.AddIcon(entity, GuardianIcon.UsingSituation.EnhanceSelect);

          if (entity.PlayerGuardianId == baseGuardian.PlayerGuardianId)
          {
            icon.SetInteractable(false);
          }
          else if (playerGuardianIds.Contains(entity.PlayerGuardianId.Value) || entity.IsLock)
          {
            icon.SetInteractable(false);
          }
          else
          {
            icon.OnClick = (__) => { OnRefresh?.Invoke(icon); };
          }
          return true;
        }, 20);
    }

    public RemoveIcon AddRemoveIcon()
    {
      return _guardianList?.AddRemoveIcon();
    }

    /// <summary>
    /// 対象のガーディアンを選択状態にする
    /// </summary>
    /// <param name="guardian">対象のガーディアン</param>
    /// <returns>対象のガーディアンアイコン</returns>
    public GuardianIcon Select(GuardianEntity guardian)
    {
      return _guardianList?.Select(guardian);
    }

    /// <summary>
    /// 対象のガーディアンを選択解除する
    /// </summary>
    /// <param name="guardian">対象のガーディアン</param>
    public void Unselect(GuardianEntity guardian)
    {
      _guardianList?.Unselect(guardian);
    }

    /// <summary>
    /// 現在選択済みのガーディアンキーのリスト取得
    /// </summary>
    /// <returns>選択済みのガーディアンキーのリスト</returns>
    public List<long> GetSelectedKeys()
    {
      return _guardianList?.GetSelectedKeys();
    }

    /// <summary>
    /// Clears the icons and drops the list so the next deploy creates it again.
    /// </summary>
    protected override void OnPanelUndeploy()
    {
      _guardianList?.Clear();
      _guardianList = null;
    }
  }
}

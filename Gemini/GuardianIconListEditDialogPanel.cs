/*
 * Lets the player choose the guardian for one squad from the owned guardians, either for the
 * player's own squads or for guest squads. The first deploy builds the guardian list and the
 * filter, wires the buttons and subscribes to two reactive properties. Changing CurrentSquadNumber
 * runs RefreshList, which finds that squad's guardian, shows or hides the remove icon and writes
 * the guardian into CurrentSelectGuardianEntity; that change refreshes the detail panel.
 * CreateGuardianEditIcons rebuilds every icon and then sorts and refreshes. OK reports the chosen
 * icon through OnRefresh, and the remove icon reports null.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using System;
using UniRx;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using System.Linq;
using GeServerAgent.Model.Entity;
using static GeServerAgent.ServerProvider;
using static GeServerAgent.ServerProvider.Model;
using GeServerAgent;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Squad;

namespace Gemini
{
  public class GuardianIconListEditDialogPanel : SelectedIconListDialogPanel<GuardianIconListEditDialog, GuardianIconListEditDialog.ShowParameterType, GuardianList, GuardianIcon>
  {
    [SerializeField]
    private Button okButton;
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button rightButton;
    [SerializeField]
    private Button leftButton;
    [SerializeField]
    private Text squadNumber;
    [SerializeField]
    private GuardianIconListEditDetailPanel guardianIconListEditDetailPanel;
    private GuardianIcon currentSelectGuardian;
    private GuardianList _guardianList;
    private ListFilterComponent _listFilterComponent;
    private RemoveIcon emptyIcon;
    private bool isGuest;
    /// <summary>
    /// Read once, when the component is created, and used as the upper bound for wrapping in
    /// SetSquadNumber.
    /// </summary>
    private int SquadMaxValue = PlayerService.Instance.GetMaxSquadNumber();
    public ReactiveProperty<GuardianEntity> CurrentSelectGuardianEntity = new ReactiveProperty<GuardianEntity>();
    public ReactiveProperty<int> CurrentSquadNumber = new ReactiveProperty<int>();
    private List<GuardianIcon> GuardianIcons = new List<GuardianIcon>();

    protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
    {
      if (ScreenUtil.ScreenIsWiderAspectThanDefault())
      {
        gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
      }

      Title = "ガーディアン選択";
      // When the list already exists, the handlers and subscriptions below are already in place,
      // so they are not added again. OnPanelUndeploy sets the list to null, so the next deploy
      // rebuilds everything.
      if (_guardianList != null) return;
      var listLayoutOption = new ListLayoutOption()
      {
        Width = (int)rectTransform.rect.width,
        ListSpacing = new Vector2(20f, 20f)
      };
      _guardianList = await SingletonMonoBehaviour<Resource.Cache.ListPrefabCache>.Instance.DeployGuardianList(this, listLayoutOption, rectTransform);
      // Marks the chosen icon as selected, using its player guardian id as the key, then reports
      // it. The value passed may be null if nothing was clicked since the last rebuild.
      okButton.OnClick(_ =>
      {
        if (currentSelectGuardian != null) _guardianList.Select(currentSelectGuardian.Guardian.PlayerGuardianId.ToString());
        OnRefresh?.Invoke(currentSelectGuardian);
      });
      closeButton.OnClick(_ => _parentDialog.Hide());
      CurrentSelectGuardianEntity.Subscribe(async (guardian) =>
      {
        await guardianIconListEditDetailPanel.RefreshGuardian(guardian);
      });

      // Each new squad number updates the squad label and reloads the squad's guardian through
      // RefreshList.
      CurrentSquadNumber.Subscribe(number =>
      {
        squadNumber.text = PartyService.Instance.GetSquadName(number, isGuest);
        RefreshList();
      });
      // Opens an editable detail view of the player guardian. A null guardian is ignored.
      guardianIconListEditDetailPanel.DetailButtonOnClick = guardian =>
      {
          if (guardian == null)
          {
              return;
          }
          SceneModel.View.ShowDialog(new DetailDialogArgs
          {
              dataId = (long)guardian.PlayerGuardianId,
              dataType = DetailDataType.PlayerGuardian,
              editable = true
          });
      };

      // Steps one squad forward or back; SetSquadNumber wraps past either end.
      rightButton.OnClick(_ => SetSquadNumber(CurrentSquadNumber.Value + 1));
      leftButton.OnClick(_ => SetSquadNumber(CurrentSquadNumber.Value - 1));
      if (_listFilterComponent == null)
      {
        _listFilterComponent = await SingletonMonoBehaviour<Resource.Cache.ListPrefabCache>.Instance.DeployListFilter(this, new LayoutOption(){ MarginLeft = 480, MarginTop = 60 });
      }
    }

    /// <summary>
    /// isGuest is set first because setting CurrentSquadNumber runs the subscription, which reads
    /// isGuest for the squad name and in RefreshList. Assigning the same number as before raises no
    /// change, so the list is not refreshed from here in that case.
    /// </summary>
    public void Initialize(GuardianIconListEditDialog.ShowParameterType param)
    {
      isGuest = param.IsGuest;
      CurrentSelectGuardianEntity.Value = param.BaseGuardian;
      CurrentSquadNumber.Value = param.BaseSquadEntity.SquadNumber;
    }

    /// <summary>
    /// Needs the filter component and the list to be deployed. The stored sort is looked up by this
    /// class's name, and RarityDesc is used when none is stored.
    /// </summary>
    public void InitializeGuardianList()
    {
      _listFilterComponent.Reset(PlayerDataType.Guardian, null);
      _listFilterComponent.OnApplySort = new System.Action<PlayerDataSortType>(ApplyGuardianSort);
      _listFilterComponent.OnApplyFilters = new System.Action<IEnumerable<PlayerDataFilterType>>(_guardianList.ApplyFilter);
      PlayerDataSortType currentSortType = _listFilterComponent.GetCurrentSortType(GetType().Name, PlayerDataSortType.RarityDesc);
      ApplyGuardianSort(currentSortType);
    }

    /// <summary>
    /// Wraps within 1..SquadMaxValue. With a maximum of 5, a value of 6 becomes 1 and a value of 0
    /// becomes 5.
    /// </summary>
    private void SetSquadNumber(int squadNumber)
    {
      if (squadNumber > SquadMaxValue)
      {
        CurrentSquadNumber.Value = 1;
      }
      else if (squadNumber < 1)
      {
        CurrentSquadNumber.Value = SquadMaxValue;
      }
      else
      {
        CurrentSquadNumber.Value = squadNumber;
      }
    }

    /// <summary>
    /// Squad numbers are 1-based, so guest squad n is read at index n - 1. Outside guest mode the
    /// squads come from the active party.
    /// </summary>
    private void RefreshList()
    {
      List<SquadEntity> squadEntityList;
      if (isGuest)
      {
        SquadEntity squadEntity = GuestSquad.GetGuestSquads()[CurrentSquadNumber.Value - 1];
        squadEntityList = new List<SquadEntity>()
        {
          squadEntity
        };
      }
      else
      {
        int activePartyNumber = PartyService.Instance.ActivePartyNumber;
        squadEntityList = PartyService.Instance.GetSquads(activePartyNumber);
      }
      foreach (GeServerAgent.Model.Entity.ViewModel.Squad.SquadEntity squadEntity in squadEntityList)
      {
        if (squadEntity.SquadNumber == CurrentSquadNumber.Value)
        {
          GuardianEntity guardian = squadEntity.GetGuardian();
          // An existing remove icon is shown only while the squad has a guardian. Otherwise the
          // icon is created the first time it is needed and moved to the front of the list.
          if (emptyIcon != null) emptyIcon.gameObject.SetActive(guardian != null);
          else if (guardian != null)
          {
            CreateEmptyIcon(guardian);
            emptyIcon.transform.SetAsFirstSibling();
          }
          // Null when the squad is empty, which also clears the detail panel through the
          // subscription.
          CurrentSelectGuardianEntity.Value = guardian;
          break;
        }
      }
      if (isGuest)
      {
        // In guest mode, the icon holding the squad's player guardian is tagged with the squad
        // number and every other icon is cleared. The HasValue check stops a missing id, whose
        // default is 0, from matching an icon whose id is 0.
        long? playerGuardianId = squadEntityList.FirstOrDefault<SquadEntity>(s => s.SquadNumber == CurrentSquadNumber.Value)?.PlayerGuardianId;
        foreach (GuardianIcon guardianIcon in GuardianIcons)
        {
          long iconPlayerGuardianId = (long)guardianIcon.Guardian.PlayerGuardianId;
          long valueOrDefault = playerGuardianId.GetValueOrDefault();
          if (iconPlayerGuardianId == valueOrDefault & playerGuardianId.HasValue)
            guardianIcon.SetSquadNumberAndRefresh(new int?(CurrentSquadNumber.Value));
          else
            guardianIcon.SetSquadNumberAndRefresh();
        }
      }
    }

    /// <summary>
    /// Does nothing for a null guardian. Clicking the remove icon reports null through OnRefresh
    /// and clears both selection fields.
    /// </summary>
    public void CreateEmptyIcon(GuardianEntity guardian)
    {
      if (guardian == null)
        return;
      emptyIcon = null;
      emptyIcon = _guardianList.AddRemoveIcon();
      emptyIcon.Initialize();
      emptyIcon.OnClick = () =>
      {
        Action<GuardianIcon> onRefresh = this.OnRefresh;
        if (onRefresh != null)
          onRefresh(null);
        CurrentSelectGuardianEntity.Value = null;
        currentSelectGuardian = null;
      };
    }

    /// <summary>
    /// Hides the grid while it rebuilds. Outside guest mode it collects the guardian ids (not the
    /// player guardian ids) in use across the active party, minus the passed guardian's id. For
    /// example, if a squad holds player guardian 101 with guardian id 7, another owned copy 205
    /// with id 7 is made non-interactive, while 101 itself stays selectable.
    /// </summary>
    public async Task CreateGuardianEditIcons(GuardianEntity guardian)
    {
      _guardianList.ListBody.GridLayoutGroup.gameObject.SetActive(false);
      _guardianList.Clear();
      currentSelectGuardian = null;
      CreateEmptyIcon(guardian);
      List<SquadEntity> squads = new List<SquadEntity>();
      List<long> guardianIds = new List<long>();
      if (isGuest)
        squads = GuestSquad.GetGuestSquads();
      else
      {
        int activePartyNumber = PartyService.Instance.ActivePartyNumber;
        squads = PartyService.Instance.GetSquads(activePartyNumber);
        guardianIds = squads.Where<SquadEntity>(s => s.PlayerGuardianId.HasValue).Select<SquadEntity, long>(s =>  GuardianService.Instance.GetGuarianId(s.PlayerGuardianId.Value)).Distinct<long>().ToList<long>();
        if (guardian != null)
          guardianIds.Remove((long) guardian.GuardianId);
      }
      var ownerGuardians = Model.Guardian.GetAllGuardians();
      GuardianIcons.Clear();
      await ownerGuardians.BufferEach((entity, _) =>
      {
          var icon = _guardianList.AddIcon(entity, isGuest ? GuardianIcon.UsingSituation.EquipGuest : GuardianIcon.UsingSituation.EquipSelect);
          icon.UseWideFrameOnSelect = true;
          // Disabled icons get no click handler and are left out of GuardianIcons, so RefreshList
          // never tags them.
          if (!isGuest && guardianIds.Contains(entity.GuardianId.Value) && !squads.Any(s => s.PlayerGuardianId == (long)entity.PlayerGuardianId))
          {
              icon.SetInteractable(false);
              return true;
          }
          icon.OnClick = __ =>
          {
              CurrentSelectGuardianEntity.Value = icon.Guardian;
              _guardianList.Select(entity.PlayerGuardianId.ToString());
              currentSelectGuardian = icon;
          };
          GuardianIcons.Add(icon);
          return true;
      }, 20);
      // The sort runs only after every icon has been added. Then the grid is shown again, scrolled
      // to the top, and synced to the current squad.
      InitializeGuardianList();
      _guardianList.ListBody.GridLayoutGroup.gameObject.SetActive(true);
      _guardianList.ScrollToTop();
      RefreshList();
    }

    /// <summary>
    /// These pass straight through to the list and return null, or do nothing, when no list is
    /// deployed.
    /// </summary>
    public RemoveIcon AddRemoveIcon()
    {
      return _guardianList?.AddRemoveIcon();
    }

    public GuardianIcon Select(GuardianEntity guardian)
    {
      return _guardianList?.Select(guardian);
    }

    public void Unselect(GuardianEntity guardian)
    {
      _guardianList?.Unselect(guardian);
    }

    public List<long> GetSelectedKeys()
    {
      return _guardianList?.GetSelectedKeys();
    }

    protected override void OnPanelUndeploy()
    {
      _guardianList?.Clear();
      _guardianList = null;
      _listFilterComponent = null;
    }

    /// <summary>
    /// Wraps the single sort key in an array, as ApplyMultiSort expects.
    /// </summary>
    private void ApplyGuardianSort(PlayerDataSortType sortType)
    {
      _guardianList.ApplyMultiSort(new PlayerDataSortType[1]
      {
        sortType
      });
    }
  }
}

/*
 * Shows a vote section whose entries are guardians. OnDeploy gets the shared list filter from the
 * base, resets it for guardian vote data, creates the guardian list once and routes sorting and
 * filtering through this class. InitializeList applies the saved sort, builds vote entries from
 * the contents, and gives each a point refresh and a click that opens vote input. Once results are
 * announced, the click shows the closing message instead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Vote;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Vote;
using GeServerAgent.Model.Service;
using UnityEngine;

namespace Gemini
{
  public class VoteGuardianSectionLayer : VoteSectionLayer
  {
    private VoteWrapGuardianList _guardianList = null;

    [SerializeField] private VoteWrapGuardianList wrapGuardianListPrefab;

    public override bool UseFrameWindow => false;


    public void Bind(VotePageModel voteModel)
    {
    }

    public override void SetMask()
    {
      if (null != _guardianList && IsAnnouncedResult())
      {
        _guardianList.ListBody.SetMessageText(message);
      }
    }

    public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
    {
      await base.OnDeploy(deployer, layoutOption);
      _listFilter.Reset(PlayerDataType.VoteGuardian);

      if (null == _guardianList)
      {
        _guardianList = await this.wrapGuardianListPrefab
          .Deploy(this.wrapGuardianListPrefab, deployer, GetListLayoutOption(), transform);
      }

      _guardianList.ListBody.CellSize = new Vector2(110, 150);
      _guardianList.ListBody.SpaceSize = new Vector2(13, 17);
      // These callbacks go through this class's own methods rather than the list's, so a sort also
      // records the sort type on each entry.
      _listFilter.OnApplySort = ApplySort;
      _listFilter.OnApplyFilters = ApplyFilters;
    }

    protected override void InitializeList()
    {
      if (_guardianList == null)
      {
        return;
      }

      var guardians = Contents.Select(content => content.GuardianEntity);
      // The key is e.g. "VoteGuardianSectionLayer_Guardian". With no saved choice the default is
      // rarity descending. The sort is applied before the entries below are added.
      var currentSort = _listFilter.GetCurrentSortType(GetType().Name + "_Guardian",
        PlayerDataSortType.RarityDesc);
      ApplySort(currentSort);


      // The cast holds because VoteWrapGuardianList.InitializeGuardians creates only
      // VoteWrapGuardianListViewData entries.
      var wrapGuardianListViewData =
        _guardianList.InitializeGuardians(guardians, WrapGuardianListViewData.UsingSituationEnum.Vote)
          .Cast<VoteWrapGuardianListViewData>();

      // With no ticket the guardians are still listed but have no Action or click handler.
      var ticketId = VoteEventService.Instance.GetTicketId(Section.Id);
      if (null == ticketId)
      {
        return;
      }

      foreach (var data in wrapGuardianListViewData)
      {
        // Each iteration captures its own data and guardian. First finds the content the entry was
        // built from by matching guardian ids.
        var guardian = Contents.First(content => data.Guardian.GuardianId == content.GuardianEntity.GuardianId);
        data.Action = () =>
        {
          (data.Icon as VoteWrapGuardianIcon).SetPoint(guardian.PlayerVoteQuantity);
        };
        data.OnClick = d =>
        {
          if (IsAnnouncedResult())
          {
            SceneModel.View.ShowMessageDialog("確認", message);
            return;
          }

          var showArg = new VoteInputLayer.ShowArg
          {
            Section = this.Section,
            Content = guardian,
            VotedCount = guardian.PlayerVoteQuantity,
            TicketId = ticketId.Value,
            OnTaskComplete = (VoteEventService.VoteTaskResult result) =>
            {
              MainPanelVoteOnComplete?.Invoke(Section.Id);
              (data.Icon as VoteWrapGuardianIcon).SetPoint(result.PlayerTotalVoteValue);
              // Storing the new total keeps VotedCount correct the next time this icon is clicked.
              guardian.ChangeVoteQuantity(result.PlayerTotalVoteValue);
            },
          };
          VotePageModel.ShowVoteInput(SceneModel, showArg);
        };
      }
    }

    public override void OnUndeploy()
    {
      _listFilter = null;
      _guardianList.Clear();
      _guardianList = null;
    }


    protected void ApplySort(PlayerDataSortType sortType)
    {
      // Name ascending is passed together with the chosen type, and every entry then records the
      // chosen type.
      _guardianList.ApplyMutipleSort(new[] { PlayerDataSortType.NameAsc, sortType });
      foreach (var data in _guardianList.GetAllData())
      {
        data.SortType = sortType;
      }
    }

    protected void ApplyFilters(IEnumerable<PlayerDataFilterType> filters)
    {
      // The list turns the filter types into one predicate, which is then applied to the entries.
      var filterCallback = _guardianList.GetFilterCallbackByFilterTypes(filters);
      _guardianList.ApplyFilters((data) => filterCallback(data));
    }
  }
}

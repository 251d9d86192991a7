/*
 * Shows a vote section whose entries are accessories. OnDeploy runs the base deploy to get the
 * shared list filter, resets it for accessory vote data, creates the accessory list once and
 * points the filter's sort and filter callbacks at that list. When Initialize later calls
 * InitializeList, each content becomes a list entry with a point refresh, a click that opens vote
 * input, and a long click that opens the detail dialog.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Vote;
using GeServerAgent.Model.Entity.ViewModel.Vote;
using GeServerAgent.Model.Service;
using UnityEngine;

namespace Gemini
{
  public class VoteAccessorySectionLayer : VoteSectionLayer
  {
    private VoteWrapAccessoryList accessoryList = null;

    [SerializeField] private VoteWrapAccessoryList wrapAccessoryListPrefab;

    public override bool UseFrameWindow => false;

    public void Bind(VotePageModel voteModel)
    {
    }

    public override void SetMask()
    {
      // The message only appears once the list exists, so if Initialize runs before OnDeploy has
      // created it, nothing is shown.
      if (accessoryList != null && IsAnnouncedResult())
      {
        accessoryList.ListBody.SetMessageText(message);
      }
    }

    public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
    {
      await base.OnDeploy(deployer, layoutOption);
      this._listFilter.Reset(PlayerDataType.VoteAccessory);
      // The list is deployed once and kept until OnUndeploy drops it, while cell and spacing sizes
      // are set again on every deploy.
      if (null == accessoryList)
      {
        accessoryList =
          await this.wrapAccessoryListPrefab.Deploy(this.wrapAccessoryListPrefab, deployer, GetListLayoutOption(),
            transform);
      }

      accessoryList.ListBody.CellSize = new Vector2(110, 150);
      accessoryList.ListBody.SpaceSize = new Vector2(13, 17);

      _listFilter.OnApplySort = accessoryList.ApplySort;
      _listFilter.OnApplyFilters = accessoryList.ApplyFilters;
    }

    protected override void InitializeList()
    {
      if (accessoryList == null)
      {
        return;
      }

      var accessories = Contents.Select(content => content.AccessoryEntity);

      // The saved sort is looked up under the type name plus a suffix, e.g.
      // "VoteAccessorySectionLayer_Accessory". None means no saved choice and falls back to type,
      // then highest rarity, then name.
      var currentSort =
        _listFilter.GetCurrentSortType((GetType().Name) + "_Accessory", PlayerDataSortType.None);
      if (currentSort == PlayerDataSortType.None)
      {
        accessories = accessories
          .OrderBy(a => a.AccessoryType as object)
          .ThenByDescending(a => a.Rarity)
          .ThenBy(a => a.AccessoryName);
      }
      else
      {
        accessoryList.ApplySort(currentSort);
      }

      var wrapAccessoryListViewData = accessoryList.InitializeAccessories(accessories,
        WrapAccessoryListViewData.UsingSituationEnum.Vote);

      // Without a ticket the entries stay listed but get no Action or click handlers.
      var ticketId = VoteEventService.Instance.GetTicketId(Section.Id);
      if (null == ticketId)
      {
        return;
      }

      foreach (var data in wrapAccessoryListViewData)
      {
        // Each foreach iteration captures its own data and accessory, so every closure below acts
        // on its own entry.
        var accessory = Contents.First(content => data.Accessory.AccessoryId == content.AccessoryEntity.AccessoryId);
        data.Action = () =>
        {
          (data.Icon as VoteWrapAccessoryIcon).SetPoint(accessory.PlayerVoteQuantity);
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
            Content = accessory,
            VotedCount = accessory.PlayerVoteQuantity,
            TicketId = ticketId.Value,
            OnTaskComplete = (VoteEventService.VoteTaskResult result) =>
            {
              MainPanelVoteOnComplete?.Invoke(Section.Id);
              (data.Icon as VoteWrapAccessoryIcon).SetPoint(result.PlayerTotalVoteValue);
              // The icon and the content are both updated, so the next click opens vote input with
              // the new total as VotedCount.
              accessory.ChangeVoteQuantity(result.PlayerTotalVoteValue);
            },
          };
          VotePageModel.ShowVoteInput(SceneModel, showArg);
        };
        data.OnLongClick = d => SceneModel.View.ShowDialog(new DetailDialogArgs
        {
          dataId = (long)d.Accessory.AccessoryId,
          playerUnitIdForAccessory = null,
          dataType = DetailDataType.Accessory,
          editable = false,
        });
      }
    }

    public override void OnUndeploy()
    {
      _listFilter = null;
      // Dropping the reference makes the next OnDeploy deploy a new list.
      accessoryList.Clear();
      accessoryList = null;
    }
  }
}

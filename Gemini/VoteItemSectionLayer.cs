/*
 * Shows a vote section whose entries are items. It builds no list filter. The item list is
 * deployed once and filled in a fixed order of type, highest rarity, then name. Each icon shows
 * the player's vote count, and a click opens vote input, or shows the closing message once results
 * are announced.
 */
using System.Linq;
using System.Threading.Tasks;
using Gemini.Vote;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using UnityEngine;

namespace Gemini
{
  public class VoteItemSectionLayer : VoteSectionLayer
  {
    private VoteItemList itemList = null;

    [SerializeField] private VoteItemList itemListPrefab;

    public override bool UseFrameWindow => false;

    public void Bind(VotePageModel voteModel)
    {
    }

    public override void SetMask()
    {
      if (itemList != null && IsAnnouncedResult())
      {
        itemList.ListBody.SetMessageText(this.message);
      }
    }

    public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
    {
      // There is no base.OnDeploy call here, so no list filter exists for items and only the order
      // below applies.
      if (null == itemList)
      {
        this.itemList = await this.itemListPrefab.Deploy(this.itemListPrefab, deployer, GetListLayoutOption(),
          transform);
      }

      itemList.ListBody.CellSize = new Vector2(110, 150);
      itemList.ListBody.SpaceSize = new Vector2(13, 17);
    }

    protected override void InitializeList()
    {
      if (itemList == null)
      {
        return;
      }

      // This check comes before the loop, so without a ticket no item icons are added at all.
      var ticketId = VoteEventService.Instance.GetTicketId(Section.Id);
      if (null == ticketId)
      {
        return;
      }

      // Boxing ItemType to object sorts it with the default comparer. Ties go to higher rarity
      // first, then to the name.
      foreach (var content in Contents.OrderBy(con => con.ItemEntity.ItemType as object)
        .ThenByDescending(con => con.ItemEntity.Rarity)
        .ThenBy(con => con.ItemEntity.Name))
      {
        var icon = this.itemList.AddIcon(content.ItemEntity, content.PlayerVoteQuantity);
        icon.ItemIcon.OnClick = _ =>
        {
          if (IsAnnouncedResult())
          {
            SceneModel.View.ShowMessageDialog("確認", message);
            return;
          }

          var showArg = new VoteInputLayer.ShowArg
          {
            Section = this.Section,
            Content = content,
            VotedCount = content.PlayerVoteQuantity,
            TicketId = ticketId.Value,
            OnTaskComplete = (VoteEventService.VoteTaskResult result) =>
            {
              MainPanelVoteOnComplete?.Invoke(Section.Id);
              // The icon and the content both take the server's total, so later clicks start from
              // the updated count.
              icon.SetQuantity(result.PlayerTotalVoteValue);
              content.ChangeVoteQuantity(result.PlayerTotalVoteValue);
            },
          };
          VotePageModel.ShowVoteInput(SceneModel, showArg);
        };
      }
    }

    private void OnTaskComplete(VoteEventService.VoteTaskResult result)
    {
    }


    public override void OnUndeploy()
    {
      this.itemList.Clear();
      this.itemList = null;
    }
  }
}

/*
 * Shows a vote section whose entries are mobs, using a list that is serialized on the layer
 * instead of deployed. Deploying only initializes that list. InitializeList then adds icons one by
 * one in ContentId order. Each click opens vote input, passing the clicked image, or shows the
 * closing message once results are announced.
 */
using System.Linq;
using System.Threading.Tasks;
using Gemini.Vote;
using GeServerAgent.Model.Service;
using UnityEngine;

namespace Gemini
{
  public class VoteMobSectionLayer : VoteSectionLayer
  {
    [SerializeField] private VoteMobList mobList;

    public override bool UseFrameWindow => false;


    public void Bind(VotePageModel voteModel)
    {
    }

    public override void SetMask()
    {
      if (mobList != null && IsAnnouncedResult())
      {
        mobList.SetMessageText(message);
      }
    }

    /// <summary>
    /// The list is a serialized child, so deploy only initializes it and completes synchronously
    /// without a list filter.
    /// </summary>
    public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
    {
      mobList.Initialize();
      return Task.CompletedTask;
    }

    /// <summary>
    /// Because this is async void, Initialize regains control at the first await. The icons then
    /// arrive one at a time, in ContentId order, as each AddIcon finishes.
    /// </summary>
    protected override async void InitializeList()
    {
      var ticketId = VoteEventService.Instance.GetTicketId(Section.Id);
      if (null == ticketId)
      {
        return;
      }

      var model = SceneModel.FindModel<VotePageModel>();

      foreach (var content in Contents.OrderBy(c => c.ContentId))
      {
        var icon = await mobList.AddIcon(content.MobEntity, content.PlayerVoteQuantity, model);

        // The clicked image object is forwarded as the vote input's sprite.
        icon.OnClick = imageGameObject =>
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
            sprite = imageGameObject,
            OnTaskComplete = (VoteEventService.VoteTaskResult result) =>
            {
              MainPanelVoteOnComplete?.Invoke(Section.Id);
              icon.SetQuantity(result.PlayerTotalVoteValue);
              content.ChangeVoteQuantity(result.PlayerTotalVoteValue);
            },
          };
          VotePageModel.ShowVoteInput(SceneModel, showArg);
        };
      }
    }

    public override void OnUndeploy()
    {
      // The serialized list reference is kept and only emptied, so the next deploy can initialize
      // it again.
      mobList.Clear();
    }
  }
}

/*
 * Section layer for sound vote entries. Deploy prepares the sound list. InitializeList loads the
 * sound album atlas, then adds one icon per content in ascending content id order. Clicking an
 * icon shows a message once results are announced; otherwise it opens the vote input. On
 * completion it notifies the main panel and updates the icon and content with the returned total.
 */
using System.Linq;
using System.Threading.Tasks;
using Gemini.Vote;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Vote;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class VoteSoundSectionLayer : VoteSectionLayer
    {
        [SerializeField] private VoteSoundList soundList;
        public override bool UseFrameWindow => false;

        public void Bind(VotePageModel voteModel)
        {
        }

        public override void SetMask()
        {
            // The result message is put over the list only once results are announced.
            if (soundList != null && IsAnnouncedResult())
            {
                soundList.SetMessageText(message);
            }
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            soundList.Initialize();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and icons may appear after the call has
        /// returned.
        /// </summary>
        protected override async void InitializeList()
        {
            // 消費投票チケットを取得
            var ticketId = VoteEventService.Instance.GetTicketId(Section.Id);
            // A section with no ticket leaves the list empty, since icons are added only after
            // this check.
            if (!ticketId.HasValue) {
                return;
            }
            
            var settingAtlas = new SoundAlbumAtlasSetting();
            
            var args = SceneModel.FindModel<HomeModel>();
            
            // The atlas is loaded with the home model before any icon is created, because each
            // icon is given the atlas.
            await settingAtlas.Initialize(args);
            
            var model = SceneModel.FindModel<VotePageModel>();
            
            // コンテンツIdの昇順にソート
            foreach (var content in Contents.OrderBy(c => c.ContentId)) {
                
                // 投票数
                var count = content.PlayerVoteQuantity;
                
                // model.OnViewing is the page model callback that the main panel uses to flag that
                // a sound was viewed.
                var icon = soundList.AddIcon(content.SoundEntity, count, settingAtlas, model.OnViewing, SceneModel);

                icon.OnClick = (imageGameObject) =>
                {
                    // Checked at click time, not when the list is built, so icons built before the
                    // announcement still show the message.
                    if (IsAnnouncedResult())
                    {
                        SceneModel.View.ShowMessageDialog("確認", message);
                        return;
                    }

                    var arg = new VoteInputLayer.ShowArg
                    {
                        Section = Section,
                        Content = content,
                        VotedCount = content.PlayerVoteQuantity,
                        TicketId = ticketId.Value,
                        sprite = imageGameObject,
                        OnTaskComplete = (result) =>
                        {
                            // Notifies the main panel first, then sets the icon and content to the
                            // returned total so the next vote starts from it.
                            MainPanelVoteOnComplete?.Invoke(Section.Id);
                            icon.SetQuantity(result.PlayerTotalVoteValue);
                            content.ChangeVoteQuantity(result.PlayerTotalVoteValue);
                        }
                    };
                    VotePageModel.ShowVoteInput(SceneModel, arg);
                };
            }
        }

        public override void OnUndeploy()
        {
            soundList.Clear();
        }
    }
}

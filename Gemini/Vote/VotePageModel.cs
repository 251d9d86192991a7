/*
 * Supplies data and actions to the vote page. RegisterContents turns the server's vote ranking
 * into a map from section to its contents, and attaches the player's own vote count to each entry.
 * MakeRankDialog deploys the ranking dialog on its first call, then reuses that instance and shows
 * it with this map. ShowVoteInput switches the scene's view layer before raising OnVoteInput.
 * GetMobIconSprite gets an icon sprite from the cache and falls back to an async load.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Mob;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Vote;
using GeServerAgent.Model.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini.Vote
{
    public class VotePageModel : PageModelBase
    {
        /// <summary>
        /// Serialized dialog used as the source for deployment; the live instance is kept in
        /// _rankingDialog.
        /// </summary>
        [SerializeField]
        private VoteEventRankingDialog RankingDialog;
        private VoteEventRankingDialog _rankingDialog;

        public Action<VoteInputLayer.ShowArg> OnVoteInput;
        public Action OnViewing;

        public bool isViewing;

        public async Task<Sprite> GetMobIconSprite(string path)
        {
            // The ".png" extension is stripped from the path, so "mob/a.png" becomes "mob/a".
            var asset = ExtraIconImageSetting.CreateInstance(path.Replace(".png", string.Empty));
            var sprite = asset.GetCachedSprite();
            if (sprite == null)
            {
                // The sprite is loaded only on a cache miss.
                sprite = await asset.Load(true);
            }

            return sprite;
        }

        public void ShowVoteInput(SceneModel model, VoteInputLayer.ShowArg showArg)
        {
            // The layer is set through LayerFlagWithoutHistory before listeners run, so the switch
            // is not written to history.
            model.View.LayerFlagWithoutHistory = ViewLayerFlagName.VoteInput;

            OnVoteInput?.Invoke(showArg);
        }

        public void RegisterExceptionEvent(bool register)
        {

        }

        public override void Initialize(SceneModel model)
        {
            
        }

        public override void Finalize(SceneModel model)
        {
            
        }

        /// <summary>
        /// Walks each ranking entry in gameData.VoteRankingList in order. Entries whose section id
        /// has no known section type are skipped. Each remaining entry becomes one content entity,
        /// added to the set for its section.
        /// </summary>
        public async Task<Dictionary<VoteEventSectionEntity, HashSet<VoteEventSectionContentEntity>>> RegisterContents()
        {
            var gameData = await VoteEventService.Instance.GetVoteData();
            var registrableSections = new Dictionary<VoteEventSectionEntity, HashSet<VoteEventSectionContentEntity>>();
            var sections = VoteEventService.Instance.GetCurrentVoteEventSection();

            foreach(var resultItem in gameData.VoteRankingList)
            {
                var sectionType = VoteEventService.Instance.GetSectionType(resultItem.SectionId);
                if (!sectionType.HasValue)
                {
                    continue;
                }

                var section = sectionType.Value;
                // Only the field that matches the section type is filled; for a Guardian entry,
                // for example, all the others stay null.
                var unitEntity = section == VoteSectionType.Character ? GetUnitEntity(resultItem.SubId) : null;
                var guaridianEntity = section == VoteSectionType.Guardian ? GetGuardianEntity(resultItem.SubId) : null;
                var accessoryEntity = section == VoteSectionType.Accessory ? GetAccessoryEntity(resultItem.SubId) : null;
                var itemEntity = section == VoteSectionType.Item ? GetItemEntity(resultItem.ItemType, resultItem.SubId) : null;
                var soundTrack = section == VoteSectionType.SoundTrack ? resultItem.SoundEntity : null;
                var mobEntity = section == VoteSectionType.Enemy ? resultItem.MobEntity : null;

                // Sections are looked up by Id, not by reference, so several entries with the same
                // SectionId share one key.
                var addedSection = registrableSections.Keys?.Any() == true ? registrableSections.Keys.FirstOrDefault(x => x.Id == resultItem.SectionId) : null;
                var playerVoteData = gameData.PlayerVoteDataList.FirstOrDefault(data => data.SectionId == resultItem.SectionId && data.ContentId == resultItem.ContentId);
                // A player who has no vote for this section and content gets 0.
                var playerVoteQuantity = playerVoteData == null ? 0 : playerVoteData.Quantity;

                if (addedSection != null)
                {
                    registrableSections[addedSection].Add(new VoteEventSectionContentEntity(resultItem.ContentId, resultItem.Quantity, playerVoteQuantity, unitEntity, guaridianEntity, accessoryEntity, itemEntity, soundTrack, mobEntity));
                }
                else
                {
                    // First throws if the section id is not among the current vote event sections.
                    // A section is thus added only when its first entry is met.
                    registrableSections.Add(sections.First(sec => sec.Id == resultItem.SectionId), new HashSet<VoteEventSectionContentEntity>() { new VoteEventSectionContentEntity(resultItem.ContentId, resultItem.Quantity, playerVoteQuantity, unitEntity, guaridianEntity, accessoryEntity, itemEntity, soundTrack, mobEntity) });
                }
            }

            return registrableSections;
        }

        private UnitEntity GetUnitEntity(long unitId)
        {
            var entity = UnitService.Instance.CreateEmptyUnitEntity(unitId, 1, 1);
            // PlayerUnitId is set equal to UnitId; for example, unit 1001 gets PlayerUnitId 1001.
            entity.PlayerUnitId.Value = entity.UnitId.Value;
            return entity;
        }

        private GuardianEntity GetGuardianEntity(long guardianId)
        {
            return GuardianService.Instance.MakeEmptyGuardianEntity(guardianId);
        }

        private AccessoryEntity GetAccessoryEntity(long accessoryId)
        {
            var entity = AccessoryService.Instance.MakeAccessory(accessoryId, 0);
            // In the same way, PlayerAccessoryId is set equal to AccessoryId.
            entity.PlayerAccessoryId.Value = entity.AccessoryId.Value;
            return entity;
        }

        private BaseItemEntity GetItemEntity(ItemType itemType, long itemId)
        {
            return ItemService.Instance.GetMasterItem(itemType, itemId, 0);
        }

        public async Task MakeRankDialog(IDeployerComponent deployer, Dictionary<VoteEventSectionEntity, HashSet<VoteEventSectionContentEntity>> voteContents, long voteSectionId)
        {
            // The dialog is deployed only once; later calls reuse the cached instance.
            if (_rankingDialog == null)
            {
                _rankingDialog = await DialogComponentBase<VoteEventRankingDialog.ShowParameter>.DeployAsDialog(RankingDialog, deployer, null, null);
            }

            // Show receives the new parameters before Initialize runs on the dialog.
            _rankingDialog.Show(new VoteEventRankingDialog.ShowParameter(voteContents, voteSectionId));
            _rankingDialog.Initialize();
        }
    }
}

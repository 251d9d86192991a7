/*
 * Lists the facility-type seafood of one fishing zone and opens a detail dialog for an item.
 * Deploy scales the panel for wide screens, sets the title and creates the seafood list once. It
 * also makes the model's close event hide the panel and routes the close button to the model.
 * Refresh clears the list and awaits the zone's seafood from FishService. It adds an icon for each
 * facility item, ordered by id, then shows the panel. Clicking an icon highlights it and deploys a
 * FishingDetailDialog with that item and the filtered list.
 */
namespace Gemini
{
    using GeServerAgent.Model.Entity.ViewModel.Area;
    using static GeServerAgent.Model.Service.AreaService;
    using static GeServerAgent.Model.Service.AreaGroupService;
    using FishService = GeServerAgent.Model.Service.FishService;
    using static Gemini.SceneModel;
    using System;
    using System.Linq;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;
	using Resource.Cache;
	using GeServerAgent.Model.Entity.ViewModel.Fishing;
	using UnityEngine.Events;
	using static GeServerAgent.Model.Service.QuestService;
    using GeServerAgent.Model.Entity.Define;

    public class FishingAreaZoneDetailDialogPanel
        : DialogPanelBase<FishingAreaDialog, FishingAreaDialog.ShowParameter>
    {
        [SerializeField]
        private Button closeButton;
        private FishingSeafoodList _seafoodList;

        public override bool UseDialogFrame => true;

        protected override async global::System.Threading.Tasks.Task OnPanelDeploy(
            IDeployerComponent deployer,
            LayoutOption layoutOption)
        {
            // Wider than 16:9 shrinks the panel by the wide-screen scale.
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                // This assigns the scale rather than multiplying it, so the prefab's own scale is
                // replaced.
                this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }
            this.Title = "釣り情報";
            if (this._seafoodList == null)
            {
                var listLayoutOption = new ListLayoutOption()
                {
                    MarginTop = 73,
                    MarginLeft = 45,
                    MarginBottom = 106,
                    Width = 679,
                    SpacingScrollbarForSide = 12,
                    StretchHeight = true,
                };
                this._seafoodList = await ListPrefabCache.Instance.DeploySeafoodList(this, listLayoutOption);
            }

            var fishingModel = this.SceneModel.FindModel<FishingModel>();

            // Both the close button and the parent dialog's hide go through CloseDialog, so both
            // end here by deactivating this panel.
            fishingModel.OnCloseDialog.Subscribe(_ =>
            {
                this.gameObject.SetActive(false);
            }).AddTo(this);

            closeButton.OnClick(_ =>
            {
                fishingModel.CloseDialog();
            });

        }


        public async global::System.Threading.Tasks.Task Refresh(long zoneId)
        {
            // Old icons are cleared and the empty text hidden before the await, so the list stays
            // blank while the seafood loads.
            this._seafoodList.Clear();
            this._seafoodList.ListBody.DeactivateEmptyText();
            var _seafoods =
            await FishService.Instance.GetSeafoodsInFishingZone(zoneId);

            // Keeps only facility items, ordered by id; the earlier ordering by type is superseded
            // by the second OrderBy.
            var seafoods = _seafoods.OrderBy(seafood => seafood.ItemType).OrderBy(seafood =>
            (int)seafood.ItemType == (int)ItemType.施設 ? seafood.Id : long.MaxValue).ToList().FindAll(it => (int)it.ItemType == (int)ItemType.施設);

            foreach (var seafood in seafoods)
            {
                // Every item here has already passed the FindAll filter, so this check admits all
                // of them.
                if ((int)seafood.ItemType == (int)ItemType.施設)
                {
                    var icon = this._seafoodList.AddIcon(seafood, false);
                    icon.UseWideFrameOnSelect = true;
                    icon.OnClick = async _seafood =>
                    {
                        this._seafoodList.Select(_seafood.Id.ToString());
                        FishingDetailDialog fishingDetailDialog = await FishingPagePrefabCache.Instance.DeployFishingDetailDialog(this);
                        // Here seafood is this icon's own loop item, the same entity the click
                        // passes in as _seafood. The detail dialog also receives the whole
                        // filtered list.
                        var param = new FishingDetailDialog.ShowParameter()
                        {
                            fishingSeafoodEntity = seafood,
                            closeAction = () =>
                            {
                                // Closing the detail dialog hides the whole area dialog, not just
                                // this panel.
                                this._parentDialog.Hide();
                            },
                            seafoodsList = seafoods
                        };
                        fishingDetailDialog.Show(param);
                    };
                }
            }
            // When no facility items were added, the empty text stays hidden, so an empty zone
            // shows a blank list.
            if (this._seafoodList.IsEmpty())
            {
                _seafoodList.ListBody.DeactivateEmptyText();
            }

            // Shown only after the list is rebuilt; the model's close event hides it again.
            this.gameObject.SetActive(true);
        }
        protected override void OnPanelUndeploy()
        {
        }

    }
}

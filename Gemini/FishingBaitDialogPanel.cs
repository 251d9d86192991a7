/*
 * Builds the bait-choosing panel inside its parent dialog. On deploy it enlarges itself on screens
 * wider than 16:9, places a scrolling bait list from the list cache, fills it and wires the close
 * button. Filling clears the list and adds an icon for each bait from FishService that has a
 * Quantity of at least one and IsShow() true. Clicking an icon sends that bait's Id and the
 * FishingModel's current zone to UpdateFishingStatus, re-reads the player's fishing status and
 * hides the dialog. OnShow repeats the fill so the list follows the service's current bait data.
 */
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class FishingBaitDialogPanel : DialogPanelBase<FishingBaitDialog, FishingBaitDialog.ShowParameter>
    {
        public class ShowParameter { }

        [SerializeField]
        private Button closeButton;

        private FishingBaitList _fishingBaitList;

        public override bool UseDialogFrame => true;

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = "餌変更";

            // 横長の解像度だった場合はスケールを大きくする
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }

            var listLayoutOption = new ListLayoutOption
            {
                Width = 508,
                MarginLeft = 45,
                MarginTop = 60,
                MarginBottom = 103,
                SpacingScrollbarForSide = 12,
            };

            // Awaiting the deploy guarantees _fishingBaitList exists before RefreshFishingBaitList
            // clears it and adds icons to it.
            _fishingBaitList = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployFishingBaitList(this, listLayoutOption, transform);
            RefreshFishingBaitList();

            closeButton.OnClick(_ =>
            {
                _parentDialog.Hide();
            });
        }

        private void RefreshFishingBaitList()
        {
            // The model is looked up once per refresh and captured by every icon's click handler;
            // fishingZoneId.Value is read only when an icon is clicked, so the zone current at
            // click time is sent.
            FishingModel fishingModel = SceneModel.FindModel<FishingModel>();
            var fishingBaits = FishService.Instance.GetFishingBaits();
            _fishingBaitList.Clear();
            foreach (FishingBaitEntity fishingBait in fishingBaits)
            {
                // A bait with Quantity 0 is skipped even when IsShow() is true, so baits that have
                // run out never get an icon.
                if (1 <= fishingBait.Quantity && fishingBait.IsShow())
                {
                    _fishingBaitList.AddIcon(fishingBait).OnClick = async (_fishingBait) =>
                    {
                        try
                        {
                            // Hiding and the status re-read happen only if the update call does
                            // not throw; on an exception the dialog stays open and the error goes
                            // to the shared handler.
                            await FishService.Instance.UpdateFishingStatus(_fishingBait.Id, fishingModel.fishingZoneId.Value);
                            fishingModel.ReadPlayerFishingStatus();
                            _parentDialog.Hide();
                        }
                        catch (Exception ex)
                        {
                            SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
                        }
                    };
                }
            }
            // Each rebuild returns the view to the first icon.
            _fishingBaitList.ScrollToTop();
        }

        public void OnShow()
        {
            RefreshFishingBaitList();
        }

        protected override void OnPanelUndeploy() { }
    }
}

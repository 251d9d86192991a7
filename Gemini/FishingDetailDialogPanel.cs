/*
 * Shows the detail page for one seafood, lets the player page through a seafood list, and lets
 * them move to a fishing zone where it appears. SetSeafood stores the parameters, finds the
 * current index by Id and runs RefreshSeafood. RefreshSeafood fills in the text, crowns and icon
 * and fetches the seafood's zones from FishService. ChangeDistrict spreads that zone list over the
 * fixed district buttons a page at a time, wrapping at both ends, and rebinds every visible
 * button. After confirmation, a district button updates the server with the current bait. On
 * success it stores the zone, hides the dialog and runs the close action.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using System;
using GeServerAgent.Model.Entity.Define;
using System.Linq;

namespace Gemini
{
    public class FishingDetailDialogPanel : DialogPanelBase<FishingDetailDialog, FishingDetailDialog.ShowParameter>
    {
        /// <summary>
        /// 海産物Desc
        /// </summary>
        [SerializeField]
        private Text fishName = default;

        [SerializeField]
        private Text fishDescription = default;

        [SerializeField]
        private Image icon = default;

        [SerializeField]
        private Text fishCount = default;

        [SerializeField]
        private Text maxSize = default;

        [SerializeField]
        private Image[] maxCrownImage = default;

        [SerializeField]
        private Text minSize = default;

        [SerializeField]
        private Image[] minCrownImage = default;

        [SerializeField]
        private Button rightButton = default;

        [SerializeField]
        private Button leftButton = default;

        [SerializeField]
        private GridLayoutGroup group = default;

        [SerializeField]
        private List<Button> districtButtons = default;

        [SerializeField]
        private Button closeButton = default;

        [SerializeField]
        private Button previousButton = default;

        [SerializeField]
        private Button nextButton = default;

        /// <summary>
        /// The zones of currentSeafood; RefreshSeafood replaces this list on every call.
        /// </summary>
        private List<FishingZoneEntity> _fishingZoneList = default;

        /// <summary>
        /// A zero-based page into _fishingZoneList. Page p shows the entries starting at p times
        /// the number of district buttons.
        /// </summary>
        private int districtPageIndex = default;

        private readonly string seafoodUnit = "(cm)";

        private Action _closeAction;

        private List<FishingSeafoodEntity> seafoodsList;
        private FishingSeafoodEntity currentSeafood = default;
        /// <summary>
        /// If no Id in the list matches, SetSeafood leaves this at its earlier value.
        /// </summary>
        private int currentIndex;
        /// <summary>
        /// Count minus one. Previous and next wrap around it: with five seafoods it is 4, so
        /// previous from 0 goes to 4 and next from 4 goes to 0.
        /// </summary>
        private int maxIndex;

        /// <summary>
        /// ダイアログの幅、高さ、色を指定するフレームを利用するかどうか.
        /// </summary> 
        public override bool UseDialogFrame => true;

        /// <summary>
        /// Holds the click subscriptions of the district buttons. ChangeDistrict disposes it and
        /// creates a new one each time, so handlers tied to an earlier page's zones are dropped.
        /// </summary>
        private CompositeDisposable disposable;

        /// <summary>
        /// 海産物をセットする
        /// </summary>
        public async Task SetSeafood(FishingDetailDialog.ShowParameter param)
        {
            currentSeafood = param.fishingSeafoodEntity;
            _closeAction = param.closeAction;

            seafoodsList = param.seafoodsList;
            int seafoodCount = seafoodsList.Count();
            maxIndex = seafoodCount - 1;
            // 現在の index を探す
            for (int i = 0; i < seafoodCount; i++)
            {
                if (seafoodsList[i].Id == currentSeafood.Id)
                {
                    currentIndex = i;
                    break;
                }
            }
            // The panel stays inactive for the whole awaited refresh, including the zone fetch,
            // and is activated again only after the refresh finishes.
            gameObject.SetActive(false);
            await RefreshSeafood();
            gameObject.SetActive(true);
        }

        private async Task RefreshSeafood()
        {
            fishName.text = currentSeafood.Name;
            fishDescription.text = currentSeafood.Description;
            // These placeholders stay for a seafood that IsFished() reports as not yet caught.
            fishCount.text = "-";
            maxSize.text = "-";
            minSize.text = "-";

            // 魚釣りの海産物図鑑データ(上段可変情報部)
            if (currentSeafood.IsFished())
            {
                // キャッチ数
                fishCount.text = currentSeafood.CaughtCount.ToString();
                // 最大重量
                maxSize.text = $"{(float)currentSeafood.Max / 100:0.00}" + seafoodUnit;
                // 最小重量
                minSize.text = $"{(float)currentSeafood.Min / 100:0.00}" + seafoodUnit;
            }

            _fishingZoneList = await FishService.Instance.GetFishingZones(currentSeafood.Id);

            // 海産物図鑑データ(共通情報部)
            ItemUtil.LoadItemImage(icon, currentSeafood.ItemType, currentSeafood.ResourceId);
            // GetCrown turns each record into a crown count, and only the first that many images
            // are shown. For example, 2 crowns with 3 images shows images 0 and 1.
            int maxCrowns = FishService.FishingUtil.GetCrown(currentSeafood.Max);
            for (int i = 0; i < maxCrownImage.Length; i++)
            {
                maxCrownImage[i].gameObject.SetActive(i < maxCrowns);
            }

            int minCrowns = FishService.FishingUtil.GetCrown(currentSeafood.Min);
            for (int i = 0; i < minCrownImage.Length; i++)
            {
                minCrownImage[i].gameObject.SetActive(i < minCrowns);
            }
            // The page is reset here, and ChangeDistrict(0) then shows the first page of the new
            // seafood's zones without moving it.
            districtPageIndex = 0;
            ChangeDistrict(0);
            // The arrow buttons are switched on only when there are more zones than buttons.
            // Nothing in this class switches them off, so otherwise they keep their current state.
            if (districtButtons.Count < _fishingZoneList.Count)
            {
                leftButton.gameObject.SetActive(true);
                rightButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// 表示していた釣り場ボタンを入れ替える
        /// </summary>
        /// <param name="value">入れ替える方向値 + で次ページ - で前ページ</param>
        public void ChangeDistrict(int value)
        {
            FishingModel fishingModel = SceneModel.FindModel<FishingModel>();
            // The page moves first and is clamped below. Every button is hidden before the page's
            // buttons are shown again, so buttons past the last zone stay hidden.
            districtPageIndex += value;
            districtButtons.ForEach(t => t.gameObject.SetActive(false));
            // Example: 7 zones on 3 buttons gives max 2 and mod 1, so there are pages 0 to 2 and
            // page 2 holds one zone. 6 zones give max 2 and mod 0, so the last page is 1.
            int max = _fishingZoneList.Count / districtButtons.Count;
            var mod = _fishingZoneList.Count % districtButtons.Count;

            // Going below page 0 wraps to the last page, which is max, or max minus one when the
            // count divides evenly: 6 zones on 3 buttons wraps to page 1. With no zones, max is 0
            // and the page stays 0.
            if (districtPageIndex < 0)
            {
                districtPageIndex = max;

                if (mod == 0 && max > 0)
                {
                    districtPageIndex--;
                }
            }

            else if (districtPageIndex > max ||
                districtPageIndex == max && mod == 0)
            {
                districtPageIndex = 0;
            }

            disposable?.Dispose();
            disposable = new CompositeDisposable();


            for (var i = 0; i < districtButtons.Count; i++)
            {
                // Example: page 2 with 3 buttons starts at zone 6. The loop stops at the first
                // index past the end of the list.
                int index = (districtPageIndex * districtButtons.Count) + i;
                if (index >= _fishingZoneList.Count)
                {
                    break;
                }
                var button = districtButtons[i];
                button.gameObject.SetActive(true);
                var fishingZone = _fishingZoneList[index];
                button.GetComponentInChildren<Text>(true).text = fishingZone.Name;
                button.OnClickDisposables(_ =>
                {
                    // A zone whose area is not yet challengeable only shows a message and never
                    // reaches the confirm step.
                    if (!AreaService.Instance.IsChallengeableZone(fishingZone.AreaZoneId))
                    {
                        this.SceneModel.View.ShowMessageDialog("確認", "この釣り場はまだ解放されていません", () => { });
                        return;
                    }
                    this.SceneModel.View.ShowConfirmDialog(
                        "確認",
                        fishingZone.Name + "へ移動します。よろしいですか？",
                        async () =>
                        {
                            try
                            {
                                // The first Value reads the model's bait property and the second
                                // unwraps its nullable value. The model's zone, the hide and the
                                // close action happen only when the server call returns true.
                                if (await FishService.Instance.UpdateFishingStatus(fishingModel.fishingBaitId.Value.Value, fishingZone.Id))
                                {
                                    fishingModel.fishingZoneId.Value = fishingZone.Id;
                                    _parentDialog.Hide();
                                    _closeAction?.Invoke();
                                }
                            }
                            catch (Exception ex)
                            {
                                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
                            }
                        }
                    );
                }, disposable);
            }
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = "魚詳細";

            // 横長の解像度だった場合はスケールを大きくする
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }

            closeButton.OnClick(_ =>
            {
                _parentDialog.Hide();
            });

            leftButton.OnClick(_ =>
            {
                ChangeDistrict(-1);
            });

            rightButton.OnClick(_ =>
            {
                ChangeDistrict(1);
            });

            // Steps back through seafoodsList and wraps from index 0 to maxIndex before refreshing
            // the page.
            previousButton.OnClick(async _ =>
            {
                try
                {
                    var index = currentIndex - 1;
                    currentIndex = 0 <= index ? index : maxIndex;
                    currentSeafood = seafoodsList[currentIndex];
                    await RefreshSeafood();
                }
                catch (Exception ex)
                {
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
                }
            });

            // Steps forward through seafoodsList and wraps from maxIndex to 0 before refreshing
            // the page.
            nextButton.OnClick(async _ =>
            {
                try
                {
                    var index = currentIndex + 1 ;
                    currentIndex = index <= maxIndex ? index : 0;
                    currentSeafood = seafoodsList[currentIndex];
                    await RefreshSeafood();
                }
                catch (Exception ex)
                {
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
                }
            });

            // All setup here is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {

        }
    }
}

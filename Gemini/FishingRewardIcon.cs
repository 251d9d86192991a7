/*
 * Shows one ranking reward band: Initialize adds an item icon under the horizontal layout for each
 * reward item, at 75 percent scale and with its quantity shown, then marks the band.
 */
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using static GeServerAgent.Model.Service.FishService;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class FishingRewardIcon : IconBase
    {
        [SerializeField]
        private Image[] topImageList;

        [SerializeField]
        private GameObject lessThan;

        [SerializeField]
        private Text lessThanText;

        [SerializeField]
        public HorizontalLayoutGroup rewardLayout;

        public void Initialize(FishingEventRankingRewards reward)
        {
            foreach (BaseItemEntity itemEntity in reward.Items)
            {
                // Each icon is parented to the layout at creation, so the HorizontalLayoutGroup
                // arranges them in item order.
                var icon = GameObject.Instantiate(SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.ItemIconPrefab, rewardLayout.transform);
                icon.Refresh(itemEntity, false, true,null, true);
                icon.ShowItemQuantity(true);
                icon.GetComponent<RectTransform>().localScale = new Vector3(0.75f, 0.75f, 0.75f);
            }

            // Labels "1", "2" and "3" turn on the matching top image at index 0 to 2; any other
            // label turns on the lessThan object and writes the label itself into its text.
            switch (reward.GetLabel())
            {
                case "1":
                    topImageList[0].gameObject.SetActive(true);
                    break;
                case "2":
                    topImageList[1].gameObject.SetActive(true);
                    break;
                case "3":
                    topImageList[2].gameObject.SetActive(true);
                    break;
                default:
                    lessThan.gameObject.SetActive(true);
                    lessThanText.text = reward.GetLabel();
                    break;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
    }
}

/*
 * Displays one fishing bait. Refresh stores the bait, fills in the name and description, and
 * builds an item icon under iconRoot through the shared prefab cache. It then forces that icon to
 * a fixed size and binds the icon button so clicks report the stored bait through OnClick. Both
 * the click handler and callers read FishingBaitEntity, which holds the last bait passed to
 * Refresh.
 */
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class FishingBaitIcon : IconBase
    {
        [SerializeField]
        private Text fishingBaitName;

        [SerializeField]
        private Text detail;

        [SerializeField]
        private Transform iconRoot;

        [SerializeField]
        private GameObject feedSelect;

        public FishingBaitEntity FishingBaitEntity { get; private set; }

        public Action<FishingBaitEntity> OnClick { get; set; }

        public void Refresh(FishingBaitEntity fishingBait)
        {
            Initialize(fishingBait);
        }

        private void Initialize(FishingBaitEntity fishingBait)
        {
            FishingBaitEntity = fishingBait;
            fishingBaitName.text = fishingBait.Name;
            detail.text = fishingBait.Description;

            var item = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(
                iconRoot, 
                fishingBait, 
                false, 
                true, 
                null, 
                true);

            // 強制サイズ変更
            var rect = item.gameObject.GetComponent<RectTransform>();
            var icontSizeX = rect.sizeDelta.x;
            var icontSizeY = rect.sizeDelta.y;
            // The scale factors map whatever size the item prefab has onto a 124 by 124 box; for
            // example a 248 by 160 icon gets scale 0.5 by 0.775.
            var percentX = 124f / icontSizeX;
            var percentY = 124f / icontSizeY;
            item.transform.localScale = new Vector2(percentX, percentY);

            item.ShowItemQuantity(true);

            Bind();
        }

        private void Bind()
        {
            // The handler reads FishingBaitEntity when clicked, not when bound, so it reports the
            // most recently refreshed bait.
            IconButton.OnClick(button =>
            {
                OnClick?.Invoke(FishingBaitEntity);
            }, 0.5f, null);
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

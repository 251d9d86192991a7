/*
 * Shows one seafood entry in the catch list. Refresh stores the entity, sets the name and item
 * image, and lights a crown per level of its max size. It masks entries not yet caught when the
 * full list is shown, and binds the detail button to report the entity through OnClick.
 */
using Gemini.Resource.Sound;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using GeServerAgent.Model.Service;
using static GeServerAgent.Model.Service.FishService;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class FishingSeafoodIcon : IconBase
    {
        [SerializeField]
        private Image icon;

        [SerializeField]
        private Text fishName;

        [SerializeField]
        private Image[] crowns;

        [SerializeField]
        private Button detailButton;

        [SerializeField]
        private Image mask;

        public FishingSeafoodEntity SeafoodEntity { get; private set; }

        public Action<FishingSeafoodEntity> OnClick { get; set; }

        public void Refresh(FishingSeafoodEntity seafoodEntity, bool isAll)
        {
            Initialize(seafoodEntity, isAll);
        }

        private void Initialize(FishingSeafoodEntity seafoodEntity, bool isAll)
        {
            SeafoodEntity = seafoodEntity;

            fishName.text = seafoodEntity?.Name ?? string.Empty;

            ItemUtil.LoadItemImage(icon, seafoodEntity.ItemType, seafoodEntity.ResourceId);

            var crown = FishingUtil.GetCrown(seafoodEntity.Max);
            // The crown count comes from GetCrown on the recorded max, and that many of the first
            // crown images are shown.
            for (var i = 0; i < crowns.Length; i++)
            {
                crowns[i].gameObject.SetActive(i < crown);
            }

            // The mask appears only when isAll is true and the entry has not been fished, so
            // filtered views never mask.
            mask.gameObject.SetActive(isAll && !SeafoodEntity.IsFished());
            
            Bind();
        }

        private void Bind()
        {
            detailButton.OnClick(button =>
            {
                OnClick?.Invoke(SeafoodEntity);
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

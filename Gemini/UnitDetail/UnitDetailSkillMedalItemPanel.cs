/*
 * Shows one skill medal row: the name, a level label for burst medals only, the description, and a
 * centered row of medal icons, one per copy. Bind wires the optional detail button. Load hides the
 * row when the medal is missing or the count is not positive; otherwise it rebuilds the icons from
 * medalImagePrefab, which must be set first. Both methods return an already completed Task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;

namespace Gemini.UnitDetail
{
    public class UnitDetailSkillMedalItemPanel : MonoBehaviour
    {
        [SerializeField]
        private Button enhanceButton;
        [SerializeField]
        private Button detailButton;
        [SerializeField]
        private Text nameText;
        [SerializeField]
        private Text levelText;
        [SerializeField]
        private Text descriptionText;
        [SerializeField]
        private RectTransform iconRoot;
        [SerializeField]
        private float iconSpaceing = 25f;
        /// <summary>
        /// Extra-copy markers. Load activates the one at index addMedalCount - 1, so an
        /// addMedalCount of 1 shows the first entry.
        /// </summary>
        [SerializeField]
        private List<Image> addMedalImage = new List<Image>();
        public SkillMedalImage medalImagePrefab
        {
            get;
            set;
        }

        public Task Bind(Action onClickDetail)
        {
            Action act = onClickDetail;
            detailButton?.OnClick(_ => act?.Invoke());
            return Task.CompletedTask;
        }

        public Task Load(MedalEntity skillMedal, bool isGoodMedal, int medalCount = 1, int addMedalCount = 0)
        {
            if (skillMedal == null || medalCount <= 0)
            {
                this.gameObject.SetActive(false);
                return Task.CompletedTask;
            }

            this.gameObject.SetActive(true);

            // 同じメダルが複数存在した場合、複数格納する。
            // 一度すべてのイメージを破棄する。
            foreach (Transform child in this.iconRoot)
            {
                // Destroy takes effect at the end of the frame, so the old icons still exist while
                // the new ones are being added.
                Destroy(child.gameObject);
            }

            // A count of zero leaves every marker untouched.
            if (addMedalCount != 0)
            {
                addMedalImage[addMedalCount - 1].gameObject.SetActive(true);
            }

            nameText.text = skillMedal.Name;
            levelText.text = string.Format("Lv.{0}/5", skillMedal.Level);
            levelText.gameObject.SetActive(skillMedal.IsBurstMedal);

            // Even counts shift every icon by half a spacing so the row straddles the center; odd
            // counts put the middle icon at x = 0.
            float centerSliceOffset = medalCount % 2 == 0 ? (iconSpaceing / 2) : 0;

            for (int i = 0; i < medalCount; i++)
            {
                var image = UnityEngine.Object.Instantiate(medalImagePrefab, this.iconRoot, false);

                image.LoadMedal(skillMedal, false, isGoodMedal);
                RectTransform rect = image.transform as RectTransform;

                rect.localScale = new Vector3(0.75f, 0.75f, 1f);
                // With a spacing of 25 and three icons, medalCount / 2 is 1 and x runs 25, 0, -25.
                // With two icons, the 12.5 offset gives 12.5 and -12.5. Later icons sit further
                // left.
                float positionX = -iconSpaceing * (i - (medalCount / 2)) - centerSliceOffset;
                // The centered pivot and anchors make positionX an offset from the middle of
                // iconRoot.
                rect.pivot = Vector2.one * 0.5f;
                rect.anchorMin = Vector2.one * 0.5f;
                rect.anchorMax = Vector2.one * 0.5f;
                rect.localScale = Vector3.one * 0.8f;
                rect.SetLocalXY(positionX, 0f);
            }

            descriptionText.text = skillMedal.Description;
            enhanceButton?.gameObject.SetActive(false);

            return Task.CompletedTask;
        }
    }
}

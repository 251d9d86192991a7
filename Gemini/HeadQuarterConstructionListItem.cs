/*
 * Shows one row of the construction list. Initialize sets the facility's name, its remaining
 * construction count and a possible or not-enough-materials marker, while the two sprites load
 * asynchronously. The list layer uses the button property to attach its own click handler.
 */
using System;
using GeServerAgent.Model.Entity.ViewModel.HeadQuarter;
using UniRx;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Gemini
{
    public class HeadQuarterConstructionListItem : MonoBehaviour
    {
        #region メンバ

        [SerializeField]
        private Text nameText;

        [SerializeField]
        private Image typeImage;

        [SerializeField]
        private Image image;

        [SerializeField]
        private Text numberText;

        [SerializeField]
        private Image impossible;

        [SerializeField]
        private Image possible;

        [SerializeField]
        private Button constructButton;
        #endregion

        #region プロパティ

        public Button button => constructButton;

        #endregion

        #region メソッド
        public enum ConstructConditionType
        {
            Possible,
            MaterialNotEnouph,
            ConditionNotFit,
        }

        public void Initialize(SceneModel model, HeadQuarterFacilityEntity facility, ConstructConditionType condition)
        {
            var hqModel = model.FindModel<HeadQuarterModel>();
            
            // The sprites are fetched in a fire-and-forget async subscription. The text below is
            // set right away, and the images appear once each load finishes.
            Observable.ReturnUnit()
                .Subscribe(async _ =>
                {
                    image.sprite = await hqModel.ImageManager.GetFacilitySprite(facility.ImageResourceId);
                    typeImage.sprite = await hqModel.ImageManager.GetFacilityIconSprite(facility.IconResourceId);
                });

            nameText.text = facility.Name;
            var max = HeadQuarterService.Instance.GetConstructMaxCount(facility.FacilityId);
            var count = HeadQuarterService.Instance.GetPlayerConstructCount(facility.FacilityId);
            // Shows the remaining count, so a max of 3 with 1 already built shows "2".
            numberText.text = $"{max-count}";
            // ConditionNotFit shows neither marker.
            possible.gameObject.SetActive(condition == ConstructConditionType.Possible);
            impossible.gameObject.SetActive(condition == ConstructConditionType.MaterialNotEnouph);
        }

        #endregion 
    }
}

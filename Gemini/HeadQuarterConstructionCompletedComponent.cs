/*
 * Fills the completed-construction panel from a HeadQuarterPlace: the facility icon, the facility
 * name, the current facility level as "Lv.N", and a message from the caller. It keeps no state of
 * its own, so Initialize can be called again to show another place.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.HeadQuarter;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
    /// <summary>
    /// 建築完了時に使うコンポネント
    /// </summary>
    public class HeadQuarterConstructionCompletedComponent : MonoBehaviour
    {
        #region SerializeField属性

        [SerializeField]
        private Image typeImage;

        [SerializeField]
        private Text nameText;

        [SerializeField]
        private Text lvText;

        [SerializeField]
        private Text messageText;

        #endregion

        /// <summary>
        /// 変数のセットと表示
        /// </summary>
        public void Initialize(HeadQuarterPlace place, string message)
        {
            typeImage.sprite = place.FacilityIcon;
            nameText.text = place.FacilityEntity.Name;
            lvText.text = $"Lv.{place.Entity.FacilityLevel}";
            messageText.text = message;
        }
    }
}

/*
 * Shows a catch result in a plain panel without animation. SetResult writes the name, description,
 * sizes and record as hundredths with two decimals, plus crowns for the stored max and this
 * record. It also writes the acquired and total scores, the level and the score left to the next
 * level (both computed from the total), and the update stamp. Sizes here carry no unit suffix and
 * are written as given, with no fallback when Min is zero.
 */
using Gemini.Resource.Sound;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using GeServerAgent.Model.Service;
using static GeServerAgent.Model.Service.FishService;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class FishingResultPanel : MonoBehaviour
    {
        [SerializeField]
        private Text fishName;

        [SerializeField]
        private Text fishDetail;

        [SerializeField]
        private Image icon;

        [SerializeField]
        private Text t_record;

        [SerializeField]
        private GameObject[] t_crown;

        [SerializeField]
        private Text c_maxSize;

        [SerializeField]
        private Text c_minSize;

        [SerializeField]
        private GameObject[] c_crown;

        [SerializeField]
        private Text acqusitionScore;

        [SerializeField]
        private Text level;

        [SerializeField]
        private Text totalScore;

        [SerializeField]
        private Text nextScore;

        [SerializeField]
        private Image stamp;

        public void SetResult(FishingResultEntity result)
        {
            fishName.text = result.Name;
            fishDetail.text = result.Description;
            c_maxSize.text = string.Format("{0:0.00}", result.Max / 100f);
            c_minSize.text = string.Format("{0:0.00}", result.Min / 100f);
            var cMaxCrown = FishingUtil.GetCrown(result.Max);
            ShowCrown(c_crown, cMaxCrown);

            t_record.text = string.Format("{0:0.00}", result.Record / 100f);
            var mRecordCrown = FishingUtil.GetCrown(result.Record);
            ShowCrown(t_crown, mRecordCrown);

            acqusitionScore.text = result.AcquisitionScore.ToString();
            level.text = FishingUtil.GetFishingLevel(result.TotalScore).ToString();
            totalScore.text = result.TotalScore.ToString();
            nextScore.text = FishingUtil.GetRequiredExpForLevelUp(result.TotalScore).ToString();

            // 更新
            stamp.gameObject.SetActive(false);
            // Toggling the stamp off first makes an already active stamp go through disable and
            // enable again when UpdateMaxSize is true.
            stamp.gameObject.SetActive(result.UpdateMaxSize);
        }

        private void ShowCrown(GameObject[] crownArray, int index)
        {
            // Shows the first index crowns; for example 1 over three crowns shows one.
            for (var i = 0; i < crownArray.Length; i++)
            {
                crownArray[i].SetActive(i < index);
            }
        }
    }
}

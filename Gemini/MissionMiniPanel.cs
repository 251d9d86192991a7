/*
 * Shows one mission's description and its reward label, with progress as "current/max" text and on
 * a slider; progress 3 of 5 gives "3/5" and the slider at 3 of 5.
 */
using System;
using GeServerAgent.Model.Entity.ViewModel.Mission;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini {
    public class MissionMiniPanel : MonoBehaviour
    {
        [SerializeField]
        private Text missionText;

        [SerializeField]
        private Text rewardText;

        [SerializeField]
        private Slider progressSlider;

        [SerializeField]
        private Text progressText;

        public void Initialize(MissionEntity e, Action<MissionEntity> takeRewardCallback = null, Action<MissionEntity> challengeCallback = null)
        {
            missionText.text = e.Description;
            progressText.text =
                $"{e.Progresss}/{e.MaxProgress}";
            progressSlider.maxValue = e.MaxProgress;
            progressSlider.value = e.Progresss;
            // A mission without a reward leaves the text null.
            rewardText.text = e.Reward?.Label;
        }
    }
}

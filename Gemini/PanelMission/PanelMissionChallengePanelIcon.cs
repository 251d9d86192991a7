/*
 * A mission tile that looks up a mission by id and shows one of four looks: locked, active,
 * challenging or achieved. It does this by switching its child objects on and off. Initialize must
 * run first. It stores the mission, applies its state, and wires each button only in the state
 * where that button can be used: the panel button to the challenge callback for active missions,
 * and the reward button to the takeReward callback for challenging ones. ChangeDescription later
 * switches the shared text between the mission name and the reward label that Initialize cached.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Mission;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.PanelMission
{
    /// <summary>
    /// お題挑戦パネル
    /// </summary>
    public class PanelMissionChallengePanelIcon : MonoBehaviour
    {
        /// <summary> パネルベース </summary>
        [SerializeField]
        private GameObject panelBase = default;

        /// <summary> パネルボタン </summary>
        [SerializeField]
        private Button panelButton = default;

        /// <summary> ミッション名テキスト </summary>
        [SerializeField]
        private Text descriptionText = default;

        /// <summary> ロック背景パネル </summary>
        [SerializeField]
        private Image lockedBackImage = default;

        /// <summary> ロック文面テキスト </summary>
        [SerializeField]
        private Text lockedDescriptionText = default;

        /// <summary> クリアスタンプ </summary>
        [SerializeField]
        private Image clearStamp = default;

        /// <summary> 報酬ボタン </summary>
        [SerializeField]
        private Button rewardButton = default;

        /// <summary> 報酬ボタン文字列 </summary>
        [SerializeField]
        private Text rewardButtonText = default;
        private string missionDescriptionText;
        private string rewardDescriptionText;
        public MissionEntity mission { get; private set; }
        /// <summary>
        /// When no mission was found for the id, the tile counts as Lock, which is how Initialize
        /// reaches the locked look.
        /// </summary>
        public MissionState missionState => mission == null ? MissionState.Lock : mission.State;

        public void Initialize(long missionId, Func<MissionEntity, Task> challenge, Func<MissionEntity, Task> takeReward)
        {
            mission = MissionService.Instance.FindMission(missionId);

            SetState(missionState);

            if (mission == null)
            {
                var requiredPlayerLevel = MissionService.Instance.GetRequiredPlayerLevel(missionId);
                var playerLevel = HomeService.Instance.GetCachedHomeStatusParameter()?.Level;

                // Example: a required level of 10 and a player level of 5 give the level-specific
                // unlock text with 10. If either level is null, or the player is already at 10 or
                // above, the generic text is shown.
                lockedDescriptionText.text = requiredPlayerLevel != null &&
                                             playerLevel != null &&
                                             playerLevel < requiredPlayerLevel
                        ? $"Lv{requiredPlayerLevel}で\n解放！"
                        : "未解放！";

                // Returning here skips caching the texts and binding the buttons, so this call
                // leaves a locked tile with no click handlers.
                return;
            }

            missionDescriptionText = mission.Name;
            // Reward may be null, which leaves the reward text null for ChangeDescription.
            rewardDescriptionText = mission.Reward?.Label;

            if (missionState == MissionState.Active)
            {
                panelButton.OnClick(async _ =>
                {
                    await challenge(mission);
                });
            }

            if (missionState == MissionState.Challenging)
            {
                rewardButton.OnClick(async _ =>
                {
                    await takeReward(mission);
                });
            }
        }

        private void SetState(MissionState state)
        {
            // Per state: Lock shows the lock image and text. Active shows the panel button and the
            // description. Challenging shows the description, the clear stamp and a clickable
            // reward button. Achieved hides panelBase and shows the stamp with a non-interactable
            // reward button.
            panelBase.gameObject.SetActive(state != MissionState.Achieved);
            panelButton.gameObject.SetActive(state == MissionState.Active);
            descriptionText.gameObject.SetActive(state == MissionState.Active || state == MissionState.Challenging);
            lockedBackImage.gameObject.SetActive(state == MissionState.Lock);
            lockedDescriptionText.gameObject.SetActive(state == MissionState.Lock);
            clearStamp.gameObject.SetActive(state == MissionState.Achieved || state == MissionState.Challenging);
            rewardButton.gameObject.SetActive(state == MissionState.Achieved || state == MissionState.Challenging);
            rewardButton.interactable = state == MissionState.Challenging;
            // The caption follows interactable: Challenging gets the receive label and Achieved
            // the already-received one.
            rewardButtonText.text = rewardButton.interactable ? "受取" : "受取済";
        }

        public void ChangeDescription(bool IsMissionDescription)
        {
            // Either text may be null if Initialize took the locked path or the reward was
            // missing.
            descriptionText.text = IsMissionDescription
                ? this.missionDescriptionText
                : this.rewardDescriptionText;
        }
    }
}

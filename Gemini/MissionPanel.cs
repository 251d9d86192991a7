/*
 * Fills one mission row from a MissionEntity: its name, progress text and slider, reward label and
 * icon, and state icons. Initialize then decides which action to offer: a reward button for earned
 * missions, or a challenge button when IsEnabledChallengeButton approves. That check can also show
 * a mask with a message or attach a user-level lock panel. Initialize therefore runs it before
 * deciding on the in-progress text, which appears only when no button, message or lock panel is
 * present.
 */
using System;
using System.Linq;
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Mission;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Service;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class MissionPanel : MonoBehaviour
    {
        [SerializeField] private RewardIcon rewardIcon;
        [SerializeField] private Text missionText;
        [SerializeField] private Text rewardText;

        [SerializeField] private Slider progressSlider;
        [SerializeField] private Text progressText;
        [SerializeField] private Image challengeIcon;
        [SerializeField] private Image clearIcon;
        [SerializeField] private Button rewardButton;
        [SerializeField] private Button challengeButton;

        [SerializeField] private Image maskImage;
        [SerializeField] private Text unEnabledMessage;

        [SerializeField] private GameObject goingText;

        [Header("Prefabs")]
        [SerializeField] private UserLevelLockPanel userLevelLockPanelPrefab;
        private UserLevelLockPanel userLevelLockPanel;

        public MissionEntity Mission { get; private set; }

        public void Initialize(SceneModel model, MissionEntity e,
                               [CanBeNull] Action<MissionEntity> takeRewardCallback,
                               [CanBeNull] Action<MissionEntity> challengeCallback)
        {
            Mission = e;

            missionText.text = e.Name;
            // With Progresss 3 and MaxProgress 10, the label reads "3/10" and the slider, scaled
            // to 10, sits at 3.
            progressText.text = $"{e.Progresss}/{e.MaxProgress}";
            progressSlider.maxValue = e.MaxProgress;
            progressSlider.value = e.Progresss;
            rewardText.text = e.Reward?.Label;
            rewardIcon.Load(e.Reward);
            challengeIcon.gameObject.SetActive(e.State == MissionState.UnEarned);
            clearIcon.gameObject.SetActive(e.State == MissionState.Cleared);
            // The reward button needs both the Earned state and a callback; without a callback it
            // stays hidden even for earned missions.
            if (e.State == MissionState.Earned && takeRewardCallback != null)
            {
                rewardButton.gameObject.SetActive(true);
                // The handler captures e, so a click reports this row's entity to the callback.
                rewardButton.OnClick(_ => takeRewardCallback?.Invoke(e));
            }
            else
            {
                rewardButton.gameObject.SetActive(false);
            }

            // The callback is checked first, so with no challenge callback
            // IsEnabledChallengeButton never runs and none of its mask, message or lock-panel side
            // effects happen.
            if (challengeCallback != null && IsEnabledChallengeButton(e))
            {
                challengeButton.gameObject.SetActive(true);
                challengeButton.OnClick(_ => challengeCallback?.Invoke(e));
            }
            else
            {
                challengeButton.gameObject.SetActive(false);
            }

            // Evaluated last because the challenge check may have activated the message or created
            // the lock panel; the text shows only when the row offers no action and no block.
            goingText.SetActive(!rewardButton.gameObject.activeSelf && !challengeButton.gameObject.activeSelf && !unEnabledMessage.gameObject.activeSelf && userLevelLockPanel == null);
        }

        /// <summary>
        /// チャレンジボタンを活性化するかどうかを判定する
        /// </summary>
        /// <param name="e"></param>
        /// <returns>活性化する場合は true</returns>
        private bool IsEnabledChallengeButton(MissionEntity e)
        {
            // Only unearned missions with exactly one condition qualify; zero or several
            // conditions return false.
            if (e.State != MissionState.UnEarned
             || e.Conditions.Count != 1)
            {
                return false;
            }
            
            MissionEntity.Condition condition = e.Conditions.FirstOrDefault();

            // The count guarantees one element, but that element may itself be null.
            if (condition is null)
            {
                return false;
            }

            // These condition types never get a challenge button, whatever their quest data.
            switch (condition.ConditionType)
            {
                case MissionConditionType.RegisteredFollow:
                case MissionConditionType.RegisteredFollower:
                case MissionConditionType.EarnedBadge:
                case MissionConditionType.JoinedGuild:
                case MissionConditionType.UsedPromotionCode:
                case MissionConditionType.RecievedImage:
                case MissionConditionType.RecieveElixir:
                    return false;
            }

            // Quest availability is checked only when the condition names both a quest type and a
            // stage.
            if (condition.QuestType != null && condition.StageId != null)
            {
                switch (condition.QuestType)
                {
                    case QuestType.DayOfWeek:
                    {
                        DayOfWeek dayOfWeek = GeServerAgent.ServerProvider.Model.Time.DayOfWeek;
                        // The stage's parent id identifies the day-of-week quest whose
                        // availability is tested.
                        QuestStageEntity questStage =
                            CommonQuestService.Instance.GetQuestStage(QuestType.DayOfWeek, condition.StageId.Value);
                        DayOfWeekQuestEntity dayOfWeekQuest =
                            GeServerAgent.ServerProvider.Model.Quest.GetDayOfWeekQuest(questStage.ParentId);
                        // Blocked only when the quest is closed now and an item cannot open it
                        // either; the row is then masked, shows a fixed Japanese notice and offers
                        // no button.
                        if (!dayOfWeekQuest.IsChallengeableNow
                         && !QuestService.Instance.IsChallengeableByUseItemDayOfWeek(dayOfWeekQuest.DayOfWeekQuestId))
                        {
                            maskImage.gameObject.SetActive(true);
                            unEnabledMessage.gameObject.SetActive(true);
                            unEnabledMessage.text = "曜日限定クエストです";
                            return false;
                        }

                        break;
                    }
                    default:
                    {
                        break;
                    }
                }
            }

            // Tower challenges still return true, but a Tower lock panel becomes a child of this
            // row, which also keeps the in-progress text hidden.
            if (condition.ConditionType == MissionConditionType.ChallengeTower)
            {
                userLevelLockPanel = Instantiate(userLevelLockPanelPrefab, gameObject.transform, false);
                userLevelLockPanel.SetContentType(ContentsType.Tower);
            }
            
            return true;
        }
    }
}

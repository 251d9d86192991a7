/*
 * Displays one raid boss entry: boss details, HP, a countdown and the final result. SetTimeLimit
 * starts a per-second countdown and sets the state to Hap. SetTimeLimitWithoutAdvances shows a
 * fixed time without counting. SetResult swaps the frame for a win or loss image and records the
 * finish time. SwitchButtonForTime and SetResult toggle the same three objects in opposite
 * directions, so whichever runs last decides what is shown.
 */
using System;
using GeServerAgent.Utility;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using Gemini;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class RaidBossIcon : QuestIconBase
    {
        [SerializeField]
        private Image discoverFrameImage;
        [SerializeField]
        private Image summonFrameImage;
        [SerializeField]
        private Image bossIcon;
        [SerializeField]
        private Image bossIconFrame;
        [SerializeField]
        private Image bossIconBack;
        [SerializeField]
        private Image discoverIcon;
        [SerializeField]
        private GameObject challengeIcon;
        [SerializeField]
        private GameObject callFromFriend;
        [SerializeField]
        private Image summonImage;
        [SerializeField]
        private Image unSummonImage;

        [SerializeField]
        private Text bossName;
        [SerializeField]
        private Text level;
        /// <summary>
        /// Public field behind Level; the Level setter also writes the value into the level text,
        /// but assigning this field directly leaves the text unchanged.
        /// </summary>
        public int levelValue;
        [SerializeField]
        private Text maxHp;
        [SerializeField]
        private Text currentHp;
        /// <summary>
        /// Follows the same pattern as levelValue: CurrentHp keeps this field and the currentHp
        /// text in step.
        /// </summary>
        public long currentHpValue;

        [SerializeField]
        private Slider hpGaugeSlider;
        private float hpGaugeValue;

        [SerializeField]
        private Image weakAttribute;

        public RaidQuestEntity Entity { get; set; }

        public Image DiscoverFrameImage => discoverFrameImage;
        public Image SummonFrameImage => summonFrameImage;
        public Image BossIcon
        {
            get => bossIcon;
            set => bossIcon = value;
        }
        public Image BossIconFrame
        {
            get => bossIconFrame;
            set => bossIconFrame = value;
        }
        public Image BossIconBack
        {
            get => bossIconBack;
            set => bossIconBack = value;
        }
        public Image DiscoverIcon => discoverIcon;
        public GameObject ChallengeIcon => challengeIcon;
        public GameObject CallFromFriend => callFromFriend;
        public Image SummonImage => summonImage;
        public Image UnSummonImage => unSummonImage;

        public string BossName
        {
            get { return bossName.text; }
            set { bossName.text = value; }
        }
        public int Level
        {
            get { return levelValue; }
            set
            {
                levelValue = value;
                level.text = value.ToString();
            }
        }
        public string MaxHp
        {
            get { return maxHp.text; }
            set { maxHp.text = value; }
        }
        public long CurrentHp
        {
            get
            {
                return currentHpValue;
            }
            set
            {
                currentHpValue = value;
                currentHp.text = value.ToString();
            }
        }

        /// <summary>
        /// Values go straight to the slider, which clamps them to its own minimum and maximum.
        /// </summary>
        public float HpGaugeValue
        {
            get
            {
                return hpGaugeSlider.value;
            }
            set
            {
                hpGaugeSlider.value = value;
            }
        }

        public Image WeakAttribute
        {
            get => weakAttribute;
            set => weakAttribute = value;
        }

        public bool IsReliefRequested { get; set; }

        [SerializeField]
        private Button joinMenber;
        public Button JoinMenber => joinMenber;
        [SerializeField]
        private Button rewardList;
        public Button RewardList => rewardList;

        [SerializeField]
        private Image rewardOnButtonImage;
        [SerializeField]
        private Image rewardOffButtonImage;

        /// <summary>
        /// Opaque mid-grey with each colour channel at half intensity.
        /// </summary>
        public readonly Color maskColor = new Color(.5f, .5f, .5f, 1);

        /// <summary>
        /// SetTimeLimit sets this to Hap and SetResult sets it to Win or Lose;
        /// SetTimeLimitWithoutAdvances leaves it unchanged.
        /// </summary>
        public RaidQuestStateType RaidQuestState { get; private set; }
        [SerializeField]
        private Image timeIconImage;
        public Image TimeIconImage => timeIconImage;
        [SerializeField]
        private Text beforeTimeLimitText;
        public Text BeforeTimeLimitText => beforeTimeLimitText;
        [SerializeField]
        private Text timeLimit;
        public int TimeLimit { get; private set; }
        private IDisposable timeLimitSubscription;
        [SerializeField]
        private Image summonMessage;
        public Image SummonMessage => summonMessage;

        [SerializeField]
        private Image SuccessImage;
        [SerializeField]
        private Image FailureImage;

        public DateTime FinishedAt { get; private set; }

        [SerializeField]
        private GameObject BaseFrame;

        [SerializeField]
        private GameObject slider;
        public GameObject Slider => slider;

        /// <summary>
        /// Entity must be assigned before the key is requested. With RaidId 3, PlayerRaidId 10 and
        /// Unique 1 the key is "3_10_1".
        /// </summary>
        public override string GetIconKey()
        {
            return $"{Entity.RaidId}_{Entity.PlayerRaidId}_{Unique}";
        }

        public void Initilize()
        {
           
        }
        protected override void OnSelect()
        {
            
        }

        protected override void OnUnselect()
        {
            
        }



        /// <summary>
        /// true shows the on image and hides the off image; false does the reverse.
        /// </summary>
        public void SwitchRewardButtonState(bool state)
        {
            rewardOnButtonImage.gameObject.SetActive(state);
            rewardOffButtonImage.gameObject.SetActive(!state);
        }

        /// <summary>
        /// Formats time with GetHourMinuteFromMinute and shows it as hours and minutes. It does not
        /// set TimeLimit or RaidQuestState. A countdown already started by SetTimeLimit overwrites
        /// this text on its next tick.
        /// </summary>
        public void SetTimeLimitWithoutAdvances(int time)
        {
            var hourMinutes = DateTimeUtil.GetHourMinuteFromMinute(time);
            timeLimit.text = $"{hourMinutes.Hour}時間{hourMinutes.Minutes}分";
            SwitchButtonForTime();
        }

        public void SetTimeLimit(int time)
        {
            // TimeLimit holds the remaining value; each tick lowers it by one and formats it
            // through GetHourMinute, which is a different helper from the one
            // SetTimeLimitWithoutAdvances uses.
            TimeLimit = time;
            // The interval is tied to this component's lifetime, and a second call replaces the
            // previous interval, so TimeLimit falls by one per second.
            timeLimitSubscription?.Dispose();
            timeLimitSubscription = Observable.Interval(TimeSpan.FromSeconds(1))
                .Do(_ =>
                {
                    TimeLimit = TimeLimit - 1;
                    var hourMinutes = DateTimeUtil.GetHourMinute(TimeLimit);
                    timeLimit.text = $"{hourMinutes.Hour}時間{hourMinutes.Minutes}分";
                    return;
                })
                .Subscribe()
                .AddTo(this);
            // Hides the result images and shows the base frame before the state changes, which
            // undoes any earlier SetResult.
            SwitchButtonForTime();

            RaidQuestState = RaidQuestStateType.Hap;
        }

        private void SwitchButtonForTime()
        {
            SuccessImage.gameObject.SetActive(false);
            FailureImage.gameObject.SetActive(false);
            BaseFrame.gameObject.SetActive(true);
        }

        /// <summary>
        /// Records finishedAt and hides the base frame. It does not dispose the countdown, so
        /// TimeLimit and its text keep changing after a result is shown.
        /// </summary>
        public void SetResult(bool win, DateTime finishedAt)
        {
            FinishedAt = finishedAt;
            SuccessImage.gameObject.SetActive(win);
            FailureImage.gameObject.SetActive(!win);
            BaseFrame.gameObject.SetActive(false);

            RaidQuestState = win ? RaidQuestStateType.Win : RaidQuestStateType.Lose;
        }
    }
}

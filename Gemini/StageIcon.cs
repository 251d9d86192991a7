/*
 * Displays one quest stage: name, stamina cost, recommended power, reward, mission stars and clear
 * state. SetStage fills everything from a QuestStageEntity and the player's maximum total power.
 * Dungeon stages take their name and cleared flag from the section instead. The icon key combines
 * QuestType and StageId, and StageId is stored in the base Id.
 */
using System;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Service;
using Gemini;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class StageIcon : QuestIconBase
    {
        public QuestType QuestType { get; set; }

        public long StageId
        {
            get
            {
                return Id;
            }
            set
            {
                Id = value;
            }
        }

        [SerializeField]
        private GameObject nomalQuestInfo;
        [SerializeField]
        private GameObject dungeonQuestInfo;

        [SerializeField]
        private Text stageName;
        [SerializeField]
        private Text consumeST;

        [SerializeField]
        private Image newStateImage;

        [SerializeField]
        private RewardIcon rewardIcon;
        [SerializeField]
        private Image rewardGetIcon;

        [SerializeField]
        private Image clearStateImage;

        [SerializeField]
        private Image completedStateImage;

        [SerializeField]
        private Text[] powerTexts;

        [SerializeField]
        private Image[] starImages;

        public Image[] StarImages => starImages;

        [SerializeField]
        private Image[] emptyStars;
        public Image[] EmptyStars => emptyStars;

        [SerializeField]
        private Button informationOnButton;
        public Button InformationOnButton => informationOnButton;
        [SerializeField]
        private Button informationOffButton;
        public Button InformationOffButton => informationOffButton;

        public override string GetIconKey()
        {
            // For example, QuestType Dungeon and StageId 12 give the key "Dungeon_12".
            return $"{QuestType}_{StageId}";
        }

        public void SetStage(QuestStageEntity stage, int maxTotalPower)
        {
            QuestType = stage.QuestType;
            StageId = stage.StageId;
            stageName.text = stage.StageName ?? "";

            var stamina = GeServerAgent.ServerProvider.Model.Quest.GetCurenntRequiredStamina(stage);

            UseWideFrameOnSelect = true;

            consumeST.text = stamina.ToString();

            foreach (var t in powerTexts)
            {
                t.text = stage.RecommendedTotalPower.ToString();
            }

            var rewards = ItemService.Instance.GetReward(stage.ClearRewardId);
            rewardIcon.Load(rewards); 
            
            bool isCleared = stage.IsCleared;

            //ダンジョンの場合
            if (stage.QuestType == QuestType.Dungeon)
            {
                // Dungeon stages show the section name and use the section's last-cleared check.
                // The info panels are switched only in this branch, so non-dungeon stages leave
                // them as they were.
                stageName.text = stage.SectionName ?? "";
                isCleared = DungeonService.Instance.IsSectionLastCleared(stage);

                dungeonQuestInfo.SetActive((stage.QuestType == QuestType.Dungeon));
                nomalQuestInfo.SetActive(!(stage.QuestType == QuestType.Dungeon));
            }

            //報酬取得を表示
            rewardGetIcon.gameObject.SetActive(isCleared);

            // A stage counts as under-powered below 75% of its recommended power. With 10000
            // recommended the threshold is 7500: 7000 turns the texts red and enables their first
            // outline, while 8000 uses the stamina text's colour.
            var isUnderPowered = maxTotalPower < stage.RecommendedTotalPower * 0.75;
            var powerColor = isUnderPowered ? new Color(1, 0, 0) : consumeST.color;

            foreach (var t in powerTexts)
            {
                t.color = powerColor;

                var outlines = t.GetComponents<BetterOutline>();
                if (0 < outlines.Length)
                {
                    outlines[0].enabled = isUnderPowered;
                }
            }

            stage.SyncStageMissionPlayerData();

            // Exactly three star slots are filled, so StarImages needs at least three entries.
            // Missions beyond the third are ignored, and a slot with no mission stays hidden.
            for (int i = 0; i < 3; i++)
            {
                if (i < stage.StageMissionStatuses.Count)
                {
                    var mission = stage.StageMissionStatuses[i];
                    StarImages[i].gameObject.SetActive(mission.IsCleared);
                }
                else
                {
                    StarImages[i].gameObject.SetActive(false);
                }
            }

            // newStateImage and clearStateImage are only switched on here and never off, so a
            // reused icon keeps whichever was shown before.
            if (!isCleared)
            {
                newStateImage.gameObject.SetActive(true);
            }
            else
            {
                // With all three stars lit, completedStateImage is shown. At the first unlit star
                // it is hidden, clearStateImage is shown and the loop stops; stars on, off, on
                // stop at the second slot.
                for (int i = 0; i < 3; i++)
                {
                    if (StarImages[i].gameObject.activeSelf)
                    {
                        completedStateImage.gameObject.SetActive(true);
                    }
                    else
                    {
                        completedStateImage.gameObject.SetActive(false);
                        clearStateImage.gameObject.SetActive(true);
                        break;
                    }
                }
            }
        }

        protected override void OnSelect()
        {
            
        }

        protected override void OnUnselect()
        {
            
        }
    }
}

/*
 * Row showing a quest stage where a material can be found. Initialize stores the stage, picks the
 * stage icon by quest type, sets the title, and switches between the long frame with stamina cost
 * and the short frame used for dungeons. It then fills the recommended power and difficulty
 * marker, syncs mission data and shows one star per cleared mission, up to three.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Security;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider;
using UniRx;
using GeServerAgent.Model.Entity.Define;
using System;
using UniRx.Triggers;

namespace Gemini
{
    public class MaterialStoryPlaceIcon : MaterialPlaceIconBase
    {
        [SerializeField]
        private Image storyIcon;

        [SerializeField]
        private GameObject longFrame;

        [SerializeField]
        private GameObject shortFrame;

        [SerializeField]
        private GameObject consumeSTLabel;
        
        [SerializeField]
        private Text consumeST;

        [SerializeField]
        private Text powerText;

        [SerializeField]
        private Text difficultyText;

        [SerializeField]
        private Image[] starImages;

        /// <summary>
        /// Stage passed to the latest Initialize call.
        /// </summary>
        private GeServerAgent.Model.Entity.ViewModel.Quest.QuestStageEntity Stage;

        public void Initialize(string title, GeServerAgent.Model.Entity.ViewModel.Quest.QuestStageEntity stage)
        {
            Stage = stage;

            switch (stage.QuestType)
            {
                case QuestType.Main:
                    // Main-story stages show the parent zone's icon, loaded lazily; the image is
                    // only made visible in the load callback, so until the load finishes it keeps
                    // its prefab state.
                    QuestMapIconImageSetting.CreateInstance(AreaService.Instance.GetZone(stage.ParentId).IconResourceId).LazyLoadTo(storyIcon, true, (isActiveAndEnabled) => { 
                        storyIcon.gameObject.SetActive(true); 
                    });
                    break;
                // Sub, Train and Arena share one menu sprite; both fixed-sprite branches stretch
                // the icon vertically by 1.3.
                case QuestType.Sub:
                case QuestType.Train:
                case QuestType.Arena:
                    storyIcon.gameObject.SetActive(true);
                    storyIcon.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("menu_event");
                    storyIcon.GetComponent<RectTransform>().localScale = new Vector3(1, 1.3f, 0);
                    break;
                case QuestType.Dungeon:
                    storyIcon.gameObject.SetActive(true);
                    storyIcon.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("System_menu_Dungeon");
                    storyIcon.GetComponent<RectTransform>().localScale = new Vector3(1, 1.3f, 0);
                    break;
                // Any other quest type hides the icon.
                default:
                    storyIcon.gameObject.SetActive(false);
                    break;
            }

            titleText.text = title;

            // Dungeon stages get the short frame with no stamina cost; every other type gets the
            // long frame with the cost shown.
            bool isNotDungeon = stage.QuestType != QuestType.Dungeon;

            consumeSTLabel.SetActive(isNotDungeon);
            consumeST.gameObject.SetActive(isNotDungeon);

            shortFrame.SetActive(!isNotDungeon);
            longFrame.SetActive(isNotDungeon);

            // The stamina text is written only when it is visible, so a dungeon row leaves it
            // unchanged.
            if (isNotDungeon) {
                consumeST.text = GeServerAgent.ServerProvider.Model.Quest.GetCurenntRequiredStamina(stage).ToString();
            }
            powerText.text = stage.RecommendedTotalPower.ToString();
            // The difficulty text is a marker shown only for the Marason difficulty; its content
            // is not set here.
            difficultyText.gameObject.SetActive(stage.Difficulty == StageDifficulty.Marason);

            // 星表示
            stage.SyncStageMissionPlayerData();
            // Statuses are read after the sync above. starImages must hold at least three images,
            // and slots past the number of statuses are hidden. Example: two statuses, the first
            // cleared and the second not, give star 0 on and stars 1 and 2 off.
            for (int i = 0; i < 3; i++) {
                if (i < stage.StageMissionStatuses.Count) {
                    var star = stage.StageMissionStatuses[i];
                    starImages[i].gameObject.SetActive(star.IsCleared);
                } else {
                    starImages[i].gameObject.SetActive(false);
                }
            }
        }

        protected override void OnSelect() { }

        protected override void OnUnselect() { }
    }
}

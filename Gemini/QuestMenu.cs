/*
 * Exposes the quest menu's Inspector-assigned buttons, count text and icons through read-only
 * properties, and places the menu when it is deployed. On screens wider than 16:9 it applies the
 * wide-screen scale and moves to a fixed position. Otherwise it keeps its current local x and z
 * and only sets y to DefaultY. Deployment changes only the transform, so undeploying has nothing
 * to reverse.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class QuestMenu : DeployableComponentBase
    {
        [SerializeField]
        private Button areaButton;

        [SerializeField]
        private Button weeklyButton;

        [SerializeField]
        private Button eventButton;

        [SerializeField]
        private Button raidButton;

        [SerializeField]
        private GameObject raidInfoIcon;

        [SerializeField]
        private Button dungeonButton;

        [SerializeField]
        private Button reprintRegularEventButton;

        /// <summary>
        /// 残り数
        /// </summary>
        [SerializeField]
        private Text remainingCount;

        /// <summary>
        /// NEWアイコン
        /// </summary>
        [SerializeField]
        public GameObject remainingIcon;

        public Button AreaButton => areaButton;
        public Button WeeklyButton => weeklyButton;
        public Button EventButton => eventButton;
        public Button RaidButton => raidButton;
        public GameObject RaidInfoIcon => raidInfoIcon;
        public Button DungeonButton => dungeonButton;
        public Button ReprintRegularEventButton => reprintRegularEventButton;

        public Text RemainingCountText => remainingCount;
        public GameObject RemainingIcon => remainingIcon;

        /// <summary>
        /// The y used on screens no wider than 16:9; x and z keep whatever the prefab already has.
        /// </summary>
        private const float DefaultY = 140f;

        // アスペクト比が16:9より横長のデバイスのy座標調整
        private const float ExceptionAspectX = -625f;
        private const float ExceptionAspectY = 115f;
        private const float ExceptionAspectZ = 0f;

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // The wide branch sets all three coordinates, while the else branch changes only the
            // height.
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(gameObject, new Vector3(ExceptionAspectX, ExceptionAspectY, ExceptionAspectZ));
            }
            else
            {
                // Reading the current local x and z keeps any horizontal placement from the
                // layout.
                ScreenUtil.SetPosition(gameObject, new Vector3(gameObject.transform.GetLocalX(), DefaultY, gameObject.transform.GetLocalZ()));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing was subscribed or allocated in OnDeploy, so there is nothing to release.
        /// </summary>
        public override void OnUndeploy() { }
    }
}

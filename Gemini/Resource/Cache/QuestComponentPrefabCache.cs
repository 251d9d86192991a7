/*
 * Keeps serialized references to quest-screen prefabs, exposing some as read-only properties and
 * deploying the rest through async wrappers. The area, stage, squad, raid boss, join member,
 * cooking select and banner prefabs are only handed out through getters, so instantiating them is
 * the caller's job. The menu and the icon list panel are built by calling Deploy on the prefab
 * with layout options. Each dialog goes through its type's static DeployAsDialog with the deployer
 * and an optional view layer. Apart from the Inspector-set references, the class holds no state.
 */
using System.Threading.Tasks;
using UnityEngine;
using Gemini.Quest;

namespace Gemini.Resource.Cache
{
    /// <summary>
    /// クエストコンポーネントの prefab キャッシュ
    /// </summary>
    [Prefab("PrefabCache/" + nameof(QuestComponentPrefabCache), true)]
    public class QuestComponentPrefabCache : SingletonMonoBehaviour<QuestComponentPrefabCache>
    {
        /// <summary>
        /// questMenu has no getter, so DeployQuestMenu is the only way it leaves this class.
        /// </summary>
        [SerializeField]
        private QuestMenu questMenu = default;

        [SerializeField]
        private AreaIcon areaIcon = default;

        /// <summary>
        /// エリアアイコン
        /// </summary>
        public AreaIcon AreaIcon => areaIcon;

        [SerializeField]
        private StageIcon stageIcon = default;

        /// <summary>
        /// ステージ
        /// </summary>
        public StageIcon StageIcon => stageIcon;

        [SerializeField]
        private SquadIcon squadIcon = default;

        /// <summary>
        /// スクワッド
        /// </summary>
        public SquadIcon SquadIcon => squadIcon;

        [SerializeField]
        private RaidBossIcon raidBossIcon = default;

        /// <summary>
        /// レイドボスアイコン
        /// </summary>
        public RaidBossIcon RaidBossIcon => raidBossIcon;

        [SerializeField]
        private JoinMemberIcon joinMemberIcon;

        /// <summary>
        /// 固定メンバーアイコン
        /// </summary>
        public JoinMemberIcon JoinMemberIcon => joinMemberIcon;

        [SerializeField]
        private CookingSelectIcon cookingSelectIcon;

        /// <summary>
        /// 食事選択アイコン
        /// </summary>
        public CookingSelectIcon CookingSelectIcon => cookingSelectIcon;

        [SerializeField]
        private QuestBanner questBanner;

        /// <summary>
        /// クエストバナー
        /// </summary>
        public QuestBanner QuestBanner => questBanner;
        

        /// <summary>
        /// クエストメニュー配置
        /// </summary>
        public async Task<QuestMenu> DeployQuestMenu(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return await questMenu.Deploy(questMenu, deployer, layoutOption);
        }


        [SerializeField]
        private QuestIconListPanel questIconListPanel = default;


        /// <summary>
        /// クエストリストパネル配置
        /// </summary>
        public async Task<QuestIconListPanel> DeployQuestListPanel(QuestListLayerBase deployer,
            LayoutOption layoutOption,
            ListLayoutOption listLayoutOption, LayoutOption headerLayoutOption = null)
        {
            return await questIconListPanel.Deploy(questIconListPanel, deployer, layoutOption,
                listLayoutOption, headerLayoutOption);
        }

        [SerializeField]
        private DungeonPullBackDialog dungeonPullBackDialog = default;

        /// <summary>
        /// クエスト撤退確認ダイアログ配置
        /// </summary>
        public async Task<DungeonPullBackDialog> DeployDungeonPullBackDialog(IDeployerComponent deployer,
            PageDialogViewLayer viewLayer = null)
        {
            // viewLayer is passed on as given, and it is null when the caller leaves it out; the
            // raid and defeat dialog wrappers below do the same.
            return await DungeonPullBackDialog.DeployAsDialog
                (dungeonPullBackDialog,
                    deployer, viewLayer);
        }

        [SerializeField]
        private RaidJoinMemberDialog raidJoinMemberDialog = default;

        /// <summary>
        /// レイド固定メンバーダイアログを配置する
        /// </summary>
        public async Task<RaidJoinMemberDialog> DeployRaidJoinMemberDialog(
            IDeployerComponent deployer,
            PageDialogViewLayer viewLayer = null)
        {
            return await RaidJoinMemberDialog.DeployAsDialog(raidJoinMemberDialog, deployer, viewLayer);
        }

        [SerializeField]
        private RaidReliefDialog raidReliefDialog;

        /// <summary>
        /// レイド救援ダイアログを配置する
        /// </summary>
        public async Task<RaidReliefDialog> DeployRaidReliefDialog(
            IDeployerComponent deployer,
            PageDialogViewLayer viewLayer = null)
        {
            return await RaidReliefDialog.DeployAsDialog(raidReliefDialog, deployer, viewLayer);
        }

        [SerializeField]
        private UnitCountLimitDialog unitCountLimitDialog = default;

        /// <summary>
        /// default for a reference-type parameter is null, so this signature behaves the same as
        /// the ones that declare viewLayer = null.
        /// </summary>
        public async Task<UnitCountLimitDialog> DeployUnitCountLimitDialog(
            IDeployerComponent deployer,
            PageDialogViewLayer viewLayer = default)
        {
            return await UnitCountLimitDialog.DeployAsDialog(unitCountLimitDialog, deployer, viewLayer);
        }

        [SerializeField]
        private RaidDefeatDialog raidDefeatDialog = default;

        /// <summary>
        /// レイド敗北ダイアログ
        /// </summary>
        public async Task<RaidDefeatDialog> DeployRaidDefeatDialog(
            IDeployerComponent deployer,
            PageDialogViewLayer viewLayer = default)
        {
            return await RaidDefeatDialog.DeployAsDialog(raidDefeatDialog, deployer, viewLayer);
        }
    }
}

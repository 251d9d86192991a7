/*
 * Holds serialized references to party-screen prefabs and turns each one into a live object on
 * request through a thin async wrapper. Two components that sit inside a page layout, the list
 * header and the squad formation panel, are built by calling Deploy on the prefab itself with a
 * LayoutOption. Every other prefab goes through its own type's static DeployAsDialog with the
 * deployer and, at most, a view layer. Besides these Inspector-set references the class keeps no
 * state, so the wrappers can be called in any order and any number of times.
 */
using System.Threading.Tasks;
using UnityEngine;
using Gemini.Party;

namespace Gemini.Resource.Cache
{
    /// <summary>
    /// パーティページで使用する Prefab のキャッシュ
    /// </summary>
    [Prefab("PrefabCache/" + nameof(PartyPagePrefabCache), true)]
    public class PartyPagePrefabCache : SingletonMonoBehaviour<PartyPagePrefabCache>
    {
        /// <summary>
        /// Prefab fields stay null until assigned in the Inspector, and nothing in the class writes
        /// to them, so each wrapper deploys whatever asset is assigned there.
        /// </summary>
        [SerializeField]
        private ListHeader listHeaderPrefab = default;

        [SerializeField]
        private PartySellDialog partySellDialogPrefab = default;

        [SerializeField]
        private PartySellConfirmationDialog partySellConfirmationDialogPrefab = default;

        [SerializeField]
        private PartySellCompletedDialog partySellCompletedDialogPrefab = default;

        [SerializeField]
        private PartyEnhanceSkillMedalDialog partyEnhanceSkillMedalDialogPrefab = default;

        [SerializeField]
        private PartyEnhanceUnitDialog partyEnhanceUnitDialogPrefab = default;

        [SerializeField]
        private PartyStatusRaisingDialog partyStatusRaisingDialogPrefab = default;

        [SerializeField]
        private EvolutionDialog evolutionDialogPrefab = default;

        [SerializeField]
        private UnitEnhanceResultDialog unitEnhanceResultDialogPrefab = default;

        [SerializeField]
        private UnitStatusRaisingResultDialog unitStatusRaisingResultDialogPrefab = default;

        [SerializeField]
        private PartyLimitBreakConfirmationDialog partyLimitBreakConfirmationDialogPrefab = default;

        [SerializeField]
        private SquadBattleFormationPanel squadBattleFormationPanelPrefab = default;

        [SerializeField]
        private LeaderSelectDialog leaderSelectDialogPrefab = default;

        public async Task<ListHeader> DeployListHeader(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Deploy is called on the prefab and also receives the same prefab as its first
            // argument; the awaited result is returned as is.
            return await listHeaderPrefab.Deploy(listHeaderPrefab, deployer, layoutOption);
        }

        
        /// <summary>
        /// Backs DeploySquadAutoDialog further down. Fields here sit loosely beside their wrappers
        /// rather than all at the top, so look for a field by name, not by position.
        /// </summary>
        [SerializeField]
        private SquadAutoDialog squadAutoDialogPrefab = default;
        

        /// <summary>
        /// Backs DeployGuestSingleSquadAutoDialog, which passes its viewLayer argument on instead
        /// of null.
        /// </summary>
        [SerializeField]
        private GuestSingleSquadAutoDialog guestSingleSquadAutoDialogPrefab = default;

        public async Task<PartySellDialog> DeployPartySellDialog(IDeployerComponent deployer)
        {
            // The explicit null fills the third DeployAsDialog parameter. Later wrappers that omit
            // it rely on that parameter's default instead, but both forms pass the same prefab and
            // deployer.
            return await PartySellDialog.DeployAsDialog(partySellDialogPrefab, deployer, null);
        }

        public async Task<PartySellConfirmationDialog> DeployPartySellConfirmationDialog(IDeployerComponent deployer)
        {
            return await PartySellConfirmationDialog.DeployAsDialog(partySellConfirmationDialogPrefab, deployer,
                null);
        }

        public async Task<PartySellCompletedDialog> DeployPartySellCompletedDialog(IDeployerComponent deployer)
        {
            return await PartySellCompletedDialog.DeployAsDialog(partySellCompletedDialogPrefab, deployer, null);
        }

        public async Task<PartyEnhanceSkillMedalDialog> DeployPartyEnhanceSkillMedalDialog(IDeployerComponent deployer)
        {
            return await PartyEnhanceSkillMedalDialog.DeployAsDialog(partyEnhanceSkillMedalDialogPrefab,
                deployer, null);
        }

        public async Task<PartyEnhanceUnitDialog> DeployPartyEnhanceUnitDialog(IDeployerComponent deployer)
        {
            return await PartyEnhanceUnitDialog.DeployAsDialog(partyEnhanceUnitDialogPrefab, deployer, null);
        }

        public async Task<PartyStatusRaisingDialog> DeployPartyStatusRaisingUnitDialog(IDeployerComponent deployer)
        {
            return await PartyStatusRaisingDialog.DeployAsDialog(partyStatusRaisingDialogPrefab, deployer, null);
        }

        public async Task<EvolutionDialog> DeployEvolutionDialog(IDeployerComponent deployer)
        {
            return await EvolutionDialog.DeployAsDialog(evolutionDialogPrefab, deployer, null);
        }

        public async Task<UnitEnhanceResultDialog> DeployUnitEnhanceResultDialog(IDeployerComponent deployer)
        {
            return await UnitEnhanceResultDialog.DeployAsDialog(unitEnhanceResultDialogPrefab, deployer, null);
        }

        public async Task<UnitStatusRaisingResultDialog> DeployUnitStatusRaisingResultDialog(IDeployerComponent deployer)
        {
            return await UnitStatusRaisingResultDialog.DeployAsDialog(unitStatusRaisingResultDialogPrefab, deployer, null);
        }

        public async Task<PartyLimitBreakConfirmationDialog> DeployPartyLimitBreakConfirmationDialog(
            IDeployerComponent deployer)
        {
            return await PartyLimitBreakConfirmationDialog.DeployAsDialog(
                partyLimitBreakConfirmationDialogPrefab, deployer, null);
        }

        public async Task<SquadBattleFormationPanel> DeploySquadBattleFormationPanel(IDeployerComponent deployer,
            LayoutOption layoutOption, RectTransform squadMembersArea)
        {
            // squadMembersArea is handed to Deploy untouched, after layoutOption. This is the only
            // wrapper here that takes an extra RectTransform from the caller.
            return await squadBattleFormationPanelPrefab.Deploy(squadBattleFormationPanelPrefab, deployer, layoutOption,
                squadMembersArea);
        }

        /// <summary>
        /// Both dissolution fields hold the same DissolutionDialog type. The normal and guest-squad
        /// variants differ only in which prefab asset is assigned, so the two wrappers are told
        /// apart purely by the field they read.
        /// </summary>
        [SerializeField]
        private DissolutionDialog dissolutionDialogPrefab;

        [SerializeField]
        private DissolutionDialog dissolutionGuestSquadDialogPrefab;
        

        public async Task<DissolutionDialog> DeployDissolutionDialogPrefab(IDeployerComponent deployer)
        {
            // Passes only the prefab and deployer, leaving any further DeployAsDialog parameters
            // at their defaults.
            return await DissolutionDialog.DeployAsDialog(dissolutionDialogPrefab, deployer);
        }
        
        /// <summary>
        /// ゲストスクワッド解体ダイアログを配置する
        /// </summary>
        public async Task<DissolutionDialog> DeployDissolutionGuestSquadDialogPrefab(IDeployerComponent deployer)
        {
            // Identical to DeployDissolutionDialogPrefab apart from the field read. If the same
            // asset were assigned to both fields, the two wrappers would produce the same dialog.
            return await DissolutionDialog.DeployAsDialog(dissolutionGuestSquadDialogPrefab, deployer);
        }

        /// <summary>
        /// The copy select and copy confirm dialogs each have their own field and wrapper. The
        /// class does not chain them, so showing the confirmation after a selection is up to the
        /// caller.
        /// </summary>
        [SerializeField]
        private PartyCopySelectDialog partyCopySelectDialogPrefab;

        /// <summary>
        /// パーティコピー選択ダイアログプレハブ配置
        /// </summary>
        public async Task<PartyCopySelectDialog> DeployPartyCopySelectDialogPrefab(IDeployerComponent deployer)
        {
            return await PartyCopySelectDialog.DeployAsDialog(partyCopySelectDialogPrefab, deployer);
        }

        [SerializeField]
        private PartyCopyConfirmDialog partyCopyConfirmDialogPrefab;

        /// <summary>
        /// パーティコピー確認ダイアログプレハブ配置
        /// </summary>
        public async Task<PartyCopyConfirmDialog> DeployPartyCopyConfirmDialogPrefab(IDeployerComponent deployer)
        {
            return await PartyCopyConfirmDialog.DeployAsDialog(partyCopyConfirmDialogPrefab, deployer);
        }

        public async Task<LeaderSelectDialog> DeployLeaderSelectDialog(IDeployerComponent deployer)
        {
            return await LeaderSelectDialog.DeployAsDialog(leaderSelectDialogPrefab, deployer);
        }

        /// <summary>
        /// スクワッドオート確認ダイアログを配置する
        /// </summary>
        public async Task<SquadAutoDialog> DeploySquadAutoDialog(IDeployerComponent deployer)
        {
            return await SquadAutoDialog.DeployAsDialog(squadAutoDialogPrefab, deployer);
        }
        
        /// <summary>
        /// ゲストスクワッドオート確認ダイアログを配置する
        /// </summary>
        public async Task<GuestSingleSquadAutoDialog> DeployGuestSingleSquadAutoDialog(
            IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
        {
            // viewLayer defaults to null, so a caller that omits it reaches DeployAsDialog with
            // the same arguments as the wrappers that pass null explicitly.
            return await GuestSingleSquadAutoDialog.DeployAsDialog(guestSingleSquadAutoDialogPrefab, deployer, viewLayer);
        }

        /// <summary>
        /// Read only by DeployPartyEditDialog. Its Inspector assignment is what every call to that
        /// wrapper deploys.
        /// </summary>
        [SerializeField]
        private PartyEditDialog partyEditDialogPrefab;

        /// <summary>
        /// パーティ編集を配置する
        /// </summary>
        public async Task<PartyEditDialog> DeployPartyEditDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
        {
            return await PartyEditDialog.DeployAsDialog(partyEditDialogPrefab, deployer);
        }

        /// <summary>
        /// Read only by DeployGuardianIconListEditDialog. It follows the same two-argument
        /// DeployAsDialog pattern as the copy dialogs.
        /// </summary>
        [SerializeField]
        private GuardianIconListEditDialog guardianIconListEditDialogPrefab;

        /// <summary>
        /// 守護狛犬選択ダイアログ配置
        /// </summary>
        public async Task<GuardianIconListEditDialog> DeployGuardianIconListEditDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
        {
            return await GuardianIconListEditDialog.DeployAsDialog(guardianIconListEditDialogPrefab, deployer);
        }
    }
}

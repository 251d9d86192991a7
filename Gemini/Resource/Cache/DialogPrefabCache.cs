/*
 * Holds inspector-assigned references to dialog prefabs and offers one async method per prefab
 * that deploys it under the given deployer and returns the deployed dialog as its own component
 * type. The dialog frame and dimmer button are deployed through the prefab's own Deploy call with
 * a LayoutOption. The other dialogs go through DialogComponentBase<T>.DeployAsDialog, where T is
 * that dialog's argument or parameter type. Separately, the class keeps one PageDialogViewLayer
 * that callers set and read back, which none of the Deploy methods here read.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini.Resource.Cache
{
	[Prefab("PrefabCache/DialogPrefabCache", true)]
	public class DialogPrefabCache : SingletonMonoBehaviour<DialogPrefabCache>
	{
		/// <summary>
		/// Each prefab field is filled by Unity serialization rather than in code, so every Deploy
		/// method depends on its field being assigned on the prefab asset.
		/// </summary>
		[SerializeField]
		private DialogFrame dialogFramePrefab;

		[SerializeField]
		private DialogDimmerButton dialogFrameDimmerButtonPrefab;

		[SerializeField]
		private SquadDetailDialog squadDetailDialogPrefab;

		[SerializeField]
		private BattleFormationSelectDialog battleFormationSelectDialogPrefab;

		[SerializeField]
		private BattleFormationAbilityDialog battleFormationAbilityDialogPrefab;

		[SerializeField]
		private ListFilterDialog listFilterDialogPrefab;

		[SerializeField]
		private FriendSquadDialog friendSquadDialog;

		[SerializeField]
		private PartyAutoDialog partyAutoDialogPrefab;

		[SerializeField]
		private GuestSquadAutoDialog guestSquadAutoDialogPrefab;

		[SerializeField]
		private StageInfoDialog stageInfoDialogPrefab;

		[SerializeField]
		private Gemini.Quest.ItemAbilityDetailDialog itemAbilityDetailDialogPrefab;

		[SerializeField]
		private ItemPlaceDetailDialog itemPlaceDetailDialogPrefab;

		[SerializeField]
		private MoviePlayerDialog moviePlayerDialogPrefab;

		[SerializeField]
		private BatchDownloadDialog batchDownloadDialogPrefab;

		[SerializeField]
		private BatchDownloadConfirmDialog batchDownloadConfirmDialogPrefab;

		[SerializeField]
		private InGameWebViewDialog inGameWebViewDialogPrefab;

		[SerializeField]
		private ItemSelectDialog itemSelectDialogPrefab;

		/// <summary>
		/// Starts as null; it is written only by SetPageDialogViewLayer and read only by
		/// GetPageDialogViewLayer.
		/// </summary>
		private PageDialogViewLayer _pageDialogViewLayer;

		/// <summary>
		/// The same instance is passed on every DeployDialogDimmerButton call, so any change made
		/// to it carries into later deployments; it sets UseCenterAnchor where the frame's default
		/// sets Fill.
		/// </summary>
		private LayoutOption _dialogFrameDimmerButtonLayout = new LayoutOption
		{
			Background = true,
			UseCenterAnchor = true
		};

		public async Task<DialogFrame> DeployDialogFrame(IDeployerComponent deployer, LayoutOption layoutOption = null)
		{
			// A null option is replaced with a new LayoutOption that has Fill and Background set,
			// built on each call rather than shared like the dimmer layout.
			if (layoutOption == null)
			{
				layoutOption = new LayoutOption
				{
					Fill = true,
					Background = true
				};
			}
			// The prefab is passed as the source argument of its own Deploy call, together with
			// the deployer and the chosen layout.
			return await dialogFramePrefab.Deploy(dialogFramePrefab, deployer, layoutOption);
		}

		public async Task<DialogDimmerButton> DeployDialogDimmerButton(IDeployerComponent deployer)
		{
			return await dialogFrameDimmerButtonPrefab.Deploy(dialogFrameDimmerButtonPrefab, deployer, _dialogFrameDimmerButtonLayout);
		}

		/// <summary>
		/// From here on, each dialog uses its own argument or parameter type as T, and the optional
		/// viewLayer is passed to DeployAsDialog as given.
		/// </summary>
		public async Task<SquadDetailDialog> DeploySquadDetailDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
		{
			return await DialogComponentBase<SquadDetailDialog.DialogArgs>.DeployAsDialog(squadDetailDialogPrefab, deployer, viewLayer);
		}

		public async Task<BattleFormationSelectDialog> DeployBattleFormationSelectDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
		{
			return await DialogComponentBase<BattleFormationSelectDialog.DialogArgs>.DeployAsDialog(battleFormationSelectDialogPrefab, deployer, viewLayer);
		}

		public async Task<BattleFormationAbilityDialog> DeployBattleFormationAbilityDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
		{
			return await DialogComponentBase<BattleFormationAbilityDialog.DialogArgs>.DeployAsDialog(battleFormationAbilityDialogPrefab, deployer, viewLayer);
		}

		public async Task<ListFilterDialog> DeployListFilterDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
		{
			return await DialogComponentBase<ListFilterDialog.DialogArgs>.DeployAsDialog(listFilterDialogPrefab, deployer, viewLayer);
		}

		public async Task<FriendSquadDialog> DeployFriendSquadDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
		{
			return await DialogComponentBase<FriendSquadDialog.DialogArgs>.DeployAsDialog(friendSquadDialog, deployer, viewLayer);
		}

		public async Task<PartyAutoDialog> DeployPartyAutoDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
		{
			return await DialogComponentBase<PartyAutoDialog.DialogArgs>.DeployAsDialog(partyAutoDialogPrefab, deployer, viewLayer);
		}

		public async Task<GuestSquadAutoDialog> DeployGuestSquadAutoDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
		{
			return await DialogComponentBase<GuestSquadAutoDialog.DialogArgs>.DeployAsDialog(guestSquadAutoDialogPrefab, deployer, viewLayer);
		}

		public async Task<StageInfoDialog> DeployStageInfoDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
		{
			return await DialogComponentBase<StageInfoDialog.DialogParameter>.DeployAsDialog(stageInfoDialogPrefab, deployer, null);
		}

		public async Task<Gemini.Quest.ItemAbilityDetailDialog> DeployItemAbilityDetailDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
		{
			return await DialogComponentBase<Gemini.Quest.ItemAbilityDetailDialog.ShowParameter>.DeployAsDialog(itemAbilityDetailDialogPrefab, deployer, viewLayer);
		}

		public async Task<ItemPlaceDetailDialog> DeployItemPlaceDetailDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
		{
			return await DialogComponentBase<ItemPlaceDetailDialog.ShowParameter>.DeployAsDialog(itemPlaceDetailDialogPrefab, deployer, viewLayer);
		}

		public async Task<MoviePlayerDialog> DeployMoviePlayerDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
		{
			return await DialogComponentBase<MoviePlayerDialog.DialogArgs>.DeployAsDialog(moviePlayerDialogPrefab, deployer, viewLayer);
		}

		public async Task<BatchDownloadDialog> DeployBatchDownloadDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
		{
			return await DialogComponentBase<BatchDownloadDialog.DialogArgs>.DeployAsDialog(batchDownloadDialogPrefab, deployer, viewLayer);
		}

		public async Task<BatchDownloadConfirmDialog> DeployBatchDownloadConfirmDialog(IDeployerComponent deployer)
		{
			return await DialogComponentBase<BatchDownloadDialog.DialogArgs>.DeployAsDialog(batchDownloadConfirmDialogPrefab, deployer, null);
		}

		public async Task<InGameWebViewDialog> DeployInGameWebViewDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
		{
			// This dialog's argument type is string rather than a nested argument class.
			return await DialogComponentBase<string>.DeployAsDialog(inGameWebViewDialogPrefab, deployer, viewLayer);
		}

		public PageDialogViewLayer GetPageDialogViewLayer()
		{
			// Unity's overloaded == treats a destroyed object as null, so a layer that was stored
			// earlier and later destroyed, or whose GameObject is gone, makes this return null
			// instead of a dead reference.
			if (!(_pageDialogViewLayer == null) && !(_pageDialogViewLayer.gameObject == null))
			{
				return _pageDialogViewLayer;
			}
			return null;
		}

		/// <summary>
		/// Stores the reference as given, including null, and replaces any earlier one; nothing
		/// here clears it when the layer is destroyed, so the getter rechecks it on each read.
		/// </summary>
		public void SetPageDialogViewLayer(PageDialogViewLayer viewLayer)
		{
			_pageDialogViewLayer = viewLayer;
		}

		/// <summary>
		/// Follows the same DeployAsDialog pattern as the dialogs above, keyed on
		/// ItemSelectDialog.ShowParameter.
		/// </summary>
		public async Task<ItemSelectDialog> DeployItemSelectDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
		{
			return await DialogComponentBase<ItemSelectDialog.ShowParameter>.DeployAsDialog(itemSelectDialogPrefab, deployer, viewLayer);
		}
	}
}

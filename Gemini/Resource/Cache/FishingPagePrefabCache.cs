/*
 * Holds inspector-assigned references to the fishing page's dialog prefabs and a reward icon
 * prefab. Each dialog has one async method that deploys it under the given deployer through
 * DialogComponentBase<T>.DeployAsDialog, with T that dialog's ShowParameter type. None of these
 * methods takes a view layer, and each passes null in its place. The reward icon is not deployed
 * here; it is only exposed through a read-only property.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini.Resource.Cache
{
	[Prefab("PrefabCache/FishingPagePrefabCache", true)]
	public class FishingPagePrefabCache : SingletonMonoBehaviour<FishingPagePrefabCache>
	{
		[SerializeField]
		private FishingAreaDialog fishingAreaDialogPrefab;

		[SerializeField]
		private FishingBaitDialog fishingBaitDialogPrefab;

		[SerializeField]
		private FishingNoteDialog fishingNoteDialogPrefab;

		[SerializeField]
		private FishingInformationDialog fishingInformationDialogPrefab;

		[SerializeField]
		private FishingResultDialog fishingResultDialogPrefab;

		[SerializeField]
		private FishingGachaResultDialog fishingGachaResultDialogPrefab;

		[SerializeField]
		private FishingDetailDialog fishingDetailDialogPrefab;

		[SerializeField]
		private FishingRewardIcon fishingRewardIcon;

		/// <summary>
		/// Returns the serialized icon prefab reference itself, not a deployed instance.
		/// </summary>
		public FishingRewardIcon FishingRewardIcon => fishingRewardIcon;

		/// <summary>
		/// The null third argument is the view layer, so every fishing dialog is deployed without
		/// one, unlike the DialogPrefabCache methods that let callers pass it.
		/// </summary>
		public async Task<FishingAreaDialog> DeployFishingAreaDialog(IDeployerComponent deployer)
		{
			return await DialogComponentBase<FishingAreaDialog.ShowParameter>.DeployAsDialog(fishingAreaDialogPrefab, deployer, null);
		}

		public async Task<FishingBaitDialog> DeployFishingBaitDialog(IDeployerComponent deployer)
		{
			return await DialogComponentBase<FishingBaitDialog.ShowParameter>.DeployAsDialog(fishingBaitDialogPrefab, deployer, null);
		}

		public async Task<FishingNoteDialog> DeployFishingNoteDialog(IDeployerComponent deployer)
		{
			return await DialogComponentBase<FishingNoteDialog.ShowParameter>.DeployAsDialog(fishingNoteDialogPrefab, deployer, null);
		}

		/// <summary>
		/// The method name drops the Fishing prefix, but it deploys fishingInformationDialogPrefab
		/// like the others deploy their own fields.
		/// </summary>
		public async Task<FishingInformationDialog> DeployInformationDialog(IDeployerComponent deployer)
		{
			return await DialogComponentBase<FishingInformationDialog.ShowParameter>.DeployAsDialog(fishingInformationDialogPrefab, deployer, null);
		}

		public async Task<FishingResultDialog> DeployFishingResultDialog(IDeployerComponent deployer)
		{
			return await DialogComponentBase<FishingResultDialog.ShowParameter>.DeployAsDialog(fishingResultDialogPrefab, deployer, null);
		}

		public async Task<FishingGachaResultDialog> DeployFishingGachaResultDialog(IDeployerComponent deployer)
		{
			return await DialogComponentBase<FishingGachaResultDialog.ShowParameter>.DeployAsDialog(fishingGachaResultDialogPrefab, deployer, null);
		}

		public async Task<FishingDetailDialog> DeployFishingDetailDialog(IDeployerComponent deployer)
		{
			return await DialogComponentBase<FishingDetailDialog.ShowParameter>.DeployAsDialog(fishingDetailDialogPrefab, deployer, null);
		}
	}
}

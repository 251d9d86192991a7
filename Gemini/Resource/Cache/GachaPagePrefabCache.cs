/*
 * Gives the draw screens one place to get new copies of their panels, lists and dialogs from the
 * templates set in the inspector. Each Deploy method reads one serialized field and hands it to a
 * deploy routine along with the caller's deployer. Panels and lists also pass the caller's layout
 * and, for most of them, a parent. The awaited result is then returned typed and unchanged. The
 * serialized templates are the only state, nothing here writes them at runtime, and no call order
 * is required beyond the singleton existing.
 */
using Gemini.Gacha;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini.Resource.Cache
{
	/// <summary>
	/// Singleton holding the draw-screen templates: panels and lists are placed with a caller-given
	/// layout and optional parent, dialogs through DeployAsDialog.
	/// </summary>
	[Prefab("PrefabCache/GachaPagePrefabCache", true)]
	public class GachaPagePrefabCache : SingletonMonoBehaviour<GachaPagePrefabCache>
	{
		[SerializeField]
		private GachaTicketViewPanel gachaTicketViewPanelPrefab;

		/// <summary>
		/// Like the ticket view panel above, this template is deployed with a layout and no parent
		/// argument; these are the only two such templates.
		/// </summary>
		[SerializeField]
		private GachaTypeViewPanel gachaTypeViewPanelPrefab;

		[SerializeField]
		private GachaConfirmationDialog gachaConfirmationDialogPrefab;

		[SerializeField]
		private GachaLineupDialog gachaLineupDialogPrefab;

		[SerializeField]
		private GachaBoxLineupDialog gachaBoxLineupDialogPrefab;

		/// <summary>
		/// Deployed by DeployGachaBoxResultDialog rather than a method carrying its own name; the
		/// box lineup template above is a separate dialog with its own method.
		/// </summary>
		[SerializeField]
		private MultiGachaResultDialog multiGachaResultDialogPrefab;

		[SerializeField]
		private GachaChoosenDialog gachaChoosenDialogPrefab;

		[SerializeField]
		private GachaChoosenConfirmationDialog gachaChoosenConfirmationDialogPrefab;

		[SerializeField]
		private GachaResultDialog gachaResultDialogPrefab;

		/// <summary>
		/// From this field down to the choose-pickup panel, every template has a Deploy method
		/// taking an optional parent; the three lists take a ListLayoutOption and the rest take a
		/// LayoutOption.
		/// </summary>
		[SerializeField]
		private GachaTypeButtonPanel gachaTypeButtonPanelPrefab;

		[SerializeField]
		private GachaLineupList gachaLineupListPrefab;

		[SerializeField]
		private GachaTicketList gachaTicketListPrefab;

		[SerializeField]
		private GachaChoosePickupUnitList gachaChoosePickupUnitListPrefab;

		/// <summary>
		/// Each panel template maps to one Deploy method of the same shape. Adding a panel
		/// therefore means adding a field here and a matching method below.
		/// </summary>
		[SerializeField]
		private LimitedPanel limitedPanelPrefab;

		[SerializeField]
		private GemPanel gemPanelPrefab;

		[SerializeField]
		private FriendPointPanel friendPointPanelPrefab;

		[SerializeField]
		private TicketPanel ticketPanelPrefab;

		[SerializeField]
		private BoxGachaPanel boxGachaPanelPrefab;

		[SerializeField]
		private StepUpPanel stepUpPanelPrefab;

		[SerializeField]
		private ChoosePickupPanel choosePickupPanelPrefab;

		/// <summary>
		/// The two choose-pickup dialogs go through DeployAsDialog with the deployer alone, as
		/// every other dialog in this cache does.
		/// </summary>
		[SerializeField]
		private ChoosePickupGachaDialog choosePickupGachaDialogPrefab;

		[SerializeField]
		private ChoosePickupGachaConfirmationDialog choosePickupGachaConfirmationDialogPrefab;

		/// <summary>
		/// Has an empty body; calling it only makes sure the singleton exists, and the templates
		/// need no setup past inspector assignment.
		/// </summary>
		public void Initialize()
		{
		}

		/// <summary>
		/// No parent parameter here, unlike the later panels; placement is left to the deployer and
		/// the layout alone.
		/// </summary>
		public async Task<GachaTicketViewPanel> DeployGachaTicketViewPanel(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			// The template is both the object Deploy is called on and its first argument. The
			// generic argument matches the field's type, so the awaited result is returned without
			// a cast.
			return await gachaTicketViewPanelPrefab.Deploy<GachaTicketViewPanel>(gachaTicketViewPanelPrefab, deployer, layoutOption);
		}

		public async Task<GachaTypeViewPanel> DeployGachaTypeViewPanel(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			return await gachaTypeViewPanelPrefab.Deploy<GachaTypeViewPanel>(gachaTypeViewPanelPrefab, deployer, layoutOption);
		}

		public async Task<GachaConfirmationDialog> DeployGachaConfirmationDialog(IDeployerComponent deployer)
		{
			// Called without a view layer argument, unlike the general dialog cache.
			return await DialogComponentBase<GachaConfirmationDialog.ShowParameterType>.DeployAsDialog(gachaConfirmationDialogPrefab, deployer);
		}

		public async Task<GachaLineupDialog> DeployGachaLineupDialog(IDeployerComponent deployer)
		{
			// The base class is closed over each dialog's own nested ShowParameterType, so each
			// dialog calls the static DeployAsDialog of a different constructed type.
			return await DialogComponentBase<GachaLineupDialog.ShowParameterType>.DeployAsDialog(gachaLineupDialogPrefab, deployer);
		}

		public async Task<GachaBoxLineupDialog> DeployGachaBoxLineupDialog(IDeployerComponent deployer)
		{
			return await DialogComponentBase<GachaBoxLineupDialog.ShowParameterType>.DeployAsDialog(gachaBoxLineupDialogPrefab, deployer);
		}

		public async Task<GachaResultDialog> DeployGachaResultDialog(IDeployerComponent deployer)
		{
			return await DialogComponentBase<GachaResultDialog.ShowParameterType>.DeployAsDialog(gachaResultDialogPrefab, deployer);
		}

		/// <summary>
		/// Named for box draws, yet it deploys the multi-draw result dialog template; callers for
		/// several-result screens use this method.
		/// </summary>
		public async Task<MultiGachaResultDialog> DeployGachaBoxResultDialog(IDeployerComponent deployer)
		{
			// Both the template and the ShowParameterType belong to MultiGachaResultDialog;
			// despite the method name, no box-specific type is involved.
			return await DialogComponentBase<MultiGachaResultDialog.ShowParameterType>.DeployAsDialog(multiGachaResultDialogPrefab, deployer);
		}

		/// <summary>
		/// A null parent is passed through to Deploy, which then decides the placement itself.
		/// </summary>
		public async Task<GachaTypeButtonPanel> DeployGachaTypeButtonPanel(IDeployerComponent deployer, LayoutOption layoutOption, Transform parent = null)
		{
			// A caller that omits parent passes null, while layoutOption has no default and must
			// always be supplied.
			return await gachaTypeButtonPanelPrefab.Deploy<GachaTypeButtonPanel>(gachaTypeButtonPanelPrefab, deployer, layoutOption, parent);
		}

		public async Task<GachaChoosenDialog> DeployGachaChoosenDialog(IDeployerComponent deployer)
		{
			return await DialogComponentBase<GachaChoosenDialog.ShowParameterType>.DeployAsDialog(gachaChoosenDialogPrefab, deployer);
		}

		public async Task<GachaChoosenConfirmationDialog> DeployGachaChoosenConfirmationDialog(IDeployerComponent deployer)
		{
			return await DialogComponentBase<GachaChoosenConfirmationDialog.ShowParameterType>.DeployAsDialog(gachaChoosenConfirmationDialogPrefab, deployer);
		}

		/// <summary>
		/// Lists take a ListLayoutOption rather than the LayoutOption used by panels.
		/// </summary>
		public async Task<GachaTicketList> DeployGachaTicketList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parent = null)
		{
			return await gachaTicketListPrefab.Deploy<GachaTicketList>(gachaTicketListPrefab, deployer, layoutOption, parent);
		}

		public async Task<GachaLineupList> DeployGachaLineupList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parent = null)
		{
			return await gachaLineupListPrefab.Deploy<GachaLineupList>(gachaLineupListPrefab, deployer, layoutOption, parent);
		}

		public async Task<GachaChoosePickupUnitList> DeployGachaChoosePickupUnitList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parent = null)
		{
			// Same shape as the other two list methods: it takes the caller's ListLayoutOption and
			// an optional parent, and returns the list typed as the template.
			return await gachaChoosePickupUnitListPrefab.Deploy<GachaChoosePickupUnitList>(gachaChoosePickupUnitListPrefab, deployer, layoutOption, parent);
		}

		public async Task<LimitedPanel> DeployLimitedPanel(IDeployerComponent deployer, LayoutOption layoutOption, Transform parent = null)
		{
			return await limitedPanelPrefab.Deploy<LimitedPanel>(limitedPanelPrefab, deployer, layoutOption, parent);
		}

		public async Task<GemPanel> DeployGemPanel(IDeployerComponent deployer, LayoutOption layoutOption, Transform parent = null)
		{
			return await gemPanelPrefab.Deploy<GemPanel>(gemPanelPrefab, deployer, layoutOption, parent);
		}

		public async Task<FriendPointPanel> DeployFriendPointPanel(IDeployerComponent deployer, LayoutOption layoutOption, Transform parent = null)
		{
			return await friendPointPanelPrefab.Deploy<FriendPointPanel>(friendPointPanelPrefab, deployer, layoutOption, parent);
		}

		public async Task<TicketPanel> DeployTicketPanel(IDeployerComponent deployer, LayoutOption layoutOption, Transform parent = null)
		{
			return await ticketPanelPrefab.Deploy<TicketPanel>(ticketPanelPrefab, deployer, layoutOption, parent);
		}

		public async Task<BoxGachaPanel> DeployBoxGachaPanel(IDeployerComponent deployer, LayoutOption layoutOption, Transform parent = null)
		{
			// Panel methods differ only in which template field they read. The method name and
			// return type come from that field, and the arguments pass through unchanged.
			return await boxGachaPanelPrefab.Deploy<BoxGachaPanel>(boxGachaPanelPrefab, deployer, layoutOption, parent);
		}

		/// <summary>
		/// Method name says StepUpGacha while the template and type are StepUpPanel.
		/// </summary>
		public async Task<StepUpPanel> DeployStepUpGachaPanel(IDeployerComponent deployer, LayoutOption layoutOption, Transform parent = null)
		{
			return await stepUpPanelPrefab.Deploy<StepUpPanel>(stepUpPanelPrefab, deployer, layoutOption, parent);
		}

		/// <summary>
		/// Named for the draw but returns the pickup panel; the dialog of the same feature is
		/// DeployChoosePickupGachaDialog below.
		/// </summary>
		public async Task<ChoosePickupPanel> DeployChoosePickupGacha(IDeployerComponent deployer, LayoutOption layoutOption, Transform parent = null)
		{
			return await choosePickupPanelPrefab.Deploy<ChoosePickupPanel>(choosePickupPanelPrefab, deployer, layoutOption, parent);
		}

		public async Task<ChoosePickupGachaDialog> DeployChoosePickupGachaDialog(IDeployerComponent deployer)
		{
			return await DialogComponentBase<ChoosePickupGachaDialog.ShowParameterType>.DeployAsDialog(choosePickupGachaDialogPrefab, deployer);
		}

		public async Task<ChoosePickupGachaConfirmationDialog> DeployChoosePickupGachaConfirmationDialog(IDeployerComponent deployer)
		{
			// Last of the dialog methods. Like every dialog method in this cache, it takes only
			// the deployer, so a caller cannot pick a view layer for it.
			return await DialogComponentBase<ChoosePickupGachaConfirmationDialog.ShowParameterType>.DeployAsDialog(choosePickupGachaConfirmationDialogPrefab, deployer);
		}
	}
}

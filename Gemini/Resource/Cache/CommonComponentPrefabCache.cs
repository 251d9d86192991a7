/*
 * Keeps inspector-assigned prefabs for shared UI components on a singleton, and either exposes
 * them as read-only properties or builds instances from them. MakeItemIcon instantiates an item
 * icon synchronously and then layers optional settings over what Initialize set up. Each Deploy
 * method passes its stored prefab to that prefab's own Deploy call, with the deployer, a layout
 * option and sometimes a parent, and awaits the instance. The battle map dialog goes through
 * DialogComponentBase.DeployAsDialog instead. Some Deploy methods build a default layout when the
 * caller passes null.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini.Resource.Cache
{
    [Prefab("PrefabCache/CommonComponentPrefabCache", isAssetBundle: true)]
    public class CommonComponentPrefabCache : SingletonMonoBehaviour<CommonComponentPrefabCache>
    {
        [SerializeField]
        private ItemIcon itemIconPrefab;

        public ItemIcon ItemIconPrefab => itemIconPrefab;
        
        /// <summary>
        /// Builds the icon in a fixed order: Initialize first, then each optional flag, so every
        /// flag overrides whatever Initialize left. The defaults keep long click on, the frame
        /// shown, the quantity hidden, the size from the prefab and the image cached. itemEntity is
        /// read again only when includeName is true or _isSpriteCached is false.
        /// </summary>
        public ItemIcon MakeItemIcon(Transform parent, GeServerAgent.Model.Entity.ViewModel.Item.IItemEntity itemEntity, bool visibleNew = false, bool buttonEnabled = true, GeServerAgent.Model.Entity.Define.Rarity? fallbackRarity = null, bool isSetLimitedDate = true,
            bool useLongClick = true, bool quantityDisplay = false, bool rarityVisible = true, bool isClickDetailTransition = false,
            bool includeName = false, Vector2? iconSize = null, bool _isSpriteCached = true)
        {
            // The clone is parented at creation; with a null parent Unity places it at the scene
            // root.
            var icon = GameObject.Instantiate(ItemIconPrefab, parent);
            // Only these five options reach Initialize; the remaining parameters are applied
            // afterwards.
            icon.Initialize(itemEntity, visibleNew, buttonEnabled, fallbackRarity, isSetLimitedDate);
            // Set after Initialize, so long-click follows useLongClick whatever Initialize
            // configured.
            icon.IsLongClickable = useLongClick;
            if (quantityDisplay) icon.ShowItemQuantity();
            // Deactivating the Frame object hides it without touching the icon's item data.
            if (!rarityVisible) icon.Frame.gameObject.SetActive(false);
            // Assigns a click handler that ignores its argument and opens the item detail dialog
            // for this icon.
            if (isClickDetailTransition) icon.OnClick = _ => icon.ShowItemDetailDialog();
            // The icon's object takes the item's name.
            if (includeName) icon.name = itemEntity.Name;
            // Only a supplied size is written to sizeDelta; otherwise the prefab's own
            // RectTransform size stays.
            if (iconSize.HasValue) icon.GetComponent<RectTransform>().sizeDelta = iconSize.Value;
            // Initialize loads the image through the cache; without it the image is loaded again uncached.
            if (!_isSpriteCached) ItemUtil.LoadItemImage(icon.ItemImage, itemEntity, enableCache: false);
            return icon;
        }

        /// <summary>
        /// Prefabs declared from here that have no property can only be used through their Deploy
        /// methods.
        /// </summary>
        [SerializeField]
        private HorizontalTabMenu horizontalTabMenuPrefab;

        [SerializeField]
        private Pager pagerPrefab;

        [SerializeField]
        private UnitDetailPanel unitDetailPanelPrefab;
        [SerializeField]
        private AccessoryDetailPanel accessoryDetailPanelPrefab;
        [SerializeField]
        private GuardianDetailPanel guardianDetailPanelPrefab;

        /// <summary>
        /// The prefab is both the target of Deploy and its first argument, and the awaited result
        /// is returned unchanged.
        /// </summary>
        public async Task<HorizontalTabMenu> DeployHorizontalTabMenu(IDeployerComponent deployer, LayoutOption layoutOption, Transform parentTransform = null)
            => await horizontalTabMenuPrefab.Deploy(horizontalTabMenuPrefab, deployer, layoutOption, parentTransform);

        public async Task<Pager> DeployPager(IDeployerComponent deployer, LayoutOption layoutOption)
			=> await pagerPrefab.Deploy(pagerPrefab, deployer, layoutOption);

        /// <summary>
        /// A null layoutOption becomes a new LayoutOption with MarginLeft 988 and a center anchor.
        /// The accessory and guardian panel methods build the same default independently, so
        /// changing one leaves the others as they are.
        /// </summary>
        public async Task<UnitDetailPanel> DeployUnitDetailPanel(IDeployerComponent deployer, LayoutOption layoutOption = null)
        {
            if (layoutOption == null)
            {
                layoutOption = new LayoutOption() { MarginLeft = 988, UseCenterAnchor = true };
            }
            return await unitDetailPanelPrefab.Deploy(unitDetailPanelPrefab, deployer, layoutOption);
        }

        public async Task<AccessoryDetailPanel> DeployAccessoryDetailPanel(IDeployerComponent deployer, LayoutOption layoutOption = null)
        {
            if (layoutOption == null)
            {
                layoutOption = new LayoutOption() { MarginLeft = 988, UseCenterAnchor = true };
            }
            return await accessoryDetailPanelPrefab.Deploy(accessoryDetailPanelPrefab, deployer, layoutOption);
        }

        public async Task<GuardianDetailPanel> DeployGuardianDetailPanel(IDeployerComponent deployer, LayoutOption layoutOption = null)
        {
            if (layoutOption == null)
            {
                layoutOption = new LayoutOption() { MarginLeft = 988, UseCenterAnchor = true };
            }
            return await guardianDetailPanelPrefab.Deploy(guardianDetailPanelPrefab, deployer, layoutOption);
        }

        /// <summary>
        /// The prefabs from FoldableList through MediumNarrowButton are exposed only as properties,
        /// with no Deploy wrapper in this class.
        /// </summary>
        [SerializeField]
        private FoldableList foldableList;
        public FoldableList FoldableList => foldableList;

        [SerializeField]
        private AbilityDetail abilityDetail;
        public AbilityDetail AbilityDetail => abilityDetail;

        [SerializeField]
        private UnitParameterDetail unitParameterDetail;
        public UnitParameterDetail UnitParameterDetail => unitParameterDetail;

        [SerializeField]
        private BlueLongButton blueLongButton;
        public BlueLongButton BlueLongButton => blueLongButton;

        [SerializeField]
        private ShortMediumButton shortMediumButtonPrefab;
        public ShortMediumButton ShortMediumButton => shortMediumButtonPrefab;

        [SerializeField]
        private MediumWideButton mediumWideButtonPrefab;
        public MediumWideButton MediumWideButton => mediumWideButtonPrefab;

        [SerializeField]
        private MediumMediumButton mediumMediumButtonPrefab;
        public MediumMediumButton MediumMediumButton => mediumMediumButtonPrefab;

        [SerializeField]
        private MediumNarrowButton mediumNarrowButtonPrefab;
        public MediumNarrowButton MediumNarrowButton => mediumNarrowButtonPrefab;

        [SerializeField]
        private BattleMapMenuDialog battleMapMenuDialog;

        /// <summary>
        /// Uses the static DeployAsDialog typed by the dialog's DialogArgs instead of a Deploy call
        /// on the prefab; viewLayer is forwarded even when null.
        /// </summary>
        public async Task<BattleMapMenuDialog> DeployBattleMapMenuDialog(IDeployerComponent deployer, PageDialogViewLayer viewLayer = null)
            => await DialogComponentBase<BattleMapMenuDialog.DialogArgs>.DeployAsDialog(battleMapMenuDialog, deployer, viewLayer);

        [SerializeField]
        private LineOrnament lineOrnamentPrefab;

        /// <summary>
        /// The title is set only after Deploy completes, so the ornament already shows it when the
        /// returned task finishes.
        /// </summary>
        public async Task<LineOrnament> DeployLineOrnament(string title, IDeployerComponent deployer, LayoutOption layoutOption, Transform parentTransform = null)
        {
            var ornament = await lineOrnamentPrefab.Deploy(lineOrnamentPrefab, deployer, layoutOption, parentTransform);
            ornament.Title.text = title;
            return ornament;
        }

        [SerializeField]
        private StandImageDetailComponent standImageDetailComponentPrefab;

        public async Task<StandImageDetailComponent> DeployStandImageDetailComponent(IDeployerComponent deployer, LayoutOption layoutOption, Transform parentTransform = null)
            => await standImageDetailComponentPrefab.Deploy(standImageDetailComponentPrefab, deployer, layoutOption, parentTransform);

        [SerializeField]
        private TabMenuPanel tabMenuPanelPrefab;
        /// <summary>
        /// Unlike the detail panels, the null default here is only MarginLeft 14, with no center
        /// anchor, and it is built fresh on each call.
        /// </summary>
        public async Task<TabMenuPanel> DeployTabMenuPanel(IDeployerComponent deployer, LayoutOption layoutOption = null, Transform parentTransform = null)
        {
            if (layoutOption == null)
            {
                layoutOption = new LayoutOption() { MarginLeft = 14 };
            }
            return await tabMenuPanelPrefab.Deploy(tabMenuPanelPrefab, deployer, layoutOption, parentTransform);
        }
    }
}

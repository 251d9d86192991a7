/*
 * Holds inspector-assigned prefabs for list-style UI components on a singleton tagged with an
 * asset-bundle prefab path. A few prefabs are exposed directly through read-only properties, and
 * all the others are private and reachable only through a Deploy method. Each Deploy method calls
 * Deploy on its stored prefab, passing that same prefab plus the deployer, a layout option and,
 * for some, a parent transform, then awaits and returns the instance. The serialized prefab
 * references are the only state kept between calls.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity;
using UnityEngine;


namespace Gemini.Resource.Cache
{
    [Prefab("PrefabCache/ListPrefabCache", isAssetBundle: true)]
    public class ListPrefabCache : SingletonMonoBehaviour<ListPrefabCache>
    {
        /// <summary>
        /// Every prefab field must be assigned in the inspector before its property or Deploy
        /// method is used, since each is dereferenced directly.
        /// </summary>
        [SerializeField]
        private CommonIconList commonIconListPrefab;

        public CommonIconList CommonIconListPrefab => commonIconListPrefab;

        /// <summary>
        /// The counter, filter and gacha filter prefabs have no property and are reached through
        /// the Deploy methods that take a plain LayoutOption.
        /// </summary>
        [SerializeField]
        private ListCounter listCounterPrefab;

        [SerializeField]
        private ListFilterComponent listFilterComponentPrefab;

        [SerializeField]
        private ListFilterForGachaComponent listFilterForGachaComponentPrefab;

        /// <summary>
        /// ListBody and WrapListBody are handed out as raw prefabs, with no Deploy method here to
        /// place them.
        /// </summary>
        [SerializeField]
        private ListBody listBodyPrefab;

        public ListBody ListBodyPrefab => listBodyPrefab;

        [SerializeField]
        private WrapListBody wrapListBodyPrefab;

        public WrapListBody WrapListBodyPrefab => wrapListBodyPrefab;

        /// <summary>
        /// The remove icon and cooking top icon are likewise exposed only as properties.
        /// </summary>
        [SerializeField]
        private RemoveIcon removeIconPrefab;

        public RemoveIcon RemoveIconPrefab => removeIconPrefab;

        [SerializeField]
        private CookingSelectTopIcon cookingSelectTopIconPrefab;

        public CookingSelectTopIcon CookingSelectTopIconPrefab => cookingSelectTopIconPrefab;
        
        /// <summary>
        /// Unit, accessory and guardian lists each come as a plain and a Wrap variant, and each
        /// variant has its own prefab and Deploy method.
        /// </summary>
        [SerializeField]
        private UnitList unitListPrefab;

        [SerializeField]
        private WrapUnitList wrapUnitListPrefab;

        [SerializeField]
        private AccessoryList accessoryListPrefab;

        [SerializeField]
        private WrapAccessoryList wrapAccessoryListPrefab;

        [SerializeField]
        private GuardianList guardianListPrefab;

        [SerializeField]
        private WrapGuardianList wrapGuardianListPrefab;
        
        [SerializeField]
        private RecipeList recipeListPrefab;
        
        [SerializeField]
        private RecipeMaterialPlaceList recipeMaterialPlaceListPrefab;

        /// <summary>
        /// The field is named materialListPrefab but holds a MaterialCreationList, which
        /// DeployMaterialCreationList uses.
        /// </summary>
        [SerializeField]
        private MaterialCreationList materialListPrefab;

        [SerializeField]
        private FishingBaitList fishingBaitListPrefab;

        [SerializeField]
        private FishingZoneList fishingZoneListPrefab;

        /// <summary>
        /// seafoodListPrefab is read by DeploySeafoodList.
        /// </summary>
        [SerializeField]
        private FishingSeafoodList seafoodListPrefab;

        [SerializeField]
        private FishingLogList fishingLogListPrefab;

        [SerializeField]
        private FishingRankingList fishingRankingListPrefab;

        [SerializeField]
        private QuestIconGridList questIconGridListPrefab;

        [SerializeField]
        private QuestIconVerticalList questIconVerticalListPrefab;

        [SerializeField]
        private OptionItemList optionItemListPrefab;

        [SerializeField]
        private ItemList itemListPrefab;

        [SerializeField]
        private AlbumList albumListPrefab;

        [SerializeField]
        private AlbumDetailList albumDetailListPrefab;
        
        /// <summary>
        /// serialListPrefab is read by DeployOptionSerialCodeList.
        /// </summary>
        [SerializeField]
        private SerialCodeList serialListPrefab;
        
        [SerializeField]
        private PresentEntityList presentEntityListPrefab;
        
        [SerializeField]
        private ShopItemList shopItemListPrefab;
        
        [SerializeField]
        private ExchangeList exchangeListPrefab;
        
        [SerializeField]
        private FriendIconList friendIconListPrefab;

        [SerializeField]
        private PlayerList playerListPrefab;

        [SerializeField]
        private ProfileList profileListPrefab;

        [SerializeField]
        private FishingAreaList fishingAreaListPrefab;

        [SerializeField]
        private LimitBreakItemList limitBreakItemListPrefab;
        
        /// <summary>
        /// Declared with its full Gemini.UnitDetail namespace, which the return type of its Deploy
        /// method repeats.
        /// </summary>
        [SerializeField]
        private Gemini.UnitDetail.UnitDetailSkillMedalInfoList unitDetailSkillMedalInfoListPrefab;

        /// <summary>
        /// These two prefabs are declared last, but their Deploy methods sit among the others.
        /// </summary>
        [SerializeField] private AbilityIconList abilityIconListPrefab;

        [SerializeField] private ItemSelectList itemSelectListPrefab;

        /// <summary>
        /// Passes no parent transform, so placement is left to Deploy's handling of a missing
        /// parent. Like every method here, it awaits and returns the result unchanged, and any
        /// exception from Deploy comes out through the returned task.
        /// </summary>
        public async Task<ListCounter> DeployListCounter(IDeployerComponent deployer, LayoutOption layoutOption)
            => await listCounterPrefab.Deploy(listCounterPrefab, deployer, layoutOption);

        /// <summary>
        /// The optional parent defaults to null and is forwarded as is, so omitting it is the same
        /// as passing null.
        /// </summary>
        public async Task<ListFilterComponent> DeployListFilter(
            IDeployerComponent deployer, LayoutOption layoutOption, Transform parent = null)
            => await listFilterComponentPrefab.Deploy(listFilterComponentPrefab, deployer, layoutOption, parent);

        /// <summary>
        /// Same shape as DeployListFilter but backed by the separate gacha filter prefab.
        /// </summary>
        public async Task<ListFilterForGachaComponent> DeployListForGachaFilter(
            IDeployerComponent deployer, LayoutOption layoutOption, Transform parent = null)
            => await listFilterForGachaComponentPrefab.Deploy(listFilterForGachaComponentPrefab, deployer, layoutOption, parent);

        /// <summary>
        /// From here the unit, accessory, guardian, recipe and material lists take a
        /// ListLayoutOption rather than a LayoutOption, with an optional parent.
        /// </summary>
        public async Task<UnitList> DeployUnitList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parent = null)
            => await unitListPrefab.Deploy(unitListPrefab, deployer, layoutOption, parent);

        /// <summary>
        /// The Wrap variant reads wrapUnitListPrefab, so changing one unit list prefab leaves the
        /// other untouched.
        /// </summary>
        public async Task<WrapUnitList> DeployWrapUnitList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parent = null)
            => await wrapUnitListPrefab.Deploy(wrapUnitListPrefab, deployer, layoutOption, parent);

        public async Task<AccessoryList> DeployAccessoryList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parent = null)
            => await accessoryListPrefab.Deploy(accessoryListPrefab, deployer, layoutOption, parent);

        public async Task<WrapAccessoryList> DeployWrapAccessoryList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parent = null)
            => await wrapAccessoryListPrefab.Deploy(wrapAccessoryListPrefab, deployer, layoutOption, parent);

        public async Task<GuardianList> DeployGuardianList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parent = null)
            => await guardianListPrefab.Deploy(guardianListPrefab, deployer, layoutOption, parent);

        public async Task<WrapGuardianList> DeployWrapGuardianList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parent = null)
            => await wrapGuardianListPrefab.Deploy(wrapGuardianListPrefab, deployer, layoutOption, parent);

        public async Task<RecipeList> DeployRecipeList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parent = null)
            => await recipeListPrefab.Deploy(recipeListPrefab, deployer, layoutOption, parent);

        /// <summary>
        /// Deploys the MaterialCreationList held in materialListPrefab.
        /// </summary>
        public async Task<MaterialCreationList> DeployMaterialCreationList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parent = null)
            => await materialListPrefab.Deploy(materialListPrefab, deployer, layoutOption, parent);

        /// <summary>
        /// The parent transform has no default here, so callers must pass one.
        /// DeployFishingRankingList works the same way.
        /// </summary>
        public async Task<FishingBaitList> DeployFishingBaitList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parentTransform)
            => await fishingBaitListPrefab.Deploy(fishingBaitListPrefab, deployer, layoutOption, parentTransform);

        /// <summary>
        /// The zone, seafood, log, quest, recipe material place, option item, item, album and album
        /// detail lists take no parent, so Deploy gets only three arguments.
        /// </summary>
        public async Task<FishingZoneList> DeployFishingZoneList(IDeployerComponent deployer, ListLayoutOption layoutOption)
			=> await fishingZoneListPrefab.Deploy(fishingZoneListPrefab, deployer, layoutOption);

        public async Task<FishingSeafoodList> DeploySeafoodList(IDeployerComponent deployer, ListLayoutOption layoutOption)
            => await seafoodListPrefab.Deploy(seafoodListPrefab, deployer, layoutOption);

        public async Task<FishingLogList> DeployFishingLogList(IDeployerComponent deployer, ListLayoutOption layoutOption)
            => await fishingLogListPrefab.Deploy(fishingLogListPrefab, deployer, layoutOption);

        public async Task<FishingRankingList> DeployFishingRankingList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parentTransform)
            => await fishingRankingListPrefab.Deploy(fishingRankingListPrefab, deployer, layoutOption, parentTransform);

        /// <summary>
        /// The grid and vertical quest lists use separate prefabs and take identical arguments.
        /// </summary>
        public async Task<QuestIconGridList> DeployQuestIconGridList(IDeployerComponent deployer, ListLayoutOption layoutOption)
            => await questIconGridListPrefab.Deploy(questIconGridListPrefab, deployer, layoutOption);

        public async Task<QuestIconVerticalList> DeployQuestIconVerticalList(IDeployerComponent deployer, ListLayoutOption layoutOption)
            => await questIconVerticalListPrefab.Deploy(questIconVerticalListPrefab, deployer, layoutOption);

        /// <summary>
        /// Unlike DeployRecipeList, this has no parent parameter.
        /// </summary>
        public async Task<RecipeMaterialPlaceList> DeployRecipeMaterialPlaceList(IDeployerComponent deployer, ListLayoutOption layoutOption)
            => await recipeMaterialPlaceListPrefab.Deploy(recipeMaterialPlaceListPrefab, deployer, layoutOption);

        public async Task<OptionItemList> DeployOptionItemList(IDeployerComponent deployer, ListLayoutOption layoutOption)
            => await optionItemListPrefab.Deploy(optionItemListPrefab, deployer, layoutOption);

        public async Task<ItemList> DeployItemList(IDeployerComponent deployer, ListLayoutOption layoutOption)
            => await itemListPrefab.Deploy(itemListPrefab, deployer, layoutOption);

        /// <summary>
        /// Unlike DeployItemList, this accepts an optional parent and is backed by the
        /// last-declared prefab field.
        /// </summary>
        public async Task<ItemSelectList> DeployItemSelectList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parentTransform = null)
            => await itemSelectListPrefab.Deploy(itemSelectListPrefab, deployer, layoutOption, parentTransform);

        public async Task<AlbumList> DeployAlbumList(IDeployerComponent deployer, ListLayoutOption layoutOption)
            => await albumListPrefab.Deploy(albumListPrefab, deployer, layoutOption);

        public async Task<AlbumDetailList> DeployAlbumDetailList(IDeployerComponent deployer, ListLayoutOption layoutOption)
            => await albumDetailListPrefab.Deploy(albumDetailListPrefab, deployer, layoutOption);
        /// <summary>
        /// Deploys the SerialCodeList held in serialListPrefab and accepts an optional parent.
        /// </summary>
        public async Task<SerialCodeList> DeployOptionSerialCodeList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parent = null)
            => await serialListPrefab.Deploy(serialListPrefab, deployer, layoutOption, parent);

        /// <summary>
        /// The present, shop, exchange, friend, player, profile, fishing area and limit-break
        /// methods take a plain LayoutOption with an optional parent.
        /// </summary>
        public async Task<PresentEntityList> DeployPresentEntityList(IDeployerComponent deployer, LayoutOption layoutOption, Transform parent = null)
            => await presentEntityListPrefab.Deploy(presentEntityListPrefab, deployer, layoutOption, parent);

        /// <summary>
        /// defaultListLayoutOption is passed through unchanged, and nothing here substitutes a
        /// value when it is null.
        /// </summary>
        public async Task<ShopItemList> DeployShopItemList(IDeployerComponent deployer, LayoutOption defaultListLayoutOption, Transform parent = null)
            => await shopItemListPrefab.Deploy(shopItemListPrefab, deployer, defaultListLayoutOption, parent);
        
        public async Task<ExchangeList> DeployExchangeList(IDeployerComponent deployer, LayoutOption defaultListLayoutOption, Transform parent = null)
            => await exchangeListPrefab.Deploy(exchangeListPrefab, deployer, defaultListLayoutOption, parent);

        public async Task<FriendIconList> DeployFriendIconList(IDeployerComponent deployer, LayoutOption layoutOption, Transform parent = null)
            => await friendIconListPrefab.Deploy(friendIconListPrefab, deployer, layoutOption, parent);

        /// <summary>
        /// Player and profile lists use separate prefabs but the same argument shape.
        /// </summary>
        public async Task<PlayerList> DeployPlayerList(IDeployerComponent deployer, LayoutOption layoutOption, Transform parent = null)
            => await playerListPrefab.Deploy(playerListPrefab, deployer, layoutOption, parent);

        public async Task<ProfileList> DeployProfileList(IDeployerComponent deployer, LayoutOption layoutOption, Transform parent = null)
            => await profileListPrefab.Deploy(profileListPrefab, deployer, layoutOption, parent);

        public async Task<FishingAreaList> DeployFishingAreaList(IDeployerComponent deployer, LayoutOption layoutOption, Transform parent = null)
            => await fishingAreaListPrefab.Deploy(fishingAreaListPrefab, deployer, layoutOption, parent);

        /// <summary>
        /// The last of the LayoutOption-based methods; the two that follow go back to
        /// ListLayoutOption.
        /// </summary>
        public async Task<LimitBreakItemList> DeployLimitBreakItemList(IDeployerComponent deployer, LayoutOption layoutOption, Transform parent = null)
            => await limitBreakItemListPrefab.Deploy(limitBreakItemListPrefab, deployer, layoutOption, parent);

        /// <summary>
        /// Returns the namespace-qualified list type and takes a ListLayoutOption with an optional
        /// parent.
        /// </summary>
        public async Task<Gemini.UnitDetail.UnitDetailSkillMedalInfoList> DeployUnitDetailSkillMedalInfoList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parent = null)
            => await unitDetailSkillMedalInfoListPrefab.Deploy(unitDetailSkillMedalInfoListPrefab, deployer, layoutOption, parent);

        /// <summary>
        /// Named parentTransform rather than parent but forwarded the same way, defaulting to null.
        /// </summary>
        public async Task<AbilityIconList> DeployAbilityIconList(IDeployerComponent deployer, ListLayoutOption layoutOption, Transform parentTransform = null)
            => await abilityIconListPrefab.Deploy(abilityIconListPrefab, deployer, layoutOption, parentTransform);
    }
}

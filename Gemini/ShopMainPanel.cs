/*
 * Runs the shop screen: the point, stone and expansion item tabs, plus an exchange shop split into
 * normal, event and again categories. OnDeploy loads the shop items from the server, and
 * RefreshShopItems sorts them into one list per shop type alongside the exchanges. Bind wires
 * payment completion, exchange selection, the category toggles and the initial tab. Refresh and
 * ExchangeRefresh then switch which list widget is visible and fill it. Both list widgets are
 * created in InitializeList and are dereferenced by every render method, so a RefreshShopItems
 * call must have finished before any tab or exchange is rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Service;
using static Gemini.Util;
using Gemini.Resource.Sound;
using Gemini.Resource.Cache;

namespace Gemini
{
/// <summary>
/// ショップメインUI
/// </summary>
public class ShopMainPanel : DeployableComponentBase
{
    [SerializeField] private Text              Title;
    [SerializeField] private ToggleGroup       ExchangeMenu;
    [SerializeField] private Toggle            NormalToggle;
    [SerializeField] private Toggle            EventToggle;
    [SerializeField] private Toggle            AgainToggle;
    [SerializeField] private GameObject        LimitCounter;
    [SerializeField] private Text              CurrentExpansion;
    [SerializeField] private Button            TermsOfServiceButton;
    [SerializeField] private TermsOfServiceDialogContent TermsOfServiceDialogContentPrefab;
    [SerializeField] private GameObject        ExchangeDescriptionRoot;
    [SerializeField] private Text              ExchangeDescription;
    [SerializeField] private GameObject        GemBoughtConfirmTextRoot;
    [SerializeField] private GameObject        GemShopConfirmTextRoot;
    [SerializeField] private GameObject        ExpantionShopConfirmTextRoot;
    [SerializeField] private Button            DestinationButton;
    [SerializeField] private Text              DestinationButtonText;

    /// <summary>
    /// Handed to OnClickDisposables for the destination button's click handler;
    /// SetDestinationButton disposes it before binding again, so the previous exchange's handler is
    /// released.
    /// </summary>
    private CompositeDisposable compositeDisposable;
    private ShopItemList                _shopItemList;
    /// <summary>
    /// Per-shop-type item lists, rebuilt empty by InitializeList and filled by RefreshShopItems.
    /// </summary>
    private List<ShopItemEntity>        _torvatraShopItemList;
    private List<ShopItemEntity>        _gemShopItemList;
    private List<ShopItemEntity>        _expansionShopItemList;
    private List<ShopItemEntity>        _exchangeItemList;

    // リストウィジェットを分離
    private ExchangeList         _exchangeList;
    /// <summary>
    /// Exchanges per category, filled by RefreshShopItems from the server model and read by
    /// SwitchExchangeType and GetExchange.
    /// </summary>
    private List<ExchangeEntity> _normalExchangeList;
    private List<ExchangeEntity> _eventExchangeList;
    private List<ExchangeEntity> _againExchangeList;
    /// <summary>
    /// Starts as Normal, and Refresh resets it to Normal whenever the exchange tab is opened.
    /// </summary>
    private ExchangeType         _currentExchangeType = ExchangeType.Normal;

    /// <summary>
    /// フレーム表示が必要ならtrueを返す
    /// </summary>
    /// <returns></returns>
    public override bool UseFrameWindow { get { return true; } }

    public ShopPageModel Model { get; set; }
    /// <summary>
    /// Raw result of LoadShopItems; RefreshShopItems with isLoadItem false re-sorts this cached
    /// list without another server call.
    /// </summary>
    private List<ShopItemEntity> _shopItemEntityList;
    /// <summary>
    /// Items of the one exchange loaded by LoadExchangeItems, shown by SelectExchangeAction.
    /// </summary>
    private List<ShopItemEntity> _exchangeEntityItemList;
    /// <summary>
    /// Tab last passed to Refresh; a completed payment re-renders it unless it is the exchange tab.
    /// </summary>
    private ShopTabType _currentTab;

    public void Bind(ShopPageModel shopModel)
    {
        var home = SceneModel.FindModel<HomeModel>();

        shopModel
            .OnPaymentComp
            .Subscribe(async _ =>
            {
                try
                {
                    // Reloads in order: home parameters, then the shop items re-sorted into fresh
                    // lists, then the expansion counter.
                    await home.ReloadParameterAsync();
                    await RefreshShopItems(isLoadItem: true);
                    RefreshLimitInfo();

                    // The exchange tab is not re-rendered, so an open exchange item view stays
                    // where it is.
                    if (_currentTab != ShopTabType.Exchange)
                    {
                        Refresh(_currentTab);
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.Handle(e);
                }
            })
            .AddTo(this);

        //交換所から来た場合
        shopModel.OnSelectExchange.Subscribe(async exchangeId =>
        {
            // The load has to finish first because SelectExchangeAction renders
            // _exchangeEntityItemList.
            await LoadExchangeItems(exchangeId);
            SelectExchangeAction(exchangeId);
        }).AddTo(this);

        TermsOfServiceButton.OnClick(_ =>
        {
            SceneModel.View.ShowMessageDialog("利用規約", TermsOfServiceDialogContentPrefab.gameObject,
                ok: () => { }, onInstantiate: (gameObject, close) => { });
        });

        //トグルの初期化
        if (!NormalToggle.group.allowSwitchOff)
        {
            // Lets the group hold toggles that are off, so SwitchToggle can set the non-current
            // category toggles to false.
            NormalToggle.group.allowSwitchOff = true;
        }

        Refresh(shopModel.InitialShopTabType);

        //交換ショップを直接開いた場合は、トグルも切り替える
        if (shopModel.InitialShopTabType == ShopTabType.Exchange)
        {
            // This runs before BindExchangeToggle, so the toggle changes from Refresh and
            // SwitchToggle fire no handler. The requested category is therefore rendered
            // explicitly, with no button sound.
            SwitchExchangeType(shopModel.InitialShopExchangeType);
            SwitchToggle();
        }

        BindExchangeToggle();

        // The current value is skipped and only later changes react; a null value is ignored.
        shopModel.changeExchangeType.SkipLatestValueOnSubscribe().Subscribe(
            (ExchangeType? _exchangeType) =>
            {
                if (!_exchangeType.HasValue)
                {
                    return;
                }
                ExchangeType exchangeType = _exchangeType.Value;
                ExchangeRefresh(exchangeType);
                _currentExchangeType = exchangeType;

                SwitchToggle();
            });

        //各種ページ遷移画面から来た場合
        if (shopModel.InitialShopExchangeId.HasValue)
        {
            // Opened from another page with an exchange id: OnDeploy has already loaded that
            // exchange's items. The description and destination button are filled from the
            // exchange entity, then its items are shown.
            var ExchangeId = shopModel.InitialShopExchangeId.Value;
            var exchange = GetExchange(shopModel.InitialShopExchangeType, ExchangeId);
            UpdateExchangeUi(exchange.Description, exchange.DestinationPageType, ExchangeId, exchange.EndAt);

            SelectExchangeAction(ExchangeId);
        }
    }

    /// <summary>
    /// Each toggle reacts only when it turns on, so a category switch renders once and not again
    /// for the toggle that turned off.
    /// </summary>
    private void BindExchangeToggle()
    {
        NormalToggle
            .onValueChanged
            .AsObservable()
            .Where(b => b == true)
            .Subscribe(_ => { ExchangeRefresh(ExchangeType.Normal); })
            .AddTo(this);

        EventToggle
            .onValueChanged
            .AsObservable()
            .Where(b => b == true)
            .Subscribe(_ => { ExchangeRefresh(ExchangeType.Event); })
            .AddTo(this);

        AgainToggle
            .onValueChanged
            .AsObservable()
            .Where(b => b == true)
            .Subscribe(_ => { ExchangeRefresh(ExchangeType.Again); })
            .AddTo(this);
    }

    /// <summary>
    /// Swaps the exchange list for the item list of the chosen exchange and shows its description
    /// and destination button. The back action returns to the exchange list of the current category
    /// and yields true, where the exchange list view's back action yields false.
    /// </summary>
    private void SelectExchangeAction(long exchangeId)
    {
        try
        {
            AddIcon(_exchangeEntityItemList);
            _shopItemList.gameObject.SetActive(true);
            _exchangeList.gameObject.SetActive(false);
            ExchangeDescriptionRoot.SetActive(true);
            DestinationButton.gameObject.SetActive(true);

            SceneModel.View.ContextBackAction = () =>
            {
                ExchangeRefresh(_currentExchangeType);
                return Task.FromResult(true);
            };
        }
        catch (Exception ex)
        {
            ExceptionHandler.Instance.Handle(ex);
        }
    }

    /// <summary>
    /// Returns null for a category outside the three known ones.
    /// </summary>
    private ExchangeEntity GetExchange(ExchangeType exchangeType, long exchangeId)
    {
        List<ExchangeEntity> exchangeList;
        switch (exchangeType)
        {
            case ExchangeType.Normal:
                exchangeList = _normalExchangeList;
                break;
            case ExchangeType.Event:
                exchangeList = _eventExchangeList;
                break;
            case ExchangeType.Again:
                exchangeList = _againExchangeList;
                break;
            default:
                // ※ここに来た場合は不具合（ダウンタイム入り→メンテ明けのためにここに来る場合あり）
                return null;
        }

        // First throws InvalidOperationException when no exchange in the category has this id.
        return exchangeList.First(exchange => exchange.Id == exchangeId);
    }

    /// <summary>
    /// For the three known categories exactly one toggle ends up on.
    /// </summary>
    private void SwitchToggle()
    {
        NormalToggle.isOn = _currentExchangeType == ExchangeType.Normal;
        EventToggle.isOn = _currentExchangeType == ExchangeType.Event;
        AgainToggle.isOn = _currentExchangeType == ExchangeType.Again;
    }

    public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
    {
        // ワイド画面の場合は位置調整
        if (ScreenUtil.ScreenIsWiderAspectThanDefault())
        {
            // Wide screens get a scaled, repositioned panel moved to the first sibling so it draws
            // behind its siblings.
            gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            ScreenUtil.SetPosition(gameObject, new Vector3(-405f, -3f, 0));
            gameObject.transform.SetAsFirstSibling();
        }

        try
        {
            Model = SceneModel.FindModel<ShopPageModel>();
            //各種ページ遷移から来た場合は非表示
            if (Model.InitialShopExchangeId.HasValue)
            {
                // Hidden while shop items and the selected exchange's items load in parallel.
                // Sorting afterwards passes isLoadItem false because LoadShopItems has already
                // filled _shopItemEntityList.
                gameObject.SetActive(false);
                var shopTask = LoadShopItems();
                var exchangeTask = LoadExchangeItems(Model.InitialShopExchangeId.Value);
                await Task.WhenAll(shopTask, exchangeTask); // 非同期的に実行して待つ
                gameObject.SetActive(true);

                await RefreshShopItems(isLoadItem: false);
            }
            else
            {
                await RefreshShopItems(isLoadItem: true);
            }

            RefreshLimitInfo();
        }
        catch (Exception ex)
        {
            ExceptionHandler.Instance.Handle(ex);
        }
    }

    private async Task LoadShopItems()
    {
        _shopItemEntityList = await ServerProvider.Model.Shop.LoadShopItems();
    }

    private async Task LoadExchangeItems(long exchangeId)
    {
        _exchangeEntityItemList = await ServerProvider.Model.Shop.LoadExchangeItems(exchangeId);
    }

    public override void OnUndeploy()
    {
    }

    /// <summary>
    /// Builds a new option object on each read. The same values are used to deploy both list
    /// widgets.
    /// </summary>
    private ListLayoutOption DefaultListLayoutOption
    {
        get
        {
            return new ListLayoutOption
            {
                Width                  = 1028,
                MarginLeft             = 38,
                MarginTop              = 117,
                MarginBottom           = 35,
                SpacingScrollbarForSide = 18
            };
        }
    }

    /// <summary>
    /// リスト初期化
    /// </summary>
    private async Task InitializeList()
    {
        // The list widgets are deployed once and kept. The entity lists are replaced with empty
        // ones on every call, so repeated refreshes do not append duplicates.
        if (_shopItemList == null)
        {
            _shopItemList = await ListPrefabCache.Instance.DeployShopItemList(deployer: this, defaultListLayoutOption: DefaultListLayoutOption);
        }

        _torvatraShopItemList = new List<ShopItemEntity>();
        _gemShopItemList = new List<ShopItemEntity>();
        _expansionShopItemList = new List<ShopItemEntity>();

        if (_exchangeList == null)
        {
            _exchangeList = await ListPrefabCache.Instance.DeployExchangeList(deployer: this, defaultListLayoutOption: DefaultListLayoutOption);
        }

        _normalExchangeList = new List<ExchangeEntity>();
        _eventExchangeList = new List<ExchangeEntity>();
        _againExchangeList = new List<ExchangeEntity>();
    }

    /// <summary>
    /// ショップメニューを更新
    /// </summary>
    public void Refresh(ShopTabType tabType)
    {
	    // Shared layout is reset to the item-list defaults first, then the chosen tab turns on its
	    // own parts.
	    _currentTab = tabType;
	    
        // タイトルを更新
        Title.text = "ショップ ～" + tabType.GetTabName().Replace(Environment.NewLine, "") + "～";
        // 共通レイアウトは一度非表示にする
        _shopItemList.gameObject.SetActive(true);
        _exchangeList.gameObject.SetActive(false);
        ExchangeMenu.gameObject.SetActive(false);
        LimitCounter.SetActive(false);
        TermsOfServiceButton.gameObject.SetActive(true);
        GemBoughtConfirmTextRoot.SetActive(false);
        GemShopConfirmTextRoot.SetActive(false);
        ExpantionShopConfirmTextRoot.SetActive(false);
        ExchangeDescriptionRoot.SetActive(false);
        DestinationButton.gameObject.SetActive(false);

        switch (tabType)
        {
            case ShopTabType.Point:
                AddIcon(_torvatraShopItemList);
                GemBoughtConfirmTextRoot.SetActive(true);
                break;

            case ShopTabType.Stone:
                AddIcon(_gemShopItemList);
                GemShopConfirmTextRoot.SetActive(true);
                break;

            case ShopTabType.Expansion:
                AddIcon(_expansionShopItemList);
                LimitCounter.SetActive(true);
                ExpantionShopConfirmTextRoot.SetActive(true);
                break;

            case ShopTabType.Exchange:
                // Always reopens on the normal category and syncs the toggles. When
                // BindExchangeToggle is bound and the normal toggle was off, turning it on
                // triggers ExchangeRefresh for the normal list.
                _currentExchangeType = ExchangeType.Normal;
                SwitchToggle();

                _shopItemList.gameObject.SetActive(false);
                ExchangeMenu.gameObject.SetActive(true);
                _exchangeList.gameObject.SetActive(true);
                TermsOfServiceButton.gameObject.SetActive(false);
                break;

            default:
                // An unlisted tab shows an empty item list.
                AddIcon(new List<ShopItemEntity>());
                break;
        }
    }


    /// <summary>
    /// 交換メニューを更新
    /// </summary>
    private void ExchangeRefresh(ExchangeType exchangeType)
    {
        // 広告文表示を一度非表示にする
        ExchangeDescriptionRoot.SetActive(false);
        // Hides the single-exchange item view and shows the exchange list before rendering the
        // category.
        _shopItemList.gameObject.SetActive(false);
        _exchangeList.gameObject.SetActive(true);
        DestinationButton.gameObject.SetActive(false);

        // SE付きで交換所から別の交換所に切り替える時の効果音
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Button);

        SwitchExchangeType(exchangeType);
    }

    private void SwitchExchangeType(ExchangeType exchangeType)
    {
        _currentExchangeType = exchangeType;

        // While the exchange list is shown, the back action yields false, replacing the one set by
        // SelectExchangeAction.
        SceneModel.View.ContextBackAction = () => Task.FromResult(false);

        switch (exchangeType)
        {
            case ExchangeType.Normal:
                AddExchangeIcon(_normalExchangeList);
                break;

            case ExchangeType.Event:
                AddExchangeIcon(_eventExchangeList);
                break;

            case ExchangeType.Again:
                AddExchangeIcon(_againExchangeList);
                break;

            // An unlisted category renders an empty exchange list.
            default:
                AddExchangeIcon(new List<ExchangeEntity>());
                break;
        }
    }

    /// <summary>
    /// アイコン追加
    /// </summary>
    public void AddIcon(List<ShopItemEntity> entityList)
    {
        // The widget is cleared first, so each call replaces the shown items rather than adding to
        // them.
        _shopItemList.Clear();

        var home = SceneModel.FindModel<ShopPageModel>();

        foreach (var entity in entityList)
        {
            // マスタデータに情報がなかった場合、アイコンは表示しない
            if (ItemService.Instance.GetMasterItem(entity.ItemType, entity.SubId, entity.Quantity).IsShow())
            {
                _shopItemList.AddIcon(entity, home);
            }
        }
    }

    /// <summary>
    /// アイテムアイコン追加
    /// </summary>
    public void AddExchangeIcon(List<ExchangeEntity> entityList)
    {
        var home = SceneModel.FindModel<ShopPageModel>();

        _exchangeList.Clear();
        // UpdateExchangeUi is handed to the list as a callback so it can push an exchange's
        // description, destination, id and end time back into this panel.
        _exchangeList.SetIcon(entityList, home, UpdateExchangeUi);
    }

    private void UpdateExchangeUi(string description, DestinationPageType destinationPageType, long exchangeId, DateTime endAt)
    {
        ExchangeDescription.text = description;
        SetDestinationButton(destinationPageType, exchangeId, endAt);
    }

    /// <summary>
    /// A destination of None disables the button and scales it to zero, returning before any click
    /// handler is bound. Other types bind a handler and restore scale one.
    /// </summary>
    private void SetDestinationButton(DestinationPageType destinationPageType, long exchangeId, DateTime endAt)
    {
        compositeDisposable?.Dispose();
        DestinationButtonText.text = string.Empty;
        var buttonText = string.Empty;
        // Default font size is 36. Longer labels shrink it, for example Quest gives size 24 and
        // the text "曜日クエスト画面へ". An unmatched type leaves the label as just "画面へ".
        var fontSize = 36;
        switch (destinationPageType)
        {
            case DestinationPageType.None:
                DestinationButton.interactable = false;
                DestinationButton.transform.localScale = Vector3.zero;
                return;
            case DestinationPageType.Sale:
                buttonText = "売却";
                break;
            case DestinationPageType.Quest:
                fontSize = 24;
                buttonText = "曜日クエスト";
                break;
            case DestinationPageType.Gacha:
                buttonText = "ガチャ";
                break;
            case DestinationPageType.Raid:
                buttonText = "レイド";
                break;
            case DestinationPageType.Event:
                fontSize = 30;
                buttonText = "イベント";
                break;
            case DestinationPageType.ReprintEvent:
                fontSize = 24;
                buttonText = "復刻イベント";
                break;
            case DestinationPageType.Dungeon:
                fontSize = 24;
                buttonText = "冥界ダンジョン";
                break;
            case DestinationPageType.Fishing:
                buttonText = "釣り";
                break;
            case DestinationPageType.Forge:
                buttonText = "製作";
                break;
            case DestinationPageType.Cooking:
                buttonText = "料理";
                break;
            case DestinationPageType.Expedition:
                buttonText = "遠征";
                break;
        }

        DestinationButtonText.fontSize = fontSize;
        DestinationButtonText.text = buttonText + "画面へ";
        compositeDisposable = new CompositeDisposable();
        // The back action is registered before loading the destination page, so closing that page
        // reopens the shop.
        DestinationButton.OnClickDisposables(async _ =>
        {
            // 飛び先に遷移し、閉じた時に交換ショップを開く
            SceneModel.Loader.SetBackAction(async() =>
            {
                // If the exchange's end time is already past server time, the back action opens
                // the normal category. Otherwise it reopens the same exchange in the category
                // current when back runs.
                if (endAt.CompareTo(ServerProvider.Model.Time.NowOnServer) < 0)
                {
                    // 終了済みの場合は、通常の交換ショップを開く
                    await SceneModel.Loader.LoadShopAsync(SceneModel, ShopTabType.Exchange, ExchangeType.Normal);
                }
                else
                {
                    await SceneModel.Loader.LoadShopAsync(SceneModel, ShopTabType.Exchange, _currentExchangeType, exchangeId);
                }
            });
            await SceneModel.Loader.LoadAsync(SceneModel, destinationPageType);
        }, compositeDisposable);

        DestinationButton.interactable = true;
        DestinationButton.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// 上限値の表示更新
    /// </summary>
    public void RefreshLimitInfo()
    {
        var unitCountPurchaseLimit = LimitInfoService.Instance.LimitInfo.UnitCountPurchaseLimit;
        var unitCountLimitByPurchase = LimitInfoService.Instance.LimitInfo.UnitCountLimitByPurchase;
        // Remaining expansions are the purchase limit minus the count already bought. For example,
        // limits of 10 and 7 give 3, and 10 and 10 give 0, which turns the text red.
        var currentExpansioin = unitCountPurchaseLimit - unitCountLimitByPurchase;
        if (currentExpansioin <= 0)
        {
            CurrentExpansion.color = new Color(1, 0, 0);
        }
        CurrentExpansion.text = currentExpansioin.ToString();
    }

    /// <summary>
    /// ShopTabの情報を更新
    /// ※ExChangeは初期表示時のみ更新する
    /// </summary>
    private async Task RefreshShopItems(bool isLoadItem)
    {
        // Lists are reset first so the sort below starts empty. With isLoadItem false,
        // _shopItemEntityList must already hold a loaded result.
        await InitializeList();
        if (isLoadItem)
        {
            await LoadShopItems();
        }

        foreach (var entity in _shopItemEntityList)
        {
            // Items of the exchange shop type, and any unlisted type, are not put in any tab list.
            switch ((ShopType)entity.ShopType)
            {
                case ShopType.Torvatra:
                    _torvatraShopItemList.Add(entity);
                    break;
                case ShopType.Gem:
                    _gemShopItemList.Add(entity);
                    break;
                case ShopType.Expansion:
                    _expansionShopItemList.Add(entity);
                    break;
                case ShopType.Exchange:
                    break;
            }
        }
        var shopModel = SceneModel.FindModel<ShopPageModel>();
        // Flags the point shop when any of its items is an N-hour product.
        shopModel.hasSaleItemForTORVATRAShop.Value = _torvatraShopItemList.Any(_=> _.IsNHourProduct());
        
        // Exchanges come from the server model without an await here and are split by category;
        // unlisted categories are dropped.
        foreach (var entity in ServerProvider.Model.Shop.GetExchanges())
        {
            switch (entity.ExchangeType)
            {
                case ExchangeType.Normal:
                    _normalExchangeList.Add(entity);
                    break;
                case ExchangeType.Event:
                    _eventExchangeList.Add(entity);
                    break;
                case ExchangeType.Again:
                    _againExchangeList.Add(entity);
                    break;
            }
        }
    }
}
}

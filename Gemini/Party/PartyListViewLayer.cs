/*
 * Builds and keeps current the party list screen's four icon lists (units, guardians, accessories
 * and weapons) on top of BaseListViewLayer. ViewLayerBind subscribes to the page model's
 * detail-panel requests and unit change streams, so edited units are redrawn in place and the unit
 * or accessory lists are rebuilt when needed; it also wires the ability show/hide toggle.
 * InitializeAllList fills every list through the Refresh methods. Each of these clears its list,
 * reads the remembered sort type from the list header, applies it and attaches click handlers that
 * open detail panels. The accessory and weapon lists share one refresh path chosen by a flag, and
 * selecting one of their items also sets up the create button from the accessory recipes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Resource;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using GeServerAgent.Security;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Party
{
    /// <summary>
    /// メイン
    /// </summary>
    public class PartyListViewLayer : BaseListViewLayer
    {
        // キャラ用ボタン
        [SerializeField] private Button _createButton; // 作成ボタン
        /// <summary>
        /// The enabled and disabled images are toggled as a pair when an accessory is selected, so
        /// exactly one is visible depending on whether a usable recipe exists.
        /// </summary>
        [SerializeField] private Image _createButtonEnabledImage; // 作成ボタンイメージ（有効）
        [SerializeField] private Image _createButtonDisabledImage; // 作成ボタンイメージ（無効）
        // キャラ表示切り替え
        [SerializeField] private Button abilityDisplayChangeButton; // アビリティ非表示ボタン
        /// <summary>
        /// Caption of the toggle button; it is rewritten on every click and on entering the layer
        /// so it matches PartyPageModel.isNotDisplayAbility.
        /// </summary>
        [SerializeField] private Text abilityDisplayChangeText; // アビリティ非表示テキスト
                                                                
        // マルチソート用の覚え書きデータ
        private static IEnumerable<PlayerDataFilterType> _unitFilters;
        /// <summary>
        /// Static, so the last filters passed to ApplyUnitFilters and ApplyGuardianFilters are
        /// shared by every instance of this layer and outlive any single one.
        /// </summary>
        private static IEnumerable<PlayerDataFilterType> _guardianFilters;

        #region コールバックイベント
        /// <summary>
        /// These three values identify this layer, its UI scene and its destination page to the
        /// base class.
        /// </summary>
        public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.PartyListMain;
        protected override UiSceneType? MySceneType => UiSceneType.PLAYER_UNIT_LIST;
        protected override DestinationPageType MyPageType => DestinationPageType.PLAYER_UNIT;

        /// このレイヤーの具体的なバインドをはる
        protected override void ViewLayerBind(SceneModel model)
        {
            // The base binding runs first so PageModel and SceneModel are available to the
            // subscriptions below.
            base.ViewLayerBind(model);

            // 詳細画面が開いている場合はそっちの情報も更新される
            var partyModel = SceneModel.FindModel<PartyPageModel>();
            PageModel.UnitDetailPanel.OnRequest
            .Subscribe(
            request =>
            {
                // GetData may find no row for the requested unit, hence the null-conditional
                // Refresh; an empty or unbuilt list is skipped entirely.
                if (null != request.UnitEntity
                && null != _unitList
                && 0 < _unitList.Count)
                {
                    _unitList.GetData(request.UnitEntity.PlayerUnitId.Value)?.Refresh(request.UnitEntity);
                }
            })
            .AddTo(Disposables);

            // When a unit's parameters change, its row is refreshed in place; the whole list is
            // rebuilt only if an active filter depends on lock or SD display state.
            PageModel.OnUnitParameterChanged
            .Subscribe(
            u =>
            {
                if (null != _unitList)
                {
                    var data = _unitList.GetData(u.PlayerUnitId);
                    if (null != data)
                    {
                        data.Refresh(u);
                        // isApply makes RefreshUnitList run at most once: with filters {Lock,
                        // SDHide}, Lock triggers the rebuild, and the next iteration breaks at the
                        // top of the loop, because the break inside the switch only leaves the
                        // switch.
                        bool isApply = false;
                        if (null != _listHeader.UnitFilterComponent.CurrentPlayerDataFilterTypes)
                        {
                            foreach (var filterType in _listHeader.UnitFilterComponent.CurrentPlayerDataFilterTypes)
                            {
                                if (isApply)
                                {
                                    break;
                                }
                                switch (filterType)
                                {
                                    case PlayerDataFilterType.Lock:
                                    case PlayerDataFilterType.Unlock:
                                    case PlayerDataFilterType.SDShow:
                                    case PlayerDataFilterType.SDHide:
                                        isApply = true;
                                        RefreshUnitList();
                                        break;
                                }
                            }
                        }
                    }
                }
            })
            .AddTo(this);

            // アクセサリー装着状況が変更されたら
            PageModel.OnUnitAccessoryChanged
            .Subscribe(
            u =>
            {
                // An accessory change refreshes the unit's row and then rebuilds the unit list,
                // but only when that unit has a row.
                if (null != _unitList)
                {
                    var data = _unitList.GetData(u.PlayerUnitId);
                    if (null != data)
                    {
                        data.Refresh(u);
                        RefreshUnitList();
                    }
                }
            })
            .AddTo(this);

            // アクセサリ表示を更新
            PageModel.OnUnitAccessoryChanged
            .Subscribe(unit =>
            {
                // Both the accessory list (default true) and the weapon list (false) are redrawn,
                // whether or not the unit list exists.
                RefreshAccessoryList();
                RefreshAccessoryList(false);
            })
            .AddTo(this);

            // アビリティ非表示ボタンを押下したら
            abilityDisplayChangeButton.OnClick(
                (button) =>
                {
                    // Flips the saved flag and the caption together, then pushes the new flag to
                    // every unit row through ApplyShowAbility.
                    if (!partyModel.isNotDisplayAbility)
                    {
                        // 非表示設定を保存
                        partyModel.isNotDisplayAbility = true;
                        // テキストを変更
                        abilityDisplayChangeText.text = "アビリティを\n表示しない";
                    }
                    else
                    {
                        partyModel.isNotDisplayAbility = false;
                        abilityDisplayChangeText.text = "アビリティを\n表示する";
                    }
                    _unitList.ApplyShowAbility(partyModel.isNotDisplayAbility);
                });
            // On screens wider than the default aspect, the toggle button is scaled and moved to a
            // fixed anchored position of (-440, 6).
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                var rt = abilityDisplayChangeButton.transform as RectTransform;
                rt.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                rt.GetComponent<RectTransform>().anchoredPosition = new Vector2(-440f, 6f);
            }
        }
        public class ShowParameter
        {
        }

        /// <summary>
        /// Reapplies the saved ability flag each time the layer is entered, so the caption and the
        /// unit rows match the value kept on PartyPageModel.
        /// </summary>
        protected override async Task OnEnterViewLayerParts()
        {
            // キャラアビリティの表示状態を更新
            var partyModel = SceneModel.FindModel<PartyPageModel>();
            if (!partyModel.isNotDisplayAbility)
            {
                // テキストを変更
                abilityDisplayChangeText.text = "アビリティを\n表示する";
            }
            else
            {
                abilityDisplayChangeText.text = "アビリティを\n表示しない";
            }
            _unitList.ApplyShowAbility(partyModel.isNotDisplayAbility);
        }

        /// <summary>
        /// The guardian list is awaited first; the unit, accessory and weapon lists are then
        /// rebuilt synchronously, in that order.
        /// </summary>
        protected override async Task InitializeAllList()
        {
            await RefreshGuardianList();
            RefreshUnitList();
            RefreshAccessoryList();
            RefreshAccessoryList(false);
        }

        protected override void OnSwitchTab(ListHeader.ButtonType tab)
        {
            base.OnSwitchTab(tab);

            // Selections are cleared in all four lists, so no item stays highlighted when its tab
            // is shown again.
            _unitList.UnselectAll();
            _accessoryList.UnselectAll();
            _guardianList.UnselectAll();
            _weaponList.UnselectAll();

            // キャラ表示切り替えボタンの表示切り替え
            abilityDisplayChangeButton.gameObject.SetActive(tab == ListHeader.ButtonType.Unit);
            // キャラ作成ボタン
            _createButton.gameObject.SetActive(false);
        }
        #endregion

        #region リスト更新
        /// <summary>
        /// Rebuilds the unit list from all units held by the server model and attaches the detail,
        /// lock and SD-display handlers to each row.
        /// </summary>
        protected void RefreshUnitList()
        {
            // リストクリア
            _unitList.Clear();
            // 複数選択はできない
            _unitList.IsMultiSelectable = false;

            // 先頭にスクロール戻し
            _unitList.ScrollToTop();

            // ソート項目覚え書き
            var curSortType = _listHeader.UnitFilterComponent.GetCurrentSortType($"{GetType().Name}_Unit", PlayerDataSortType.RarityDesc);

            // 戻ってきた時のためにマルチソート実行
            ApplyUnitSort(curSortType);

            // 軽量
            var allUnitEntities = GeServerAgent.ServerProvider.Model.Unit.GetAllUnits();
            // アイテムアイコンで一覧表示
            var unitList = _unitList.InitializeUnits(allUnitEntities, WrapUnitListViewData.UsingSituationEnum.PartyList);
            foreach (var data in unitList)
            {
                data.SortType = curSortType;
                // 詳細表示
                data.OnClick = d =>
                {
                    PageModel.UnitDetailPanel.Show(d.Unit);
                    // 現在の選択状態更新
                    _unitList.Select(d.Unit.PlayerUnitId);
                };
                // 一覧画面でのロック着脱
                data.OnChangeLockClick = unit =>
                {
                    // Lock and SD-display toggles are forwarded to the page model only while the
                    // Unit tab is active; clicks on other tabs are ignored.
                    if (ListHeader.ButtonType.Unit == _listHeader.ActiveButtonType)
                    {
                        PageModel.ChangeUnitParamter(unit);
                    }
                };
                data.OnChangeSDDisplayClick = unit =>
                {
                    if (ListHeader.ButtonType.Unit == _listHeader.ActiveButtonType)
                    {
                        PageModel.ChangeUnitParamter(unit);
                    }
                };
            }
            // Updates the count display after all rows are added.
            RefreshUnitListCounter();
        }

        /// <summary>
        /// One refresh path serves two lists: isAccessory true targets _accessoryList, false
        /// targets _weaponList; the call returns early if the targeted list is null.
        /// </summary>
        protected void RefreshAccessoryList(bool isAccessory = true)
        {
            if (null == _accessoryList && isAccessory)
            {
                return;
            }
            if (null == _weaponList && !isAccessory)
            {
                return;
            }
            if (isAccessory)
            {
                // リストクリア
                _accessoryList.Clear();
                // 複数選択はできない
                _accessoryList.IsMultiSelectable = false;

                // 先頭にスクロール戻し
                _accessoryList.ScrollToTop();
            }
            else
            {
                _weaponList.Clear();
                _weaponList.IsMultiSelectable = false;

                // 先頭にスクロール戻し
                _weaponList.ScrollToTop();
            }
            // ソート項目覚え書き
            var curSortType = _listHeader.AccessoryFilterComponent.GetCurrentSortType($"{GetType().Name}_Accessory", PlayerDataSortType.RarityDesc);

            // 戻ってきた時のためにマルチソート実行
            ApplyAccessorySort(curSortType);
            // Each list re-runs its own remembered filter set (_accessoryFilters or
            // _weaponFilters) through the shared accessory filter component.
            if (isAccessory)
            {
                _listHeader.AccessoryFilterComponent.SetFiltersAndExcute(_accessoryFilters);
            }
            else
            {
                _listHeader.AccessoryFilterComponent.SetFiltersAndExcute(_weaponFilters);
            }
            // レシピ
            var recipes = RecipeService.Instance.GetAllRecipes(RecipeType.ACCESSORY);

            // 軽量
            IEnumerable<AccessoryEntity> accessories;
            if (isAccessory)
            {
                accessories = GeServerAgent.ServerProvider.Model.Accessory.GetAllAccessories();
            }
            else
            {
                accessories = GeServerAgent.ServerProvider.Model.Accessory.GetAllWeapon();
            }
            // アイテムアイコンで一覧表示
            IEnumerable<WrapAccessoryListViewData> accesoriesWithData;
            if (isAccessory)
            {
                accesoriesWithData = _accessoryList.InitializeAccessories(accessories, WrapAccessoryListViewData.UsingSituationEnum.PartyListAccesory);
            }
            else
            {
                accesoriesWithData = _weaponList.InitializeAccessories(accessories, WrapAccessoryListViewData.UsingSituationEnum.PartyListAccesory);
            }
            foreach (var data in accesoriesWithData)
            {
                data.SortType = curSortType;
                // 詳細表示
                data.OnClick = d =>
                {
                    PageModel.AccessoryDetailPanel.Show(d.Accessory);
                    // 現在の選択状態更新
                    if (isAccessory)
                    {
                        _accessoryList.Select(d.Accessory.GetPrimaryKey());
                    }
                    else
                    {
                        _weaponList.Select(d.Accessory.GetPrimaryKey());
                    }
                    // Listeners are removed before one is added, so the create button only acts on
                    // the most recently clicked item.
                    _createButton.gameObject.SetActive(true);

                    // 作成ボタンのイベントを設定
                    _createButton.onClick.RemoveAllListeners();

                    // A recipe matches when its DefaultItem.Id equals the accessory's AccessoryId.
                    // There are three outcomes: no recipe shows a not-found message, a recipe not
                    // yet obtained shows a different message, and an obtained recipe enables the
                    // button and loads the craft scene.
                    var recipe = recipes.Result.Find(r => r.DefaultItem.Id == d.Accessory.AccessoryId);
                    if (null == recipe)
                    {
                        _createButtonEnabledImage.enabled = false;
                        _createButtonDisabledImage.enabled = true;
                        _createButton.onClick.AddListener(() =>
                        {
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Button);
                            SceneModel.View.ShowMessageDialog(
                                title: "レシピ",
                                text: "該当のレシピは存在しません"
                            );
                        });
                    }
                    else if (!recipe.HasRecipe())
                    {
                        _createButtonEnabledImage.enabled = false;
                        _createButtonDisabledImage.enabled = true;
                        _createButton.onClick.AddListener(() =>
                        {
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Button);
                            SceneModel.View.ShowMessageDialog(
                                title: "レシピ",
                                text: "該当のレシピを入手していません"
                            );
                        });
                    }
                    else
                    {
                        _createButtonEnabledImage.enabled = true;
                        _createButtonDisabledImage.enabled = false;
                        _createButton.onClick.AddListener(() =>
                        {
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Button);
                            SceneModel.Loader.Load(SceneFlag.Craft, viewLayerFlagName: ViewLayerFlagName.CraftMain);
                        });
                    }
                };
                // 詳細表示 - 長押し
                data.OnLongClick = d =>
                {
                    // A long press opens an editable detail dialog keyed by the player accessory
                    // id, with the owning unit's id passed along.
                    SceneModel.View.ShowDialog(new DetailDialogArgs()
                    {
                        dataId = d.Accessory.PlayerAccessoryId.Value,
                        playerUnitIdForAccessory = d.Accessory.PlayerUnitId,
                        dataType = DetailDataType.PlayerAccessory,
                        editable = true
                    });
                };
            }
        }
        /// <summary>
        /// Rebuilds the guardian list by adding an icon per guardian through BufferEach; unlike the
        /// unit list, sorting is applied only after every icon has been added.
        /// </summary>
        protected async Task RefreshGuardianList()
        {
            // リストクリア
            _guardianList.Clear();

            // 先頭にスクロール戻し
            _guardianList.ScrollToTop();

            await GeServerAgent.ServerProvider.Model.Guardian.GetAllGuardians()
            .BufferEach((guardian, index) =>
            {
                // If the list is gone, the callback returns false without adding an icon;
                // otherwise it returns true after wiring the icon.
                if (null == _guardianList)
                {
                    return false;
                }

                var icon = _guardianList.AddIcon(
                            guardian,
                            GuardianIcon.UsingSituation.PartyList
                        );

                // Selected guardian icons are drawn with a frame, matching the Select call in the
                // click handler.
                icon.UseFrameOnSelect = true;

                // 詳細表示
                icon.OnClick = _icon =>
                {
                    PageModel.GuardianDetailPanel.Show(_icon.Guardian);

                    // 現在の選択状態更新
                    _guardianList.Select(_icon.Guardian);
                };

                return true;
            }, 60);
            // ソート項目覚え書き
            var curSortType = _listHeader.GuardianFilterComponent.GetCurrentSortType($"{GetType().Name}_Guardian", PlayerDataSortType.RarityDesc);

            // 戻ってきた時のためにマルチソート実行
            ApplyGuardianSort(curSortType);
        }
        #endregion

        #region フィルター・ソート
        protected override void ApplyUnitSort(PlayerDataSortType sortType)
        {
            // The chosen sort type is passed after the fixed keys NameAsc, LevelDesc and IdAsc,
            // and every existing row is then tagged with it.
            _unitList.ApplyMutipleSort(
                new[]
                {
                    PlayerDataSortType.NameAsc,
                    PlayerDataSortType.LevelDesc,
                    PlayerDataSortType.IdAsc,
                    sortType,
                }
            );
            foreach (var data in _unitList.GetAllData())
            {
                data.SortType = sortType;
            }
        }

        protected override void ApplyUnitFilters(IEnumerable<PlayerDataFilterType> filters)
        {
            // The filters are stored in the static field before being applied to the unit list.
            _unitFilters = filters;
            _unitList.ApplyFilters(filters);
        }
        /// <summary>
        /// Accessories and weapons are sorted and filtered through shared helpers, so both lists
        /// follow the same rules.
        /// </summary>
        protected override void ApplyAccessorySort(PlayerDataSortType sortType)
        {
            ApplyAccessoryAndWeaponSort(sortType);
        }

        protected override void ApplyAccessoryFilters(IEnumerable<PlayerDataFilterType> filters)
        {
            ApplyAccessoryAndWeaponFilters(filters);
        }

        protected override void ApplyGuardianSort(PlayerDataSortType sortType)
        {
            // Guardians are sorted by the chosen key alone, with no fixed secondary keys.
            _guardianList.ApplyMultiSort(
                new[]
                {
                    sortType,
                }
            );
        }

        protected override void ApplyGuardianFilters(IEnumerable<PlayerDataFilterType> filters)
        {
            // The filters are stored in the static field before being applied to the guardian
            // list.
            _guardianFilters = filters;
            _guardianList.ApplyFilter(filters);
        }
        #endregion
    }
}

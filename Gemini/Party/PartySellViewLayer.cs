/*
 * Lists the player's sellable units and lets them either pick up to 20 to sell or open a bulk
 * sale, both through a sell dialog that calls the unit service and then rebuilds the list. On
 * entering the layer it creates the counter, unit list, message panel, filter and command panel in
 * that order, applies wide-screen placement, binds listeners on the first entry, and rebuilds the
 * list. The list filter is wired to the unit list's filter method, so the list must exist before
 * the filter is created. _materialUnits holds the current picks, and its add, remove and reset
 * events switch the command panel between Select and Bulk modes. Leaving the page drops most
 * created objects so the next entry deploys them again.
 */
using UniRx;
using System;
using System.Linq;
using UnityEngine;
using System.Threading.Tasks;
using UnityEngine.UI;
using System.Collections.Generic;
using Gemini.Resource.Sound;
using Gemini.Resource.Cache;
using GeServerAgent;
using GeServerAgent.Utility;
using static GeServerAgent.ServerProvider;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Money;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;

namespace Gemini.Party
{
	/// <summary>
	/// 編成側・売却レイヤー
	/// </summary>
	public class PartySellViewLayer : PageViewLayerBase<PartyPageModel>
	{
		// 内部データ
		private PlayerDataSortType _unitSortType	= PlayerDataSortType.RarityDesc;

		// メンバ変数(戦闘準備で扱うデータ)
		private ReactiveCollection<UnitEntity> _materialUnits	= new ReactiveCollection<UnitEntity>();

		#region レイアウト定数

		// カウンター
		private ListCounter _listCounter = null;

		// リスト
		private const int	listWidth			= 760;
		private const int	listMarginTop		= 80;
		private const int	listMarginBottom	= 140;
		private const int	listSpacingScrollbarForSide	= 8;

		// その他
		private const string	attentionMessage	= "※売却可能なユニットのみ表示しています。";

		#endregion

		#region インスペクター紐付け

		/// <summary>
		/// コマンドパネル
		/// </summary>
		[SerializeField]
		private SellCommandPanel sellCommandPanelPrefab = null;

		/// <summary>
		/// コマンドパネル
		/// </summary>
		private SellCommandPanel _sellCommandPanel	= null;

		/// <summary>
		/// リストフィルター
		/// </summary>
		private ListFilterComponent	_listFilter = null;


        /// <summary>
        /// 注意表示パネル
        /// </summary>
        [SerializeField]
        private PartySellMessagePanel sellMessagePanelPrefab = null;

		/// <summary>
		/// 注意表示パネル
		/// </summary>
		private PartySellMessagePanel	_sellMessagePanel	= null;

		/// <summary>
		/// 制限数超過時のダイアログ表示管理フラグ
		/// </summary>
		private bool _isShowLimitCountDialog = false;

		/// <summary>
		/// 編成画面・売却ダイアログ
		/// </summary>
		private PartySellDialog	_partySellDialog = null;

		/// <summary>
		/// ユニットリスト
		/// </summary>
		protected WrapUnitList _unitList = null;
		/// <summary>
		/// Number of owned units left out of the list because they are not sellable; it is added
		/// back in the counter so the counter shows all owned units, e.g. 120 owned with 100
		/// sellable gives 20 here and a counter of 100 + 20 = 120.
		/// </summary>
		private int _noneAppearedUnit = 0;

		// アビリティ表示・非表示ボタン
		[SerializeField]
		private Button abilityDisplayChangeButton = null;
		[SerializeField]
		private Text abilityDisplayChangeText = null;

		#endregion

		#region プロパティ
		/// <summary>
		/// シーンフラグ
		/// </summary>
		public override SceneFlag MySceneFlag
		{
			get { return SceneFlag.PartyEdit; }
		}

		/// <summary>
		/// レイヤーフラグ
		/// </summary>
		public override ViewLayerFlagName MyLayerFlagName
		{
			get { return ViewLayerFlagName.PartySaleMain; }
		}

		/// <summary>
		/// UIシーンタイプ
		/// </summary>
		protected override UiSceneType? MySceneType
		{
			get { return UiSceneType.UnitsaleSelectUnit; }
		}

		/// <summary>
		/// ページ種別
		/// </summary>
		protected override DestinationPageType MyPageType
		{
			get { return DestinationPageType.PartyEdit_Bulk; }
		}

		/// <summary>
		/// 最大選択数
		/// </summary>
		private int MaxSelectedCount
		{
			// The limit is fixed at 20, and the same number is written into the dialog message in
			// OnUnitIconClick, so both must change together.
			get { return 20; }
		}

		#endregion

		#region ライフサイクル・ビューレイヤーメソッド

		/// <summary>
		/// ビューレイヤー結合
		/// </summary>
		protected override void ViewLayerBind(SceneModel model)
		{
			PartyPageModel partyModel = SceneModel.FindModel<PartyPageModel>();

			// The handler flips the model flag and sets the label to match the new state; the same
			// flag-to-label mapping is repeated in OnEnterViewLayer, so the two must stay in sync.
			abilityDisplayChangeButton.OnClick(button =>
			{
				if (!partyModel.isNotDisplayAbility)
				{
					partyModel.isNotDisplayAbility = true;

					abilityDisplayChangeText.text = "アビリティを\n表示しない";
				}
				else
				{
					partyModel.isNotDisplayAbility = false;

					abilityDisplayChangeText.text = "アビリティを\n表示する";

				}

				// Pushes the new flag to the list so the icons update immediately.
				_unitList.ApplyShowAbility(partyModel.isNotDisplayAbility);
			});

		}

		/// <summary>
		/// ページに入る時の処理
		/// </summary>
		protected override Task OnEnterPage(bool isFirstEnter)
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// ページを離れる時の処理
		/// </summary>
		protected override Task OnLeavePage()
		{
			// Nulling these makes each Create method deploy a fresh object on the next entry;
			// _listCounter is not cleared, so the counter is reused.
			_sellMessagePanel	= null;
			_listFilter			= null;
			_sellCommandPanel	= null;
			_partySellDialog	= null;

			_unitList?.Clear();
			_unitList = null;

			// Sets _isFirstEnter back to true so the next entry is treated as a first entry.
			_isFirstEnter = true;

			return Task.CompletedTask;
		}

		/// <summary>
		/// レイヤーに入る時の処理
		/// </summary>
		/// <param name="isFirstEnter"></param>
		protected override async Task OnEnterViewLayer(bool isFirstEnter)
		{
			PageModel.CurrentViewLayer = MyLayerFlagName;
			PartyPageModel partyModel = SceneModel.FindModel<PartyPageModel>();

			#region オブジェクト生成

			// カウンター
			if (null == _listCounter)
			{
				// The counter is deployed only once and is kept across page exits.
				_listCounter = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployListCounter(this, new LayoutOption { MarginTop = -190, MarginLeft = 510, UseCenterAnchor = true });
			}

			// ユニットリスト
			await CreateUnitList();
			
			// 注意表示
			await CreateMessagePanel();
			
			// フィルター
			await CreateListFilter();
			
			// コマンド窓
			await CreateCommandPanel();

			#endregion

			#region ワイドスクリーン用の配置調整

			// ワイドスクリーン用の配置調整
			if (ScreenUtil.ScreenIsWiderAspectThanDefault())
			{
				// Wide-screen placement runs after all objects exist and overrides the positions
				// given at deploy time; the command panel is adjusted inside CreateCommandPanel
				// instead.
				_listCounter.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
				_listCounter.transform.localPosition = new Vector2(-60, -150);

				_unitList.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
				_unitList.transform.localPosition = new Vector2(-462, 35);

				_sellMessagePanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
				_sellMessagePanel.transform.localPosition = new Vector2(-30, 25);

				_listFilter.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
				_listFilter.GetComponent<RectTransform>().anchoredPosition = new Vector2(469, 222);

				abilityDisplayChangeButton.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
				abilityDisplayChangeButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-440, 6);

			}

			#endregion

			// Listeners are bound only on the first entry so repeated entries do not stack
			// duplicate subscriptions.
			if (isFirstEnter)
			{
				BindMaterialUnits();
			}

			// ユニットリスト再構築
			RefreshUnitList();

			// The false flag gets the "show" label and the true flag the "hide" label, the same
			// mapping the toggle button uses.
			if (!partyModel.isNotDisplayAbility)
			{
				abilityDisplayChangeText.text = "アビリティを\n表示する";
			}
			else
			{
				abilityDisplayChangeText.text = "アビリティを\n表示しない";
			}

			_unitList.ApplyShowAbility(partyModel.isNotDisplayAbility);
		}

		/// <summary>
		/// レイヤーから離れる時の処理
		/// </summary>
		protected override Task OnLeaveViewLayer()
		{
			// If the listeners are bound, clearing fires the reset event, which also puts the
			// command panel back in Bulk mode and unselects the list.
			_materialUnits?.Clear();
			_unitList?.UnselectAll();
			PageModel.UnitDetailPanel?.Hide();
			
			return Task.CompletedTask;
		}

		#endregion

		#region ユニットリスト処理

		/// <summary>
		/// ユニットカウンター更新
		/// </summary>
		private void RefreshUnitListCounter()
		{
			if (null != _listCounter)
			{
				// Requires _unitList to exist; called at the end of RefreshUnitList, after the
				// list is filled.
				_listCounter.Current = _unitList.Count + _noneAppearedUnit;
				// The maximum is the player's unit ownership limit, not the selection limit.
				_listCounter.Max = LimitInfo.UnitCountLimit;
			}
		}

		/// <summary>
		/// ユニットリスト生成
		/// </summary>
		private async Task CreateUnitList()
		{
			if (null == _unitList)
			{
				ListLayoutOption option = new ListLayoutOption
				{
					Width = 753,	// 右側の幅
					Height = 380,
					MarginTop = -70,
					MarginLeft = 5,
					UseCenterAnchor = true
				};
				_unitList = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployWrapUnitList(this, option);

				// Allows picking several icons and shows the order in which they were picked.
				_unitList.IsSelectOrderVisible = true;
				_unitList.IsMultiSelectable = true;

			}

		}

		/// <summary>
		/// 注意表示パネル
		/// </summary>
		private async Task CreateMessagePanel()
		{
			if (null == _sellMessagePanel)
			{
				// The panel is deployed once, but its message is set again on every entry.
				_sellMessagePanel = await sellMessagePanelPrefab.Deploy<PartySellMessagePanel>
					(
						sellMessagePanelPrefab,
						this,
						new LayoutOption { MarginRight = -310, MarginTop = 100, UseCenterAnchor = true }
					);
			}

			_sellMessagePanel.ChangeMessage(attentionMessage);
		}

		/// <summary>
		/// フィルター生成
		/// </summary>
		private async Task CreateListFilter()
		{
			if (null == _listFilter)
			{
				_listFilter = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployListFilter
					(
						this,
						new LayoutOption { MarginLeft = 478, MarginTop = 270, UseCenterAnchor = true },
						transform
					);
				// The filter is reset to unit data, its sort callback goes to ApplyUnitSort, and
				// its filter callback is bound straight to _unitList, so CreateUnitList must run
				// first.
				_listFilter.Reset(PlayerDataType.Unit);
				_listFilter.OnApplySort = ApplyUnitSort;
				_listFilter.OnApplyFilters = _unitList.ApplyFilters;
			}
		}

		/// <summary>
		/// コマンドパネル生成
		/// </summary>
		private async Task CreateCommandPanel()
		{
			if (null == _sellCommandPanel)
			{
				Vector3 sellCommandPanelLocalScale = Vector3.one;

				LayoutOption layoutOption = new LayoutOption
				{
					UseBottomAnchor = true,
					UseRightAnchor = true,
					MarginRight = 20,
					MarginBottom = 5
				};

				// ワイドスクリーン用の配置調整
				if (ScreenUtil.ScreenIsWiderAspectThanDefault())
				{
					// Wide screens get a larger right margin, a smaller bottom margin and the wide
					// scale.
					layoutOption.MarginRight =  150;
					layoutOption.MarginBottom = 2;

					sellCommandPanelLocalScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
				}

				SellCommandPanel sellCommandPanel = await sellCommandPanelPrefab.Deploy<SellCommandPanel>
				(
					sellCommandPanelPrefab,
					this,
					layoutOption
				);

				sellCommandPanel.transform.localScale = sellCommandPanelLocalScale;

				// The panel starts in Bulk mode because nothing is selected yet.
				sellCommandPanel.CurrentMode = SellMode.Bulk;
				// Cancel clears the selection, and the reset listener then unselects every icon.
				sellCommandPanel.OnCancelButtonClick = () => _materialUnits.Clear();
				sellCommandPanel.OnSelectClick = async () => await OnSelectClickUnits();
				sellCommandPanel.OnBulkClick = async () => await OnBulkClickUnits();
				_sellCommandPanel = sellCommandPanel;
			}

		}

		/// <summary>
		/// 選択キャラリストにイベント登録
		/// </summary>
		private void BindMaterialUnits()
		{
			// 選択キャラリストの追加をリスニング
			_materialUnits.ObserveAdd().Subscribe(addEvent =>
			{
				// 一括選択モードの場合は、個別選択に切り替える
				if (SellMode.Bulk == _sellCommandPanel.CurrentMode && null != _sellCommandPanel)
				{
					// The first added pick switches the panel from Bulk to Select mode.
					_sellCommandPanel.CurrentMode = SellMode.Select;
				}

			}).AddTo(this.gameObject);


			// 選択キャラリストの削除をリスニング
			_materialUnits.ObserveRemove().Subscribe(removeEvent =>
			{
				// 選択がなくなった場合は、一括選択に切り替える
				if (0 >= _materialUnits.Count && null != _sellCommandPanel)
				{
					// Removing the last pick returns the panel to Bulk mode.
					_sellCommandPanel.CurrentMode = SellMode.Bulk;
				}

			}).AddTo(this.gameObject);


			// 選択キャラリストのリセットをリスニング
			_materialUnits.ObserveReset().Subscribe(_ =>
			{
				if (null != _sellCommandPanel)
				{
					_sellCommandPanel.CurrentMode = SellMode.Bulk;
				}

				// Keeps the list's highlighted icons in line with the emptied selection.
				_unitList?.UnselectAll();


			}).AddTo(this.gameObject);

			// ユニットパラメータ変更OnUnitParameterChangedイベントリスナー
			PageModel.OnUnitParameterChanged.Subscribe(unit =>
			{
				if (_unitList != null)
				{
					// Units that are not in the list, such as ones that cannot be sold, are
					// ignored.
					var unitData = _unitList.GetData(unit.PlayerUnitId);
					if (unitData != null)
					{
						unitData.Refresh(unit);
						// A locked unit is dropped from the list and its detail panel is hidden,
						// and the list is then rebuilt from the server model.
						if (unit.IsLock)
						{
							_unitList.Remove(unit.PlayerUnitId.ToString());
							PageModel.UnitDetailPanel.Hide();
						}
						RefreshUnitList();
					}
				}
			}).AddTo(this);

			// ユニット装備変更OnUnitAccessoryChangedイベントリスナー
			PageModel.OnUnitAccessoryChanged.Subscribe(unit =>
			{
				if (_unitList != null)
				{
					// After an accessory change the list is rebuilt only when an Ability1 or
					// Ability2 filter is active; once a rebuild has run, the next loop pass
					// returns, so at most one rebuild happens per event.
					bool isAbility = false;

					var unitData = _unitList.GetData(unit.PlayerUnitId);
					if (unitData != null)
					{
						unitData.Refresh(unit);
						var filterTypes = _listFilter.CurrentPlayerDataFilterTypes;
						if (filterTypes != null)
						{
							foreach (var filterType in filterTypes)
							{
								if (isAbility)
								{
									return;
								}
								switch (filterType)
								{
									case PlayerDataFilterType.Ability1:
									case PlayerDataFilterType.Ability2:
										{
											isAbility = true;
											RefreshUnitList();
										}
										break;
								}
							}
						}
					}
				}
			}).AddTo(this);
		}

		/// <summary>
		/// ユニットリスト更新
		/// </summary>
		private void RefreshUnitList()
		{
			// A full rebuild clears the list, scrolls to the top, applies the sort and then fills
			// the list again from the server model.
			_unitList.Clear();
			_unitList.ScrollToTop();

			// ソート
			PlayerDataSortType sortType = _listFilter.GetCurrentSortType(GetType().Name, defaultSort: PlayerDataSortType.RarityAsc);
			ApplyUnitSort(sortType);

			// ユニットリストデータ
			var allUnits = GeServerAgent.ServerProvider.Model.Unit.GetAllUnits();
			// Only units the service reports as sellable are shown, and the rest are counted in
			// _noneAppearedUnit.
			List<UnitEntity> unitEntityList = allUnits.FindAll(unit => UnitService.Instance.IsSellableUnit(unit));
			_noneAppearedUnit = allUnits.Count - unitEntityList.Count;

			// Each entry gets the sort type, the click handler, and lock and display handlers that
			// send changes to the page model.
			foreach (var wrapData in _unitList.InitializeUnits(unitEntityList, WrapUnitListViewData.UsingSituationEnum.Sell))
			{
				wrapData.SortType = sortType;
				wrapData.OnClick									= data => OnUnitIconClick(data);
				wrapData.OnChangeLockClick					= (unit) => PageModel.ChangeUnitParamter(unit);
				wrapData.OnChangeSDDisplayClick				= (unit) => PageModel.ChangeUnitParamter(unit);
			}
			_unitList.ApplyShowAbility(PageModel.isNotDisplayAbility);

			RefreshUnitListCounter();
		}

		/// <summary>
		/// ソート適用
		/// </summary>
		/// <param name="sortType"></param>
		private void ApplyUnitSort(PlayerDataSortType sortType)
		{
			foreach (WrapUnitListViewData data in _unitList.GetAllData())
			{
				data.SortType = sortType;
			}

			// The chosen type is passed together with name-ascending and level-ascending keys.
			PlayerDataSortType[] sortTypes = new PlayerDataSortType[]
			{
				PlayerDataSortType.NameAsc,
				PlayerDataSortType.LevelAsc,
				sortType
			};
			_unitList.ApplyMutipleSort(sortTypes);
		}

		/// <summary>
		/// ユニットアイコンクリック
		/// </summary>
		/// <param name="data"></param>
		private void OnUnitIconClick(WrapUnitListViewData data)
		{
			// Clicking a selected icon unselects it, hides the detail panel and removes the
			// matching pick, and that removal can switch the panel back to Bulk mode.
			if (data.IsSelected)
			{
				_unitList.Unselect(data.Unit.PlayerUnitId);
				PageModel.UnitDetailPanel.Hide();

				for(int i = 0; i < _materialUnits.Count; i++)
				{
					// Picks are matched by player unit id, and only the first match is removed.
					if ((long)_materialUnits[i].PlayerUnitId == data.Unit.PlayerUnitId.Value)
					{
						_materialUnits.RemoveAt(i);
						break;
					}
				}
			}
			else
			{
				// With 20 already selected, a 21st pick is refused. The flag keeps repeated taps
				// from stacking dialogs and is cleared when the dialog is closed.
				if (MaxSelectedCount <= _unitList.SelectedCount)
				{
					if(_isShowLimitCountDialog == false)
					{
						_isShowLimitCountDialog = true;
						SceneModel.View.ShowMessageDialog("確認", "一度に売却できるのは20体までです",
							() =>
							{
								_isShowLimitCountDialog = false;
							}, null, true);
					}					
					return;
				}

				_unitList.Select(data.Unit.PlayerUnitId);
				PageModel.UnitDetailPanel.Show(data.Unit);

				// A unit is added to the picks only if its id is not already there.
				if (_materialUnits.All(u => (long)u.PlayerUnitId != data.Unit.PlayerUnitId.Value))
				{
					_materialUnits.Add(data.Unit);
				}
			}
		}

		/// <summary>
		/// 選択カードクリック
		/// </summary>
		private async Task OnSelectClickUnits()
		{
			// The sale goes ahead only with between 1 and 20 units selected.
			if (MaxSelectedCount < _unitList.SelectedCount)
			{
				GeLogger.Error(string.Format("Selected items is over the {0} number", MaxSelectedCount));
				return;
			}

			if (0 >= _unitList.SelectedCount)
			{
				return;
			}

			// The dialog is deployed on first use, and its confirm handler is attached at that
			// time.
			await TryDeployPartySellDialog();

			// 売却ダイアログを表示
			_partySellDialog.Show(new PartySellDialog.ShowParameter()
			{
				mode = SellMode.Select,
				selectedUnitKeys = _unitList.GetSelectedKeys().Select(k => long.Parse(k)).ToList()
			});
		}

		/// <summary>
		/// 一括選択クリック
		/// </summary>
		private async Task OnBulkClickUnits()
		{
			// Bulk sale first clears any individual picks, which also unselects the list through
			// the reset listener.
			_materialUnits.Clear();

			await TryDeployPartySellDialog();

			// 売却ダイアログを表示
			_partySellDialog.Show(new PartySellDialog.ShowParameter()
			{
				mode = SellMode.Bulk
			});
		}

		/// <summary>
		/// 売却ダイアログ生成
		/// </summary>
		/// <returns></returns>
		private async Task TryDeployPartySellDialog()
		{
			if (null == _partySellDialog)
			{
				_partySellDialog = await SingletonMonoBehaviour<PartyPagePrefabCache>.Instance.DeployPartySellDialog(this);
				// The confirm handler is assigned once, when the dialog is created, and receives
				// the chosen player unit ids and the total price.
				_partySellDialog.OnConfirmOk = async (playerUnitIdList, sellPrice) =>
				{
					try
					{
						// Input is blocked while the sale request is in progress.
						SceneModel.View.Block = true;

						// 売却前の所持zenny取得
						MoneyEntity beforeMoney = MoneyService.Instance.GetMoneyEntity();

						// ユニットを売却
						var result = await UnitService.Instance.SellUnits(playerUnitIdList);
						// The completion steps run only when SellUnits reports success; on a false
						// result only the block is lifted.
						if (result)
						{
							// 売却後の所持zenny取得
							MoneyEntity afterMoney = MoneyService.Instance.GetMoneyEntity();

							// SE
							SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Coin, 1);

							// 売却完了ダイアログを表示
							PartySellCompletedDialog dialog = await SingletonMonoBehaviour<PartyPagePrefabCache>.Instance.DeployPartySellCompletedDialog(this);
							dialog.Show(new PartySellCompletedDialog.ShowParameter
							{
								BeforeMoney = beforeMoney,
								AfterMoney = afterMoney,
								SellPrice = sellPrice
							});

							// クライアントデータ削除
							_materialUnits.Clear();

							// ユニットリスト再構築
							RefreshUnitList();

							// 売却したユニットの削除を通知
							foreach (long unitId in playerUnitIdList)
							{
								// Each sold id is reported to the page model one at a time.
								PageModel.InvokeDeleteUnit(unitId);
							}

							PageModel.UnitDetailPanel.Hide();
						}

						SceneModel.View.Block = false;
					}
					catch (Exception e)
					{
						// Exceptions from the sale or the completed dialog are passed to the
						// shared exception handler.
						SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
					}
				};
			}
		}
		#endregion
	}
}

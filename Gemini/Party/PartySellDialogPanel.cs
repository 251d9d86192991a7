/*
 * Runs the confirmation panel of the unit sell dialog. Refresh takes the mode and unit keys and
 * fills the icon list, either from the given keys or from a bulk query. It then asks UnitService
 * for an estimate and shows the money held before and after the sale. OnPanelDeploy must run
 * before Refresh, because it creates the unit list that every load and reset uses. The OK button
 * walks a chain of warnings, high rarity first and then status-raised units, before it hides the
 * parent dialog and passes the keys and price to OnConfirmOk. In bulk mode a check button toggles
 * the query and recomputes the list, the estimate and the label.
 */
using GeServerAgent.Model.Entity.ViewModel.Money;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.ApiTask.Unit;
using static GeServerAgent.ServerProvider;
using GeServerAgent.Utility;
using Gemini.Config;
using Gemini.Resource.Cache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Party
{
    /// <summary>
    /// 売却機能のUIパネル
    /// </summary>
    public class PartySellDialogPanel : DialogPanelBase<PartySellDialog, PartySellDialog.ShowParameter>
    {
        #region  UI参照
        [SerializeField]
        private RectTransform iconRoot;
        [SerializeField]
        private Text selectLabel; // 選択モードの時_一括時は非表示
        [SerializeField]
        private RectTransform bulkCheckButtonRoot; // 一括時のチェックマークボタンルート
        [SerializeField]
        private Image bulkCheckImage;   // 一括時の選択マーク
        #region 確認画面
        [SerializeField]
        private Text amountText;    // 売値の値段
        [SerializeField]
        private Text possessionGoldBeforeText;   // 実行前の所持ゴルト
        [SerializeField]
        private Text possessionGoldLabel;    // 「所持ゴルト」ラベル
        [SerializeField]
        private Text possessionGoldAfterText;    // 実行後の所持ゴルト
        [SerializeField]
        private Text rarityGoldCoinBeforeText;   // ゴールドレア実行前金数
        [SerializeField]
        private Text rarityGoldCoinAfterText;    // ゴールドレア実行後金数
        [SerializeField]
        private Text raritySilverCoinBeforeText;    // シルバーレア実行前銀数
        [SerializeField]
        private Text raritySilverCoinAfterText;  // シルバーレア実行後銀数
        [SerializeField]
        private Button cancelButton;    // 下がるボタン
        [SerializeField]
        private Button okButton;      // 確認ボタン
        #endregion
        [SerializeField]
        private Text CheckLabel;    // 一括モードの一言_その他のモードは「」
        [SerializeField]
        private Button checkPanelButton;    // 一括モードの押下範囲
        #endregion

        /// <summary>
        /// Set by Refresh and read by the OK handler to pick the select or bulk branch.
        /// </summary>
        private SellMode _mode;
        /// <summary>売却決定時に呼ばれる処理</summary>
        public Action<List<long>, long> OnConfirmOk;   // ok

        /// <summary>
        /// Estimate for the current _playerUnitKeys. Its hasHighRarity, hasStatusRaisingUnit and
        /// hasEventUnit flags decide which warnings OK shows, and its sellPrice goes to
        /// OnConfirmOk, so it must be recomputed whenever the keys change.
        /// </summary>
        private UnitSales _unitSales;
        /// <summary>
        /// In Select mode this is the list from the show parameter; in Bulk mode LoadBulkUnitIcon
        /// replaces it with the keys of the units it picked.
        /// </summary>
        private List<long> _playerUnitKeys = new List<long>();   // 売却ユニットリスト
        /// <summary>
        /// Keyed by PlayerUnitId; its values feed the icon list, and its count is the emptiness
        /// test in bulk mode.
        /// </summary>
        private HashMap<long, UnitEntity> _unitIconMap = new HashMap<long, UnitEntity>(16);  // 選択状態のユニットのデータマップ
        private static readonly string BulkTitle = "一括売却確認";
        private static readonly string SelectTitle = "売却確認";

        private int rarityGoldCoinValue = 30;
        private int raritySilverCoinValue = 50;

        #region パネルプロパティ
        public override bool UseDialogFrame => true;
        protected WrapUnitList _unitList;
        #endregion

        /// <summary>
        /// Upper bound on bulk picks; LoadBulkUnitIcon takes at most this many units.
        /// </summary>
        private int MaxSelectedCount => 20; // 選択できる最大数

        /// <summary>
        /// Deployed on the first high-rarity warning and reused afterwards.
        /// </summary>
        PartySellConfirmationDialog _partySellConfirmationDialog;

        /// <summary>
        /// Deployed from doubleDescriptionConfirmDialogPrefab on the first status-raised warning
        /// and reused afterwards.
        /// </summary>
        DoubleDescriptionConfirmDialog _statusRaisingUnitSellConfirmDialog;
        [SerializeField]
        DoubleDescriptionConfirmDialog doubleDescriptionConfirmDialogPrefab;

        /// <summary>
        /// The mode-specific load must run before EstimateUnits, because the bulk load replaces
        /// _playerUnitKeys; estimating first would price the parameter's keys rather than the units
        /// shown. A mode other than Select or Bulk sets no title or icons but is still estimated.
        /// </summary>
        public void Refresh(PartySellDialog.ShowParameter dialogParameter)
        {
            _mode = dialogParameter.mode;
            _playerUnitKeys = dialogParameter.selectedUnitKeys;
            switch (_mode)
            {
                case SellMode.Select:
                    Title = SelectTitle;
                    selectLabel.gameObject.SetActive(true);
                    bulkCheckButtonRoot.gameObject.SetActive(false);
                    LoadSelectUnitIcon();
                    break;
                case SellMode.Bulk:
                    Title = BulkTitle;
                    selectLabel.gameObject.SetActive(false);
                    bulkCheckButtonRoot.gameObject.SetActive(true);
                    LoadBulkUnitIcon();
                    break;
            }
      
            _unitSales = UnitService.Instance.EstimateUnits(_playerUnitKeys);
            SetTextValues(_unitSales);
        }

        /// <summary>
        /// Empties only the icon list and map; the keys, estimate and labels keep their last
        /// values.
        /// </summary>
        public void Clear()
        {
            ResetIconData();
        }

        #region 汎用関数
        // ユニットの売却価格と売却前後の所持量を表示
        private void SetTextValues(UnitSales unitSales)
        {
            // The before values come straight from MoneyEntity. The after gold is computed by
            // MoneyService.GetAddedPossessionGold, while the coin totals are plain sums: 5 gold
            // coins plus an estimated 2 shows 7.
            MoneyEntity moneyEntity = MoneyService.Instance.GetMoneyEntity();
            possessionGoldBeforeText.text = moneyEntity.Gold.ToString();    // 確認ダイアログ：実行前の所持ゴルト
            rarityGoldCoinBeforeText.text = moneyEntity.GoldCoins.ToString();   // 確認ダイアログ：ゴールドレアの実行前金数
            raritySilverCoinBeforeText.text = moneyEntity.SilverCoins.ToString();   // 確認ダイアログ：シルバーレアの実行前銀数

            // PartySellDialogConfig formats the price label.
            amountText.text = PartySellDialogConfig.GetAmountLabel(unitSales.sellPrice);  // 売却予定所持ゴルト
            possessionGoldAfterText.text = MoneyService.Instance.GetAddedPossessionGold(moneyEntity.Gold, unitSales.sellPrice).ToString();   // 確認ダイアログ：実行後の所持ゴルト
            rarityGoldCoinAfterText.text = (moneyEntity.GoldCoins + unitSales.goldCoin).ToString();    //確認ダイアログ：ゴールドレアの実行後の金数
            raritySilverCoinAfterText.text = (moneyEntity.SilverCoins + unitSales.silverCoin).ToString();     //確認ダイアログ：シルバーレアの実行後の銀数
        }

        /// <summary>
        /// 選択状態のアイコンリストを画面に貼り付ける。
        /// 一括の場合は関数内で選択状態マップを作るが通常モードではプレイヤーが自分で選択しているのでマップを作る。
        /// </summary>
        private void LoadSelectUnitIcon()
        {
            ResetIconData();
            List<UnitEntity> usingUnits = GeServerAgent.ServerProvider.Model.Unit.GetAllUnits();
            // Checks each key against every unit, so the cost grows with keys times units. A key
            // with no matching unit is dropped and shows no icon.
            foreach (long playerUnitKey in _playerUnitKeys)
            {
                foreach (UnitEntity unit in usingUnits)
                {
                    if (playerUnitKey == unit.PlayerUnitId)
                    {
                       _unitIconMap.Add(unit.PlayerUnitId, unit);
                    }                    
                }
            }
            
            _unitList.InitializeUnits(_unitIconMap.Values, WrapUnitListViewData.UsingSituationEnum.SellConfirm);
        }

        /// <summary>
        /// Picks bulk targets from GetSellableUnits and passes the check-mark state as
        /// searchHighRarity. The OrderBy key is -1 when the unit's rarity as an int is below 30 and
        /// 1 otherwise. LINQ OrderBy is stable, so the lower-rarity units come first in source
        /// order and the others fill only the slots left over. Example: 25 sellable units, 22 below
        /// and 3 at or above, yield the first 20 of the 22.
        /// </summary>
        private void LoadBulkUnitIcon(bool searchHighRarity = false)
        {
            ResetIconData();
            // 一括対象ユニット。
            IEnumerable<UnitEntity> targetUnits = GeServerAgent.ServerProvider.Model.Unit.GetSellableUnits(searchHighRarity).OrderBy(u => (int)u.Rarity >= 30 ? 1 : -1).Take(MaxSelectedCount);
            foreach (UnitEntity highRarityunit in targetUnits)
            {
                _unitIconMap.Add(highRarityunit.PlayerUnitId, highRarityunit);

            }
            if (_unitIconMap.Count > MaxSelectedCount)
            {
                GeLogger.Error($"Selected items is over the {MaxSelectedCount} number");
            }
            // Replacing the keys here makes the estimate and OnConfirmOk use exactly the units
            // shown.
            _playerUnitKeys = new List<long>(_unitIconMap.Keys);
            // An empty pick leaves the map empty; the OK handler then refuses the sale, and this
            // label explains why.
            if (_unitIconMap.Count < 1)
            {
                CheckLabel.text = "該当するユニットが存在しません。";
            }
            _unitList.InitializeUnits(_unitIconMap.Values, WrapUnitListViewData.UsingSituationEnum.SellConfirm);
        }
        /// <summary>
        /// Clears the view and the map together so they stay in step; every load calls this first,
        /// so no stale entries carry over.
        /// </summary>
        private void ResetIconData()
        {
            _unitList.Clear();  // キャラクターリストを解除して付属品を消す
            _unitIconMap.Clear();   // 選択マップをリセット
        }
        #endregion

        #region プレハブ初期化関数
        /// <summary>
        /// The list is created and awaited first because Refresh and the button handlers all call
        /// into _unitList.
        /// </summary>
        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            await CreateUnitList();    // 一覧pfの作成と設定
            possessionGoldLabel.text = $"所持ゴルト"; // 確認ダイアログ：所持ゴルト

            // 確認ダイアログ：確認ボタン押下時：ok
            okButton.OnClick(async _ =>
            {
                // Both modes use the same order. A high-rarity sale opens the rarity warning,
                // whose OK can chain to the status-raised warning. Otherwise a status-raised sale
                // opens that warning alone. Otherwise the sale is confirmed at once.
                switch(_mode)
                {
                    case SellMode.Select:
                        if (_unitSales.hasHighRarity)
                        {
                            await TryDeployPartySellConfirmationDialog(_unitSales.hasEventUnit);
                        }
                        else if(_unitSales.hasStatusRaisingUnit)
                        {
                            await DeployStatusRaisingUnitSellConfirmDialog();
                        }
                        else
                        {
                            _parentDialog.Hide();
                            OnConfirmOk(_playerUnitKeys, _unitSales.sellPrice);
                        }
                        break;
                    case SellMode.Bulk:
                        // Bulk with no picked units shows a message and leaves the sell dialog
                        // open without selling.
                        if(_unitIconMap.Count < 1)
                        {
                            SceneModel.View.ShowMessageDialog("確認", "一括売却可能なユニットがいません。");
                            break;
                        }
                        if(_unitSales.hasHighRarity)
                        {
                            await TryDeployPartySellConfirmationDialog(_unitSales.hasEventUnit);
                        }
                        else if(_unitSales.hasStatusRaisingUnit)
                        {
                            await DeployStatusRaisingUnitSellConfirmDialog();
                        }else
                        { 
                            _parentDialog.Hide(); 
                            OnConfirmOk(_playerUnitKeys, _unitSales.sellPrice); 
                        }
                        break;
                }
            });

            // 確認ダイアログ：下がるボタン押下時：cancel
            cancelButton.OnClick(_ =>
            {
                // Hides the whole sell dialog without calling OnConfirmOk.
                _parentDialog.Hide(); // 売却ダイアログを下げる
            });
            //一括モードの処理
            checkPanelButton.OnClick(_ =>
            {
                // The check image's enabled flag is the toggle state itself, so it is flipped
                // first and then read. On passes searchHighRarity true and shows the SR-and-below
                // prompt; off shows the R-and-below prompt.
                bulkCheckImage.enabled = !bulkCheckImage.enabled;
                LoadBulkUnitIcon(bulkCheckImage.enabled);
                // The estimate is redone after the reload because the reload replaced
                // _playerUnitKeys.
                _unitSales = UnitService.Instance.EstimateUnits(_playerUnitKeys);
                SetTextValues(_unitSales);
                if (_unitIconMap.Count < 1)
                {
                    CheckLabel.text = "該当するユニットが存在しません。";
                }else if(bulkCheckImage.enabled)
                {
                    CheckLabel.text = "SR以下を一括で売却しますがよろしいですか？";
                }else
                {
                    CheckLabel.text = "R以下を一括で売却しますがよろしいですか？";
                }
            });
        }

        protected override void OnPanelUndeploy()
        {
        }

        /// <summary>
        /// NonAnimationBlock is raised while the dialog may be loaded and shown, and it is cleared
        /// once Show returns, not when the user answers. The ok callback turns off the parent
        /// dialog's Dimmer before opening the status-raised warning when one applies; cancel hides
        /// the whole sell dialog.
        /// </summary>
        private async Task TryDeployPartySellConfirmationDialog(bool hasEventUnit)
        {
            this.SceneModel.View.NonAnimationBlock = true;
            if (_partySellConfirmationDialog == null)
            {
                _partySellConfirmationDialog = await PartyPagePrefabCache.Instance.DeployPartySellConfirmationDialog(this);
            }
            _partySellConfirmationDialog.Show(new PartySellConfirmationDialog.ShowParameter()
            {
                ok = async () =>
                {
                    if(_unitSales.hasStatusRaisingUnit)
                    {
                        _parentDialog.Dimmer.gameObject.SetActive(false);
                        await DeployStatusRaisingUnitSellConfirmDialog();
                    }
                    else
                    {
                        _parentDialog.Hide();
                        OnConfirmOk(_playerUnitKeys, _unitSales.sellPrice);
                    }
                },
                cancel = () =>
                {
                    _parentDialog.Hide();
                },
                hasEventUnit = hasEventUnit,
            });    // ok時売却しハイドする

            this.SceneModel.View.NonAnimationBlock = false;
        }

        /// <summary>
        /// OK hides the sell dialog and then confirms the sale; the other button only hides it.
        /// Refresh runs after every Show, including when the cached dialog is reused.
        /// </summary>
        private async Task DeployStatusRaisingUnitSellConfirmDialog()
        {
            this.SceneModel.View.NonAnimationBlock = true;
            if (_statusRaisingUnitSellConfirmDialog == null)
            {
                _statusRaisingUnitSellConfirmDialog = await DialogComponentBase<DoubleDescriptionConfirmDialog.ShowParameter>.DeployAsDialog<DoubleDescriptionConfirmDialog>(doubleDescriptionConfirmDialogPrefab, this);
            }
            _statusRaisingUnitSellConfirmDialog.Show(new DoubleDescriptionConfirmDialog.ShowParameter(
                () =>{
                    _parentDialog.Hide();
                    OnConfirmOk(_playerUnitKeys, _unitSales.sellPrice);
                },
                () =>{
                    _parentDialog.Hide();
                }, 
                "注意",
                "「神気の雫」を使用した強化済みのユニットが\n売却対象として含まれています。",
                "売却しますか？",
                DoubleDescriptionConfirmDialog.ShowParameter.ExecuteButtonType.Sell
                ));

            _statusRaisingUnitSellConfirmDialog.Refresh();
            this.SceneModel.View.NonAnimationBlock = false;
        }
        #region 一覧Pf処理
        /// <summary>一覧Pfを作成してその設定を行う</summary>
        private async Task CreateUnitList()
        {
            // The list is deployed only once, and later deploys keep it. Cells are 65x65 and the
            // list's own empty text is off; the bulk path writes its own empty message to
            // CheckLabel.
            if (null == _unitList)
            {
                var layout = new ListLayoutOption() { Width = 400, Height = 250, MarginTop = -304, MarginLeft = 100, UseCenterAnchor = true };
                _unitList = await ListPrefabCache.Instance.DeployWrapUnitList(this, layout);
                _unitList.ListBody.CellSize = new Vector2(65, 65);
                _unitList.IsUseEmptyText = false;
            }
        }
        #endregion
        #endregion
    }
}

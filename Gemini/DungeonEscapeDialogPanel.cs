/*
 * The panel behind the dungeon escape confirmation. It shows the dungeon name, the gold gained,
 * the count of fixed treasure boxes for each of four rarities, and a grid of the items acquired.
 * OnPanelDeploy builds the icon grid once through ActiveMaterialList, and Initialize, called on
 * every show, fills it, so the grid must exist before Initialize runs. OK sets the scene's
 * BattleMapModel state to Escape, and Cancel fades the parent dialog out. Tapping an item icon
 * opens an item detail dialog that is deployed once and then reused.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource.Cache;
using UniRx;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using Gemini.Resource;


namespace Gemini {
    public class DungeonEscapeDialogPanel : DialogPanelBase<DungeonEscapeDialog, DungeonEscapeDialog.DialogArgs> {
        [SerializeField] private Button _cancelButton;
        [SerializeField] private Button _okButton;
        [SerializeField] private Text _dungeonNameText;
        [SerializeField] private Text _goldText;
        [SerializeField] private Text _currentFloorText;
        [SerializeField] private Text _nextFloorText;
        [SerializeField] private Text _treasureBoxCountBronzeText;
        [SerializeField] private Text _treasureBoxCountSilverText;
        [SerializeField] private Text _treasureBoxCountGoldText;
        [SerializeField] private Text _treasureBoxCountRainbowText;
        [SerializeField] GameObject _scrollViewArea;
        [SerializeField] GameObject _contents;
        /// <summary>
        /// Created on the first icon tap by ShowItemDialog and reused for every later tap.
        /// </summary>
        ItemPlaceDetailDialog materialDialog = null;
        private string title = "メニュー";
        public override bool UseDialogFrame => true;
        private DungeonEscapeDialog Parent => (DungeonEscapeDialog)_parentDialog;
        private QuestIconGridList _iconList;
        private Func<Task> OnExit { get; set; }
        private Func<Task> OnClose { get; set; }

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = title;
            await ActiveMaterialList();
        }

        protected override void OnPanelUndeploy()
        {
        }

        /// <summary>
        /// Fills the panel from one showing's arguments. The button handlers are registered after
        /// the data, so they are set even when AcquiredTreasures is null.
        /// </summary>
        public void Initialize(DungeonEscapeDialog.DialogArgs param)
        {
            
            _scrollViewArea.gameObject.SetActive(true);
            _dungeonNameText.text = param.DungeonName;
            //所持アイテム
            if (param.AcquiredTreasures != null)
            {
                _goldText.text = param.AcquiredTreasures.GoldQuantity.ToString();
                // Only the fixedTreasure type is counted, one text per rarity.
                _treasureBoxCountBronzeText.text = param.AcquiredTreasures.GetTreasureCount(BattleMapTreasureType.fixedTreasure, BattleMapTreasureRarityType.BRONZE).ToString();
                _treasureBoxCountSilverText.text = param.AcquiredTreasures.GetTreasureCount(BattleMapTreasureType.fixedTreasure, BattleMapTreasureRarityType.SILVER).ToString();
                _treasureBoxCountGoldText.text = param.AcquiredTreasures.GetTreasureCount(BattleMapTreasureType.fixedTreasure, BattleMapTreasureRarityType.GOLD).ToString();
                _treasureBoxCountRainbowText.text = param.AcquiredTreasures.GetTreasureCount(BattleMapTreasureType.fixedTreasure, BattleMapTreasureRarityType.RAINBOW).ToString();
            
                // Clears the previous showing's icons. This needs _iconList, so ActiveMaterialList
                // must have completed first.
                _iconList.Clear();
                if (param.AcquiredTreasures.ItemList.Any())
                {
                    foreach (var item in param.AcquiredTreasures.ItemList)
                    {
                        // The icon is made with no parent. AddIcon, keyed by the item's primary
                        // key, puts it into the grid.
                        var itemIcon = CommonComponentPrefabCache.Instance.MakeItemIcon(null, item.Entity, false, true, null, true);
                        itemIcon.SetLimitedDate(item.Entity.StartAt, item.Entity.EndAt);
                        itemIcon.ShowItemQuantity(true);
                        itemIcon.OnClick = async (i) =>
                        {
                            await ShowItemDialog(i);
                        };
                        _iconList.AddIcon(item.Entity.GetPrimaryKey().ToString(), itemIcon);
                    }
                }
                else
                {
                    _iconList.SetEmptyText("獲得素材がありません");
                }
            }
            _cancelButton.OnClick(this, _ =>
            {
                Parent.FadeOut();
            });
            _okButton.OnClick(this, _ => {
                // Escape is requested through the model's state, not by calling anything directly.
                var model = this.SceneModel.FindModel<BattleMapModel>();
                model.State = BattleMapState.Escape;
            });
        }

        /// <summary>
        /// Deploys the icon grid on the first call and configures it: 560 wide, 70x70 cells, 20x10
        /// spacing and 20 left padding. The grid is then placed under the scroll area. Later calls
        /// do nothing.
        /// </summary>
        public async Task ActiveMaterialList()
        {
            if (_iconList == null)
            {
                var layout = new ListLayoutOption();
                layout.UseCenterAnchor = true;
                layout.Width = 560;
                layout.SpacingScrollbarForSide = 10;
                _iconList = await Resource.Cache.ListPrefabCache.Instance.DeployQuestIconGridList(this, layout);
                _iconList.ListBody.GridLayoutGroup.padding.left = 20;
                _iconList.ListBody.GridLayoutGroup.spacing = new Vector2(20, 10);
                _iconList.ListBody.GridLayoutGroup.cellSize = new Vector2(70, 70);
                // The LayoutElement keeps the grid at least 560x120, so an empty list still takes
                // up space inside the scroll area.
                var layoutElement = _iconList.gameObject.AddComponent<LayoutElement>();
                layoutElement.minWidth = 560;
                layoutElement.minHeight = 120;
                _iconList.gameObject.transform.SetParent(_scrollViewArea.transform);
                var parentRect = GetComponent<RectTransform>();
                parentRect.sizeDelta = new Vector2(parentRect.sizeDelta.x, parentRect.sizeDelta.y);
                var pos = _contents.GetComponent<RectTransform>().anchoredPosition;
                _contents.GetComponent<RectTransform>().anchoredPosition = pos;
                _scrollViewArea.gameObject.SetActive(true);
            }
        }
        public async Task ShowItemDialog(IItemEntity item)
        {
            if (materialDialog == null) {
                materialDialog = await DialogPrefabCache.Instance.DeployItemPlaceDetailDialog(this);
            }

            // The detail dialog is shown with its button disabled.
            materialDialog.Show(new ItemPlaceDetailDialog.ShowParameter { Item = item, ButtonEnabled = false });
        }
    }
}

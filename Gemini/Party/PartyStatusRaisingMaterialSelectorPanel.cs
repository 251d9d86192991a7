/*
 * Lists the status-raising materials for one unit attribute and one chosen stat, and lets the
 * player add them to or remove them from the parent dialog's selection. Toggles choose the stat by
 * index into statusRaisingTypeList, and each change, like Initialize, rebuilds the list through
 * UpdateMaterialPanels. Row panels are pooled: each is created once with its button handlers,
 * rebound to an item on every refresh, and hidden when not needed. Selection state lives in the
 * parent PartyStatusRaisingDialogPanel, which this panel queries for counts and asks to select,
 * unselect or confirm a limit-over.
 */
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Party {
	public class PartyStatusRaisingMaterialSelectorPanel : MonoBehaviour {
		//------------------------------
		// フィールド
		//------------------------------
		[SerializeField]
		private Toggle[] materialToggles;

		[SerializeField]
		private PartyStatusRaisingMaterialPanel materialPanelPrefab;

		[SerializeField]
		private ScrollRect materialPanelScroll;
		/// <summary>
		/// This pool of row panels only grows; rows that are not needed are deactivated, not
		/// destroyed.
		/// </summary>
		private readonly List<PartyStatusRaisingMaterialPanel> materialPanels = new List<PartyStatusRaisingMaterialPanel>();
		
		/// <summary>
		/// The order must match materialToggles, because toggle i selects entry i through
		/// SelectedStatusRaisingTypeIndex.
		/// </summary>
		private readonly IReadOnlyList<StatusRaisingType> statusRaisingTypeList = new List<StatusRaisingType> {
			StatusRaisingType.HP,
			StatusRaisingType.Attack,
			StatusRaisingType.Defense,
			StatusRaisingType.Move
		};
		
		/// <summary>
		/// 選択しているステータスアイテム種別のインデックス(ステータス上昇種別リスト位置と対応).
		/// </summary>
		public int SelectedStatusRaisingTypeIndex { get; set; }

		[SerializeField]
		private PartyStatusRaisingDialogPanel Parent;
		
		[SerializeField]
		private GameObject ListAreaMask;
		
		[SerializeField]
		private GameObject MessageTextArea;
		
		[SerializeField]
		private Text MessageText;

		//------------------------------
		// メソッド
		//------------------------------
		/// <summary>
		/// 初期化.
		/// </summary>
		public void Initialize(BattleAttribute attribute) {
			for (int i = 0; i < this.materialToggles.Length; i++) {
				// The copy of i gives each subscription its own toggle position instead of the
				// loop variable's final value.
				var index = i;
				// The filter reacts only when a toggle turns on; a toggle turning off triggers no
				// refresh.
				this.materialToggles[i].OnValueChangedAsObservable().Where(data => data).Subscribe(_ => {
					this.SelectedStatusRaisingTypeIndex = index;

					this.UpdateMaterialPanels(attribute);
				}).AddTo(this);
			}

			// This is the first draw, for the current SelectedStatusRaisingTypeIndex, which is 0
			// (HP) unless it was set beforehand.
			this.UpdateMaterialPanels(attribute);
		}


		/// <summary>
		/// マテリアルパネルリストの更新.
		/// </summary>
		/// <param name="attribute">素材を表示する上昇属性.</param>
		public void UpdateMaterialPanels(BattleAttribute attribute) {
			var items = this.GetActiveStatusRaisingItems(attribute);

			// 素材数がパネル数より多い場合はパネルを追加する
			if (items.Count > this.materialPanels.Count) {
				// Only the shortfall is created. For example, 7 items and 5 pooled rows create 2
				// new rows.
				var differenceCount = items.Count - this.materialPanels.Count;

				for (int i = 0; i < differenceCount; i++) {
					// The handlers below are attached once per row and read
					// materialPanel.itemEntity when pressed, so they act on whatever item the row
					// holds at that moment.
					var materialPanel = Instantiate(this.materialPanelPrefab, this.materialPanelScroll.content);

					// 足し算ボタンを押されたとき選択数が上限未満なら選択
					materialPanel.plusButton.OnClick(_ => {
						// A tap is refused once 20 materials are selected in total across all
						// stats.
						if (Parent.GetSelectedMaterialIdList().Count >= 20) return;

						// The candidate ID is appended to the current stat's selected IDs, so the
						// limit-over check sees the result of adding it.
						var idList = Parent.GetSelectedMaterialIdListByRaisingStatusType(this.statusRaisingTypeList[this.SelectedStatusRaisingTypeIndex]);
						idList.Add(materialPanel.itemEntity.Id);
						
						//上限突破
						var limitOverPoint = StatusRaisingService.Instance.CalculateLimitOverPoint(Parent.BaseEntity, idList, this.statusRaisingTypeList[this.SelectedStatusRaisingTypeIndex]);
						// A positive overflow asks the player to confirm through the parent
						// dialog; otherwise the material is selected at once.
						if (limitOverPoint > 0) {
							//上限突破確認ダイアログ
							Parent.ShowLimitOverConfirmDialog(materialPanel.itemEntity, limitOverPoint);
						} else {
							//上限を超える上昇はありえないので、演出処理入りません
							Parent.SelectMaterial(materialPanel.itemEntity);
						}
					});

					// 引き算ボタンを押されたとき選択解除
					materialPanel.minusButton.OnClick(_ => {
						Parent.UnselectMaterial(materialPanel.itemEntity);
					});

					//加算長押し時の処理（長押ししっぱなしならどんどんUP）
					materialPanel.plusButton.OnContinueCountClick(_=>{
						// Holding the button repeats the tap's steps, with two more stops: the
						// item's owned Quantity, and 20 of this one item.
						if (Parent.GetSelectedMaterialIdList().Count >= 20) return;
						var selectedCount = Parent.GetSelectedMaterialCount(materialPanel.itemEntity.Id);
						if (selectedCount >= materialPanel.itemEntity.Quantity) {
							return;
						}
						
						if (selectedCount >= 20) return;
						
						var idList = Parent.GetSelectedMaterialIdListByRaisingStatusType(this.statusRaisingTypeList[this.SelectedStatusRaisingTypeIndex]);
						idList.Add(materialPanel.itemEntity.Id);
						
						//上限突破
						var limitOverPoint = StatusRaisingService.Instance.CalculateLimitOverPoint(Parent.BaseEntity, idList, this.statusRaisingTypeList[this.SelectedStatusRaisingTypeIndex]);
						if (limitOverPoint > 0) {
							//上限突破確認ダイアログ
							Parent.ShowLimitOverConfirmDialog(materialPanel.itemEntity, limitOverPoint);
						} else {
							//上限を超える上昇はありえないので、演出処理入りません
							Parent.SelectMaterial(materialPanel.itemEntity);
						}
						
					},SystemSE.Button);
					//減算長押し時の処理
					materialPanel.minusButton.OnContinueCountClick(_=>{
						// Holding minus stops once none of this item is selected.
						if (Parent.GetSelectedMaterialCount(materialPanel.itemEntity.Id)<=0) {
							return;
						}
						Parent.UnselectMaterial(materialPanel.itemEntity);
					},SystemSE.Button);
					
					// A long press on the item icon opens the item detail dialog under the
					// enclosing PartyStatusRaisingDialogPanel.
					materialPanel.itemIcon.IconButton.OnLongClick(async _ => {
						var dialog = await SingletonMonoBehaviour<Gemini.Resource.Cache.DialogPrefabCache>.Instance
							.DeployItemPlaceDetailDialog(GetComponentInParent<PartyStatusRaisingDialogPanel>());

						dialog.Show(new ItemPlaceDetailDialog.ShowParameter { Item = materialPanel.itemEntity, ButtonEnabled = true });
					});
					

					this.materialPanels.Add(materialPanel);

					//子パネル位置を0に！
					var localPosition = materialPanel.transform.localPosition;
					// After the row is instantiated into the scroll content, its local z is reset
					// to 0.
					localPosition.z = 0;
					materialPanel.transform.localPosition = localPosition;
				}
			}

			// Rows past items.Count are hidden; the rest are rebound to the item at the same
			// index.
			for (int i = 0; i < materialPanels.Count; ++i) {
				this.materialPanels[i].gameObject.SetActive(i < items.Count);

				if (i < items.Count) {
					var item = items[i];
					var materialPanel = this.materialPanels[i];

					var selectedCount = Parent.GetSelectedMaterialCount(item.Id);
					materialPanel.itemEntity = item;
					materialPanel.nameText.text = item.Name;
					materialPanel.selectedCountText.text = selectedCount.ToString();
					materialPanel.possessionCountText.text = item.Quantity.ToString();
					//インストールボタンの活性状態を切り替え
					materialPanel.plusButton.interactable = selectedCount < item.Quantity && !StatusRaisingService.Instance.IsReachMaxStatusRaising(Parent.BaseEntity, Parent.GetSelectedMaterialIdList(), this.statusRaisingTypeList[this.SelectedStatusRaisingTypeIndex]);
					materialPanel.minusButton.interactable = selectedCount > 0;
					materialPanel.itemIcon.Refresh(item);
				}
			}


			//上限状態の明記
			if (StatusRaisingService.Instance.IsMaxStatusRaising(this.Parent.BaseEntity, this.statusRaisingTypeList[this.SelectedStatusRaisingTypeIndex])) {
				// If the unit's current stat is already at its maximum, the list is masked and a
				// message naming the stat is shown.
				this.ListAreaMask.SetActive(true);
				var parameterWord = this.GetSelectedParameterWord();
				this.MessageText.text = $"上限に達しているため\nこれ以上、{parameterWord}の強化はできません。";
				this.MessageTextArea.SetActive(true);
			} else {
				this.ListAreaMask.SetActive(false);
				this.MessageTextArea.SetActive(false);
			}
		}
		
		private string GetSelectedParameterWord() {
			// This returns the display word for the chosen stat; any type without a case gets an
			// empty string.
			switch (this.statusRaisingTypeList[this.SelectedStatusRaisingTypeIndex]) {
				case StatusRaisingType.HP:
					return "HP";
				case StatusRaisingType.Attack:
					return "攻撃力";
				case StatusRaisingType.Defense:
					return "防御力";
				case StatusRaisingType.Move:
					return "移動力";
			}
			
			return "";
		}
		
		/// <summary>
		/// 素材アイテム表示用のリストを取得.
		/// </summary>
		/// <returns>表示用の素材アイテムリスト</returns>
		private List<StatusRaisingItemEntity> GetActiveStatusRaisingItems(BattleAttribute attribute) {
			// The unit's battle attribute is mapped to the matching material attribute. Any other
			// attribute leaves None, which causes the exception below.
			EnhanceItemAttribute materialAttribute = EnhanceItemAttribute.None;
			switch (attribute) {
				case BattleAttribute.Fire: {
					materialAttribute = EnhanceItemAttribute.Fire;
					break;
				}
				case BattleAttribute.Ice: {
					materialAttribute = EnhanceItemAttribute.Ice;
					break;
				}
				case BattleAttribute.Soil: {
					materialAttribute = EnhanceItemAttribute.Soil;
					break;
				}
				case BattleAttribute.Wind: {
					materialAttribute = EnhanceItemAttribute.Wind;
					break;
				}
				case BattleAttribute.Light: {
					materialAttribute = EnhanceItemAttribute.Light;
					break;
				}
				case BattleAttribute.Dark: {
					materialAttribute = EnhanceItemAttribute.Dark;
					break;
				}
			}

			if (materialAttribute == EnhanceItemAttribute.None) {
				throw new System.Exception("unknown unit attribute");
			}

			var raisingType = statusRaisingTypeList[this.SelectedStatusRaisingTypeIndex];
			// Returns the items for that attribute and the chosen stat, ordered by ascending
			// Value.
			return GeServerAgent.ServerProvider.Model.StatusRaising.GetItemsByAttributeAndStatusType(materialAttribute, raisingType).OrderBy(item => item.Value).ToList();
		}
	}
}

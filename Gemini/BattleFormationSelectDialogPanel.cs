/*
 * Drives a dialog where the player picks a battle formation for one squad, moves units between
 * formation slots by drag and drop, and can buy formations they do not own. OnPanelDeploy wires
 * the buttons and deploys the embedded SquadBattleFormationPanel, which Refresh and LoadFormation
 * both use, so that deploy must finish before Refresh is called. Refresh copies the squad's
 * formation id and slot-to-unit map into fields. Every later edit, whether a drag or a list click,
 * changes those fields and calls LoadFormation to redraw from them. OK turns the fields into a
 * DialogResult for the caller's callback, and cancel discards them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using GeServerAgent.Model.Entity.Define;
using Debug = UnityEngine.Debug;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Party;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Utility;
using GeServerAgent;
using Gemini.Resource.Cache;

namespace Gemini
{
	public class BattleFormationSelectDialogPanel : DialogPanelBase<BattleFormationSelectDialog, BattleFormationSelectDialog.DialogArgs>
	{
		/// <summary>
		/// List items created by Refresh; SelectFormation scans them to place the selection arrow.
		/// </summary>
		private List<BattleFormationSelectDialogListItem> items = new();

		[SerializeField] private Text unitGroupName;
		[SerializeField] private Text formationName;
		[SerializeField] private Sprite enabledCellSprite;
		[SerializeField] private Sprite disabledCellSprite;
		[SerializeField] private Text formationDescription;
		[SerializeField] private Button effectDetailButton;
		[SerializeField] private Button cancelButton;
		[SerializeField] private Button okButton;
		[SerializeField] private RectTransform selectionArrow;
		[SerializeField] private RectTransform list;
		[SerializeField] private BattleFormationSelectDialogListItem listItemPrefab;
		private HashMap<long, UnitIcon> _unitIconMap = new HashMap<long, UnitIcon>(16);
		private SquadBattleFormationPanel _squadBattleFormationPanel;
		[SerializeField] private RectTransform _formationRoot;
		[SerializeField] private Text _levelText;
[SerializeField] private GameObject handle;
		public override bool UseDialogFrame => true;
		private Action<BattleFormationSelectDialog.DialogResult> _onOk;
		private SquadEntity _squad;
		private long _battleFormationId;
		private BattleFormationSelectDialog.DialogArgs _param;
		/// <summary>
		/// Working copy of the squad layout, mapping formation slot number to unit, with null for
		/// an empty slot; drags edit it and OK reports it.
		/// </summary>
		private Dictionary<int, UnitEntity> _formationSlotNumberToUnit = new Dictionary<int, UnitEntity>();

		protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			// Kept inactive while the awaited deploy below runs, and reactivated at the end once
			// the formation panel exists.
			gameObject.SetActive(false);
			Title = "陣形選択";

            // Zero offsets make the handle fill its anchor area exactly.
            handle.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
            handle.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);

            // buttons
            cancelButton.OnClick(_ =>
            {
                _parentDialog.Hide();
            });
			okButton.OnClick(_ =>
            {
				// Each slot's unit becomes its PlayerUnitId and empty slots stay as keys with
				// null, e.g. {1: 501, 2: null}.
				var result = new BattleFormationSelectDialog.DialogResult
				{
					battleFormationId = _battleFormationId,
					playerUnitIdMap = _formationSlotNumberToUnit.ToDictionary(kv => kv.Key, kv => kv.Value is not null ? kv.Value.PlayerUnitId.Value : (long?)null),
				};
				_onOk?.Invoke(result);
				_parentDialog.Hide();
			});
			effectDetailButton.OnClick(async _ =>
			{
				var battleFormation = ServerProvider.Model.BattleFormation.GetBattleFormation(_battleFormationId);
				// An id that matches no formation makes the button do nothing.
				if(battleFormation is null)
				{
					return;
				}

				await BattleFormationAbilityDialog.ShowDialog(new BattleFormationAbilityDialog.DialogArgs(battleFormation), this);
			});

			_squadBattleFormationPanel = await PartyPagePrefabCache.Instance.DeploySquadBattleFormationPanel(this, new LayoutOption(), _formationRoot);

			gameObject.SetActive(true);
		}

		protected override void OnPanelUndeploy()
		{
			_param = null;
		}

		private BattleFormationPosition GetDraggableTableItemPosition(DraggableTable.Item item)
		{
			// Flattens a table item to column*3 plus row: column 2, row 1 gives 6 + 1 = 7, and any
			// column other than 1 or 2 counts as 0.
			var x = item.column switch
			{
				1 => 3,
				2 => 6,
				_ => 0,
			};
			var y = item.row;

			return (BattleFormationPosition)(x + y);
		}

		public async Task Refresh(BattleFormationSelectDialog.DialogArgs param)
		{
			_param = param;
			_squad = param.Squad;
			_onOk = param.OnOk;
			_battleFormationId = _squad.BattleFormationId;
			// Resolves each slot's stored unit id through the unit model; slots with no id map to
			// null.
			_formationSlotNumberToUnit = _squad.SquadPlayerUnitIds.ToDictionary(kv => kv.Key, kv => kv.Value.HasValue ? 
				ServerProvider.Model.Unit.GetUnit(kv.Value.Value) : null);

			LoadFormation();

			var dragAndDropSystem = GetComponent<DragAndDropSystem>();
			// Each icon is registered as both a drag source and a drop target, so a unit can move
			// between any two slots.
			foreach (var formationUnitIcon in _squadBattleFormationPanel.SquadMemberIcons)
			{
				var draggableBasic = formationUnitIcon.DragComponent;
				var dropTo = formationUnitIcon.DropToComponent;
				dragAndDropSystem.AddDragable(draggableBasic);
				dragAndDropSystem.AddDropTo(dropTo);

				draggableBasic.EvCustomGetDraggingAvatar = prefab =>
				{
					// An empty slot has no UnitIcon, so it gets no dragging avatar.
					if (formationUnitIcon.UnitIcon != null)
					{
						return CreateDraggingAvatar(formationUnitIcon.UnitIcon.UnitIconImage.sprite, formationUnitIcon.GetComponent<RectTransform>().rect.size);
					}
					return null;
				};

				draggableBasic.EvOnEndDragWithDrop = (status) =>
				{
					// Dragging from an empty slot changes nothing.
					if (formationUnitIcon.SlotNumber == null || formationUnitIcon.UnitEntity == null)
					{
						return;
					}

					var unitIconTarget = ((Component)status.HoverElement).GetComponent<SquadMemberIcon>();
					// Swaps the two slots: dragging unit A from slot 2 onto slot 5 holding B
					// stores A in 5 and B in 2, and if slot 5 was empty, slot 2 becomes null.
					// Dropping on the same slot or outside any slot only redraws.
					if (unitIconTarget != null && unitIconTarget.SlotNumber != null && unitIconTarget.SlotNumber != formationUnitIcon.SlotNumber)
					{
						_formationSlotNumberToUnit[unitIconTarget.SlotNumber.Value] = formationUnitIcon.UnitEntity;
						if (unitIconTarget.UnitEntity == null)
						{
							_formationSlotNumberToUnit[formationUnitIcon.SlotNumber.Value] = null;
						}	
						else
						{
							_formationSlotNumberToUnit[formationUnitIcon.SlotNumber.Value] = unitIconTarget.UnitEntity;
						}
					}
					
					LoadFormation();
				};
			}
		
			// Awaited from the server; each formation gets one list item, appended to items.
			var battleFormations = await ServerProvider.Model.BattleFormation.LoadSelectableBattleFormations();
			foreach (var battleFormation in battleFormations)
			{
				var item = Instantiate(listItemPrefab, list);
				// The first callback selects the formation and redraws, and the second opens a
				// purchase confirmation.
				item.Init(battleFormation, () =>
				{
					_battleFormationId = battleFormation.BattleFormationId;
					LoadFormation();
					SelectFormation();
				}, () =>
				{
					SceneModel.View.ShowConfirmDialog("確認", 
					$"陣形[{battleFormation.BattleFormationName}]を{battleFormation.Price}{"GP"}で購入しますか？", 
					ok: async () => {
						try {
							var result = await ServerProvider.Model.BattleFormation.PurchaseBattleFormation(battleFormation.BattleFormationId);
							// A null result is treated as a failed purchase.
							if(result is null) {
								SceneModel.View.ShowMessageDialog("", "陣形の購入に失敗しました", ok: () => {}, blockClose: false);
							}
							else {
								SceneModel.View.ShowMessageDialog("", $"陣形[{battleFormation.BattleFormationName}]を購入しました", ok: () => {
									// Read again after the purchase so the item shows the updated
									// ownership state.
									var purchasedFormation = ServerProvider.Model.BattleFormation.GetBattleFormation(battleFormation.BattleFormationId);
									item.Refresh(purchasedFormation);
								}, blockClose: false);
							}
						} catch (Exception e) {
							// Purchase exceptions go to the shared handler instead of escaping the
							// dialog callback.
							SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
						}
					}, () => { });
				});
				items.Add(item);
			}
			
			SelectFormation();
		}


		private GameObject CreateDraggingAvatar(Sprite sprite, Vector2 size)
		{
			if (sprite == null)
			{
				return null;
			}

			var avatar = new GameObject("DraggingAvatar")
			{
				layer = gameObject.layer,
			};

			var rectTransform = avatar.AddComponent<RectTransform>();
			rectTransform.SetParent(transform, false);
			// The avatar is half the size of the source icon.
			rectTransform.sizeDelta = size * 0.5f;
			
			var image = avatar.AddComponent<Image>();
			image.sprite = sprite;
			// With raycastTarget off, the avatar does not catch pointer raycasts, so the slot
			// under the pointer can still be found as the drop target.
			image.raycastTarget = false;

			return avatar;
		}

		public bool[] GetCells(BattleFormationEntity battleFormation)
		{
			// One flag per cell of a nine-cell grid, set true where the formation places a unit; a
			// position whose int value falls outside 0 to 8 would throw.
			var cells = Enumerable.Repeat(false, 9).ToArray();
			foreach (var position in battleFormation.Positions)
			{
				cells[(int)position] = true;
			}
			
			return cells;
		}

		public void LoadFormation()
		{
			var battleFormation = ServerProvider.Model.BattleFormation.GetBattleFormation(_battleFormationId);
			// Redraws everything from _battleFormationId and _formationSlotNumberToUnit, so
			// callers change those fields first.
			_squadBattleFormationPanel.Refresh(_formationSlotNumberToUnit, battleFormation, _squad.LeaderPlayerUnitId);
			_levelText.text = string.Format("Lv.{0}",battleFormation.Level);

			unitGroupName.text = _squad.GetName();
			formationName.text = battleFormation.BattleFormationName;
			formationDescription.text = battleFormation.BattleFormationDescription;
			// OK is shown only for an owned formation, so an unowned one can be previewed but not
			// confirmed.
			okButton.gameObject.SetActive(battleFormation != null && battleFormation.IsHaving);
		}

		private void SelectFormation()
		{
			foreach (var i in items)
			{
				if (i.BattleFormation.BattleFormationId == _battleFormationId)
				{
					// Reparents the arrow under the matching item and centres it on the anchor;
					// with no match, the arrow stays where it was.
					selectionArrow.SetParent(i.transform);
					selectionArrow.anchoredPosition = Vector2.zero;
				}
			}
		}
	}
}

/*
 * Draws one accessory cell in a recycled list. `Refresh` binds a `WrapAccessoryListViewData` and
 * either shows the remove-button layout or fills in the icon. That covers the sprites by icon id
 * and rarity, the element badge, selection frame, info text and tint, the equipped state, count,
 * plus value and the equipped unit's face. It also swaps in a sort value while a blink component
 * has the text hidden. Button clicks pass the bound data back to callbacks stored on that data.
 * When the data's state changes it calls `SetDirty`, and `LateUpdate` then redraws once for that
 * frame.
 */
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Security;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Config;
using Gemini.Resource.Cache;
using UnityEngine.U2D;
using System.Linq;

namespace Gemini
{
	public class WrapAccessoryIcon : MonoBehaviour
	{
		/// <summary>
		/// Set only by `Refresh` and null until the first call; the click handlers and `LateUpdate`
		/// read it.
		/// </summary>
		private WrapAccessoryListViewData _data;

		[SerializeField]
		private GameObject _asRemoveButton;

		[SerializeField]
		private GameObject _asAccessoryIcon;

		[SerializeField]
		private Button _removeButton;

		[SerializeField]
		private Button iconButton;

		[SerializeField]
		private Image selectedFrameImage;

		[SerializeField]
		private Image frameImage;

		[SerializeField]
		private Image backImage;

		[SerializeField]
		private Image iconImage;

		[SerializeField]
		private Image elementalIconImage;

		[SerializeField]
		private Image equippedImage;

		[SerializeField]
		private Text plusValueText;

		[SerializeField]
		private Text countText;

		[SerializeField]
		private Text _sortValueText;

		[SerializeField]
		private Text _infoText;

		[SerializeField]
		private Image _equipedUnitFrame;

		[SerializeField]
		private Image _equipedUnitIcon;

		[SerializeField]
		private General.FadeSwitchGraphic _blinkSwitchTextComponent;

		/// <summary>
		/// 遠征中Info
		/// </summary>
		[SerializeField]
		private GameObject _expeditionInfo;

		/// <summary>
		/// 专用装备图标
		/// </summary>
		[SerializeField]
		private GameObject _exclusiveEquipIcon;

		public WrapAccessoryListViewData Data
		{
			get
			{
				return _data;
			}
		}

		/// <summary>
		/// The selection and disabled tints are multiplied channel by channel in
		/// `GetSelectedColor`.
		/// </summary>
		private static Color SelectedColor = new Color(0.32f, 0.32f, 0.32f, 1f);

		private static Color UnselectedColor = new Color(1f, 1f, 1f, 1f);

		private static Color DisabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

		private void Start()
		{
			// Both buttons route to the same handler, so the data's callback can tell them apart
			// only through the data itself, such as its `UsingSituation`.
			_removeButton.OnClick(OnClick);
			iconButton.OnClick(OnClick);
			iconButton.OnLongClick(OnLongClick);
		}

		private void OnClick(Button btn)
		{
			// A missing callback makes the click a no-op.
			if (_data.OnClick != null)
			{
				_data.OnClick(_data);
			}
		}

		private void OnLongClick(Button btn)
		{
			if (_data.OnLongClick != null)
			{
				_data.OnLongClick(_data);
			}
		}

		private bool _isDirty;

		public void SetDirty()
		{
			_isDirty = true;
		}

		/// <summary>
		/// Runs after all `Update` calls, so several property changes within one frame lead to a
		/// single `Refresh`; the flag is cleared afterwards.
		/// </summary>
		private void LateUpdate()
		{
			if (_isDirty && _data != null)
			{
				Refresh(_data);
				_isDirty = false;
			}
		}

		public void Refresh(WrapAccessoryListViewData data)
		{
			_data = data;
			// The remove-button layout needs no accessory, so all accessory-dependent drawing
			// below is skipped.
			if (data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.RemoveButton)
			{
				_asRemoveButton.SetActive(true);
				_asAccessoryIcon.SetActive(false);
				return;
			}
			_asRemoveButton.SetActive(false);
			_asAccessoryIcon.SetActive(true);
			string faceSpriteName = AccessoryImageConfig.GetFaceSpriteName(_data.Accessory.IconResourceId);
			// If the accessory atlas is not loaded, `?.` leaves the sprite null instead of
			// throwing.
			iconImage.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.AccessoryIconAtlas?.GetSprite(faceSpriteName);
			backImage.sprite = IconRaritySet.GetBack(_data.Accessory.Rarity);
			frameImage.sprite = IconRaritySet.GetFrame(_data.Accessory.Rarity);
			// With no battle attribute the element badge is hidden rather than left showing a
			// previous cell's sprite.
			if (_data.Accessory.BattleAttribute == null)
			{
				elementalIconImage.enabled = false;
			}
			else
			{
				UnitRarityIconSet unitRarityIconSet = SingletonMonoBehaviour<UnitIconResourceCache>.Instance.UnitRarityIconSet;
				elementalIconImage.sprite = unitRarityIconSet.GetElemental(_data.Accessory.BattleAttribute.Value);
				elementalIconImage.enabled = true;
			}
			if (_data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.PartyListAccesory || _data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.EnhanceListAccesory || _data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.EquipSelect || _data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.Vote)
			{
				selectedFrameImage.enabled = _data.IsSelected;
			}
			else
			{
				selectedFrameImage.enabled = false;
			}
			// Later checks overwrite earlier ones, so the priority is selected > base > equipped >
			// blank; an equipped base accessory shows the base text.
			if (_data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.MaterialSelect)
			{
				_infoText.fontSize = 21;
				_infoText.text = "";
				if (_data.Accessory.IsEquipped())
				{
					_infoText.text = "装備中";
				}
				if (Data.IsBase)
				{
					_infoText.text = "ベース\r\n選択中";
				}
				if (_data.IsSelected)
				{
					_infoText.text = "選択中";
				}
				SetColor(GetSelectedColor(_data.IsSelected, Data.ShowAsDisabled));
			}
			else
			{
				// Outside material selection, selection never darkens the icon; only the disabled
				// tint applies.
				SetColor(GetSelectedColor(false, Data.ShowAsDisabled));
			}
			// The exclusive-equipment marker appears when the accessory lists at least one
			// designated unit.
			_exclusiveEquipIcon.SetActive(_data.Accessory.DesignationUnitIdList.Any());
			if (_data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.Vote)
			{
				equippedImage.enabled = false;
				plusValueText.enabled = false;
				countText.enabled = false;
			}
			else
			{
				// The count is shown only for unequipped accessories, e.g. quantity 3 shows "x3".
				equippedImage.enabled = CheckEquipped(_data.Accessory);
				plusValueText.enabled = (0 < _data.Accessory.PlusValue);
				countText.enabled = !equippedImage.enabled;
			}
			if (_data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.MaterialSelect)
			{
				countText.text = "";
			}
			else if (countText.enabled)
			{
				countText.text = string.Format("x{0}", _data.Accessory.Quantity);
			}
			if (plusValueText.enabled)
			{
				plusValueText.text = string.Format("+{0}", _data.Accessory.PlusValue);
				// At or above the maximum plus value the text turns red with a white outline;
				// otherwise it is white with a brown outline.
				if (_data.Accessory.MaxPlusValue <= _data.Accessory.PlusValue)
				{
					TextOutlineConfig.SwitchColor(TextColorType.TextRed_LineWhite, plusValueText);
				}
				else
				{
					TextOutlineConfig.SwitchColor(TextColorType.TextWhite_LineBrown, plusValueText);
				}
			}
			// After the remove-button return above, the remaining five enum values are all listed
			// here, so this block always runs.
			if (_data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.PartyListAccesory || _data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.EnhanceListAccesory || _data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.EquipSelect || _data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.MaterialSelect || _data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.Vote)
			{
				if (_data.UsingSituation != WrapAccessoryListViewData.UsingSituationEnum.Vote && _data.Accessory.IsEquipped())
				{
					_equipedUnitFrame.enabled = true;
					_equipedUnitFrame.sprite = SingletonMonoBehaviour<UnitIconResourceCache>.Instance.UnitRarityIconSet.GetAccessoryUnitFrame(_data.Accessory.Rarity);
					_equipedUnitIcon.enabled = true;
					UnitEntity unit = GeServerAgent.ServerProvider.Model.Unit.GetUnit(_data.Accessory.PlayerUnitId.Value);
					// The face art suffix depends on `UncapCount`: below 4 uses "00", and 4 or
					// more uses "01" with the second atlas. For unit 123 at 4 uncaps that gives
					// "123_01_face".
					string artSuffix = (unit.UncapCount < 4) ? "00" : "01";
					SpriteAtlas spriteAtlas = (artSuffix == "00") ? SingletonMonoBehaviour<SpriteAtlasCache>.Instance.UnitIconAtlas00 : SingletonMonoBehaviour<SpriteAtlasCache>.Instance.UnitIconAtlas01;
					_equipedUnitIcon.sprite = spriteAtlas.GetSprite(string.Format("{0}_{1}_face", unit.UnitId.Value, artSuffix));
					_expeditionInfo.SetActive(unit.isExpeditionForPlayerUnit);
				}
				else
				{
					_equipedUnitFrame.enabled = false;
					_equipedUnitIcon.enabled = false;
					_expeditionInfo.SetActive(false);
				}
			}
			// A sort value is shown only in the party, enhance and equip-select lists, and only
			// for the stat matching the current sort.
			if (_data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.PartyListAccesory || _data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.EnhanceListAccesory || _data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.EquipSelect)
			{
				_sortValueText.enabled = true;
				string sortValueString = "";
				switch (_data.SortType)
				{
					case PlayerDataSortType.TotalPowerAsc:
					case PlayerDataSortType.TotalPowerDesc:
						sortValueString = _data.Accessory.TotalPower.ToString();
						break;
					case PlayerDataSortType.HpAsc:
					case PlayerDataSortType.HpDesc:
						sortValueString = _data.Accessory.HitPoint.Value.ToString();
						break;
					case PlayerDataSortType.AttackAsc:
					case PlayerDataSortType.AttackDesc:
						sortValueString = _data.Accessory.Attack.Value.ToString();
						break;
					case PlayerDataSortType.DefenceAsc:
					case PlayerDataSortType.DefenceDesc:
						sortValueString = _data.Accessory.Defense.ToString();
						break;
					case PlayerDataSortType.ActivityAsc:
					case PlayerDataSortType.ActivityDesc:
						sortValueString = _data.Accessory.Activity.ToString();
						break;
					default:
						_sortValueText.enabled = false;
						break;
				}
				if (_sortValueText.enabled)
				{
					_blinkSwitchTextComponent.PlayOrCarryOn();
					// The new number is written only once the blink has the text invisible, so the
					// value changes out of sight; `sortValueString` is captured by the delegate.
					_blinkSwitchTextComponent.ExecuteWhenInvisible(1, delegate
					{
						_sortValueText.text = sortValueString;
					});
				}
				else if (_blinkSwitchTextComponent.IsRunning)
				{
					// For sort types without a value, a running blink is stopped instead of being
					// left mid-fade.
					_blinkSwitchTextComponent.StopAtVisible(0, null);
				}
				else
				{
					_blinkSwitchTextComponent.ResetOneVisible(0);
				}
			}
			else
			{
				_sortValueText.enabled = false;
			}
		}

		/// <summary>
		/// Returns true only when a unit id is set and that unit is found; an id that resolves to
		/// no unit is logged and counts as unequipped.
		/// </summary>
		private bool CheckEquipped(AccessoryEntity accessory)
		{
			if (accessory.PlayerUnitId.HasValue)
			{
				UnitEntity unit = GeServerAgent.ServerProvider.Model.Unit.GetUnit(accessory.PlayerUnitId.Value);
				if (unit != null)
				{
					return true;
				}
				GeServerAgent.Utility.GeLogger.Error(string.Format("Player unit id {0} for accessory {1} is not exist!", accessory.PlayerUnitId.Value, accessory.PlayerAccessoryId));
			}
			return false;
		}

		protected Color GetSelectedColor(bool selected, bool showAsDisabled)
		{
			// Selected and disabled gives 0.32 × 0.5 = 0.16 per RGB channel; unselected and
			// enabled stays white, with alpha 1 throughout.
			return (selected ? SelectedColor : UnselectedColor) * (showAsDisabled ? DisabledColor : Color.white);
		}

		private void SetColor(Color col)
		{
			// Images only are tinted; the text labels keep their own colors.
			iconImage.color = col;
			backImage.color = col;
			frameImage.color = col;
			elementalIconImage.color = col;
			equippedImage.color = col;
			_equipedUnitFrame.color = col;
			_equipedUnitIcon.color = col;
		}
	}
}

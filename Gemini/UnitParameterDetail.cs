/*
 * Holds the text labels that break one unit parameter down by source, and lets callers read and
 * write each label as a plain string. The sources are the base value, facility, friendship, status
 * raising, five accessory slots and the weapon. Most of them pair a value label with a detail
 * label. Each property forwards straight to the `text` of its serialized `Text` field, so a write
 * shows at once and a read returns what is displayed now. Nothing is computed or cached here, and
 * every field must be assigned in the Inspector, since a missing reference throws on first access
 * through its property.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	public class UnitParameterDetail : MonoBehaviour
	{
		/// <summary>
		/// Value label for the base figure; `BaseParameter` is its only accessor in this class.
		/// </summary>
		[SerializeField]
		private Text _baseParameter;
		/// <summary>
		/// Facility value label, paired with `_templeDetailText` below, which holds the matching
		/// detail line.
		/// </summary>
		[SerializeField]
		private Text _parameterFromFacility;
		[SerializeField]
		private Text _templeDetailText;
		/// <summary>
		/// Friendship value label; its breakdown goes to `_friendshipDetailText`.
		/// </summary>
		[SerializeField]
		private Text _parameterFromFriendship;
		[SerializeField]
		private Text _friendshipDetailText;
		/// <summary>
		/// Status-raising value label; unlike the other sources it has no detail label of its own.
		/// </summary>
		[SerializeField]
		private Text _parameterFromStatusRaising;
		/// <summary>
		/// 从饰品项链中获取参数
		/// </summary>
		[SerializeField]
		private Text _parameterFromAccessoryNecklace;
		/// <summary>
		/// 项链数值详细文本
		/// </summary>
		[SerializeField]
		private Text _accessoryNecklaceDetailText;
		/// <summary>
		/// 从饰品手镯中获取参数
		/// </summary>
		[SerializeField]
		private Text _parameterFromAccessoryBracelet;
		/// <summary>
		/// Detail label for the bracelet value, written through `AccessoryBraceletDetailText`.
		/// </summary>
		[SerializeField]
		private Text _accessoryBraceletDetailText;
		/// <summary>
		/// 从饰品耳环中获取参数
		/// </summary>
		[SerializeField]
		private Text _parameterFromAccessoryEarring;
		/// <summary>
		/// Detail label for the earring value, written through `AccessoryEarringDetailText`.
		/// </summary>
		[SerializeField]
		private Text _accessoryEarringDetailText;
		/// <summary>
		/// 从饰品戒指中获取参数
		/// </summary>
		[SerializeField]
		private Text _parameterFromAccessoryRing;
		/// <summary>
		/// Detail label for the ring value, written through `AccessoryRingDetailText`.
		/// </summary>
		[SerializeField]
		private Text _accessoryRingDetailText;
		/// <summary>
		/// 从饰品头饰中获取参数
		/// </summary>
		[SerializeField]
		private Text _parameterFromAccessoryHeadOrnament;
		/// <summary>
		/// Detail label for the head-ornament value, written through
		/// `AccessoryHeadOrnamentDetailText`.
		/// </summary>
		[SerializeField]
		private Text _accessoryHeadOrnamentDetailText;
		/// <summary>
		/// 从武器中获取参数
		/// </summary>
		[SerializeField]
		private Text _parameterFromWeapon;
		/// <summary>
		/// Detail label for the weapon value; its property is named `weaponDetailText` with a
		/// lower-case first letter.
		/// </summary>
		[SerializeField]
		private Text _weaponDetailText;

		/// <summary>
		/// 基础属性
		/// </summary>
		public string BaseParameter
		{
			// The getter returns the label's live text, so it also reflects any value written to
			// the `Text` component directly.
			get { return _baseParameter.text; }
			set { _baseParameter.text = value; }
		}

		/// <summary>
		/// 设施中获取的参数
		/// </summary>
		public string ParameterFromFacility
		{
			get { return _parameterFromFacility.text; }
			set { _parameterFromFacility.text = value; }
		}

		/// <summary>
		/// 设施神殿详细文本
		/// </summary>
		public string TempleDetailText
		{
			get { return _templeDetailText.text; }
			set { _templeDetailText.text = value; }
		}

		/// <summary>
		/// 从羁绊中获取的数值
		/// </summary>
		public string ParameterFromFriendship
		{
			get { return _parameterFromFriendship.text; }
			set { _parameterFromFriendship.text = value; }
		}

		/// <summary>
		/// 羁绊详细文本
		/// </summary>
		public string FriendshipDetailText
		{
			get { return _friendshipDetailText.text; }
			set { _friendshipDetailText.text = value; }
		}

		/// <summary>
		/// 从觉醒强化获取的数值
		/// </summary>
		public string ParameterFromStatusRaising
		{
			get { return _parameterFromStatusRaising.text; }
			set { _parameterFromStatusRaising.text = value; }
		}

		/// <summary>
		/// 项链获得数值
		/// </summary>
		public string ParameterFromAccessoryNecklace
		{
			get { return _parameterFromAccessoryNecklace.text; }
			set { _parameterFromAccessoryNecklace.text = value; }
		}

		/// <summary>
		/// 项链数值详细文本
		/// </summary>
		public string AccessoryNecklaceDetailText
		{
			get { return _accessoryNecklaceDetailText.text; }
			set { _accessoryNecklaceDetailText.text = value; }
		}

		/// <summary>
		/// 手镯获得数值
		/// </summary>
		public string ParameterFromAccessoryBracelet
		{
			get { return _parameterFromAccessoryBracelet.text; }
			set { _parameterFromAccessoryBracelet.text = value; }
		}

		/// <summary>
		/// 手镯数值详细文本
		/// </summary>
		public string AccessoryBraceletDetailText
		{
			get { return _accessoryBraceletDetailText.text; }
			set { _accessoryBraceletDetailText.text = value; }
		}

		/// <summary>
		/// 耳饰获得数值
		/// </summary>
		public string ParameterFromAccessoryEarring
		{
			get { return _parameterFromAccessoryEarring.text; }
			set { _parameterFromAccessoryEarring.text = value; }
		}

		/// <summary>
		/// 耳饰数值详细文本
		/// </summary>
		public string AccessoryEarringDetailText
		{
			get { return _accessoryEarringDetailText.text; }
			set { _accessoryEarringDetailText.text = value; }
		}

		/// <summary>
		/// 戒指获得数值
		/// </summary>
		public string ParameterFromAccessoryRing
		{
			get { return _parameterFromAccessoryRing.text; }
			set { _parameterFromAccessoryRing.text = value; }
		}

		/// <summary>
		/// 戒指数值详细文本
		/// </summary>
		public string AccessoryRingDetailText
		{
			get { return _accessoryRingDetailText.text; }
			set { _accessoryRingDetailText.text = value; }
		}

		/// <summary>
		/// 头饰获得数值
		/// </summary>
		public string ParameterFromAccessoryHeadOrnament
		{
			get { return _parameterFromAccessoryHeadOrnament.text; }
			set { _parameterFromAccessoryHeadOrnament.text = value; }
		}

		/// <summary>
		/// 头饰数值详细文本
		/// </summary>
		public string AccessoryHeadOrnamentDetailText
		{
			get { return _accessoryHeadOrnamentDetailText.text; }
			set { _accessoryHeadOrnamentDetailText.text = value; }
		}

		/// <summary>
		/// 武器获得数值
		/// </summary>
		public string ParameterFromWeapon
		{
			get { return _parameterFromWeapon.text; }
			set { _parameterFromWeapon.text = value; }
		}

		/// <summary>
		/// 武器数值详细文本
		/// </summary>
		public string weaponDetailText
		{
			// Like the other properties, this reads and writes the label itself, with no copy kept
			// on this component.
			get { return _weaponDetailText.text; }
			set { _weaponDetailText.text = value; }
		}
	}
}

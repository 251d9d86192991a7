namespace Gemini
{
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// アクセサリー詳細Panel
	/// </summary>
	public class PartyListAccessoryDetailPanel : MonoBehaviour
	{
		/// <summary>
		/// アイテム名Text
		/// </summary>
		[SerializeField]
		private Text itemNameText;

		/// <summary>
		/// ユニットIcon押下Button
		/// </summary>
		[SerializeField]
		private Button unitIconButton;

		/// <summary>
		/// 装備ユニットIconアタッチ位置
		/// </summary>
		[SerializeField]
		private Transform unitIconRoot;

		/// <summary>
		/// アクセサリーIconアタッチ位置
		/// </summary>
		[SerializeField]
		private Transform itemIconRoot;

		/// <summary>
		/// HP数値Text
		/// </summary>
		[SerializeField]
		private Text hpValueText;

		/// <summary>
		/// HP増加量数値Text
		/// </summary>
		[SerializeField]
		private Text hpPlusText;

		/// <summary>
		/// 攻撃力数値Text
		/// </summary>
		[SerializeField]
		private Text atkValueText;

		/// <summary>
		/// 攻撃力増加量数値Text
		/// </summary>
		[SerializeField]
		private Text atkPlusText;

		/// <summary>
		/// 防御力数値Text
		/// </summary>
		[SerializeField]
		private Text defValueText;

		/// <summary>
		/// 防御力増加量数値Text
		/// </summary>
		[SerializeField]
		private Text defPlusText;

		/// <summary>
		/// 移動数値Text
		/// </summary>
		[SerializeField]
		private Text moveValueText;

		/// <summary>
		/// 移動増加量数値Text
		/// </summary>
		[SerializeField]
		private Text movePlusText;

		/// <summary>
		/// 性格名Text
		/// </summary>
		[SerializeField]
		private Text abilityNameText;

		/// <summary>
		/// 性格説明Text
		/// </summary>
		[SerializeField]
		private Text abilityDescriptionText;

		/// <summary>
		/// 装備中止[ON]Button
		/// </summary>
		[SerializeField]
		private Button equipReleaseButtonOn;

		/// <summary>
		/// 装備解除[OFF]Image
		/// </summary>
		[SerializeField]
		private GameObject equipReleaseButtonOff;

		/// <summary>
		/// プロテクト[ON]Button
		/// </summary>
		[SerializeField]
		private Button protectionButtonOn;

		/// <summary>
		/// プロテクト[OFF]Button
		/// </summary>
		[SerializeField]
		private Button protectionButtonOff;

		/// <summary>
		/// レベル数Text
		/// </summary>
		[SerializeField]
		private Text levelValueText;

		/// <summary>
		/// レベルMaxText
		/// </summary>
		[SerializeField]
		private Text levelMaxText;

		/// <summary>
		/// レベルSlider
		/// </summary>
		[SerializeField]
		private Slider levelSlider;

		/// <summary>
		/// リミットブレイクButton
		/// </summary>
		[SerializeField]
		private Button limitBreakeButton;

		/// <summary>
		/// 強化Button
		/// </summary>
		[SerializeField]
		private Button enchantButton;

		/// <summary>
		/// (+0)フォーマット
		/// </summary>
		private static readonly string PLUS_VALUE_FORMAT = "(+{0})";

		/// <summary>
		/// アイテム名Text
		/// </summary>
		public Text ItemNameText { get { return this.itemNameText; } }
		/// <summary>
		/// ユニットIcon押下Button
		/// </summary>
		public Button UnitIconButton { get { return this.unitIconButton; } }
		/// <summary>
		/// 装備ユニットIconアタッチ位置
		/// </summary>
		public Transform UnitIconRoot { get { return this.unitIconRoot; } }
		/// <summary>
		/// アクセサリーIconアタッチ位置
		/// </summary>
		public Transform ItemIconRoot { get { return this.itemIconRoot; } }
		/// <summary>
		/// HP数値Text
		/// </summary>
		public Text HPValueText { get { return this.hpValueText; } }
		/// <summary>
		/// HP増加量数値Text
		/// </summary>
		public Text HPPlusText { get { return this.hpPlusText; } }
		/// <summary>
		/// 攻撃力数値Text
		/// </summary>
		public Text ATKValueText { get { return this.atkValueText; } }
		/// <summary>
		/// 攻撃力増加量数値Text
		/// </summary>
		public Text ATKPlusText { get { return this.atkPlusText; } }
		/// <summary>
		/// 防御力数値Text
		/// </summary>
		public Text DEFValueText { get { return this.defValueText; } }
		/// <summary>
		/// 防御力増加量数値Text
		/// </summary>
		public Text DEFPlusText { get { return this.defPlusText; } }
		/// <summary>
		/// 移動数値Text
		/// </summary>
		public Text MoveValueText { get { return this.moveValueText; } }
		/// <summary>
		/// 移動増加量数値Text
		/// </summary>
		public Text MovePlusText { get { return this.movePlusText; } }
		/// <summary>
		/// 性格名Text
		/// </summary>
		public Text AbilityNameText { get { return this.abilityNameText; } }
		/// <summary>
		/// 性格説明Text
		/// </summary>
		public Text AbilityDescriptionText { get { return this.abilityDescriptionText; } }
		/// <summary>
		/// 装備中止[ON]Button
		/// </summary>
		public Button EquipReleaseButtonOn { get { return this.equipReleaseButtonOn; } }
		/// <summary>
		/// 装備解除[OFF]Image
		/// </summary>
		public GameObject EquipReleaseButtonOff { get { return this.equipReleaseButtonOff; } }
		/// <summary>
		/// プロテクト[ON]Button
		/// </summary>
		public Button ProtectionButtonOn { get { return this.protectionButtonOn; } }
		/// <summary>
		/// プロテクト[OFF]Button
		/// </summary>
		public Button ProtectionButtonOff { get { return this.protectionButtonOff; } }
		/// <summary>
		/// レベル数Text
		/// </summary>
		public Text LevelValueText { get { return this.levelValueText; } }
		/// <summary>
		/// レベルMaxText
		/// </summary>
		public Text LevelMaxText { get { return this.levelMaxText; } }
		/// <summary>
		/// レベルSlider
		/// </summary>
		public Slider LevelSlider { get { return this.levelSlider; } }
		/// <summary>
		/// リミットブレイクButton
		/// </summary>
		public Button LimitBreakButton { get { return this.limitBreakeButton; } }
		/// <summary>
		/// 強化Button
		/// </summary>
		public Button EnchantButton { get { return this.enchantButton; } }
	}
}

namespace Gemini
{
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	///  3体のガーディアンパネル
	/// </summary>
	public class GuardianPanel : MonoBehaviour
	{
		/// <summary>
		/// パーティ番号(部隊1等)
		/// </summary>
		[SerializeField]
		private Text partyTitleText;

		/// <summary>
		/// SelectButton Root
		/// </summary>
		[SerializeField]
		private Button selectButton;

		/// <summary>
		/// ガーディアンアイコン
		/// </summary>
		[SerializeField]
		private Image guardianIcon;

		/// <summary>
		/// 名前Text
		/// </summary>
		[SerializeField]
		private Text guardianNameText;

		/// <summary>
		/// スキル名Text
		/// </summary>
		[SerializeField]
		private Text guardianSkillNameText;

		/// <summary>
		/// スキル説明Text
		/// </summary>
		[SerializeField]
		private Text skillDescriptionText;

		/// <summary>
		/// ガーディアン未解放時の説明文
		/// </summary>
		[SerializeField]
		private Text lockDescriptionText;

		/// <summary>
		/// 詳細Button
		/// </summary>
		[SerializeField]
		private Button detailButton;

		/// <summary>
		/// rootGameObjects 
		/// </summary>
		/// <remarks>IconType順を保証</remarks>
		[SerializeField]
		private GameObject[] rootObjects = new GameObject[3];

		/// <summary>
		/// partyTitleText フォーマット
		/// </summary>
		[SerializeField]
		private string partyTitleFormat = "第{0}部隊";

		/// <summary>
		/// 部隊解放
		/// </summary>
		[SerializeField]
		private string lockDescriptionFormat = "レベル {0} で\n解放！    ";

		/// <summary>
		/// SelectButton Root
		/// </summary>
		public Button SelectButton { get { return this.selectButton; } }
		/// <summary>
		/// 詳細Button
		/// </summary>
		public Button DetailButton { get { return this.detailButton; } }

		/// <summary>
		/// ガーディアン所属の際の表示情報設定
		/// </summary>
		/// <param name="partyNo"></param>
		/// <param name="guardianSprite"></param>
		/// <param name="guardianName"></param>
		/// <param name="skillName"></param>
		/// <param name="skillDescription"></param>
		public void Initialize(int partyNo, Sprite guardianSprite, string guardianName, string skillName, string skillDescription)
		{
			// Switching the root objects comes first, so the texts below are written into the
			// Guardian root once it is active.
			this.SwitchIcon(GuardianIconType.Guardian);

			// With the default format, partyNo 2 shows as "第2部隊".
			partyTitleText.text = string.Format(this.partyTitleFormat, partyNo.ToString());
			guardianIcon.sprite = guardianSprite;
			guardianNameText.text = guardianName;
			guardianSkillNameText.text = skillName;
			skillDescriptionText.text = skillDescription;

			this.DetailButton.gameObject.SetActive(true);
		}

		/// <summary>
		/// ガーディアン未所属の表示情報設定
		/// </summary>
		/// <param name="partyNo"></param>
		public void Initialize(int partyNo)
		{
			// The guardian texts and sprite are left as they were and only hidden by the root
			// switch.
			SwitchIcon(GuardianIconType.Empty);

			partyTitleText.text = string.Format(this.partyTitleFormat, partyNo.ToString());

			this.DetailButton.gameObject.SetActive(false);
		}

		/// <summary>
		/// ガーディアン解放時ロック時の表示設定
		/// </summary>
		/// <param name="partyNo"></param>
		/// <param name="unlockLevel"></param>
		public void Initialize(int partyNo, int unlockLevel)
		{
			SwitchIcon(GuardianIconType.Lock);

			partyTitleText.text = string.Format(this.partyTitleFormat, partyNo.ToString());
			// With the default format, unlockLevel 10 shows "レベル 10 で" on the first line and "解放！"
			// on the second.
			lockDescriptionText.text = string.Format(this.lockDescriptionFormat, unlockLevel.ToString());

			this.DetailButton.gameObject.SetActive(false);
		}

		/// <summary>
		/// Iconの切り替えを行います
		/// </summary>
		/// <param name="inType"></param>
		private void SwitchIcon(GuardianIconType inType)
		{
			// The enum value is used as an index into rootObjects, so the array must follow the
			// GuardianIconType order. Exactly the matching root is active.
			var typeNum = (int)inType;
			for (var i = 0; i < rootObjects.Length; ++i)
			{
				rootObjects[i].SetActive(i == typeNum);
			}
		}
	}
}

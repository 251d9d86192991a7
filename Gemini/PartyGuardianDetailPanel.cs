namespace Gemini
{
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// ガーディアン詳細Panel
	/// </summary>
	public class PartyGuardianDetailPanel : MonoBehaviour
	{

		/// <summary>
		/// ガーディアン画像
		/// </summary>
		[SerializeField]
		private Image guardianImage;

		/// <summary>
		/// ガーディアン名（トップ）
		/// </summary>
		[SerializeField, Header("Top")]
		private Text guardianName;

		/// <summary>
		/// レアリティ
		/// </summary>
		[SerializeField]
		private Image rarity;

		/// <summary>
		/// プロテクション背景
		/// </summary>
		[SerializeField]
		private Image type;

		/// <summary>
		/// プロテクトボタン（オン）
		/// </summary>
		[SerializeField]
		private Button proteButtonOn;

		/// <summary>
		///　プロテクトボタン（オフ）
		/// </summary>
		[SerializeField]
		private Button proteButtonOff;

		/// <summary>
		/// レベル
		/// </summary>
		[SerializeField, Header("Exp")]
		private Text level;

		/// <summary>
		/// リミットブレイク数
		/// </summary>
		[SerializeField]
		private Text limitBreak;

		/// <summary>
		/// ネクストレベル経験値
		/// </summary>
		[SerializeField]
		private Text nextLevelExp;

		/// <summary>
		/// 経験値スライダー
		/// </summary>
		[SerializeField]
		private Slider expSlider;

		/// <summary>
		/// ガーディアンスキルタイトル1
		/// </summary>
		[SerializeField, Header("Skill1")]
		private Text skillTitle;

		/// <summary>
		/// スキルレベル1
		/// </summary>
		[SerializeField]
		private Text skillLevel;

		/// <summary>
		/// ガーディアンスキル説明1
		/// </summary>
		[SerializeField]
		private Text skillExplanation;

		/// <summary>
		/// ガーディアンスキルタイトル2
		/// </summary>
		[SerializeField, Header("Skill2")]
		private Text skillTitle2;

		/// <summary>
		/// スキルレベル2
		/// </summary>
		[SerializeField]
		private Text skillLevel2;

		/// <summary>
		/// ガーディアンスキル2説明
		/// </summary>
		[SerializeField]
		private Text skillExplanation2;

		/// <summary>
		/// 体力実測値
		/// </summary>
		[SerializeField, Header("Potential")]
		private Text hp;

		/// <summary>
		/// 体力加算値
		/// </summary>
		[SerializeField]
		private Text hpPlus;

		/// <summary>
		/// 攻撃力実測値
		/// </summary>
		[SerializeField]
		private Text atk;

		/// <summary>
		/// 攻撃力加算値
		/// </summary>
		[SerializeField]
		private Text atkPlus;

		/// <summary>
		/// 防御力実測値
		/// </summary>
		[SerializeField]
		private Text def;

		/// <summary>
		/// 防御力加算値
		/// </summary>
		[SerializeField]
		private Text defPlus;

		/// <summary>
		/// 能力ボタン
		/// </summary>
		[SerializeField, Header("Other")]
		private Button strengthButton;

		/// <summary>
		/// レアリティIconSet
		/// </summary>
		[SerializeField]
		private UnitRarityIconSet unitRaritySet;

		/// <summary>
		/// プロテ[ON]Button
		/// </summary>
		public Button ProteButtonOn { get { return this.proteButtonOn; } }
		/// <summary>
		/// プロテ[OFF]Button
		/// </summary>
		public Button ProteButtonOff { get { return this.proteButtonOff; } }

		/// <summary>
		/// ボタン無効有効制御
		/// </summary>
		/// <param name="isLock"></param>
		public void lockButton(bool isLock)
		{
			// isLock true shows the On button and hides the Off button; false does the reverse.
			// Exactly one of the two is active at a time.
			this.proteButtonOn.gameObject.SetActive(isLock);
			this.proteButtonOff.gameObject.SetActive(!isLock);
		}
	}
}

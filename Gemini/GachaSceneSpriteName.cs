/*
 * Holds the sprite and file names that draw the gacha screen: the left panel title, the list
 * frame, three states of the ticket button, and the friend point, gem and torvatra point summon
 * buttons.
 */
namespace Gemini {
	public class GachaSceneSpriteName {
		public const string LeftPanelTitle = "Gacha_TicketALL_GachaTitle"; // ガチャ画面左側パネルタイトル
		public const string MainPanelFrame = "Gacha_TicketALL_frame"; // ガチャ画面ガチャ一覧の囲み組
		/// <summary>
		/// On, off and lock are three separate sprite names for the same ticket button.
		/// </summary>
		public const string TicketButtonOn = "Gacha_TicketALL_TicketButton_on"; // 新規10枡　ガチャ開催
		public const string TicketButtonOff = "Gacha_TicketALL_TicketButton_off"; // 新規10枡　ガチャ開催中止
		public const string TicketButtonLock = "Gacha_TicketALL_TicketButton_lock"; // 新規10枡　ガチャ開催中止
		/// <summary>
		/// From here down, the names include the .png extension, unlike the ticket and frame names
		/// above. Keep the extension when adding entries to this group.
		/// </summary>
		public const string friendPointGachaButtonOn = "friend_point_01.png"; // 友情pガチャの強化素材召喚ボタン
		public const string friendPointContinuityGachaButtonOn = "friend_point_10.png"; // 友情p10連の強化素材召喚ボタン
		public const string gemGachaButton = "gem_01.png"; // ラピスガチャ召喚ボタン
		public const string gemGachaDiscountButton = "gem_01_discount.png"; // ラピス割引ガチャ召喚ボタン
		public const string gemContinuityGachaButtonTen = "gem_10.png"; //ラピス通常ガチャ10連ボタン
		public const string gemContinuityGachaButtonEleven = "gem_11.png"; //ラピス10連ガチャ+1ボタン
		public const string gemContinuityGachaDiscountButton = "gem_11_discount.png"; // ラピス10連ガチャ+1割引ボタン
		public const string torvatraPointOn5000 = "torvatra_point_11.png";
		public const string torvatraPointOn2500 = "torvatra_point_2500_01.png";
	}
}

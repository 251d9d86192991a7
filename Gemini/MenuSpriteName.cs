/*
 * Holds the sprite names for menu buttons and icons, grouped by where they appear: the global
 * menu, the home screen, the home custom config and the system menu. Several buttons appear in
 * more than one group under different sprite names. For example, the unit button is unitButton in
 * GlobalMenu and menu_unit in SystemMenu, so a change in one group does not carry over to the
 * others.
 */
namespace Gemini {

	public class MenuSpriteName {

		/// <summary>
		/// 共通メニュー
		/// </summary>
		public class GlobalMenu {
			public const string UnitButton = "unitButton";
			public const string TownButton = "townButton";
			public const string ShopButton = "shopButton";
			public const string QuestButton = "questButton";
			public const string OfficeButton = "officeButton";
			public const string GachaButton = "gachaButton";
			public const string BackButton = "backButton";
		}

		/// <summary>
		/// ホーム（メインメニュー）
		/// </summary>
		public class HomeMenu {
			/// <summary>
			/// The home present button uses "present", a different sprite from
			/// SystemMenu.PresentButton.
			/// </summary>
			public const string PresentButton = "present";

			/// <summary>
			/// Panel mission has a button sprite and a separate logo sprite, and the event version
			/// of the logo has its own name.
			/// </summary>
			public const string PanelMissionButton = "panel_mission";
			public const string PanelMissionLogo = "panel_mission_Logo";
			public const string EventPanelMissionLogo = "event_panel_mission_Logo";

			public const string NoticeButton = "osirase";

			public const string MissionButton = "mission";

			public const string EventButton = "event_Button"; // キャロットイベント
			public const string EventPortalButton = "HomeSubMenu_LimitedEventButton_EventLogoImage"; // キャロットイベント(ポータル機能)
			public const string ExchangeButton = "HomeSubMenu_ExchangeButton_ExchangeImage";   // スキルメダル交換
			public const string FishingButton = "HomeSubMenu_FishingButton_FishingImage";    // 釣り
			public const string FishingEventDecoration = "HomeSubMenu_FishingCPIcon";   // 釣りイベント装飾
			public const string DangeonButton = "HomeSubMenu_DungeonButton_DungeonImage";   // ダンジョン
			public const string ExpeditionButton = "expedition_button";       // にゃん丸の冒険
			/// <summary>
			/// Same string as SystemMenu.EventListButton, so both menus draw the same sprite.
			/// </summary>
			public const string EventListButton = "eventlist_button";         // イベント一覧
		}

		/// <summary>
		/// 基本宿舎カスタムコンフィグスプライト名
		/// </summary>
		public class HomeCustom {
			/// <summary>
			/// Each of the twelve config icons has a matching home_ prefixed name below. Keep the
			/// two lists in step when adding or renaming an icon.
			/// </summary>
			public const string StoryIcon = "story_icon";
			public const string CookIcon = "cook_icon";
			public const string CraftIcon = "craft_icon";
			public const string DayofweekIcon = "dayofweek_icon";
			public const string DungeonIcon = "dungeon_icon";
			public const string EventIcon = "event_icon";
			public const string ExchangeIcon = "exchange_icon";
			public const string FishingIcon = "fishing_icon";
			public const string FriendIcon = "friend_icon";
			public const string FriendshipIcon = "friendship_icon";
			public const string ItemIcon = "item_icon";
			public const string RaidIcon = "raid_icon";

			/// <summary>
			/// The home_ prefixed counterparts of the icons above, in the same order.
			/// </summary>
			public const string HomeStoryIcon = "home_story_icon";
			public const string HomeCookIcon = "home_cook_icon";
			public const string HomeCraftIcon = "home_craft_icon";
			public const string HomeDayofweekIcon = "home_dayofweek_icon";
			public const string HomeDungeonIcon = "home_dungeon_icon";
			public const string HomeEventIcon = "home_event_icon";
			public const string HomeExchangeIcon = "home_exchange_icon";
			public const string HomeFishingIcon = "home_fishing_icon";
			public const string HomeFriendIcon = "home_friend_icon";
			public const string HomeFriendshipIcon = "home_friendship_icon";
			public const string HomeItemIcon = "home_item_icon";
			public const string HomeRaidIcon = "home_raid_icon";
		}

		/// <summary>
		/// システムメニュー
		/// </summary>
		public class SystemMenu {
			public const string EventListButton = "eventlist_button";         // イベント一覧

			public const string UnitButton = "menu_unit";
			public const string TownButton = "menu_town";
			public const string ShopButton = "menu_shop";
			public const string RaidButton = "menu_raid";
			public const string QuestButton = "menu_quest";
			public const string PresentButton = "menu_present";
			public const string OfficeButton = "menu_office";
			/// <summary>
			/// The news, serial code and dungeon buttons use System_menu style names instead of the
			/// menu_ prefix used by the other entries.
			/// </summary>
			public const string NewsButton = "System_menu_NewsButton_news";
			public const string SerialCodeButton = "System_menu_SerialCodeButton_mission";
			public const string GachaButton = "menu_gacha";
			public const string EventButton = "menu_event";
			public const string DungeonButton = "System_menu_Dungeon";
		}
	}
}

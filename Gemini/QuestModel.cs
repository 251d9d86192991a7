/*
 * Holds the quest screens' shared state as reactive properties and subjects that views subscribe
 * to, plus small methods that push values or signals into them. Initialize stores the scene model
 * and wires four things: a reset handler for ClearModel, handlers for the unit-limit and
 * expedition dialogs, and a one-second timer that counts down raid time limits. SetLatestStage
 * selects the newest challengeable area and zone at the current difficulty, and GetBgSetting
 * derives the background from that area and difficulty. UseKeyItemAsync shows a confirm or failure
 * dialog for spending key items, waits for the answer, and may open the shop.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Area;
using GeServerAgent.Model.Entity.ViewModel.Event;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Entity.ViewModel.Raid;
using GeServerAgent.Model.Service;
using GeServerAgent.Model;
using Gemini.Quest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Gemini
{
	public class QuestModel : PageModelBase
	{
		/// <summary>
		/// 選択中エリアに新エリアがあるか？
		/// </summary>
		public bool IsAppearNewZone;
		/// <summary>
		/// 最新ステージであるか？
		/// </summary>
		public bool IsLatestStage;
		/// <summary>
		/// RaidRewardResult
		/// </summary>
		public RaidRewardResult RaidRewardResult;
		/// <summary>
		/// エリアマップのゾーン一覧を取得する
		/// </summary>
		public Func<QuestMapAreaZones> GetQuestMapAreaZones;
		/// <summary>
		/// シーンモデル
		/// </summary>
		public SceneModel SceneModel;
		/// <summary>
		/// 解放クエストか？
		/// 　解放クエストの場合　⇒　クエスト開始時に選択画面に遷移する。
		/// </summary>
		public bool IsReleseQuest;
		/// <summary>
		/// エリアマップ画像のパス
		/// </summary>
		public string AreaMapImagePath = "AreaMap/";
		/// <summary>
		/// デフォルトの画像ID
		/// </summary>
		public string DafaultImageId = "bg_01.png";
		/// <summary>
		/// 初期に開くクエストタブの値
		/// </summary>
		public QuestType InitialQuestType { get; set; } = QuestType.Stage;

		/// <summary>
		/// Backs OnChangeQuestType; SetLatestStage writes Stage here after it has set the area and
		/// zone.
		/// </summary>
		public UniRx.ReactiveProperty<QuestType> questType = new ReactiveProperty<QuestType>();

		/// <summary>
		/// 選択されているクエストカテゴリ
		/// </summary>
		public QuestType? SelectedQuestType { get; set; }

		/// <summary>
		/// クエストカテゴリ選択変更監視
		/// </summary>
		public ReactiveProperty<QuestType> OnChangeQuestType
		{
			get { return questType; }
		}

		/// <summary>
		/// Pairs the selected area with a flag saying whether the background should change. Value
		/// starts null, so CurrentArea can only be read after SetArea has run; GetBgSetting checks
		/// for null before reading it.
		/// </summary>
		private ReactiveProperty<Tuple<AreaEntity, bool>> currentArea = new ReactiveProperty<Tuple<AreaEntity, bool>>();

		/// <summary>
		/// 選択中エリア
		/// </summary>
		public IObservable<Tuple<AreaEntity, bool>> OnChangeArea
		{
			get { return currentArea; }
		}

		/// <summary>
		/// 現在のエリア
		/// </summary>
		public AreaEntity CurrentArea
		{
			get { return currentArea.Value.Item1; }
		}

		/// <summary>
		/// エリア設定
		/// </summary>
		public void SetArea(AreaEntity entity, bool changeBackground = true)
		{
			// Every call builds a fresh tuple, so subscribers to OnChangeArea receive both the
			// entity and the background flag together.
			currentArea.Value = Tuple.Create(entity, changeBackground);
		}

		/// <summary>
		/// 選択中エリアゾーン
		/// </summary>
		public ReactiveProperty<AreaZoneEntity> currentAreaZone = new ReactiveProperty<AreaZoneEntity>();

		/// <summary>
		/// 選択中クエスト
		/// </summary>
		public ReactiveProperty<long?> currentQuest = new ReactiveProperty<long?>();

		/// <summary>
		/// 選択中ステージ
		/// </summary>
		public ReactiveProperty<QuestStageEntity> currentStage = new ReactiveProperty<QuestStageEntity>();

		/// <summary>
		/// 選択中デイリークエスト
		/// </summary>
		public ReactiveProperty<DayOfWeekQuestEntity> currentDayOfWeekQuest = new ReactiveProperty<DayOfWeekQuestEntity>();

		/// <summary>
		/// 選択中イベントクエスト
		/// </summary>
		public ReactiveProperty<EventQuestEntity> currentEventQuest = new ReactiveProperty<EventQuestEntity>();

		/// <summary>
		/// 選択中ダンジョンクエスト
		/// </summary>
		public ReactiveProperty<DungeonQuestEntity> currentDungeonQuest = new ReactiveProperty<DungeonQuestEntity>();

		/// <summary>
		/// 選択中クエスト→RAID
		/// </summary>
		public ReactiveProperty<RaidEntity> currentRaid = new ReactiveProperty<RaidEntity>();

		/// <summary>
		/// 出撃中クエスト→RAID
		/// </summary>
		public ReactiveProperty<RaidQuestEntity> currentRaidQuest = new ReactiveProperty<RaidQuestEntity>();

		/// <summary>
		/// 選択中クエスト→常設イベントUP
		/// </summary>
		public ReactiveProperty<EventEntity> currentReprintRegularEvent = new ReactiveProperty<EventEntity>();

		/// <summary>
		/// 選択中支援召喚アイテム
		/// </summary>
		public ReactiveProperty<MealEntity> currentMeal = new ReactiveProperty<MealEntity>();

		/// <summary>
		/// 支援召喚アイテム選択変更監視
		/// </summary>
		public ReactiveProperty<MealEntity> OnChangeMeal
		{
			get { return currentMeal; }
		}

		/// <summary>
		///  選択中フレンド支援枠
		/// </summary>
		public ReactiveProperty<GuestSquadEntity> currentGuestSquad = new ReactiveProperty<GuestSquadEntity>();

		/// <summary>
		/// 選択中出撃PT編成番号のリスト
		/// </summary>
		public ReactiveProperty<int?> selectedPartyNumber = new ReactiveProperty<int?>();

		/// <summary>
		/// 出撃PT編成番号選択変更監視
		/// </summary>
		public ReactiveProperty<int?> OnChangePartyNumber
		{
			get { return selectedPartyNumber; }
		}

		/// <summary>
		/// Nullable so that "no next type" can be told apart from any QuestType value.
		/// </summary>
		public ReactiveProperty<QuestType?> NextType = new ReactiveProperty<QuestType?>();

		/// <summary>
		/// イベントアイテムがセットされた
		/// </summary>
		public Subject<long> SetEventItemPanel = new Subject<long>();

		/// <summary>
		/// イベントアイテムセット監視
		/// </summary>
		public IObservable<long> OnSetEventItemPanel
		{
			get { return SetEventItemPanel; }
		}

		/// <summary>
		/// Dimmer幕を閉じる
		/// </summary>
		public Subject<bool> DimmerSetActive = new Subject<bool>();

		/// <summary>
		/// Dimmer幕の表示切り替え監視
		/// </summary>
		public IObservable<bool> OnDimmerSetActive
		{
			get { return DimmerSetActive; }
		}

		/// <summary>
		/// 出撃PTエディタ内でPT編成番号が再度登録されたので、UIを最新状態に更新する。
		/// </summary>
		public Subject<Unit> RefreshPartySquadList = new Subject<Unit>();

		/// <summary>
		/// 出撃PT編成リスト更新監視
		/// </summary>
		public IObservable<Unit> OnRefreshPartySquadList
		{
			get { return RefreshPartySquadList; }
		}

		/// <summary>
		/// ZoneをClearにする
		/// </summary>
		public Subject<Unit> ZoneClear = new Subject<Unit>();

		/// <summary>
		/// ZoneのClear監視
		/// </summary>
		public IObservable<Unit> OnZoneClear
		{
			get { return ZoneClear; }
		}

		/// <summary>
		/// 未選択状態のZoneの背景をClearにする
		/// </summary>
		public Subject<Unit> NotSelectedZoneClear = new Subject<Unit>();

		/// <summary>
		/// 未選択状態のZoneのClear監視
		/// </summary>
		public IObservable<Unit> OnNotSelectedZoneClear
		{
			get { return NotSelectedZoneClear; }
		}

		/// <summary>
		/// 指定した ZoneIcon を初期位置にもっていく
		/// </summary>
		public Subject<AreaZoneEntity> SetZoneToPoint = new Subject<AreaZoneEntity>();

		/// <summary>
		/// ZoneIconの初期位置移動監視
		/// </summary>
		public IObservable<AreaZoneEntity> OnZoneToPoint
		{
			get { return SetZoneToPoint; }
		}

		private Subject<QuestMapAreaZoneIcon> initZoneIcon = new Subject<QuestMapAreaZoneIcon>();

		/// <summary>
		/// ZoneIcon初期化監視
		/// </summary>
		public IObservable<QuestMapAreaZoneIcon> OnInitZoneIcon
		{
			get { return initZoneIcon; }
		}

		/// <summary>
		/// Pushes the icon to OnInitZoneIcon subscribers; the subject itself is private, so this
		/// method is the only way to emit on it.
		/// </summary>
		public void InitZoneIcon(QuestMapAreaZoneIcon zoneIcon)
		{
			initZoneIcon.OnNext(zoneIcon);
		}

		/// <summary>
		/// Starts at Normal. Writing through the Difficulty setter notifies OnDifficulty
		/// subscribers, and SetLatestStage and GetBgSetting read the current value.
		/// </summary>
		private ReactiveProperty<StageDifficulty> difficulty = new ReactiveProperty<StageDifficulty>(StageDifficulty.Normal);

		public IObservable<StageDifficulty> OnDifficulty
		{
			get { return difficulty; }
		}

		/// <summary>
		/// クエスト難易度
		/// </summary>
		public StageDifficulty Difficulty
		{
			get { return difficulty.Value; }
			set { difficulty.Value = value; }
		}

		/// <summary>
		/// 選択中クエスト情報PopUPのモデルを初期化するよう宣言する
		/// </summary>
		public Subject<Unit> ClearModel = new Subject<Unit>();

		/// <summary>
		/// モデル初期化監視
		/// </summary>
		public IObservable<Unit> OnClearModel
		{
			get { return ClearModel; }
		}

		/// <summary>
		/// ハクスラ出撃回数
		/// </summary>
		public int UseRaidPoint { get; set; } = 1;

		/// <summary>
		/// 遷移元クエストタイプの履歴
		/// </summary>
		public Stack<QuestType> QuestTypeHistories = new Stack<QuestType>();

		/// <summary>
		/// エリアの最新ゾーンに対してNEWアイコンを表示する判定を行い、表示する場合はアニメーションを実行する
		/// </summary>
		public Subject<QuestMapAreaZoneIcon> NewZoneAnimation = new Subject<QuestMapAreaZoneIcon>();

		/// <summary>
		/// 新ゾーンアニメーション監視
		/// </summary>
		public IObservable<QuestMapAreaZoneIcon> OnNewZoneAnimation
		{
			get { return NewZoneAnimation; }
		}

		/// <summary>
		/// 所持ユニット数をオーバーしているときにダイアログ表示
		/// </summary>
		public Subject<IDeployerComponent> ShowUnitLimitDialog = new Subject<IDeployerComponent>();

		/// <summary>
		/// 所持ユニット上限ダイアログ表示監視
		/// </summary>
		public IObservable<IDeployerComponent> OnShowUnitLimitDialog
		{
			get { return ShowUnitLimitDialog; }
		}

		/// <summary>
		/// 所持ユニット上限警告ダイアログを出済みかどうか
		/// </summary>
		public bool LimitAlready { get; set; }

		/// <summary>
		/// 遠征中のユニットと出撃ユニットの被りが発生して出撃できないときにダイアログを表示
		/// </summary>
		public Subject<IDeployerComponent> ShowExpeditionUnitDialog = new Subject<IDeployerComponent>();

		/// <summary>
		/// 遠征中ユニットダイアログ表示監視
		/// </summary>
		public IObservable<IDeployerComponent> OnShowExpeditionUnitDialog
		{
			get { return ShowExpeditionUnitDialog; }
		}

		/// <summary>
		/// ステージ一覧を表示する
		/// </summary>
		public Subject<bool> ShowStageList = new Subject<bool>();

		/// <summary>
		/// ステージ一覧表示監視
		/// </summary>
		public IObservable<bool> OnShowStageList
		{
			get { return ShowStageList; }
		}

		/// <summary>
		/// ステージ一覧の表示切り替えを行う
		/// </summary>
		public Subject<Unit> SetStageList = new Subject<Unit>();

		/// <summary>
		/// ステージ一覧表示切り替え監視
		/// </summary>
		public IObservable<Unit> OnSetStageList
		{
			get { return SetStageList; }
		}

		private Subject<Unit> showStageInfo = new Subject<Unit>();

		/// <summary>
		/// ステージ情報表示監視
		/// </summary>
		public IObservable<Unit> OnShowStageInfo
		{
			get { return showStageInfo; }
		}

		/// <summary>
		/// レイドイベントを返す
		/// </summary>
		public EventEntity RaidEventEntity => EventService.Instance.GetEvent(GeServerAgent.Model.Entity.Define.EventType.Raid);

		public void ShowStageInfo()
		{
			showStageInfo.OnNext(Unit.Default);
		}

		/// <summary>
		/// 演出の内容（ダンジョンクエストの消費アイテムの表示内容）
		/// </summary>
		public List<string> NotificationMessages = new List<string>();

		private Subject<Unit> showDungeonConfirmDialog = new Subject<Unit>();

		public IObservable<Unit> OnShowDungeonConfirmDialog
		{
			get { return showDungeonConfirmDialog; }
		}

		public void ShowDungeonConfirmDialog()
		{
			showDungeonConfirmDialog.OnNext(Unit.Default);
		}

		/// <summary>
		/// 戻るボタンのアクティブ切り替えを行う
		/// </summary>
		public Subject<bool> ReturnAreaActive = new Subject<bool>();

		/// <summary>
		/// 戻るボタンのアクティブ切り替え監視
		/// </summary>
		public IObservable<bool> OnReturnAreaActive
		{
			get { return ReturnAreaActive; }
		}

		public void SetReturnAreaActive(bool active)
		{
			ReturnAreaActive.OnNext(active);
		}

		/// <summary>
		/// Public as a field and also reachable through RefreshRaidIcon, so it can be emitted on
		/// either way.
		/// </summary>
		public Subject<Unit> refreshRaidIcon = new Subject<Unit>();

		public IObservable<Unit> OnRefreshRaidIcon
		{
			get { return refreshRaidIcon; }
		}

		public void RefreshRaidIcon()
		{
			refreshRaidIcon.OnNext(Unit.Default);
		}

		private Subject<bool> activeRaidInfoIcon = new Subject<bool>();

		public IObservable<bool> OnActiveRaidInfoIcon
		{
			get { return activeRaidInfoIcon; }
		}

		/// <summary>
		/// Forwards the visibility flag to OnActiveRaidInfoIcon subscribers.
		/// </summary>
		public void ActiveRaidInfoIco(bool active)
		{
			activeRaidInfoIcon.OnNext(active);
		}

		private Subject<Unit> updateRaid = new Subject<Unit>();

		public IObservable<Unit> OnUpdateRaid
		{
			get { return updateRaid; }
		}

		public void UpdateRaid()
		{
			updateRaid.OnNext(Unit.Default);
		}

		/// <summary>
		/// Must run before the dialogs and UseKeyItemAsync can be used, because they reach the view
		/// through SceneModel. Each subscription is registered with AddTo(this).
		/// </summary>
		public override void Initialize(SceneModel model)
		{
			SceneModel = model;

			// Resetting the party number to 1 (not null) and UseRaidPoint to 1 restores the
			// defaults. Clearing LimitAlready lets the unit-limit dialog be flagged again in the
			// next session.
			OnClearModel
				.Subscribe(_ =>
				{
					currentGuestSquad.Value = null;
					selectedPartyNumber.Value = 1;
					UseRaidPoint = 1;
					LimitAlready = false;
					QuestTypeHistories.Clear();
				})
				.AddTo(this);

			// The handler is async, so OnNext returns before the dialog closes. LimitAlready
			// becomes true only after ShowDialog's task completes.
			OnShowUnitLimitDialog
				.Subscribe(async _ =>
				{
					await UnitCountLimitDialog.ShowDialog(new UnitCountLimitDialog.DialogArgs { }, _);
					LimitAlready = true;
				})
				.AddTo(this);

			OnShowExpeditionUnitDialog
				.Subscribe(async _ =>
				{
					// The callback is empty; the dialog only informs the user and changes no
					// state.
					SceneModel.View.ShowMessageDialog(
						"確認",
						"遠征中のユニットが含まれているため\n出撃することができません。",
						() =>
						{
						});
				})
				.AddTo(this);

			// Every second, each raid quest in the appearing list and the current raid quest lose
			// one from TimeLimit. Nothing here clamps the value, so a quest with 3 left reads 0
			// after three ticks and -1 after four.
			Observable.Interval(TimeSpan.FromSeconds(1))
				.Do(_ =>
				{
					foreach (var raidQuest in RaidService.Instance.GetRaidQuestAppearingList())
					{
						raidQuest.TimeLimit--;
					}

					if (currentRaidQuest.Value != null)
					{
						currentRaidQuest.Value.TimeLimit--;
					}
				})
				.Subscribe()
				.AddTo(this);
		}

		public override void Finalize(SceneModel model)
		{
		}

		/// <summary>
		/// モデルに、最新ゾーンをセットする
		/// </summary>
		public void SetLatestStage()
		{
			// 最新のエリアの取得
			var area = AreaService.Instance.GetChallengeableAreas(Difficulty).OrderByDescending(a => a.AreaNumber).First();
			// 最新  area のゾーン取得
			var zone = AreaService.Instance.GetLatestZone(Difficulty);

			//挑戦可能な最新のエリアを設定
			SetArea(area, true);
			//最新ゾーンを設定
			currentAreaZone.Value = zone;

			//クエスト情報の初期化を行う
			SelectedQuestType = QuestType.Stage;
			// The area set above is the one with the highest AreaNumber, and First throws
			// InvalidOperationException when none is challengeable. InitialQuestType drives
			// GetBgSetting. questType is written last so that OnChangeQuestType subscribers see
			// the new area and zone already in place.
			InitialQuestType = QuestType.Stage;
			questType.Value = QuestType.Stage;
		}

		/// <summary>
		/// 所持ユニット上限オーバー > 確認ダイアログ表示
		/// </summary>
		/// <returns></returns>
		public bool CheckUnitLimitOver()
		{
			// Returns true only when the unit count is strictly above the limit: with a limit of
			// 300, a count of 300 gives false and 301 gives true.
			var unitLimit = GeServerAgent.ServerProvider.Model.LimitInfo.LimitInfo.UnitCountLimit;
			var unitCount = GeServerAgent.ServerProvider.Model.Unit.GetAllUnits().Count;
			//上限以下なら表示しない
			if (unitLimit >= unitCount) return false;

			return true;
		}

		private Subject<BackgroundImageSetting> updateBackground = new Subject<BackgroundImageSetting>();

		public IObservable<BackgroundImageSetting> OnUpdateBackground
		{
			get { return updateBackground; }
		}

		/// <summary>
		/// Recomputes the setting from the current type, area and difficulty at call time and emits
		/// it to OnUpdateBackground.
		/// </summary>
		public void UpdateBackground()
		{
			updateBackground.OnNext(GetBgSetting());
		}

		public BackgroundImageSetting GetBgSetting()
		{
			// Switches on InitialQuestType rather than questType's current value. Paths use the
			// literal "AreaMap/", so changing AreaMapImagePath does not affect them.
			switch (InitialQuestType)
			{
				case QuestType.Stage:
					// With no area selected the default image is used. Normal difficulty uses the
					// area's regular image, and any other difficulty uses the hard image.
					var id = currentArea.Value == null ? DafaultImageId : Difficulty == StageDifficulty.Normal ? CurrentArea.BackgroundImageResourceId : CurrentArea.HardBackgroundImageResourceId;
					return BackgroundImageSetting.CreateInstance("AreaMap/" + id);

				case QuestType.RAID:
					// RAID always uses one fixed image, whatever area or difficulty is selected.
					return BackgroundImageSetting.CreateInstance("AreaMap/bg_3001.png");

				default:
					return BackgroundImageSetting.CreateInstance("AreaMap/" + DafaultImageId);
			}
		}

		/// <summary>
		/// Returns true only when quantity is at least needNum and the user presses OK. Every other
		/// path returns false, including cancel, and shortage with or without a shop visit.
		/// </summary>
		public async Task<bool> UseKeyItemAsync(int quantity, bool toShop, string itemName, int needNum = 1)
		{
			bool isBreak = false;
			bool isCancel = false;
			bool isFailed = false;
			string title = "";

			var flowText = ScriptableObject.CreateInstance<FlowText>();
			var okText = "OK";
			if (quantity >= needNum)
			{
				title = itemName + "の使用";
				flowText.AddTextLine(itemName + "を使用してクエストに挑戦しますか？");
				flowText.AddLineFeed();
				flowText.AddLineFeed();
				flowText.AddTextLine($"{itemName}");
				flowText.AddLineFeed();
				flowText.AddTextLine($"{quantity}個【使用前】 →　{quantity - needNum}個【使用後】");
			}
			else
			{
				// Shortage marks the flow as failed. When toShop is set, the OK button is
				// relabelled so that confirming leads to the shop.
				isFailed = true;
				if (toShop)
				{
					okText = "ショップへ";
				}

				title = "出撃できません";
				flowText.AddTextLine("クエスト出撃に必要なアイテムが不足しています");
				flowText.AddLineFeed();
				flowText.AddLineFeed();
				flowText.AddTextLine($"{itemName}");
				flowText.AddLineFeed();
			}

			// Shortage without a shop route gets a single-button message whose callback counts as
			// a cancel. All other cases get a confirm dialog: OK only ends the wait, and cancel
			// also sets isCancel.
			if (!toShop && isFailed)
			{
				SceneModel.View.ShowMessageDialog(
					title,
					flowText,
					() =>
					{
						isBreak = true;
						isCancel = true;
					});
			}
			else
			{
				SceneModel.View.ShowConfirmDialog(
					title,
					flowText,
					() =>
					{
						isBreak = true;
					},
					() =>
					{
						isBreak = true;
						isCancel = true;
					},
					okText,
					"キャンセル");
			}

			// Suspends until a dialog callback sets isBreak; if no callback ever runs, the
			// returned task never completes.
			await new WaitUntil(() => isBreak);
			if (isCancel)
			{
				return false;
			}

			// Reaching this point with isFailed set means the user pressed the shop button. The
			// shop is loaded first, but the method still reports false.
			if (isFailed)
			{
				if (toShop)
				{
					await SceneModel.Loader.LoadShopAsync(SceneModel);
				}
				return false;
			}

			return true;
		}
	}
}

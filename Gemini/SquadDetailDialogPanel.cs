/*
 * Fills the squad detail panel from one of three sources: party or guest squads looked up by party
 * number, stage squads passed in the args, or a single guest squad. Load(int, args) chooses the
 * source, maps the index onto it and delegates to a typed Load overload. Each overload writes the
 * name, power and activity, fills unit items in order and hides the rest, shows the guardian or
 * dash placeholders, and deploys the battle formation panel. The fields _squads, _stageSquads,
 * _guestSquad, _currentSquadIndex, _battleFormationId and _isPlayerSquads carry the current
 * selection to the button handlers registered in OnPanelDeploy.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using GeServerAgent.Security;
using static GeServerAgent.ServerProvider.Model;
using GeServerAgent.Utility;
using Gemini.Resource.Cache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini {
	public class SquadDetailDialogPanel : DialogPanelBase<SquadDetailDialog, SquadDetailDialog.DialogArgs> {
        /// <summary>ユニットの最大数</summary>
        private const int UnitMaxCount = 6;
        /// <summary>閉じるボタン</summary>
        [SerializeField] private Button closeButton;
        /// <summary>部隊名テキスト</summary>
        [SerializeField] private Text unitGroupNameText;
        /// <summary>パワーテキスト</summary>
        [SerializeField] private Text powerText;
        /// <summary>活性値テキスト</summary>
        [SerializeField] private Text activityText;
        /// <summary>前へボタン</summary>
        [SerializeField] private Button prevButton;
        /// <summary>次へボタン</summary>
        [SerializeField] private Button nextButton;

        /// <summary>部隊ユニットアイテム達</summary>
        [SerializeField] private SquadDetailDialogUnitItem[] unitItems;
        /// <summary>守護領巾ベース</summary>
        [SerializeField] private GameObject guardianBase;
        /// <summary>守護領巾アイコン表示領域</summary>
        [SerializeField] private RectTransform guardianIconParent;
        /// <summary>守護領巾アイコン</summary>
        private GuardianIcon guardianIcon;
        /// <summary>守護領巾装備名テキスト</summary>
        [SerializeField] private Text guardianNameText;
        /// <summary>守護領巾HPテキスト</summary>
        [SerializeField] private Text guardianHpText;
        /// <summary>守護領巾攻撃力テキスト</summary>
        [SerializeField] private Text guardianAttackText;
        /// <summary>守護領巾防御力テキスト</summary>
        [SerializeField] private Text guardianDefenceText;
        /// <summary>守護領巾活性値テキスト</summary>
        [SerializeField] private Text guardianActivityText;
        /// <summary>部隊陣ボタン</summary>
        [SerializeField] private Button formationButton;
        /// <summary>部隊陣名テキスト</summary>
        [SerializeField] private Text formationNameText;
        /// <summary>部隊陣特性エレメントアイコン</summary>
        [SerializeField] private Image[] formationAbilityIcons;
        /// <summary>未装備テキスト</summary>
        [SerializeField] private Image unequippedImage;
        /// <summary>ユニットがいない場合の表示</summary>
        [SerializeField] private Text unitEmptyText;
        /// <summary>部隊編成の情報一式</summary>
        [SerializeField] private GameObject unitGroupBase;
        #region SquadUnitDetailButton
        /// <summary>部隊1番目詳細ボタン</summary>
        [SerializeField] private Button firstUnitDetailButton;
        /// <summary>部隊2番目詳細ボタン</summary>
        [SerializeField] private Button secondUnitDetailButton;
        /// <summary>部隊3番目詳細ボタン</summary>
        [SerializeField] private Button thirdUnitDetailButton;
        /// <summary>部隊4番目詳細ボタン</summary>
        [SerializeField] private Button forthUnitDetailButton;
        /// <summary>部隊5番目詳細ボタン</summary>
        [SerializeField] private Button fifthUnitDetailButton;
        /// <summary>部隊6番目詳細ボタン</summary>
        [SerializeField] private Button sixthUnitDetailButton;
        #endregion

        /// <summary>部隊陣配置画面</summary>
        private SquadBattleFormationPanel _squadBattleFormationPanel;
        #region SquadUnit
        /// <summary>部隊メンバーエリア</summary>
        [SerializeField] private RectTransform _squadMembersArea;
        /// <summary>編成が組まれている部隊の一覧</summary>
        private SquadEntity[] _squads;
        #endregion
        #region StageSquad
        /// <summary>ステージに表示する部隊一覧</summary>
        private List<StageSquadEntity> _stageSquads;
        #endregion
        #region GuestSquad
        /// <summary>ゲストの部隊</summary>
        private GuestSquadEntity _guestSquad;
        #endregion
        /// <summary>現在読み込んでいる部隊</summary>
        private int _currentSquadIndex;

		public override bool UseDialogFrame { get { return true; } }
		private Action<SquadEntity,long,Dictionary<int,long?>> _changeBattleFormation;
		private long _battleFormationId;

		/// <summary>
		/// When dialogArgs is null, as with the prev and next buttons, the previously loaded source
		/// is reused. Stage args leave _squads and _changeBattleFormation as they were.
		/// </summary>
		public void Load (int newSquadIndex, SquadDetailDialog.DialogArgs dialogArgs = null) {
			if (dialogArgs != null) {
                if (dialogArgs.stageSquads != null)
                {
                    _stageSquads = dialogArgs.stageSquads;
                }
                else
                {
					_stageSquads = null;
					// A party number of 99 takes the squads from the GuestSquad model instead of
					// PartyService.
					if (dialogArgs.partyNumber == 99) 
					{
						_squads = GuestSquad.GetGuestSquads().ToArray();
					}
					else
					{
						_squads = PartyService.Instance.GetSquads(dialogArgs.partyNumber).ToArray();
					}
				    _changeBattleFormation = dialogArgs.changeBattleFormation;
                }
			}
            // When no stage list is set, _squads must already have been loaded by an earlier call
            // that had args.
            if (_stageSquads != null)
            {
                // The index can arrive as -1 or as Count from the prev and next buttons, so
                // MathUtil.Mod maps it against the list size before it is used to index the list.
                _currentSquadIndex = MathUtil.Mod(newSquadIndex, _stageSquads.Count);
                Load(_stageSquads[_currentSquadIndex]);
            }
            else
            {
                _currentSquadIndex = MathUtil.Mod(newSquadIndex, _squads.Length);
                Load(_squads[_currentSquadIndex]);
            }
		}
		
		private void Load (SquadEntity squad) {
			// 基本情報の読み込み
			unitGroupNameText.text = squad.GetName();
			powerText.text = squad.GetTotalPower().ToString();
			activityText.text = squad.GetActivityAdjust().ToString();

			// ユニット情報の読み込み
			var unitItemIndex = 0;
			// Only slots with a unit id fill items, one after another, so empty slots leave no
			// gaps. unitItems must have at least as many entries as there are filled slots.
			foreach (var pair in squad.SquadPlayerUnitIds.Where (p => p.Value.HasValue)) {
				unitItems[unitItemIndex].Load (pair.Value.Value);
				unitItems[unitItemIndex].gameObject.SetActive (true);
				unitItemIndex++;
			}
            // unknownCount equals UnitMaxCount (6) only when no item was filled and unitItems
            // holds exactly six entries. That is the case in which the empty-squad text appears.
            var unknownCount = 0;
            for (; unitItemIndex < unitItems.Length; unitItemIndex++) {
				unitItems[unitItemIndex].gameObject.SetActive (false);
				unknownCount++;
			}
            unitEmptyText.gameObject.SetActive(unknownCount == UnitMaxCount);

			// 守護領巾情報の読み込み
			LoadGuardian (squad.PlayerGuardianId.HasValue ? GuardianService.Instance.GetGuardian (squad.PlayerGuardianId.Value) : null, squad.PartyNumber);
			// 部隊陣情報の読み込み
			LoadBattleFormation (
				squad.SquadPlayerUnitIds.ToDictionary (kv => kv.Key, kv => {
					if (!kv.Value.HasValue) return null;
					return GeServerAgent.ServerProvider.Model.Unit.GetUnit (kv.Value.Value);
				}),
				BattleFormationService.Instance.GetBattleFormation (squad.BattleFormationId)
			);
			// The formation button handler reads this id later to open the ability dialog for the
			// squad on display.
			_battleFormationId = squad.BattleFormationId;
		}

		/// <summary>
        /// 部隊の情報を表示する
        /// </summary>
        /// <param name="squad">View化した部隊</param>
        private void Load (StageSquadEntity squad)
        {
			// 基本情報の読み込み
			_isPlayerSquads = squad.IsGuest;
			// Guests get a fixed label. Other squads get a numbered label built from SquadNumber,
			// for example 2 gives 第2部隊.
			unitGroupNameText.text = (squad.IsGuest) ? "ゲスト" : $"第{squad.SquadNumber}部隊";
			powerText.text = squad.TotalPower().ToString();
			activityText.text = squad.IsGuest ? squad.GuestSquad.GetActivityAdjust().ToString() : squad.Activity().ToString();

			// ユニット情報の読み込み
            var unitItemIndex = 0;
            // Null units are skipped, so the filled items are packed to the front.
            foreach (var unit in squad.Units.Where(u => u != null))
            {
                unitItems[unitItemIndex].Load(unit);
                unitItems[unitItemIndex].gameObject.SetActive(true);
                unitItemIndex++;
            }
            for (; unitItemIndex < unitItems.Length; unitItemIndex++)
            {
                unitItems[unitItemIndex].gameObject.SetActive(false);
            }
            
            // 守護領巾情報の読み込み
            LoadGuardian(squad.Guardian?.Guardian, -1);
            // 部隊陣情報の読み込み
            LoadBattleFormation(squad.Units.ToDictionary(u => u.Key.SlotNumber, u => u.Unit), squad.BattleFormation);
            // The formation button handler reads this later to open the ability dialog.
            _battleFormationId = squad.BattleFormation.BattleFormationId;
		}

		/// <summary>
        /// ゲストの部隊を表示する
        /// </summary>
        /// <param name="guestSquad">View化したゲスト部隊</param>
		public void Load(GuestSquadEntity guestSquad)
		{
			// ShowUnitDetail uses this reference when no stage list is loaded.
			_guestSquad = guestSquad;

			// 基本情報の読み込み
			_isPlayerSquads = false;
			unitGroupNameText.text = guestSquad.GuestName;
			// The name box width follows the text, at its preferred width plus 60 with a fixed
			// height of 54. For example, a preferred width of 120 gives a 180x54 box.
			unitGroupBase.GetComponent<RectTransform>().sizeDelta = new Vector2(unitGroupNameText.preferredWidth + 60, 54f);
			powerText.text = guestSquad.GetTotalPower().ToString();
			activityText.text = guestSquad.GetActivityAdjust().ToString();

			// 他画面から遷移した時にボタンが表示されないようにしておく
			prevButton.gameObject.SetActive(false);
			nextButton.gameObject.SetActive(false);

			// ユニット情報の読み込み
			var unitItemIndex = 0;
			// Guest units are loaded without a null filter, so every entry takes an item. There
			// must be no more entries than unitItems.
			foreach (var unit in guestSquad.Units)
			{
				unitItems[unitItemIndex].Load(unit);
				unitItems[unitItemIndex].gameObject.SetActive(true);
				unitItemIndex++;
			}
			for (; unitItemIndex < unitItems.Length; unitItemIndex++)
			{
				unitItems[unitItemIndex].gameObject.SetActive(false);
			}

			// 守護領巾情報の読み込み
			LoadGuardian(guestSquad.Guardian, -1);
			// 部隊陣情報の読み込み
			LoadBattleFormation(
				guestSquad.Units.ToDictionary(u => u.SlotNumber, u => u.UnitEntity),
				BattleFormationService.Instance.GetBattleFormation(guestSquad.BattleFormationId)
			);
			_battleFormationId = guestSquad.BattleFormationId;
		}

		/// <summary>
        /// 守護領巾情報の表示
        /// </summary>
        /// <param name="guardian">守護領巾</param>
        /// <param name="partyNumber">部隊パーティー番号</param>
        protected void LoadGuardian (GuardianEntity guardian, int partyNumber) {
			// アイコンは GuardianDetailPanel でも必要なので制御対象外

			if (guardian != null) {
				// The icon is created on the first non-null guardian and refreshed after that, so
				// one icon instance persists across squads.
				unequippedImage.gameObject.SetActive(false);
				if (guardianIcon == null)
				{
					guardianIcon = GuardianIcon.GetInstance(guardian, guardianIconParent, GuardianIcon.UsingSituation.SquadDetail);
				}
				else
				{
					guardianIcon.Refresh(guardian);
				}
				guardianNameText.text = guardian.GuardianName;
				guardianHpText.text = guardian.HitPoint.ToString();
				guardianAttackText.text = guardian.Attack.ToString();
				guardianDefenceText.text = guardian.Defense.ToString();
				guardianActivityText.text = guardian.Activity.ToString();
			} else {
				SetNullGuardianInfo();
				unequippedImage.gameObject.SetActive(true);
			}
		}

		/// <summary>
        /// 部隊陣情報の表示
        /// </summary>
        /// <param name="formationSlotNumberToUnit">部隊陣に編成されているユニット</param>
        /// <param name="battleFormation">部隊陣</param>
		protected async void LoadBattleFormation (Dictionary<int, UnitEntity> formationSlotNumberToUnit, BattleFormationEntity battleFormation) {

			// battleFormation is read without a null check, so each caller must supply an existing
			// formation.
			formationNameText.text = battleFormation.BattleFormationName;
			var iconIndex = 0;
			// Specs from all non-null abilities are flattened in order. Only the first
			// formationAbilityIcons.Length of them get a sprite and the remaining icons are
			// hidden, so five specs with three icons show the first three.
			var unitSpecIconIDs = battleFormation.Abilities
				.Where (a => a.Ability != null)
				.Select (a => a.Ability)
				.SelectMany (a => a.GetAllSpecs ()).Select (s => s.IconResourceId);
			foreach (var iconID in unitSpecIconIDs) {
				if (iconIndex >= formationAbilityIcons.Length) { break; }
				var icon = formationAbilityIcons[iconIndex++];
				icon.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.AbilityIconAtlas.GetSprite (iconID);
				icon.gameObject.SetActive (true);
			}
			for (; iconIndex < formationAbilityIcons.Length; iconIndex++) {
				formationAbilityIcons[iconIndex].gameObject.SetActive (false);
			}
			// The formation panel is requested from the prefab cache on every call, after the
			// icons are set. The method is async void, so its callers continue without waiting for
			// this to finish.
			_squadBattleFormationPanel = await SingletonMonoBehaviour<PartyPagePrefabCache>.Instance.DeploySquadBattleFormationPanel (this, new LayoutOption (), _squadMembersArea);
			_squadBattleFormationPanel.Refresh (formationSlotNumberToUnit, battleFormation, null);
		}

		protected override Task OnPanelDeploy (IDeployerComponent deployer, LayoutOption layoutOption) {

			// The lookup uses the id stored by the latest Load. A missing formation logs a warning
			// and opens nothing. Other exceptions are logged and rethrown.
			formationButton.OnClick(async (_) => {
				try {
					var ability = GeServerAgent.ServerProvider.Model.BattleFormation.GetBattleFormation(_battleFormationId);
					if (ability == null)
					{
						GeLogger.Warning($"battleFormation for _battleFormationId:{_battleFormationId} is empty");
						return;
					}
					await BattleFormationAbilityDialog.ShowDialog(new BattleFormationAbilityDialog.DialogArgs(ability), this);
				} catch (Exception e) {
					GeLogger.Error (e);
					throw;
				}
			});
			// Passing no args keeps the current source, and Load maps the shifted index back onto
			// the list.
			prevButton.OnClick (_ => Load (_currentSquadIndex - 1));
			nextButton.OnClick (_ => Load (_currentSquadIndex + 1));
			closeButton.OnClick (_ => {
				_parentDialog.Hide ();
				return;
			});
			//部隊構成部品詳細ボタンの処理
			firstUnitDetailButton.OnClick(_ => {
				// Each of the six buttons passes its 0-based position, so the first button opens
				// position 0.
				ShowUnitDetail(0);
				return;
			});
			secondUnitDetailButton.OnClick(_ => {
				ShowUnitDetail(1);
				return;
			});
			thirdUnitDetailButton.OnClick(_ => {
				ShowUnitDetail(2);
				return;
			});
			forthUnitDetailButton.OnClick(_ => {
				ShowUnitDetail(3);
				return;
			});
			fifthUnitDetailButton.OnClick(_ => {
				ShowUnitDetail(4);
				return;
			});
			sixthUnitDetailButton.OnClick(_ => {
				ShowUnitDetail(5);
				return;
			});
			
			return Task.CompletedTask;
		}

		/// <summary>
		/// The source is chosen in priority order: a stage list first, then a guest squad, and
		/// otherwise the loaded squads at the current index.
		/// </summary>
		private void ShowUnitDetail(int squadUnitNum)
		{
			UnitEntity unit = null;
			bool isNotStageSquad = this._stageSquads == null;
			if (this._stageSquads != null)
			{
			    unit =	this._stageSquads[_currentSquadIndex].Units.ElementAt(squadUnitNum).Unit;
			}else if (this._guestSquad != null)
			{
				unit = this._guestSquad.Units[squadUnitNum].UnitEntity;
			}
			else
			{
				unit = this._squads[_currentSquadIndex].GetAllUnits()[squadUnitNum];
			}
			// editable is true only when _isPlayerSquads is set and no stage list is loaded. The
			// guest Load clears the flag.
			this.SceneModel.View.ShowDialog(new DetailDialogArgs
			{
				dataId = (long)unit.PlayerUnitId,
				unit = unit,
				dataType = DetailDataType.PlayerUnit,
				editable = _isPlayerSquads & isNotStageSquad,
				initializeTabindex = 0
			});
		}

		protected override void OnPanelUndeploy () {
		}

		/// <summary>
        /// 編成が組まれていない部隊の守護領巾情報を表示する
        /// </summary>
		private void SetNullGuardianInfo()
		{
			// A dash in every guardian field marks a squad with no guardian equipped.
			guardianNameText.text = "-";
			guardianHpText.text = "-";
			guardianAttackText.text = "-";
			guardianDefenceText.text = "-";
			guardianActivityText.text = "-";
		}

		/// <summary>プレイヤー部隊か</summary>
		private bool _isPlayerSquads = true;
	}
}

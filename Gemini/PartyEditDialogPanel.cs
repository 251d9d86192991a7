/*
 * Lets the player rearrange the units of a party's squads, or of guest squads, and sends only the
 * squads that were edited to the server. OnPanelDeploy builds the formation panel, unit list and
 * sort/filter header, then wires the buttons and a subscription on _currentSquad. Initialize takes
 * the dialog args and sets the displayed squad. Every edit changes a SquadEntity in place, records
 * it in _changedSquadMap by its Key, and force-notifies _currentSquad. That notification refreshes
 * the squad name, the formation panel and the squad markers in the unit list. The SetUnitList
 * counter holds back unit list setup until both Initialize and DeploySortAndFilterPanel have
 * called it.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource.Sound;
using UniRx;
using GeServerAgent.Security;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using static GeServerAgent.ServerProvider.Model;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using Gemini.Party;

namespace Gemini
{
    /// <summary>
    /// Fills the PartyEditDialog, which passes in PartyEditDialog.DialogArgs. Drag and drop, list
    /// clicks and the buttons all end in the same pattern: change the current squad, mark it in
    /// _changedSquadMap, then force a notification.
    /// </summary>
    public class PartyEditDialogPanel : DialogPanelBase<PartyEditDialog, PartyEditDialog.DialogArgs>
    {
        /// <summary>パネルのタイトル</summary>
        private string title = "部隊編成";

        /// <summary>表示中の分隊</summary>
        private ReactiveProperty<SquadEntity> _currentSquad = new ReactiveProperty<SquadEntity>();

        /// <summary>変更が加えられた分隊（この分隊のみサーバーに保存される）</summary>
        private Dictionary<string, SquadEntity> _changedSquadMap = new Dictionary<string, SquadEntity>();

        #region アセット登録
        /// <summary>
        /// Holds the draggable icons and the drop targets. The drag-end callbacks read
        /// status.HoverElement to decide whether to remove, swap or insert a unit.
        /// </summary>
        [SerializeField]
        private DragAndDropSystem _dragAndDropSystem;
        /// <summary>
        /// The formation panel is deployed as a child of this area in
        /// DeploySquadBattleFormationPanel.
        /// </summary>
        [SerializeField]
        private RectTransform _squadMembersArea;
        /// <summary>
        /// The previous and next buttons cycle through squads 1 to _maxPartySquadNumber and wrap at
        /// both ends.
        /// </summary>
        [SerializeField]
        private Button prevSquadButton;
        [SerializeField]
        private Text squadNameText;
        [SerializeField]
        private Button nextSquadButton;
        [SerializeField]
        private Text formationNameText;
        [SerializeField]
        private Button formationChangeButton; // 陣形変更
        /// <summary>
        /// The click handler is attached to the Button inside this BlueMediumButton, not to the
        /// wrapper.
        /// </summary>
        [SerializeField]
        private BlueMediumButton leaderChangeButton; // リーダー変更
        [SerializeField]
        private Button cancelButton;
        [SerializeField]
        private Button breakupButton;
        [SerializeField]
        private Button fixButton;
        [SerializeField]
        private Button autoEditButton;
        /// <summary>
        /// Comes from the scene rather than from a prefab cache. Initialize gives it the SceneModel
        /// and calls OnDeploy on it.
        /// </summary>
        [SerializeField]
        private UnitDetailPanel _unitDetailPanel = null;
        #endregion

        #region プロパティ

        public override bool UseDialogFrame => true;

        /// <summary>
        /// Set from DialogArgs.OnEditFix. The cancel button, the save handler and OnPanelUndeploy
        /// each invoke it, so it can run more than once while the dialog is open.
        /// </summary>
        private Action EditFix { get; set; }
        #endregion

        #region フィールド
        /// <summary>陣形変更パネル</summary>
        private SquadBattleFormationPanel _squadBattleFormationPanel = null;

        /// <summary>ユニット一覧</summary>
        private WrapUnitList _unitList = null;

        /// <summary>ソート＆フィルターパネル</summary>
        private ListHeader _sortAndFilterPanel = null;

        /// <summary>ソート条件が変更されたときのイベント</summary>
        private Action<PlayerDataSortType> _onSortChanged;

        /// <summary>全部隊</summary>
        private List<SquadEntity> _allSquads;

        /// <summary>メインパーティの最大部隊数</summary>
        private int _maxPartySquadNumber;

        /// <summary>
        /// Set in Initialize. It chooses the save path, the squad name text, the auto-organize
        /// dialog, and whether duplicate and support checks run. It also decides whether markers
        /// are rebuilt from all squads or only from the current one.
        /// </summary>
        private bool isGuest;

        /// <summary>
        /// Counts SetUnitList calls and is only ever incremented.
        /// </summary>
        int count;

        #endregion

        // シーンが初期化されたタイミングで、そのシーンがもつレイアウト要素を作成するメソッド
        protected override async System.Threading.Tasks.Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = title;

            // On screens wider than the default aspect, the whole panel is scaled by
            // ScreenUtil.SCALE_FOR_WIDE_SCREEN.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }

            // Must come first, because InitializeFormationPanel and the _currentSquad subscription
            // both dereference _squadBattleFormationPanel.
            await DeploySquadBattleFormationPanel();
            await DeployUnitList();

            // Runs after DeployUnitList, because it hooks _unitList.ApplyFilters and calls
            // SetUnitList, which may build the list.
            await DeploySortAndFilterPanel();

            // Makes the unit list a drop target, so formation icons dragged onto it are removed
            // from the squad.
            _dragAndDropSystem.AddDropTo(_unitList.gameObject.AddComponent<DropTo>());

            // Closes without sending anything to the server. The SquadEntity objects in _allSquads
            // still hold any edits made in place.
            cancelButton.OnClick(button =>
            {
                EditFix?.Invoke();

                _parentDialog.FadeOut();
            });

            // Confirming runs Breakup, which empties all six slots of the displayed squad.
            // Declining does nothing.
            breakupButton.OnClick(button =>
            {
                this.SceneModel.View.ShowConfirmDialog("部隊解散", "部隊を解散します。よろしいですか？", () =>
                {
                    Breakup();
                }, () => { });
            });

            // Any exception from the save calls goes to ExceptionHandler. FadeOutAsync is then
            // skipped, so the dialog stays open.
            fixButton.OnClick(async button =>
            {
                try
                {
                    // In guest mode SaveGuestSquads is called even when nothing changed, and then
                    // it gets an empty list.
                    if (isGuest)
                    {
                        // Every changed guest squad must contain at least one unit. One empty
                        // squad cancels the whole save and keeps the dialog open.
                        var squads = _changedSquadMap.Select(map => map.Value).ToList();
                        foreach (var s in squads)
                        {
                            if (s.GetAllUnits().Count() == 0)
                            {
                                this.SceneModel.View.ShowMessageDialog("編成", $"{s.GetName()}は必ずユニットを編成してください");
                                return;
                            }
                        }
                        await GuestSquad.SaveGuestSquads(squads);
                    }
                    else if (0 < _changedSquadMap.Count)
                    {
                        // The active party number picks both the squads to check and the party
                        // that SaveSquads writes to.
                        var partyNo = GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber;
                        if (partyNo == 1)
                        {
                            // The first squad in the server model's list for party 1 is matched by
                            // Key against the changed map. If that squad was not edited, nothing
                            // is checked.
                            var squad = GeServerAgent.ServerProvider.Model.Party.GetSquads(partyNo)[0];
                            // Only the first squad of party 1 must keep a unit. Other squads in
                            // party 1 may be saved empty, and so may squads in other parties.
                            if (_changedSquadMap.TryGetValue(squad.Key, out var changedSquad))
                            {
                                if (changedSquad.GetAllUnits().Count() == 0)
                                {
                                    this.SceneModel.View.ShowMessageDialog("編成", "第１パーティーの第１部隊は必ずユニットを編成してください");
                                    return;
                                }
                            }
                        }
                        // Sends the whole changed map. After an auto organize, this map holds
                        // every squad.
                        await GeServerAgent.ServerProvider.Model.Party.SaveSquads(partyNo, _changedSquadMap);
                    }

                    // Runs after a save and also when nothing changed, so the leader's voice plays
                    // whenever Fix is pressed.
                    if (_currentSquad.Value.LeaderPlayerUnitId.HasValue)
                    {
                        // Stops any voice that is still playing so that the leader's line is not
                        // mixed with it.
                        VoiceManager.Instance.StopVoice();
                        // The leader is stored as a player unit id. UnitService turns it into the
                        // unit's UnitId, which picks the voice.
                        VoiceSetting.CreateInstance(UnitService.Instance.GetUnit(_currentSquad.Value.LeaderPlayerUnitId.Value).UnitId.ToString(), GeServerAgent.Model.Entity.Define.VoiceType.StampUnitIntimacy5).PlayVoice();
                    }

                    EditFix?.Invoke();

                    // EditFix has already run here, before the fade finishes.
                    await _parentDialog.FadeOutAsync();
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Instance.Handle(ex);
                }
            });

            // ReactiveProperty only emits on a new value, so in-place edits call
            // SetValueAndForceNotify to reach this handler. Null values, such as the one set while
            // undeploying, are filtered out.
            _currentSquad.Where(squad => squad != null).Subscribe(squad =>
            {
                if (isGuest)
                {
                    // Guest squads are labelled with GuestSquad's own number text. Party squads
                    // show their plain SquadNumber.
                    string squadNumberText = GuestSquad.GetSquadNumberText(squad.SquadNumber);
                    squadNameText.text = $"ゲスト{squadNumberText}";
                }
                else
                {
                    squadNameText.text = $"第{squad.SquadNumber}部隊";
                }

                // The formation is looked up by id each time, so a changed BattleFormationId shows
                // here after the next notification.
                var battleFormation = BattleFormation.GetBattleFormation(squad.BattleFormationId);
                formationNameText.text = battleFormation.BattleFormationName;

                _squadBattleFormationPanel.Refresh(squad, battleFormation, squad.LeaderPlayerUnitId);

                // Squad numbers are 1-based, but UpdateUnitListSquadInfo compares this value with
                // the 0-based list index.
                UpdateUnitListSquadInfo(squad.SquadNumber - 1);
            });

            // 陣形変更
            formationChangeButton.OnClick(async _button =>
            {
                // The selection dialog gets the current squad. Its result callback writes the new
                // formation and the returned slot assignments into that same squad.
                await BattleFormationSelectDialog.ShowDialog(new BattleFormationSelectDialog.DialogArgs(
                    _currentSquad.Value,
                    result =>
                    {
                        _currentSquad.Value.BattleFormationId = result.battleFormationId;
                        foreach (var memberPair in result.playerUnitIdMap)
                        {
                            // Applies only the slots returned by the dialog; other slots keep
                            // their units.
                            _currentSquad.Value.SquadPlayerUnitIds[memberPair.Key] = result.playerUnitIdMap[memberPair.Key];
                        }
                        // SquadEntity is changed in place, so forcing the notification is needed
                        // to refresh the name, formation and list.
                        _currentSquad.SetValueAndForceNotify(_currentSquad.Value);
                        // Marks the squad after the notification, so fixButton will save it.
                        _changedSquadMap[_currentSquad.Value.Key] = _currentSquad.Value;
                    }), this);
            });


            // 自動編成
            autoEditButton.OnClick(async btn =>
            {
                // Opens the guest or the quest auto-organize dialog, depending on isGuest.
                await DeployAutoSquadPanel();
            });

            // リーダー変更
            leaderChangeButton.Button.OnClick(async button =>
            {
                // The leader select dialog is deployed on each click through PartyPagePrefabCache.
                var dialog = await PartyPagePrefabCache.Instance.DeployLeaderSelectDialog(this);
                dialog.Show(new LeaderSelectDialog.ShowParameter(_currentSquad.Value, playerUnitId =>
                {
                    // Plays the chosen unit's voice at once. Unlike fixButton, this path does not
                    // stop a voice that is already playing.
                    VoiceSetting.CreateInstance(UnitService.Instance.GetUnit(playerUnitId).UnitId.ToString(), GeServerAgent.Model.Entity.Define.VoiceType.StampUnitIntimacy5).PlayVoice();

                    var squad = _currentSquad.Value;
                    // Only the leader id changes here. The slot contents stay the same.
                    squad.LeaderPlayerUnitId = playerUnitId;
                    _changedSquadMap[squad.Key] = squad;
                    _currentSquad.SetValueAndForceNotify(squad);
                }));
            });

            // 編成している分隊を変更
            prevSquadButton.OnClick(_button =>
            {
                // _currentSquad is set to null in OnPanelUndeploy, so this check keeps late clicks
                // from throwing.
                if (null != _currentSquad && null != _allSquads && 0 < _allSquads.Count)
                {
                    // Wraps from squad 1 to the last main-party squad. Squad numbers are 1-based,
                    // and _allSquads is indexed by number minus 1, so it must hold at least
                    // _maxPartySquadNumber entries.
                    var squadNumber = _currentSquad.Value.SquadNumber - 1;
                    // Example with _maxPartySquadNumber 5: from squad 1, 0 becomes 5 and
                    // _allSquads[4] is shown. From squad 3, 2 gives _allSquads[1]. Guest mode uses
                    // the same bound.
                    if (squadNumber <= 0)
                    {
                        squadNumber = _maxPartySquadNumber;
                    }
                    _currentSquad.Value = _allSquads[squadNumber - 1];
                }
            });

            nextSquadButton.OnClick(_button =>
            {
                if (null != _currentSquad && null != _allSquads && 0 < _allSquads.Count)
                {
                    // Wraps past the last main-party squad back to squad 1.
                    var squadNumber = _currentSquad.Value.SquadNumber + 1;
                    // Example with _maxPartySquadNumber 5: from squad 5, 6 is past the bound and
                    // becomes 1, so _allSquads[0] is shown.
                    if (_maxPartySquadNumber < squadNumber)
                    {
                        squadNumber = 1;
                    }
                    _currentSquad.Value = _allSquads[squadNumber - 1];
                }
            });

            // After an accessory change, the formation panel reloads its unit data and only that
            // unit's list entry is reset. The header's active filters are then applied again, so
            // the reset entry follows the current filter.
            this._unitDetailPanel.OnAccessoryChanged = (unit) =>
            {
                _squadBattleFormationPanel.RefreshUnitEntity();
                this._unitList.ResetData(unit);
                var filter = this._sortAndFilterPanel.UnitFilterComponent.CurrentPlayerDataFilterTypes;
                if (null != filter)
                {
                    this._unitList.ApplyFilters(filter);
                }
            };
            // ユニットのロック状態が変更された場合
            // コールバックで指定のユニットを更新する
            this._unitDetailPanel.OnUnitLockOrUnlock = (unit,isLock) =>
            {
                // Same steps as the accessory callback, except the formation panel is left
                // untouched.
                this._unitList.ResetData(unit);
                var filter = this._sortAndFilterPanel.UnitFilterComponent.CurrentPlayerDataFilterTypes;
                if (null != filter)
                {
                    this._unitList.ApplyFilters(filter);
                }
            };
 
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        protected override void OnPanelUndeploy()
        {
            // EditFix runs here as well, so the callback also fires when the dialog is closed
            // without Cancel or Fix.
            _currentSquad.Dispose();
            // _allSquads is the same list object as the dialog args' Squads, so clearing it also
            // empties the caller's list.
            _allSquads?.Clear();

            _currentSquad = null;
            _sortAndFilterPanel = null;
            _unitList = null;
            // Edits that were not saved are dropped here.
            _changedSquadMap.Clear();
            _squadBattleFormationPanel = null;

            EditFix?.Invoke();
        }

        /// <summary>ユニット一覧を展開する</summary>
        private async System.Threading.Tasks.Task DeployUnitList()
        {
            // Each deploy method checks for an existing instance, so calling it again reuses the
            // panel.
            if (null == _unitList)
            {
                // Fixed margins and width place the list beside the formation area inside this
                // panel's RectTransform.
                var unitListLayoutOption = new ListLayoutOption
                {
                    MarginLeft = 305,
                    MarginTop = 127,
                    MarginBottom = 103,
                    Width = 508,
                    SpacingScrollbarForSide = 11,
                };
                _unitList = await ListPrefabCache.Instance.DeployWrapUnitList(this, unitListLayoutOption, GetComponent<RectTransform>());
            }
        }

        /// <summary>自動編成パネルを展開する</summary>
        protected async System.Threading.Tasks.Task DeployAutoSquadPanel()
        {
            // Guest squads use the single-squad guest dialog. Every other case uses
            // SquadAutoDialog with the quest's attribute.
            if (isGuest)
            {
                await DeployAutoGuestSquadPanel();
            }
            else
            {
                await DeployAutoQuestSquadPanel();
            }
        }

        private async System.Threading.Tasks.Task DeployAutoQuestSquadPanel()
        {
            var args = new SquadAutoDialog.DialogArgs();
            var squadKey = _currentSquad.Value.Key.ToString();
            var partyNo = GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber;
            // Every squad is put into the changed map before auto organizing, so squads that lose
            // units to this squad are saved too. After this, Fix saves all squads, not just edited
            // ones.
            _changedSquadMap = _allSquads.ToDictionary(it => it.Key);
            // Without a QuestModel, or with no stage or raid selected, BattleAttribute keeps its
            // default value.
            var questModel = this.SceneModel.FindModel<QuestModel>();
            if (questModel != null)
            {
                var type = questModel.SelectedQuestType;
                // For raid boss quests, the raid's weak attribute is used in place of the stage's
                // recommended attribute.
                if (type is QuestType.RAID_BOSS && questModel.currentRaidQuest.Value != null)
                {
                    // レイドボスの場合はレイド属性さえあればOK
                    args.BattleAttribute = questModel.currentRaidQuest.Value.WeakAttribute;
                }
                else if (questModel.currentStage.Value != null)
                {
                    args.BattleAttribute = questModel.currentStage.Value.RecommendedAttribute;
                }
            }
            // The dialog gets the map's entry for the displayed squad.
            args.Squad = _changedSquadMap[squadKey];
            args.OnCancel = () =>
            {
                SquadAutoDialog.HideDialog();
            };
            args.OnOk = (attribute, organization) =>
            {
                this.SceneModel.View.ShowConfirmDialog("部隊自動編成", "部隊を自動編成します。よろしいですか？", () =>
                {
                    // Works on the whole map, so units can be taken from other squads. The panel
                    // is then refreshed from the map entry for squadKey. _currentSquad is not
                    // reassigned, so the subscription does not run.
                    GeServerAgent.ServerProvider.Model.Party.AutoOrganizeSquad(_changedSquadMap, squadKey, attribute);
                    SquadAutoDialog.HideDialog();
                    var battleFormation = BattleFormation.GetBattleFormation(_changedSquadMap[squadKey].BattleFormationId);
                    _squadBattleFormationPanel.Refresh(_changedSquadMap[squadKey], battleFormation, _changedSquadMap[squadKey].LeaderPlayerUnitId);
                    UpdateUnitListSquadInfo(_currentSquad.Value.SquadNumber - 1);
                }, () => { });
            };
            await SquadAutoDialog.ShowDialog(args, this);
        }

        private async System.Threading.Tasks.Task DeployAutoGuestSquadPanel()
        {

            // The guest dialog only needs the squad number. The squad itself is read again when
            // the player confirms.
            await GuestSingleSquadAutoDialog.ShowDialog(new GuestSingleSquadAutoDialog.DialogArgs
            {
                SquadNumber = _currentSquad.Value.SquadNumber,
                OnCancel = () =>
                {
                    GuestSingleSquadAutoDialog.HideDialog();
                },
                OnOk = (attribute, organization) =>
                {
                    this.SceneModel.View.ShowConfirmDialog("部隊自動編成", $"部隊を自動編成します。よろしいですか？",
                        () =>
                        {
                            // The guest auto squad is built without saving. It is saved only
                            // through Fix, together with the other changed squads.
                            var autoSquad = GuestSquad.AutoOrganizeWithoutSave(_currentSquad.Value, attribute, organization);
                            _changedSquadMap[autoSquad.Key] = autoSquad;
                            // If autoSquad differs from the current value, this assignment runs
                            // the subscription. The refresh lines below then repeat its panel and
                            // list updates.
                            _currentSquad.Value = autoSquad;
                            GuestSingleSquadAutoDialog.HideDialog();
                            var battleFormation = BattleFormation.GetBattleFormation(_currentSquad.Value.BattleFormationId);
                            _squadBattleFormationPanel.Refresh(_currentSquad.Value, battleFormation, _currentSquad.Value.LeaderPlayerUnitId);
                            UpdateUnitListSquadInfo(_currentSquad.Value.SquadNumber - 1);
                        }, () => { }
                        );
                }
            }, this);
        }

        /// <summary>陣形情報パネルを展開する</summary>
        protected async System.Threading.Tasks.Task DeploySquadBattleFormationPanel()
        {
            if (null == _squadBattleFormationPanel)
            {
                var layoutOption = new LayoutOption { UseCenterAnchor = true };
                _squadBattleFormationPanel = await PartyPagePrefabCache.Instance.DeploySquadBattleFormationPanel(this, layoutOption, _squadMembersArea);
                // Moves the formation panel 10 units up from the centre anchor of
                // _squadMembersArea.
                _squadBattleFormationPanel.GetComponent<RectTransform>().localPosition = new Vector3(0, 10f, 0);
            }
        }

        /// <summary>ソート＆フィルタパネルを展開する</summary>
        protected async System.Threading.Tasks.Task DeploySortAndFilterPanel()
        {
            if (null == _sortAndFilterPanel)
            {
                var layoutOption = new LayoutOption
                {
                    MarginLeft = 47,
                    MarginTop = 58,
                };
                _sortAndFilterPanel = await PartyPagePrefabCache.Instance.DeployListHeader(this, layoutOption);
                // The header is initialized before its callbacks are attached. Sort changes go
                // through ApplyUnitSort, and filters go straight to the unit list.
                _sortAndFilterPanel.Initialize();
                _sortAndFilterPanel.UnitFilterComponent.OnApplySort = ApplyUnitSort;
                _sortAndFilterPanel.UnitFilterComponent.OnApplyFilters = _unitList.ApplyFilters;
            }
            // Called whether or not the header already existed, so each call moves the SetUnitList
            // counter forward.
            SetUnitList();
        }

        /// <summary>
        /// async void: the caller gets control back at the first await and cannot observe
        /// exceptions from OnDeploy. InitialSquadNumber is 1-based and indexes param.Squads.
        /// </summary>
        public async void Initialize(PartyEditDialog.DialogArgs param)
        {
            // isGuest must be set before SetUnitList, because the list setup chooses EditGuest or
            // EditSelect from it.
            isGuest = param.IsGuest;
            // When deploy has already called SetUnitList once, this call fills the list. It must
            // happen before the notification below so that the markers have entries to update.
            SetUnitList();


            this.EditFix = param.OnEditFix;

            // メインのパーティ数を保持
            _maxPartySquadNumber = PlayerService.Instance.GetMaxSquadNumber();

            _changedSquadMap.Clear();
            _allSquads = param.Squads;

            // 表示する部隊を設定
            _currentSquad.SetValueAndForceNotify(_allSquads[param.InitialSquadNumber - 1]);
            InitializeFormationPanel(param.InitialSlotNumber);

            // ユニット詳細を初期化
            _unitDetailPanel.SceneModel = this.SceneModel;
            // The detail panel is not scaled on open, and it is deployed with a default
            // LayoutOption.
            _unitDetailPanel.ChangeScale = false;
            await _unitDetailPanel.OnDeploy(this, new LayoutOption());
        }

        void SetUnitList()
        {
            // Counts the calls from Initialize and DeploySortAndFilterPanel; the unit list is
            // built only on the second call, so the list, the sort panel and the guest flag all
            // exist first. A third call never rebuilds it.
            count++;

            // Only the second call builds the list. Both callers have run by then, so _unitList,
            // _sortAndFilterPanel and isGuest are set.
            if (count == 2)
            {
                InitializeUnitList();
            }
        }

        /// <summary>ユニット一覧を初期化する</summary>
        private void InitializeUnitList()
        {
            // Clears earlier entries. Then each row refresh calls AddDraggingCallback, which adds
            // drag support to that row's icon.
            _unitList.Clear();
            _unitList.OnRefreshData = AddDraggingCallback;

            // Rarity descending is the default when no sort setting is stored for this panel.
            var sortType = PlayerDataSortType.RarityDesc;
            if (null != _sortAndFilterPanel)
            {
                // The sort saved under this class's name is read back, and RarityDesc is used when
                // nothing is stored.
                sortType = _sortAndFilterPanel.UnitFilterComponent.GetCurrentSortType(this.GetType().Name, sortType);
            }
            ApplyUnitSort(sortType);

            var allUnits = UnitService.Instance.GetAllUnits();
            _unitList.SetExpeditionInfoAnimation(true);
            // The usage situation decides what kind of rows the list builds. The switch below
            // treats the remove-button row differently from unit rows.
            var data = _unitList.InitializeUnits(allUnits, isGuest ? Gemini.WrapUnitListViewData.UsingSituationEnum.EditGuest : Gemini.WrapUnitListViewData.UsingSituationEnum.EditSelect, true);
            foreach (var item in data)
            {
                // ソート項目のセット
                item.SortType = sortType;

                switch (item.UsingSituation)
                {
                    case WrapUnitListViewData.UsingSituationEnum.RemoveButton:
                        {
                            item.OnClick = (WrapUnitListViewData d) =>
                            {
                                // Clicking the remove button removes the unit in the active slot.
                                if (_squadBattleFormationPanel.ActiveSlotNumber != null)
                                {
                                    // 部隊編成から削除
                                    RemoveSquadMember((int)_squadBattleFormationPanel.ActiveSlotNumber);
                                }
                            };
                            break;
                        }
                    default:
                        {
                            item.OnClick = (WrapUnitListViewData d) =>
                            {
                                // Places the clicked unit into the active slot. When no slot is
                                // active, ChangeSquadUnit does nothing.
                                this.ChangeSquadUnit(d.Unit, _squadBattleFormationPanel.ActiveSlotNumber);
                            };
                            break;
                        }
                }
            }
        }

        /// <summary>陣形情報パネルを初期化する</summary>
        private void InitializeFormationPanel(int slot)
        {
            // Selects the starting slot, so a list click right after opening goes into this slot.
            _squadBattleFormationPanel.ActiveSlotNumber = slot;

            // Each member icon is registered both as a drag source and as a drop target. This
            // allows slot-to-slot swaps and drops from the list.
            foreach (var formationUnitIcon in _squadBattleFormationPanel.SquadMemberIcons)
            {
                var dragComponent = formationUnitIcon.DragComponent;
                var dropToComponent = formationUnitIcon.DropToComponent;
                _dragAndDropSystem.AddDragable(dragComponent);
                _dragAndDropSystem.AddDropTo(dropToComponent);

                dragComponent.EvCustomGetDraggingAvatar = prefab =>
                {
                    if (null != formationUnitIcon.UnitIcon)
                    {
                        // An icon without a UnitIcon gives no avatar.
                        return CreateDraggingAvatar(formationUnitIcon.UnitIcon.UnitIconImage.sprite, formationUnitIcon.GetComponent<RectTransform>().rect.size);
                    }
                    return null;
                };

                dragComponent.EvOnEndDragWithDrop = (status) =>
                {
                    // An empty slot or an empty icon has nothing to move.
                    if (null == formationUnitIcon.SlotNumber || null == formationUnitIcon.UnitEntity)
                    {
                        return;
                    }
                    var slotNumber = (int)formationUnitIcon.SlotNumber;

                    // ユニット一覧にドラッグ
                    if (null != ((MonoBehaviour)status.HoverElement).GetComponent<WrapUnitList>())
                    {
                        // 部隊編成から削除
                        RemoveSquadMember(slotNumber);
                        return;
                    }

                    var otherMemberIcon = ((MonoBehaviour)status.HoverElement).GetComponent<SquadMemberIcon>();
                    if (null != otherMemberIcon)
                    {
                        var otherSlotNumber = otherMemberIcon.SlotNumber;
                        // Dropping onto the same slot, or onto an icon without a slot number,
                        // changes nothing.
                        if (null != otherSlotNumber && otherSlotNumber != formationUnitIcon.SlotNumber)
                        {
                            // These two names hold the target icon's values, not the dragged
                            // icon's values.
                            var targetSlotNumber = otherMemberIcon.SlotNumber;
                            var targetUnit = otherMemberIcon.UnitEntity;

                            // Swaps the two slots. If the target slot is empty, the dragged unit's
                            // slot becomes null.
                            _currentSquad.Value.SquadPlayerUnitIds[(int)otherMemberIcon.SlotNumber] = formationUnitIcon.UnitEntity.PlayerUnitId.Value;
                            _currentSquad.Value.SquadPlayerUnitIds[(int)formationUnitIcon.SlotNumber] = targetUnit?.PlayerUnitId.Value;

                            _currentSquad.SetValueAndForceNotify(_currentSquad.Value);
                            _changedSquadMap[_currentSquad.Value.Key] = _currentSquad.Value;
                        }
                    }
                };
            }

            // Clicking a filled slot opens the detail panel. Clicking an empty slot passes null
            // and is ignored.
            _squadBattleFormationPanel.OnMemberSelected = (unit) =>
            {
                if (null == unit)
                {
                    return;
                }
                _unitDetailPanel.Show(unit);
            };
        }

        /// <summary>リストのドラッグ開始時に呼ばれるメソッド</summary>
        private void AddDraggingCallback(WrapUnitListViewData data)
        {
            var iconImage = data.Icon.UnitIconImage;

            // The drag component is added and registered only on the first refresh of an icon.
            // Later refreshes only replace the handlers, so they act on the latest data.
            var horizonDrag = data.Icon.GetComponent<DraggableHorizontalDrag>();
            if (null == horizonDrag)
            {
                horizonDrag = data.Icon.gameObject.AddComponent<DraggableHorizontalDrag>();
                _dragAndDropSystem.AddDragable(horizonDrag);
            }

            horizonDrag.EvCustomGetDraggingAvatar = prefab =>
            {
                // The avatar takes the icon's sprite at drag time and the icon image's rect size.
                return CreateDraggingAvatar(iconImage.sprite, iconImage.GetComponent<RectTransform>().rect.size);
            };

            horizonDrag.EvOnEndDragWithDrop = (status) =>
            {
                var dropTo = status.HoverElement;

                // ユニット一覧にドラッグ
                // 変更なし
                if (null != ((MonoBehaviour)dropTo).GetComponent<UnitList>())
                {
                    return;
                }

                // ユニット陣形枠にドラッグ
                var memberIcon = ((MonoBehaviour)dropTo).GetComponent<SquadMemberIcon>();
                if (null != memberIcon)
                {
                    // Dropping onto a slot icon places the list unit there, with the same checks
                    // as a list click.
                    if (memberIcon.SlotNumber != null)
                    {
                        this.ChangeSquadUnit(data.Unit, memberIcon.SlotNumber);
                    }
                }
            };

            // The party model is looked up on every row refresh. Lock clicks and SD display clicks
            // both go to ChangeUnitParamter.
            var partyModel = this.SceneModel.FindModel<PartyPageModel>();
            data.OnChangeLockClick = (unit) =>
            {
                partyModel.ChangeUnitParamter(unit);
            };
            data.OnChangeSDDisplayClick = (unit) =>
            {
                partyModel.ChangeUnitParamter(unit);
            };
        }

        ///<summary>ユニットを入れ替える</summary>
        private void ChangeSquadUnit(UnitEntity nextUnit, int? targetSlot)
        {
            // slotがnullなら入れない
            if (null == targetSlot)
            {
                return;
            }

            // ゲスト以外では他部隊との重複とサポートメンバーを確認する
            if (!isGuest)
            {
                // The loop also covers the current squad. Example: placing PlayerUnitId 100 with
                // UnitId 10 while squad 2 holds PlayerUnitId 101 with UnitId 10 shows the prompt
                // for squad 2.
                foreach (var squad in _allSquads)
                {
                    // Shows the prompt only for a squad that holds a different copy of the same
                    // character. The same PlayerUnitId already in a squad is moved without asking.
                    if (squad.GetAllUnits().Any(u => u.UnitId.Value == nextUnit.UnitId.Value && u.PlayerUnitId.Value != nextUnit.PlayerUnitId.Value
                    ))
                    {
                        this.SceneModel.View.ShowConfirmDialog("注意", $"このユニットは第{squad.SquadNumber}部隊に編成されていますが、\nこの部隊に編成を変更しますか？",
                        () =>
                        {
                            // Confirming goes straight to ChangeSquadUnitConfirmed, so the support
                            // member check below is not reached on this path.
                            ChangeSquadUnitConfirmed(nextUnit, (int)targetSlot);
                        },
                        () => { });
                        return;
                    }
                }

                // Units in the active party's support members are refused outright, with no
                // confirm option.
                if (GeServerAgent.ServerProvider.Model.Party.GetSupportUnits(GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber).Any(smember => smember.UnitId.Value == nextUnit.UnitId.Value))
                {
                    this.SceneModel.View.ShowMessageDialog("注意", $"サポートメンバーは部隊に編成できません。");
                    return;
                }
            }
            ChangeSquadUnitConfirmed(nextUnit, (int)targetSlot);
        }

        /// <summary> ユニットを入れ替える(ユニット入れ替え確認後)</summary>
        private void ChangeSquadUnitConfirmed(UnitEntity nextUnit, int targetSlot)
        {
            var slot = targetSlot;

            var memberIcon = _squadBattleFormationPanel.GetMemberIcon(slot);

            if (false == isGuest)
            {
                // すでに編成していのかチェックして消す
                var squadList = _allSquads;
                // Removes every copy of the same character (same UnitId) from all squads,
                // including the current one. Each squad that is touched is marked changed so that
                // it is saved. The break stops after the first match in a squad.
                foreach (var squad in squadList)
                {
                    // Placing a unit that is already in the current squad moves it: its old slot
                    // is cleared here before the new slot is written. The break also ends the
                    // enumeration right after the collection is written to.
                    foreach (var playerUnitId in squad.SquadPlayerUnitIds)
                    {
                        if (null != playerUnitId.Value)
                        {
                            if (UnitService.Instance.GetUnit((long)playerUnitId.Value).UnitId == nextUnit.UnitId)
                            {
                                _unitList.GetData((long)playerUnitId.Value).RemoveSqaudInfo();
                                // 分隊編成情報消
                                squad.SquadPlayerUnitIds[playerUnitId.Key] = null;
                                if (_changedSquadMap.ContainsKey(squad.Key))
                                {
                                    _changedSquadMap[squad.Key] = squad;
                                }
                                else
                                {
                                    _changedSquadMap.Add(squad.Key, squad);
                                }
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // ゲストの場合
                var squadList = new List<SquadEntity> { _currentSquad.Value };
                // Guest mode only looks for the same character in the displayed squad.
                foreach (var squad in squadList)
                {
                    foreach (var playerUnitId in squad.SquadPlayerUnitIds)
                    {
                        if (null != playerUnitId.Value)
                        {
                            if (UnitService.Instance.GetUnit((long)playerUnitId.Value).UnitId == nextUnit.UnitId)
                            {
                                _unitList.GetData((long)playerUnitId.Value).RemoveSqaudInfo();
                                // 分隊編成情報消
                                squad.SquadPlayerUnitIds[playerUnitId.Key] = null;
                                if (_changedSquadMap.ContainsKey(squad.Key))
                                {
                                    _changedSquadMap[squad.Key] = squad;
                                }
                                else
                                {
                                    _changedSquadMap.Add(squad.Key, squad);
                                }
                                break;
                            }
                        }
                    }
                }
            }

            // リーダー状態かの判定
            var isLeader = false;
            // The leader check must run before the slot is overwritten below, because it compares
            // the old occupant with the leader.
            if (null != _currentSquad.Value.SquadPlayerUnitIds[slot])
            {
                // If the old occupant shares nextUnit's UnitId, the loop above has already cleared
                // this slot, so it is not treated as the leader here.
                if (null != _currentSquad.Value.LeaderPlayerUnitId)
                {
                    isLeader = _currentSquad.Value.SquadPlayerUnitIds[slot] == _currentSquad.Value.LeaderPlayerUnitId;
                }
                // The old occupant loses its marker but stays in no squad, because its slot is
                // overwritten below.
                _unitList.GetData((long)_currentSquad.Value.SquadPlayerUnitIds[slot]).RemoveSqaudInfo();
            }

            // 編成対象に変更
            var nextUnitData = _unitList.GetData(nextUnit.PlayerUnitId.Value);
            nextUnitData.SetSquadInfo(_currentSquad.Value.SquadNumber, slot);

            // 編成前リーダーか、編成中メンバーが自分だけの場合はリーダーにする
            nextUnitData.IsLeader = isLeader ||
                _currentSquad.Value.SquadPlayerUnitIds.Count(p => p.Value.HasValue) == 0;

            _currentSquad.Value.SquadPlayerUnitIds[slot] = nextUnit.PlayerUnitId.Value;

            if (nextUnitData.IsLeader)
            {
                _currentSquad.Value.LeaderPlayerUnitId = nextUnit.PlayerUnitId.Value;
            }

            VoiceSetting.CreateInstance(nextUnit.UnitId.ToString(), GeServerAgent.Model.Entity.Define.VoiceType.StampUnitIntimacy5);

            // The subscription rebuilds all markers, including IsLeader, from the squad data. So
            // the values set on nextUnitData above are replaced by that rebuild.
            _currentSquad.SetValueAndForceNotify(_currentSquad.Value);
            if (_changedSquadMap.ContainsKey(_currentSquad.Value.Key))
            {
                // Marks the current squad as changed so that Fix saves it.
                _changedSquadMap[_currentSquad.Value.Key] = _currentSquad.Value;
            }
            else
            {
                _changedSquadMap.Add(_currentSquad.Value.Key, _currentSquad.Value);
            }

            // 編成していない枠があるなら、そこを選択状態にする
            var nextSlot = targetSlot + 1 > 6 ? 1 : targetSlot + 1;
            // Looks for the next empty slot across the six slots. If all six are filled, the
            // active slot falls back to 1.
            for (var j = 0; j < 6; j++)
            {
                if (null == _currentSquad.Value.SquadPlayerUnitIds[nextSlot])
                {
                    break;
                }
                nextSlot++;
                if (nextSlot > 6)
                {
                    nextSlot = 1;
                }
                if (j + 1 == 6)
                {
                    nextSlot = 1;
                }
            }
            _squadBattleFormationPanel.ActiveSlotNumber = nextSlot;
        }

        /// <summary>ドラッグ中に表示する簡易アバターを生成する</summary>
        private GameObject CreateDraggingAvatar(Sprite sprite, Vector2 size)
        {
            // With no sprite, no avatar is made and the drag runs without one.
            if (null == sprite)
            {
                return null;
            }

            // 本体作成
            GameObject avatarObject = new GameObject("DraggingAvatar")
            {
                layer = gameObject.layer,
            };
            RectTransform avatarTransform = avatarObject.AddComponent<RectTransform>();
            // worldPositionStays is false, so the new RectTransform keeps its local settings under
            // this panel.
            avatarTransform.SetParent(this.transform, false);
            // The avatar is drawn at half the icon size. Example: a 100x100 icon gives a 50x50
            // avatar.
            avatarTransform.sizeDelta = size * 0.5f;

            // A plain Image draws the sprite, so the avatar carries no unit data.
            Image renderer = avatarObject.AddComponent<Image>();
            renderer.sprite = sprite;
            // Turns off raycasts so the avatar does not block the hover test for the drop target
            // under the pointer.
            renderer.raycastTarget = false;

            return avatarObject;
        }

        /// <summary>スロットに所属するメンバーを外す</summary>
        private void RemoveSquadMember(int slotNumber)
        {
            // An empty slot is left alone and the squad is not marked changed. LeaderPlayerUnitId
            // stays as it is, even when the removed unit was the leader.
            if (null != _currentSquad.Value.SquadPlayerUnitIds[slotNumber])
            {
                _unitList.GetData((long)_currentSquad.Value.SquadPlayerUnitIds[slotNumber]).RemoveSqaudInfo();
                _currentSquad.Value.SquadPlayerUnitIds[slotNumber] = null;

                _currentSquad.SetValueAndForceNotify(_currentSquad.Value);
                _changedSquadMap[_currentSquad.Value.Key] = _currentSquad.Value;
            }
        }

        /// <summary>分隊メン解体ボタンイベント</summary>
        public void Breakup()
        {
            // Each RemoveSquadMember call sends its own forced notification, so emptying a full
            // squad refreshes it up to six times.
            if (_currentSquad.HasValue)
            {
                // Slots are numbered 1 through 6.
                for (int i = 6; i > 0; i--)
                {
                    RemoveSquadMember(i);
                }
            }
        }

        /// <summary>ユニット情報を最新の状態に更新する</summary>
        public void UpdateUnitListSquadInfo(int squadNumber)
        {
            // Clears all squad markers first, so units removed from squads do not keep stale
            // markers.
            foreach (var data in _unitList.GetAllData())
            {
                data.RemoveSqaudInfo();
            }

            List<SquadEntity> squadList;
            if (isGuest)
            {
                // In guest mode only the displayed squad is marked, so units in other guest squads
                // show no squad info.
                squadList = new List<SquadEntity>();
                squadList.Add(_currentSquad.Value);
            }
            else
            {
                squadList = _allSquads;
            }

            for (var i = 0; i < squadList.Count; i++)
            {
                var squad = squadList[i];
                foreach (var unitId in squad.SquadPlayerUnitIds)
                {
                    // A null id maps to 0, and 0 is skipped as an empty slot.
                    var playerUnitId = (long)(unitId.Value == null ? 0 : unitId.Value);
                    if (playerUnitId != 0)
                    {
                        var data = _unitList.GetData(playerUnitId);
                        // Only units in the displayed squad get their slot number. Units in other
                        // squads get -1, which records the squad without a slot.
                        data.SetSquadInfo(squad.SquadNumber, squad.SquadNumber - 1 == squadNumber ? unitId.Key : -1);
                        // リーダー状態かの判定
                        data.IsLeader = null != squad.LeaderPlayerUnitId && squad.LeaderPlayerUnitId == playerUnitId;
                    }
                }
            }
        }

        /// <summary>ソート内容を変更する</summary>
        private void ApplyUnitSort(PlayerDataSortType sortType)
        {
            // Each entry stores the chosen type, which the rows use as their sort item.
            var allUnitData = _unitList.GetAllData();
            foreach (var data in allUnitData)
            {
                data.SortType = sortType;
            }


            // The chosen sort is passed last, after name, level and id.
            _unitList.ApplyMutipleSort(new PlayerDataSortType[]
            {
                PlayerDataSortType.NameAsc,
                PlayerDataSortType.LevelDesc,
                PlayerDataSortType.IdAsc,
                sortType,
            });

            // ソートの変更を通知する
            _onSortChanged?.Invoke(sortType);
        }
    }
}

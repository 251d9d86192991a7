/*
 * Runs the party-selection screen shown before a quest starts, and sends the player into battle
 * when they press sally. On enter, it puts the shared quest list panel in place once and fills it
 * with one icon per squad of the selected party, plus a guest icon or a notice icon where the
 * quest type calls for them. It enables the sally buttons only while a squad that will take part
 * has at least one unit. Pressing sally first checks for expedition units and the unit limit, then
 * branches by quest type to a plain quest start, a key-item dungeon start through the item-select
 * and confirm dialogs, or a raid confirm followed by the raid battle start. The methods share
 * state through PageModel's reactive values (selected party, stage, meal, guest), the cached list
 * panel, the icon coroutine and lazily created dialogs. ViewLayerBind registers the reactive
 * handlers, OnEnterViewLayer must run before the icons and buttons are valid, and OnLeaveViewLayer
 * clears the guest list.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Collections.Generic;
using System.Collections;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Entity.ViewModel.Item;
using Gemini.Resource.Cache;
using System.Linq;
using System;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Config;

using System.Threading.Tasks;

namespace Gemini.Quest
{
	/// <summary>
	/// クエスト出撃ビューレイヤー
	/// </summary>
	public class QuestPartyViewLayer
        : QuestListLayerBase
	{
        #region Serialize Field
	    /// <summary>
	    /// Prefab for the cooking dialog; the first ShowCookingSelectDialog deploys it into
	    /// _cookingSelectDialog, and later calls reuse that instance.
	    /// </summary>
	    [SerializeField]
	    private CookingSelectDialog cookingSelectDialogPrefab;
		private CookingSelectDialog _cookingSelectDialog;
		/// <summary>
		/// Deployed from DialogPrefabCache on the first ShowItemSelectDialog and reused after that;
		/// CreateSallyConfirmDialog and the confirm OK button hide it again.
		/// </summary>
		private ItemSelectDialog _itemSelectDialog;
        [SerializeField]
        private BattleMapStaminaRecoverPanel staminaRecoverPanelPrefab;

		[SerializeField]
		private InfomationDialogContext infomationDialogContext;

		[SerializeField]
		private SallyConfirmDialog sallyConfimDialogPrefab;
		/// <summary>
		/// Created on the first CreateSallyConfirmDialog; once it exists, the OnChangeMeal
		/// subscription pushes meal changes into it.
		/// </summary>
		private SallyConfirmDialog _sallyConfimDialog;

		[SerializeField]
		private Button sallyButton;
		[SerializeField]
		private Text sallyText;
        [SerializeField]
        private Text summonText;

        /// <summary>
        /// Shown in place of sallyButton when IsUseKeyQuest is true; both buttons run OnSallyButton
        /// and are enabled and disabled as a pair.
        /// </summary>
        [SerializeField]
		private Button useKeySallyButton;
		[SerializeField]
		private Text useKeySallyText;
		[SerializeField]
		private Image keyItemIcon;
		[SerializeField]
		private Text keyItemQuantity;

		[SerializeField]
		private Button guestSelect;

        [SerializeField]
        private Button automaticButton;

        private QuestPartyHeader _header;

		/// <summary>
		/// Visible only for ChapterDungeon quests; StartDungeon reads isOn to decide whether the
		/// item-selection dialog can be skipped.
		/// </summary>
		[SerializeField]
		private Toggle skipSallyConfirm;

		[SerializeField]
		private HorizontalLayoutGroup buttonGroup;
        /// <summary>
        /// The transform that ChangeButtonGroupParent moves between the list panel and this layer.
        /// </summary>
        [SerializeField]
        private Transform buttonGroupRect;

        [SerializeField]
        private SquadMessageIcon squadMessageIcon;
        #endregion
#pragma warning disable 649
        #region View Bind
        public override ViewLayerFlagName MyLayerFlagName {
			get { return ViewLayerFlagName.QuestParty; }
		}
        /// <summary>
        /// Chooses between the two sally buttons with the same IsUseKeyQuest rule that
        /// OnEnterViewLayer uses to decide which one is visible.
        /// </summary>
        private Button CurrentButton {
            get { return IsUseKeyQuest() ? useKeySallyButton : sallyButton; }
        }

		#endregion
		#region override abstract method
		/// <summary>
		/// モデルのプロパティにイベントを登録する
		/// </summary>
		/// <param name="model">モデル</param>
		protected override void ViewLayerBind (SceneModel model)
		{
			// 出撃ボタン選択時の処理
			sallyButton.OnClickNoSe(async (button) =>
			{
				// Both sally buttons share one handler; OnSallyButton plays its own sound effect
				// as its first step.
				await OnSallyButton(button);
			});
			// 1ターン出撃ボタン選択時の処理
			useKeySallyButton.OnClickNoSe(async (button) =>
			{
				await OnSallyButton(button);
			});
			// ゲスト選択ボタン選択時の処理
			guestSelect.OnClick((button) =>
			{
				// The switch to the friend layer happens only for the four quest types that
				// IsGuestSelectable accepts; for any other type the click does nothing.
				if(IsGuestSelectable())
				{
					SceneModel.View.LayerFlag = ViewLayerFlagName.QuestFriend;
				}
			});

			// マップ情報選択時の処理
			this.PageModel.OnShowStageInfo
				.Subscribe(async _ =>
				{
					// Subscribe takes this lambda as async void, so errors from the stage info
					// dialog are caught here and passed to ExceptionHandler, because nothing else
					// would see them.
					try
					{
						await StageInfoDialog.ShowDialog(new StageInfoDialog.DialogParameter(PageModel.currentStage.Value), this);
					}
					catch (Exception ex)
					{
						SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
					}
				})
				.AddTo(this);

			// パーティが切り替わった場合
			this.PageModel.OnChangePartyNumber
				.Subscribe(partyNo =>
				{
					// partyNo can be null; SetInteractableSallyButton disables both sally buttons
					// in that case.
					this.SetInteractableSallyButton(partyNo);
				})
				.AddTo(this);

			// パーティのアイコンを変更する
			this.PageModel.OnChangePartyNumber
				.Where(no => no.HasValue)
				.Subscribe(no =>
				{
					// Icons are rebuilt only when a party number is actually set, because SetIcon
					// needs a concrete value.
					this.SetIcon(no.Value);
				})
				.AddTo(this);

			// パーティの表示を更新する
			this.PageModel.OnRefreshPartySquadList
				.Subscribe(_ =>
				{
					// Reads selectedPartyNumber.Value.Value directly, so a party must already be
					// selected whenever a refresh is pushed.
					this.SetIcon(this.PageModel.selectedPartyNumber.Value.Value);
					this.SetInteractableSallyButton(this.PageModel.selectedPartyNumber.Value);
				});

			//食事
			this.PageModel.OnChangeMeal
				.Subscribe(meal =>
				{
					// Only a confirm dialog that already exists is updated, and it reads
					// currentMeal rather than the value that was emitted.
					if (_sallyConfimDialog != null)
					{
						_sallyConfimDialog.DialogPanel.SetMeal(PageModel.currentMeal.Value);
					}
				})
				.AddTo(this);

            // 演習自動編成クリック
            var types = new { Type1 = OrganizationAttributeType.Speed, Type2 = OrganizationAttributeType.Speed, Type3 = OrganizationConditionType.Role };
            // Chooses the attribute hint for auto-organize: a raid uses the boss's weak attribute
            // and every other quest uses the stage's recommended attribute. PartyAutoDialog shows
            // this hint and calls confirm on OK.
            automaticButton.OnClick(async (a) =>
            {
                // レイドの場合
                var battleAttribute = PageModel.SelectedQuestType == QuestType.Raid
                    ? PageModel.currentRaidQuest.Value.WeakAttribute
                    : PageModel.currentStage.Value.RecommendedAttribute;

                // confirm receives the priority attribute for the first slot, the attribute for
                // the others, the organization condition and whether to also organize support. It
                // stores these in the captured types, then asks the player to confirm before
                // calling the server.
                Action<OrganizationAttributeType, OrganizationAttributeType, OrganizationConditionType, bool> confirm = (first, others, organizationType, with_support) =>
                {
                    types = new { Type1 = first, Type2 = others, Type3 = organizationType };
                    SceneModel.View.ShowConfirmDialog("パーティー自動編成", "パーティーを自動編成します。よろしいですか？",
                     async () =>
                     {
                         try
                         {
                             // 編成
                             var partyNumber = PageModel.selectedPartyNumber.Value.Value;
                             // Calls the server to auto-organize the selected party; the support
                             // team is organized afterwards and only when with_support is set,
                             // always using the Speed attribute.
                             await GeServerAgent.ServerProvider.Model.Party.AutoOrganize(partyNumber, types.Type1, types.Type2, types.Type3);

                             // サポート部隊の編成
                             if (with_support)
                             {
                                 await GeServerAgent.ServerProvider.Model.Party.AutoSupportTeam(partyNumber, OrganizationAttributeType.Speed);
                             }

                             // Notifies the page model so the squad list reflects the new
                             // formation, then closes the auto dialog. If either server call
                             // throws, the dialog stays open and ExceptionHandler receives the
                             // error.
                             PageModel.RefreshPartySquadList.OnNext(Unit.Default);
                             PartyAutoDialog.HideDialog();
                         }
                         catch (Exception ex)
                         {
                             SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
                         }
                     },
                     () => { }
                 );
                };

                var args = new PartyAutoDialog.DialogArgs { BattleAttribute = battleAttribute, OnCancel = () => PartyAutoDialog.HideDialog(), OnOk = confirm };
                await PartyAutoDialog.ShowDialog(args, this);

            });
        }
        #endregion
		
		#region Events
        /// <summary>
        /// 出撃ボタンクリック時のアクション
        /// </summary>
        /// <param name="button"></param>
        /// <returns></returns>
        protected async Task OnSallyButton(Button button)
        {
            // The sound plays before any check, so it is heard even when an expedition or
            // unit-limit dialog stops the sally.
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe("se_558");

            // Checks run in order: expedition units (except for ChapterDungeon), then the unit
            // limit, and only then the sally itself. For example, a raid that allows 2 squads,
            // with a unit on expedition in squad 2, shows the expedition dialog and does not
            // sally.
            try
            {
                // チャプター分岐ダンジョン以外で派遣ユニットが存在する場合
                if (PageModel.SelectedQuestType != QuestType.ChapterDungeon
                    && ExistExpeditionUnit(PageModel.SelectedQuestType == QuestType.Raid,
                                            QuestService.Instance.IsVsNumbers(PageModel.SelectedQuestType, PageModel.currentStage.Value?.ParentId)))
                {
                    // 派遣ユニットが存在する場合は確認する
                    PageModel.ShowExpeditionUnitDialog.OnNext(this);
                }
                else if (PageModel.CheckUnitLimitOver())
                {
                    // ユニット上限数オーバーの場合
                    PageModel.ShowUnitLimitDialog.OnNext(this);
                }
                else
                {
                    // Disabled to stop repeated taps while the sally runs; Sally re-enables both
                    // buttons at its start and then decides again.
                    button.interactable = false;
                    // 出撃
                    await Sally();
                }
            }
            catch (Exception ex)
            {
                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
            }
        }
        #endregion
        #region override funcs
        protected override UiSceneType? MySceneType
		{
			get
			{
				return UiSceneType.PartyEditBefore;
			}
		}

		protected override DestinationPageType MyPageType
		{
			get
			{
				return DestinationPageType.Home;
			}
		}

		protected override async Task OnEnterViewLayer(bool isFirstEnter)
        {
            // Blocks input without animation during the whole setup; the block is released at the
            // end of this method.
            this.SceneModel.View.NonAnimationBlock = true;
			// ゲスト一人目を設定
			if (IsGuestSelectable() && PageModel.currentGuestSquad.Value != null)
			{
				// Guests holds at most the current guest; SetIcon adds the guest icon only when
				// this list is non-empty.
				this.Guests = new List<GuestSquadEntity>() { PageModel.currentGuestSquad.Value };
			}
            // パーティエディットは共通のためパネル生成は行わない(一番最初のみ)

            LayoutOption listLayoutOption;
            // Screens wider than 16:9 get a left margin of 250 instead of 150, and the panel is
            // scaled by SCALE_FOR_WIDE_SCREEN further down.
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                listLayoutOption = new LayoutOption() { Width = 1117, Height = 520, MarginTop = 5, MarginLeft = 250, UseCenterAnchor = true };
            }
            else
            {
                listLayoutOption = new LayoutOption() { Width = 1117, Height = 520, MarginTop = 5, MarginLeft = 150, UseCenterAnchor = true };
            }
            var iconListLayoutOption = new ListLayoutOption() { Width = 1030, MarginTop = 105, MarginBottom = 40, MarginLeft = 35, SpacingScrollbarForSide = 13 };
			var headerLayoutOption = new LayoutOption() { MarginTop = 35, MarginLeft = 30 };

			// The panel is shared between enters and deployed only the first time; its scrollbar
			// is hidden right after creation.
			if (this.listPanel == null)
			{
				this.listPanel = await SingletonMonoBehaviour<QuestComponentPrefabCache>.Instance.DeployQuestListPanel(this, listLayoutOption, iconListLayoutOption, headerLayoutOption);
                this.listPanel.IconList.Scrollbar.gameObject.SetActive(false);
            }

            // Moves the sally button group into the panel so it follows the panel's layout and
            // scale. The destroy callback moves it back to this layer so it does not go down with
            // the panel.
            ChangeButtonGroupParent(listPanel.transform);

            listPanel.OnDestroyListPanel = () =>
            {
                ChangeButtonGroupParent(transform);
            };

            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                listPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }

            // The header is fetched again on each enter and must be given PageModel before
            // SetHeaderButton runs.
            _header = this.listPanel.GetHeader<QuestPartyHeader>();
			_header.PageModel = this.PageModel;
			// ヘッダーボタンイベントを登録
			_header.SetHeaderButton();

			// Because the header persists with the panel, the cooking handler is assigned only
			// once.
			if(_header.OnCookingButton == null)
			{
				_header.OnCookingButton = () =>
				{
					this.ShowCookingSelectDialog();
				};
			}

			_header.BindCookingPanel();

            //料理情報のセット
            MealEntity meal = ItemService.Instance.GetLastMeal();
			// The last meal is kept only while the player still holds at least one of it;
			// otherwise currentMeal is cleared so that no used-up meal is carried into the start.
			if(meal != null && meal.Item.Quantity > 0)
			{
				PageModel.currentMeal.Value = meal;
			}
			else
			{
				// 料理が取得できなければnullにしておかないとおかしくなる。
                PageModel.currentMeal.Value = null;
			}

			// キーアイテムボタンの設定(通常はクエスト情報から取得した前提挑戦可能アイテムを利用)
			var useKey = IsUseKeyQuest();

			// For a key-item quest, the button shows the first open item's name with the "use"
			// suffix, the held quantity and the item's image.
			if (useKey)
			{
                // ポイント交換アイテム対応
                var item = GetOpenQuestItem();
				useKeySallyText.text = item.Name + "を使用";
				keyItemQuantity.text = item.Quantity.ToString();
			    ItemUtil.LoadItemImage(keyItemIcon, item.ItemType, item.Id.ToString());
            }
            useKeySallyButton.gameObject.SetActive(useKey);
			// True only for a raid that is an unsummoned quest; it swaps the sally label for the
			// summon label.
			bool isRaid = PageModel.SelectedQuestType == QuestType.Raid && PageModel.currentRaidQuest.Value.IsUnSummonQuest;
			sallyText.gameObject.SetActive(!isRaid);
            summonText.gameObject.SetActive(isRaid);
			// Exactly one of the two sally buttons is visible, the same one that CurrentButton
			// returns.
			sallyButton.gameObject.SetActive(!useKey);

            // 選択されたパーティを表示する処理
            _header.ChangeViewParty(this.PageModel.selectedPartyNumber.Value.Value);

			this.SetIcon(this.PageModel.selectedPartyNumber.Value.Value);
            this.SetInteractableSallyButton(this.PageModel.selectedPartyNumber.Value.Value);

			skipSallyConfirm.gameObject.SetActive(PageModel.SelectedQuestType == QuestType.ChapterDungeon);

            this.SceneModel.View.NonAnimationBlock = false;
        }

        private void ChangeButtonGroupParent(Transform parent)
        {
            // The layout group is turned off during the reparent and on again afterwards, which
            // makes it rebuild its layout under the new parent. SetParent with false keeps the
            // local transform values instead of the world position.
            buttonGroup.enabled = false;
            buttonGroupRect.SetParent(parent, false);
            buttonGroup.enabled = true;
        }

        protected override Task OnLeaveViewLayer()
		{
			// Clearing the guest list means the next enter adds the guest again only if a guest
			// squad is still set.
			this.Guests.Clear();
			return Task.CompletedTask;
		}

        /// <summary>
        /// Builds the icon list for a party: one icon per squad, a guest icon for Main, EventQuest,
        /// DayOfWeekDungeon and VersusNumbers, then a message icon when needed. The icons are laid
        /// out by a coroutine from the list panel. Nothing happens before the panel has been
        /// deployed.
        /// </summary>
        protected void SetIcon(int partyNo)
		{
			if(this.listPanel != null)
			{
				List<SquadEntity> squads = GeServerAgent.ServerProvider.Model.Party.GetSquads(partyNo, false);
				List<QuestIconBase> addIcons = new List<QuestIconBase>();

				squads.ForEach(s => addIcons.Add(this.MakeSquadIcon(s, false)));

				// The guest icon needs both a non-empty Guests list and a set currentGuestSquad.
				if (Guests.Any() && PageModel.currentGuestSquad.Value != null)
				{
					switch (PageModel.SelectedQuestType)
					{
						case QuestType.Main:
						case QuestType.EventQuest:
						case QuestType.DayOfWeekDungeon:
						case QuestType.VersusNumbers:
							addIcons.Add(this.MakeSquadIcon(PageModel.currentGuestSquad.Value, true));
							break;
					}
				}

				// Adds a notice icon for an unsummoned raid, or for a numbers battle whose stage
				// allows fewer than 5 squads. For example, a LimitedSquadCount of 3 appends the
				// vsNumbers message and 5 appends nothing. With no stage, the lifted comparison is
				// false.
				if ((PageModel.SelectedQuestType == QuestType.Raid && PageModel.currentRaidQuest.Value.IsUnSummonQuest) 
					|| (QuestService.Instance.IsVsNumbers(PageModel.SelectedQuestType, PageModel.currentStage.Value?.ParentId) && PageModel.currentStage.Value?.LimitedSquadCount < 5))
				{
					SquadMessageIcon squadMessage = Instantiate<SquadMessageIcon>(this.squadMessageIcon);
					squadMessage.SwitchMessage((PageModel.SelectedQuestType == QuestType.Raid) ? (SquadMessageIcon.MessageType.summonRaid) : (SquadMessageIcon.MessageType.vsNumbers));
					addIcons.Add(squadMessage);
				}

				CheckEmptySquad();

                // A build still in progress is stopped first so that two icon builds never write
                // into the panel at the same time.
                if (this.partyRoutine != null)
				{
					this.StopCoroutine(this.partyRoutine);
					this.partyRoutine = null;
				}

				this.partyRoutine = listPanel.SetDivisionAddIcons(addIcons);
				this.StartCoroutine(this.partyRoutine);
			}

		}

		/// <summary>
		/// The coroutine currently adding icons to the panel, kept so that the next SetIcon can
		/// stop it.
		/// </summary>
		private IEnumerator partyRoutine;
        #endregion
        /// <summary>
        /// クエスト進行ロジック実行の直前に表示されるダイアログ(成功時には展開されない)
        /// </summary>
        private async Task ShowConfirmDialog()
		{
            // Set by the cancel path, the direct-start path or the relief callback; the method
            // waits on it at the end so that callers await the whole raid confirm flow.
            var complete = false;

            // 救援要請ダイアログで選択された後の出撃
            Func<RaidReliefType, Task> onRelief = async (raidReliefType) =>
            {
                // The relief type chosen in the dialog is passed on only for unsummoned raid
                // quests; for others the battle starts with null.
                if (PageModel.currentRaidQuest.Value.IsUnSummonQuest)
                {
                    await StartRaidBattle(raidReliefType);
                }
                else
                {
                    await StartRaidBattle(null);
                }
                complete = true;
            };

            // An async Action, because the confirm dialog takes an Action. A relief dialog is
            // offered only when no relief is requested yet, this is not itself a relief quest and
            // relief is permitted; otherwise the battle starts at once.
            Action open = async () =>
            {
                if (!PageModel.currentRaidQuest.Value.IsReliefRequested
                    && !PageModel.currentRaidQuest.Value.IsReliefQuest
                    && PageModel.currentRaidQuest.Value.ReliefPermitType == RaidReliefPermitType.Permit)
                {
                    // 救援要請の確認
                    await RaidReliefDialog.ShowDialog(new RaidReliefDialog.DialogArgs(PageModel.currentRaidQuest.Value, "救援要請") { Callback = onRelief }, this);
                }
                else
                {
                    await StartRaidBattle(null);
                    complete = true;
                }
            };

		    var raidPoint = PlayerService.Instance.GetRaidPoint();
            // When the raid quest has LessUsePoint set, the preview subtracts one point less than
            // UseRaidPoint. For example, with raidPoint = 10 and UseRaidPoint = 3, the dialog shows "RP 10
            // →" followed by 8 instead of 7.
            var usePoint = PageModel.currentRaidQuest.Value.LessUsePoint == true ? PageModel.UseRaidPoint - 1 : PageModel.UseRaidPoint;
            // Two outline layers with the same RGB and different alpha (222 and 184) and offsets
            // (1.0 and 0.8) draw the point numbers with a double stroke.
            var StrokeA = new FlowTextPanel.OutLineData(new Color32(13, 26, 110, 222), new Vector2(1.0f, 1.0f));
            var StrokeB = new FlowTextPanel.OutLineData(new Color32(13, 26, 110, 184), new Vector2(0.8f, 0.8f));
            var Stroke = new FlowTextPanel.OutLineData[] { StrokeA, StrokeB };

            var flowText = new FlowText();
		    const string confirm = "確認";
            flowText.AddTextLine("レイドクエストに挑戦しますか？", 20, ParagraphLayout.AnchorY.Top, TextAnchor.MiddleLeft);
            flowText.AddLineFeed(ParagraphLayout.AnchorX.Center);
            flowText.AddTextLine($"RP {raidPoint} →", 20, ParagraphLayout.AnchorY.Top, TextAnchor.MiddleLeft, Color.white, 0, ParagraphLayout.AnchorX.Center, Stroke);
            // Shows the points left after the start in yellow, after the arrow; adding an empty
            // string turns the int into text.
            flowText.AddTextLine((raidPoint - usePoint) + "", 20, ParagraphLayout.AnchorY.Top, TextAnchor.MiddleLeft, Color.yellow, 0, ParagraphLayout.AnchorX.Center, Stroke);
            flowText.AddLineFeed(ParagraphLayout.AnchorX.Center);
            flowText.AddTextLine("撤退、全滅した場合、使用RPは回復しません", 20, ParagraphLayout.AnchorY.Top, TextAnchor.MiddleLeft);

            // OK runs open, and cancel re-enables sallyButton and ends the wait.
            SceneModel.View.ShowConfirmDialog(confirm, flowText, open, () =>
            {
                sallyButton.interactable = true;
                complete = true;
            }, "出撃", "戻る", true);

            // Suspends until complete is set, so Sally does not return while the raid dialogs are
            // still open.
            await new WaitUntil(() => complete);
        }

        /// <summary>
        /// 表示切替
        /// </summary>
        protected void SetInteractableSallyButton(int? partyNo)
		{
			if (!partyNo.HasValue)
			{
				sallyButton.interactable = false;
				useKeySallyButton.interactable = false;
				return;
			}

			var squads = GeServerAgent.ServerProvider.Model.Party.GetSquads(partyNo.Value, false);
			var sallySquadCount = this.GetSallySquadCount(PageModel.SelectedQuestType == QuestType.Raid, QuestService.Instance.IsVsNumbers(PageModel.SelectedQuestType, PageModel.currentStage.Value?.ParentId));

			// Take counts the first N squads in the order GetSquads returns them, with N from
			// GetSallySquadCount.
			var existSquad = squads.Take(sallySquadCount).Any(squad => squad.SquadPlayerUnitIds.Values.Any(id => id != null));

			this.sallyButton.interactable = existSquad;
			this.useKeySallyButton.interactable = existSquad;

		}


		protected QuestIconBase MakeSquadIcon(ISquadEntity squad, bool isFriend)
		{
			// An exact type check, so only a GuestSquadEntity counts as a guest; a guest gets no
			// per-unit edit handler below.
			bool IsGuest = squad.GetType() == typeof(GuestSquadEntity);

			var squadIcon = Instantiate(SingletonMonoBehaviour<QuestComponentPrefabCache>.Instance.SquadIcon);
			squadIcon.Initialize(squad);
			squadIcon.Bind();

			squadIcon.Key = squad.GetPrimaryKey() ?? ""; // ゲストはNoパーティキーがnullになる
			squadIcon.Name = squad.GetName() ?? "";
			squadIcon.TotalPower = squad.GetTotalPower().ToString();
			squadIcon.Activity = squad.GetActivityAdjust().ToString();
			// The edit button opens the party editor on this squad at slot 1.
			squadIcon.PartyEditStateButtonOnClick = async () =>
			{
				// パーティ編成
				await ShowEditDialog(squad.SquadNumber, 1);
			};
			squadIcon.GuardianEditButtonOnClick = async () =>
			{
				// 守護神編成
				await ShowGuardianEditDialog(null, (SquadEntity)squad);
			};

			List<UnitEntity> units = squad.GetAllUnits();
			// The edit-state button appears only on a squad with no units.
			squadIcon.PartyEditStateButton.gameObject.SetActive(units.Count == 0);
			units.ForEach(unit =>
			{
				var unitIcon = UnitIcon.GetInstance(unit, true, true);
				unitIcon.PreferredSize = new Vector2(50, 50);
				unitIcon.UnitIconWidth = 50;
                unitIcon.SetUnitAbilityFadeMode(UnitAbilityIconFadeMode.DoNotFade);
				unitIcon.ShowGoodAt();
                // A single unit on expedition marks the whole squad icon; the flag is only ever
                // set here, never cleared.
                if (unit.existExpeditionForUnit)
                {
                    squadIcon.ExistExpeditionUnit = true;
                }
                unitIcon.ShowExpedition(unit.existExpeditionForUnit);
                squadIcon.AddUnitIcon(unitIcon);

				if (!IsGuest)
				{
					var squadByUnit = (SquadEntity)squad;
					// Finds the slot key whose unit id equals this unit. If none matches,
					// FirstOrDefault yields a default pair and its key is 0.
					var slot = squadByUnit.SquadPlayerUnitIds.Where(kv => kv.Value != null && (long)kv.Value == unit.PlayerUnitId).FirstOrDefault().Key;

					unitIcon.OnClick = async (u, i) =>
					   {
						   // ユニット編成
						   await ShowEditDialog(squad.SquadNumber, slot);
					   };
				}
			});

			// 守護神
			var guardian = squad.GetGuardian();
			// The empty-guardian button shows only when no guardian is set; with a guardian,
			// tapping its icon opens the editor with that guardian preselected.
			squadIcon.GuardianEditButton.gameObject.SetActive(guardian == null);

			if (guardian != null)
			{
				var guardianIcon = GuardianIcon.GetInstance(guardian, GuardianIcon.UsingSituation.Quest);
				guardianIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(50, 50);

				squadIcon.AddGuardianIcon(guardianIcon);

				guardianIcon.OnClick = async (i) =>
				{
					// 守護神編成
					await ShowGuardianEditDialog(guardian, (SquadEntity)squad);
				};
			}

			// A no-op handler; together with the disabled IconButton below, tapping the squad icon
			// itself does nothing.
			squadIcon.OnClick = (_squad, _icon) =>
			{
			};

			Func<Task> show;
			// A friend icon swaps to the guest frame, hides both edit buttons and opens the guest
			// detail dialog; this cast requires the squad to be a GuestSquadEntity.
			if (isFriend)
			{
				show = async () =>
				{
					// ゲスト詳細ダイアログ
					await SquadDetailDialog.ShowDialog((GuestSquadEntity)squad, this);
				};
				squadIcon.Frame.SetActive(false); // 枠を変更する
				squadIcon.GuestFrame.SetActive(true); // 枠を変更する
				squadIcon.PartyEditStateButton.gameObject.SetActive(false);
				squadIcon.GuardianEditButton.gameObject.SetActive(false);
			}
			else
			{
				// The party and squad numbers are captured when the icon is built, so the detail
				// dialog shows that squad even after the selection changes.
				var arg = new SquadDetailDialog.DialogArgs(((SquadEntity)squad).PartyNumber, squad.SquadNumber);
				show = async () =>
				{
					// 部隊詳細ダイアログ
					await SquadDetailDialog.ShowDialog(arg, this);
				};
			}

			squadIcon.InformationButton.OnClick(async _ => { await show(); });

			// UnitIconの選択無効
			squadIcon.IconButton.enabled = false;

			// Masks squads beyond what the chosen raid points allow, using mask 2 for squad
			// numbers up to 3 and mask 3 above that. For example, with 2 squads allowed, squad 3
			// gets mask 2 and squad 4 gets mask 3. In numbers battles, squads past
			// LimitedSquadCount get the vsNumbers mask.
			if (PageModel.SelectedQuestType == QuestType.Raid && RaidConfig.GetSquadCountByPoint(PageModel.UseRaidPoint) < squad.SquadNumber)
			{
				squadIcon.SetMaskForRaid(squad.SquadNumber <= 3 ? 2 : 3);
			}
			else if (QuestService.Instance.IsVsNumbers(PageModel.SelectedQuestType, PageModel.currentStage.Value?.ParentId) && PageModel.currentStage.Value.LimitedSquadCount < squad.SquadNumber)
			{
				squadIcon.SetMaskForVsNumbers();
			}

			return squadIcon;
		}

		/// <summary>
		/// 料理選択ダイアログの表示
		/// </summary>
		protected async void ShowCookingSelectDialog()
		{
			if (_cookingSelectDialog == null)
			{
				_cookingSelectDialog = await DialogComponentBase<CookingSelectDialog.ShowParameter>.DeployAsDialog(cookingSelectDialogPrefab, this);
			}
			_cookingSelectDialog.Show(new CookingSelectDialog.ShowParameter(null, false, null));
		}

		/// <summary>
		/// 出撃アイテム選択ダイアログの表示
		/// </summary>
		protected async Task ShowItemSelectDialog()
		{
			if (_itemSelectDialog == null)
			{
				_itemSelectDialog = await SingletonMonoBehaviour<DialogPrefabCache>.Instance.DeployItemSelectDialog(this);
			}
			_itemSelectDialog.ClearList();

			var keyItems = DungeonService.Instance.GetSectionChallengeKey(PageModel.currentStage.Value.SectionId);
			_itemSelectDialog.Show(new ItemSelectDialog.ShowParameter("出撃アイテム選択"));
			var selectedKey = DungeonService.Instance.GetSelectedSectionKey(PageModel.currentStage.Value.SectionId);

			foreach (var item in keyItems)
			{
				var icon = _itemSelectDialog.AddList(item.Item, "必要数", item.NeedQuantity.ToString(), item.QuestOpenItemId.ToString());
				var isShortage = item.Item.Quantity < item.NeedQuantity;
				icon.SetBlocker(isShortage, "アイテムが不足しています");
				// The selected label requires no shortage, a stored selection and a matching
				// QuestOpenItemId.
				icon.SetSelectedLabel(!isShortage && selectedKey != null && item.QuestOpenItemId == selectedKey.QuestOpenItemId);
				icon.SetDetailAction(() =>
				{
					// アイテム詳細
					SceneModel.View.ShowMessageDialog("詳細", infomationDialogContext.gameObject, () => { }, (panel, close) =>
					{
						panel.GetComponent<InfomationDialogContext>().SetDescription(item.Infomation);
					}, null, true, true, false);
				});
				// Choosing an item moves on to the sally confirm dialog for that item.
				icon.SetButtonAction(async () =>
				{
					await CreateSallyConfirmDialog(item);
				});
			}
		}

		/// <summary>
		/// 出撃確認ダイアログの表示
		/// </summary>
		/// <param name="item">選択された出撃アイテム</param>
		protected async Task CreateSallyConfirmDialog(QuestOpenItemEntity item)
		{
			// Stores the choice with DungeonService under the item's OpenTargetId; StartDungeon
			// and ShowItemSelectDialog read this stored key back later.
			DungeonService.Instance.SelectSectionKey(item.OpenTargetId, item);
			_itemSelectDialog.Hide();

			// The first call creates the dialog, shows it with the item and current meal and wires
			// its buttons once; later calls only replace the key item in the existing dialog.
			if (_sallyConfimDialog == null)
			{
				_sallyConfimDialog = await DialogComponentBase<SallyConfirmDialog.ShowParameter>.DeployAsDialog(sallyConfimDialogPrefab, this);
				_sallyConfimDialog.Show(new SallyConfirmDialog.ShowParameter(item, PageModel.currentMeal.Value));

				_sallyConfimDialog.DialogPanel.SelectedKeyItem.IconButton.OnClick(async (button) =>
				{
					await ShowItemSelectDialog();
				});
				_sallyConfimDialog.DialogPanel.SelectedMeal.IconButton.OnClick((button) =>
				{
					ShowCookingSelectDialog();
				});
				// OK hides the item list and starts the quest with the stored section key.
				_sallyConfimDialog.DialogPanel.OkButton.OnClick(async (button) =>
				{
					_itemSelectDialog.Hide();
					await StartQuest();
				});
			}
			else
			{
				_sallyConfimDialog.DialogPanel.SetKeyItem(item);
			}

			// Moves the dialog to the end of its siblings so it draws above the item-select
			// dialog.
			_sallyConfimDialog.transform.SetAsLastSibling();
		}


		/// <summary>
		/// パネルに表示された部隊に、待機ユニットが存在しないか探す。そのようなユニットが存在した場合、待機ユニットリストを表示する
		/// </summary>
		/// <returns></returns>
		protected bool CheckEmptySquad()
		{
			bool isEmpty = false;
			int squadCount = 0;

			foreach (var iconData in listPanel.IconList.ListBody.IconMap)
			{
				var squadIcon = iconData.Value as SquadIcon;

				if (squadIcon != null && !squadIcon.IsLockedByPlayerLevel)
				{
					if (squadIcon.TotalPower == "0")
					{
						isEmpty = true;
					}
					else
					{
						squadCount++;
					}
				}
			}

			// レイドで編成されている部隊数の方が小さい場合は空の部隊無いので確認は不要
			if (PageModel.SelectedQuestType == QuestType.Raid && RaidConfig.GetSquadCountByPoint(PageModel.UseRaidPoint) <= squadCount)
			{
				isEmpty = false;
			}

			return isEmpty;
		}

		/// <summary>
		/// 攻略時に利用可能な部隊数を取得する
		/// レイドで制限を受けた場合、共闘戦で制限を受けた場合、それ以外で制限を受けた場合明示的に分ける事は現時点で不要だが
		/// 隠しクエストまわりで制限が必要になった場合は分ける必要がある可能性があるため、残していおく
		/// </summary>
		/// <param name="isRaid"></param>
		/// <returns></returns>
		private int GetSallySquadCount(bool isRaid, bool isVsNumbers) {
			if (isRaid) {
				// レイドの場合の処理
				return RaidConfig.GetSquadCountByPoint(PageModel.UseRaidPoint);
			} else if (isVsNumbers && PageModel.currentStage.Value != null) {
				return PageModel.currentStage.Value.LimitedSquadCount;
			}
			return 5;
		}

		/// <summary>
		/// 派遣ユニットが存在するかどうか(攻略に利用する部隊のみ判定する)
		/// </summary>
		/// <returns></returns>
		protected bool ExistExpeditionUnit(bool isRaid, bool isVsNumbers) {
			var squadCount = this.GetSallySquadCount(isRaid, isVsNumbers);
			if (GeServerAgent.ServerProvider.Model.Party.GetSquads(PageModel.selectedPartyNumber.Value.Value, false)
							.Where(squad => squad.SquadNumber <= squadCount)
							.SelectMany(squad => squad.GetAllUnits())
							.Where(unit => unit.existExpeditionForUnit).Any()) {
				return true;
			}
			// レイド/対 is らの場合は、サポートパーティは編成できない為利用しない
			return isRaid || isVsNumbers ? false : GeServerAgent.ServerProvider.Model.Unit.GetSupportUnits(PageModel.selectedPartyNumber.Value.Value).Where(supportUnit => supportUnit.existExpeditionForUnit).Any();
		}

		/// <summary>
		/// EventQuest depends on whether the stage can be challenged with an item. DayOfWeekDungeon
		/// counts only when the regular challenge is used up and an item challenge is still
		/// possible. Every other type returns false.
		/// </summary>
		protected bool IsUseKeyQuest()
		{
			switch(PageModel.SelectedQuestType)
			{
				case QuestType.EventQuest:
				{
                        return QuestService.Instance.IsChallengeableByUseItemEventStage(PageModel.currentStage.Value.StageId);
                    }
				case QuestType.DayOfWeekDungeon:
					// もう挑戦不可だが素材を使って挑戦できる場合
					return !PageModel.currentDayOfWeekQuest.Value.IsChallengeableNow && QuestService.Instance.IsChallengeableByUseItemDayOfWeek(PageModel.currentDayOfWeekQuest.Value.DayOfWeekQuestId);
				default:
					return false;
			}
		}

		/// <summary>
		/// EventQuest takes the first open item from the stage; every other type reads
		/// currentDayOfWeekQuest. Returns null when the list is empty.
		/// </summary>
		protected BaseItemEntity GetOpenQuestItem()
		{
            // ポイント交換アイテム対応
			switch(PageModel.SelectedQuestType)
			{
				case QuestType.EventQuest:
					return PageModel.currentStage.Value.QuestOpenItems.FirstOrDefault();
				default:
					return PageModel.currentDayOfWeekQuest.Value.QuestOpenItems.FirstOrDefault();
			}
		}

		/// <summary>
		/// The held quantity of the open item, or 0 when there is none.
		/// </summary>
		protected int GetOpenQuestItemNum()
		{
			var item = GetOpenQuestItem();
			if(item != null)
			{ return item.Quantity; }

			return 0;
		}

		/// <summary>
		/// 出撃準備(ロジック側で必要になる情報の設定をし、問題ないようであればダイアログを表示、クエストを開始する)
		/// </summary>
		private async Task Sally()
		{
			// Both buttons are re-enabled first, so that cancelling the empty-squad confirm leaves
			// them usable.
			sallyButton.interactable = true;
			useKeySallyButton.interactable = true;

			var questType = PageModel.SelectedQuestType;

			//部隊が編成されていない場合
			if (((questType == QuestType.Raid) ||
				(questType == QuestType.ChapterDungeon)) && CheckEmptySquad())
			{
				// 「出撃しますか？」確認
				if (!await this.SceneModel.View.ShowConfirmDialogAsync("出撃確認", "編成されていない部隊があります\nそれでも出撃しますか？"))
				{
					// 出撃キャンセル
					return;
				}
			}

			// Disables both buttons before the type-specific start, so the quest cannot be started
			// twice.
			if (this.sallyButton.IsInteractable())
			{
				sallyButton.interactable = false;
				useKeySallyButton.interactable = false;
			}

			// クエストの種類によって条件等の判定を行い、表示するダイアログを選択しクエスト実行
			switch (questType)
			{
				case QuestType.Main:     // メインクエスト
					{
						// Checks that the reactive property object exists, not that a party number
						// is set in it.
						if (PageModel.currentStage.Value != null && PageModel.selectedPartyNumber != null)
						{
							await StartQuest();
						}
					}
					break;
				case QuestType.ChapterDungeon: // チャプター分岐ダンジョン(運送ミッション）
					{
						if (PageModel.currentStage.Value != null && PageModel.selectedPartyNumber != null)
						{
							await StartDungeon();
						}
					}
					break;
				case QuestType.EventQuest:   // イベントクエスト
				case QuestType.DayOfWeekDungeon:   // デイリークエスト
				case QuestType.VersusNumbers:
					var currentQuest = PageModel.currentStage.Value;
					if (currentQuest != null && PageModel.selectedPartyNumber != null)
					{
						// itemRequire is the held quantity of the open item. itemNum stays 1 for
						// day-of-week dungeons and takes the first event value otherwise. If
						// UseKeyItemAsync declines, only the key button is re-enabled and no quest
						// starts.
						if (IsUseKeyQuest())
						{
							var itemRequire = GetOpenQuestItemNum();
							var itemNum = 1;
							var itemName = "";
							// Day-of-week dungeons read the item name from the day-of-week quest;
							// EventQuest and VersusNumbers read it from currentEventQuest.
							switch (questType)
							{
								case QuestType.DayOfWeekDungeon:
								{
                                    itemName = PageModel.currentDayOfWeekQuest.Value.QuestOpenItems.FirstOrDefault()?.Name;
                                    }
									break;
								default:
                                {
                                        itemNum = QuestService.Instance.GetEventQuestOpenItemNum(currentQuest.StageId).FirstOrDefault();
                                        itemName = PageModel.currentEventQuest.Value.QuestOpenItems.FirstOrDefault()?.Name;
                                }
									break;
							}

                            var isDayOfWeekDungeon = questType == QuestType.DayOfWeekDungeon;

                            var isUsable = await PageModel.UseKeyItemAsync(itemRequire, isDayOfWeekDungeon, itemName, itemNum);


                            if (isUsable)
							{
								await this.StartQuest();
							}
							else
							{
								this.useKeySallyButton.interactable = true;
							}
						}
						else
						{
							await StartQuest();
						}
					}
					break;
				case QuestType.Raid: // レイドクエスト
					// Raid quests always go through the raid confirm dialog; without a current
					// raid nothing starts and the buttons stay disabled.
					if (PageModel.currentRaidQuest.Value != null)
					{
						await this.ShowConfirmDialog();
					}
					break;
				default:
					break;
			}
		}

        /// <summary>
        /// スタミナ回復ダイアログの表示
        /// </summary>
        /// <param name="itemType"></param>
        /// <param name="required"></param>
        /// <returns></returns>
        private async Task ShowRecoveryItemDialogAsync(RecoveryItemType itemType, int required)
        {
            // Keeps the sally buttons disabled while the recovery panel is open. The shop is
            // loaded only after the panel closes and only if its shop callback set goToShop.
            this.InteractableSallyButton(false);

            var goToShop = false;
            await BattleMapStaminaRecoverPanel.ShowAsync(
                SceneModel,
                itemType,
                staminaRecoverPanelPrefab,
                required: required,
                goToShop: () =>
                {
                    goToShop = true;
                });

            if (goToShop)
            {
                await SceneModel.Loader.LoadShopAsync(SceneModel, ShopTabType.Stone, ExchangeType.Item);
            }

            this.InteractableSallyButton(true);
        }

		private async Task StartQuest()
		{
			// Disables the sally buttons and blocks the view before the server call.
			InteractableSallyButton(false);
			SceneModel.View.Block = true;

			var service = GeServerAgent.ServerProvider.Model.CommonQuest;
			var stage = PageModel.currentStage.Value;
			// A missing guest is sent as an empty key.
			var guestKey = PageModel.currentGuestSquad.Value != null ? PageModel.currentGuestSquad.Value.GetPrimaryKey() : "";
			var meal = PageModel.currentMeal.Value;

			var state = await service.StartQuest(stage, PageModel.selectedPartyNumber.Value.Value, guestKey, meal, false);

			// 料理情報を初期化する
			var isChapterDungeon = PageModel.SelectedQuestType == QuestType.ChapterDungeon;
			// For a chapter dungeon with no meal, or another quest whose meal quantity reads 0
			// after the start, currentMeal is cleared so that a used-up meal is not offered again.
			if ((isChapterDungeon && meal == null)
				|| (!isChapterDungeon && meal != null && PageModel.currentMeal.Value.Item.Quantity == 0))
			{
				PageModel.currentMeal.Value = null;
			}

			// Started loads the battle map and NeedRecoverStamina opens the recovery panel with
			// the stage's required stamina. DayUpdate pops two history entries and goes back, and
			// LimitEmpty pops one. Every unknown state shows a generic error.
			switch (state)
			{
				case QuestStartState.Started:
					await SceneModel.Loader.Load(SceneFlag.BattleMap);
					break;
				case QuestStartState.NeedRecoverStamina:
                    await ShowRecoveryItemDialogAsync(RecoveryItemType.Stamina, required: GeServerAgent.ServerProvider.Model.Quest.GetCurenntRequiredStamina(stage));
					break;
				case QuestStartState.DayUpdate:
					SceneModel.View.ShowMessageDialog("日付変更", "日付が変わりました。"
						, () =>
						{
							SceneModel.View.ViewLayerHistoryPop(2); // クエストの部隊選択画面まで戻る
							SceneModel.View.ViewLayerHistoryBack(); // 部隊選択を削除
						}, "閉じる");
					break;
				case QuestStartState.LimitEmpty:
					// The message changes with stage.IsLimited: limited stages mention the
					// specified area, the others only the challenge count.
					var message = stage.IsLimited() ? "指定の領域の挑戦回数が上限に達しています。\n挑戦回数は毎日AM5: 00にリセットされます。" : "挑戦回数の上限に達しています。\n挑戦回数は毎日AM5: 00にリセットされます。";

					SceneModel.View.ShowMessageDialog("挑戦回数の上限", message, () =>
					{
						SceneModel.View.ViewLayerHistoryPop(1); // クエストのマップ選択
						SceneModel.View.ViewLayerHistoryBack(); // マップ選択を削除
					}, "閉じる");
					break;
				case QuestStartState.UsableKeyExpired:
					SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。");
					break;
				default:
					SceneModel.View.ShowMessageDialog("エラー", "エラーが発生しました", () => { });
					break;
			}
		}

		/// <summary>
		/// Starts the raid with the selected party, points, meal and optional relief type, then
		/// acts on the result state; every exception is caught and sent to ExceptionHandler.
		/// </summary>
		private async Task StartRaidBattle(RaidReliefType? raidReliefType)
		{
			try
			{
				SceneModel.View.Block = true;

				var raidService = GeServerAgent.ServerProvider.Model.Raid;
				var raid = PageModel.currentRaidQuest.Value;

				var usePoint = PageModel.UseRaidPoint;
				var organizationNumber = PageModel.selectedPartyNumber.Value.Value;

				var meal = PageModel.currentMeal.Value;

				var result = await raidService.StartRaidBattle(raid, usePoint, organizationNumber, meal, raidReliefType);

				// エントリ-出来なかった場合は料理情報を初期化しておく
				if(meal != null && PageModel.currentMeal.Value.Item.Quantity == 0)
				{
					PageModel.currentMeal.Value = null;
				}

				switch (result.State)
				{
					case RaidBattleStartState.Started:
						await this.SceneModel.Loader.Load(SceneFlag.Battle);
						break;
					// Defeated and Expired pop one history entry, go back and update the active
					// raid icon from ExistActiveRaid. RaidFinished and RaidQuestStarted do the
					// same without the icon update.
					case RaidBattleStartState.Defeated:
						this.SceneModel.View.ShowMessageDialog("撃破", "レイドボスは撃破されました", () => {
                            this.SceneModel.View.ViewLayerHistories.Pop();
                            this.SceneModel.View.ViewLayerHistoryBack();
							PageModel.ActiveRaidInfoIco(result.ExistActiveRaid);
						}, "閉じる");
						break;
					case RaidBattleStartState.Expired:
						this.SceneModel.View.ShowMessageDialog("終了", "出現時間が終了しています", () => {
                            this.SceneModel.View.ViewLayerHistories.Pop();
                            this.SceneModel.View.ViewLayerHistoryBack();
							PageModel.ActiveRaidInfoIco(result.ExistActiveRaid);
						}, "閉じる");
						break;
					case RaidBattleStartState.KeyExpired:
						this.SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています", () => {; }, "閉じる");
						break;
					case RaidBattleStartState.RaidFinished:
                        this.SceneModel.View.ShowMessageDialog("終了", "召喚時間が終了しています", () => {
                            this.SceneModel.View.ViewLayerHistories.Pop();
                            this.SceneModel.View.ViewLayerHistoryBack();
                        }, "閉じる");
                        break;
					case RaidBattleStartState.RaidQuestStarted:
						this.SceneModel.View.ShowMessageDialog("確認", "該当のレイドが既に召喚されています", () => {
                            this.SceneModel.View.ViewLayerHistories.Pop();
                            this.SceneModel.View.ViewLayerHistoryBack();
						}, "閉じる");
						break;
				}
			}
			catch (Exception ex)
			{
				SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
			}
		}

        /// <summary>
        /// ミッション開始処理
        /// </summary>
        /// <returns></returns>
        protected async Task StartDungeon()
		{
			var sectionId = PageModel.currentStage.Value.SectionId;
			var sectionKey = DungeonService.Instance.GetSelectedSectionKey(sectionId);
			var canStart = false;

			if (skipSallyConfirm.isOn)
			{
				if (sectionKey == null)
				{
					SceneModel.View.ShowMessageDialog("出撃アイテム未設定", "出撃アイテムが設定されていません。");
				}
				else if (sectionKey.Item.Quantity < sectionKey.NeedQuantity)
				{
					SceneModel.View.ShowMessageDialog("出撃アイテム不足", "出撃アイテムが不足しています。");
				}
				else
				{
					canStart = true;
				}
			}

			if (canStart)
			{
				await StartQuest();
			}
			else
			{
				await ShowItemSelectDialog();
				InteractableSallyButton(true);
			}
		}

		/// <summary>
		/// The same four quest types that get a guest icon in SetIcon.
		/// </summary>
		private bool IsGuestSelectable()
		{
			switch (PageModel.SelectedQuestType)
			{
				case QuestType.Main:     // メインクエスト
				case QuestType.EventQuest:   // イベントクエスト
				case QuestType.DayOfWeekDungeon: // デイリークエスト
				case QuestType.VersusNumbers: // 対人数
					return true;
			}
			return false;
		}

		/// <summary>
		/// ゲスト部隊リスト
		/// </summary>
		protected List<GeServerAgent.Model.Entity.ViewModel.Quest.Battle.GuestSquadEntity> Guests = new List<GeServerAgent.Model.Entity.ViewModel.Quest.Battle.GuestSquadEntity>();

		#region UTILITY_METHODS
		/// <summary>
		/// 編成ダイアログの表示
		/// </summary>
		/// <param name="squadNumber">部隊編成で表示する部隊の部隊番号</param>
		/// <param name="slotNumber">部隊編成で表示する部隊のスロット番号</param>
		private async Task ShowEditDialog(int squadNumber, int slotNumber)
		{
			int partyNumber = PageModel.selectedPartyNumber.Value.Value;
			GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber = partyNumber;
			List<SquadEntity> squads = GeServerAgent.ServerProvider.Model.Party.GetSquads(partyNumber, true); // 自分のチーム

			await PartyEditDialog.ShowDialog(new PartyEditDialog.DialogArgs()
			{
				Squads = squads,
				InitialSquadNumber = squadNumber,
				InitialSlotNumber = slotNumber,
				OnEditFix = () =>
				{
					PageModel.RefreshPartySquadList.OnNext(Unit.Default);
				}
			}, this);

		}

		/// <summary>
		/// 守護神編成ダイアログの表示
		/// </summary>
		/// <param name="selectedGuardian">初期表示する守護神</param>
		private async Task ShowGuardianEditDialog(GuardianEntity selectedGuardian, SquadEntity squadEntity)
		{
			var prefabCache = SingletonMonoBehaviour<PartyPagePrefabCache>.Instance;
			var guardianIconListDialog = await prefabCache.DeployGuardianIconListEditDialog(this);

			guardianIconListDialog.FadeIn(new GuardianIconListEditDialog.ShowParameterType()
			{
				BaseGuardian = selectedGuardian,
				BaseSquadEntity = squadEntity,
				SquadNumber = squadEntity.SquadNumber,
				OnRefresh = async (icon) =>
				{
					try
					{
						SceneModel.View.NonAnimationBlock = true;
						long? guardianId = icon == null ? null : (long?)icon.Guardian.PlayerGuardianId;
						var squadNumber = guardianIconListDialog.GuardianListEditDialogPanel.CurrentSquadNumber.Value;

						// 指定した部隊に守護神を設定する
						await GuardianService.Instance.SetGuardian(PageModel.selectedPartyNumber.Value.Value, squadNumber, guardianId);
						await guardianIconListDialog.FadeOutAsync();

						// 表示を更新する
						PageModel.RefreshPartySquadList.OnNext(Unit.Default);
						SceneModel.View.NonAnimationBlock = false;
					}
					catch (Exception ex)
					{
						SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
					}
				}
			});
		}


        /// <summary>
        /// 出撃ボタンの表示、非表示を切り替える
        /// </summary>
        /// <param name="show"></param>
        protected void InteractableSallyButton(bool show)
		{
			this.sallyButton.interactable = show;
			this.useKeySallyButton.interactable = show;
		}
		#endregion
	}
}

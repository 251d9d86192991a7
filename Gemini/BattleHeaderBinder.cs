/*
 * Binds the battle map's top-right header. Outside raids it mirrors the coin and treasure counts
 * from the BattleModel streams into text and, one frame later, hands the icon positions (converted
 * to world space) to the battle view. In limited raids it shows a turn counter instead. The menu,
 * option and food buttons are made interactable only while the battle state is Command, Compute,
 * Link or Action. The menu dialog receives Exit as its exit callback; Exit confirms withdrawal,
 * sends the end request, plays a failure voice and moves the battle to the Exit state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Security;
using GeServerAgent.Utility;
using GeServerAgent;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Option;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Service;
using Gemini.Config;
using Gemini.Quest;
using Gemini.Resource.Cache;

namespace Gemini
{
    /// <summary>
    /// バトルマップの右上ヘッダー表示
    /// </summary>
	public class BattleHeaderBinder : DefaultBinder, IDeployerComponent {

	    /// <summary>
	    /// Its position is converted to world space one frame after binding and stored as the
	    /// battle view's GoldIconPosition.
	    /// </summary>
	    [SerializeField]
	    private Image coinIcon;

	    [SerializeField]
	    private Text coinText;

	    [SerializeField]
	    private Image treasureIcon;

	    [SerializeField]
	    private Text treasureText;

	    [SerializeField]
        private Button menuButton;

        [SerializeField]
        private Button optionButton;

	    /// <summary>
	    /// Shown only outside raids.
	    /// </summary>
	    [SerializeField]
	    private GameObject battleDropDetail;

	    [SerializeField]
	    private Button debugButton;

	    /// <summary>
	    /// Shown only in limited raids, where it also plays the turn animations pushed by the
	    /// battle model.
	    /// </summary>
	    [SerializeField]
	    private BattleTurnAnimationUi turnAnimationUi;
	    
	    [SerializeField]
	    private Image foodIconImage;
	    
	    [SerializeField]
	    private Button foodIconButton;
	    
	    [SerializeField]
	    private Text foodIconQuantityText;

	    /// <summary>
	    /// Visibility is first set by whether a QuestModel exists, then on every meal change.
	    /// </summary>
	    [SerializeField]
	    private GameObject foodIconObject; 

	    private ItemAbilityDetailDialog _cookingDetailDialog;

	    /// <summary>
	    /// Set to true only when a meal passes the display check and never set back to false here.
	    /// Once true, later battle-state changes also drive the food button's interactable flag.
	    /// </summary>
	    private bool isCurrentFood;

	    #region IDeployerComponent interface

	    public Transform GetTransform() {
	        return transform;
	    }

	    public SceneModel SceneModel { get; set; }
        /// <summary>
        /// Starts as an empty list. Unbind undeploys its entries and sets it to null.
        /// </summary>
        public List<IDeployableComponent> DeployedComponents { get; set; } = new List<IDeployableComponent>();

        #endregion
		
		/// <summary>
		/// バインディングを開始します
		/// </summary>
		/// <param name="model"></param>
		public override void Bind(SceneModel model) {
			// Stored first because Exit and the food long-click callback read SceneModel after
			// binding has finished.
			SceneModel = model;

			var battle = model.FindModel<BattleModel>();
			var quest = model.FindModel<QuestModel>();
	        // Raid mode comes from the server quest context, not from the scene's QuestModel.
	        var isRaid = ServerProvider.Model.Quest.Context.QuestType == QuestType.RAID;

	        battleDropDetail.SetActive(!isRaid);
	        turnAnimationUi.gameObject.SetActive(isRaid && RaidService.Instance.IsLimitedRaid());

	        if (!isRaid) {
	            // コインの変化バインディング
	            battle.OnCoins.Subscribe(x => {
	                    coinText.text = x.ToString();
	                })
	                .AddTo(Disposables);

	            // トレジャーの変化バインディング
	            battle.OnTreasures.Subscribe(x => {
	                    treasureText.text = x.ToString();
	                })
	                .AddTo(Disposables);

	            // Deferred by one frame, so the icon transforms are read after binding's frame
	            // rather than during it. This subscription is not added to Disposables.
	            Observable.NextFrame().Subscribe(a => {
	                    battle.View.GoldIconPosition = model.Camera.UiWorldToWorld(coinIcon.transform.position);
	                    battle.View.TreasureBoxIconPosition = model.Camera.UiWorldToWorld(treasureIcon.transform.position);
	            });
	        } else if (RaidService.Instance.IsLimitedRaid()) {
	            // The turn UI is given one less than the remaining turns. For example, 5 remaining
	            // turns shows 4.
	            this.turnAnimationUi.SetTurnNumber(((int) RaidService.Instance.Raid.SquadRemainingTurn) - 1);
	        }

	        // 戦闘フェーズでメニュー表示可能に
	        TutorialInfo.Instance.SwitchActivateButton(this.menuButton);
	        // While a tutorial is active, state changes are dropped, so the buttons keep what
	        // SwitchActivateButton set.
	        battle.OnState.Where(_ => !TutorialInfo.Instance.IsTutorialActive()).Subscribe(s => {
                    this.menuButton.interactable = this.optionButton.interactable = 
                        s == BattleLogicState.Command || s == BattleLogicState.Compute || s == BattleLogicState.Link || s == BattleLogicState.Action;
              
	                // フードアイコンボタンのインタラクティブ設定
	                if (isCurrentFood) {
	                    foodIconButton.interactable = s == BattleLogicState.Command ||
	                                                  s == BattleLogicState.Compute ||
	                                                  s == BattleLogicState.Link ||
	                                                  s == BattleLogicState.Action;
	                }
	            }).AddTo(Disposables);

	        // The animation runs as a side effect in Do. The empty Subscribe is what activates the
	        // stream.
	        battle.OnUiTurnAnimation
	            .Do(value => this.turnAnimationUi.Animation(value))
	            .Subscribe()
	            .AddTo(this.Disposables);
	        
			// メニュー表示用ボタンバインディング
			this.menuButton
                .OnClick(async a => {
                    // Set to true before the dialog is built, so the dialog arguments always carry
                    // true.
                    battle.Tutorial.IsPermissionRetire = true;
                    // Raids pass no acquired treasures and hide the material list. Exit is handed
                    // over as the dialog's exit callback.
                    await BattleMapMenuDialog.ShowDialog(new BattleMapMenuDialog.DialogArgs {
                        AcquiredTreasures = isRaid ? null : CommonQuestService.Instance.GetAcquiredTreasures(),
                        _isActiveActiveMaterialList = !isRaid,
                        onExit = Exit,
                        IsPermissionRetire = battle.Tutorial.IsPermissionRetire,
                        TotalTurn = battle.TotalTurn
                    }, this);
                });
            
            //オプションウィンドウ表示処理
            //オプションウィンドウを閉じる際に、バトルマップに設定の変更を反映する
            model.View.OnHideDialog
                .Where(x => x.args is OptionDialogArgs)
                .Subscribe(async _ => {
                    //テーブルデータ更新待ち
                    async Task action() {
                        // Waits until the view stops blocking, then reapplies the medal-type
                        // visibility from the current option data.
                        await new WaitWhile(() => model.View.Block);

                        var opt = OptionService.Instance.OptionData;
                        battle.View.ShowMedalType(opt.IsVisibleMedalTypeName);
                    }

                    await action();
                }).AddTo(this).AddTo(Disposables);

            //オプションボタン
            TutorialInfo.Instance.SwitchActivateButton(this.optionButton);
            // During a tutorial both buttons are greyed out. Otherwise only the option button is
            // reset to white and the menu button's colour is left unchanged.
            if (TutorialInfo.Instance.IsTutorialActive()) {
                optionButton.targetGraphic.color = ButtonColorConfig.DisableColor;
                menuButton.targetGraphic.color = ButtonColorConfig.DisableColor;
            } else {
                optionButton.targetGraphic.color = ButtonColorConfig.White;
            }
            this.optionButton.OnClick(a => { model.View.ShowDialog(new OptionDialogArgs()); });

	        var questModel = model.FindModel<QuestModel>();

	        // Captured once at bind time, so the meal subscription below never sees a later change
	        // to Retry.
	        var retry = QuestService.Instance.Context.Retry;
	        foodIconObject.SetActive(questModel != null);
	        questModel?.OnChangeMeal
	            .Subscribe(meal => {
	                var item = meal?.Item;
	                foodIconObject.gameObject.SetActive(item != null);
	                // Because && binds tighter than ||, this passes in two cases. The first is a
	                // meal with quantity above 0 when there is no retry or the retry uses a meal.
	                // The second is any non-null meal in a dungeon quest. For example, a retry
	                // with useMeal false and quantity 3 outside a dungeon falls through and hides
	                // the icon.
	                if (item != null && item.Quantity > 0 && (retry != null && (retry?.useMeal != true)) == false ||
	                    quest.SelectedQuestType == QuestType.DUNGEON && item != null) {
	                    foodIconObject.gameObject.SetActive(true);
	                    isCurrentFood = true;
	                    ItemUtil.LoadItemImage(foodIconImage, item);
	                    foodIconQuantityText.text = $"×{item.Quantity}";
	                    // The quantity text is filled in but kept hidden.
	                    foodIconQuantityText.gameObject.SetActive(false);
	                    return;
	                }

	                foodIconObject.gameObject.SetActive(false);
	            }).AddTo(this);

            foodIconButton.OnLongClick(async b => {
                // The detail dialog is deployed again on each long press and shows the meal item
                // current at that moment.
                _cookingDetailDialog = await SingletonMonoBehaviour<DialogPrefabCache>.Instance.DeployItemAbilityDetailDialog(this);
                    
                var parameter = new ItemAbilityDetailDialog.ShowParameter {
                    Item = questModel.OnChangeMeal.Value.Item,
                    OnSelectCallback =item => {
                        // Choosing an item replaces the quest's current meal with one built from
                        // it, which fires OnChangeMeal and refreshes the icon.
                        SceneModel.FindModel<QuestModel>().currentMeal.Value =
                            ItemService.Instance.MakeMeal(item);
                    }
                };
                _cookingDetailDialog.Show(parameter);
            });

            // The debug button is hidden on every bind.
            debugButton.gameObject.SetActive(false);
	    }

	    /// <summary>
	    /// クエストから退場
	    /// </summary>
	    /// <returns></returns>
	    protected async Task Exit() {
	        var battle = SceneModel.FindModel<BattleModel>();
	        var questType = ServerProvider.Model.Quest.Context.QuestType;
	        // Dungeons use their own pull-back dialog. Its confirm action saves battle settings,
	        // requests the pull-back and reloads the quest, and any failure goes to
	        // ExceptionHandler. The return skips the generic confirm dialog.
	        if (questType == QuestType.DUNGEON) {
	            await DungeonPullBackDialog.ShowDialog(new DungeonPullBackDialog.DialogArgs {
	                Title = "撤退",
	                RightFuncion = async () => {
	                    try {
	                        SceneModel.FindModel<BattleMapModel>().SaveBattleSettings();
	                        // 終了リクエスト
	                        await ServerProvider.Model.Dungeon.PullBackDungeonStage();
	                        // 中断再開
	                        await SceneModel.Loader.LoadQuestAsync(SceneModel, questType);
	                    } catch (Exception e) {
	                        ExceptionHandler.Instance.Handle(e);
	                    }
	                }
	            }, this);
	            return;
	        }

	        var message = "撤退するとクエスト報酬を獲得できず、\nスタミナが1消費されます。\n撤退しますか？";
	        // Raids replace the default quest message, which warns about stamina, with one about
	        // raid rewards and RP.
	        if (questType == QuestType.RAID) {
	            message = "撤退するとレイド報酬を獲得できず、\n消費したRPは回復しません。\n撤退しますか？";
	        }

	        // The cancel callback is empty, so declining only closes the dialog.
	        SceneModel.View.ShowConfirmDialog("撤退", message, async () => {
	            // Blocks input while the withdrawal request, voice and exit run, and is cleared
	            // once the battle state is Exit or a step fails.
	            SceneModel.View.NonAnimationBlock = true;
	            try {
	            // Raids withdraw through RaidService; every other quest type ends through
	            // QuestService.
	            if (questType == QuestType.RAID) {
	                await RaidService.Instance.WithdrawalRaidBattle();
	            } else {
	                await QuestService.Instance.EndState();
	            }

	            // Picks a random living character. The voice step is skipped when none is alive or
	            // the clip fails to load.
	            var character = RandomUtil.Pick(battle.Characters.Where(c => !c.IsDead));
	            if (character != null) {
	                var id = character.Entity.UnitId;
	                // Picks FAIL_1 or FAIL_2 with even odds. After playback starts, the code waits
	                // 1000 ms before continuing.
	                var voiceType = RandomUtil.Bool(0.5f) ? VoiceType.FAIL_1 : VoiceType.FAIL_2;
	                var clip = await VoiceSetting.CreateInstance(id.ToString(), voiceType).Preload();
	                if (clip != null) {
	                    var voiceController = Resource.Sound.VoiceManager.Instance.MakeVoiceController(clip);
	                    voiceController.Stoppable = false;
	                    voiceController.Play();
	                    await TaskUtil.Delay(1000);
	                }
	            }

	            // The friend-squad refresh is started without being awaited, so exit does not wait
	            // for it. Its errors are handled inside the callback.
	            Observable.ReturnUnit().Subscribe(async x => {
    
	                try {
	                    await FriendService.Instance.RefreshFriendSquads(true);
	                } catch (Exception e) {
	                    ExceptionHandler.Instance.Handle(e);
	                }
	            });

	            // Reached only if every awaited step above succeeded.
	            battle.State = BattleLogicState.Exit;
	            } finally {
	                SceneModel.View.NonAnimationBlock = false;
	            }
	        }, () => {
            }, null, null, true);
	    }

		/// <summary>
		/// バインディングを解除します
		/// </summary>
		public override void Unbind() {
	        // After undeploying, the list is set to null, so a second Unbind skips this block.
	        if (DeployedComponents != null) {
	            DeployedComponents.ForEach(c => c.Undeploy(false));
	            DeployedComponents = null;
	        }

	        base.Unbind();
		}
	}
}

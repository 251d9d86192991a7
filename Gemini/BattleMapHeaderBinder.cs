/*
 * Drives the battle map's top UI: the stage name, the menu and option buttons, the camera zoom
 * controls, the auto, speed and floor-auto controls, the meal icon and the HP panels that follow
 * each group. Bind only queues LoadAsync on the map preloader; LoadAsync then reads the scene's
 * BattleMapModel and QuestModel and wires each control through reactive subscriptions, most of
 * them collected in Disposables. Map state changes decide which buttons can be pressed, and the
 * zoom slider is the one value that pinch, buttons and camera zoom all pass through. Retreat runs
 * through Exit, scenario playback through PlayScenarioAsync, and the nested HpInfo moves each
 * panel over its group on every LateUpdate.
 */
using Gemini.Quest;
using Gemini.Resource.Cache;
using Gemini.Scenario;
using GeServerAgent.Model;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.Internal.Context;
using GeServerAgent.Security;
using static GeServerAgent.ServerProvider.Model;
using GeServerAgent.Utility;
using Newtonsoft.Json;
using static Gemini.ParagraphLayout;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using DungeonPullBackDialog = Gemini.DungeonPullBackDialog;

namespace Gemini
{
    /// <summary>
    /// バトルマップ画面上部バインダ
    /// </summary>
    public class BattleMapHeaderBinder : DefaultBinder, IDeployerComponent
    {
        [SerializeField] Text stageNameText;
        [SerializeField] Button menuButton;
        [SerializeField] Button optionButton;
        [SerializeField] Slider cameraZoomSlider;
        [SerializeField] Button cameraZoomInButton;
        [SerializeField] Button cameraZoomOutButton;
        [SerializeField] BattleMapHpInfo hpInfoPrefab;
        [SerializeField] RectTransform hpInfoContainer;
        [SerializeField] Toggle autoToggle;
        [SerializeField] Image autoPlayImage;
        [SerializeField] Image autoPauseImage;
        [SerializeField] Button speedButton;
        [SerializeField] Text speedButtonText;
        [SerializeField] GameObject fullAutoFilter;
        [SerializeField] Toggle fullAutoToggle;
        [SerializeField] Text fullAutoToggleText;
        [SerializeField] Button debugButton;
        [SerializeField] Image foodIconImage;
        [SerializeField] Button foodIconButton;
        [SerializeField] Text foodIconQuantityText;
        [SerializeField] GameObject foodIconObject;
        /// <summary>
        /// Holds the most recently deployed item detail dialog; each long press on the meal icon
        /// deploys a new one and overwrites this reference.
        /// </summary>
        ItemAbilityDetailDialog _cookingDetailDialog;

        public List<IDeployableComponent> DeployedComponents { get; set; } = new List<IDeployableComponent>();

        /// <summary>
        /// One entry per group that was alive when LoadAsync ran; groups that die later keep their
        /// entry and are still updated every frame.
        /// </summary>
        public List<HpInfo> hpInfoList = new List<HpInfo>();

        public Transform GetTransform()
        {
            return transform;
        }

        public SceneModel SceneModel { get; set; }

        /// <summary>
        /// Becomes true the first time a meal icon is shown and is not cleared anywhere here. Until
        /// then, state changes leave the meal button's interactable flag alone.
        /// </summary>
        bool isCurrentFood = false;

        public override void Bind(SceneModel model)
        {
            SceneModel = model;

            // The UI is not wired here; LoadAsync runs later, when the preloader works through its
            // queued loaders, so no control below responds before that.
            model.FindModel<BattleMapPreloader>().PushPreloader(async () =>
                await LoadAsync(model)
            );

            //ワイド画面
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                // On screens wider than the default aspect, the slider moves to a fixed local
                // position of (600, 65).
                cameraZoomSlider.transform.localPosition = new Vector2(600, 65);
            }
        }

        public Task LoadAsync(SceneModel model)
        {
            // LoadAsync does all its work synchronously by setting up subscriptions and returns an
            // already completed task.
            var map = model.FindModel<BattleMapModel>();


            stageNameText.text = map.Stage.CurrentState.Entity.StageName;

            //押下可否の確認
            map.OnState.Subscribe(s =>
            {
                // Menu and option can be pressed only in Ready or Run; any other state, such as
                // Goal or Confirm, disables them.
                menuButton.interactable = optionButton.interactable = s == BattleMapState.Ready || s == BattleMapState.Run;

                if (isCurrentFood)
                {
                    foodIconButton.interactable = s == BattleMapState.Ready || s == BattleMapState.Run;
                }
            }).AddTo(Disposables);

            UIButtonExtentions.OnClick(menuButton, async a =>
            {
                //チュートリアルの時メニューボタン押下しても何もしない
                if (TutorialInfo.Instance.IsTutorialActive())
                {
                    return;
                }

                //メニューボタン押下時、メニューダイアログを表示
                map.IsPermissionRetire = true;
                await BattleMapMenuDialog.ShowDialog(new BattleMapMenuDialog.DialogArgs()
                {
                    AcquiredTreasures = CommonQuestService.Instance.GetAcquiredTreasures(),
                    _isActiveActiveMaterialList = true,
                    onExit = Exit,
                    IsPermissionRetire = map.IsPermissionRetire,
                    TotalTurn = QuestService.Instance.Context.TotalTurn.Value
                }, this);
            });
            UIButtonExtentions.OnClick(optionButton, a =>
            {
                //設定ボタン押下時、OptionDialogを表示
                model.View.ShowDialog(new OptionDialogArgs());
            });

            //料理受け取りに纏わるものの初期化
            var food = model.FindModel<QuestModel>();
            // Read once, when LoadAsync runs; later meal changes still test this same retry
            // object.
            var retry = QuestService.Instance.Context.Retry;
            food.OnChangeMeal.Subscribe(meal =>
            {
                var i = meal?.Item;
                foodIconObject.gameObject.SetActive(i != null);
                // Effective rule: hide the icon when there is no item, the quantity is zero or
                // less, or a retry context exists with useMeal off, unless the quest is a dungeon
                // and an item exists. So a dungeon meal with quantity 0 still shows.
                if ((i == null ||
                    i.Quantity <= 0 ||
                    (retry != null && (retry == null || !retry.useMeal))) &&
                    (food.SelectedQuestType != QuestType.Dungeon || i == null))
                {
                    foodIconObject.gameObject.SetActive(false);
                    return;
                }
                foodIconObject.gameObject.SetActive(true);
                isCurrentFood = true;
                ItemUtil.LoadItemImage(foodIconImage, i);
                foodIconQuantityText.text = $"×{i.Quantity}";
                // The quantity text is filled in but then hidden, so only the item image is
                // visible.
                foodIconQuantityText.gameObject.SetActive(false);
            }).AddTo(this);
            UIButtonExtentions.OnLongClick(foodIconButton, async button =>
            {
                // A dialog is deployed on every long press; the item shown is whatever meal is
                // current at that moment.
                _cookingDetailDialog = await SingletonMonoBehaviour<DialogPrefabCache>.Instance.DeployItemAbilityDetailDialog(this, null);
                var param = new ItemAbilityDetailDialog.ShowParameter()
                {
                    Item = food.OnChangeMeal.Value.Item,
                    OnSelectCallback = item =>
                    {
                        // Choosing an item in the dialog makes it the quest's current meal through
                        // ItemService.MakeMeal.
                        SceneModel.FindModel<QuestModel>().currentMeal.Value = ItemService.Instance.MakeMeal(item);
                    }
                };
                _cookingDetailDialog.Show(param);
            });

            // カメラ制御に属するもの
            foreach (var group in map.UnitGroups.Where(g => !g.IsDead))
            {
                var hpInfo = new HpInfo(group, hpInfoPrefab, hpInfoContainer);
                // Only unit groups get a reference to their panel; enemy panels are held only in
                // hpInfoList.
                group.HpInfo = hpInfo.Panel;
                hpInfoList.Add(hpInfo);
            }
            foreach (var eg in map.EnemyGroups.Where(eg => !eg.IsDead))
            {
                hpInfoList.Add(new HpInfo(eg, hpInfoPrefab, hpInfoContainer));
            }

            this.LateUpdateAsObservable().Subscribe(_ =>
            {
                // LateUpdate is used so the panels follow positions after the frame's movement and
                // camera changes.
                hpInfoList.ForEach(i => i.Update(map));
            }).AddTo(Disposables);

            // On Goal or Confirm the whole HP container fades out through its CanvasGroup; the
            // empty subscriber only keeps the fade running.
            map.OnState
                .Where(s => s == BattleMapState.Goal || s == BattleMapState.Confirm)
                .SelectMany(_ =>
                    hpInfoContainer.GetComponent<CanvasGroup>().FadeTo(0, 1, TimeNode.UI)
                ).Subscribe(_ =>
                {

                }).AddTo(Disposables);

            TwoFingersZoomControl.Instance.ObserveDeltaFromLastFrame.Subscribe(delta =>
            {
                // Pinch deltas are added to the slider rather than to the camera, so Unity's
                // slider clamps them to its min/max before they reach the camera.
                cameraZoomSlider.value += delta;
            }).AddTo(Disposables);

            map.Camera.OnZoom.Subscribe(f =>
            {
                // The camera's own zoom changes are copied back into the slider so the slider
                // always shows the camera's current zoom.
                cameraZoomSlider.value = f;
            }).AddTo(Disposables);

            cameraZoomSlider.OnValueChangedAsObservable().Subscribe(value =>
            {
                // Each path (pinch, buttons, camera) ends here, so every slider change is applied
                // to the camera.
                map.Camera.Zoom = value;
            }).AddTo(Disposables);

            cameraZoomInButton.OnClickAsObservable().Subscribe(_ =>
            {
                SingletonMonoBehaviour<Gemini.Resource.Sound.AudioManager>.Instance.PlaySe(SystemSE.Button, 1f);
                // Each press moves the slider by 0.1, within the slider's range.
                cameraZoomSlider.value += 0.1f;
            }).AddTo(Disposables);
            cameraZoomOutButton.OnClickAsObservable().Subscribe(_ =>
            {
                SingletonMonoBehaviour<Gemini.Resource.Sound.AudioManager>.Instance.PlaySe(SystemSE.Button, 1f);
                cameraZoomSlider.value -= 0.1f;
            }).AddTo(Disposables);

            // オートON/OFF
            map.OnState.Subscribe(s => autoToggle.interactable = s == BattleMapState.Run).AddTo(Disposables);
            // Toggle on means playing: on=true sets Paused=false. The toggle can only be changed
            // while the state is Run.
            autoToggle.OnValueChangedAsObservable().Subscribe(b => map.Paused = !b).AddTo(Disposables);

            // 階層オート進行ON/OFF
            map.OnState.Subscribe(s => UpdateFullAutoToggle(s)).AddTo(Disposables);
            fullAutoToggle.OnValueChangedAsObservable().Subscribe(b => ToggleChangeFullAuto(map, b)).AddTo(Disposables);

            map.OnPaused.Subscribe(b =>
            {
                autoPlayImage.gameObject.SetActive(b);
                // The play icon shows while paused and the pause icon while running.
                autoPauseImage.gameObject.SetActive(!b);
            }).AddTo(Disposables);

            UpdateSpeedButton(map);
            // Both are run once by hand so the label and toggle are right before the first state
            // or speed change arrives.
            UpdateFullAutoToggle(map.State);
            map.OnSpeed.Subscribe(s => UpdateSpeedButton(map)).AddTo(Disposables);

            speedButton.OnClick(a =>
            {
                // Cycles through 1, 2, 3, 4: from 3 the test 3 > 3 fails and gives 4; from 4 it
                // wraps back to 1.
                map.Speed = map.Speed > 3f ? 1f : map.Speed + 1f;
            });

            debugButton.gameObject.SetActive(false);

            map.OnInvokeMethod.Subscribe(arg =>
            {
                if (arg == null)
                {
                    return;
                }

                // Looks up a public method of this binder by name; if none matches, method is null
                // and nothing is invoked.
                var method = GetType().GetMethod(arg.MethodName);
                var parameters =
                    (arg.ObjectType == null)
                        ? null
                        : new object[] { arg.ObjectType };
                method?.Invoke(this, parameters);
            }).AddTo(this).AddTo(Disposables);

            map.OnPlayScenario.Subscribe(async scenarioResourceId =>
            {
                // An empty scenario id ends the scenario at once, so the map is not left waiting
                // for a dialog that never opens.
                if (string.IsNullOrEmpty(scenarioResourceId))
                {
                    map.EndScenario();
                    return;
                }
                await PlayScenarioAsync(map, scenarioResourceId);
            }).AddTo(Disposables);

            return Task.CompletedTask;
        }

        void UpdateSpeedButton(BattleMapModel map)
        {
            // The speed is truncated for display, so 2.5 would show as ×2.
            speedButtonText.text = $"×{(int)map.Speed}";
        }

        void UpdateFullAutoToggle(BattleMapState s)
        {
            var commonQuest = QuestService.Instance.Context;
            // 迷宮以外は非表示
            fullAutoToggle.gameObject.SetActive(commonQuest.IsDungeonQuest && s == BattleMapState.Ready);
            // Outside Ready, the filter covers the area whenever floor full-auto is on in
            // BattleMapService.
            fullAutoFilter.SetActive(BattleMapService.Instance.FloorFullAuto && s != BattleMapState.Ready);
        }

        void ToggleChangeFullAuto(BattleMapModel map, bool isFullAuto)
        {
            // Changes made outside Ready are ignored, and the toggle text and map flag stay as
            // they were.
            if (map.State != BattleMapState.Ready)
            {
                return;
            }

            SingletonMonoBehaviour<Gemini.Resource.Sound.AudioManager>.Instance.PlaySe(SystemSE.Button, 1f);

            // ON/OFF表示
            map.IsFullAuto = isFullAuto;
            fullAutoToggleText.text = isFullAuto ? "ON" : "OFF";

            // ONにした時だけポップアップ
            if (isFullAuto)
            {
                SceneModel.View.ShowMessageDialog("階層オート進行", $"「階層オート進行」状態に変更しました。{Environment.NewLine}１階層クリアごとに自動で次の階層へ進行します。{Environment.NewLine}{Environment.NewLine}出撃後は「階層オート進行」状態を解除できません", () => { });
            }
        }

        /// <summary>
        /// Passed to the menu dialog as onExit; dungeon quests retreat through the pull-back
        /// dialog, all other quests through a confirm dialog.
        /// </summary>
        protected async Task Exit()
        {
            var map = SceneModel.FindModel<BattleMapModel>();
            // 撤退する
            if (QuestService.Instance.Context.QuestType == QuestType.Dungeon)
            {
                // The titled pull-back dialog, whose right button pulls back.
                await DungeonPullBackDialog.ShowDialog(new DungeonPullBackDialog.DialogArgs
                {
                    Title = "撤退",
                    RightFuncion = async () =>
                    {
                        try
                        {
                            await GeServerAgent.ServerProvider.Model.Dungeon.PullBackDungeonStage();
                            // Both calls sit in one try, so if the pull-back request throws, the
                            // quest scene is not loaded and the exception goes to
                            // ExceptionHandler.
                            await SceneModel.Loader.LoadQuestAsync(SceneModel,
                                GeServerAgent.ServerProvider.Model.Quest.Context.QuestType);
                        }
                        catch (Exception e)
                        {
                            SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                        }
                    }
                }, this);
            }
            else
            {
                SceneModel.View.ShowConfirmDialog("撤退", "撤退するとクエスト報酬を獲得できず、\nスタミナが1消費されます。\n撤退しますか？",
                    async () =>
                    {
                        // Input is blocked for the whole retreat sequence below, which ends by
                        // loading the quest scene.
                        SceneModel.View.Block = true;

                        map.SaveBattleSettings();

                        await QuestService.Instance.EndState();

                        // The retreat voice comes from the leader of a randomly picked living unit
                        // group, with each of the two voice lines at 50% chance.
                        var id = RandomUtil.Pick(map.UnitGroups.Where(ug => ug.IsAlive)).Leader.UnitId;
                        var voiceType = RandomUtil.Bool(0.5f) ? VoiceType.撤退1 : VoiceType.撤退2;
                        // The friend squad refresh starts without being awaited, so a failure
                        // there is handled on its own and does not stop the retreat.
                        Observable.ReturnUnit().Subscribe(async x =>
                        {
                            try
                            {
                                await FriendService.Instance.RefreshFriendSquads(true);
                            }
                            catch (Exception e)
                            {
                                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                            }
                        });
                        var clip = await VoiceSetting.CreateInstance(id.ToString(), voiceType).Preload();
                        if (clip != null)
                        {
                            var soundController = SingletonMonoBehaviour<Resource.Sound.VoiceManager>.Instance.MakeVoiceController(clip);
                            // The voice is made non-stoppable and given one second to play before
                            // the scene load starts.
                            soundController.Stoppable = false;
                            soundController.Play();
                            await TaskUtil.Delay(1000);
                        }

                        await SceneModel.Loader.LoadQuestAsync(SceneModel,
                            GeServerAgent.ServerProvider.Model.Quest.Context.QuestType);
                    },
                    () => { });
            }
        }

        public override void Unbind()
        {
            // Deployed components are undeployed before base.Unbind; the list is set to null so a
            // second Unbind skips this step.
            DeployedComponents?.ForEach(c => c.Undeploy(false));
            DeployedComponents = null;
            base.Unbind();
        }

        async Task PlayScenarioAsync(BattleMapModel map, string scenarioResourceId)
        {
            var _scenarioMainDialog = await SingletonMonoBehaviour<ScenarioDialogPrefabCache>.Instance
                .DeployScenarioMainDialog(this);
            // The view is unblocked so the scenario dialog can take input.
            SceneModel.View.Block = false;
            _scenarioMainDialog.Show(new ScenarioMainDialog.ShowParameterType(true)
            {
                ScenarioResourceId = scenarioResourceId,
                IsBackSceneFlag = true,
                IsTutorialFlag = false,
                OnScenarioEnd = async () =>
                {
                    // The null check and clearing make a repeated end callback hide the dialog
                    // only once, though EndScenario is still called each time.
                    if (_scenarioMainDialog != null)
                    {
                        _scenarioMainDialog.Hide();
                        _scenarioMainDialog = null;
                    }
                    map.EndScenario();
                }
            });
        }

        /// <summary>
        /// Pairs one HP panel instance with either a unit group or an enemy group; which
        /// constructor was used decides the behavior in Update.
        /// </summary>
        public class HpInfo
        {
            BattleMapHpInfo panel;
            BattleMapUnitGroup unitGroup;
            BattleMapEnemyGroup enemyGroup;
            RectTransform rectTransform;

            bool HasUnitGroup => unitGroup != null;

            public BattleMapHpInfo Panel => panel;

            public HpInfo(BattleMapUnitGroup unitGroup, BattleMapHpInfo prefab, RectTransform parent)
            {
                this.unitGroup = unitGroup;

                this.panel = UnityEngine.Object.Instantiate(prefab, parent);
                // Guests use balloon 5; other squads use SquadNumber - 1, so squad 1 gets balloon
                // 0.
                this.panel.SetBalloon(unitGroup.IsGuest ? 5 : unitGroup.SquadNumber - 1);
                this.panel.SetComponentActive(true, false);
                this.rectTransform = panel.GetComponent<RectTransform>();

                // Moved to first sibling so unit panels are drawn behind the panels added after
                // them, such as enemy panels.
                rectTransform.SetAsFirstSibling();
            }

            public HpInfo(BattleMapEnemyGroup enemyGroup, BattleMapHpInfo prefab, RectTransform parent)
            {
                this.enemyGroup = enemyGroup;

                this.panel = UnityEngine.Object.Instantiate(prefab, parent);
                this.panel.SetComponentActive(false, true);
                this.rectTransform = panel.GetComponent<RectTransform>();
            }

            public void Update(BattleMapModel map)
            {
                // The panel sits 2.8 world units above the group's position before it is projected
                // to UI space.
                var pos = new Vector3(0, 2.8f, 0);

                if (HasUnitGroup)
                {
                    pos += unitGroup.Node.transform.position;
                }
                else
                {
                    // Enemy panels follow the enemy's active flag and HP rate every frame; unit
                    // panels get neither here.
                    panel.gameObject.SetActive(enemyGroup.IsActive);
                    panel.SetHP(enemyGroup.HpRate);

                    pos += map.Resource.GetNodePosition(enemyGroup.NodePosition);
                }

                rectTransform.position = map.Model.Camera.WorldToUiWorld(pos);
                if (HasUnitGroup)
                {
                    // The waiting circle uses the node position without the 2.8 offset, so it sits
                    // at the unit rather than above it.
                    panel.SetWaitingCirclePosition(map.Model.Camera.WorldToUiWorld(unitGroup.Node.transform.position));
                    panel.ShowWaitingProgress(unitGroup.IsWaiting);
                    if (unitGroup.IsWaiting)
                    {
                        // Progress is updated only while the group is waiting; otherwise the
                        // indicator is just hidden.
                        panel.SetWaitingProgress(unitGroup.WaitingProgress);
                    }
                }
            }
        }
    }
}

/*
 * Displays one unit's detail panel: its name, element and rarity icons, a stand image, and three
 * tabs (profile, voice, episode) whose sub-panels are deployed on first selection and then reused.
 * OnDeploy builds the tab menu and wires the animation and SD buttons, so it must run before
 * SetUnit, SwitchButtonActive or Reset, which all touch the tab menu. DeployedPage should be set
 * before Bind, which positions icons from it and subscribes to the animation model's show and hide
 * signals. SetUnit reselects the profile tab, which runs UpdatePanel through the tab subscription,
 * then loads the stand image and refreshes the episode new icon.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// 図鑑のユニットの詳細パネルを表示するコンポーネント
    /// enitityを受け取り中身を反映するのみ
    /// </summary>
    public class PictureBookUnitMainPanel : DeployableComponentBase, IDetailComponent
    {
        /// <summary>
        /// These indexes match the tab label order given in OnDeploy and the Tab enum (Profile 0,
        /// Voice 1, Episode 2).
        /// </summary>
        private const byte VoiceTabIndex = 1;
        private const byte EpisodeTabIndex = 2;
        /// <summary>
        /// In seconds; used both as the OnClick throttle for the arrow buttons and as the cooldown
        /// that changeUnit adds to pushRest.
        /// </summary>
        private const float ChangeUnitInterval = 0.5f;
        private Button okButton;
        /// <summary>
        /// Created in OnDeploy and null before it.
        /// </summary>
        private HorizontalTabMenu _tabMenu;
        
        /// <summary>
        /// ボイスを再生するかどうか(プロフィールタブの)
        /// </summary>
        public bool ProfileVoiceEnabled { get; set; } = true;
        
        /// <summary>
        /// ユニットテキスト
        /// </summary>
        [SerializeField] private Text unitName;
        
        /// <summary>
        /// 属性アイコン
        /// </summary>
        [SerializeField] private Image elementalIcon;
        
        /// <summary>
        /// レアリティアイコン
        /// </summary>
        [SerializeField] private Image rarityIcon;
        
        /// <summary>
        /// プロフィールパネル
        /// </summary>
        [SerializeField] private PictureBookUnitProfilePanel profilePanelPrefab;
        
        /// <summary>
        /// ボイスパネル
        /// </summary>
        [SerializeField] private PictureBookUnitVoicePanel voicePanelPrefab;
        
        /// <summary>
        /// エピソードパネル
        /// </summary>
        [SerializeField] private PictureBookUnitEpisodePanel episodePanelPrefab;

        /// <summary>
        /// プロフィールパネル
        /// </summary>
        private PictureBookUnitProfilePanel _profilePanel;
        
        /// <summary>
        /// ボイスパネル
        /// </summary>
        private PictureBookUnitVoicePanel _voicePanel;
        
        /// <summary>
        /// エピソードパネル
        /// </summary>
        private PictureBookUnitEpisodePanel _episodePanel;
        
        /// <summary>
        /// アニメーションボタン
        /// </summary>
        [SerializeField] private Button animationButton;
        public Button AnimationButton => animationButton;
        
        /// <summary>
        /// SDボタン
        /// </summary>
        [SerializeField] private Button sdButton;
        public Button SDButton => sdButton;
        
        /// <summary>
        /// 着せ替えボタン
        /// </summary>
        [SerializeField] private Button changeClothButton;
        
        /// <summary>
        /// ひとつ前のユニットを表示するボタン
        /// </summary>
        [SerializeField] private Button previousButton;

        /// <summary>
        /// 次のユニットを表示するボタン
        /// </summary>
        [SerializeField] private Button nextButton;

        /// <summary>
        /// ひとつ前のユニットを表示するボタンのアクション
        /// </summary>
        public Action previousButtonOnClick;

        /// <summary>
        /// 次のユニットを表示するボタンのアクション
        /// </summary>
        public Action nextButtonOnClick;
        
        /// <summary>
        /// 現在選択されているユニット
        /// </summary>
        private UnitEntity selectedUnit;
        
        /// <summary>
        /// バリエーションNo
        /// </summary>
        private int variationNo = 0;

        /// <summary>
        /// ボタン押せるまでの残り時間
        /// </summary>
        private float pushRest;
        
        /// <summary>
        /// 立ち絵コンポーネント
        /// </summary>
        private StandImageDetailComponent _standImageDetailComponent;
        
        /// <summary>
        /// Read by ProfileIconChangePositionSystem during Bind and again by the hide handler when
        /// the animation layer closes, so the value current at that moment decides the return path.
        /// </summary>
        public PageType DeployedPage { get; set; }

        /// <summary>
        /// パネルのY座標
        /// </summary>
        private float tempPanelLocalY;

        /// <summary>
        /// 図鑑の場合はtemPanelLocalYを差し替える座標の数値がセットされているかどうか
        /// </summary>
        private bool isSavedPositionY = false;

        /// <summary>
        /// パネルのオフセット
        /// </summary>
        private const float PanelOffsetY = -35f;

        /// <summary>
        /// 図鑑から画面鑑賞にセットされるguestModeのIDisposble
        /// signalのdispose
        /// </summary>
        public IDisposable showAnimationLayer;

        /// <summary>
        /// 図鑑から画面鑑賞にセットされるguestModeのIDisposble
        /// hideのdispose
        /// </summary>
        public IDisposable backButtonControl;
        
        /// <summary>
        /// シーンモデル
        /// </summary>
        private SceneModel sceneModel;

        public override bool UseFrameWindow { get { return true; } }

        /// <summary>
        /// SceneModelから値をセットする
        /// </summary>
        /// <param name="model"></param>
        public void Bind(SceneModel model)
        {
            // Stored first because BindForOnClickButton looks up models through sceneModel.
            sceneModel = model;
            
            //Pageによってボタンの表示が違うので座標をセットしなおす(左右矢印の位置からアイコンの位置をセットしているので、矢印の配置を変えたときには座標を修正する必要あり)
            ProfileIconChangePositionSystem();
            
            //ボタンのコールバックをセット
            BindForOnClickButton();
            
            // A click passes two gates: the OnClick interval, then changeUnit's own check on stand
            // image opacity and pushRest.
            previousButton.OnClick(_ =>
            {
                // フェード処理中は連打をキャンセル
                changeUnit(previousButtonOnClick);
            }, ChangeUnitInterval);
                    
            nextButton.OnClick(_ =>
            {
                // フェード処理中は連打をキャンセル
                changeUnit(nextButtonOnClick);
            }, ChangeUnitInterval);

            // Bind can run more than once. Recording only on the first call keeps the offset from
            // piling up: with a local Y of 0 the first call stores -35, but after UpdatePanel has
            // moved the panel to -35 a second recording would store -70.
            if (!isSavedPositionY)
            {
                // Used by UpdatePanel on wide screens to place the panel.
                tempPanelLocalY = gameObject.transform.GetLocalY() + PanelOffsetY;
                //図鑑の場合はtemPanelLocalYを差し替える座標の数値がセットされているかどうか
                isSavedPositionY = true;
            }
        }

        /// <summary>
        /// SceneModelからボタンのコールバックをセットする
        /// </summary>
        public void BindForOnClickButton()
        {
            // animModel is captured by both handlers below and used whenever the signals fire.
            var animModel = sceneModel.FindModel<PictureBookAnimationModel>();
            // Earlier subscriptions are disposed first, so repeated Bind calls don't stack
            // handlers that would run each transition twice.
            this.showAnimationLayer?.Dispose();
            this.backButtonControl?.Dispose();
            // On show, the layer switch and Load run inside the 0.2-second screen mask callback.
            // AddTo(this) also ends the subscription with this component.
            this.showAnimationLayer = animModel.OnShowAnimationLayer.Subscribe(async _ =>
            {
                var task = sceneModel.View.DoOnScreeMaskAsync(0.2f, true, () =>
                {
                    sceneModel.View.LayerFlag = ViewLayerFlagName.PictureBookAnimation;
                    animModel.Load();
                });
                await task;
            }).AddTo(this);
            // On hide, the animation data is unloaded and the view returns the way it came. From
            // the picture book, it steps back and sets PictureBookModel.SelectedUnit to the unit
            // from the animation. From unit detail, it steps back and reopens the detail dialog
            // with redisplay set. Any other page only unloads.
            this.backButtonControl = animModel.OnHideAnimationLayer.Subscribe(async _ =>
            {
                var task = sceneModel.View.DoOnScreeMaskAsync(0.2f, true, () =>
                {
                    animModel.Unload();
                    switch (DeployedPage)
                    {
                        // 図鑑から遷移
                        case PageType.PictureBook:
                            sceneModel.View.ViewLayerHistoryBack();
                            sceneModel.FindModel<PictureBookModel>().SelectedUnit = animModel.Unit;
                            break;
                        // ユニット詳細から遷移
                        case PageType.UnitDetail:
                            sceneModel.View.ViewLayerHistoryBack();
                            sceneModel.View.ShowDialog(new DetailDialogArgs {redisplay = true});
                            break;
                    }
                });
                await task;
            }).AddTo(this);
        }

        /// <summary>
        /// ページのタイプによって属性やレアリティのアイコンの位置を修正する
        /// </summary>
        private void ProfileIconChangePositionSystem()
        {
            // The anchored positions are hard-coded. PictureBook places both icons 65 units
            // further right than UnitDetail (115 vs 50, 180 vs 115), because in UnitDetail the
            // arrows are hidden.
            switch (DeployedPage)
            {
                //図鑑で表示した場合
                case PageType.PictureBook:
                    previousButton.gameObject.SetActive(true);
                    nextButton.gameObject.SetActive(true);
                    elementalIcon.GetComponent<RectTransform>().anchoredPosition = new Vector2(115, -34);
                    rarityIcon.GetComponent<RectTransform>().anchoredPosition = new Vector2(180, -48);
                    break;
                 //ユニット詳細で表示した場合           
                case PageType.UnitDetail:
                    // 矢印は非アクティブ
                    previousButton.gameObject.SetActive(false);
                    nextButton.gameObject.SetActive(false); 
                    elementalIcon.GetComponent<RectTransform>().anchoredPosition = new Vector2(50, -34);
                    rarityIcon.GetComponent<RectTransform>().anchoredPosition = new Vector2(115, -45);
                    break;
            }
        }

        /// <summary>
        /// 連打しすぎると押せない
        /// </summary>
        /// <param name="action">アクション</param>
        private void changeUnit(Action action)
        {
            // A change happens only when the stand image is fully opaque, which excludes mid-fade,
            // and the cooldown has passed. Example: an accepted click at t=10.0 sets pushRest to
            // 10.5, a click at 10.3 is dropped, and one at 10.6 is accepted. Real time is used, so
            // timeScale has no effect. This needs SetUnit to have supplied the stand image
            // component.
            if (_standImageDetailComponent.StandImage.color.a >= 1 && 
                pushRest < Time.realtimeSinceStartup)
            {
                // The cooldown restarts even when no action is assigned.
                action?.Invoke();
                pushRest = Time.realtimeSinceStartup + ChangeUnitInterval;
            }
        }

        /// <summary>
        /// 入力用のメソッド
        /// ※派遣比較での表示の場合は表示できないボタンがある
        /// 1:アニメボタンとSDボタンを非表示にする判定
        /// 2:ボイスメニューとユニットエピソードメニューを非表示にする判定
        /// </summary>
        /// <param name="type"></param>
        public void SwitchButtonActive(DetailDataType type)
        {
            //Typeが派遣比較の場合(高速でユニットを切り替えたときに、ユニット情報はO.K.だがこちらが遅れてTypeがセットされるケースがあるので)
            animationButton.interactable = type != DetailDataType.VoteUnit;
            sdButton.interactable = type != DetailDataType.VoteUnit;
            // Only the voice and episode tabs are disabled for VoteUnit; the profile tab stays
            // available.
            _tabMenu.EnabledTab(VoiceTabIndex, type != DetailDataType.VoteUnit);
            _tabMenu.EnabledTab(EpisodeTabIndex, type != DetailDataType.VoteUnit);
        }
        
        /// <summary>
        /// Deploy時に発火
        /// </summary>
        /// <param name="deployer"></param>
        /// <param name="layoutOption"></param>
        /// <returns></returns>
        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            //タブ追加
            var tabMenu = await CommonComponentPrefabCache.Instance.DeployHorizontalTabMenu(this, new LayoutOption { MarginTop = 100, MarginLeft = 43});
            // Stored before Initialize and the subscription, since UpdatePanel and later calls
            // reach the menu through this field.
            _tabMenu = tabMenu;
            // The label order must match the Tab enum, because UpdatePanel casts the emitted index
            // to Tab.
            _tabMenu.Initialize(new List<string>{ "プロフィール", "ボイス", "エピソード" });
            // The handler is async, so its exceptions are caught here and passed to
            // ExceptionHandler rather than escaping the subscription.
            _tabMenu.OnActiveTabIndex.Subscribe(async index =>
            {
                try
                {
                    await UpdatePanel(index);
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.Handle(e);
                }
            });
            
            // The buttons pass selectedUnit as it is at click time, which is null until SetUnit
            // has received a unit.
            var animModel = this.SceneModel.FindModel<PictureBookAnimationModel>();
            
            animationButton.OnClick((button) =>
            {
                animModel.ShowAnimationLayer(selectedUnit, PictureBookAnimationModel.AnimationType.Emote);
            });

            sdButton.OnClick((button) =>
            {
                animModel.ShowAnimationLayer(selectedUnit, PictureBookAnimationModel.AnimationType.Spine);
            });
            
            // ワイド端末におけるユニット旺盛画面の調整
            if (Gemini.ScreenUtil.ScreenIsWiderAspectThanDefault()) {
                // On screens wider than the default aspect, the whole panel is rescaled;
                // UpdatePanel separately adjusts margins and Y for the same case.
                this.gameObject.transform.localScale = Gemini.ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }
        }
        
        /// <summary>
        /// 立ち絵デディコンポーネントとユニット情報のセット
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="type"></param>
        /// <param name="isVisibleCharacter"></param>
        /// <param name="standImageDetailComponent"></param>
        public async Task SetUnit(UnitEntity unit, DetailDataType type, bool isVisibleCharacter, StandImageDetailComponent standImageDetailComponent)
        {
            // Assigned before the null check, so even a null unit replaces the component that
            // changeUnit and OnDisable use.
            _standImageDetailComponent = standImageDetailComponent;
            
            if (unit == null)
            {
                // With a null unit, the previous unit and UI stay as they were and the tab reset
                // below is skipped.
                return;
            }

            selectedUnit = unit;
            
            unitName.text = unit.UnitName;
            var rarityIconSet = UnitIconResourceCache.Instance.UnitRarityIconSet;
            elementalIcon.sprite = unit.BattleAttribute.GetIcon();
            rarityIcon.sprite = unit.Rarity.GetIcon();
            // The rarity icon is resized to the new sprite's native size.
            rarityIcon.SetNativeSize();
           
            // Passing through -1, which UpdatePanel ignores, means the index always changes before
            // Profile is selected. The profile panel is therefore rebuilt for the new unit even if
            // it was already the active tab.
            _tabMenu.ActiveTabIndex = -1;
            _tabMenu.ActiveTabIndex = (byte)Tab.Profile;

            //立ち絵のセット
            if (null != _standImageDetailComponent)
            {
                // Unit data is identified by its UnitId and every other type by its PlayerUnitId.
                // The unit object itself is passed along only for VoteUnit and Unit.
                long selectedUnitId = type == DetailDataType.Unit ? unit.UnitId : unit.PlayerUnitId;
                
                //遺志のいるダイアログを作成
                var selfUnit = type == DetailDataType.VoteUnit || type == DetailDataType.Unit ? unit : null;
            
                // The stand image is shown only after its load has completed.
                await _standImageDetailComponent.LoadAsync(new DetailDialogArgs()
                {
                    dataType = type,
                    dataId = selectedUnitId,
                    unit = selfUnit
                });
                _standImageDetailComponent.gameObject.SetActive(true);
            }
            
            // This runs after the stand image load, using selectedUnit set above.
            await SetIsNew();
        }

        /// <summary>
        /// エピソードタブの新着アイコンを更新する
        /// </summary>
        private async Task SetIsNew()
        {
            // シナリオ取得
            var scenarios =
                await ScenarioService.Instance.GetUnitScenarios(selectedUnit.UnitId);
            // The new icon appears when at least one scenario is both new and released; an empty
            // list gives false.
            var isNew = scenarios.FindIndex(it => it.IsNew && it.IsReleased) >= 0;
            // Tabs are indexed by the Tab enum, matching the label order from OnDeploy.
            _tabMenu.Tabs[(int)Tab.Episode].setNewIcon(isNew);
        }

        /// <summary>
        /// 進化しているかどうか
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        private bool IsEvolvedUnit(UnitEntity unit)
        {
            var unitAlbum = UnitService.Instance.GetAlbum(unit.UnitId);
            // True once the album's uncap count has reached UnitService.EvolutionUncapCount.
            return UnitService.EvolutionUncapCount <= unitAlbum.UncapCount;
        }
        
        /// <summary>
        /// コンポーネント破棄
        /// </summary>
        public void Reset()
        {
            // -1 is ignored by UpdatePanel, so the deployed sub-panels keep their current
            // visibility; it clears the selection so the next selection of any tab counts as a
            // change.
            _tabMenu.ActiveTabIndex = -1;
            variationNo = 0;
            selectedUnit = null;
        }

        /// <summary>
        /// 名前のとおり
        /// </summary>
        private async Task UpdatePanel(int index)
        {
            // Negative indexes, such as the -1 used for resets, change nothing.
            if (0 <= index)
            {
                LayoutOption newPanelRect;
                
                // On wide screens, the panel is also moved to tempPanelLocalY on every tab change.
                // That value is 0 if Bind has not yet recorded it.
                if (ScreenUtil.ScreenIsWiderAspectThanDefault()) 
                {
                    newPanelRect =
                        new LayoutOption {MarginLeft = 40, MarginBottom = -145, Width = 755, StretchHeight = true};
                    this.gameObject.transform.localPosition = new Vector3(
                        this.gameObject.transform.GetLocalX(),
                        tempPanelLocalY,
                        this.gameObject.transform.GetLocalZ());
                }
                else 
                {
                    newPanelRect =
                        new LayoutOption {MarginLeft = 40, MarginTop = 185, MarginBottom = 40, Width = 755, StretchHeight = true};
                }
            
                var targetTab = (Tab)index;
                switch (targetTab)
                {
                    case Tab.Profile:
                        // Each sub-panel is deployed once with the rect chosen above, then reused;
                        // later rect choices do not reach an existing panel.
                        if (_profilePanel == null)
                        {
                            _profilePanel = await profilePanelPrefab.Deploy(profilePanelPrefab, this, newPanelRect);
                            // Copied only at deployment, so later changes to ProfileVoiceEnabled
                            // do not reach an already deployed profile panel.
                            _profilePanel.VoiceEnabled = ProfileVoiceEnabled;
                        }
                        _profilePanel.CreateProfiles(selectedUnit);
                        break;
                    case Tab.Voice:
                        if (_voicePanel == null)
                        {
                            _voicePanel = await voicePanelPrefab.Deploy(voicePanelPrefab, this, newPanelRect);
                        }
                        _voicePanel.CreateUnitVoices(selectedUnit);
                        break;
                    case Tab.Episode:
                        if (_episodePanel == null)
                        {
                            _episodePanel = await episodePanelPrefab.Deploy(episodePanelPrefab, this, newPanelRect);
                        }
                        await _episodePanel.CreateScenarios(selectedUnit);
                        // The callback is reassigned on each episode selection, so reading a
                        // scenario refreshes the episode tab's new icon.
                        _episodePanel.ReadScenario = async () => { await SetIsNew(); };
                        break;
                }

                // Only the selected tab's panel stays active. Panels not yet deployed are null and
                // skipped.
                _profilePanel?.gameObject.SetActive(targetTab == Tab.Profile);
                _voicePanel?.gameObject.SetActive(targetTab == Tab.Voice);
                _episodePanel?.gameObject.SetActive(targetTab == Tab.Episode);
            }
        }
        
        /// <summary>
        /// 画面が破棄された時に、表示しているパネルを破棄する
        /// </summary>
        public override void OnUndeploy()
        {
            // Only the references are cleared, so the next tab selection deploys fresh panels. The
            // animation subscriptions are disposed so their handlers no longer run.
            _profilePanel = null;
            _voicePanel = null;
            _episodePanel = null;
            this.showAnimationLayer?.Dispose();
            this.backButtonControl?.Dispose();
        }

        /// <summary>
        /// IDetailComponent用メソッド
        /// </summary>
        /// <param name="args"></param>
        public Task LoadAsync(DetailDialogArgs args) => Task.CompletedTask;

        /// <summary>
        /// IDetailComponent用
        /// </summary>
        /// <param name="visible"></param>
        public void SetVisible(bool visible)
        {
            // Hiding this panel triggers OnDisable, which also hides the stand image.
            gameObject.SetActive( visible );
        }

        /// <summary>
        /// IDetailComponent用
        /// </summary>
        /// <param name="editable"></param>
        public void SetEditable( bool editable ) { }

        /// <summary>
        /// 非表示になったときに立ち絵も非表示にする
        /// </summary>
        private void OnDisable()
        {
            // The stand image is not reactivated on enable; SetUnit reactivates it after loading.
            if( null != _standImageDetailComponent ) 
            {
                _standImageDetailComponent.gameObject.SetActive( false );
            }
        }
        
        public enum PageType
        {
            PictureBook,  // 図鑑から派遣されている
            UnitDetail,  // ユニット詳細から派遣されている
        }

        /// <summary>
        /// The order must match the tab labels in OnDeploy and the VoiceTabIndex and
        /// EpisodeTabIndex constants.
        /// </summary>
        private enum Tab
        {
            Profile,
            Voice,
            Episode,
        }
    }
}

/*
 * Shows a detail dialog for a unit, accessory or guardian on top of the page dialog layer. Bind
 * listens for show requests carrying DetailDialogArgs, for close, zoom and bring-to-front signals
 * from DetailModel, and for the footer back button. Each show calls DeployAsync, which hides the
 * page dialog panels on the first show of a session, pushes the args onto a history stack, builds
 * the frame window and then a tab menu whose contents depend on args.dataType. Back pops the
 * history and redeploys the previous args, or closes when one page is left. Content components are
 * created once and reused across pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using GeServerAgent.Security;
using Gemini.Resource.Cache;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class DetailLayer : DefaultBinder, IDeployerComponent
    {
        /// <summary>
        /// DeployAsync adds the frame window here on each deploy, and Undeploy calls Undeploy on
        /// every entry and then empties the list.
        /// </summary>
        public List<IDeployableComponent> DeployedComponents { get; set; } = new List<IDeployableComponent>();

        [SerializeField]
        private DetailFrameWindowPanel frameWindowPanelPrefab;

        [SerializeField]
        private StandImageDetailComponent standImageComponentPrefab;

        /// <summary>
        /// Shared by every unit tab and the guardian page; it is created once and hidden again for
        /// accessory pages.
        /// </summary>
        private StandImageDetailComponent _standImageComponent;

        [SerializeField]
        private NameDetailComponent nameComponentPrefab;

        [SerializeField]
        private PictureBookUnitMainPanel unitProfileComponentPrefab;

        [SerializeField]
        private UnitZoomPanel pictureBookZoomComponentPrefab;

        /// <summary>
        /// Created on the first zoom request and set back to null by Undeploy, so the next zoom
        /// after a close deploys a new panel.
        /// </summary>
        private UnitZoomPanel _pictureBookZoom;

        [SerializeField]
        private UnitStatusDetailComponent unitStatusComponentPrefab;

        [SerializeField]
        private UnitStatusMoreDetailComponent unitStatusDetailComponentPrefab;

        [SerializeField]
        private PictureBookGuardianAlbumPanel guardianAlbumComponentPrefab;

        [SerializeField]
        private PictureBookAccessoryAlbumPanel accessoryAlbumComponentPrefab;

        [SerializeField]
        private UnitAbilityDetailComponent unitAbilityComponentPrefab;

        [SerializeField]
        private UnitMedalDetailComponent unitMedalComponentPrefab;

        [SerializeField]
        private UnitRightDetailComponent unitRightComponentPrefab;

        [SerializeField]
        private Image footerBackgroundImage;

        [SerializeField]
        private Image footerBackButtonImage;

        [SerializeField]
        private Button footerBackButton;

        [SerializeField]
        private Image backGroundImage;

        [SerializeField]
        private GameObject footerMenu;

        /// <summary>
        /// Found by GetComponent on the first show; if it is absent, the background sprite is not
        /// loaded.
        /// </summary>
        private DetailPreloader _preloader;

        /// <summary>
        /// Instances created from the prefabs above on first need and kept for later pages; null
        /// means the component has not been created yet.
        /// </summary>
        private DetailFrameWindowPanel frameWindowPanel;
        private NameDetailComponent nameComponent;
        private UnitStatusDetailComponent unitStatusComponent;
        private UnitStatusMoreDetailComponent unitStatusDetailComponent;
        private UnitAbilityDetailComponent unitAbilityComponent;
        private UnitMedalDetailComponent unitMedalComponent;
        private UnitRightDetailComponent unitRightComponent;
        private PictureBookGuardianAlbumPanel guardianStatusComponent;
        private PictureBookAccessoryAlbumPanel accessoryStatusComponent;

        /// <summary>
        /// Tab menu of the latest deploy; DeployTabMenuPanel deactivates the previous one before
        /// fetching a new one.
        /// </summary>
        private TabMenuPanel tabMenuPanel;

        /// <summary>
        /// Args of each page opened in this session, with the current page on top; back navigation
        /// pops it and redeploys the new top.
        /// </summary>
        private Stack<DetailDialogArgs> detailArgsHistory = new Stack<DetailDialogArgs>();
        /// <summary>
        /// Page dialog panels that were active when the detail dialog first opened; they are hidden
        /// then and reactivated when the dialog closes.
        /// </summary>
        private List<DeployableComponentBase> savePageDialog = new List<DeployableComponentBase>();
        /// <summary>
        /// True while the back button is redeploying a previous page, so DeployAsync does not push
        /// that page again and further back presses are ignored until it finishes.
        /// </summary>
        private bool isBack = false;
        /// <summary>
        /// True once the page dialog panels have been hidden for the current session; reset on
        /// close.
        /// </summary>
        private bool isFirst = false;
        /// <summary>
        /// Invoked and cleared on the next back button press.
        /// </summary>
        public Action hidePageDialogViewLayer;
        private DetailModel detailModel;

        /// <summary>
        /// Tab data for one page: labels[i] names tab i, unitDetailContents[i] holds the components
        /// shown together for tab i, and contents lists every component that is hidden on a tab
        /// change.
        /// </summary>
        private class DeployedTabContents
        {
            public List<string> labels;
            public List<IDetailComponent> contents;
            public List<IDetailComponent[]> unitDetailContents;
        }

        public Transform GetTransform()
        {
            return transform;
        }

        public SceneModel SceneModel { get; private set; }

        /// <summary>
        /// Stores the scene model, registers LeavePage as DetailModel.activeDialog, and sets up the
        /// show, close, back, zoom and front handlers; the close, zoom and front subscriptions end
        /// with this object through AddTo(this).
        /// </summary>
        public override void Bind(SceneModel model)
        {
            this.SceneModel = model;
            var layer = GetComponent<ViewLayer>();
            detailModel = this.SceneModel.FindModel<DetailModel>();
            detailModel.activeDialog = LeavePage;

            model.View.OnShowDialog.Where(a => a.args is DetailDialogArgs).Select(a => a.args as DetailDialogArgs)
                    .Subscribe(async args =>
                    {
                        // Stays false while the dialog is open; the close handler sets it back to
                        // true.
                        detailModel.isViewDetailDialog = false;

                        // A redisplay only shows the layer again, leaving the deployed page and
                        // history as they are.
                        if (args.redisplay)
                        {
                            layer.Show();
                            return;
                        }

                        if (null == _preloader)
                        {
                            _preloader = GetComponent<DetailPreloader>();
                        }
                        if (null != _preloader)
                            backGroundImage.sprite =
                                await _preloader.background.Load(true);

                        var atlas = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas;
                        footerBackButtonImage.sprite = atlas.GetSprite("backButton");
                        // Hides the unit name and status components left from an earlier unit
                        // page, because the accessory page does not hide them itself; they are
                        // hidden only when both are active.
                        if (args.dataType == DetailDataType.PlayerAccessory)
                        {
                            if (this.nameComponent != null && this.nameComponent.isActiveAndEnabled
                                && this.unitStatusComponent != null && this.unitStatusComponent.isActiveAndEnabled)
                            {
                                this.nameComponent.gameObject.SetActive(false);
                                this.unitStatusComponent.gameObject.SetActive(false);
                            }
                        }

                        // Moving the layer to the end of its parent's children draws it above its
                        // siblings.
                        transform.SetAsLastSibling();
                        layer.Show();

                        // The async lambda passed to Subscribe runs as async void, so the
                        // try/catch is what routes a failed deploy to ExceptionHandler.
                        Observable.ReturnUnit()
                            .Subscribe(async _ =>
                            {
                                try
                                {
                                    await DeployAsync(args);
                                }
                                catch (Exception ex)
                                {
                                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
                                }
                            });
                    });

            // Closing ends the session: history and flags are reset, the layer is hidden and
            // deployed components are undeployed.
            var disposable = detailModel?.OnCloseDialogType
                .Subscribe(_ =>
                {
                    detailArgsHistory.Clear();
                    isBack = false;
                    isFirst = false;
                    layer.Hide();
                    Undeploy();
                    detailModel.isViewDetailDialog = true;
                })
                .AddTo(this);

            // Pops one page per press. For example, with history [A, B], B is popped and A
            // redeployed, leaving [A]; the next press closes the dialog.
            footerBackButton.OnCancel(async _ =>
            {
                hidePageDialogViewLayer?.Invoke();
                hidePageDialogViewLayer = null;

                // With one page or none left, the hidden page dialog panels are reactivated,
                // skipping any destroyed ones, and the close request goes through DetailModel so
                // the close handler above resets the state.
                if (detailArgsHistory.Count <= 1)
                {
                    foreach (var deployableComponentBase in savePageDialog)
                    {
                        if (deployableComponentBase != null)
                        {
                            deployableComponentBase.gameObject.SetActive(true);
                        }
                    }
                    savePageDialog.Clear();

                    isFirst = false;
                    detailModel.CloseDialog();
                }
                else if (detailArgsHistory.Count >= 2 && isBack == false)
                {
                    isBack = true;
                    detailArgsHistory.Pop();
                    await DeployAsync(detailArgsHistory.Peek());
                    var layerName = typeof(PageDialogViewLayer).Name;
                    // After the previous page is rebuilt, the page dialog layer is moved to the
                    // end of its parent's children.
                    SceneModel.Loader.GetComponentInParent<SceneRoot>().GetLayer(layerName).transform.SetAsLastSibling();
                }
            });

            var zoomSubscription = detailModel?.OnViewZoom
                .Subscribe(async entity =>
                {
                    // The zoom panel is deployed only on first use and reused for later zoom
                    // requests.
                    if (_pictureBookZoom == null)
                    {
                        _pictureBookZoom = await pictureBookZoomComponentPrefab
                            .Deploy<UnitZoomPanel>(pictureBookZoomComponentPrefab, this, new LayoutOption());
                    }

                    await _pictureBookZoom.Show(entity);
                })
                .AddTo(this);

            // Any bring-to-front signal moves this layer to the end of its siblings; the emitted
            // value is ignored.
            var frontSubscription = detailModel?.OnViewFront
                .Subscribe(_ =>
                {
                    transform.SetAsLastSibling();
                })
                .AddTo(this);
        }
        /// <summary>
        /// Subscriptions are not disposed here; those added with AddTo(this) follow this object's
        /// lifetime.
        /// </summary>
        public override void Unbind()
        {
            Undeploy();
        }
        /// <summary>
        /// Registered as DetailModel.activeDialog, this closes the dialog the same way as the back
        /// button when one page or none is left, and does nothing when more pages are in the
        /// history.
        /// </summary>
        private void LeavePage()
        {
            if (detailArgsHistory.Count <= 1)
            {
                foreach (var deployableComponentBase in savePageDialog)
                {
                    if (deployableComponentBase != null)
                    {
                        deployableComponentBase.gameObject.SetActive(true);
                    }
                }
                savePageDialog.Clear();

                isFirst = false;
                detailModel.CloseDialog();
            }
        }
        /// <summary>
        /// Builds one page: hides the page dialog panels on the first call of a session, records
        /// args in the history, deploys the frame window, then deploys the tab menu and its
        /// contents inside the frame.
        /// </summary>
        public async Task DeployAsync(DetailDialogArgs args)
        {
            var layerName = typeof(PageDialogViewLayer).Name;
            var dialogPanels = SceneModel.Loader.GetComponentInParent<SceneRoot>().GetLayer(layerName).GetComponentsInChildren<DeployableComponentBase>();
            // activeSelf tests only each panel's own flag, so only panels switched on themselves
            // are hidden and remembered for later reactivation.
            if (isFirst == false)
            {
                foreach (var deployableComponentBase in dialogPanels)
                {
                    if (deployableComponentBase.gameObject.activeSelf == true)
                    {
                        deployableComponentBase.gameObject.SetActive(false);
                        savePageDialog.Add(deployableComponentBase);
                    }
                }
                isFirst = true;
            }

            var model = this.SceneModel.FindModel<DetailModel>();
            // A back navigation redeploys an entry that is already on the stack, so it is not
            // pushed again.
            if (isBack == false)
            {
                detailArgsHistory.Push(args);
            }

            // Screens wider than the default aspect get a scaled footer shifted 2 units left.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                footerMenu.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                footerMenu.GetComponent<RectTransform>().anchoredPosition = new Vector2(-2, 0);
            }

            if (null == frameWindowPanel)
            {
                // The frame window is instantiated once under this layer and redeployed with a
                // fixed layout on every page.
                frameWindowPanel = Instantiate(frameWindowPanelPrefab, transform);
            }

            await frameWindowPanel.OnDeploy(this,
                new LayoutOption
                {
                    MarginLeft = 145,
                    Width = 842,
                    Height = 485,
                    UseCenterAnchor = true
                });

            frameWindowPanel.Refresh(FrameWindowType.LeftOnly);

            DeployedComponents.Add(frameWindowPanel);

            // isBack is cleared only after the tab contents are deployed, so it covers the whole
            // back redeploy.
            await DeployTabMenuPanel(frameWindowPanel, args);
            isBack = false;
        }

        /// <summary>
        /// Builds the tabs for unit data types. In the default case these are four tabs (status,
        /// status detail, medals, abilities) that share the stand image, with a profile tab added
        /// when the args allow it; profile-only mode yields just the profile tab.
        /// </summary>
        private async Task<DeployedTabContents> DeployPlayerUnitContentsAsync(DetailDialogArgs args)
        {
            // Units not owned by the player are shown read-only. Because args is kept in the
            // history, this change persists when the page is revisited.
            if (args.unit != null && !args.unit.IsPlayerOwnUnit)
            {
                args.editable = false;
            }

            await MakeStandImageComponent();
            // Profile-only pages create just the stand image and skip the status, medal, ability,
            // name and right-side components.
            if (args.isOnlyProfileTab == false)
            {
                await MakeOtherComponent(args.isMaxStatusCautionVisible);
            }

            // Hides the accessory album left from an earlier accessory page so it does not stay
            // under the unit tabs.
            if (accessoryAlbumComponentPrefab != null && accessoryStatusComponent != null)
            {
                accessoryStatusComponent.SetVisible(false);
                accessoryAlbumComponentPrefab.SetVisible(false);
            }
            if (!args.unit.IsPlayerOwnUnit)
            {
                SetNotPlayerUnitSetting();
            }

            if (unitRightComponent != null)
            {
                // Changing an accessory in the right-side panel reloads the ability component,
                // whose values depend on equipped accessories; both components are created
                // together in MakeOtherComponent.
                unitRightComponent.Panel.OnAccessoryChanged = async (unit) =>
                {
                    await unitAbilityComponent.Refresh();
                };
                unitRightComponent.Panel.SpineAnimationSortName = nameof(SortingLayerNameType.MiddleCanvas);
            }

            //コンポーネント作成
            var result = new DeployedTabContents();

            // Label order must match the order of unitDetailContents, because the selected tab
            // index picks the array of components to show.
            result.labels = new List<string>();
            if (args.isOnlyProfileTab == false)
            {
                result.labels.Add("ステータス");
                result.labels.Add("ステータス\n詳細");
                result.labels.Add("メダル");
                result.labels.Add("アビリティ");
            }

            // The stand image is always in contents, so every tab change hides it first and then
            // shows it again as part of the selected tab.
            result.contents = new List<IDetailComponent>
                {
                    _standImageComponent
                };
            if (args.isOnlyProfileTab == false)
            {
                result.contents.Add(nameComponent);
                result.contents.Add(unitStatusComponent);
                result.contents.Add(unitStatusDetailComponent);
                result.contents.Add(unitAbilityComponent);
                result.contents.Add(unitMedalComponent);
                result.contents.Add(unitRightComponent);
            }

            result.unitDetailContents = new List<IDetailComponent[]>();
            if (args.isOnlyProfileTab == false)
            {
                // Each array is the set shown for one tab, and the stand image appears in all of
                // them. For example, tab index 2 shows the medal component, the right-side panel
                // and the stand image.
                result.unitDetailContents = new List<IDetailComponent[]>
                    {
                        new IDetailComponent[]{unitStatusComponent, nameComponent, _standImageComponent},//ステータス
                        new IDetailComponent[]{unitStatusDetailComponent, _standImageComponent},//ステータス詳細
                        new IDetailComponent[]{unitMedalComponent, unitRightComponent, _standImageComponent},//メダル
                        new IDetailComponent[]{unitAbilityComponent, unitRightComponent, _standImageComponent},//アビリティ
                    };
            }

            LayoutOption opt;
            // The profile tab is built only for editable units or profile-only requests, with a
            // layout chosen by screen aspect.
            if (args.editable ||
                args.isOnlyProfileTab == true)
            {
                if (ScreenUtil.ScreenIsWiderAspectThanDefault())
                {
                    opt = new LayoutOption
                    {
                        MarginLeft = 238,
                        MarginTop = 95,
                        Width = 842,
                        Height = 540,
                        SpacingScrollbarForSide = 20,
                        UseFrameWindow = false
                    };
                }
                else
                {
                    opt = new LayoutOption
                    {
                        MarginLeft = 140,
                        Width = 842,
                        Height = 540,
                        SpacingScrollbarForSide = 20,
                        UseFrameWindow = false,
                        UseCenterAnchor = true
                    };
                }


                // isHideProfileTab is set by DeployTabMenuPanel for the quest party view;
                // profile-only mode overrides it.
                if (!args.isHideProfileTab || args.isOnlyProfileTab == true)
                {
                    // The profile panel is deployed anew on each page rather than cached, and it
                    // is active from the start only in profile-only mode. There it is tab 0,
                    // showing the profile and the stand image.
                    var unitProfileComponent = await DeployAsync(
                        unitProfileComponentPrefab, opt);
                    unitProfileComponent.DeployedPage = PictureBookUnitMainPanel.PageType.UnitDetail;
                    unitProfileComponent.ProfileVoiceEnabled = false;
                    unitProfileComponent.SwitchButtonActive(args.dataType);
                    unitProfileComponent.Bind(SceneModel);
                    await unitProfileComponent.SetUnit(args.unit, args.dataType, true, _standImageComponent);
                    result.labels.Add("プロフィール");
                    unitProfileComponent.gameObject.SetActive(args.isOnlyProfileTab);
                    result.contents.Add(unitProfileComponent);
                    result.unitDetailContents.Add(new IDetailComponent[]
                    {
                        unitProfileComponent,_standImageComponent
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Creates the stand image once, then on every call activates it and puts it at sibling
        /// index 2 under this layer, which sets its draw order among the deployed components.
        /// </summary>
        private async Task MakeStandImageComponent()
        {
            if (null == _standImageComponent)
            {
                _standImageComponent = await DeployAsync(standImageComponentPrefab,
                    new LayoutOption());
            }
            _standImageComponent.gameObject.SetActive(true);
            _standImageComponent.transform.SetSiblingIndex(2);
        }

        /// <summary>
        /// Creates each missing unit component, deactivated, through DeployAsync. It then sets the
        /// max-status caution from the args and moves the medal component to the end of the
        /// siblings so it draws above the others.
        /// </summary>
        private async Task MakeOtherComponent(bool isMaxStatusCautionVisible)
        {
            if (null == unitRightComponent)
            {
                unitRightComponent = await DeployAsync(unitRightComponentPrefab);
            }

            if (null == nameComponent)
            {
                nameComponent = await DeployAsync(nameComponentPrefab);
            }

            if (null == unitStatusComponent)
            {
                unitStatusComponent = await DeployAsync(unitStatusComponentPrefab);
            }

            if (unitStatusDetailComponent == null)
            {
                unitStatusDetailComponent = await DeployAsync(unitStatusDetailComponentPrefab);
            }

            if (null == unitAbilityComponent)
            {
                unitAbilityComponent = await DeployAsync(unitAbilityComponentPrefab,
                    new LayoutOption
                    {
                        SpacingScrollbarForSide = 20
                    });
            }

            if (null == unitMedalComponent)
            {
                unitMedalComponent = await DeployAsync(unitMedalComponentPrefab,
                    new LayoutOption
                    {
                        RectAsIs = true
                    });
            }
            unitStatusComponent.MaxStatusCautionIsVisible.gameObject.SetActive(isMaxStatusCautionVisible);
            unitMedalComponent.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Marks the status and right-side components as showing another player's unit. If the
        /// UnitControl content is still locked, it also hides the status lock panels and calls
        /// SwtichUnCapObect on the right-side component.
        /// </summary>
        private void SetNotPlayerUnitSetting()
        {
            if (unitStatusComponent != null)
            {
                unitStatusComponent.IsPlayerUnit = false;
            }

            if (unitRightComponent != null)
            {
                unitRightComponent.IsPlayerUnit();
            }

            if ((GeServerAgent.Model.Service.PlayerService.Instance.IsUnlockedContents(ContentsType.UnitControl)) == false)
            {
                if (unitStatusComponent != null)
                {
                    unitStatusComponent.LockPanelObject.gameObject.SetActive(false);
                    unitStatusComponent.WeaponLockPanelObject.gameObject.SetActive(false);
                }

                if (unitRightComponent != null)
                {
                    unitRightComponent.SwtichUnCapObect();
                }
            }
        }

        /// <summary>
        /// Builds the single status tab for guardians. The stand image is created and activated
        /// only when missing, then passed to the album panel for display.
        /// </summary>
        private async Task<DeployedTabContents> DeployGuardianStatusContentsAsync(DetailDialogArgs args)
        {
            if (null == _standImageComponent)
            {
                _standImageComponent = await DeployAsync(standImageComponentPrefab,
                    new LayoutOption());
                _standImageComponent.gameObject.SetActive(true);
                _standImageComponent.transform.SetSiblingIndex(2);
            }

            if (null == guardianStatusComponent)
            {
                guardianStatusComponent = await DeployAsync(guardianAlbumComponentPrefab,
                    new ListLayoutOption()
                    {
                        RectAsIs = true
                    });
            }

            var result = new DeployedTabContents();

            GuardianEntity guardian = null;
            // Guardian builds a guest guardian from dataId with plusValue, while the other type
            // reaching here, PlayerGuardian, looks up the player's own guardian by dataId.
            if (args.dataType == DetailDataType.Guardian)
            {
                guardian = GeServerAgent.Model.Service.GuardianService.Instance.MakeGuestGuardianEntity(args.dataId, 0, args.plusValue);
            }
            else
            {
                guardian = GeServerAgent.Model.Service.GuardianService.Instance.GetGuardian(args.dataId);
            }
            await guardianStatusComponent.Show(guardian, true, _standImageComponent);
            guardianStatusComponent.gameObject.SetActive(true);

            result.labels = new List<string>
            {
                "ステータス"
            };

            result.contents = new List<IDetailComponent>
                {
                    guardianStatusComponent
                };

            result.unitDetailContents = new List<IDetailComponent[]>
                {
                    new IDetailComponent[]{guardianStatusComponent}//ステータス
                };

            return result;
        }

        /// <summary>
        /// Builds the single status tab for accessories, hiding the stand image and creating the
        /// album panel once with a fixed layout.
        /// </summary>
        private async Task<DeployedTabContents> DeployAccessoryStatusContentsAsync(DetailDialogArgs args)
        {
            if (null != _standImageComponent)
            {
                _standImageComponent.gameObject.SetActive(false);
            }

            var opt = new ListLayoutOption
            {
                MarginLeft = 139,
                MarginTop = -280,
                Width = 844,
                Height = 538
            };

            if (null == accessoryStatusComponent)
            {
                accessoryStatusComponent = await DeployAsync(accessoryAlbumComponentPrefab, opt);
            }

            var result = new DeployedTabContents();

            AccessoryEntity accessory = null;
            // Accessory builds an accessory from dataId with plusValue; PlayerAccessory looks up
            // the player's accessory by dataId and playerUnitIdForAccessory.
            if (args.dataType == DetailDataType.Accessory)
            {
                accessory = AccessoryService.Instance.MakeAccessory(args.dataId, args.plusValue);
            }
            else
            {
                accessory = AccessoryService.Instance.GetPlayerAccessory(args.dataId, args.playerUnitIdForAccessory);
            }
            await accessoryStatusComponent.Show(accessory, true);
            accessoryStatusComponent.gameObject.SetActive(true);

            result.labels = new List<string>
            {
                "ステータス"
            };

            result.contents = new List<IDetailComponent>
                {
                    accessoryStatusComponent
                };

            result.unitDetailContents = new List<IDetailComponent[]>
                {
                    new IDetailComponent[]{accessoryStatusComponent}//ステータス
                };

            return result;
        }

        /// <summary>
        /// Deploys a prefab with this layer as deployer, using a default LayoutOption when none is
        /// given. The result is deactivated so callers and tab switching decide when it appears.
        /// </summary>
        private async Task<T> DeployAsync<T>(T prefab,
            LayoutOption layoutOption = null) where T : UnityEngine.Component, IDeployableComponent, IDeployerComponent
        {
            var component = await prefab.Deploy<T>(prefab, this, layoutOption ?? new LayoutOption());
            component.gameObject.SetActive(false);
            return component;
        }

        /// <summary>
        /// Cached content component fields are not reset here, so the next page reuses them.
        /// </summary>
        public void Undeploy()
        {
            foreach (var c in DeployedComponents)
            {
                c?.Undeploy();
            }

            DeployedComponents.Clear();

            _pictureBookZoom?.Undeploy();
            _pictureBookZoom = null;
        }

        /// <summary>
        /// Replaces the tab menu with a new one under the given deployer, placed first among its
        /// siblings, fills it with the labels for args.dataType and opens the tab at
        /// args.initializeTabindex.
        /// </summary>
        private async Task DeployTabMenuPanel(IDeployerComponent deployer, DetailDialogArgs args)
        {
            if (tabMenuPanel != null)
            {
                tabMenuPanel.gameObject.SetActive(false);
            }

            tabMenuPanel = await SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.DeployTabMenuPanel(deployer);
            tabMenuPanel.transform.SetAsFirstSibling();
            // Overwrites any isHideProfileTab value from the caller: the profile tab is hidden
            // exactly when the current view is the quest party view.
            args.isHideProfileTab = (this.SceneModel.View.CurrentFlagName == ViewLayerFlagName.QuestParty);

            DeployedTabContents tab = null;
            switch (args.dataType)
            {
                case DetailDataType.Unit:
                case DetailDataType.PlayerUnit:
                case DetailDataType.VoteUnit:
                    tab = await DeployPlayerUnitContentsAsync(args);
                    break;
                case DetailDataType.Accessory:
                case DetailDataType.PlayerAccessory:
                    tab = await DeployAccessoryStatusContentsAsync(args);
                    break;
                case DetailDataType.Guardian:
                case DetailDataType.PlayerGuardian:
                    tab = await DeployGuardianStatusContentsAsync(args);
                    break;
            }

            tabMenuPanel.Initialize(tab.labels, args.initializeTabindex);

            // Only player units get a tab switching handler here. It refreshes the unit from the
            // server model by PlayerUnitId, falling back to the old entity if the id is 0 or the
            // lookup finds nothing, then hides every content component and loads, sets editable
            // and shows each component of the chosen tab in array order.
            if (args.dataType == DetailDataType.PlayerUnit)
            {
                tabMenuPanel.OnTabIndex
                    .Subscribe(async (index) =>
                    {
                        // NonAnimationBlock is set for the whole switch and cleared after it,
                        // whether the loads succeed or throw.
                        this.SceneModel.View.NonAnimationBlock = true;
                        var pid = args.unit.PlayerUnitId;
                        if (pid != 0)
                        {
                            args.unit = GeServerAgent.ServerProvider.Model.Unit.GetUnit(pid) ?? args.unit;
                        }
                        try
                        {
                            foreach (var c in tab.contents)
                            {
                                c.SetVisible(false);
                            }
                            foreach (var c in tab.unitDetailContents[index])
                            {
                                await c.LoadAsync(args);
                                c.SetEditable(args.editable);
                                c.SetVisible(true);
                            }
                        }
                        catch (Exception e)
                        {
                            SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                        }
                        this.SceneModel.View.NonAnimationBlock = false;
                    })
                    .AddTo(Disposables);
            }
        }
        /// <summary>
        /// Forgets the remembered page dialog panels without reactivating them, so a later close
        /// leaves them hidden.
        /// </summary>
        public void SavePageDialogClear()
        {
            savePageDialog.Clear();
        }
    }
}

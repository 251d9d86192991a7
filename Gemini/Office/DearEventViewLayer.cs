/*
 * Drives the dear event main screen of the office page. On entry it deploys a unit list and a
 * command panel. Picking a unit in the list sets the active unit, which feeds the detail panel and
 * the command panel's episode and present buttons. Two reactive properties hold the shared state:
 * the mode controls panel visibility, and the active unit is cleared when the page is left. Page
 * entry installs a back action that returns from episode or present mode to unit selection. Page
 * leave drops the panel references, so the next layer entry deploys fresh panels.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Security;
using GeServerAgent.Utility;
using UniRx;
using UnityEngine;

namespace Gemini.Office
{
    public class DearEventViewLayer : PageViewLayerBase<OfficePageModel>
    {
        /// <summary>
        /// Sub-state of the screen. None marks a page that has not been entered yet or was left,
        /// and layer entry replaces it with UnitSelect.
        /// </summary>
        private enum Mode
        {
            None = 0,
            UnitSelect,
            EpisodeSelect,
            PresentSelect,
        }

        protected override UiSceneType? MySceneType => UiSceneType.DearEvent;
        protected override DestinationPageType MyPageType => DestinationPageType.DearEvent;

        [SerializeField] private DearEventCommandPanel dearEventCommandPanelPrefab;
        private DearEventCommandPanel _dearEventCommandPanel;

        [SerializeField] private DearEventUnitListPanel dearEventUnitListPanelPrefab;
        private DearEventUnitListPanel _dearEventUnitListPanel;
        
        [SerializeField] private DearUnitRarityIcon dearIcon;
        [SerializeField] private UnitRarityIconSet rarityIconSet;

        private Sprite characterImage { get; set; }
        /// <summary>
        /// Each change drives panel visibility through the subscriber set up in ViewLayerBind.
        /// </summary>
        private ReactiveProperty<Mode> _currentMode = new ReactiveProperty<Mode>();
        /// <summary>
        /// Holds the unit chosen in the list or returned by a gift. Null means nothing is selected,
        /// and the command panel is then told to hide its components.
        /// </summary>
        private ReactiveProperty<UnitEntity> _activeUnit = new ReactiveProperty<UnitEntity>();
        private long selectedId { get; set; }

        public override SceneFlag MySceneFlag => SceneFlag.DearEvent;
        public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.DearEventMain;

        protected override void ViewLayerBind(SceneModel model)
        {
            Initialize(model);

            // ReactiveProperty pushes its current value on subscribe, so this runs once at bind
            // time with None. None matches no case and leaves the panels untouched.
            _currentMode.Subscribe(mode =>
            {
                try
                {
                    switch (mode)
                    {
                        case Mode.UnitSelect:
                            _dearEventCommandPanel?.gameObject.SetActive(true);
                            _dearEventUnitListPanel?.gameObject.SetActive(true);
                            break;

                        // Episode and present modes hide both panels, and the back action set in
                        // OnEnterPage restores UnitSelect, which shows them again.
                        case Mode.EpisodeSelect:
                            _dearEventCommandPanel?.gameObject.SetActive(false);
                            _dearEventUnitListPanel?.gameObject.SetActive(false);
                            break;

                        case Mode.PresentSelect:
                            _dearEventCommandPanel?.gameObject.SetActive(false);
                            _dearEventUnitListPanel?.gameObject.SetActive(false);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // The error is logged and then rethrown into the observable stream.
                    GeLogger.Error(e);
                    throw;
                }
            }).AddTo(this);
            _activeUnit.Subscribe(unit =>
            {
                // Updates are ignored unless the main layer is the current one, so clearing the
                // unit from another layer does not touch the shared detail panel.
                if (SceneModel.View.CurrentFlagName == ViewLayerFlagName.DearEventMain)
                {
                    PageModel.UnitDetailPanel.Show(unit);
                    _dearEventCommandPanel?.ViewComponents(unit != null);
                }
            }).AddTo(this);
            // When a unit's parameters change, its row is refreshed and the list is rebuilt.
            PageModel.OnUnitParameterChanged.Subscribe(Unit =>
            {
                if (null != _dearEventUnitListPanel)
                {
                    var processed = false;
                    var filter = _dearEventUnitListPanel._listFilterComponent.CurrentPlayerDataFilterTypes;
                    _dearEventUnitListPanel.RefreshUnit(Unit);
                    _dearEventUnitListPanel.RefreshUnitList();
                    // If the current filter contains a rarity sort, the list is rebuilt once more.
                    // The processed flag ends the loop after the first rarity entry, so a filter
                    // with both RarityAsc and RarityDesc still causes only one extra rebuild.
                    if (filter != null)
                    {
                        foreach (var currentPlayerDataFilterType in filter)
                        {
                            if (processed)
                            {
                                break;
                            }
                                switch (currentPlayerDataFilterType)
                                {
                                    case PlayerDataFilterType.RarityAsc:
                                    case PlayerDataFilterType.RarityDesc:
                                        _dearEventUnitListPanel.RefreshUnitList();
                                        processed = true;
                                        break;
                                }
                        }
                    }
                }
            }).AddTo(this);
        }

        private void Initialize(SceneModel model)
        {
        }

        protected override Task OnEnterPage(bool isFirstEnter)
        {
            // Returns true when the back request is consumed by switching back to unit selection.
            // Any other mode returns false, leaving the request unhandled here.
            SceneModel.View.ContextBackAction = () =>
            {
                switch (_currentMode.Value)
                {
                    case Mode.EpisodeSelect:
                    case Mode.PresentSelect:
                        _currentMode.Value = Mode.UnitSelect;
                        return Task.FromResult(true);

                    default:
                        return Task.FromResult(false);
                }
            };

            return Task.CompletedTask;
        }

        protected override Task OnLeavePage()
        {
            // The unit is cleared before the panel reference, so the subscriber can still call
            // ViewComponents(false) on the command panel while the main layer is current.
            _activeUnit.Value = null;
            // Dropping the references makes the next OnEnterViewLayer deploy new panels. Resetting
            // the mode to None lets that entry set it back to UnitSelect.
            _dearEventUnitListPanel = null;
            _dearEventCommandPanel = null;
            _currentMode.Value = Mode.None;
            return Task.CompletedTask;
        }

        protected override async Task OnEnterViewLayer(bool isFirstEnter)
        {
            try
            {
                // Panels are deployed once per page visit. Later layer entries, such as returning
                // from the episode or present layer, reuse them along with the current selection.
                if (null == _dearEventCommandPanel)
                {
                    _dearEventCommandPanel = await dearEventCommandPanelPrefab.Deploy(dearEventCommandPanelPrefab,
                        this,
                        new LayoutOption()
                        {
                            MarginLeft = 840,
                            MarginBottom = 0,
                            UseBottomAnchor = true
                        });
                    // Both buttons act only when a unit is selected. The unit is first handed to
                    // DearEventPresentModel, and then the layer flag switches to the episode or
                    // present layer.
                    _dearEventCommandPanel.OnEpisodeButtonClick = () =>
                    {
                        if (_activeUnit.Value != null)
                        {
                            SceneModel.FindModel<DearEventPresentModel>().PushEpisodeButton(_activeUnit.Value);
                            SceneModel.View.LayerFlag = ViewLayerFlagName.DearEventEpisodeMain;
                        }
                    };
                    _dearEventCommandPanel.OnPresentButtonClick = () =>
                    {
                        if (_activeUnit.Value != null)
                        {
                            SceneModel.FindModel<DearEventPresentModel>().PushPresentButton(_activeUnit.Value);
                            SceneModel.View.LayerFlag = ViewLayerFlagName.DearEventPresentMain;
                        }
                    };
                }

                if (null == _dearEventUnitListPanel)
                {
                    _dearEventUnitListPanel = await dearEventUnitListPanelPrefab.Deploy(dearEventUnitListPanelPrefab, this,
                        new LayoutOption()
                        {
                            Width = 842,
                            Height = 520,
                            MarginTop = 48,
                            MarginLeft = 5,
                            UseCenterAnchor = true,
                        });
                    // List selection is the main source of the active unit, which in turn updates
                    // the detail panel and the command panel.
                    _dearEventUnitListPanel.OnUnitSelected = (unitEntity) =>
                    {
                        _activeUnit.Value = unitEntity;
                    };
                    // Awaiting the coroutine keeps this method from moving on until the list has
                    // been populated.
                    await StartCoroutine(_dearEventUnitListPanel.RefreshUnitListCoroutine());
                }

                // Only a fresh None state is moved to UnitSelect; a mode that is already set is
                // kept.
                if (Mode.None == _currentMode.Value)
                {
                    _currentMode.Value = Mode.UnitSelect;
                }

                // These subscriptions are made once and tied to this component's lifetime through
                // AddTo, so repeated entries do not stack handlers.
                if (isFirstEnter)
                {
                    var presentModel = SceneModel.FindModel<DearEventPresentModel>();
                    presentModel.OnGiftPresent.Subscribe(unit =>
                    {
                        // After a gift, the receiving unit becomes active and its row in the list
                        // is refreshed.
                        _activeUnit.Value = unit;
                        _dearEventUnitListPanel.RefreshSameUnit(unit);
                    }).AddTo(this);
                    presentModel.OnDetail.Subscribe(unit =>
                    {
                        // Opens an editable detail dialog keyed by the unit's player-unit id.
                        SceneModel.View.ShowDialog(new DetailDialogArgs()
                        {
                            dataId = unit.PlayerUnitId,
                            dataType = DetailDataType.PlayerUnit,
                            editable = true,
                        });
                    }).AddTo(this);
                }
            }
            catch (Exception e)
            {
                // Failures during deployment are logged and swallowed, so the detail panel below
                // is still updated with whatever unit is active.
                GeLogger.Error(e);
            }

            PageModel.UnitDetailPanel.Show(_activeUnit.Value);
        }

        protected override Task OnLeaveViewLayer()
        {
            _dearEventUnitListPanel?.OnLeaveViewLayer();
            // Leaving the layer hides the detail panel by passing null, while the panels and the
            // selection stay for the next entry.
            PageModel.UnitDetailPanel.Show(null);
            return Task.CompletedTask;
        }
    }
}

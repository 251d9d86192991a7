/*
 * Shows a scrollable list of event banners in a dialog, with two toggle tabs that switch between
 * held events and exchange events. Initialize builds the held list first and only then calls Bind,
 * whose tab subscription skips the property's current value so that first build is not repeated.
 * Each tab change destroys every existing icon and instantiates one per destination entity under
 * the scroll view's content. Clicking a held banner navigates through Destinate and then hides the
 * dialog, while clicking an exchange banner fades the dialog out and loads the shop.
 */
using Gemini.Resource.Cache;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Gemini.Raid;
using System;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Event;

namespace Gemini
{
    public class EventListPanel : DialogPanelBase<EventListDialog, EventListDialog.ShowParameterType>
    {
        [SerializeField] private Toggle heldEvent;
        [SerializeField] private Toggle exchangeEvent;
        [SerializeField] private Button closeButton;
        [SerializeField] private ScrollRect scrollView;
        [SerializeField] private EventListIcon eventListIconPrefab;
        [SerializeField] private Scrollbar scrollBar;

        enum TabType
        {
            Held,
            Exchange,
        }
        /// <summary>
        /// Icons currently under the scroll content; AddBanner and OnPanelUndeploy destroy every
        /// one before clearing the list, so it must hold only icons this panel instantiated.
        /// </summary>
        private List<EventListIcon> eventListIcons = new List<EventListIcon>();
        /// <summary>
        /// Starts at Held, its default value; a ReactiveProperty only notifies on a changed value,
        /// so selecting the tab that is already active does not rebuild the list.
        /// </summary>
        ReactiveProperty<TabType> OnActiveTabType = new ReactiveProperty<TabType>();
        public override bool UseDialogFrame => true;

        public async Task Initialize()
        {
            List<EventDestinationEntity> eventDestination = EventService.Instance.GetEventDestination(true);
            heldEvent.isOn = true;
            await AddBanner(eventDestination,true);
            // The scrollbar reset is deferred by one frame so it applies to the content after the
            // new icons have been added.
            Observable.ReturnUnit().DelayFrame(1).Subscribe(_ =>
                    {
                        scrollBar.value = 1;
                    });
            Bind();
        }

        private void Bind()
        {
            OnActiveTabType.SkipLatestValueOnSubscribe().Subscribe(async _type =>
            {
                // View animations stay blocked while the list is rebuilt, and the block is lifted
                // once the rebuild and the scroll reset have been scheduled.
                SceneModel.View.NonAnimationBlock = true;
                scrollView.enabled = true;
                // The Held tab passes true and the Exchange tab false, both to the service query
                // and to AddBanner, where the same flag picks the click behaviour.
                var isEvent = _type == TabType.Held;
                List<EventDestinationEntity> eventDestination = EventService.Instance.GetEventDestination(isEvent);
                await AddBanner(eventDestination,isEvent);
                Observable.ReturnUnit().DelayFrame(2).Subscribe(_ =>
                {
                    scrollBar.value = 1;
                });
                SceneModel.View.NonAnimationBlock = false;
            })
            .AddTo(this);
            
            closeButton.OnClick(_ =>
            {
                _parentDialog.FadeOut();
            });
        }

        public async Task AddBanner(List<EventDestinationEntity> eventDestination,bool isEvent)
        {
            // Returns once the loop ends: InitializeAsync is started for each icon but not
            // awaited, so icons may still be loading when the caller resets the scrollbar.
            var countBanner = eventDestination.Count;
            // New icons go under the content of the first ScrollRect found on this object or its
            // children.
            var Content = GetComponentInChildren<ScrollRect>().content.transform;
            eventListIcons.ForEach(i => Destroy(i.gameObject));
            eventListIcons.Clear();
            
            for (int i = 0; i < countBanner; i++)
            {
                var icon = Instantiate(eventListIconPrefab, Content);
                eventListIcons.Add(icon);
                var eventDest = eventDestination[i];
                icon.InitializeAsync(eventDest);
                // On the exchange tab only entities with an ExchangeId get a click handler; the
                // others are shown but do nothing when clicked.
                if (!isEvent)
                {
                    if (eventDest.ExchangeId.HasValue)
                    {
                        icon.IconButton.OnClick(async _ => {
                            // Looks up the exchange whose Id equals the entity's ExchangeId to get
                            // the ExchangeType that picks the shop page to load.
                            var exchangeEntity = ShopService.Instance.GetExchanges().Find(x => x.Id == eventDest.ExchangeId);
                            _parentDialog.FadeOut();
                            await SceneModel.Loader.LoadShopAsync(SceneModel, ShopTabType.Exchange,exchangeEntity.ExchangeType);
                        });
                    }
                }
                else
                {
                    icon.IconButton.OnClick(async _ => {
                        var pageDialogViewLayer = SingletonMonoBehaviour<DialogPrefabCache>.Instance.GetPageDialogViewLayer();
                        // Without a page dialog layer nothing happens and the dialog stays open;
                        // otherwise the navigation is awaited before the dialog is hidden.
                        if (pageDialogViewLayer == null) return;
                        await Destinate(eventDest,pageDialogViewLayer);
                        _parentDialog.Hide();
                    });
                }
            }
        }

        async Task Destinate(EventDestinationEntity entity, IDeployerComponent deployer)
        {
            // Reads the nullable DestinationPageType through .Value, so the entity must carry a
            // page type; page types not listed here fall through and nothing is opened.
            switch (entity.DestinationPageType.Value)
            {
                case DestinationPageType.Event:
                    await SceneModel.View.Events.ShowPanelEvent(deployer, entity.DestinationId);
                    break;
                case DestinationPageType.RaidEvent:
                    var eventView = SceneModel.View.Events;
                    RaidEvent.ShowParameter parameter = new RaidEvent.ShowParameter() {RaidEvent = RaidEventService.Instance.GetRaidEventEntity(entity.DestinationId)};
                    await eventView.ShowPanelRaidEvent(parameter, deployer);
                    break;
                case DestinationPageType.VoteEvent:
                    await SceneModel.View.Events.ShowPanelVoteEvent(deployer, entity.DestinationId);
                    break;
                case DestinationPageType.Quest:
                    // Set before loading so that the quest scene receives Extra as its initial
                    // quest type.
                    SceneModel.FindModel<QuestModel>().InitialQuestType = QuestType.Extra;
                    await SceneModel.Loader.Load(SceneFlag.Quest, true, null, null, false);
                    break;
                case DestinationPageType.SaintQuest:
                    await SceneModel.Loader.Load(SceneFlag.Fishing, true, null, null, false);
                    break;
            }
        }

        /// <summary>
        /// Resident共通のMonoBehaviourライフサイクル
        /// </summary>
        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption) { await Task.CompletedTask; }
        protected override void OnPanelUndeploy()
        {
            // Checks each gameObject because Unity reports destroyed objects as null, so icons
            // already destroyed elsewhere are skipped.
            eventListIcons.ForEach(i => { if (i.gameObject != null) { Destroy(i.gameObject); } });
            eventListIcons.Clear();
        }

        public void OnHeld()
        {
            // Only acts while the held toggle is on, so a call made as it turns off leaves the tab
            // unchanged.
            if (heldEvent.isOn) OnActiveTabType.Value = TabType.Held;
        }

        public void OnExchange()
        {
            // Same guard as OnHeld, for the exchange toggle.
            if (exchangeEvent.isOn) OnActiveTabType.Value = TabType.Exchange;
        }
        
    }
}

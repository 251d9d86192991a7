/*
 * Drives an event overview page that stays hidden until EventId gets a nonzero value with a known
 * overview. Each change first rebinds the buttons, then Initialized clears and refills the
 * background, overview and end-time texts and up to two gathering-item slots, and only then is the
 * panel shown. The overview's destination decides whether the item button opens the gacha or the
 * shop exchange. Its label and its one-item or two-item variant follow the gathering-item count,
 * which Bind and SetButton judge by the same rule. Other buttons open a detail dialog or jump to
 * the event quest list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
    public class EventPagePanel : DialogPanelBase<EventPageDialog, EventPageDialog.ShowParameterType>
    {
        /// <summary>
        /// The single-item area shows only for exactly one gathering item, and the top and bottom
        /// areas only for exactly two.
        /// </summary>
        [SerializeField]
        GameObject OneItemArea;
        [SerializeField]
        GameObject ItemTopArea;
        [SerializeField]
        GameObject ItemBottomArea;

        [SerializeField]
        Button OneItemButton;
        [SerializeField]
        Button TwoItemButton;

        [SerializeField]
        Button EventDetailButton;
        [SerializeField]
        Button EventStageButton;

        [SerializeField]
        Text OneItemButtonText;
        [SerializeField]
        Text TwoItemButtonText;
        [SerializeField]
        Text ItemEventDataText;
        [SerializeField]
        Text EventDataText;
        [SerializeField]
        Text EventOverViewText;

        [SerializeField]
        Transform OneItemTransform;
        [SerializeField]
        Transform TopItemTransform;
        [SerializeField]
        Transform BottomItemTransform;

        [SerializeField]
        Text OneItemText;
        [SerializeField]
        Text TopItemText;
        [SerializeField]
        Text BottomItemText;

        [SerializeField]
        Text OneItemQuantityText;
        [SerializeField]
        Text TopItemQuantityText;
        [SerializeField]
        Text BottomItemQuantityText;

        [SerializeField]
        Image BackGroundImage;

        /// <summary>
        /// Each detail-button click deploys a new dialog from this prefab, and only the latest one
        /// is kept in _eventDialog.
        /// </summary>
        [SerializeField]
        EventDetailDialog eventDialogPrefab;
        EventDetailDialog _eventDialog;

        /// <summary>
        /// Setting this drives the whole refresh. The value held when the subscription is made is
        /// skipped, so the initial 0 never triggers it.
        /// </summary>
        public ReactiveProperty<long> EventId = new ReactiveProperty<long>();
        public override bool UseDialogFrame
        {
            get { return false; }
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            gameObject.SetActive(false);

            RefreshPanel();

            EventId.SkipLatestValueOnSubscribe()
                .Subscribe(async _id =>
                {
                    // Zero and ids without an overview return early, leaving the panel as it was:
                    // hidden, or still showing the previous event.
                    if (_id == 0)
                    {
                        return;
                    }

                    EventQuestOverviewEntity overview = QuestService.Instance.GetEventOverview(_id);

                    if (overview == null)
                    {
                        return;
                    }

                    // Bind replaces the click handlers of the buttons on every id change.
                    Bind(_id, overview.Destination);

                    await Initialized(_id, overview);

                    gameObject.SetActive(true);
                });

            gameObject.transform.TryResizeForWiderScreenBasedOnWebGL();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Resets every text to empty and hides both item buttons and their labels. The item areas
        /// and data texts are set separately by Initialized.
        /// </summary>
        private void RefreshPanel()
        {
            EventDataText.text = string.Empty;
            EventOverViewText.text = string.Empty;
            OneItemText.text = string.Empty;
            TopItemText.text = string.Empty;
            BottomItemText.text = string.Empty;
            OneItemQuantityText.text = string.Empty;
            TopItemQuantityText.text = string.Empty;
            BottomItemQuantityText.text = string.Empty;
            OneItemButton.gameObject.SetActive(false);
            TwoItemButton.gameObject.SetActive(false);
            OneItemButtonText.gameObject.SetActive(false);
            TwoItemButtonText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clearing the listeners first stops handlers from stacking on each id change. With 0 or 1
        /// items the handler goes on OneItemButton, otherwise on TwoItemButton. A null destination
        /// also passes the None check and gets a handler whose click does nothing.
        /// </summary>
        private void Bind(long eventId, DestinationPageType? destination)
        {
            OneItemButton.onClick.RemoveAllListeners();
            TwoItemButton.onClick.RemoveAllListeners();
            EventDetailButton.onClick.RemoveAllListeners();
            EventStageButton.onClick.RemoveAllListeners();
            List<BaseItemEntity> itemList = QuestService.Instance.GetEventGatheringItem(eventId);
            if (destination != DestinationPageType.None)
            {
                Button button = itemList.Count() <= 1 ? OneItemButton : TwoItemButton;
                TransitionToUseItem(button, destination);
            }

            EventDetailButton.OnClick(async _ =>
            {
                // The detail dialog is parented to this panel and shown for EventId.Value as it
                // stands at click time.
                _eventDialog = await DialogComponentBase<EventDetailDialog.ShowParameterType>.DeployAsDialog<EventDetailDialog>(eventDialogPrefab, this);
                _eventDialog.Show(new EventDetailDialog.ShowParameterType()
                {
                    EventId = EventId.Value
                });
            });

            EventStageButton.OnClick(async _ =>
            {
                // Inside the quest scene only the next quest type is switched; elsewhere the quest
                // scene is loaded for event quests first. In both cases the bound event id is then
                // pushed to SetEventItemPanel and this dialog hides.
                QuestModel questModel = SceneModel.FindModel<QuestModel>();
                if (SceneModel.Loader.CurrentScene == SceneFlag.Quest)
                {
                    questModel.NextType.Value = QuestType.Event;
                }
                else
                {
                    await SceneModel.Loader.LoadQuestAsync(SceneModel, QuestType.Event);
                }

                questModel.SetEventItemPanel.OnNext(eventId);
                _parentDialog.Hide();
            });
        }

        /// <summary>
        /// The switch reads the captured destination. Cases other than Gacha and Shop return before
        /// Hide, so the dialog stays open.
        /// </summary>
        private void TransitionToUseItem(Button button, DestinationPageType? destination)
        {
            button.OnClick(async _ =>
            {
                switch (destination)
                {
                    case DestinationPageType.Gacha:
                        if (SceneModel.Loader.CurrentScene == SceneFlag.Gacha)
                        {
                            // Already in the gacha scene, the view jumps to the first gacha of the
                            // current list. First throws if that list is empty.
                            GachaPageModel gachaPageModel = SceneModel.FindModel<GachaPageModel>();
                            long id = gachaPageModel.CurrentGacha.GetGachaList().First().GachaViewSettingId;

                            gachaPageModel.gachaViewId.Value = id;
                        }
                        else
                        {
                            await SceneModel.Loader.LoadAsync(SceneModel, DestinationPageType.Gacha);
                        }
                        break;
                    case DestinationPageType.Shop:
                        // In the shop, the tab switches to Exchange, and the exchange type is
                        // Reprint for reprint events and Event otherwise, judged from
                        // EventId.Value at click time. Outside the shop, the shop scene is loaded
                        // with the same tab and type.
                        var shopPageModel = SceneModel.FindModel<ShopPageModel>();
                        if(SceneModel.Loader.CurrentScene == SceneFlag.Shop)
                        {
                            shopPageModel.TabMenu.CurrentTab = ShopTabType.Exchange;
                            if (!QuestService.Instance.IsReprintEvent(EventId.Value))
                            {
                                shopPageModel.changeExchangeType.Value = ExchangeType.Event;
                            }
                            else
                            {
                                shopPageModel.changeExchangeType.Value = ExchangeType.Reprint;
                            }
                            // The property returns to null right after, so it does not keep
                            // holding the exchange type between clicks.
                            shopPageModel.changeExchangeType.Value = null;
                        } else
                        {
                            if (!QuestService.Instance.IsReprintEvent(EventId.Value))
                            {
                                await SceneModel.Loader.LoadShopAsync(SceneModel, ShopTabType.Exchange, ExchangeType.Event);
                            }
                            else
                            {
                                await SceneModel.Loader.LoadShopAsync(SceneModel, ShopTabType.Exchange, ExchangeType.Reprint);
                            }
                        }
                        break;
                    default:
                        return;
                }
                _parentDialog.Hide();
            });
        }

        /// <summary>
        /// Rebuilds the page for one event and is called from the EventId subscription after Bind.
        /// The background sprite loads from Event/ plus the resource id. When that id is null the
        /// load is skipped and the previous sprite stays.
        /// </summary>
        public async Task Initialized(long eventId, EventQuestOverviewEntity overview)
        {
            RefreshPanel();

            if (overview.BackGroundResourceId != null)
                BackGroundImage.sprite =
                    await BackgroundImageSetting.CreateInstance("Event/" + overview.BackGroundResourceId).Load();

            if (overview.OverviewText != null)
            {
                string overviewText = overview.OverviewText.Replace("<br>", "\n");
                int overviewTextFontSize = EventOverViewText.fontSize;

                EventOverViewText.text = overviewText;
            }

            // The end-time text, empty when the overview has none, goes to ItemEventDataText when
            // there are items and to EventDataText otherwise; the other text is hidden.
            string dataText = String.Empty;

            if (overview.EndTimeText != null)
            {
                dataText = overview.EndTimeText;
            }

            List<BaseItemEntity> itemList = QuestService.Instance.GetEventGatheringItem(eventId);

            int itemCount = itemList.Count();

            // Counts other than 1 or 2 show no item area. With 3 items, for example, all three
            // areas hide while ItemEventDataText still shows.
            OneItemArea.gameObject.SetActive(itemCount == 1);
            ItemTopArea.gameObject.SetActive(itemCount == 2);
            ItemBottomArea.gameObject.SetActive(itemCount == 2);

            if (0 < itemCount)
            {
                ItemEventDataText.text = dataText;
                ItemEventDataText.gameObject.SetActive(true);
                EventDataText.gameObject.SetActive(false);
            }
            else
            {
                EventDataText.text = dataText;
                EventDataText.gameObject.SetActive(true);
                ItemEventDataText.gameObject.SetActive(false);
            }

            SetButton(itemCount, dataText, overview.Destination);
            SetItem(itemList);
        }

        /// <summary>
        /// None leaves both buttons hidden, as RefreshPanel set them. A count of 0 or 1 shows
        /// OneItemButton and 2 shows TwoItemButton. With 3 the label is written to
        /// TwoItemButtonText, but both buttons stay hidden. A null destination matches no case and
        /// shows the chosen button with an empty label.
        /// </summary>
        private void SetButton(int count, string dataText, DestinationPageType? destination)
        {
            if (destination == DestinationPageType.None)
            {
                return;
            }

            string setText = string.Empty;
            switch (destination)
            {
                case DestinationPageType.Gacha:
                    setText = "イベントガチャ";
                    break;
                case DestinationPageType.Shop:
                    setText = "交換所";
                    break;
            }
            Text text = count <= 1 ? OneItemButtonText : TwoItemButtonText;
            text.text = setText;
            OneItemButton.gameObject.SetActive(count <= 1);
            TwoItemButton.gameObject.SetActive(count == 2);
            OneItemButtonText.gameObject.SetActive(count <= 1);
            TwoItemButtonText.gameObject.SetActive(count == 2);
        }

        /// <summary>
        /// Icons made by InitializeItem are kept here so the next SetItem can destroy them before
        /// it adds new ones under the slot transforms.
        /// </summary>
        private readonly List<ItemIcon> _itemIcons = new List<ItemIcon>();

        private void SetItem(List<BaseItemEntity> items)
        {
            foreach (ItemIcon oldIcon in _itemIcons)
            {
                if (oldIcon != null)
                {
                    Destroy(oldIcon.gameObject);
                }
            }
            _itemIcons.Clear();

            // Only 1 or 2 items fill slots; 0 or more than 2 leave all slots empty, matching the
            // hidden areas.
            switch (items.Count())
            {
                case 1:
                    InitializeItem(items.First(), OneItemTransform, OneItemText, OneItemQuantityText);
                    break;
                case 2:
                    InitializeItem(items[0], TopItemTransform, TopItemText, TopItemQuantityText);
                    InitializeItem(items[1], BottomItemTransform, BottomItemText, BottomItemQuantityText);
                    break;
            }
        }

        /// <summary>
        /// Fills one slot's name and quantity texts and makes the icon under the slot transform. It
        /// tracks the icon for SetItem, enables long click and passes the item's StartAt and EndAt.
        /// </summary>
        public void InitializeItem(BaseItemEntity itemEntity, Transform itemIconTransform, Text itemNameText, Text itemQuantityText)
        {
            itemNameText.text = itemEntity.Name;
            itemQuantityText.text = itemEntity.Quantity.ToString();
            ItemIcon icon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(
                itemIconTransform,
                itemEntity,
                false,
                true
            );
            _itemIcons.Add(icon);
            icon.IsLongClickable = true;
            icon.SetLimitedDate(itemEntity.StartAt, itemEntity.EndAt);
            RectTransform iconRect = icon.gameObject.GetComponent<RectTransform>();
            float origW = iconRect.sizeDelta.x;     //アイテムアイコンの本来与えられているサイズを取得
            float origH = iconRect.sizeDelta.y;

            // The icon is scaled per axis to a 55 by 55 target. A 110 by 110 sizeDelta gives a
            // local scale of 0.5 each way, and a 100 by 50 one gives 0.55 and 1.1.
            float curW = 55;
            float curH = 55;

            //本来のサイズと表示したいイメージサイズから拡張値を取得する
            float scaleW = curW / origW;
            float scaleH = curH / origH;
            icon.gameObject.transform.localScale = new Vector2(scaleW, scaleH);
        }

        protected override void OnPanelUndeploy() { }
    }
}

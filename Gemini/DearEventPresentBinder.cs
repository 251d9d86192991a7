/*
 * Drives the page where the player gives friendship items to a selected unit. Model events set the
 * selected unit and redraw the panel. Entering the view layer builds an item list sorted by
 * effective value. Each icon click checks the friendship limit, may ask for confirmation, sends
 * the gift through UnitService, then plays effects and voice and shows result messages. The
 * selected unit, the pending scenario thresholds and the icon states are shared across these
 * steps, so a unit must be selected before the layer is entered. Tutorial hooks from the office
 * page model can take over the list and the episode button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Utility;
using UniRx;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using Gemini.Config;
using UnityEngine.UI;
using Gemini.Resource.Sound;
using Gemini.Tutorial;
using static Gemini.TimeNode;
using static Gemini.Resource.Cache.ListPrefabCache;
using Gemini.Resource;
using Gemini.Resource.Cache;

namespace Gemini
{
    public class DearEventPresentBinder : PageViewLayerBase<DearEventPresentModel>
    {
        [SerializeField] private DearEventPresentPanel _dearEventPresentPanel = null;
        [SerializeField] private Dropdown dropdown;
        /// <summary>
        /// Unit the page acts on. It is replaced by each model event and by the refreshed copy
        /// after a gift, and the list, gift and message code all read it.
        /// </summary>
        private UnitEntity selectedUnit;
        /// <summary>
        /// Friendship thresholds of the selected unit's scenarios that are not yet released. The
        /// list is rebuilt on each layer entry and pruned by GetGiftItemMessage, so each unlock is
        /// reported once.
        /// </summary>
        private List<int> scenarioFriendshipList;
        
        [SerializeField] private int listWidth = 509;

        [SerializeField] private int listMarginTop = 193;

        [SerializeField] private int listMarginBottom = 146;

        [SerializeField] private int listMarginLeft = 435;

        [SerializeField] private int listSpacingScrollbar = 10;
        
        /// <summary>
        /// Multiplier applied to an item's value when its gift type matches the unit's favorite
        /// type. It is used for sorting, the effect strength and the overflow check.
        /// </summary>
        private int friendshipGiftItemTypeMagnification = 2;

        protected override GeServerAgent.Model.Entity.Define.DestinationPageType MyPageType => DestinationPageType.DearEventPresent;

        public override SceneFlag MySceneFlag => SceneFlag.DearEvent;

        public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.DearEventPresentMain;

        protected override UiSceneType? MySceneType => UiSceneType.DearEvent;

        private ItemList _itemList;

        /// <summary>
        /// Recreated whenever OnPresent fires, which disposes anything previously added to it.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();
        
        protected override void ViewLayerBind(SceneModel model)
        {

            // The present event shows the panel with the true flag and resets the per-unit
            // disposables.
            PageModel.OnPresent.Subscribe(async (unit) => {
                {
                    selectedUnit = unit;
                    await _dearEventPresentPanel.UpdateStatus(unit, true);
                    disposables?.Dispose();
                    disposables = new();
                }
            }).AddTo(this);

            // Fired by GiftPresent after a successful gift. Besides redrawing the panel, it asks
            // the office page to refresh its unit list so the new friendship shows there too.
            PageModel.OnGiftPresent.Subscribe(async (unit) => {
                {
                    selectedUnit = unit;
                    await _dearEventPresentPanel.UpdateStatus(unit, true);
                    SceneModel.FindModel<Office.OfficePageModel>().DearEventUnitListRefresh();
                }
            }).AddTo(this);

            // The episode event shows the same panel with the false flag and leaves the
            // disposables as they are.
            PageModel.OnEpisode.Subscribe(async (unit) => {
                {
                    selectedUnit = unit;
                    await _dearEventPresentPanel.UpdateStatus(unit, false);
                }
            }).AddTo(this);

            // Emits the episode event for the current unit before switching the visible layer to
            // the episode view.
            _dearEventPresentPanel.EpisodeButton.OnClick(_ =>
            {
                PageModel.PushEpisodeButton(selectedUnit);
                SceneModel.View.LayerFlag = ViewLayerFlagName.DearEventEpisodeMain;
            },0.5f);

            _dearEventPresentPanel.DayOfWeekButton.OnClick(async _ =>
            {
                // The back action is registered before the daily page loads, so returning from it
                // reopens this page for the same unit through TransitionDearPresent.
                SceneModel.Loader.SetBackAction(async () =>
                {
                    await SceneModel.FindModel<DearEventPresentModel>().TransitionDearPresent(SceneModel, selectedUnit);
                });
                await SceneModel.Loader.LoadAsync(SceneModel, DestinationPageType.Daily);
            }, 0.5f);
            
            this.BindForTutorial(model);
        }

        protected override Task OnEnterPage(bool isFirstEnter)
        { 
            return Task.CompletedTask;
        }

        protected override Task OnLeavePage()
        {
            return Task.CompletedTask;
        }

        protected override async Task OnEnterViewLayer(bool isFirstEnter)
        {
            // The list is deployed once and reused on later entries; only its contents are
            // rebuilt.
            if (_itemList == null)
            {
                var option = new ListLayoutOption
                {
                    Width = listWidth,
                    MarginTop = 50,
                    MarginLeft = 428,
                    Height = 375,
                    SpacingScrollbarForSide =listSpacingScrollbar,
                    UseCenterAnchor = true,
                };
                _itemList = await ListPrefabCache.Instance.DeployItemList(_dearEventPresentPanel, option);

                // Screens wider than 17:8 move the list 30.5 down, and screens wider than only
                // 16:9 move it 30.5 up; other aspects keep the deployed position. The 17:8 test
                // must come first because any such screen is also wider than 16:9.
                if(ScreenUtil.ScreenIsWiderAspectThan(17, 8))
                {
                    _itemList.transform.localPosition = new Vector2(332, _itemList.transform.localPosition.y - 30.5f);
                }
                else if(ScreenUtil.ScreenIsWiderAspectThan(16, 9))
                {
                    _itemList.transform.localPosition = new Vector2(332, _itemList.transform.localPosition.y + 30.5f);
                }
            }
            
            _itemList.Clear();

            // Requires selectedUnit to have been set by one of the model events before this layer
            // is entered.
            var scenarios =
                await ScenarioService.Instance.GetUnitScenarios(selectedUnit.UnitId);
            scenarioFriendshipList = scenarios
                .Where(s => !s.IsReleased)
                .Select(s => s.Friendship)
                .ToList();

            // Items with no stock are skipped and the rest are sorted by effective value. A
            // favorite item of value 300 (counted as 600) therefore comes before a plain item of
            // value 500.
            var allFriendshipItems = ItemService.Instance.GetAllFriendshipItems();
            foreach (var item in allFriendshipItems.Where(item => item != null && item.Quantity > 0)
                         .OrderByDescending(item => GetItemValue(item)))
            {
                MakeIcon(item);
            }
            // Runs after every icon exists, so colors, interactivity and the hint text reflect the
            // current unit.
            RefreshAllIcons();

            // During the tutorial the episode button keeps whatever state it had, while the
            // day-of-week button is disabled.
            if (!TutorialInfo.Instance.IsTutorialActive())
            {
                _dearEventPresentPanel.EpisodeButton.interactable = true;
            }
            _dearEventPresentPanel.DayOfWeekButton.interactable = !TutorialInfo.Instance.IsTutorialActive();
            
            _itemList.ScrollToTop();
            
            // Tells the tutorial the present icons are in place; OnLeaveViewLayer sends false.
            SceneModel.FindModel<Office.OfficePageModel>().Tutorial.PresentBinder.DeployedPresentIcon(true);

        }

        /// <summary>
        /// Hidden items get no icon. The effect level is the effective value as a share of 10000 in
        /// whole percent, so a value of 300 gives 3 and anything under 100 gives 0.
        /// </summary>
        private void MakeIcon(FriendshipItemEntity item)
        {
            if (!item.IsShow()) return;
            var icon = _itemList.AddIcon(item);
            icon.UseFrameOnSelect = true;
            icon.ShowItemQuantity(true);
            icon.IsLongClickable = true;
            icon.ShowItemEffect(100 * GetItemValue(item) / 10000);
            if (IsFavoriteGift(item))
            {
                icon.ShowFavoliteIcon();
            }
            
            // All icons are disabled while the gift is handled, and RefreshAllIcons later
            // re-enables only the giftable ones. At or above the friendship limit no gift is
            // attempted and only a message is shown. With the auto toggle on, five items are
            // requested; otherwise one.
            icon.OnClick = async _ =>
            {
                try
                {
                    _itemList.Select(item);
                    SetAllIconsInteractable(false);
                    var friendshipPoint = UnitService.Instance.GetFriendshipPoint(selectedUnit.UnitId);
                    var friendshipPointLimit = UnitService.Instance.GetFriendshipPointLimit(selectedUnit.UnitId);
                    if (friendshipPoint < friendshipPointLimit)
                    {
                        var quantity = _dearEventPresentPanel.AutoSellToggle.isOn ? 5 : 1;
                        if (await Confirm(item, quantity, friendshipPoint, friendshipPointLimit))
                        {
                            await GiftItem(item, quantity);
                        }
                    }
                    else
                    {
                        await SceneModel.View
                            .ShowMessageDialogAsync(DearEventPresentBinderConfig.ConfirmationTitle,
                                DearEventPresentBinderConfig.ConfirmationDescription);
                    }
                    RefreshAllIcons();
                }
                catch (Exception e)
                {
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                }
            };
        }

        /// <summary>
        /// Returns true without a dialog when the gift does not overflow the remaining room;
        /// otherwise the player's answer decides.
        /// </summary>
        private async Task<bool> Confirm(FriendshipItemEntity item, int quantity, int point, int limit)
        {
            return !IsOverflown(item, quantity, limit - point) || await SceneModel.View
                .ShowConfirmDialogAsync(DearEventPresentBinderConfig.ItemConfirmationTitle, DearEventPresentBinderConfig.ItemConfirmationDescription);
        }

        /// <summary>
        /// The request is clamped to the stock held, so asking for 5 with 3 owned sends 3. The
        /// friendship before the gift is kept so it can be compared with the refreshed unit when
        /// choosing the effect.
        /// </summary>
        private async Task GiftItem(FriendshipItemEntity item, int quantity)
        {
            quantity = Mathf.Min(quantity, item.Quantity);
            if(quantity <= 0)
            {
                GeLogger.Error($@"invalid giftQuantity");
                return;
            }

            var friendshipPoint = UnitService.Instance.GetFriendshipPoint(selectedUnit.UnitId);
            UseFriendShipItemResultEntity useResult = null;

            if (TutorialInfo.Instance.IsTutorialActive())
            {
                useResult = await UnitService.Instance.GiftItemForTutorial(selectedUnit.UnitId, item.Id, quantity);
            }
            else
            {
                useResult = await UnitService.Instance.GiftItem(selectedUnit.UnitId, item.Id, quantity);
            }

            // An expired item only shows a message; the stock and the unit stay as they were.
            if (useResult.ItemUsageState == ItemUsageState.TimeOver)
            {
                SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。");
            }
            else
            {
                // Stock is reduced by the amount the server reports as used, not the amount
                // requested. The unit is fetched again so later steps see the new friendship, and
                // GiftPresent triggers the OnGiftPresent subscription.
                item.Quantity -= useResult.UseItemQuantity;
                selectedUnit = UnitService.Instance.GetUnit(selectedUnit.PlayerUnitId);
                PageModel.GiftPresent(selectedUnit);
                SingletonMonoBehaviour<VoiceManager>.Instance.StopVoice();
                VoiceSetting.CreateInstance(selectedUnit.UnitId.ToString(), VoiceType.Present).PlayVoice();

                var effectTime = ShowIncreaseFriendshipPointEffect(selectedUnit.Friendship,friendshipPoint); 
                // Waits for the returned effect duration before hiding the max particle and
                // showing any result message.
                await TimeNode.UI.Wait(effectTime);
                _dearEventPresentPanel.HideDearMaxParticle();

                // A null gem count is treated as zero.
                var messages = GetGiftItemMessage(useResult.FreeGems ?? 0);
                if (messages != null)
                {
                    SceneModel.View.ShowImportantMessageDialog(messages[0], messages[1]);
                }
            }
        }

        /// <summary>
        /// Returns a title and description pair, or null when there is nothing to report. With
        /// thresholds [3000, 6000] and friendship now 4500, an episode counts as released and the
        /// list becomes [6000], so the next gift does not report it again. Gems take priority;
        /// without gems, friendship above 10000 selects the character episode texts.
        /// </summary>
        string[] GetGiftItemMessage(int gems)
        {
            var isEpisodeReleased = scenarioFriendshipList.Any(p => p <= selectedUnit.Friendship);
            scenarioFriendshipList = scenarioFriendshipList.Where(p => p > selectedUnit.Friendship).ToList();

            if (gems > 0)
            {
                if (isEpisodeReleased)
                {
                    return new string[]
                    {
                        DearEventPresentBinderConfig.GemReceiveAndEpisodeOpenTitle,
                        DearEventPresentBinderConfig.GetGemReceieveAndEpisodeOpenDescription($"{gems}")
                    };
                }
                else
                {
                    return new string[]
                    {
                        DearEventPresentBinderConfig.GemReceiveTitle,
                        DearEventPresentBinderConfig.GetGemReceiveDescription($"{gems}")
                    };
                }
            }
            else if (isEpisodeReleased)
            {
                if (selectedUnit.Friendship > 10000)
                {
                    return new string[]
                    {
                        DearEventPresentBinderConfig.CharacterEpisodeOpenTitle,
                        DearEventPresentBinderConfig.CharacterEpisodeOpenDescription
                    };
                }
                else
                {
                    return new string[]
                    {
                        DearEventPresentBinderConfig.EpisodeOpenTitle,
                        DearEventPresentBinderConfig.EpisodeOpenDescription
                    };
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 親愛度上昇時の演出。経過時間を戻り値で返す
        /// </summary>
        private float ShowIncreaseFriendshipPointEffect(int currentPoint,int prevPoint)
        {
            // The 15000 crossing is checked first, so going from 9000 to 16000 plays only the
            // 15000 effect. Going from 9800 to 10200 plays the 10000 effect, and any other change
            // plays the normal particle for 0.5 seconds.
            int maxFriendshipPoint = 15000;
            int incMaxFriendshipPoint = 10000;
            
            //150%以上なら15000の演出
            if (prevPoint < maxFriendshipPoint &&  maxFriendshipPoint <= currentPoint)
            {
                _dearEventPresentPanel.PlayDearMaxParticle(maxFriendshipPoint);
                return _dearEventPresentPanel.DearAnimeTime;
            }
            else if (prevPoint < incMaxFriendshipPoint &&  incMaxFriendshipPoint <= currentPoint)
            {
                _dearEventPresentPanel.PlayDearMaxParticle(incMaxFriendshipPoint);
                return _dearEventPresentPanel.DearAnimeTime;
            }
            else
            {
                _dearEventPresentPanel.PlayParticle();
                return 0.5f;
            }
        }
        
        /// <summary>
        /// Counts giftable icons while refreshing each one. When friendship is from 10000 up to
        /// below 15000 and CanIncreaseFriendship150Pct holds, a hint appears. One text is used if
        /// the unit is not yet evolved at max level, and another if it is but nothing can be
        /// gifted. Showing either hint resets every icon to white, undoing the dimming from
        /// RefreshIcon.
        /// </summary>
        private void RefreshAllIcons()
        {
            int canGiftQuantity = 0;
            bool isHintShown = false;
            foreach (var icon in _itemList.ListBody.GetAllIcon())
            {
                if (RefreshIcon(icon as ItemIcon))
                {
                    canGiftQuantity++;
                }
            }

            
            
            
            var FriendshipPoint = UnitService.Instance.GetFriendshipPoint(selectedUnit.UnitId);
            if (UnitService.Instance.CanIncreaseFriendship150Pct(selectedUnit.UnitId)
                && FriendshipPoint >= 10000
                && FriendshipPoint < 15000
                )
            {
                if (UnitService.Instance.IsEvolutionAndLevelMaxUnit(selectedUnit.UnitId))
                {
                    if (canGiftQuantity <= 0)
                    {
                        _itemList.SetMessageText("曜日クエストの\n<color=#FFEB0D>「プレゼントアイテムクエスト-絆-」</color>にて、\n親愛度を150%まで上げるのに必要なアイテムを\n入手することが可能です。");
                        isHintShown = true;
                    }
                }
                else
                {
                    _itemList.SetMessageText("<color=#FF0000>神化状態でLv.Max</color>にすることで、\n親愛度が<color=#FFEB0D>150%まで</color>解放されます。");
                    isHintShown = true;
                }
            }


            if (isHintShown)
            {
                foreach (var icon in _itemList.ListBody.GetAllIcon())
                {
                    (icon as ItemIcon).SetImageColor(UnityEngine.Color.white);
                }
            }

        }

        /// <summary>
        /// Icons whose stock reached zero are removed from the list and count as not giftable.
        /// Otherwise interactivity and color follow CanGiftItem, and a selected icon that can no
        /// longer be gifted is unselected.
        /// </summary>
        private bool RefreshIcon(ItemIcon icon)
        {
            if (icon == null)
            {
                return false;
            }
            var result = false;
            var item = icon.ItemEntity;
            if (item.Quantity > 0)
            {
                icon.Refresh(item);
                result = UnitService.Instance.CanGiftItem(selectedUnit.UnitId, item.Id);
                SetIconInteractable(icon, result);
                // 画像色を変更
                var enabledColor = Color.white;
                var disabledColor = new Color(0.32f, 0.32f, 0.32f, 1);
                icon.SetImageColor(result ? enabledColor : disabledColor);
                
                if (!result && icon.IsSelected)
                {
                    _itemList.Unselect(icon.ItemEntity);
                }
            }
            else
            {
                _itemList.Remove(item.Id.ToString());
            }
            return result;
        }
        
        

        private void SetAllIconsInteractable(bool interactable)
        {
            foreach (var icon in _itemList.ListBody.GetAllIcon())
            {
                SetIconInteractable(icon as ItemIcon, interactable);
            }
        }

        /// <summary>
        /// Turns off both the button and its graphic's raycast so the icon ignores clicks entirely.
        /// An icon that is not an ItemIcon arrives as null and is skipped.
        /// </summary>
        private void SetIconInteractable(ItemIcon icon, bool interactable)
        {
            if (icon == null)
            {
                return;
            }
            icon.IconButton.enabled = interactable;
            icon.IconButton.targetGraphic.raycastTarget = interactable;
        }
        
        private int GetItemValue(FriendshipItemEntity item)
        {
            return IsFavoriteGift(item) ? item.Value * friendshipGiftItemTypeMagnification : item.Value;
        }
        
        private bool IsFavoriteGift(FriendshipItemEntity item)
        {
            return selectedUnit.FavoliteGiftItemType == item.GiftItemType;
        }
        
        /// <summary>
        /// Overflow means the gift exceeds the remaining room and the room is not an exact multiple
        /// of the value. With value 200, quantity 5 and room 500, 1000 exceeds 500 and 500 % 200 is
        /// 100, so it overflows. With room 600 the remainder is 0, so no confirmation is asked.
        /// </summary>
        private bool IsOverflown(FriendshipItemEntity item, int quantity, int increaseLimit)
        {
            var value = GetItemValue(item);
            if(value * quantity <= increaseLimit) return false;
            if(increaseLimit % value == 0) return false;

            return true;
        }

        /// <summary>
        /// Clears any hint text and tells the tutorial the present icons are gone.
        /// </summary>
        protected override Task OnLeaveViewLayer()
        {
            _itemList.DeleteMessageText();
            SceneModel.FindModel<Office.OfficePageModel>().Tutorial.PresentBinder.DeployedPresentIcon(false);
            return Task.CompletedTask;
        }

        /// <summary>
        /// OnPresentIcon gives the tutorial a scroll-to-top callback, calls
        /// SetAllButtonClickAllowIgnoreFirst(false) and hands over the icon at the requested list
        /// position. OnEpisodeButton blocks list clicks and hands over the episode button.
        /// </summary>
        private void BindForTutorial(SceneModel model)
        {
            var officePageModel = model.FindModel<Office.OfficePageModel>();

            officePageModel.Tutorial.PresentBinder.OnPresentIcon.Subscribe(arg => {
                TutorialInfo.Instance.Param.ListScrollToTop = () =>
                {
                    _itemList?.ScrollToTop();
                };
                _itemList.SetAllButtonClickAllowIgnoreFirst(false);
                arg.SendPresentIcon?.Invoke(_itemList.GetIconByListNumber(arg.ListNumber));
            }).AddTo(this);

            officePageModel.Tutorial.PresentBinder.OnEpisodeButton.Subscribe(arg =>
            {
                _itemList.SetAllButtonClickAllow(false);
                arg.SendEpisodeButton?.Invoke(_dearEventPresentPanel.EpisodeButton);
            }).AddTo(this).AddTo(Disposables);

        }
    }
}

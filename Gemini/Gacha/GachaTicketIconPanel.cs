/*
 * Fills a ticket gacha panel from a CurrentTicketGachaEntity: name, ticket icon, rarity background
 * and frame, time until the ticket expires, owned count, and whether the single and multi draw
 * buttons can be pressed. Clicks on the lineup, single and multi buttons are forwarded to
 * OnClickLineup, OnClickGacha and OnClickContinuityGacha. Bind registers these handlers once per
 * instance, so loading another entity refreshes only the display and TicketGacha.
 * reWritePossessionQuantity changes only the owned-count text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Utility;
using UniRx;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel;
using GeServerAgent.Model.Entity.ViewModel.Item;
using static GeServerAgent.ServerProvider;
using Gemini.Config;
using UnityEngine.U2D;
using Time = GeServerAgent.ServerProvider.Model.Time;

namespace Gemini.Gacha
{
    public class GachaTicketIconPanel : IconBase
    {
        static readonly string expirationDateFormat = "有効期限 : {0}年{1}月{2}日 {3}:{4}";
        /// <summary>
        /// For example, 3 owned tickets show as "×3".
        /// </summary>
        static readonly string possessionTicketFormat = "×{0}";

        [SerializeField] private Image iconImage;
        [SerializeField] private ButtonHolderShortMedium lineupButtonHolder;
        [SerializeField] private Button singleGachaButton;
        [SerializeField] private Text singleGachaText;
        [SerializeField] private Text singleGachaTextLock;
        [SerializeField] private Button multiGachaButton;
        [SerializeField] private Text multiGachaText;
        [SerializeField] private Text multiGachaTextLock;
        [SerializeField] private RectTransform expirationArea;
        [SerializeField] private Text expirationDateText;
        [SerializeField] private Text possessionTicketText;
        [SerializeField] private Text gachaTicketNameText;
        [SerializeField] private Image itemBg;
        [SerializeField] private Image itemFrame;

        public Action OnClickLineup { get; set; }
        public Action OnClickGacha { get; set; }
        public Action OnClickContinuityGacha { get; set; }

        /// <summary>
        /// The entity from the latest load, for callers that handle the click events.
        /// </summary>
        public CurrentTicketGachaEntity TicketGacha { get; private set; }

        /// <summary>
        /// If the ticket expires at least this many days from now, the expiry area is hidden.
        /// </summary>
        private const int EXPIRATION_MAX_DAYS = 365;

        private IDeployerComponent _deployer;
        /// <summary>
        /// Set by the first Bind so that handlers are registered only once.
        /// </summary>
        private bool _binded;

        /// <summary>
        /// 開催中チケットガチャ一覧を使用して、ロードする
        /// </summary>
        public Task LoadGachaTicketIconPanel(CurrentTicketGachaEntity ticketGacha, IDeployerComponent deployer)
        {
            this.TicketGacha = ticketGacha;
            this._deployer = deployer;

            var gachaPayment = ticketGacha.GachaPayment;

            gachaTicketNameText.text = ticketGacha.Name;
            ItemUtil.LoadItemImage(iconImage, ItemType.Ticket, ticketGacha.IconResoureId);
            itemBg.sprite = ItemUtil.GetBack(ticketGacha.TicketRarity);
            itemFrame.sprite = ItemUtil.GetFrame(ticketGacha.TicketRarity);

            var now = Time.NowOnServer;
            // Uses a fixed pattern; ParseExact throws FormatException if ExpireAt does not match
            // it.
            var expireAt = DateTime.ParseExact(ticketGacha.ExpireAt, "yyyy-MM-dd HH:mm:ss", null);
            var timeSpan = expireAt - now;
            // Unlike the banner countdown, this uses truncated totals. For example, 2 days 5 h
            // gives 2 and shows "2日", 23 h gives 0 and falls through to "23時間", and 40 min shows
            // "40分". Once expired, the minute count is zero or negative.
            int remainingTimeValue = (int)timeSpan.TotalDays;
            if (EXPIRATION_MAX_DAYS <= remainingTimeValue)
            {
                expirationArea.gameObject.SetActive(false);
            }
            else
            {
                expirationArea.gameObject.SetActive(true);
                if (0 < remainingTimeValue)
                {
                    expirationDateText.text = $"{remainingTimeValue}日";
                }
                else
                {
                    int hour = (int)timeSpan.TotalHours;
                    if (0 < hour)
                    {
                        expirationDateText.text = $"{hour}時間";
                    }
                    else
                    {
                        int minute = (int)timeSpan.TotalMinutes;
                        expirationDateText.text = $"{minute}分";
                    }
                }
            }

            possessionTicketText.text = string.Format(possessionTicketFormat, ticketGacha.PossessionQuantity);

            // ボタンの遷移設定
            singleGachaButton.transition = Selectable.Transition.SpriteSwap;
            multiGachaButton.transition = Selectable.Transition.SpriteSwap;
            // Both buttons use the same atlas sprites: off as the base, on when highlighted or
            // pressed, and lock when disabled.
            var ResourceAtlas = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.GachaSceneAtlas;
            singleGachaButton.image.sprite = ResourceAtlas.GetSprite("Gacha_TicketALL_TicketButton_off");
            multiGachaButton.image.sprite = ResourceAtlas.GetSprite("Gacha_TicketALL_TicketButton_off");
            // With SpriteSwap transition, setting interactable to false below shows the lock
            // sprite.
            var spriteState = new SpriteState() { disabledSprite = ResourceAtlas.GetSprite("Gacha_TicketALL_TicketButton_lock"), highlightedSprite= ResourceAtlas.GetSprite("Gacha_TicketALL_TicketButton_on"), pressedSprite = ResourceAtlas.GetSprite("Gacha_TicketALL_TicketButton_on") };
            singleGachaButton.spriteState = spriteState;
            multiGachaButton.spriteState = spriteState;


            // 所持数に応じて１連と複数回ボタンの押下可否を切り替える
            if (0 < ticketGacha.PossessionQuantity)
            {
                // One ticket is enough for a single draw, and the lock text replaces the normal
                // text when none are owned.
                singleGachaButton.interactable = true;
                singleGachaText.gameObject.SetActive(true);
                singleGachaTextLock.gameObject.SetActive(false);
            }
            else
            {
                singleGachaButton.interactable = false;
                singleGachaText.gameObject.SetActive(false);
                singleGachaTextLock.gameObject.SetActive(true);
            }
            // A multi draw needs at least two tickets, and the label is capped at 10. For example,
            // 15 owned shows "10回引く" and 4 owned shows "4回引く". The size tag is Unity rich text.
            if (1 < ticketGacha.PossessionQuantity)
            {
                multiGachaButton.interactable = true;
                multiGachaText.gameObject.SetActive(true);
                multiGachaTextLock.gameObject.SetActive(false);
                int viewDrawCount = 0;
                if (10 <= ticketGacha.PossessionQuantity) viewDrawCount = 10;
                else viewDrawCount = ticketGacha.PossessionQuantity;
                multiGachaText.text = $"<size=30>{viewDrawCount}</size>回引く";

            }
            else
            {
                multiGachaButton.interactable = false;
                multiGachaText.gameObject.SetActive(false);
                multiGachaTextLock.gameObject.SetActive(true);
            }


            // 複数回まとめてしか引けない（GachaPaymentのDrawCountが1より大きい場合）
            // ピックアップガチャ（GachaTypeがピックアップガチャ）の場合
            // は複数回ボタン非表示
            if (1 < ticketGacha.GachaPayment.DrawCount || ticketGacha.GachaType == GachaType.Pickup)
            {
                // This runs after the enable step, so for multi-only payments and pickup gachas
                // the button is hidden whatever the ticket count.
                multiGachaButton.gameObject.SetActive(false);
            }

            // The handlers read the Action properties when clicked, so callers may assign or
            // replace them after loading.
            Bind();

            // All the work above is synchronous, so an already-completed task is returned.
            return Task.CompletedTask;
        }

        private void Bind()
        {
            // Stops repeated loads from stacking duplicate click handlers.
            if (_binded)
            {
                return;
            }

            _binded = true;

            // Because Bind runs only once, the lineup button is deployed with the deployer passed
            // on the first load.
            lineupButtonHolder.Deploy(_deployer).OnClick(_ =>
            {
                OnClickLineup?.Invoke();
            });
            singleGachaButton.OnClick(_ =>
            {
                OnClickGacha?.Invoke();
            });
            multiGachaButton.OnClick(_ =>
            {
                OnClickContinuityGacha?.Invoke();
            });

        }

        protected override void OnSelect() { }

        protected override void OnUnselect() { }

        /// <summary>
        /// キャッシュ上書き対策の仮メソッド
        /// </summary>
        /// <param name="possessionQuantity"></param>
        public void reWritePossessionQuantity(int possessionQuantity)
        {
            // Only the text changes; TicketGacha.PossessionQuantity and the button states keep
            // their values from the last load.
            possessionTicketText.text = string.Format(possessionTicketFormat, possessionQuantity);
        }
    }
}

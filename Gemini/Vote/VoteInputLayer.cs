/*
 * Shows the vote input dialog for one candidate in a vote event section. Show fills in the ticket
 * counters and builds an icon that matches the section type. For avatar and mob sections, a
 * coroutine then loads a stand image and slides it in. The player chooses how many tickets to
 * spend, and the count spent is always ticketQuantity minus useableCount. Vote sends that count to
 * VoteEventService, plays a particle, hands the result to the caller's callback and refreshes the
 * counters. OnClose destroys what Show created and returns the view to the vote main layer. Bind
 * must run before Show, because Show relies on the stored model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Vote;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using Gemini.UI;
using Gemini.UI.Anim;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Gemini.Config;
using GeServerAgent.Model.Config;
using Gemini.Resource;
using Task = System.Threading.Tasks.Task;


namespace Gemini.Vote
{
    public class VoteInputLayer : DefaultBinder
    {
        /// <summary>
        /// Holds the input for one opening of the layer. It is kept in showArg and read by every
        /// setup and vote step. The sprite is used only by the sound and mob icons, and
        /// OnTaskComplete receives the server's vote result.
        /// </summary>
        public struct ShowArg
        {
            public VoteEventSectionEntity Section { get; set; }
            public VoteEventSectionContentEntity Content { get; set; }
            public long TicketId { get; set; }
            public Sprite sprite { get; set; }
            public long VotedCount { get; set; }
            public Action<VoteEventService.VoteTaskResult> OnTaskComplete { get; set; }
        }

        [SerializeField] private Image standImage;
        [SerializeField] private RectTransform candidate;
        private GameObject instancedIcon;
        [SerializeField] private Image candidateImage;
        [SerializeField] private GameObject voteInfoTypeForCommon;
        [SerializeField] private Text candidateName;
        [SerializeField] private Text votedNumber;
        [SerializeField] private GameObject voteInfoTypeForSound;
        [SerializeField] private Text candidateNameForSound;
        [SerializeField] private Text votedNumberForSound;
        [SerializeField] private Text votesNumber;
        [SerializeField] private Text ticketCount;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button voteButton;
        [SerializeField] private Button dimmerButton;
        [SerializeField] private Button plusButton;
        [SerializeField] private Button minusButton;
        [SerializeField] private Button maxButton;
        [SerializeField] private Button minButton;
        [SerializeField] private GameObject inputPanel;
        [SerializeField] private Image ticket;
        [SerializeField] private GameObject particle;
        [SerializeField] private GameObject particleForSound;
        /// <summary>
        /// Captured in Bind from the stand image's layout; the unit stand layout returns to this
        /// position on each opening.
        /// </summary>
        private Vector2 defaultStandPos = Vector2.zero;
        
        private SceneModel _model;
        /// <summary>
        /// Created anew by every Show and disposed on close; the load, animation and vote
        /// subscriptions of one opening are added to it.
        /// </summary>
        private CompositeDisposable disposable;
        private bool loadCompleted;
        /// <summary>
        /// Counts tickets still unspent under the current choice, while ticketQuantity counts the
        /// tickets held; with 20 held and 15 unspent, UseCount is 5.
        /// </summary>
        private int useableCount;
        private int ticketQuantity;
        VoiceSetting setting;
        private ShowArg showArg;
        private int intervalCount;

        /// <summary>
        /// Sets the step per plus or minus press. After every 30 steps it is multiplied by 10, so
        /// the first 30 steps move by 1, the next 30 move by 10, and later steps move by 100. The
        /// step returns to 1 only through ResetPoint.
        /// </summary>
        private int fluctuationPoint = 1;
        private readonly int fluctuationAddPoint = 10;
        private readonly int intervalPoint = 30;
        private int UseCount => ticketQuantity - useableCount;

        /// <summary>
        /// Wires the buttons and registers Show as the page model's vote input handler. The vote
        /// click adds its coroutine to whichever disposable exists at click time, so closing the
        /// layer cancels it. The vote button is checked every frame and is interactable only while
        /// at least one ticket is chosen.
        /// </summary>
        public override void Bind(SceneModel model)
        {
            _model = model;
            closeButton.OnClick(_ => OnClose());
            dimmerButton.OnClick(_ => OnClose());
            voteButton.OnClick(_ => Observable.FromCoroutine(cancel => Vote()).Subscribe().AddTo(disposable));
            BindChangeVotesNumber();
            voteButton.UpdateAsObservable().Subscribe(_ => voteButton.interactable = UseCount > 0).AddTo(this);
            model.FindModel<VotePageModel>().OnVoteInput = Show;

            defaultStandPos = standImage.rectTransform.anchoredPosition;
        }

        /// <summary>
        /// Lays out the unit stand image while it is transparent and waits one frame. It then runs
        /// the move-in to (-453, 0) and plays the unit's leader-screen-touch voice when the move
        /// emits. standImage.sprite must already be assigned, because the layout reads its rect.
        /// </summary>
        IEnumerator PlayShowAnimation(UnitEntity unit)
        {
            SetStandPosition(unit.UnitId, 0);
            standImage.gameObject.SetActive(true);

            yield return null;
            yield return Observable.WhenAll(
            Observable.ReturnUnit()
            .SelectMany(standImage.Anim().MoveIn(position: new Vector2(-453, 0)))
            .Do(_ => VoiceSetting.CreateInstance(unit.UnitId.ToString(), VoiceType.LEADER_SCREEN_TOUCH).PlayVoice()))
            .ToYieldInstruction().AddTo(disposable);
        }
        
        /// <summary>
        /// Handles the mob version, which uses a fixed centred layout, targets (-395, 0) and plays
        /// no voice.
        /// </summary>
        IEnumerator PlayShowAnimation(GeServerAgent.Model.Entity.ViewModel.Mob.MobEntity mob)
        {
            SetStandPosition(mob.resourcePath);
            standImage.gameObject.SetActive(true);

            yield return null;
            yield return Observable.WhenAll(
                Observable.ReturnUnit().SelectMany(standImage.Anim().MoveIn(position: new Vector2(-395, 0))))
                .ToYieldInstruction().AddTo(disposable);
        }

        /// <summary>
        /// Reads the sprite's pixel size before SetNativeSize and then applies it as sizeDelta at
        /// 0.7 scale. The pivot comes from the unit's resource view setting. The image starts at
        /// the captured default position with alpha 0, so it stays invisible until it is animated.
        /// </summary>
        private void SetStandPosition(long unitId, int variationNumber)
        {
            var resourceViewSetting = ServerProvider.Model.Resource.GetUnitResourceViewSetting(unitId, variationNumber);
            Vector2 position = defaultStandPos;

            var width = standImage.sprite.rect.width;
            var height = standImage.sprite.rect.height;
            var baseHeight = standImage.rectTransform.rect.height;

            var scale = new Vector2(0.7f, 0.7f);

            standImage.SetNativeSize();
            standImage.rectTransform.sizeDelta = new Vector2(width, height);
            standImage.rectTransform.localScale = scale;
            standImage.rectTransform.pivot = resourceViewSetting.GetImagePivot(standImage.sprite);
            standImage.rectTransform.anchoredPosition = position;
            standImage.SetAlpha(0.0f);
            standImage.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Uses a fixed layout: position (395, 0), scale 1 and a centred pivot, with alpha 0 until
        /// the move-in animation.
        /// </summary>
        private void SetStandPosition(string standImagePath)
        {
            Vector3 position = new Vector3(395, 0, 0);

            var width = standImage.sprite.rect.width;
            var height = standImage.sprite.rect.height;
            var scale = Vector2.one;

            standImage.SetNativeSize();
            standImage.rectTransform.sizeDelta = new Vector2(width, height); 
            standImage.rectTransform.localScale = scale;
            standImage.rectTransform.pivot = new Vector2(0.5f,0.5f);
            standImage.rectTransform.anchoredPosition = position;
            standImage.SetAlpha(0.0f);
            standImage.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Blocks view input while the dialog is filled in and restores the previous blocker state
        /// before returning. Avatar and mob sections keep loading in a coroutine after Show
        /// returns, and NonAnimationBlock guards them during that time. Section types not listed
        /// here get no icon.
        /// </summary>
        public void Show(ShowArg arg)
        {
            var beforeBlockerState = _model.View.Block;
            _model.View.Block = true;
            // Must be stored before SetOtherInfo, which reads the section id from showArg rather
            // than from its argument.
            showArg = arg;
            disposable = new CompositeDisposable();
            SetOtherInfo(showArg);
            switch (showArg.Section.SectionType)
            {
                case VoteSectionType.AVATAR: //立ち絵選択
                    Observable.FromCoroutine(cancel => ShowUnit())
                        .Subscribe()
                        .AddTo(disposable);
                    break;
                case VoteSectionType.GUARDIAN: //守護石選択
                    SetGuardianIcon();
                    break;
                case VoteSectionType.ACCESSORY: // 装飾品
                    SetAccessoryIcon();
                    break;
                case VoteSectionType.ITEM: //アイテム
                    SetItemIcon();
                    break;
                case VoteSectionType.SOUND: //楽曲投票
                    SetSoundIcon(arg.sprite);
                    break;
                case VoteSectionType.MOB:
                    Observable.FromCoroutine(cancel => ShowMob())
                        .Subscribe()
                        .AddTo(disposable);
                    break;
            }
            
            gameObject.SetActive(true);
            _model.View.Block = beforeBlockerState;
        }
        
        /// <summary>
        /// Builds the unit icon, then loads the low-quality stand image and the touch voice one
        /// after the other. It then assigns the sprite and starts the slide-in. NonAnimationBlock
        /// returns to its earlier value when the animation coroutine completes, because
        /// FromCoroutine emits once at the end.
        /// </summary>
        protected IEnumerator ShowUnit()
        {
            var beforeBlockerState = _model.View.NonAnimationBlock;
            _model.View.NonAnimationBlock = true;
            var unit = UnitService.Instance.CreateEmptyUnitEntity(showArg.Content.UnitEntity.UnitId);
            SetUnitIcon();
            
            loadCompleted = false;
            var unitSetting = UnitStandImageSetting.CreateInstance(unit.UnitId, 1);
            yield return Observable.WhenAll(
                    Observable.ReturnUnit()
                        .SelectMany(Observable.FromCoroutine(_ => unitSetting.LoadOnCoroutine(isLowQuality: true)))
                        .SelectMany(Observable.FromCoroutine(_ =>
                            VoiceSetting.CreateInstance(showArg.Content.UnitEntity.UnitId.ToString(),
                                VoiceType.LEADER_SCREEN_TOUCH).LoadOnFrame())))
                .ToYieldInstruction().AddTo(disposable);
            
            // Assigned before PlayShowAnimation because SetStandPosition sizes the image from this
            // sprite.
            standImage.sprite = unitSetting.GetCachedSprite();
            
            Observable.FromCoroutine(cancel => PlayShowAnimation(unit))
                .Subscribe(_ => _model.View.NonAnimationBlock = beforeBlockerState)
                .AddTo(disposable);
        }
        
        
        /// <summary>
        /// Works like ShowUnit for a mob: it uses the caller's sprite for the icon, loads the stand
        /// image from the mob's resource path and loads no voice.
        /// </summary>
        protected IEnumerator ShowMob()
        {
            var beforeBlockerState = _model.View.NonAnimationBlock;
            _model.View.NonAnimationBlock = true;

            var mob = showArg.Content.MobEntity;

            SetMobIcon(showArg.sprite);
            
            var votePageModel = _model.FindModel<VotePageModel>();

            var setting = ExtraStandImageSetting.CreateInstance(mob.resourcePath);
            yield return setting.LoadOnCoroutine(isLowQuality: true);
            
            standImage.sprite = setting.GetCachedSprite();
            
            Observable.FromCoroutine(cancel => PlayShowAnimation(mob))
                .Subscribe(_ => _model.View.NonAnimationBlock = beforeBlockerState)
                .AddTo(disposable);
        }

        /// <summary>
        /// Hides the plain candidate image and instantiates a unit icon under the candidate. The
        /// icon is stored in instancedIcon, so Dispose can destroy it later.
        /// </summary>
        protected void SetUnitIcon()
        {
            candidateImage.gameObject.SetActive(false);
            var unitIcon = UnitIcon.GetInstance(showArg.Content.UnitEntity, candidate.transform, true, false);

            instancedIcon = unitIcon.gameObject;
            candidate.gameObject.SetActive(true);
            voteInfoTypeForCommon.SetActive(true);
            voteInfoTypeForSound.SetActive(false);
            candidateName.text = showArg.Content.UnitEntity.UnitName;
        }

        /// <summary>
        /// Shows the item without its quantity and with long click turned off. Reparenting with
        /// worldPositionStays false keeps the icon's local layout.
        /// </summary>
        protected void SetItemIcon()
        {
            candidateImage.gameObject.SetActive(false);

            ItemIcon icon = CommonComponentPrefabCache.Instance.MakeItemIcon(candidate.transform,
                    showArg.Content.ItemEntity,
                    quantityDisplay: false, _isSpriteCached: true);

            icon.IsLongClickable = false;
            // Reparents without keeping world position, so the icon takes the candidate slot's
            // layout.
            icon.transform.SetParent(candidate.transform, false);
            instancedIcon = icon.gameObject;
            candidate.gameObject.SetActive(true);
            voteInfoTypeForCommon.SetActive(true);
            voteInfoTypeForSound.SetActive(false);
            candidateName.text = showArg.Content.ItemEntity.Name;
        }
        
        /// <summary>
        /// Creates no instance. It shows the caller's sprite at 172 by 118 and switches to the
        /// sound-specific info panel and its name label.
        /// </summary>
        protected void SetSoundIcon(Sprite sprite)
        {
            var sound = showArg.Content.SoundEntity;
            candidateImage.sprite = sprite;
            (candidateImage.transform as RectTransform).sizeDelta = new Vector2(172, 118);
            candidateImage.gameObject.SetActive(true);
            candidate.gameObject.SetActive(true);
            voteInfoTypeForCommon.SetActive(false);
            voteInfoTypeForSound.SetActive(true);
            candidateNameForSound.text = sound.name;
        }

        
        /// <summary>
        /// Shows the caller's sprite at 100 by 100 in the common info panel; no icon object is
        /// instantiated.
        /// </summary>
        protected void SetMobIcon(Sprite sprite)
        {
            var mob = showArg.Content.MobEntity;
            candidateImage.sprite = sprite;
            (candidateImage.transform as RectTransform).sizeDelta = new Vector2(100, 100);
            candidateImage.gameObject.SetActive(true);
            candidate.gameObject.SetActive(true);
            voteInfoTypeForCommon.SetActive(true);
            voteInfoTypeForSound.SetActive(false);
            candidateName.text = mob.name;
        }

        /// <summary>
        /// The local instancedIcon shadows the field, so the field is set through this. The
        /// guardian icon is sized to 100 by 100 and long click is disabled.
        /// </summary>
        protected void SetGuardianIcon()
        {
            candidateImage.gameObject.SetActive(false);
            var instancedIcon = GuardianIcon.GetInstance(showArg.Content.GuardianEntity, GuardianIcon.UsingSituation.Quest);
            instancedIcon.LongClickAble =false;
            instancedIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
            instancedIcon.transform.SetParent(candidate.transform, false);
            this.instancedIcon = instancedIcon.gameObject;
            candidate.gameObject.SetActive(true);
            voteInfoTypeForCommon.SetActive(true);
            voteInfoTypeForSound.SetActive(false);
            candidateName.text = showArg.Content.GuardianEntity.GuardianName;
        }

        /// <summary>
        /// Sized and parented like the guardian icon, and kept in the field so it is destroyed on
        /// close.
        /// </summary>
        protected void SetAccessoryIcon()
        {
            candidateImage.gameObject.SetActive(false);
            var instancedIcon = AccessoryIcon.GetInstance(showArg.Content.AccessoryEntity,candidate.transform,AccessoryIcon.UsingSituationType.Vote,true);
            instancedIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
            instancedIcon.transform.SetParent(candidate.transform, false);
            this.instancedIcon = instancedIcon.gameObject;
            candidate.gameObject.SetActive(true);
            voteInfoTypeForCommon.SetActive(true);
            voteInfoTypeForSound.SetActive(false);
            candidateName.text = showArg.Content.AccessoryEntity.AccessoryName;
        }

        /// <summary>
        /// Resets the choice to zero tickets spent, so useableCount equals the tickets held. When
        /// the section has no ticket, the quantity is 0 and every change button is disabled.
        /// </summary>
        public void SetOtherInfo(ShowArg arg)
        {
            votedNumber.text = arg.VotedCount.ToString();
            votedNumberForSound.text = arg.VotedCount.ToString();
            votesNumber.text = "0";
            //投票券取得
            var ticket = VoteEventService.Instance.GetTicketBySectionId(showArg.Section.Id);
            ticketQuantity = ticket == null ? 0 : ticket.Quantity;
            ItemUtil.LoadItemImage(this.ticket, ticket);
            useableCount = ticketQuantity;
            
            ticketCount.text = useableCount.ToString();

            UpdateInteractable();
        }

        /// <summary>
        /// Registers Increase and Decrease for both plain clicks and continue-count clicks.
        /// </summary>
        public void BindChangeVotesNumber()
        {
            plusButton.OnClick(Increase);
            minusButton.OnClick(Decrease);
            plusButton.OnContinueCountClick(Increase, SystemSE.Button);
            minusButton.OnContinueCountClick(Decrease, SystemSE.Button);
        }

        public void ResetPoint()
        {
            fluctuationPoint = 1;
            intervalCount = 0;
        }
        
        /// <summary>
        /// Spends more tickets by lowering useableCount by the current step, clamped at 0. With 5
        /// left and a step of 10, useableCount becomes 0 and every ticket is spent. When nothing is
        /// left to spend, the step resets to 1 instead.
        /// </summary>
        public void Increase(Button button)
        {
            if (IsVotesChangeable(isDecrease: false))
            {
                var votesUseableCount = useableCount -  fluctuationPoint;
                useableCount = Mathf.Max(0, votesUseableCount);
                votesNumber.text = UseCount.ToString();
                UpdateInteractable();
                IntervalCount();
            }
            else
            {
                ResetPoint();
            }
        }

        /// <summary>
        /// Returns tickets by raising useableCount by the step, capped at ticketQuantity. With 20
        /// held, 18 unspent and a step of 10, the result is 20 unspent. Once nothing is spent, a
        /// further press resets the step to 1.
        /// </summary>
        public void Decrease(Button button)
        {
            if (IsVotesChangeable(isDecrease: true))
            {
                var votesUseableCount = useableCount + fluctuationPoint;
                useableCount = Mathf.Min(ticketQuantity, votesUseableCount);
                votesNumber.text = UseCount.ToString();
                UpdateInteractable();
                IntervalCount();
            }
            else
            {
                ResetPoint();
            }
        }

        /// <summary>
        /// Counts successful steps, and at every 30th it multiplies the step by 10 and starts
        /// counting again.
        /// </summary>
        private void IntervalCount()
        {
            intervalCount += 1;
            if (intervalCount >= intervalPoint)
            {
                intervalCount = 0;
                fluctuationPoint *= fluctuationAddPoint;
            }
        }

        /// <summary>
        /// Spends every held ticket, provided some are held and not all are already spent.
        /// </summary>
        public void MaxUseableCount()
        {
            if(CanMaxCount())
            {
                useableCount = 0;
                votesNumber.text = UseCount.ToString();
                UpdateInteractable();
            }
        }

        /// <summary>
        /// Sets the choice to exactly one ticket. CanMinCount rules out a quantity of 0, so
        /// useableCount never becomes -1.
        /// </summary>
        public void MinUseableCount()
        {
            if(CanMinCount())
            {
                useableCount = ticketQuantity - 1;
                votesNumber.text = UseCount.ToString();
                UpdateInteractable();
            }
        }

        /// <summary>
        /// A decrease is possible while any ticket is spent, and an increase is possible while any
        /// is still unspent.
        /// </summary>
        public bool IsVotesChangeable(bool isDecrease)
        {
            if (isDecrease)
            {
                return ticketQuantity > useableCount;
            }
            return useableCount > 0;
        }

        public void UpdateInteractable()
        {
            plusButton.interactable = IsVotesChangeable(isDecrease: false);
            minusButton.interactable = IsVotesChangeable(isDecrease: true);
            maxButton.interactable = CanMaxCount();
            minButton.interactable = CanMinCount();
        }

        private bool CanMaxCount()
        {
            return ticketQuantity > 0 && useableCount != 0;
        }

        /// <summary>
        /// False when exactly one ticket is already chosen, since the min button would change
        /// nothing.
        /// </summary>
        private bool CanMinCount()
        {
            return ticketQuantity > 0 && UseCount != 1;
        }

        /// <summary>
        /// Blocks input and polls the vote task each frame. On failure or cancellation it only
        /// lifts the block and keeps the current choice. On success it restarts the matching
        /// particle by toggling it off and on, passes the result to the callback and sets both
        /// counts to the remaining ticket quantity. That makes UseCount 0, which disables the vote
        /// button.
        /// </summary>
        public IEnumerator Vote()
        {
            _model.View.NonAnimationBlock = true;
            var voteTask = VoteEventService.Instance.Vote(showArg.Section.Id, showArg.Content.ContentId, showArg.TicketId, UseCount);

            while (!voteTask.IsCompleted)
            {
                yield return null;
            }

            if (voteTask.IsFaulted || voteTask.IsCanceled)
            {
                _model.View.NonAnimationBlock = false;
                yield break;
            }

            if (showArg.Section.SectionType == VoteSectionType.SOUND)
            {
                particleForSound.gameObject.SetActive(false);
                particleForSound.gameObject.SetActive(true);
            }
            else
            {
                particle.gameObject.SetActive(false);
                particle.gameObject.SetActive(true);
            }

            showArg.OnTaskComplete?.Invoke(voteTask.Result);

            ticketQuantity = voteTask.Result.ItemEntity.Quantity;
            ticketCount.text = voteTask.Result.ItemEntity.Quantity.ToString();
            useableCount = voteTask.Result.ItemEntity.Quantity;
            votedNumber.text = voteTask.Result.PlayerTotalVoteValue.ToString();
            votedNumberForSound.text = voteTask.Result.PlayerTotalVoteValue.ToString();
            votesNumber.text = "0".ToString();

            _model.View.NonAnimationBlock = false;
        }

        /// <summary>
        /// Destroys the instantiated icon and the ticket and stand sprites, so these sprites are
        /// treated as belonging to this layer. It then clears the references and disposes every
        /// subscription made by the current Show.
        /// </summary>
        public void Dispose()
        {
            if (instancedIcon != null)
            {
                Destroy(instancedIcon);
            }

            if (ticket.sprite != null)
            {
                Destroy(ticket.sprite);
                ticket.sprite = null;
            }

            if (standImage.sprite != null)
            {
                Destroy(standImage.sprite);
                standImage.sprite = null;
            }
            
            instancedIcon = null;
            disposable?.Dispose();
            disposable = null;

        }

        /// <summary>
        /// Releases everything, hides the stand, candidate, particles and the layer itself, and
        /// switches the view back to the vote main layer.
        /// </summary>
        public void OnClose()
        {
            Dispose();
            disposable?.Dispose();
            disposable = null;
            standImage.SetAlpha(0.0f);
            standImage.gameObject.SetActive(false);
            candidate.gameObject.SetActive(false);
            particle.gameObject.SetActive(false);
            particleForSound.gameObject.SetActive(false);
            gameObject.SetActive(false);

            _model.View.LayerFlag = ViewLayerFlagName.VoteMain;
        }
    }
}

/*
 * Animates the result of raising a unit's status for four stats: hit points, attack, defense and
 * activity. Show fills in the name, the stand image and the before values, shows an arrow for each
 * changed stat, and sets a crown on or off depending on whether the stat has reached the limit for
 * its rarity. It then plays a jingle. After 0.5 s the success object appears, and after another
 * 0.5 s ShowFinalResult highlights the increased stats, recomputes the crowns from the after
 * values, hides the frame and triggers the unit's voice. The close button jumps straight to that
 * final state if the animation is still running, then hides the parent dialog. The voice waits for
 * the jingle to finish and plays until the panel is destroyed.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Resource;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Config;
using static GeServerAgent.ServerProvider;
using GeServerAgent.Utility;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using Gemini.Voice;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Party
{
    /// <summary>
    /// ステータス底上げ結果（おすわりさせる）ダイアログの中身
    /// </summary>
    public class UnitStatusRaisingResultDialogPanel : DialogPanelBase<UnitStatusRaisingResultDialog, UnitStatusRaisingResultDialog.ShowParameter>
    {
        /// <summary>
        /// Background button that ShowFinalResult deactivates.
        /// </summary>
        [SerializeField]
        private Button frame;

        [SerializeField]
        private Image charaImage;

        [SerializeField]
        private GameObject successObject;

        /// <summary>
        /// The right texts start with the before values; ShowResult replaces a stat's text with its
        /// after value in yellow only when that stat increased.
        /// </summary>
        [SerializeField]
        private Text hitPointPlusRightText;

        [SerializeField]
        private Text attackPlusRightText;

        [SerializeField]
        private Text defensePlusRightText;

        [SerializeField]
        private Text activityPlusRightText;

        /// <summary>
        /// The left texts show the before value and are visible only for stats whose value changed.
        /// </summary>
        [SerializeField]
        private Text hitPointPlusLeftText;

        [SerializeField]
        private Text attackPlusLeftText;

        [SerializeField]
        private Text defensePlusLeftText;

        [SerializeField]
        private Text activityPlusLeftText;

        /// <summary>
        /// The On and Off crown objects of each stat are always set opposite to each other: On when
        /// the value is at or above the limit for its rarity.
        /// </summary>
        [SerializeField]
        private GameObject hitPointCrownOn;

        [SerializeField]
        private GameObject attackCrownOn;

        [SerializeField]
        private GameObject defenseCrownOn;

        [SerializeField]
        private GameObject activityCrownOn;

        [SerializeField]
        private GameObject hitPointCrownOff;

        [SerializeField]
        private GameObject attackCrownOff;

        [SerializeField]
        private GameObject defenseCrownOff;

        [SerializeField]
        private GameObject activityCrownOff;

        /// <summary>
        /// Arrows are shown only for stats whose before and after values differ.
        /// </summary>
        [SerializeField]
        private GameObject hitPointArrow;

        [SerializeField]
        private GameObject attackArrow;

        [SerializeField]
        private GameObject defenseArrow;

        [SerializeField]
        private GameObject activityArrow;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private Text characterName;

        /// <summary>
        /// Resized and moved on screens wider than the default aspect ratio.
        /// </summary>
        [SerializeField]
        private GameObject Mask;

        private UnitStatusRaisingResultDialog.ShowParameter _parameter;
        /// <summary>
        /// Recreated on each Show, so disposing the old one cancels the timer of an earlier Show
        /// that has not finished.
        /// </summary>
        private CompositeDisposable disposables;

        public override bool UseDialogFrame => true;

        /// <summary>
        /// Carries a unit id into the voice pipeline set up by BindPlayVoice.
        /// </summary>
        private UniRx.Subject<long> _playVoice = new UniRx.Subject<long>();

        private void BindPlayVoice()
        {
            // First means only the first id pushed after binding plays a voice; binding happens
            // once per panel deploy.
            _playVoice
                .First()
                .Subscribe(async unitId =>
                {
                    var voice = VoiceSetting.CreateInstance(unitId.ToString(), VoiceType.card_profile_00);
                    AudioClip clip = null;
                    try
                    {
                        clip = await voice.Preload();

                        // A missing clip is logged and no voice plays.
                        if (clip == null)
                        {
                            GeLogger.Error("VoiceClip is null. VoiceName => " + VoiceTypeEx.GetVoiceIdName(VoiceType.card_profile_00, unitId.ToString()));
                            return;
                        }
                        // SEが鳴り終わるまで待つ
                        await new WaitWhile(() => AudioManager.Instance.IsPlayingJingle);
                        // A destroyed Unity object compares equal to null, so if the panel was
                        // destroyed while the jingle played, the voice is skipped.
                        if (this == null || this.gameObject == null)
                        {
                            return;
                        }

                        // ボイス再生
                        var voiceController = VoiceManager.Instance.MakeVoiceController(clip);
                        voiceController.Loop = false;
                        voiceController.Play();

                        // パネルが破棄されるまで待つ
                        await new WaitWhile(() => this != null && this.gameObject != null);

                        voiceController.Stop();
                        clip = null;
                        voiceController = null;
                    }
                    catch (Exception e)
                    {
                        // Any failure stops all voice playback through the manager, not just this
                        // clip.
                        VoiceManager.Instance.StopVoice();
                        GeLogger.Warning($"[UnitEnhanceResultDialogPanel] Exception : {e}");
                    }
                }).AddTo(this);
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            BindPlayVoice();

            Title = string.Empty;

            // On wider screens, the mask, the close button and the panel's own size are replaced
            // with fixed layout values.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                var maskRect = Mask.transform as RectTransform;
                maskRect.anchoredPosition = new Vector2(0, -2);
                maskRect.sizeDelta = new Vector2(732.76f, 563);
                (closeButton.transform as RectTransform).anchoredPosition = new Vector2(4, -255);
                (transform as RectTransform).sizeDelta = new Vector2(768.4f, 595.3f);
            }            
            closeButton.OnClick(_ =>
            {
                // Closing during the animation first jumps to the final state, so the result is
                // complete before the dialog hides.
                if (isAnimating)
                {
                    ShowFinalResult(_parameter.StatusRaisingResult.after, _parameter.StatusRaisingResult.before);
                }
                _parentDialog.Hide();
            });
            // Clears the texts so nothing stale shows before Show fills them in.
            hitPointPlusLeftText.text = "";
            hitPointPlusRightText.text = "";
            attackPlusLeftText.text = "";
            attackPlusRightText.text = "";
            defensePlusLeftText.text = "";
            defensePlusRightText.text = "";
            activityPlusLeftText.text = "";
            activityPlusRightText.text = "";
            characterName.text = "";

            return Task.CompletedTask;
        }

        /// <summary>
        /// True from the start of Show's timer until ShowFinalResult runs, whether from the timer
        /// or from the close button.
        /// </summary>
        private bool isAnimating = false;

        private void ShowFinalResult(UnitEntity afterUnit, UnitEntity beforeUnit)
        {
            isAnimating = false;

            ShowResult(afterUnit,beforeUnit);

            // 背景を消す
            frame.gameObject.SetActive(false);
        }

        /// <summary>
        /// The limits here use the after unit's rarity, while Show uses the before unit's rarity.
        /// For example, with a before HitPointPlus of 3, an after value of 5 and a limit of 5, the
        /// right text becomes a yellow 5 and the crown turns on. A stat that stays the same or
        /// drops keeps its before text.
        /// </summary>
        private void ShowResult(UnitEntity afterUnit, UnitEntity beforeUnit)
        {
            if(afterUnit.statusRaising.HitPointPlus > beforeUnit.statusRaising.HitPointPlus)
            {
                hitPointPlusRightText.text = "<color=#ffeb0d>" + afterUnit.statusRaising.HitPointPlus + "</color>";
            }

            var HitPointLimit = UnitConfig.GetLimitStatusRaising(StatusRaisingType.HitPointPlus, afterUnit.Rarity);
            hitPointCrownOn.SetActive(afterUnit.statusRaising.HitPointPlus >= HitPointLimit);
            hitPointCrownOff.SetActive(afterUnit.statusRaising.HitPointPlus < HitPointLimit);

            if (afterUnit.statusRaising.AttackPlus > beforeUnit.statusRaising.AttackPlus)
            {
                attackPlusRightText.text = "<color=#ffeb0d>" + afterUnit.statusRaising.AttackPlus + "</color>";
            }

            var AttackLimit = UnitConfig.GetLimitStatusRaising(StatusRaisingType.AttackPlus, afterUnit.Rarity);
            attackCrownOn.SetActive(afterUnit.statusRaising.AttackPlus >= AttackLimit);
            attackCrownOff.SetActive(afterUnit.statusRaising.AttackPlus < AttackLimit);

            if (afterUnit.statusRaising.DefensePlus > beforeUnit.statusRaising.DefensePlus)
            {
                defensePlusRightText.text = "<color=#ffeb0d>" + afterUnit.statusRaising.DefensePlus + "</color>";
            }

            var DefenseLimit = UnitConfig.GetLimitStatusRaising(StatusRaisingType.DefensePlus, afterUnit.Rarity);
            defenseCrownOn.SetActive(afterUnit.statusRaising.DefensePlus >= DefenseLimit);
            defenseCrownOff.SetActive(afterUnit.statusRaising.DefensePlus < DefenseLimit);

            if (afterUnit.statusRaising.ActivityPlus > beforeUnit.statusRaising.ActivityPlus)
            {
                activityPlusRightText.text = "<color=#ffeb0d>" + afterUnit.statusRaising.ActivityPlus + "</color>";
            }

            var ActivityLimit = UnitConfig.GetLimitStatusRaising(StatusRaisingType.ActivityPlus, afterUnit.Rarity);
            activityCrownOn.SetActive(afterUnit.statusRaising.ActivityPlus >= ActivityLimit);
            activityCrownOff.SetActive(afterUnit.statusRaising.ActivityPlus < ActivityLimit);
        }

        public async Task Show(UnitStatusRaisingResultDialog.ShowParameter parameter)
        {
            // Set before the awaits and cleared at the end; the timer started below keeps running
            // after it is cleared.
            SceneModel.View.NonAnimationBlock = true;
            _parameter = parameter;

            // Cancels any pending timer from a previous Show before a new one starts.
            this.disposables?.Dispose();
            this.disposables = new CompositeDisposable();

            var statusRaisingResult = parameter.StatusRaisingResult;
            var before = statusRaisingResult.before;
            var after = statusRaisingResult.after;
            // The image loads before any text is set, so the texts still hold their previous
            // content during the load.
            var sprite = await UnitStandImageSetting.CreateInstance(after.UnitId, after.VariationNumber).Load();
            var viewSetting = GeServerAgent.ServerProvider.Model.Resource.GetUnitResourceViewSetting(after.UnitId, after.VariationNumber);

            ImageUtility.SetStandImage(charaImage, sprite, viewSetting, true);
            charaImage.gameObject.SetActive(true);

            characterName.text = before.UnitName;

            // The crowns shown at first use limits for the before unit's rarity.
            var RightHitPointLimit = UnitConfig.GetLimitStatusRaising(StatusRaisingType.HitPointPlus, before.Rarity);
            var RightAttackLimit = UnitConfig.GetLimitStatusRaising(StatusRaisingType.AttackPlus, before.Rarity);
            var RightDefenseLimit = UnitConfig.GetLimitStatusRaising(StatusRaisingType.DefensePlus, before.Rarity);
            var RightActivityLimit = UnitConfig.GetLimitStatusRaising(StatusRaisingType.ActivityPlus, before.Rarity);

            //ステータス底上げ前
            var isHitPointArrow = before.statusRaising.HitPointPlus != after.statusRaising.HitPointPlus;
            hitPointPlusLeftText.gameObject.SetActive(isHitPointArrow);
            // Both texts get the before value; ShowFinalResult later overwrites the right text if
            // the stat increased.
            hitPointPlusLeftText.text = hitPointPlusRightText.text = $"{before.statusRaising.HitPointPlus}";
            hitPointArrow.SetActive(isHitPointArrow);
            var isRightHitPointCrown = before.statusRaising.HitPointPlus >= RightHitPointLimit;
            hitPointCrownOn.SetActive(isRightHitPointCrown);
            hitPointCrownOff.SetActive(!isRightHitPointCrown);

            var isAttackArrow = before.statusRaising.AttackPlus != after.statusRaising.AttackPlus;
            attackPlusLeftText.gameObject.SetActive(isAttackArrow);
            attackPlusLeftText.text = attackPlusRightText.text = $"{before.statusRaising.AttackPlus}";
            attackArrow.SetActive(isAttackArrow);
            var isRightAttackCrown = before.statusRaising.AttackPlus >= RightAttackLimit;
            attackCrownOn.SetActive(isRightAttackCrown);
            attackCrownOff.SetActive(!isRightAttackCrown);

            var isDefenseArrow = before.statusRaising.DefensePlus != after.statusRaising.DefensePlus;
            defensePlusLeftText.gameObject.SetActive(isDefenseArrow);
            defensePlusLeftText.text = defensePlusRightText.text = $"{before.statusRaising.DefensePlus}";
            defenseArrow.SetActive(isDefenseArrow);
            var isRightDefenseCrown = before.statusRaising.DefensePlus >= RightDefenseLimit;
            defenseCrownOn.SetActive(isRightDefenseCrown);
            defenseCrownOff.SetActive(!isRightDefenseCrown);

            var isActivityArrow = before.statusRaising.ActivityPlus != after.statusRaising.ActivityPlus;
            activityPlusLeftText.gameObject.SetActive(isActivityArrow);
            activityPlusLeftText.text = activityPlusRightText.text = $"{before.statusRaising.ActivityPlus}";
            activityArrow.SetActive(isActivityArrow);
            var isRightActivityCrown = before.statusRaising.ActivityPlus >= RightActivityLimit;
            activityCrownOn.SetActive(isRightActivityCrown);
            activityCrownOff.SetActive(!isRightActivityCrown);

            gameObject.SetActive(true);

            // The voice subscription waits while this jingle plays, so the voice starts only after
            // it ends.
            AudioManager.Instance.PlayJingle("se_806.mp3", 1f);

            var waitTime = 0.5f;

            isAnimating = true;

            // Two half-second steps: the success object appears at 0.5 s, and the final result and
            // voice follow at 1.0 s.
            Observable.Timer(TimeSpan.FromSeconds(0.5f))
                .Do(_ => 
                {
                    successObject.gameObject.SetActive(true);
                })
                .Delay(TimeSpan.FromSeconds(waitTime))
                .Subscribe(__ =>
                {
                    ShowFinalResult(after, before);
                    _playVoice.OnNext(after.UnitId);
                })
                .AddTo(this)
                .AddTo(disposables);

            SceneModel.View.NonAnimationBlock = false;
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}

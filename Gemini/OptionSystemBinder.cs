/*
 * Connects the system options screen's toggles to the PlayerOption object held by OptionService.
 * OnDeploy first hides the screen-size controls and shows the Android scroll area in place of the
 * default one. It then reads the current options, pushes them into the toggles through Initialize,
 * and subscribes to the toggles so later changes are written straight back into that same object.
 * Two-state settings use an on/off pair, and level settings use one toggle per level. Initialize
 * must run before the subscriptions, so that what the handlers first see matches the stored
 * values.
 */
#region

using System.Threading.Tasks;
using GeServerAgent.Model.Service;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Gemini
{
    /// <summary>
    /// System options screen; each pair or group of toggles maps to one field of PlayerOption.
    /// </summary>
    public class OptionSystemBinder : DeployableComponentBase
    {
        /// <summary>
        /// Exactly one toggle of this pair ends up on after Initialize, matching
        /// IsEnabledLeavingVoice.
        /// </summary>
        [Header("放置ボイス")]
        [SerializeField]
        private Toggle neglectOnToggle;
        [SerializeField]
        private Toggle neglectOffToggle;

        [Header("キャラランダム表示")]
        [SerializeField]
        private Toggle randomOnToggle;
        [SerializeField]
        private Toggle randomOffToggle;

        /// <summary>
        /// One toggle per QualityLevel value 0, 1 and 2, in that order.
        /// </summary>
        [Header("演出効果")]
        [SerializeField]
        private Toggle effectLowToggle;
        [SerializeField]
        private Toggle effectMiddleToggle;
        [SerializeField]
        private Toggle effectHighToggle;

        [Header("アニメーション")]
        [SerializeField]
        private Toggle animationOnToggle;
        [SerializeField]
        private Toggle animationOffToggle;

        [Header("パーティクルシステム")]
        [SerializeField]
        private Toggle particleSystemOnToggle;
        [SerializeField]
        private Toggle particleSystemOffToggle;

        /// <summary>
        /// Both GameObjects are hidden by OnDeploy; the four screen toggles may be unassigned, so
        /// every use is null-checked.
        /// </summary>
        [Header("画面サイズ")]
        [SerializeField]
        private GameObject screenSizeText;
        [SerializeField]
        private GameObject togglesParent;
        [SerializeField]
        private Toggle screenLowToggle;
        [SerializeField]
        private Toggle screenMiddleToggle;
        [SerializeField]
        private Toggle screenHighToggle;
        [SerializeField]
        private Toggle screenFullToggle;

        [Header("メダルタイプ")]
        [SerializeField]
        private Toggle medalTypeNameOnToggle;
        [SerializeField]
        private Toggle medalTypeNameOffToggle;

        /// <summary>
        /// OnDeploy turns off the first two objects and turns on the two Android ones.
        /// </summary>
        [Header("背景")]
        [SerializeField]
        private GameObject scrollArea;
        [SerializeField]
        private GameObject scrollAreaShadow;
        [SerializeField]
        private GameObject scrollAreaForAndroid;
        [SerializeField]
        private GameObject scrollAreaShadowForAndroid;

        /// <summary>
        /// Sets each on/off pair as complements; for example, IsEnabledRandomCharacter false gives
        /// randomOnToggle off and randomOffToggle on.
        /// </summary>
        public void Initialize(GeServerAgent.Model.Entity.ViewModel.Option.PlayerOption data)
        {
            neglectOnToggle.isOn = data.IsEnabledLeavingVoice;
            neglectOffToggle.isOn = !data.IsEnabledLeavingVoice;
            randomOnToggle.isOn = data.IsEnabledRandomCharacter;
            randomOffToggle.isOn = !data.IsEnabledRandomCharacter;
            animationOnToggle.isOn = data.IsEnabledEmoteAnimation;
            animationOffToggle.isOn = !data.IsEnabledEmoteAnimation;
            particleSystemOnToggle.isOn = data.IsEnabledParticleSystem;
            particleSystemOffToggle.isOn = !data.IsEnabledParticleSystem;
            // QualityLevel 0, 1 and 2 map to low, middle and high; any other value leaves all
            // three off.
            effectLowToggle.isOn = data.QualityLevel == 0;
            effectMiddleToggle.isOn = data.QualityLevel == 1;
            effectHighToggle.isOn = data.QualityLevel == 2;
            medalTypeNameOnToggle.isOn = data.IsVisibleMedalTypeName;
            medalTypeNameOffToggle.isOn = !data.IsVisibleMedalTypeName;
            // Screen toggles are set last, in a separate method that tolerates missing toggles.
            UpdateScreenToggle(data);
        }

        /// <summary>
        /// Full screen takes priority: while IsFullScreen is set no size-level toggle is on.
        /// </summary>
        private void UpdateScreenToggle(GeServerAgent.Model.Entity.ViewModel.Option.PlayerOption data)
        {
            // Screen toggles are null-checked here because some layouts may leave them unassigned.
            if (screenLowToggle != null) screenLowToggle.isOn = !data.IsFullScreen && data.ScreenSizeLevel == 0;
            if (screenMiddleToggle != null) screenMiddleToggle.isOn = !data.IsFullScreen && data.ScreenSizeLevel == 1;
            if (screenHighToggle != null) screenHighToggle.isOn = !data.IsFullScreen && data.ScreenSizeLevel == 2;
            // Example: IsFullScreen false with ScreenSizeLevel 1 turns only the middle toggle on;
            // any level outside 0 to 2 leaves all three size toggles off.
            if (screenFullToggle != null) screenFullToggle.isOn = data.IsFullScreen;
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // The screen-size controls are always hidden here and the Android scroll area is shown
            // in place of the default one.
            screenSizeText.SetActive(false);
            togglesParent.SetActive(false);
            scrollArea.SetActive(false);
            scrollAreaShadow.SetActive(false);
            scrollAreaForAndroid.SetActive(true);
            scrollAreaShadowForAndroid.SetActive(true);
            // The handlers below capture this same data object and change its fields in place;
            // nothing here copies or saves it.
            var optionService = OptionService.Instance;
            var data = optionService.OptionData;
            // UniRx's OnValueChangedAsObservable emits the toggle's current value on subscribe, so
            // each handler first writes back the value Initialize has just set rather than a stale
            // one.
            Initialize(data);

            // Only "on" toggles are observed; the "off" partner changes the value by turning its
            // "on" toggle off.
            neglectOnToggle.OnValueChangedAsObservable().Subscribe(b =>
            {
                data.IsEnabledLeavingVoice = b;
            }).AddTo(neglectOnToggle);

            // Random character display cannot be changed while the tutorial is active.
            var isTutorialActive = TutorialInfo.Instance.IsTutorialActive();
            // Both toggles of the pair are locked together, so neither side can change the setting
            // during the tutorial.
            randomOffToggle.interactable = !isTutorialActive;
            randomOnToggle.interactable = !isTutorialActive;
            
            randomOnToggle.OnValueChangedAsObservable().Subscribe(b =>
            {
                data.IsEnabledRandomCharacter = b;
            }).AddTo(randomOnToggle);

            animationOnToggle.OnValueChangedAsObservable().Subscribe(b =>
            {
                data.IsEnabledEmoteAnimation = b;
            }).AddTo(animationOnToggle);

            particleSystemOnToggle.OnValueChangedAsObservable().Subscribe(b =>
            {
                data.IsEnabledParticleSystem = b;
            }).AddTo(animationOnToggle);

            // Where(b => b) reacts only to the toggle being turned on, so one level is written per
            // switch.
            effectLowToggle.OnValueChangedAsObservable().Where(b => b).Subscribe(_ =>
            {
                // Example: with low on, turning middle on sets QualityLevel to 1; the low toggle's
                // switch to false is dropped by the filter, so the level is not reset.
                data.QualityLevel = 0;
            }).AddTo(effectLowToggle);

            effectMiddleToggle.OnValueChangedAsObservable().Where(b => b).Subscribe(_ =>
            {
                data.QualityLevel = 1;
            }).AddTo(effectMiddleToggle);

            effectHighToggle.OnValueChangedAsObservable().Where(b => b).Subscribe(_ =>
            {
                data.QualityLevel = 2;
            }).AddTo(effectHighToggle);

            // A missing toggle is simply left unsubscribed, in the same way UpdateScreenToggle
            // skips it.
            if (screenLowToggle != null)
            screenLowToggle.OnValueChangedAsObservable().Where(b => b).Subscribe(_ =>
            {
                data.ScreenSizeLevel = 0;
                // Choosing a size level also clears full screen, keeping the flags in the state
                // UpdateScreenToggle would show as this single toggle.
                data.IsFullScreen = false;
            }).AddTo(screenLowToggle);

            if (screenMiddleToggle != null)
            screenMiddleToggle.OnValueChangedAsObservable().Where(b => b).Subscribe(_ =>
            {
                data.ScreenSizeLevel = 1;
                data.IsFullScreen = false;
            }).AddTo(screenMiddleToggle);

            if (screenHighToggle != null)
            screenHighToggle.OnValueChangedAsObservable().Where(b => b).Subscribe(_ =>
            {
                data.ScreenSizeLevel = 2;
                data.IsFullScreen = false;
            }).AddTo(screenHighToggle);

            // Choosing full screen keeps ScreenSizeLevel, so the previous size level comes back
            // when full screen is left.
            if (screenFullToggle != null)
            screenFullToggle.OnValueChangedAsObservable().Where(b => b).Subscribe(_ =>
            {
                data.IsFullScreen = true;
            }).AddTo(screenFullToggle);

            medalTypeNameOnToggle.OnValueChangedAsObservable().Subscribe(b =>
            {
                data.IsVisibleMedalTypeName = b;
            }).AddTo(medalTypeNameOnToggle);

            // All the setup work is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
    }
}

/*
 * A loading screen whose slider shows progress and whose decoration comes from a randomly chosen
 * loading message. LoadingViewSetting is static, so other screens can pass in their own particle,
 * image and text objects. It hides them all, then shows either a still image or a unit stand image
 * with a tip, depending on the message type, and returns the chosen message.
 */
using Gemini.UI.Anim;
using GeServerAgent.Model.Entity.ViewModel.Loading;
using GeServerAgent.Model.Service;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class LoadingScreen : LoadingScreenBase
    {
        [SerializeField] private ParticleSystem particleSystemOnLoading;
        [SerializeField] private Image unitStandImage;
        [SerializeField] private Slider slider;
        [SerializeField] private Text sliderValueText;
        [SerializeField] private Text tipsText;
        [SerializeField] private Image stillImage;

        /// <summary>
        /// Shared by every caller of LoadingViewSetting; while one call is between its awaits, any
        /// other call returns null at once.
        /// </summary>
        private static bool isLoading = false;

        public override float Progress
        {
            get
            {
                return slider.value;
            }
            set
            {
                slider.value = value;
                // Progress is a fraction from 0 to 1. A value of 0.456 shows as 45% because the
                // cast truncates, and out-of-range values are clamped, so 1.2 shows 100%.
                sliderValueText.text = string.Format("{0}%", Mathf.Clamp((int)(value * 100), 0, 100));
            }
        }


        protected override async Task LoadResourceAsync()
        {
            await LoadingViewSetting(particleSystemOnLoading, unitStandImage, tipsText, stillImage, false);
        }

        public static async Task<LoadingMessageEntity> LoadingViewSetting(
            ParticleSystem particle,
            Image standImage,
            Text tips,
            Image stillImage,
            bool allowResourceUnload)
        {
            // A null result means either that a load is already running or that no message was
            // available; in both cases nothing is changed.
            if (isLoading)
            {
                return null;
            }

            var loadingMessageEntity = LoadingScreenService.Instance.GetRandomLoadingMessage(false);
            if (loadingMessageEntity == null)
            {
                return null;
            }

            isLoading = true;

            // Everything starts hidden and the stand image starts fully transparent, so only the
            // branch for the message type shows anything; any other type leaves all of it hidden.
            particle.gameObject.SetActive(OptionService.Instance.OptionData.IsEnabledParticleSystem);
            standImage.color = new Color(1f, 1f, 1f, 0f);
            standImage.gameObject.SetActive(false);
            tips.transform.parent.gameObject.SetActive(false);
            stillImage.gameObject.SetActive(false);

            switch (loadingMessageEntity.Type)
            {
                case 2:
                    // 静止画を表示するタイプ
                    {
                        var loadedImage = stillImage;
                        var sprite =
                                await BackgroundImageSetting
                                        .CreateInstance("Loading/" + loadingMessageEntity.ImageResourceId + ".png")
                                        .Load();
                        loadedImage.sprite = sprite;

                        stillImage.gameObject.SetActive(true);
                    }
                    break;
                case 1:
                    // キャラ立ち絵を表示するタイプ
                    {
                        tips.text = loadingMessageEntity.Message;
                        var setting = UnitStandImageSetting.CreateInstance(loadingMessageEntity.UnitId, 0);
                        // A cached sprite is used when present, and the sprite is loaded only
                        // otherwise.
                        var cachedSprite = setting.GetCachedSprite();
                        if (cachedSprite == null)
                        {
                            cachedSprite = await setting.Load();
                        }

                        var standImageSetting =
                            GeServerAgent.Model.Service.ResourceService.Instance
                            .GetUnitResourceViewSetting(loadingMessageEntity.UnitId, 0);
                        ImageUtility.SetStandImage(
                            standImage,
                            cachedSprite,
                            standImageSetting,
                            true,
                            allowResourceUnload);

                        standImage.gameObject.SetActive(true);
                        tips.transform.parent.gameObject.SetActive(true);

                        // The stand image fades from transparent to opaque over 0.2 seconds before
                        // the loading flag is cleared.
                        await standImage.Anim().FadeTo(1f, 0.2f);
                    }
                    break;
            }

            isLoading = false;

            return loadingMessageEntity;
        }
    }
}

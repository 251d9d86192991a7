/*
 * Holds the home screen's loaded assets: background sprite, BGM clip, banners, login popups and
 * login bonuses. LoadAsync refreshes the background only when its id changes, chooses and preloads
 * the BGM, and rebuilds the banner list, reusing sprites already loaded for the same resource id.
 * LoadPopupsAsync and LoadLoginBonusAsync clear and refill their lists from server entities,
 * awaiting each image in turn so the list order matches the input order. It is serializable so
 * HomeModel can carry its inspector fields, such as the BGM settings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using GeServerAgent.Model.Entity.ViewModel.Home;
using GeServerAgent.Model.Entity.ViewModel.LoginBonus;
using GeServerAgent.Model.Entity.ViewModel.LoginPopup;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// ホーム画面リソースロジック
    /// </summary>
    [Serializable]
    public class HomeModelResource
    {
        /// <summary>
        /// Used whenever HomeService reports no background image id.
        /// </summary>
        public const string DefaultBackgroundImageId = "bg_00210001.png";

        /// <summary>
        /// 画面背景
        /// </summary>
        public string backgroundImageId;

        /// <summary>
        /// 画面背景
        /// </summary>
        public Sprite BackgroundSprite { get; private set; }

        /// <summary>
        /// BGM
        /// </summary>
        private AudioClip bgmClip;

        /// <summary>
        /// BGM
        /// </summary>
        [SerializeField] private BgmSetting bgmSetting;
        /// <summary>
        /// BGM apply startTime
        /// </summary>
        [SerializeField] public string startAtLimitedBgm = "2019/12/25 12:00:00";
        private DateTime startAt = new DateTime(1970, 1, 1, 0, 0, 0);
        /// <summary>
        /// BGM apply endTime
        /// </summary>
        [SerializeField] public string endAtLimitedBgmTime = "2020/01/08 12:00:00";
        private DateTime endAt = new DateTime(1970, 1, 1, 0, 0, 0);
        /// <summary>
        /// BGM
        /// </summary>
        [SerializeField] private BgmSetting limitedBgmSetting;
        /// <summary>
        /// BGM
        /// </summary>
        private AudioClip limitedBgmClip;

        /// <summary>
        /// バナー情報
        /// </summary>
        public List<Banner> Banners { get; private set; } = new List<Banner>();

        /// <summary>
        /// ポップアップバナーのリソースロジック
        /// </summary>
        public List<Popup> Popups = new List<Popup>();

        /// <summary>
        /// ログインボーナスのリソースロジック
        /// </summary>
        public List<LoginBonus> LoginBonuses = new List<LoginBonus>();

        /// <summary>
        /// 各種リソースを読み込みます
        /// </summary>
        public async Task LoadAsync()
        {
            var backEntityBackgroundImageId = HomeService.Instance.GetBackGroundImage() ?? DefaultBackgroundImageId;
            // Reloads when nothing is loaded yet or the id has changed; the same id with a loaded
            // sprite keeps the existing sprite.
            if (this.BackgroundSprite == null || this.backgroundImageId != backEntityBackgroundImageId)
            {
                this.backgroundImageId = backEntityBackgroundImageId;
                this.BackgroundSprite = await BackgroundImageSetting.CreateInstance(this.backgroundImageId).Load(false);
            }

            await LoadHomeBgm();

            var newBanners = new List<Banner>();
            foreach (var banner in HomeService.Instance.GetBanners())
            {
                // Reuses a sprite from the previous list with the same ResourceId, so only new
                // banners are downloaded; for example, going from banners A, B to B, C loads only
                // C.
                var bannerImage = this.Banners.FirstOrDefault(b => b.banner.ResourceId == banner.ResourceId)?.sprite;
                if (bannerImage == null)
                {
                    bannerImage = await BannerImageSetting.CreateInstance(Config.BannerImageConfig.BannerType.Home, banner.ResourceId, ImageSettingBase.LoadingType.Uri).Load(true);
                }

                // A banner whose image load returns null is left out instead of being added
                // without a sprite.
                if (bannerImage != null)
                {
                    newBanners.Add(new Banner(banner, bannerImage));
                }
            }

            // Swapping in the new list drops banners the service no longer returns.
            this.Banners = newBanners;
        }

        /// <summary>
        /// HomeのBgmをロードする
        /// </summary>
        private async Task LoadHomeBgm()
        {
            // Starts from the inspector BgmSetting and switches to a setting built from a random
            // sound album track when one exists.
            var currentBgmSetting = this.bgmSetting;
            var homeSettingTrack = HomeService.Instance.getRandomPlayerSoundAlbumTrack();
            if (homeSettingTrack != null)
            {
                currentBgmSetting = BgmSetting.CreateInstance(await HomeService.Instance.getBgmPath(homeSettingTrack), false);
            }

            var limitedBgmPath = HomeService.Instance.GetHomeSettingBgm();
            // The limited track wins when the service marks it as priority or no album track
            // exists, but only if its path is non-null; for example, with an album track and no
            // priority, Preload(null) runs on the album setting.
            if (HomeService.Instance.isPriorityLimitedBgm() || homeSettingTrack == null)
            {
                if (limitedBgmPath != null)
                {
                    this.bgmClip = await currentBgmSetting.Preload(limitedBgmPath);
                    return;
                }
            }
            this.bgmClip = await currentBgmSetting.Preload(null);
        }

        public async Task LoadPopupsAsync(List<PopupImageEntity> popupEntities)
        {
            // Cleared first, so a failure partway through leaves only the popups loaded before it.
            this.Popups.Clear();
            foreach (var entity in popupEntities)
            {
                // Each image is awaited in turn, so Popups keeps the entities' order, which
                // HomeLoginPopupBinder uses as display order; every popup starts visible.
                this.Popups.Add(new Popup(entity, await LoginPopupImageSetting.CreateInstance(entity.ImageResourceId, ImageSettingBase.LoadingType.Uri).Load(true)));
            }
        }

        public async Task LoadLoginBonusAsync(List<LoginBonusEntity> loginBonuses)
        {
            this.LoginBonuses.Clear();
            // A null list leaves LoginBonuses empty.
            if (loginBonuses == null)
            {
                return;
            }

            foreach (var entity in loginBonuses)
            {
                var background = await BackgroundImageSetting.CreateInstance(entity.BackgroundImageResourceId).Load(false);
                var title = await LoginBonusTitleImageSetting.CreateInstance(entity.Title).Load(false);
                // Progress is treated as 1-based: Progress 1 picks the first reward, so it must be
                // between 1 and the reward count.
                var loginBonusRewardEntity = entity.LoginBonusRewardList[entity.Progress -1];
                var character = await UnitStandImageSetting.CreateInstance(loginBonusRewardEntity.UnitId, loginBonusRewardEntity.VariationNumber).Load(true);
                // The extra image is loaded only when ImageResourceId is set; otherwise it stays
                // null.
                var image = string.IsNullOrEmpty(entity.ImageResourceId) ? null : await LoginBonusTitleImageSetting.CreateInstance(entity.ImageResourceId).Load(false);
                this.LoginBonuses.Add(new LoginBonus(entity, background, title, image, character));
            }
        }

        public void UnloadLoginBonus()
        {
            this.LoginBonuses.Clear();
        }

        /// <summary>
        /// BGMの再生
        /// </summary>
        public void PlayBgm()
        {
            // Plays the clip chosen by LoadHomeBgm, so LoadAsync must have completed first.
            SingletonMonoBehaviour<Gemini.Resource.Sound.AudioManager>.Instance.PlayBgm(bgmClip, 0.5f, true, false, 0f);
        }

        /// <summary>
        /// バナーに表示する情報の構造体
        /// </summary>
        public class Banner
        {
            /// <summary>
            /// バナー情報
            /// </summary>
            public HomeBannerEntity banner { get; private set; }

            /// <summary>
            /// 表示するバナー画像
            /// </summary>
            public Sprite sprite { get; private set; }

            public Banner(HomeBannerEntity banner, Sprite sprite)
            {
                this.banner = banner;
                this.sprite = sprite;
            }
        }

        /// <summary>
        /// ポップアップ情報の構造体
        /// </summary>
        public class Popup
        {
            public PopupImageEntity Entity { get; private set; }

            /// <summary>
            /// 表示するポップアップバナー画像
            /// </summary>
            public Sprite Sprite { get; private set; }
            /// <summary>
            /// Starts true; HomeLoginPopupBinder clears it when the user opts out, and popups left
            /// false have their ids sent to LoginPopupService.
            /// </summary>
            public bool IsVisible { get; set; }

            public Popup(PopupImageEntity entity, Sprite sprite)
            {
                this.Entity = entity;
                this.Sprite = sprite;
                this.IsVisible = true;
            }
        }

        /// <summary>
        /// ログインボーナスイメージ情報の構造体
        /// </summary>
        public class LoginBonus
        {
            public LoginBonusEntity Entity { get; private set; }

            public Sprite Background { get; private set; }
            public Sprite Title { get; private set; }
            public Sprite Image { get; private set; }
            public Sprite Character { get; private set; }

            public LoginBonus(LoginBonusEntity entity, Sprite background, Sprite title, Sprite image, Sprite character)
            {
                this.Entity = entity;
                this.Background = background;
                this.Title = title;
                this.Image = image;
                this.Character = character;
            }
        }
    }

}

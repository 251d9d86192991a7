/*
 * Shows one album entry as a named banner icon and fills it by one of two paths. The coroutine
 * path takes an event title entity: RefreshBanner runs InitializeBanner, which keeps the entity,
 * picks a banner type and resource, loads the image, shows the icon and binds clicks to the
 * OnClick property. The async path takes a UI scene scenario: Refresh awaits Initialize, which
 * loads the sprite, stops if the icon was destroyed meanwhile, and binds clicks to the given
 * callback. The name label is hidden on both paths, unless the async path loads a sprite named
 * "empty".
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Event;
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	/// <summary>
	/// シナリオアイコン
	/// </summary>
	public class AlbumIcon : IconBase
	{
        /// <summary>
        /// プロローグのイベントバナーID
        /// </summary>
        private const string PROLOGUE_BANNER_RESOURCE_ID = "banner_main001.png";

        /// <summary>
        /// イベント情報
        /// </summary>
        public EventTitleEntity EventTitleEntity { get; private set; } = null;

		/// <summary>
		/// 名前
		/// </summary>
		[SerializeField]
		private Text Name = null;

        /// <summary>
        /// バナー
        /// </summary>
        [SerializeField]
        private Image Banner = null;

        /// <summary>
        /// クリックした際のバインドする処理
        /// </summary>
        public Action<EventTitleEntity> OnClick { get; set; } = null;

        /// <summary>
        /// バナー更新
        /// </summary>
        /// <param name="eventView"></param>
        /// <param name="finishCallBack"></param>
        public IEnumerator RefreshBanner(EventTitleEntity eventView, Action<bool> finishCallBack)
        {
            // Waits until InitializeBanner finishes and passes its result straight to
            // finishCallBack, so callers get the same bool that InitializeBanner reports.
            yield return StartCoroutine(
                 InitializeBanner(eventView, (callback) =>
                 {
                     finishCallBack(callback);
                 })
             );
        }

        /// <summary>
        /// バナー更新
        /// </summary>
        /// <param name="eventView"></param>
        /// <param name="finishCallBack"></param>
        public IEnumerator InitializeBanner(EventTitleEntity eventView, Action<bool> finishCallBack)
        {
            // Stored before Bind() runs because its click handler reads this property when a click
            // happens, not when it is bound.
            EventTitleEntity = eventView;

            // 名前
            this.Name.text = eventView.Name;

            BannerImageSetting bannerSetting;
            // Prologue is checked first, so an entity flagged as both prologue and event gets the
            // fixed prologue banner with the Area type, and its own BannerImageResourceId is
            // ignored.
            if (eventView.IsPrologue)
            {
                // プロローグ
                bannerSetting = BannerImageSetting.CreateInstance(
                    Config.BannerImageConfig.BannerType.Area,
                    PROLOGUE_BANNER_RESOURCE_ID,
                    ImageSettingBase.LoadingType.AssetBundle);
            }
            else if (eventView.IsEvent)
            {
                // オフィスイベント
                bannerSetting = BannerImageSetting.CreateInstance(
                    Config.BannerImageConfig.BannerType.OfficeEvent,
                    eventView.BannerImageResourceId,
                    ImageSettingBase.LoadingType.AssetBundle);
            }
            else
            {
                // エリア
                bannerSetting = BannerImageSetting.CreateInstance(
                    Config.BannerImageConfig.BannerType.Area,
                    eventView.BannerImageResourceId,
                    ImageSettingBase.LoadingType.AssetBundle);
            }


            bannerSetting.LoadTo(this.Banner, true);

            // On this path the name label is hidden whether or not the banner image loads.
            Name.gameObject.SetActive(false);
            this.gameObject.SetActive(true);
            Bind();
            // Waits one frame before reporting, and the result reported is true on every path
            // through this method.
            yield return null;

            finishCallBack(true);
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="uiSceneScenario"></param>
        /// <param name="clickCallBack"></param>
        public async Task Refresh(UiSceneScenarioEntity uiSceneScenario, Action<UiSceneScenarioEntity> clickCallBack)
		{
			await Initialize(uiSceneScenario, clickCallBack);
		}

		/// <summary>
		/// バインド
		/// </summary>
		/// <param name="uiSceneScenario"></param>
		/// <param name="clickCallBack"></param>
		private void Bind(UiSceneScenarioEntity uiSceneScenario, Action<UiSceneScenarioEntity> clickCallBack)
		{
			// Captures this scenario and callback, so each click reports the scenario passed at
			// bind time; a null callback is skipped.
			IconButton.OnClick(x =>
			{
				clickCallBack?.Invoke(uiSceneScenario);
			}, 0.5f, null);
		}

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="uiSceneScenario"></param>
		/// <param name="clickCallBack"></param>
		private async Task Initialize(UiSceneScenarioEntity uiSceneScenario, Action<UiSceneScenarioEntity> clickCallBack)
		{
            Name.text = uiSceneScenario.UiSceneType.GetLabel();
            // バナー
            var resource = await BannerImageSetting.CreateInstance(Config.BannerImageConfig.BannerType.UiScene, uiSceneScenario.BannerImageResourceId, ImageSettingBase.LoadingType.AssetBundle).Load(true);

            // 読み込んだ先のGameObjectが削除された可能性がある
            if (null == this
                || null == this.gameObject)
            {
                return;
            }

            // The label stays visible only when the loaded sprite is named "empty"; a null
            // resource gives a null name, which differs from "empty", so the label is hidden in
            // that case too.
            if ("empty" != resource?.name)
            {
                Name.gameObject.SetActive(false);
            }
            // Assigned even when resource is null.
            Banner.sprite = resource;
            this.gameObject.SetActive(true);

            Bind(uiSceneScenario, clickCallBack);
		}

        /// <summary>
        /// Bind
        /// </summary>
        private void Bind()
        {
            // Reads the EventTitleEntity property at click time, so a later InitializeBanner call
            // changes what is reported without rebinding.
            IconButton.OnClick(x =>
            {
                OnClick?.Invoke(EventTitleEntity);
            }, 0.5f, null);
        }

        /// <summary>
        /// 後始末
        /// </summary>
        public override void Dispose()
        {
			base.Dispose();
        }

        #region 選択関連のイベント
        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
		#endregion
	}
}

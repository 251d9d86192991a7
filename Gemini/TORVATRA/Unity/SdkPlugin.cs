/*
 * Static entry point for the SDK on the Unity side. Initialize runs one-time setup of JSON
 * mapping, log filtering and the native plugin. Every screen-opening method forwards to the native
 * bridge, which is always the Android plugin instance. Login info and settings are fetched from
 * the bridge once and cached, while socialApiPath and communityInfo are read on every access.
 */
using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UniRx;
using UniRx.Diagnostics;
using TORVATRA.Unity.Api;

namespace TORVATRA.Unity
{
	public static class SdkPlugin
	{
		/// <summary>
		/// Nullable so that null marks "not yet fetched"; the loginInfo getter fills it on first
		/// read.
		/// </summary>
		static LoginInfo? _loginInfo = null;
		static SdkSettings _settings;
		static bool _initialized;

		public static void Initialize()
		{
			InitializeIfNeeded();
		}

		/// <summary>
		/// プロフィール画面を開く
		/// </summary>
		public static IObservable<WebViewEvent> OpenProfileViewAsObservable()
		{
			return nativeBridge.OpenWebViewAsObservable(WebViewPageKind.Profile, null);
		}

		/// <summary>
		/// サポート画面を開く
		/// </summary>
		public static IObservable<WebViewEvent> OpenSupportViewAsObservable()
		{
			return nativeBridge.OpenWebViewAsObservable(WebViewPageKind.Support, null);
		}

		/// <summary>
		/// お問い合わせ画面を開く
		/// </summary>
		public static IObservable<WebViewEvent> OpenInquiryViewAsObservable()
		{
			return nativeBridge.OpenWebViewAsObservable(WebViewPageKind.Inquiry, null);
		}

		/// <summary>
		/// 設定画面を開く
		/// </summary>
		public static IObservable<WebViewEvent> OpenSettingsViewAsObservable()
		{
			return nativeBridge.OpenWebViewAsObservable(WebViewPageKind.Settings, null);
		}

		/// <summary>
		/// 友達招待画面を開く
		/// </summary>
		public static IObservable<WebViewEvent> OpenInviteViewAsObservable()
		{
			return nativeBridge.OpenWebViewAsObservable(WebViewPageKind.Invite, null);
		}

		/// <summary>
		/// APIで取得した決済情報をもとに、購入画面を開く
		/// </summary>
		public static IObservable<WebViewEvent> OpenPaymentViewAsObservable(Payment payment)
		{
			// Both checks throw at call time. The transactionUrl becomes the page argument, where
			// every other page passes null.
			if (payment == null)
				throw new ArgumentNullException(nameof(payment));
			if (String.IsNullOrEmpty(payment.transactionUrl))
				throw new ArgumentNullException("payment.transactionUrl must not be Null or Empty");

			return nativeBridge.OpenWebViewAsObservable(WebViewPageKind.Payment, payment.transactionUrl);
		}

		/// <summary>
		/// ポイント画面を開く
		/// </summary>
		public static IObservable<WebViewEvent> OpenChargePointViewAsObservable()
		{
			return nativeBridge.OpenWebViewAsObservable(WebViewPageKind.Point, null);
		}

		/// <summary>
		/// ゲームストア画面を開く。
		/// </summary>
		public static void OpenGameStore()
		{
			nativeBridge.OpenGameStore();
		}

		public static void OpenMyGames()
		{
			nativeBridge.OpenMyGames();
		}

		public static void OpenCommunity()
		{
			nativeBridge.OpenCommunity();
		}

		public static void OpenInfomation()
		{
			nativeBridge.OpenInformation();
		}

		public static void OpenTermsOfServiceView()
		{
			nativeBridge.OpenTermsOfServiceView();
		}

		public static void OpenUpgradeDialogForGuest()
		{
			nativeBridge.OpenUpgradeDialogForGuest();
		}

		internal static LoginInfo loginInfo
		{
			get
			{
				// After the first fetch, the cached value is returned even if the native side
				// changes; UpdateSecurityToken replaces it.
				if (!_loginInfo.HasValue)
				{
					_loginInfo = nativeBridge.loginInfo;
				}
				return _loginInfo.Value;
			}
			private set
			{
				_loginInfo = value;
			}
		}

		internal static void UpdateSecurityToken(SecurityToken securityToken)
		{
			// Reads through the getter, so it first fetches from the bridge if nothing is cached.
			// It then keeps the user id, exploitId and access token and swaps in the new security
			// token.
			_loginInfo = new LoginInfo(loginInfo.userId, loginInfo.exploitId, loginInfo.accessToken, securityToken);
		}

		public static SdkSettings settings
		{
			get
			{
				// A null result from the bridge is not cached, so the next read asks again.
				if (_settings == null)
				{
					_settings = nativeBridge.settings;
				}
				return _settings;
			}
		}

		internal static SocialApiInfo socialApiPath
		{
			get
			{
				return nativeBridge.socialApiInfo;
			}
		}

		public static CommunityInfo communityInfo
		{
			get
			{
				return nativeBridge.communityInfo;
			}
		}

		internal static INativePlugin nativeBridge
		{
			get
			{
				return AndroidNativePlugin.instance;
			}
		}

		static void InitializeLogger()
		{
			// Non-Log entries, such as warnings and errors, always pass; plain Log entries pass
			// only in sandbox mode or outside the "prod" environment. For example, environment
			// "prod" with no "sandbox" in developmentMode drops Log entries but keeps warnings.
			// Settings are read for each entry.
			Logger.logStream
				.Where(x => x.LogType != LogType.Log || (settings.IsSandbox() || (!settings.IsProduct())))
				.Select(x => new LogEntry(x.LoggerName, x.LogType, x.Timestamp, "[TORVATRA SDK Plugin]: " + x.Message, x.Context, x.Exception, x.StackTrace, x.State))
				.LogToUnityDebug();
		}

		[UnityEngine.Scripting.Preserve]
		static void InitializeIfNeeded()
		{
			// The flag makes repeated Initialize calls do nothing; the three setup steps run once,
			// in this order.
			if (!_initialized)
			{
				JsonMapperSettings.Initialize();
				InitializeLogger();
				AndroidNativePlugin.Initialize();
			}
			_initialized = true;
		}
	}
}

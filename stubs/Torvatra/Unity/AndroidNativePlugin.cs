// Stand-in for the platform SDK's native bridge (the platform app's code on the device that signs the
// user in and shows the platform's pages). Plain: Initialize signs a guest user in on the platform
// stand-in (Platform); pages are not shown, each one answers as closed by the user, so a payment page
// never reports a payment.
using System;
using System.Collections.Generic;
using UniRx;

namespace TORVATRA.Unity
{
	internal class AndroidNativePlugin : INativePlugin
	{
		internal static AndroidNativePlugin instance { get; private set; }

		readonly LoginInfo _loginInfo;
		readonly SdkSettings _settings;

		AndroidNativePlugin(LoginInfo loginInfo, SdkSettings settings)
		{
			_loginInfo = loginInfo;
			_settings = settings;
		}

		internal static void Initialize()
		{
			if (instance != null) { return; }
			var person = Platform.SignUpGuest();
			var loginInfo = new LoginInfo(person.id, person.id,
				new AccessToken(Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N")),
				new SecurityToken(Guid.NewGuid().ToString("N")));
			var settings = new SdkSettings("gemini", "Gemini", "sandbox", string.Empty, string.Empty, "dev");
			instance = new AndroidNativePlugin(loginInfo, settings);
			Logger.Log("signed in as user " + person.id);
		}

		public LoginInfo loginInfo { get { return _loginInfo; } }
		public SdkSettings settings { get { return _settings; } }
		public SocialApiInfo socialApiInfo { get { return new SocialApiInfo(string.Empty); } }
		public CommunityInfo communityInfo { get { return new CommunityInfo(string.Empty); } }

		/// <summary>
		/// The page is not shown: it answers at once as closed by the user. A payment page leaves its
		/// payment unpaid.
		/// </summary>
		public IObservable<WebViewEvent> OpenWebViewAsObservable(WebViewPageKind kind, string url)
		{
			return new PlatformCall<WebViewEvent>(() =>
			{
				Logger.Log("web view " + kind + (url != null ? " " + url : "") + " closed");
				return new WebViewEvent
				{
					kind = WebViewEventKind.Cancelled,
					values = new List<string>(),
					value = url,
					message = "closed by the user",
				};
			});
		}

		public void OpenGameStore() { Logger.Log("game store page not shown"); }
		public void OpenMyGames() { Logger.Log("my games page not shown"); }
		public void OpenInformation() { Logger.Log("information page not shown"); }
		public void OpenTermsOfServiceView() { Logger.Log("terms of service page not shown"); }
		public void OpenCommunity() { Logger.Log("community page not shown"); }
		public void OpenRecommendedGame(string appId) { Logger.Log("recommended game " + appId + " not shown"); }
		public void OpenUpgradeDialogForGuest() { Logger.Log("guest upgrade dialog not shown"); }

		public IObservable<List<RecommendedGame>> GetRecommendedGamesAsObservable()
		{
			return new PlatformCall<List<RecommendedGame>>(() => new List<RecommendedGame>());
		}

		public IObservable<Unit> ShowToastAsObservable(string message)
		{
			return new PlatformCall<Unit>(() =>
			{
				Logger.Log("toast: " + message);
				return Unit.Default;
			});
		}
	}
}

/*
 * Internal contract for a native backend: read-only login, settings, social API and community
 * info, calls that open pages, and UniRx observables for web view events, recommended games and
 * toasts.
 */
using System;
using System.Collections.Generic;
using UniRx;

namespace TORVATRA.Unity
{
	internal interface INativePlugin
	{
		LoginInfo loginInfo { get; }
		SdkSettings settings { get; }
		SocialApiInfo socialApiInfo { get; }
		CommunityInfo communityInfo { get; }
		IObservable<WebViewEvent> OpenWebViewAsObservable(WebViewPageKind kind, string url);
		void OpenGameStore();
		void OpenMyGames();
		void OpenInformation();
		void OpenTermsOfServiceView();
		void OpenCommunity();
		IObservable<List<RecommendedGame>> GetRecommendedGamesAsObservable();
		void OpenRecommendedGame(string appId);
		void OpenUpgradeDialogForGuest();
		/// <summary>
		/// Unit carries no value; the observable only signals the toast.
		/// </summary>
		IObservable<Unit> ShowToastAsObservable(string message);
	}
}

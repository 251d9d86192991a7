// Stand-in for the platform SDK's obsolete entry point: the two request APIs (three-legged for the
// signed-in user, two-legged batch) and the signed-in user's settings.
using System;
using System.Collections.Generic;

namespace TORVATRA.Unity.Api
{
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public static class Torvatra
	{
		public static TorvatraBatchApi BatchApi { get; } = new TorvatraBatchApi();
		public static TorvatraRequestApi RequestApi { get; } = new TorvatraRequestApi();
		public static TorvatraSettings Settings { get; } = new TorvatraSettings();
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraSettings
	{
		public string UserId { get { return SdkPlugin.loginInfo.userId; } }
	}

	/// <summary>
	/// Requests made as the signed-in user (three-legged).
	/// </summary>
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraRequestApi : TorvatraApi
	{
		internal TorvatraRequestApi()
		{
		}

		public TorvatraPeopleRequest RequestProfile()
		{
			return new TorvatraPeopleRequest(this) { Guid = RestApi.Guid.Me, Selector = RestApi.Selector.Self };
		}

		public TorvatraPeopleRequest RequestFriends()
		{
			return new TorvatraPeopleRequest(this) { Guid = RestApi.Guid.Me, Selector = RestApi.Selector.Friends };
		}

		public TorvatraIgnorelistRequest RequestIgnorelist(int startIndex, int count)
		{
			return new TorvatraIgnorelistRequest(this) { Method = "GET", Guid = RestApi.Guid.Me, Selector = RestApi.Selector.All, StartIndex = startIndex, Count = count };
		}

		public TorvatraIgnorelistRequest CheckIgnoredUser(string target)
		{
			return new TorvatraIgnorelistRequest(this) { Method = "GET", Guid = RestApi.Guid.Me, Selector = RestApi.Selector.All, Pid = target };
		}

		public TorvatraThumbnailRequest RequestThumbnail(string pid, ThumbnailSize size, bool isAdjustVga)
		{
			var request = new TorvatraThumbnailRequest(this) { AppId = RestApi.AppId.App, Size = size, IsAdjustVga = isAdjustVga };
			request.Pid.Add(pid);
			return request;
		}

		public TorvatraInspectionRequest RequestUserText(string textId)
		{
			return new TorvatraInspectionRequest(this) { Method = "GET", AppId = RestApi.AppId.App, TextId = textId };
		}

		public TorvatraInspectionRequest PostUserText(string text)
		{
			return new TorvatraInspectionRequest(this) { Method = "POST", AppId = RestApi.AppId.App, Data = text };
		}

		public TorvatraInspectionRequest UpdateUserText(string textId, string text)
		{
			return new TorvatraInspectionRequest(this) { Method = "PUT", AppId = RestApi.AppId.App, TextId = textId, Data = text };
		}

		public TorvatraInspectionRequest DeleteUserText(string textId)
		{
			return new TorvatraInspectionRequest(this) { Method = "DELETE", AppId = RestApi.AppId.App, TextId = textId };
		}

		public TorvatraActivityRequest PostActivity(string title, string url, string mobileUrl, string touchUrl)
		{
			return new TorvatraActivityRequest(this)
			{
				Activity = new TorvatraActivity { Title = title, Url = url, MobileUrl = mobileUrl, TouchUrl = touchUrl },
			};
		}

		public TorvatraMessageRequest PostMessage(string title, string body, List<string> recipients, List<TorvatraUrl> urls)
		{
			return new TorvatraMessageRequest(this)
			{
				Method = "POST",
				Message = new TorvatraMessage { Title = title, Body = body, Recipients = recipients, Urls = urls },
			};
		}

		public TorvatraPaymentRequest PostPayment(TorvatraPayment payment)
		{
			return new TorvatraPaymentRequest(this)
			{
				Method = "POST",
				Guid = RestApi.Guid.Me,
				Selector = RestApi.Selector.Self,
				AppId = RestApi.AppId.App,
				Payment = payment,
			};
		}

		public TorvatraMakeRequestRequest PostMakeRequest(string url, IDictionary<string, string> postData)
		{
			return new TorvatraMakeRequestRequest(this) { Method = "POST", Url = url, PostData = postData };
		}
	}
}

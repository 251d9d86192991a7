// Stand-in for the platform SDK's social REST API (people, activities, messages, payments, user
// texts, ignore lists, thumbnails, makeRequest). Plain: each call is answered from the platform's
// records kept in this process (Platform); only makeRequest goes out, to the game's own server whose
// address the caller gives. A payment posted here stays unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace TORVATRA.Unity
{
	public static class RestApi
	{
		public static class Guid
		{
			public const string Me = "@me";
		}

		public static class Selector
		{
			public const string Self = "@self";
			public const string Friends = "@friends";
			public const string All = "@all";
		}

		public static class AppId
		{
			public const string App = "@app";
		}

		public static class MsgCollId
		{
			public const string Outbox = "@outbox";
		}

		static readonly HttpClient _http = new HttpClient();

		public static IObservable<RestApiResult<Person>> GetPeopleAsObservable(string userId, string selector, string friendUserId, IDictionary<string, string> queryParams, OAuthKind oauthKind)
		{
			return new PlatformCall<RestApiResult<Person>>(() =>
			{
				lock (Platform.Gate)
				{
					var owner = FindPerson(ResolveUser(userId, oauthKind));
					if (selector == Selector.Self)
					{
						return Platform.One(200, Platform.Select(owner, queryParams));
					}
					var friendIds = Platform.Friends[owner.id];
					if (friendUserId != null)
					{
						if (!friendIds.Contains(friendUserId)) { throw NotFound("friend " + friendUserId); }
						return Platform.One(200, Platform.Select(FindPerson(friendUserId), queryParams));
					}
					return Platform.Page(friendIds.Select(x => Platform.Select(FindPerson(x), queryParams)), queryParams);
				}
			});
		}

		public static IObservable<RestApiResult<UniRx.Unit>> PostActivityAsObservable(string userId, string selector, string appId, IDictionary<string, string> queryParams, Activity activity, OAuthKind oauthKind)
		{
			return new PlatformCall<RestApiResult<UniRx.Unit>>(() =>
			{
				if (activity == null || string.IsNullOrEmpty(activity.title)) { throw BadRequest("activity.title"); }
				lock (Platform.Gate)
				{
					FindPerson(ResolveUser(userId, oauthKind));
					Platform.Activities.Add(activity);
				}
				return Empty<UniRx.Unit>(201);
			});
		}

		public static IObservable<RestApiResult<UniRx.Unit>> PostMessageAsObservable(string userId, string msgCollId, IDictionary<string, string> queryParams, Message message, OAuthKind oauthKind)
		{
			return new PlatformCall<RestApiResult<UniRx.Unit>>(() =>
			{
				if (message == null || message.recipients.Count == 0) { throw BadRequest("message.recipients"); }
				lock (Platform.Gate)
				{
					FindPerson(ResolveUser(userId, oauthKind));
					foreach (var recipient in message.recipients) { FindPerson(recipient); }
					Platform.Messages.Add(message);
				}
				return Empty<UniRx.Unit>(201);
			});
		}

		public static IObservable<RestApiResult<Payment>> GetPaymentAsObservable(string userId, string selector, string appId, string paymentId, IDictionary<string, string> queryParams, OAuthKind oauthKind)
		{
			return new PlatformCall<RestApiResult<Payment>>(() =>
			{
				lock (Platform.Gate)
				{
					FindPerson(ResolveUser(userId, oauthKind));
					Payment payment;
					if (paymentId == null || !Platform.Payments.TryGetValue(paymentId, out payment)) { throw NotFound("payment " + paymentId); }
					return Platform.One(200, payment);
				}
			});
		}

		/// <summary>
		/// Registers the payment as ordered and gives it its id and the page where it is paid. It is
		/// not paid by this call, nor by anything else in the stand-in.
		/// </summary>
		public static IObservable<RestApiResult<Payment>> PostPaymentAsObservable(string userId, string selector, string appId, string paymentId, IDictionary<string, string> queryParams, Payment payment, OAuthKind oauthKind)
		{
			return new PlatformCall<RestApiResult<Payment>>(() =>
			{
				if (payment == null || payment.paymentItems.Count == 0) { throw BadRequest("payment.paymentItems"); }
				lock (Platform.Gate)
				{
					FindPerson(ResolveUser(userId, oauthKind));
					var id = Platform.NewPaymentId();
					var ordered = new Payment
					{
						paymentId = id,
						appId = SdkPlugin.settings.appId,
						status = PaymentStatus.Ordered,
						callbackUrl = payment.callbackUrl,
						finishPageUrl = payment.finishPageUrl,
						transactionUrl = "payment/" + id,
						message = payment.message,
						orderedTime = DateTime.Now,
						paymentItems = payment.paymentItems.ToList(),
					};
					Platform.Payments[id] = ordered;
					return Platform.One(201, ordered);
				}
			});
		}

		public static IObservable<RestApiResult<UserText>> GetInspectionAsObservable(string appId, string textIds, IDictionary<string, string> queryParams, OAuthKind oauthKind)
		{
			return new PlatformCall<RestApiResult<UserText>>(() =>
			{
				lock (Platform.Gate)
				{
					var texts = textIds.Split(',').Where(Platform.UserTexts.ContainsKey).Select(x => Platform.UserTexts[x]);
					return Platform.Page(texts, queryParams);
				}
			});
		}

		public static IObservable<RestApiResult<UserText>> PostInspectionAsObservable(string appId, string textId, IDictionary<string, string> queryParams, PostObject<string> text, OAuthKind oauthKind)
		{
			return new PlatformCall<RestApiResult<UserText>>(() =>
			{
				lock (Platform.Gate)
				{
					var author = ResolveUser(Guid.Me, oauthKind);
					var userText = new UserText
					{
						textId = Platform.NewTextId(),
						appId = SdkPlugin.settings.appId,
						authorId = author,
						ownerId = author,
						data = text.data,
						status = 0,
						createdTime = DateTime.Now,
					};
					userText.modifiedTime = userText.createdTime;
					Platform.UserTexts[userText.textId] = userText;
					return Platform.One(201, userText);
				}
			});
		}

		public static IObservable<RestApiResult<UniRx.Unit>> PutInspectionAsObservable(string appId, string textId, IDictionary<string, string> queryParams, PostObject<string> text, OAuthKind oauthKind)
		{
			return new PlatformCall<RestApiResult<UniRx.Unit>>(() =>
			{
				lock (Platform.Gate)
				{
					UserText userText;
					if (textId == null || !Platform.UserTexts.TryGetValue(textId, out userText)) { throw NotFound("text " + textId); }
					// A changed text waits for inspection again.
					userText.data = text.data;
					userText.status = 0;
					userText.modifiedTime = DateTime.Now;
					return Empty<UniRx.Unit>(200);
				}
			});
		}

		public static IObservable<RestApiResult<UniRx.Unit>> DeleteInspectionAsObservable(string appId, string textIds, IDictionary<string, string> queryParams, OAuthKind oauthKind)
		{
			return new PlatformCall<RestApiResult<UniRx.Unit>>(() =>
			{
				lock (Platform.Gate)
				{
					foreach (var id in textIds.Split(',')) { Platform.UserTexts.Remove(id); }
					return Empty<UniRx.Unit>(200);
				}
			});
		}

		public static IObservable<RestApiResult<Ignorelist>> GetIgnorelistAsObservable(string userId, string selector, string targetUserId, IDictionary<string, string> queryParams, OAuthKind oauthKind)
		{
			return new PlatformCall<RestApiResult<Ignorelist>>(() =>
			{
				lock (Platform.Gate)
				{
					var owner = FindPerson(ResolveUser(userId, oauthKind)).id;
					var entries = Platform.Ignorelists[owner]
						.Where(x => targetUserId == null || x == targetUserId)
						.Select(x => new Ignorelist { id = owner, ignorelistId = x });
					return Platform.Page(entries, queryParams);
				}
			});
		}

		/// <summary>
		/// One entry for each known user asked for; the platform keeps no pictures here, so the url is
		/// empty.
		/// </summary>
		public static IObservable<RestApiResult<Thumbnail>> GetThumbnailAsObservable(string appId, string userIds, IDictionary<string, string> queryParams, OAuthKind oauthKind)
		{
			return new PlatformCall<RestApiResult<Thumbnail>>(() =>
			{
				if (userIds == null) { throw BadRequest("userId"); }
				lock (Platform.Gate)
				{
					var entries = userIds.Split(',').Where(Platform.People.ContainsKey).Select(x => new Thumbnail { id = x, url = string.Empty });
					return Platform.Page(entries, queryParams);
				}
			});
		}

		/// <summary>
		/// Relays the post data to the game's own server at callbackUrl, with the user it is sent for,
		/// and hands back that server's answer.
		/// </summary>
		public static IObservable<MakeRequestResult> PostMakeRequestAsObservable(string name, string callbackUrl, IEnumerable<KeyValuePair<string, string>> postData, IDictionary<string, string> queryParams, OAuthKind oauthKind)
		{
			return new PlatformCall<MakeRequestResult>(() =>
			{
				var form = new List<KeyValuePair<string, string>>(postData ?? new KeyValuePair<string, string>[0]);
				form.Add(new KeyValuePair<string, string>("opensocial_viewer_id", SdkPlugin.loginInfo.userId));
				HttpResponseMessage response;
				try
				{
					response = _http.PostAsync(callbackUrl, new FormUrlEncodedContent(form)).GetAwaiter().GetResult();
				}
				catch (HttpRequestException e)
				{
					throw new WebException(e.Message, e, WebExceptionStatus.ConnectFailure, null);
				}
				using (response)
				{
					var result = new MakeRequestResult
					{
						statusCode = 200,
						rc = (int)response.StatusCode,
						body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult(),
					};
					foreach (var header in response.Headers.Concat(response.Content.Headers))
					{
						result.headers[header.Key] = string.Join(", ", header.Value);
					}
					return result;
				}
			});
		}

		/// <summary>
		/// "@me" is the signed-in user on whose behalf the call is made; a call without OAuth has none.
		/// </summary>
		static string ResolveUser(string userId, OAuthKind oauthKind)
		{
			if (oauthKind == OAuthKind.None) { throw new PlatformError(401, "Unauthorized"); }
			return userId == Guid.Me ? SdkPlugin.loginInfo.userId : userId;
		}

		static Person FindPerson(string userId)
		{
			Person person;
			if (userId == null || !Platform.People.TryGetValue(userId, out person)) { throw NotFound("user " + userId); }
			return person;
		}

		static RestApiResult<T> Empty<T>(int statusCode)
		{
			return new RestApiResult<T> { statusCode = statusCode, totalResults = 0, itemsPerPage = 0, startIndex = 0, entry = new List<T>() };
		}

		static WebException NotFound(string what)
		{
			return new PlatformError(404, "Not Found: " + what);
		}

		static WebException BadRequest(string what)
		{
			return new PlatformError(400, "Bad Request: " + what);
		}
	}
}

/*
 * Wraps RestApi's observable calls with fixed path parts (the @me user, the self, friends or all
 * selectors, the app id) and optional query builders. It validates id lists and ends each stream
 * with AppendHelperSettings, which adds a timeout and retries. The private methods take the OAuth
 * kind as a parameter: the nested Batch class passes TwoLegged and Request passes ThreeLegged, and
 * each exposes its own subset. retryCount and timeoutSeconds are shared static settings read
 * whenever a stream is composed, so changing them affects later calls only.
 */
using System;
using System.Net;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using UniRx;
using TORVATRA.Unity.Api;

namespace TORVATRA.Unity
{
	[UnityEngine.Scripting.Preserve]
	public static class RestApiHelper
	{
		/// <summary>
		/// Serves as the retry limit for each of the two retry stages in AppendHelperSettings, one
		/// for WebException and one for TimeoutException.
		/// </summary>
		public static int retryCount { get; set; } = 3;
		/// <summary>
		/// Time limit for a single attempt; the timeout sits inside the retries, so each
		/// resubscription gets a fresh window of 15 seconds by default.
		/// </summary>
		public static double timeoutSeconds { get; set; } = 15;
		#region private

		/// <summary>
		/// その他APIを叩くための基本メソッド、叩くAPIに合わせて必要なパラメータを設定して使用します。
		/// </summary>
		/// <param name="userId">対象のuserId。@meを使用した場合端末ログインユーザを指定。</param>
		/// <param name="queryParams">取得したいパラメータ。</param>
		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<Person>> GetProfile(string userId, PeopleQueryParameterBuilder queryParams, OAuthKind oauthKind)
		{
			// Uses the self selector with no friend id. A null builder is passed on as a null
			// query, a pattern every query-taking method here repeats.
			return RestApi.GetPeopleAsObservable(
				userId, RestApi.Selector.Self,
				null /* friendUserId に渡す必要の在る、引数は無い */,
				queryParams != null ? queryParams.Build() : null, oauthKind)
			.AppendHelperSettings();
		}

		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<Person>> GetFriends(string userId, PeopleQueryParameterBuilder queryParams, OAuthKind oauthKind)
		{
			// Differs from GetFriend only in the null friend id, so one RestApi call covers both
			// the friend list and the single-friend case.
			return RestApi.GetPeopleAsObservable(
				userId, RestApi.Selector.Friends,
				null /* friendUserId が渡されなかったらフレンド一覧を返す */,
				queryParams != null ? queryParams.Build() : null, oauthKind)
			.AppendHelperSettings();
		}

		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<Person>> GetFriend(string userId, string friendUserId, PeopleQueryParameterBuilder queryParams, OAuthKind oauthKind)
		{
			return RestApi.GetPeopleAsObservable(
				userId,
				RestApi.Selector.Friends, /* フレンド情報を取得するのは selector に friends を使う */
				friendUserId /* friendUserId が渡されているのでユーザ情報を返す */,
				queryParams != null ? queryParams.Build() : null, oauthKind)
			.AppendHelperSettings();
		}

		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<Person>> GetMyProfile(PeopleQueryParameterBuilder queryParams, OAuthKind oauthKind)
		{
			// The @me shortcuts here and below are reached only through Request; Batch always
			// names the user explicitly.
			return GetProfile(RestApi.Guid.Me, queryParams, oauthKind);
		}

		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<Person>> GetMyFriends(PeopleQueryParameterBuilder queryParams, OAuthKind oauthKind)
		{
			return GetFriends(RestApi.Guid.Me, queryParams, oauthKind);
		}

		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<Person>> GetMyFriend(string friendUserId, PeopleQueryParameterBuilder queryParams, OAuthKind oauthKind)
		{
			return GetFriend(RestApi.Guid.Me, friendUserId, queryParams, oauthKind);
		}

		/// <summary>
		/// アクティビティ(コミュニティや、ソーシャルウォールに発言を行う際に使用されます)。
		/// </summary>
		/// <param name="activity">Activity</param>
		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<UniRx.Unit>> PostActivity(Activity activity, OAuthKind oauthKind)
		{
			// Fixed to the current user, the self selector and the app. The fourth argument is
			// null, and the Unit result carries no payload.
			return RestApi.PostActivityAsObservable(
				RestApi.Guid.Me,
				RestApi.Selector.Self,
				RestApi.AppId.App,
				null,
				activity,
				oauthKind)
			.AppendHelperSettings();
		}

		/// <summary>
		/// メッセージの送信を行います。
		/// </summary>
		/// <param name="message">Message</param>
		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<UniRx.Unit>> PostMessage(Message message, OAuthKind oauthKind)
		{
			// Always sends from the current user's outbox collection, with nothing passed for the
			// third argument.
			return RestApi.PostMessageAsObservable(
				RestApi.Guid.Me,
				RestApi.MsgCollId.Outbox,
				null,
				message,
				oauthKind)
			.AppendHelperSettings();
		}
		/// <summary>
		/// 請求情報を取得する。
		/// </summary>
		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<Payment>> GetPayment(string userId, string paymentId, PaymentQueryParameterBuilder queryParams, OAuthKind oauthKind)
		{
			// Unlike PostPayment, the caller chooses the user and gives a payment id; this method
			// is reached only through Batch.
			return RestApi.GetPaymentAsObservable(
				userId, RestApi.Selector.Self, RestApi.AppId.App, paymentId,
				queryParams != null ? queryParams.Build() : null, oauthKind)
            .AppendHelperSettings();
		}

		/// <summary>
		/// 購入の提案をする。
		/// </summary>
		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<Payment>> PostPayment(Payment payment, PaymentQueryParameterBuilder queryParams, OAuthKind oauthKind)
		{
			// No payment id is passed and the user is fixed to @me; the payment object goes after
			// the query.
			return RestApi.PostPaymentAsObservable(
				RestApi.Guid.Me, RestApi.Selector.Self, RestApi.AppId.App, null,
				queryParams != null ? queryParams.Build() : null,
				payment, oauthKind)
			.AppendHelperSettings();
		}

		/// <summary>
		/// プレイヤーが入力したユーザーテキストを取得する。
		/// </summary>
		/// <param name="textIds">取得対象とするテキストID</param>
		/// <returns></returns>
		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<UserText>> GetInspection(IEnumerable<string> textIds, InspectionQueryParameterBuilder queryParams, OAuthKind oauthKind)
		{
			// Both checks throw as soon as the method is called, before any observable exists.
			// Callers therefore see them as ordinary exceptions, not as OnError.
			if (textIds == null)
			{
				throw new ArgumentNullException(nameof(textIds));
			}
			if (textIds.Count() == 0)
			{
				throw new ArgumentException("textIds.Count must be > 0");
			}
			// Ids are joined into one comma-separated argument: { "t1", "t2" } becomes "t1,t2".
			return RestApi.GetInspectionAsObservable(RestApi.AppId.App,
				String.Join(",", textIds.ToArray()),
				queryParams != null ? queryParams.Build() : null,
				oauthKind)
			.AppendHelperSettings();
		}

		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<UniRx.Unit>> PutInspection(string textId, string text, OAuthKind oauthKind)
		{
			// Only the text is checked; a null or empty textId goes through to RestApi unchanged.
			if (String.IsNullOrEmpty(text))
			{
				throw new ArgumentException("text must not be Null or Empty");
			}
			return RestApi.PutInspectionAsObservable(RestApi.AppId.App, textId, null,
				new PostObject<string>(text),
				oauthKind)
			.AppendHelperSettings();
		}

		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<UserText>> PostInspection(string text, InspectionQueryParameterBuilder queryParams, OAuthKind oauthKind)
		{
			if (String.IsNullOrEmpty(text))
			{
				throw new ArgumentException("text must not be Null or Empty");
			}
			// The text is wrapped in PostObject<string> before sending, as in PutInspection.
			return RestApi.PostInspectionAsObservable(RestApi.AppId.App, null,
				queryParams?.Build(),
				new PostObject<string>(text),
				oauthKind)
			.AppendHelperSettings();
		}

		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<UniRx.Unit>> DeleteInspection(string textId, OAuthKind oauthKind)
		{
			return RestApi.DeleteInspectionAsObservable(RestApi.AppId.App, textId, null, oauthKind).AppendHelperSettings();
		}

		/// <summary>
		/// 指定したユーザーテキストを削除する。
		/// </summary>
		/// <param name="textIds">消去するテキストID</param>
		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<UniRx.Unit>> DeleteInspection(IEnumerable<string> textIds, OAuthKind oauthKind)
		{
			// Same validation as GetInspection, so a params call with no ids fails here with
			// ArgumentException.
			if (textIds == null)
			{
				throw new ArgumentNullException(nameof(textIds));
			}
			if (textIds.Count() == 0)
			{
				throw new ArgumentException("textIds.Count must be > 0");
			}
			return RestApi.DeleteInspectionAsObservable(RestApi.AppId.App,
				String.Join(",", textIds.ToArray()),
				null, oauthKind)
			.AppendHelperSettings();
		}

		/// <summary>
		/// ブロックユーザ一覧を取得する。
		/// </summary>
		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<Ignorelist>> GetIgnorelist(string userId, IgnorelistQueryParameterBuilder queryParams, OAuthKind oauthKind)
		{
			// The null third argument names no specific target, in contrast to ExistsInIgnorelist,
			// which passes one there.
			return RestApi.GetIgnorelistAsObservable(userId, RestApi.Selector.All, null, queryParams != null ? queryParams.Build() : null, oauthKind).AppendHelperSettings();
		}

		/// <summary>
		/// 指定したユーザ ID がブロックユーザに含まれているかどうか。
		/// </summary>
		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<bool>> ExistsInIgnorelist(string userId, string targetUserId, OAuthKind oauthKind)
		{
			// The target id goes into the request, and the result is then mapped so that only the
			// first entry is compared. Convert applies the lambda to every entry but ignores its
			// input: entries [X, Y] with X.ignorelistId equal to the target become [true, true].
			// An empty entry list stays empty and a null one stays null, so GetFirstEntry on the
			// result then yields false. The mapping runs before AppendHelperSettings, so each
			// retry repeats it.
			return RestApi.GetIgnorelistAsObservable(userId, RestApi.Selector.All, targetUserId, null, oauthKind)
				.Select(x =>
				{
					var entry = x.GetFirstEntry();
					return x.Convert(_ => entry != null && entry.ignorelistId == targetUserId);
				}).AppendHelperSettings();
		}

		/// <summary>
		/// 端末ログインユーザのブロックユーザ一覧を取得する。
		/// </summary>
		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<Ignorelist>> GetMyIgnorelist(IgnorelistQueryParameterBuilder queryParams, OAuthKind oauthKind)
		{
			return GetIgnorelist(RestApi.Guid.Me, queryParams, oauthKind);
		}

		/// <summary>
		/// 指定したユーザ ID が端末ログインユーザのブロックユーザに含まれているかどうか。
		/// </summary>
		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<bool>> ExistsInMyIgnorelist(string targetUserId, OAuthKind oauthKind)
		{
			return ExistsInIgnorelist(RestApi.Guid.Me, targetUserId, oauthKind);
		}

		/// <summary>
		/// 引数に渡されたユーザーのサムネイルを取得します。
		/// </summary>
		[UnityEngine.Scripting.Preserve]
		static IObservable<RestApiResult<Thumbnail>> GetThumbnail(IEnumerable<string> userIds, ThumbnailQueryParameterBuilder queryParams, OAuthKind oauthKind)
		{
			// Unlike GetInspection, null or empty ids are not rejected but sent as a null user id;
			// ["u1","u2"] becomes "u1,u2".
			var userId = (userIds != null && userIds.Count() > 0) ? String.Join(",", userIds.ToArray()) : null;
			return RestApi.GetThumbnailAsObservable(RestApi.AppId.App, userId, queryParams != null ? queryParams.Build() : null, oauthKind).AppendHelperSettings();
		}

		[UnityEngine.Scripting.Preserve]
		static IObservable<MakeRequestResult> PostMakeRequest(string callbackUrl, IEnumerable<KeyValuePair<string, string>> postData, OAuthKind oauthKind)
		{
			// Forwards with an empty name, so both overloads end in the same RestApi call.
			return PostMakeRequest(string.Empty, callbackUrl, postData, oauthKind);
		}

		[UnityEngine.Scripting.Preserve]
		static IObservable<MakeRequestResult> PostMakeRequest(string name, string callbackUrl, IEnumerable<KeyValuePair<string, string>> postData, OAuthKind oauthKind)
		{
			// The fourth argument is null. The result is a MakeRequestResult rather than a
			// RestApiResult, but it gets the same timeout and retries.
			return RestApi.PostMakeRequestAsObservable(name, callbackUrl, postData, null, oauthKind).AppendHelperSettings();
		}

		[UnityEngine.Scripting.Preserve]
		static IObservable<T> AppendHelperSettings<T>(this IObservable<T> observer)
		{
			// Order matters here: Timeout sits inside both OnErrorRetry stages, so every
			// resubscription restarts the timer. The inner stage handles WebException and the
			// outer one handles TimeoutException. A timeout passes through the inner stage, and
			// when the outer stage resubscribes, the inner stage starts over with its own count.
			// The handlers are empty, so retried errors leave no trace; other exception types, and
			// errors beyond the limit, reach the subscriber.
			return observer
				.Timeout(TimeSpan.FromSeconds(timeoutSeconds))
				.OnErrorRetry((WebException ex) =>
				{
				}, retryCount)
				.OnErrorRetry((System.TimeoutException ex) =>
				{
				}, retryCount);
		}
		#endregion

		[UnityEngine.Scripting.Preserve]
		public static class Batch
		{
			static readonly OAuthKind OAuthKind = OAuthKind.TwoLegged;
#region RestApi.Get...
			/// <summary>
			/// ユーザーのユーザー情報を取得する。
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Person>> GetProfile(string userId, PeopleQueryParameterBuilder queryParams = null)
			{
				return RestApiHelper.GetProfile(userId, queryParams, OAuthKind);
			}

			/// <summary>
			/// ユーザーの友達一覧を取得する。
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Person>> GetFriends(string userId, PeopleQueryParameterBuilder queryParams = null)
			{
				return RestApiHelper.GetFriends(userId, queryParams, OAuthKind);
			}

			/// <summary>
			/// ユーザーの指定した友達一覧を取得する。
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Person>> GetFriend(string userId, string friendUserId, PeopleQueryParameterBuilder queryParams = null)
			{
				return RestApiHelper.GetFriend(userId, friendUserId, queryParams, OAuthKind);
			}
#endregion
#region RestApi.Post...
			/// <summary>
			/// メッセージの送信を行います。
			/// </summary>
			/// <param name="message">Message</param>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<UniRx.Unit>> PostMessage(Message message)
			{
				// Batch and Request both post messages; only the OAuth kind differs.
				return RestApiHelper.PostMessage(message, OAuthKind);
			}

			/// <summary>
			/// 指定ユーザーの請求情報を取得する
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Payment>> GetPayment(string userId, string paymentId, PaymentQueryParameterBuilder queryParams = null)
			{
				// Payment lookup exists only on Batch; Request has PostPayment instead.
				return RestApiHelper.GetPayment(userId, paymentId, queryParams, OAuthKind);
			}

			/// <summary>
			/// ユーザーテキストを取得する
			/// </summary>
			/// <param name="textIds">取得対象とするテキストID</param>
			/// <returns></returns>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<UserText>> GetInspection(IEnumerable<string> textIds, InspectionQueryParameterBuilder queryParams = null)
			{
				return RestApiHelper.GetInspection(textIds, queryParams, OAuthKind);
			}

			/// <summary>
			/// ユーザーテキストを取得する
			/// </summary>
			/// <param name="textIds">取得対象とするテキストID</param>
			/// <returns></returns>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<UserText>> GetInspection(params string[] textIds)
			{
				// Passes no query builder. Called with no ids, textIds is an empty array, and
				// GetInspection throws ArgumentException.
				return RestApiHelper.GetInspection(textIds, null, OAuthKind);
			}
#endregion
#region RestApi.Get... 2

			/// <summary>
			/// ブロックユーザ一覧を取得する
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Ignorelist>> GetIgnorelist(string userId, IgnorelistQueryParameterBuilder queryParams = null)
			{
				return RestApiHelper.GetIgnorelist(userId, queryParams, OAuthKind);
			}

			/// <summary>
			/// 指定したユーザ ID がブロックユーザに含まれているかどうか。
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<bool>> ExistsInIgnorelist(string userId, string targetUserId)
			{
				return RestApiHelper.ExistsInIgnorelist(userId, targetUserId, OAuthKind);
			}

			/// <summary>
			/// 指定ユーザのサムネイル画像を取得
			/// </summary>
			/// <param name="queryParams">目的の画像サイズ, Vga補正</param>
			/// <param name="userIds">サムネイル取得対象ユーザ</param>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Thumbnail>> GetThumbnail(IEnumerable<string> userIds, ThumbnailQueryParameterBuilder queryParams = null)
			{
				return RestApiHelper.GetThumbnail(userIds, queryParams, OAuthKind);
			}
			/// <summary>
			/// 指定ユーザのサムネイル画像を取得
			/// </summary>
			/// <param name="userIds">サムネイル取得対象ユーザ</param>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Thumbnail>> GetThumbnail(params string[] userIds)
			{
				// Called with no ids, this does not throw: the empty array is sent as a null user
				// id.
				return RestApiHelper.GetThumbnail(userIds, null, OAuthKind);
			}
#endregion
#region RestApi.Post...

			[UnityEngine.Scripting.Preserve]
			public static IObservable<MakeRequestResult> PostMakeRequest(string callbackUrl, IEnumerable<KeyValuePair<string, string>> postData)
			{
				// The core overload leaves the name empty.
				return RestApiHelper.PostMakeRequest(callbackUrl, postData, OAuthKind);
			}

			[UnityEngine.Scripting.Preserve]
			public static IObservable<MakeRequestResult> PostMakeRequest(string name, string callbackUrl, IEnumerable<KeyValuePair<string, string>> postData)
			{
				return RestApiHelper.PostMakeRequest(name, callbackUrl, postData, OAuthKind);
			}
#endregion
		}

		[UnityEngine.Scripting.Preserve]
		public static class Request
		{
			/// <summary>
			/// Every Request method passes this three-legged kind.
			/// </summary>
			static readonly OAuthKind OAuthKind = OAuthKind.ThreeLegged;
#region RestApi.Get...
			/// <summary>
			/// ユーザーのユーザー情報を取得する。
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Person>> GetProfile(string userId, PeopleQueryParameterBuilder queryParams = null)
			{
				return RestApiHelper.GetProfile(userId, queryParams, OAuthKind);
			}

			/// <summary>
			/// ユーザーの友達一覧を取得する。
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Person>> GetFriends(string userId, PeopleQueryParameterBuilder queryParams = null)
			{
				return RestApiHelper.GetFriends(userId, queryParams, OAuthKind);
			}

			/// <summary>
			/// ユーザーの指定した友達一覧を取得する。
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Person>> GetFriend(string userId, string friendUserId, PeopleQueryParameterBuilder queryParams = null)
			{
				return RestApiHelper.GetFriend(userId, friendUserId, queryParams, OAuthKind);
			}

			/// <summary>
			/// 端末ログインユーザーのユーザー情報を取得する。
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Person>> GetMyProfile(PeopleQueryParameterBuilder queryParams = null)
			{
				return RestApiHelper.GetMyProfile(queryParams, OAuthKind);
			}

			/// <summary>
			/// 端末ログインユーザーの友達一覧を取得する。
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Person>> GetMyFriends(PeopleQueryParameterBuilder queryParams = null)
			{
				return RestApiHelper.GetMyFriends(queryParams, OAuthKind);
			}

			/// <summary>
			/// 端末ログインユーザーの指定した友達一覧を取得する。
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Person>> GetMyFriend(string friendUserId, PeopleQueryParameterBuilder queryParams = null)
			{
				// Uses the @me user plus friendUserId; a null friend id here yields the same call
				// as GetMyFriends.
				return RestApiHelper.GetMyFriend(friendUserId, queryParams, OAuthKind);
			}
#endregion
#region RestApi.Post...
			/// <summary>
			/// アクティビティ(コミュニティや、ソーシャルウォールに発言を行う際に使用されます)。
			/// </summary>
			/// <param name="activity">Activity</param>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<UniRx.Unit>> PostActivity(Activity activity)
			{
				return RestApiHelper.PostActivity(activity, OAuthKind);
			}

			/// <summary>
			/// メッセージの送信を行います。
			/// </summary>
			/// <param name="message">Message</param>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<UniRx.Unit>> PostMessage(Message message)
			{
				return RestApiHelper.PostMessage(message, OAuthKind);
			}

			/// <summary>
			/// 購入の提案をする
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Payment>> PostPayment(Payment payment, PaymentQueryParameterBuilder queryParams = null)
			{
				return RestApiHelper.PostPayment(payment, queryParams, OAuthKind);
			}

			/// <summary>
			/// ユーザーテキストを取得する
			/// </summary>
			/// <param name="textIds">取得対象とするテキストID</param>
			/// <returns></returns>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<UserText>> GetInspection(IEnumerable<string> textIds, InspectionQueryParameterBuilder queryParams = null)
			{
				return RestApiHelper.GetInspection(textIds, queryParams, OAuthKind);
			}

			/// <summary>
			/// ユーザーテキストを取得する
			/// </summary>
			/// <param name="textIds">取得対象とするテキストID</param>
			/// <returns></returns>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<UserText>> GetInspection(params string[] textIds)
			{
				return RestApiHelper.GetInspection(textIds, null, OAuthKind);
			}

			/// <summary>
			/// ユーザーテキストを更新する
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<UniRx.Unit>> PutInspection(string textId, string text)
			{
				// Throws ArgumentException at call time when text is null or empty.
				return RestApiHelper.PutInspection(textId, text, OAuthKind);
			}

			/// <summary>
			/// ユーザーテキストを投稿する
			/// </summary>
			/// <param name="text">テキスト。</param>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<UserText>> PostInspection(string text, InspectionQueryParameterBuilder queryParams = null)
			{
				// Unlike PutInspection, this accepts a query builder and returns UserText entries
				// rather than Unit.
				return RestApiHelper.PostInspection(text, queryParams, OAuthKind);
			}

			/// <summary>
			/// 指定したユーザーテキストを削除する
			/// </summary>
			/// <param name="textIds">削除するテキストID</param>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<UniRx.Unit>> DeleteInspection(IEnumerable<string> textIds)
			{
				// Null or empty textIds throw before any request is made.
				return RestApiHelper.DeleteInspection(textIds, OAuthKind);
			}

			/// <summary>
			/// 指定したユーザーテキストを削除する
			/// </summary>
			/// <param name="textIds">削除するテキストID</param>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<UniRx.Unit>> DeleteInspection(params string[] textIds)
			{
				// string[] is not a string, so this resolves to the IEnumerable overload and gets
				// its empty-list check.
				return RestApiHelper.DeleteInspection(textIds, OAuthKind);
			}
#endregion
#region RestApi.Get... 2

			/// <summary>
			/// ブロックユーザ一覧を取得する
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Ignorelist>> GetIgnorelist(string userId, IgnorelistQueryParameterBuilder queryParams = null)
			{
				return RestApiHelper.GetIgnorelist(userId, queryParams, OAuthKind);
			}

			/// <summary>
			/// 指定したユーザ ID がブロックユーザに含まれているかどうか。
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<bool>> ExistsInIgnorelist(string userId, string targetUserId)
			{
				// The bool result reflects only the first returned entry, as the core method
				// shows.
				return RestApiHelper.ExistsInIgnorelist(userId, targetUserId, OAuthKind);
			}

			/// <summary>
			/// 端末ログインユーザのブロックユーザ一覧を取得する。
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Ignorelist>> GetMyIgnorelist(IgnorelistQueryParameterBuilder queryParams = null)
			{
				return RestApiHelper.GetMyIgnorelist(queryParams, OAuthKind);
			}

			/// <summary>
			/// 指定したユーザ ID が端末ログインユーザのブロックユーザに含まれているかどうか。
			/// </summary>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<bool>> ExistsInMyIgnorelist(string targetUserId)
			{
				return RestApiHelper.ExistsInMyIgnorelist(targetUserId, OAuthKind);
			}

			/// <summary>
			/// 指定ユーザのサムネイル画像を取得
			/// </summary>
			/// <param name="queryParams">目的の画像サイズ, Vga補正</param>
			/// <param name="userIds">サムネイル取得対象ユーザ</param>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Thumbnail>> GetThumbnail(IEnumerable<string> userIds, ThumbnailQueryParameterBuilder queryParams = null)
			{
				return RestApiHelper.GetThumbnail(userIds, queryParams, OAuthKind);
			}

			/// <summary>
			/// 指定ユーザのサムネイル画像を取得
			/// </summary>
			/// <param name="userIds">サムネイル取得対象ユーザ</param>
			[UnityEngine.Scripting.Preserve]
			public static IObservable<RestApiResult<Thumbnail>> GetThumbnail(params string[] userIds)
			{
				// As in Batch, zero ids give a null user id rather than an exception.
				return RestApiHelper.GetThumbnail(userIds, null, OAuthKind);
			}
#endregion
		}
	}
}

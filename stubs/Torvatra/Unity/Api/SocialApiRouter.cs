// Part of the platform SDK stand-in: answers the obsolete request API's calls (a method, an endpoint
// path, a query and a JSON body) from RestApi, the way the platform's social API would answer over
// HTTP: a status code and a JSON body holding the entries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LitJson;

namespace TORVATRA.Unity.Api
{
	internal static class SocialApiRouter
	{
		internal static RawResult Send(string method, string path, IDictionary<string, string> query, string json, OAuthKind oauthKind)
		{
			var segments = path.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
			var body = json != null ? JsonMapper.ToObject(json) : null;
			try
			{
				return Answer(200, Route(method, segments, query, body, oauthKind));
			}
			catch (PlatformError e)
			{
				return new RawResult { statusCode = e.StatusCode, body = Encoding.UTF8.GetBytes(e.Message) };
			}
		}

		static object Route(string method, string[] s, IDictionary<string, string> query, JsonData body, OAuthKind oauthKind)
		{
			switch (s[0] + " " + method)
			{
				case "people GET":
					return Call(RestApi.GetPeopleAsObservable(s[1], s[2], At(s, 3), query, oauthKind));
				case "activities POST":
					return Call(RestApi.PostActivityAsObservable(s[1], s[2], At(s, 3), query, ReadActivity(body), oauthKind));
				case "messages POST":
					return Call(RestApi.PostMessageAsObservable(s[1], s[2], query, ReadMessage(body), oauthKind));
				case "payment GET":
					return Call(RestApi.GetPaymentAsObservable(s[1], s[2], s[3], At(s, 4), query, oauthKind));
				case "payment POST":
					return Call(RestApi.PostPaymentAsObservable(s[1], s[2], s[3], null, query, ReadPayment(body), oauthKind));
				case "inspection GET":
					return Call(RestApi.GetInspectionAsObservable(s[1], At(s, 2) ?? string.Empty, query, oauthKind));
				case "inspection POST":
					return Call(RestApi.PostInspectionAsObservable(s[1], null, query, new PostObject<string>(Text(body, "data")), oauthKind));
				case "inspection PUT":
					Call(RestApi.PutInspectionAsObservable(s[1], At(s, 2), query, new PostObject<string>(Text(body, "data")), oauthKind));
					return Call(RestApi.GetInspectionAsObservable(s[1], At(s, 2), query, oauthKind));
				case "inspection DELETE":
					return Call(RestApi.DeleteInspectionAsObservable(s[1], At(s, 2) ?? string.Empty, query, oauthKind));
				case "ignorelist GET":
					return Call(RestApi.GetIgnorelistAsObservable(s[1], s[2], At(s, 3), query, oauthKind));
				case "thumbnail GET":
					return Call(RestApi.GetThumbnailAsObservable(s[1], At(s, 2), query, oauthKind));
				case "makeRequest POST":
					var postData = new List<KeyValuePair<string, string>>();
					var data = body["postData"];
					foreach (var key in data.Keys) { postData.Add(new KeyValuePair<string, string>(key, data[key].ToString())); }
					return Call(RestApi.PostMakeRequestAsObservable(Text(body, "name"), Text(body, "url"), postData, query, oauthKind));
				default:
					throw new PlatformError(404, "Not Found: " + method + " " + string.Join("/", s));
			}
		}

		static RawResult Answer(int statusCode, object result)
		{
			return new RawResult { statusCode = statusCode, body = Encoding.UTF8.GetBytes(JsonMapper.ToJson(result)) };
		}

		/// <summary>
		/// Runs the call; its answer, or the error it ends with.
		/// </summary>
		static T Call<T>(IObservable<T> call)
		{
			var result = default(T);
			Exception error = null;
			call.Subscribe(new Observer<T>(x => result = x, e => error = e));
			if (error != null) { throw error as PlatformError ?? new PlatformError(500, error.Message); }
			return result;
		}

		static string At(string[] s, int index)
		{
			return index < s.Length ? s[index] : null;
		}

		static string Text(JsonData data, string key)
		{
			return data != null && data.Keys.Contains(key) && data[key] != null ? data[key].ToString() : null;
		}

		static int Number(JsonData data, string key)
		{
			var text = Text(data, key);
			return text == null ? 0 : int.Parse(text);
		}

		static Activity ReadActivity(JsonData body)
		{
			if (body == null) { return null; }
			return new Activity { title = Text(body, "title"), url = Text(body, "url"), mobileUrl = Text(body, "mobileUrl"), touchUrl = Text(body, "touchUrl") };
		}

		static Message ReadMessage(JsonData body)
		{
			var message = new Message { title = Text(body, "title"), body = Text(body, "body") };
			var recipients = body["recipients"];
			for (var i = 0; i < recipients.Count; i++) { message.recipients.Add(recipients[i].ToString()); }
			var urls = body["urls"];
			for (var i = 0; i < urls.Count; i++) { message.urls.Add(new Url { type = (Url.Type)Number(urls[i], "type"), value = Text(urls[i], "value") }); }
			return message;
		}

		static Payment ReadPayment(JsonData body)
		{
			var payment = new Payment { callbackUrl = Text(body, "callbackUrl"), finishPageUrl = Text(body, "finishPageUrl"), message = Text(body, "message") };
			var items = body["paymentItems"];
			for (var i = 0; i < items.Count; i++)
			{
				payment.paymentItems.Add(new PaymentItem
				{
					itemId = Text(items[i], "itemId"),
					itemName = Text(items[i], "itemName"),
					unitPrice = Number(items[i], "unitPrice"),
					quantity = Number(items[i], "quantity"),
					imageUrl = Text(items[i], "imageUrl"),
					description = Text(items[i], "description"),
				});
			}
			return payment;
		}

		class Observer<T> : IObserver<T>
		{
			readonly Action<T> _next;
			readonly Action<Exception> _error;

			public Observer(Action<T> next, Action<Exception> error)
			{
				_next = next;
				_error = error;
			}

			public void OnNext(T value) { _next(value); }
			public void OnError(Exception error) { _error(error); }
			public void OnCompleted() { }
		}
	}
}

// Stand-in for the platform SDK's obsolete request API: a request builds its endpoint path, query and
// JSON body, Execute sends them to the social API (answered in this process by SocialApiRouter), and
// the answer is read into the request's response type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using LitJson;

namespace TORVATRA.Unity
{
	/// <summary>
	/// Callback of a request run in the background.
	/// </summary>
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public delegate void ResponseDeleget(TORVATRA.Unity.Api.TorvatraResponse response);
}

namespace TORVATRA.Unity.Api
{
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public abstract class TorvatraRequest<TResponse> where TResponse : TorvatraResponse
	{
		protected TorvatraApi Api { get; private set; }
		/// <summary>
		/// HTTP method; when not set, POST for a request with a body and GET otherwise.
		/// </summary>
		public string Method { get; set; }

		protected TorvatraRequest(TorvatraApi api)
		{
			Api = api;
		}

		protected abstract void BuildEndpoint(UriBuilder uri);

		protected virtual void BuildQuery(IDictionary<string, string> query)
		{
		}

		protected virtual string GetJson()
		{
			return null;
		}

		protected abstract TResponse GetTorvatraResponse(RawResult response);

		public TResponse Execute()
		{
			var uri = new UriBuilder("torvatra", "social");
			BuildEndpoint(uri);
			var query = new Dictionary<string, string>(Api.AdditionalParameters);
			BuildQuery(query);
			var json = GetJson();
			var method = Method ?? (json != null ? "POST" : "GET");
			var oauthKind = Api.AuthLegged == 3 ? OAuthKind.ThreeLegged : OAuthKind.TwoLegged;
			return GetTorvatraResponse(SocialApiRouter.Send(method, uri.Path, query, json, oauthKind));
		}
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public abstract class TorvatraResponse
	{
		public int ResponseCode { get; private set; }
		public bool IsSuccess { get { return ResponseCode >= 200 && ResponseCode < 300; } }
		/// <summary>
		/// The error the platform answered with; null on success.
		/// </summary>
		public string ErrorMessage { get; private set; }

		protected TorvatraResponse(object request, RawResult response)
		{
			ResponseCode = response.statusCode;
			if (IsSuccess)
			{
				LoadJson(response);
			}
			else
			{
				ErrorMessage = response.body != null ? Encoding.UTF8.GetString(response.body) : string.Empty;
			}
		}

		protected abstract void LoadJson(RawResult response);

		internal static JsonData Parse(RawResult response)
		{
			return JsonMapper.ToObject(Encoding.UTF8.GetString(response.body));
		}

		/// <summary>
		/// The answer's entries; empty when it has none.
		/// </summary>
		internal static IEnumerable<JsonData> Entries(JsonData body, string key = "entry")
		{
			if (!body.Keys.Contains(key) || body[key] == null) { yield break; }
			var entry = body[key];
			for (var i = 0; i < entry.Count; i++) { yield return entry[i]; }
		}

		internal static int Int(JsonData data, string key)
		{
			return data.Keys.Contains(key) && data[key] != null ? int.Parse(data[key].ToString(), CultureInfo.InvariantCulture) : 0;
		}

		internal static string Str(JsonData data, string key)
		{
			return data.Keys.Contains(key) && data[key] != null ? data[key].ToString() : null;
		}

		internal static DateTime Time(JsonData data, string key)
		{
			var value = Str(data, key);
			return value == null ? default(DateTime) : DateTime.Parse(value, CultureInfo.InvariantCulture);
		}
	}
}

// Stand-in for the platform SDK's obsolete makeRequest: the platform relays post data to the game's
// own server and hands back its answer.
using System;
using System.Collections.Generic;
using LitJson;

namespace TORVATRA.Unity.Api
{
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraMakeRequestRequest : TorvatraRequest<TorvatraMakeRequestResponse>
	{
		public string Url { get; set; }
		public IDictionary<string, string> PostData { get; set; } = new Dictionary<string, string>();

		public TorvatraMakeRequestRequest(TorvatraApi api) : base(api)
		{
		}

		protected override void BuildEndpoint(UriBuilder uri)
		{
			NetUtility.AppendEncodedPath(uri, "makeRequest");
		}

		protected override string GetJson()
		{
			return JsonMapper.ToJson(new Dictionary<string, object> { { "name", string.Empty }, { "url", Url }, { "postData", PostData } });
		}

		protected override TorvatraMakeRequestResponse GetTorvatraResponse(RawResult response)
		{
			return new TorvatraMakeRequestResponse(this, response);
		}
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraMakeRequestResponse : TorvatraResponse
	{
		/// <summary>
		/// HTTP status code of the game server's answer.
		/// </summary>
		public int Code { get; private set; }
		/// <summary>
		/// Body of the game server's answer.
		/// </summary>
		public string Data { get; private set; }

		public TorvatraMakeRequestResponse(TorvatraMakeRequestRequest request, RawResult response) : base(request, response)
		{
		}

		protected override void LoadJson(RawResult response)
		{
			var body = Parse(response);
			Code = Int(body, "rc");
			Data = Str(body, "body");
		}
	}
}

// Stand-in for the platform SDK's obsolete message request.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace TORVATRA.Unity.Api
{
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public enum UrlType
	{
		Canvas,
		Touch,
		Mobile,
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraUrl
	{
		public UrlType Type { get; set; }
		public string Value { get; set; }

		public TorvatraUrl(UrlType type, string value)
		{
			Type = type;
			Value = value;
		}
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraMessage
	{
		public string Title { get; set; }
		public string Body { get; set; }
		public List<string> Recipients { get; set; } = new List<string>();
		public List<TorvatraUrl> Urls { get; set; } = new List<TorvatraUrl>();

		public Message Compat()
		{
			var message = new Message { title = Title, body = Body };
			message.recipients.AddRange(Recipients);
			message.urls.AddRange(Urls.Select(x => new Url { type = (Url.Type)x.Type, value = x.Value }));
			return message;
		}
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraMessageRequest : TorvatraRequest<TorvatraMessageResponse>
	{
		public TorvatraMessage Message { get; set; }

		public TorvatraMessageRequest(TorvatraApi api) : base(api)
		{
		}

		protected override void BuildEndpoint(UriBuilder uri)
		{
			NetUtility.AppendEncodedPath(uri, "messages");
			NetUtility.AppendEncodedPath(uri, RestApi.Guid.Me);
			NetUtility.AppendEncodedPath(uri, RestApi.MsgCollId.Outbox);
		}

		protected override string GetJson()
		{
			return Message != null ? JsonMapper.ToJson(Message.Compat()) : null;
		}

		protected override TorvatraMessageResponse GetTorvatraResponse(RawResult response)
		{
			return new TorvatraMessageResponse(this, response);
		}
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraMessageResponse : TorvatraResponse
	{
		public TorvatraMessageResponse(TorvatraMessageRequest request, RawResult response) : base(request, response)
		{
		}

		protected override void LoadJson(RawResult response)
		{
		}
	}
}

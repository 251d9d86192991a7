// Stand-in for the platform SDK's obsolete thumbnail request.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORVATRA.Unity.Api
{
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public enum ThumbnailSize
	{
		Small,
		Normal,
		Large,
		Huge,
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraThumbnail
	{
		public string Id { get; set; }
		public string Url { get; set; }
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraThumbnailRequest : TorvatraRequest<TorvatraThumbnailResponse>
	{
		public string AppId { get; set; }
		public List<string> Pid { get; } = new List<string>();
		public ThumbnailSize Size { get; set; }
		public bool IsAdjustVga { get; set; }

		public TorvatraThumbnailRequest(TorvatraApi api) : base(api)
		{
		}

		protected override void BuildEndpoint(UriBuilder uri)
		{
			NetUtility.AppendEncodedPath(uri, "thumbnail");
			NetUtility.AppendEncodedPath(uri, AppId);
			NetUtility.AppendEncodedPath(uri, string.Join(",", Pid));
		}

		protected override void BuildQuery(IDictionary<string, string> query)
		{
			query["size"] = Size.ToString();
			query["isAdjustVga"] = IsAdjustVga ? "true" : "false";
		}

		protected override TorvatraThumbnailResponse GetTorvatraResponse(RawResult response)
		{
			return new TorvatraThumbnailResponse(this, response);
		}
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraThumbnailResponse : TorvatraResponse
	{
		public List<TorvatraThumbnail> Thumbnails { get; private set; } = new List<TorvatraThumbnail>();

		public TorvatraThumbnailResponse(TorvatraThumbnailRequest request, RawResult response) : base(request, response)
		{
		}

		protected override void LoadJson(RawResult response)
		{
			Thumbnails = Entries(Parse(response)).Select(x => new TorvatraThumbnail { Id = Str(x, "id"), Url = Str(x, "url") }).ToList();
		}
	}
}

// Stand-in for the platform SDK's obsolete user text (inspection) request.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace TORVATRA.Unity.Api
{
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraUserText
	{
		public string TextId { get; set; }
		public string AppId { get; set; }
		public string AuthorId { get; set; }
		public string OwnerId { get; set; }
		public string Data { get; set; }
		public int Status { get; set; }
		public DateTime CreatedTime { get; set; }
		public DateTime ModifiedTime { get; set; }
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraInspectionRequest : TorvatraRequest<TorvatraInspectionResponse>
	{
		public string AppId { get; set; }
		public string TextId { get; set; }
		/// <summary>
		/// The text to post or put.
		/// </summary>
		public string Data { get; set; }

		public TorvatraInspectionRequest(TorvatraApi api) : base(api)
		{
		}

		protected override void BuildEndpoint(UriBuilder uri)
		{
			NetUtility.AppendEncodedPath(uri, "inspection");
			NetUtility.AppendEncodedPath(uri, AppId);
			if (TextId != null) { NetUtility.AppendEncodedPath(uri, TextId); }
		}

		protected override string GetJson()
		{
			return Data != null ? JsonMapper.ToJson(new Dictionary<string, string> { { "data", Data } }) : null;
		}

		protected override TorvatraInspectionResponse GetTorvatraResponse(RawResult response)
		{
			return new TorvatraInspectionResponse(this, response);
		}
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraInspectionResponse : TorvatraResponse
	{
		public List<TorvatraUserText> UserTexts { get; private set; } = new List<TorvatraUserText>();

		public TorvatraInspectionResponse(TorvatraInspectionRequest request, RawResult response) : base(request, response)
		{
		}

		protected override void LoadJson(RawResult response)
		{
			UserTexts = Entries(Parse(response)).Select(x => new TorvatraUserText
			{
				TextId = Str(x, "textId"),
				AppId = Str(x, "appId"),
				AuthorId = Str(x, "authorId"),
				OwnerId = Str(x, "ownerId"),
				Data = Str(x, "data"),
				Status = Int(x, "status"),
				CreatedTime = Time(x, "createdTime"),
				ModifiedTime = Time(x, "modifiedTime"),
			}).ToList();
		}
	}
}

// Stand-in for the platform SDK's obsolete ignore list (blocked users) request.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORVATRA.Unity.Api
{
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraIgnorelist
	{
		public string OwnerId { get; set; }
		public string TargetId { get; set; }
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraIgnorelistRequest : TorvatraRequest<TorvatraIgnorelistResponse>
	{
		public string Guid { get; set; }
		public string Selector { get; set; }
		/// <summary>
		/// One blocked user to look for; the whole list when null.
		/// </summary>
		public string Pid { get; set; }
		public int StartIndex { get; set; }
		/// <summary>
		/// Most entries in one answer; all when 0.
		/// </summary>
		public int Count { get; set; }

		public TorvatraIgnorelistRequest(TorvatraApi api) : base(api)
		{
		}

		protected override void BuildEndpoint(UriBuilder uri)
		{
			NetUtility.AppendEncodedPath(uri, "ignorelist");
			NetUtility.AppendEncodedPath(uri, Guid);
			NetUtility.AppendEncodedPath(uri, Selector);
			if (Pid != null) { NetUtility.AppendEncodedPath(uri, Pid); }
		}

		protected override void BuildQuery(IDictionary<string, string> query)
		{
			query["startIndex"] = StartIndex.ToString();
			if (Count > 0) { query["count"] = Count.ToString(); }
		}

		protected override TorvatraIgnorelistResponse GetTorvatraResponse(RawResult response)
		{
			return new TorvatraIgnorelistResponse(this, response);
		}
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraIgnorelistResponse : TorvatraResponse
	{
		public List<TorvatraIgnorelist> Ignorelist { get; private set; } = new List<TorvatraIgnorelist>();
		public int TotalResults { get; private set; }
		public int ItemsPerPage { get; private set; }

		public TorvatraIgnorelistResponse(TorvatraIgnorelistRequest request, RawResult response) : base(request, response)
		{
		}

		protected override void LoadJson(RawResult response)
		{
			var body = Parse(response);
			TotalResults = Int(body, "totalResults");
			ItemsPerPage = Int(body, "itemsPerPage");
			Ignorelist = Entries(body).Select(x => new TorvatraIgnorelist { OwnerId = Str(x, "id"), TargetId = Str(x, "ignorelistId") }).ToList();
		}
	}
}

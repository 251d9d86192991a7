// Stand-in for the platform SDK's obsolete people request (profiles and friends).
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORVATRA.Unity.Api
{
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraPerson
	{
		public string Id { get; set; }
		public string DisplayName { get; set; }
		public string Nickname { get; set; }
		public string AboutMe { get; set; }
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraPeopleRequest : TorvatraRequest<TorvatraPeopleResponse>
	{
		public string Guid { get; set; }
		public string Selector { get; set; }

		public TorvatraPeopleRequest(TorvatraApi api) : base(api)
		{
		}

		protected override void BuildEndpoint(UriBuilder uri)
		{
			NetUtility.AppendEncodedPath(uri, "people");
			NetUtility.AppendEncodedPath(uri, Guid);
			NetUtility.AppendEncodedPath(uri, Selector);
		}

		protected override TorvatraPeopleResponse GetTorvatraResponse(RawResult response)
		{
			return new TorvatraPeopleResponse(this, response);
		}
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraPeopleResponse : TorvatraResponse
	{
		public List<TorvatraPerson> Persons { get; private set; } = new List<TorvatraPerson>();
		public int TotalResults { get; private set; }
		public int ItemsPerPage { get; private set; }

		public TorvatraPeopleResponse(TorvatraPeopleRequest request, RawResult response) : base(request, response)
		{
		}

		protected override void LoadJson(RawResult response)
		{
			var body = Parse(response);
			TotalResults = Int(body, "totalResults");
			ItemsPerPage = Int(body, "itemsPerPage");
			Persons = Entries(body).Select(x => new TorvatraPerson
			{
				Id = Str(x, "id"),
				DisplayName = Str(x, "nickname"),
				Nickname = Str(x, "nickname"),
				AboutMe = Str(x, "aboutMe"),
			}).ToList();
		}
	}
}

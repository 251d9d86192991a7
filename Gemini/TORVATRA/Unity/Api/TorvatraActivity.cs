/*
 * Maps between a property-style activity and the field-style Activity that is serialized to JSON.
 * It also defines an obsolete request/response pair for posting that activity. The request builds
 * its path from Guid, Selector and an optional AppId and sends Activity.Compat() as JSON. The
 * response reads nothing from the raw result.
 */
using System;
using TORVATRA.Unity.Json;

namespace TORVATRA.Unity.Api
{
	[Serializable]
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	[UnityEngine.Scripting.Preserve]
	public class TorvatraActivity
	{
		public string Title { get; set; }
		public string Url { get; set; }
		public string MobileUrl { get; set; }
		public string TouchUrl { get; set; }

		/// <summary>
		/// Copies the four fields one to one; other must not be null, since its fields are read
		/// without a check.
		/// </summary>
		public static implicit operator TorvatraActivity(Activity other)
		{
			return new TorvatraActivity
			{
				Title = other.title,
				Url = other.url,
				MobileUrl = other.mobileUrl,
				TouchUrl = other.touchUrl,
			};
		}

		public Activity Compat()
		{
			return new Activity
			{
				title = Title,
				url = Url,
				mobileUrl = MobileUrl,
				touchUrl = TouchUrl,
			};
		}
	}
	
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	[UnityEngine.Scripting.Preserve]
	public class TorvatraActivityRequest : TorvatraRequest<TorvatraActivityResponse>
	{
		public string Guid { get; set; }
		public string Selector { get; set; }
		public string AppId{ get; set; }
		public TorvatraActivity Activity { get; set; }

		[UnityEngine.Scripting.Preserve]
		public TorvatraActivityRequest(TorvatraApi api) : base(api)
		{
			// With these defaults and no AppId, the path built below is activities/@me/@self.
			Guid = "@me";
			Selector = "@self";
		}
		protected override void BuildEndpoint (UriBuilder uri)
		{
			// 共通手順
			NetUtility.AppendEncodedPath(uri, "activities");

			// Guid.
			NetUtility.AppendEncodedPath(uri, Guid);

			// Selector.
			NetUtility.AppendEncodedPath(uri, Selector);

			// $(appId).
			if (AppId != null)
			{
			 NetUtility.AppendEncodedPath(uri, AppId);
			}
		}

		protected override string GetJson ()
		{
			if (Activity != null) {
				return JsonMapper.ToJson (Activity.Compat ());
			}
			// No Activity means no JSON body.
			return null;
		}

		protected override TorvatraActivityResponse GetTorvatraResponse(RawResult response)
		{
			return new TorvatraActivityResponse(this, response);
		}
	}

	// The response of activity.
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	[UnityEngine.Scripting.Preserve]
	public class TorvatraActivityResponse : TorvatraResponse
	{
		[UnityEngine.Scripting.Preserve]
		public TorvatraActivityResponse (TorvatraActivityRequest request, RawResult response) : base(request, response)
		{
		}

		protected override void LoadJson (RawResult response)
		{
		}

	}
}

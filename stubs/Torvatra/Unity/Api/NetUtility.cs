// Stand-in for the platform SDK's URL helpers (obsolete request API).
using System;

namespace TORVATRA.Unity.Api
{
	public static class NetUtility
	{
		/// <summary>
		/// Adds one escaped segment to the end of the URI's path.
		/// </summary>
		public static void AppendEncodedPath(UriBuilder uri, string segment)
		{
			uri.Path = uri.Path.TrimEnd('/') + "/" + Uri.EscapeDataString(segment);
		}

		public static string EscapeUriString(string value)
		{
			return Uri.EscapeDataString(value);
		}
	}
}

// Stand-in for the platform SDK's answer to a request it relays to the game's own server. Part of the
// plain sign-in/billing stand-in.
using System.Collections.Generic;

namespace TORVATRA.Unity
{
	public class MakeRequestResult
	{
		/// <summary>
		/// HTTP status code of the platform's answer.
		/// </summary>
		public int statusCode { get; set; }
		/// <summary>
		/// HTTP status code of the game server's answer.
		/// </summary>
		public int rc { get; set; }
		public string body { get; set; }
		public Dictionary<string, string> headers { get; set; } = new Dictionary<string, string>();
	}
}

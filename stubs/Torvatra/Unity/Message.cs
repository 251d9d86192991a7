// Stand-in for the platform SDK's message to other users. Part of the plain sign-in/billing stand-in.
using System.Collections.Generic;

namespace TORVATRA.Unity
{
	public class Message
	{
		public string title { get; set; }
		public string body { get; set; }
		public List<string> recipients { get; } = new List<string>();
		public List<Url> urls { get; } = new List<Url>();
	}
}

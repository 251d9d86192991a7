/*
 * One web view outcome: a kind plus a value list, a single value and a message.
 */
using System.Collections.Generic;

namespace TORVATRA.Unity
{
	public struct WebViewEvent
	{
		public WebViewEventKind kind;
		public List<string> values;
		public string value;
		public string message;
	}
}

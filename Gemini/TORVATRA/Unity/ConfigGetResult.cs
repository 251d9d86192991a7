/*
 * Holds a config response as a string code and a result that groups string settings into nested
 * structs for titles, web views, social API address parts, portal app and mente.
 */
namespace TORVATRA.Unity
{
	public struct ConfigGetResult
	{
		public string code;
		public struct Result
		{
			public string site;
			public struct Title
			{
				public string profile;
				public string setting;
				public string invite;
				public string inquiry;
				public string support;
				public string point;
				public string rule;
			}
			public struct WebView
			{
				public string profile;
				public string setting;
				public string invite;
				public string inquiry;
				public string support;
				public string point;
			}
			public struct SocialApi
			{
				public string scheme;
				public string host;
				public string endpoint;
			}
			public struct PortalApp
			{
				public string rule;
			}
			/// <summary>
			/// Mente is the only group with a non-string field, an int flag beside its message.
			/// </summary>
			public struct Mente
			{
				public int flag;
				public string message;
			}
			public ConfigGetResult.Result.Title title;
			public ConfigGetResult.Result.WebView webview;
			public ConfigGetResult.Result.SocialApi social_api;
			public ConfigGetResult.Result.PortalApp portalapp;
			public ConfigGetResult.Result.Mente mente;
		}
		public ConfigGetResult.Result result;
	}

}

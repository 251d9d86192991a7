/*
 * Holds app identity, OAuth consumer credentials and mode strings that are set only through the
 * constructors. It also provides checks that classify the mode and environment strings.
 */
namespace TORVATRA.Unity
{
	public class SdkSettings
	{
		public string appId { get; private set; }
		public string gameName { get; private set; }
		public string developmentMode { get; private set; }
		public string consumerKey { get; private set; }
		public string consumerSecret { get; private set; }
		public string environment { get; private set; }

		public bool IsSandbox()
		{
			// Case-insensitive substring test, so "Sandbox-2" counts as sandbox; developmentMode
			// must not be null.
			return developmentMode.ToLower().Contains("sandbox");
		}

		internal bool IsProduct()
		{
			// Exact match after lowercasing: "PROD" is true, "production" is false.
			return "prod" == environment.ToLower();
		}

		internal bool IsDevelop()
		{
			return "dev" == environment.ToLower();
		}

		public string oauthSignaturePublicKey { get; private set; }

		public SdkSettings(string appId, string gameName, string developmentMode, string consumerKey, string consumerSecret, string environment)
		{
			this.appId = appId;
			this.gameName = gameName;
			this.developmentMode = developmentMode;
			this.consumerKey = consumerKey;
			this.consumerSecret = consumerSecret;
			this.environment = environment;
		}

		public SdkSettings(string appId, string gameName, string developmentMode, string consumerKey, string consumerSecret, string environment, string makeRequestOauthSignaturePublicKey)
			: this(appId, gameName, developmentMode, consumerKey, consumerSecret, environment)
		{
			// Only this constructor sets the public key; the other constructors leave it null.
			oauthSignaturePublicKey = makeRequestOauthSignaturePublicKey;
		}

		public SdkSettings()
		{
		}
	}
}

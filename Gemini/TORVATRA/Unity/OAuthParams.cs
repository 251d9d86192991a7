/*
 * Groups a consumer key and secret with an access token.
 */
namespace TORVATRA.Unity
{
	public struct OAuthParams
	{
		public string consumerKey;
		public string consumerSecret;
		public AccessToken accessToken;
	}
}

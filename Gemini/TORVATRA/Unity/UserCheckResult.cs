/*
 * Holds a code and a result with a user id, OAuth token, secret and st.
 */
namespace TORVATRA.Unity
{
	public struct UserCheckResult
	{
		public string code;
		public struct Result
		{
			public string user_id;
			public string oauth_token;
			public string oauth_token_secret;
			public string st;
		}
		public UserCheckResult.Result result;
	}
}

// Stand-in for the platform SDK's sign-in of the device's user. Part of the plain sign-in/billing
// stand-in.
namespace TORVATRA.Unity
{
	public struct LoginInfo
	{
		public readonly string userId;
		public readonly string exploitId;
		public readonly AccessToken accessToken;
		public readonly SecurityToken securityToken;

		public LoginInfo(string userId, string exploitId, AccessToken accessToken, SecurityToken securityToken)
		{
			this.userId = userId;
			this.exploitId = exploitId;
			this.accessToken = accessToken;
			this.securityToken = securityToken;
		}
	}

	/// <summary>
	/// The signed-in user's OAuth token.
	/// </summary>
	public class AccessToken
	{
		public string token { get; private set; }
		public string secret { get; private set; }

		public AccessToken(string token, string secret)
		{
			this.token = token;
			this.secret = secret;
		}
	}

	public class SecurityToken
	{
		public string token { get; private set; }

		public SecurityToken(string token)
		{
			this.token = token;
		}
	}
}

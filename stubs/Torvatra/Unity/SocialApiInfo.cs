// Stand-in for the platform SDK's address of its social API. Part of the plain sign-in/billing stand-in.
namespace TORVATRA.Unity
{
	public class SocialApiInfo
	{
		public string endpoint { get; private set; }

		public SocialApiInfo(string endpoint)
		{
			this.endpoint = endpoint;
		}
	}
}

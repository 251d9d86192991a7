// Stand-in for the platform SDK's community page of the game. Part of the plain sign-in/billing stand-in.
namespace TORVATRA.Unity
{
	public class CommunityInfo
	{
		public string url { get; private set; }

		public CommunityInfo(string url)
		{
			this.url = url;
		}
	}
}

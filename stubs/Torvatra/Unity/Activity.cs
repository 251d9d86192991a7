// Stand-in for the platform SDK's activity (a post to the community wall). Part of the plain
// sign-in/billing stand-in.
namespace TORVATRA.Unity
{
	public class Activity
	{
		public string title { get; set; }
		public string url { get; set; }
		public string mobileUrl { get; set; }
		public string touchUrl { get; set; }
	}
}

// Stand-in for the platform SDK's profile thumbnail of a user. Part of the plain sign-in/billing
// stand-in.
namespace TORVATRA.Unity
{
	public class Thumbnail
	{
		public enum Size
		{
			Small,
			Normal,
			Large,
			Huge,
		}

		public string id { get; set; }
		public string url { get; set; }
	}
}

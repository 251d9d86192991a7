// Stand-in for the platform SDK's link carried by a message. Part of the plain sign-in/billing stand-in.
namespace TORVATRA.Unity
{
	public class Url
	{
		public enum Type
		{
			Canvas,
			Touch,
			Mobile,
		}

		public Type type { get; set; }
		public string value { get; set; }
	}
}

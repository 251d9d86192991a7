// Stand-in for the platform SDK's user text (text a player typed, kept for inspection). Part of the
// plain sign-in/billing stand-in.
namespace TORVATRA.Unity
{
	public class UserText
	{
		public string textId { get; set; }
		public string appId { get; set; }
		public string authorId { get; set; }
		public string ownerId { get; set; }
		public string data { get; set; }
		/// <summary>
		/// 0 while the text waits for inspection.
		/// </summary>
		public int status { get; set; }
		public System.DateTime createdTime { get; set; }
		public System.DateTime modifiedTime { get; set; }
	}
}

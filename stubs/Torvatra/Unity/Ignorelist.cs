// Stand-in for the platform SDK's ignore-list entry (a blocked user). Part of the plain
// sign-in/billing stand-in.
namespace TORVATRA.Unity
{
	public class Ignorelist
	{
		/// <summary>
		/// The owner of the list.
		/// </summary>
		public string id { get; set; }
		/// <summary>
		/// The blocked user.
		/// </summary>
		public string ignorelistId { get; set; }
	}
}

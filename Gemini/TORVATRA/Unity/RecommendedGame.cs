/*
 * Describes one recommended game with its id, title, image URL and flags.
 */
namespace TORVATRA.Unity
{
	public struct RecommendedGame
	{
		public string appId;
		public string title;
		public string imageUrl;
		public bool isNew;
		public bool isAndroidApp;
		public bool isBrowserGame;
	}
}

/*
 * OAuth variants, with None explicitly zero as the default.
 */
namespace TORVATRA.Unity
{
	public enum OAuthKind
	{
		None = 0,
		TwoLegged = 1,
		ThreeLegged = 2
	}
}

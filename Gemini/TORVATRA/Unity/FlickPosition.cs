/*
 * Flick side enum with Left=1 and Right=2, so no zero value.
 */
namespace TORVATRA.Unity
{
	public enum FlickPosition
	{
		Left = 1,
		Right
	}
}

/*
 * Empty type that opens the headquarters list layer when passed to ShowDialog.
 */
namespace Gemini
{
	public class HeadQuarterListLayerArgs
	{
	}
}

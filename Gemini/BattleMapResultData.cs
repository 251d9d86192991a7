/*
 * Declares an empty battle map result type that has no data.
 */
namespace Gemini {
	public class BattleMapResultData {
		public BattleMapResultData() { }
	}
}

/*
 * Builds the dialog title and message for receiving rainbow coins from the label of
 * RareCoinType.Rainbow; the count is inserted as a plain integer.
 */
using GeServerAgent.Model.Entity.Define;

namespace Gemini.Config {
    public static class GachaLabelConfig {
        public static string GetRainbowCoinDialogTitle() {
            return RareCoinType.Rainbow.GetLabel() + "獲得";
        }

        public static string GetRainbowCoinDialogDescription(int coinNum) {
            return RareCoinType.Rainbow.GetLabel() + "を" + coinNum + "枚獲得しました。"; 
        }
    }
}

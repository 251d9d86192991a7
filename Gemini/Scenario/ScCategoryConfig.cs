/*
 * Holds category names as string constants, and each value is identical to its field name. The
 * command attributes in these files write the literal strings, such as "ProgressControl" and
 * "Other", instead of referencing these constants.
 */
namespace Gemini.Scenario
{
    public class ScCategoryConfig
    {
        // 背景
        public const string Background = "Background";
        // キャラクター
        public const string Character = "Character";
        // エフェクト
        public const string Effect = "Effect";
        // その他
        public const string Other = "Other";
        // デバッグ
        public const string Debug = "Debug";
        // 進行制御
        public const string ProgressControl = "ProgressControl";
        // サウンド
        public const string Sound = "Sound";
        // シナリオ表示
        public const string Talk = "Talk";
        // 全域
        public const string System = "System";
        // チュートリアル
        public const string Tutorial = "Tutorial";
    }
}

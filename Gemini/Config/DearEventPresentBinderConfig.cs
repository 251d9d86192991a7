/*
 * Holds the titles and message texts for affection-level rewards. These cover confirmations when
 * the level cannot rise or when an item would pass the cap, gem rewards and episode unlocks. Two
 * methods insert a caller-formatted gem count into the reward sentence.
 */
namespace Gemini.Config
{
    public static class DearEventPresentBinderConfig
    {
        public static readonly string ConfirmationTitle = "確認";
        public static readonly string ConfirmationDescription = "これ以上親愛度を上げられません。";
        public static readonly string GemReceiveTitle = "冥霊石獲得";
        /// <summary>
        /// gemCount is inserted as given, so the caller formats the number.
        /// </summary>
        public static string GetGemReceiveDescription(string gemCount)
                                    => $"親愛度報酬として冥霊石を{gemCount}個獲得しました。";

        public static readonly string GemReceiveAndEpisodeOpenTitle = "親愛度達成報酬";
        /// <summary>
        /// Uses the same gem sentence as GetGemReceiveDescription, preceded by the episode-unlock
        /// line and a newline.
        /// </summary>
        public static string GetGemReceieveAndEpisodeOpenDescription(string gemCount)
                        => $"エピソードが解放されました。\n親愛度報酬として冥霊石を{gemCount}個獲得しました。";

        public static readonly string EpisodeOpenTitle = "エピソード解放";
        public static readonly string EpisodeOpenDescription = "エピソードが解放されました。";

        /// <summary>
        /// This title has the same text as GemReceiveAndEpisodeOpenTitle.
        /// </summary>
        public static readonly string CharacterEpisodeOpenTitle = "親愛度達成報酬";
        public static readonly string CharacterEpisodeOpenDescription = "キャラクターエピソードが開放されました。";

        public static readonly string ItemConfirmationTitle = "アイテム使用確認";
        public static readonly string ItemConfirmationDescription = "親愛度の上限を越えるアイテムが含まれています。\n※超過分は切り捨てとなります。\nアイテムを使用しますか？";
    }
}

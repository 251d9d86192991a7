namespace GeServerAgent.Model.Entity.Define
{
    public static class UiSceneTypeExtensions
    {
        /// <summary>
        /// The display name of the screen; a screen without one of its own shows its type's name.
        /// </summary>
        public static string GetLabel(this UiSceneType uiSceneType)
        {
            switch (uiSceneType)
            {
                case UiSceneType.Gacha:
                    return "ガチャ";
                case UiSceneType.Quest:
                    return "クエスト";
                case UiSceneType.Fishing:
                    return "釣り";
                case UiSceneType.DearEvent:
                    return "親愛度";
                case UiSceneType.Expedition:
                    return "遠征";
                case UiSceneType.HeadQuarter:
                    return "本部";
                default:
                    return uiSceneType.ToString();
            }
        }
    }
}

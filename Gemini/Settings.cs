namespace Gemini
{
    /// <summary>
    /// The game's settings, by area.
    /// </summary>
    public static class Settings
    {
        public static class AssetBundle
        {
            /// <summary>
            /// The asset bundle key a character generator part is loaded under, e.g.
            /// "charactergenerator/hair".
            /// </summary>
            public static string GetCharacterGeneratorPartsKeyName(CharacterGeneratorPartsType type)
            {
                return "charactergenerator/" + type;
            }
        }
    }
}

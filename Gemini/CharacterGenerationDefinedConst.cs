namespace Gemini
{
    /// <summary>
    /// File names of the character generator's parts that come from a single JSON file.
    /// </summary>
    public static class CharacterGenerationDefinedConst
    {
        public const string JsonFilePartsCoat = "coat.json";
        public const string JsonFilePartsGlass = "glass.json";
        public const string JsonFilePartsPierce = "pierce.json";
        public const string JsonFilePartsScarf = "scarf.json";
        public const string JsonFilePartsWeapon = "weapon.json";
    }
}

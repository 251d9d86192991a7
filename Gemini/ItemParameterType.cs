namespace Gemini
{
    /// <summary>The parameter an item icon shows under it (ItemParameterText names each).</summary>
    public enum ItemParameterType
    {
        TotalPower,
        UncapCount,
        HP,
        Attack,
        Deffence,
        Activity,
        PlusValue,
        Rarity,
    }
}

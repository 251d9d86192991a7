namespace Gemini
{
    /// <summary>The movement pattern of a shooting monster.</summary>
    public enum STGMoveFlag
    {
        VerticalMove,
        VerticalRandom,
        GarudaMove,
        Hatinoji,
        Sannoji,
        DelayVerticalRandom,
        DelayHatinoji,
        MonikaMove,
        hardRinne,
        hardGaruda,
        hardMonika,
    }
}

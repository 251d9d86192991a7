namespace Gemini.Resource.Sound
{
    public enum SoundFileType
    {
        /// <summary>
        /// Explicit values keep stored file types stable.
        /// </summary>
        SE = 0, // SE
        Voice = 1, // 音声
        BGM = 2, // BGM
    }
}

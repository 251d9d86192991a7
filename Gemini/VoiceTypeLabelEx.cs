using GeServerAgent.Model.Entity.Define;

namespace Gemini
{
    public static class VoiceTypeLabelEx
    {
        /// <summary>
        /// The name a voice is listed under: its type's name, with "_" shown as a space.
        /// </summary>
        public static string GetLabel(this VoiceType voiceType)
        {
            return voiceType.ToString().Replace('_', ' ');
        }
    }
}

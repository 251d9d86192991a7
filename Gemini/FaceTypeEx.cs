using Gemini.Config;
using GeServerAgent.Model.Entity.Define;

namespace Gemini
{
    /// <summary>
    /// What a face of an emote character goes with: its timeline label, its emotion icon and its
    /// voice.
    /// </summary>
    public static class FaceTypeEx
    {
        /// <summary>
        /// The face's timeline label, as the scenario's face commands name it (e.g. "平常").
        /// </summary>
        public static string GetFaceName(EmoteFaceType type)
        {
            return EmoteAnimationConfig.GetLabel(type);
        }

        /// <summary>
        /// The name of the emotion icon shown beside the face; empty for a face without one.
        /// </summary>
        public static string GetEmotionIconName(EmoteFaceType type)
        {
            switch (type)
            {
                // The plain face shows no emotion.
                case EmoteFaceType.Normal:
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The path of the voice the unit says with the face ("unitId/clip.mp3"); empty for a face
        /// without one.
        /// </summary>
        public static string GetVoiceName(EmoteFaceType type, long unitId)
        {
            switch (type)
            {
                // The plain face says nothing of its own.
                case EmoteFaceType.Normal:
                default:
                    return string.Empty;
            }
        }
    }
}

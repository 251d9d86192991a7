/*
 * Builds a unit's voice clip bundle and asset names by placing the voice id name from VoiceTypeEx
 * under a folder named by the unit id.
 */
using GeServerAgent.Model.Entity.Define;
using Gemini.Voice;

namespace Gemini.Config
{
    public static class BgvConfig
    {
        public static int AudioClipCacheCapacity = 1;

        public static string GetAssetBundleName(long unitId, VoiceType voiceType)
        {
            // The unit id is both the folder and, as a string, an argument to GetVoiceIdName; only
            // the voice name part is lowercased.
            return string.Format("charactervoice/{0}/{1}.mp3.ab", unitId, VoiceTypeEx.GetVoiceIdName(voiceType, string.Format("{0}", unitId)).ToLower());
        }

        public static string GetAssetName(long unitId, VoiceType voiceType)
        {
            return string.Format("assets/audio/charactervoice/{0}/{1}.mp3", unitId, VoiceTypeEx.GetVoiceIdName(voiceType, string.Format("{0}", unitId)).ToLower());
        }
    }
}

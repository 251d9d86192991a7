/*
 * Maps the three stop-voice names, matched exactly and case-sensitively, to ScenarioStopVoiceType.
 * Null or any other string falls back to AllStopVoice, the same result as its explicit name.
 */
using UnityEngine;

namespace Gemini.Scenario
{
    public static class ScenarioStopVoiceTypeEx
    {
        public static ScenarioStopVoiceType GetScenarioStopVoiceType(this string str)
        {
            switch (str)
            {
                case "AllStopVoice":
                    return ScenarioStopVoiceType.AllStopVoice;
                case "UseUnitId":
                    return ScenarioStopVoiceType.UseUnitId;
                case "UseSlotNumber":
                    return ScenarioStopVoiceType.UseSlotNumber;
                default:
                    return ScenarioStopVoiceType.AllStopVoice;
            }
        }
    }
}

/*
 * Scenario command that stops character voices through the scenario audio source manager. The
 * editor stores the stop mode as a string, and InitializeConstructor converts it once to
 * ScenarioStopVoiceType. OnStart then stops one of three things: every source, the source at a
 * slot number parsed from targetValue, or the source matched by targetValue as a unit id. After
 * that it advances right away.
 */
using UnityEngine;

using Gemini.ScenarioEditor;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Sound", DisplayName = "Stop Voice Setting", SimpleDescription = "再生中のキャラクターのボイス停止の設定")]
    public class ScStopVoice : ScenarioCommand
    {
        [SerializeField]
        [Tooltip("どの値で停止を行いたいか\n・AllStopVoice(全てのボイス)\n・UseUnitId(ユニットId)\n・UseSlotNumber(スロットNo.)")]
        [ListAsEnum(typeof(ScenarioStopVoiceType))]
        string stopVoiceType;
        /// <summary>
        /// Cached enum form of stopVoiceType. It keeps its default value until
        /// InitializeConstructor runs, so that call has to come before OnStart for the editor
        /// setting to take effect.
        /// </summary>
        private ScenarioStopVoiceType _stopVoiceState;

        /// <summary>
        /// How this is read depends on the mode. AllStopVoice ignores it, UseSlotNumber parses it
        /// as an int, and UseUnitId passes the string through unchanged.
        /// </summary>
        [SerializeField]
        [Tooltip("停止させる値\n・AllStopVoice(設定なし)\n・UseUnitId(ユニットId、10桁)\n・UseSlotNumber(スロットNo.、立ち絵の表示番号)")]
        string targetValue = "0";


        public ScStopVoice() { }

        public override void InitializeConstructor()
        {
            _stopVoiceState = ScenarioStopVoiceTypeEx.GetScenarioStopVoiceType(stopVoiceType);
        }

        public override void OnStart(ScenarioMainModel model)
        {
            StopVoice(model);
            ToNextState();
        }

        /// <summary>
        /// ボイス停止
        /// </summary>
        private void StopVoice(ScenarioMainModel model)
        {
            // A state that matches no case stops nothing, but OnStart still advances afterwards.
            switch (_stopVoiceState)
            {
                case ScenarioStopVoiceType.AllStopVoice:
                    {
                        model.ScenarioAudioSourceManager.StopAll();
                    }
                    break;
                case ScenarioStopVoiceType.UseSlotNumber:
                    {
                        int slotNo = -1;
                        // A value that can't be parsed, such as "" or "a", gives -1, which is
                        // still passed to the manager. For example, "2" stops slot 2.
                        if (!int.TryParse(targetValue, out slotNo))
                            slotNo = -1;

                        model.ScenarioAudioSourceManager.StopAudioSource(slotNo);
                    }
                    break;
                case ScenarioStopVoiceType.UseUnitId:
                    {
                        model.ScenarioAudioSourceManager.StopAudioSource(targetValue);
                    }
                    break;
            }
        }
    }
}

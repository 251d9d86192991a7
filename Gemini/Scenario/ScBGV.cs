/*
 * Scenario command that plays or stops a unit's background voice. The editor string is parsed as a
 * numeric unit id. A valid id goes to the scenario BGV manager, which loads and plays it with the
 * sensitivity flag. An id that can't be parsed stops the current BGV instead.
 */
using UnityEngine;

using Gemini.Config;
using Gemini.ScenarioEditor;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Sound", DisplayName = "BGV Setting", SimpleDescription = "BGV再生の設定")]
    public class ScBGV : ScenarioCommand
    {
        [SerializeField]
        [Tooltip("再生するBgvのUnitId")]
        string unitId;

        [SerializeField]
        [Tooltip("チェック有:高感度[exh_031]　無:普通感度[exh_032]")]
        bool VoicePantHigh;

        public ScBGV() { }
        public ScBGV(string unitId, bool voicePantHigh)
        {
            this.unitId = unitId;
            VoicePantHigh = voicePantHigh;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            long uId = 0;
            // Parsing picks the branch. For example, "1001" plays unit 1001, while "" or "abc"
            // fails to parse and takes the stop branch.
            if (long.TryParse(unitId, out uId))
            {
                // The callback calls ToNextState whenever the manager invokes it.
                model.ScenarioBgvManager.LoadAndPlayBgv(uId, VoicePantHigh, () =>
                {
                    ToNextState();
                });
            }
            else
            {
                model.ScenarioBgvManager.StopBgv();
                ToNextState();
            }
            ToNextState();
        }

        /// <summary>
        /// The per-frame hook is empty, so the command does no work between frames.
        /// </summary>
        public override void OnExecute(ScenarioMainModel model, float delta)
        {
        }
    }
}

/*
 * Sets the face name of one E-mote slot from OnExecute and advances. Nothing is set when the model
 * has no E-mote player.
 */
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;
using Newtonsoft.Json;

namespace Gemini.Scenario
{
    public class ScEmFace : ScenarioCommand
    {
        [SerializeField, Tooltip("対象E-moteSlot番号")] private int slot;
        [SerializeField, Tooltip("表情名")] private string faceName;

        public ScEmFace(int slot, string faceName)
        {
            this.slot = slot;
            this.faceName = faceName;
        }

        public ScEmFace() { }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            model.ScenarioMainEmotePlayer?.SetEmoteFaceName(slot, faceName);
            ToNextState();
        }
    }
}

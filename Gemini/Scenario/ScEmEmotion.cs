/*
 * Sets the named emotion on one E-mote slot when the command starts, then advances. If the model
 * has no E-mote player the call is skipped, and the command still advances.
 */
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;
using Newtonsoft.Json;

namespace Gemini.Scenario
{
    public class ScEmEmotion : ScenarioCommand
    {
        [SerializeField, Tooltip("対象E-moteSlot番号")] private int slot;
        [SerializeField, Tooltip("エモーション名")] private string emoteName;

        public ScEmEmotion(string emoteName, int slot)
        {
            this.slot = slot;
            this.emoteName = emoteName;
        }

        public ScEmEmotion() { }

        public override void OnStart(ScenarioMainModel model)
        {
            model.ScenarioMainEmotePlayer?.SetEmotionName(slot, emoteName);
            ToNextState();
        }
    }
}

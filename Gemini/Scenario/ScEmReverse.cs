/*
 * Passes the slot and the isReverse flag to OnReverseEmotePlayer when the command starts, then
 * advances. The constructor keeps the given type string in reverse.
 */
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;
using Newtonsoft.Json;

namespace Gemini.Scenario
{
    public class ScEmReverse : ScenarioCommand
    {
        [SerializeField, Tooltip("対象E-moteSlot番号(略：可)")] private int slot;
        private string reverse;
        private bool isReverse;

        public ScEmReverse() { }

        public ScEmReverse(int inSlot, string inReverseType)
        {
            slot = inSlot;
            reverse = inReverseType;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            model.ScenarioMainEmotePlayer.OnReverseEmotePlayer(slot, isReverse);
            ToNextState();
        }
    }
}

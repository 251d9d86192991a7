/*
 * Holds a slot and a draw-order string for an E-mote layer command; OnStart advances the state
 * without using either value.
 */
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;
using Newtonsoft.Json;

namespace Gemini.Scenario
{
    public class ScEmLayer : ScenarioCommand
    {
        [SerializeField, Tooltip("対象E-moteSlot番号(略：可)")] private int slot;
        [SerializeField, Tooltip("描画順(略：可)")] private string zType;

        public ScEmLayer(int inSlot, string inZType)
        {
            slot = inSlot;
            zType = inZType;
        }

        public ScEmLayer() { }

        public override void OnStart(ScenarioMainModel model)
        {
            ToNextState();
        }
    }
}

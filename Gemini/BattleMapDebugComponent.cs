/*
 * Wires a debug panel to a battle map: the clear button is enabled only while the map is Ready,
 * and both the button and the scenario debug tool report closing through the given close callback.
 */
using System;
using Gemini.ScenarioDebug;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class BattleMapDebugComponent : MonoBehaviour
    {
        [SerializeField] private Button mapClearButton;
        [SerializeField] private DebugDownloadScenario debugScenario;

        public void Initialize(BattleMapModel battleMap, Action close)
        {
            mapClearButton.interactable = battleMap.State == BattleMapState.Ready;
            // AddListener adds to any listeners already there, so calling Initialize again adds
            // another handler rather than replacing this one.
            mapClearButton.onClick.AddListener(() =>
            {
                close();
                battleMap.Debug_ClearMap();
            });
            
            debugScenario.Bind();
            debugScenario.OnClose = close;
        }
    }
}

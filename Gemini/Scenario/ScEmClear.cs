/*
 * Instantly hides E-mote characters by setting their main color alpha to zero. A slot of -1 or
 * below hides every E-mote player and clears both cross-fade background textures. Any other slot
 * hides that slot's player and clears its slot entry. Each of the three state methods advances the
 * state.
 */
using System;
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;
using Newtonsoft.Json;

namespace Gemini.Scenario
{
    public class ScEmClear : ScenarioCommand
    {
        [SerializeField, Tooltip("対象E-moteSlot番号(略：可)")] private int slot;
        IDisposable stream;

        public ScEmClear(int inSlot)
        {
            slot = inSlot;
        }

        public ScEmClear() { }

        public override void OnStart(ScenarioMainModel model)
        {
            // Any negative slot means every player; the default of 0 targets slot 0.
            if (slot <= -1)
            {
                model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetFrontTexture(null);
                model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetBackTexture(null);
                foreach (var emote in model.ScenarioMainEmotePlayer.EmotePlayers)
                {
                    var color = emote.Emote.mainColor;
                    color.a = 0;
                    emote.Emote.mainColor = color;
                }
            }
            else
            {
                var color = model.ScenarioMainEmotePlayer.EmotePlayer
                    .Invoke(slot).mainColor;
                color.a = 0;
                model.ScenarioMainEmotePlayer.EmotePlayer
                    .Invoke(slot).mainColor = color;
                model.CharacterSlotManager.GetSlotCharacter(slot).Clear();
            }
            ToNextState();
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            ToNextState();
        }

        public override void OnFinish(ScenarioMainModel model)
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
            ToNextState();
        }
    }
}

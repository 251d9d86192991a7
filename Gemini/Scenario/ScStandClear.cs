/*
 * Hides stand images as soon as the command starts and then moves on without waiting. A slot of -1
 * or less clears every stand and empties both cross-fade textures of the background panel; any
 * other slot hides only that slot's stand and clears its slot character.
 */
using System;
using UnityEngine;
using UniRx;

namespace Gemini.Scenario
{
    public class ScStandClear : ScenarioCommand
    {
        [SerializeField, Tooltip("立ち絵非表示コマンド(略：可)")] private int slot;

        private IDisposable stream;

        public ScStandClear(int inSlot)
        {
            this.slot = inSlot;
        }

        public ScStandClear()
        {

        }

        public override void OnStart(ScenarioMainModel model)
        {
            // Any slot of -1 or less clears every stand along with both cross-fade textures.
            if (this.slot <= -1)
            {
                // 画面上すべての立ち絵を消す
                model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetFrontTexture(null);
                model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetBackTexture(null);
                model.ScenarioMainCharacterStandPanel.HideAllStand();
            }
            else
            {
                // 指定したスロットの立ち絵だけ消す
                model.ScenarioMainCharacterStandPanel.HideStandImage(this.slot);
                // Besides hiding the image, this also clears the character kept for the slot in
                // the slot manager.
                model.CharacterSlotManager.GetSlotCharacter(this.slot).Clear();
            }

            this.ToNextState();
        }

        /// <summary>
        /// Nothing is awaited here, so each tick simply advances the state.
        /// </summary>
        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            this.ToNextState();
        }

        public override void OnFinish(ScenarioMainModel model)
        {
            if (this.stream != null)
            {
                this.stream.Dispose();
                this.stream = null;
            }

            this.ToNextState();
        }
    }
}

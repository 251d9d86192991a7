/*
 * Sets the animation playback speed of one E-mote slot from OnExecute and advances at once. When
 * the model has no E-mote player, the speed call is skipped.
 */
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;
using Newtonsoft.Json;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Character", DisplayName = "E-mote Speed Setting", SimpleDescription = "E-moteの再生速度の設定")]
    public class ScEmSpeed : ScenarioCommand
    {
        [SerializeField, Tooltip("対象E-moteSlot番号")] private int slot;
        /// <summary>
        /// Passed as it is to OnEmoteAnimationSpeed; this class enforces no range.
        /// </summary>
        [SerializeField, Tooltip("アニメーション再生速度")] private float speed;

        public ScEmSpeed() { }
        public ScEmSpeed(int slot, float speed)
        {
            this.slot = slot;
            this.speed = speed;
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            model.ScenarioMainEmotePlayer?.OnEmoteAnimationSpeed(slot, speed);
            ToNextState();
        }
    }
}

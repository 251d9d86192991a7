/*
 * Plays a named motion on an E-mote slot and can hold the scenario until that motion's timeline
 * stops. OnStart requests the motion. OnExecute keeps returning early while waiting is enabled,
 * the timeline is playing and the model is not skipping. OnFinish pushes a motion that is still
 * playing past its end.
 */
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;
using Newtonsoft.Json;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Character", DisplayName = "E-mote Animation Setting", SimpleDescription = "E-moteのアニメーションの設定")]
    public class ScEmAnimation : ScenarioCommand
    {
        [SerializeField, Tooltip("対象E-moteSlot番号(略:可)")] private int characterSlot;
        [SerializeField, Tooltip("再生モーション配置番号(0~3)(略:可)")] private int animationSlot;
        [SerializeField, Tooltip("モーション名(略:可)")] private string animationName;
        [SerializeField, Tooltip("モーションが終わるまで待機させるか(略:可)")] private bool wait;
        [SerializeField, Tooltip("スキップ可能か(略:可)")] private bool skip;

        public ScEmAnimation() { }
        public ScEmAnimation(int characterSlot, int animationSlot, string animationName, bool wait = false, bool skip = false)
        {
            this.characterSlot = characterSlot;
            this.animationSlot = animationSlot;
            this.animationName = animationName;
            this.wait = wait;
            this.skip = skip;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            // The command's skippable flag is taken from the serialized skip field on every start.
            this.skippable = skip;
            model.ScenarioMainEmotePlayer.OnEmoteAnimationName(
                characterSlot,
                animationSlot,
                animationName);
            ToNextState();
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            if (wait && model.ScenarioMainEmotePlayer.IsEmoteTimelinePlaying(characterSlot, animationName))
            {
                // Skipping releases the wait even though the timeline is still playing.
                if (!model.IsSkip) return;
            }
            ToNextState();
        }

        public override void OnFinish(ScenarioMainModel model)
        {
            if (wait && model.ScenarioMainEmotePlayer.IsEmoteTimelinePlaying(characterSlot, animationName))
            {
                // Reached only when waiting was requested and the motion has not ended, for
                // instance after a skip.
                model.ScenarioMainEmotePlayer.OnEmotePlayerAnimationPass(characterSlot);
            }
            ToNextState();
        }
    }
}

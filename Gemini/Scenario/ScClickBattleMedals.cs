/*
 * Pauses battle logic and hands the command loader a callback. The command advances once right
 * away, and again when the loader invokes the callback.
 */
using Gemini.ScenarioEditor;
using UnityEngine;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Tutorial", DisplayName = "BattleMedal Click Setting", SimpleDescription = "戦闘中のコマンド選択からバトルアニメーションに入るまで待機する")]
    public class ScClickBattleMedals : ScenarioCommand
    {
        public ScClickBattleMedals() { }

        public override void OnStart(ScenarioMainModel model)
        {
            // The Wait state holds battle logic until OnNextBattleState undoes the focus setup.
            model.BattleState = BattleModelLogicState.Wait;

            commandLoader.SendScenarioClickBattleMedals(new ScenarioClickBattleMedals(OnNextBattleState));
            ToNextState();
        }

        /// <summary>
        /// 次のバトル待機ステートに進む際の処理
        /// </summary>
        private void OnNextBattleState()
        {
            // Setting the mask alpha to 0 reverses the 0.6 that ScFocusBattleMedals applies.
            commandLoader.ScenarioMainModel.SetMaskAlpha(0);
            commandLoader.StopScenarioFocusBattleAnimation();
            commandLoader.SendScenarioRestoreMedalBoard();
            ToNextState();
        }
        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            
        }
    }
}

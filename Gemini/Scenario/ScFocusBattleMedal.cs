/*
 * Two scenario commands for focusing battle medals. ScFocusBattleMedal turns its serialized
 * squad-number string into an int, which is exposed through IFocusBattleMedal. ScFocusBattleMedals
 * asks the loader to focus a medal when it starts. On its next step it plays the focus animation,
 * focuses the medal board and sets the mask alpha to 0.6.
 */
using Gemini.ScenarioEditor;
using UnityEngine;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Tutorial", DisplayName = "BattleMedal Focus Setting", SimpleDescription = "戦闘中の指定したキャラクターのメダルをフォーカスする")]
    public class ScFocusBattleMedal : ScenarioCommand, IFocusBattleMedal
    {
        public int SquadNumber { get => _squadNumber; }
        [SerializeField,Tooltip("部隊内の番号を指定する"), ListAsEnum(typeof(ScenarioTargetOfSquadNumber))] string squadNumber;
        /// <summary>
        /// This stays -1 until InitializeConstructor runs, so SquadNumber reads -1 if it is queried
        /// earlier.
        /// </summary>
        int _squadNumber = -1;
        public ScFocusBattleMedal() { }
        public override void InitializeConstructor()
        {
            _squadNumber = (int)squadNumber.ConvertStringToScenarioTargetOfSquadNumber();
        }
    }

    public class ScFocusBattleMedals : ScenarioCommand
    {
        public ScFocusBattleMedals() { }
        public void SetTableKey(int key)
        {
            _tableKey = key;
        }
        int _tableKey = -1;
        public override void OnStart(ScenarioMainModel model)
        {
            commandLoader.SendScenarioFocusBattleMedal();
            ToNextState();
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            // This runs on the step after OnStart's ToNextState, so focusing the medal comes
            // before the animation and the board change.
            commandLoader.PlayScenarioFocusBattleAnimation();
            commandLoader.SendScenarioFocusMedalBoard();
            model.SetMaskAlpha(0.6f);
            ToNextState();
        }
    }
}

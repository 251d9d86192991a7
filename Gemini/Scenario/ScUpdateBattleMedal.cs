/*
 * Sets one battle character's medal type and burst value from values typed in the scenario editor.
 * The same fields are exposed through ISetMedal. Outside the battle scene the command only
 * advances.
 */
using Gemini.ScenarioEditor;
using UnityEngine;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Tutorial", DisplayName = "BattleMedal Value Setting", SimpleDescription = "戦闘中の指定したキャラクターのメダルを更新する")]
    public class ScUpdateBattleMedal : ScenarioCommand, ISetMedal
    {
        [SerializeField, Tooltip("ユニットか敵かを指定する"), ListAsEnum(typeof(ScenarioTargetOfMedalType))] private string target;
        [SerializeField, Tooltip("部隊内の番号を指定する"), ListAsEnum(typeof(ScenarioTargetOfSquadNumber))] private string squadNumber;
        [SerializeField, Tooltip("メダルタイプ"), ListAsEnum(typeof(ScenarioMedalType))] private string medalType;
        [SerializeField, Tooltip("バースト値の設定")] private int burstVal;

        /// <summary>
        /// The string is converted again on every read rather than cached, unlike
        /// ScFocusBattleMedal.
        /// </summary>
        public int TargetSlot { get => (int)(squadNumber.ConvertStringToScenarioTargetOfSquadNumber()); }
        public string MedalType { get => medalType; }
        public int BurstValue { get => burstVal; }
        /// <summary>
        /// This is true only when target converts to Enemy; every other value counts as a unit.
        /// </summary>
        public bool IsEnemy { get => target.ConvertStringToScenarioTargetOfMedalType() == ScenarioTargetOfMedalType.Enemy; }

        public ScUpdateBattleMedal() { }

        public override CommandType Instance<CommandType>(CommandLoader command, bool isR18 = false)
        {
            commandLoader = command;
            // Because of the 'as' cast, this returns null when this command isn't assignable to
            // CommandType.
            return this as CommandType;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            //バトルシーンでは無い場合は何もしない
            if (model.SceneModel.Loader.CurrentScene != SceneFlag.Battle)
            {
                ToNextState();
                return;
            }

            // The BattleModel is looked up on each start. The four editor strings are converted
            // and passed with burstVal to UpdateMedal, and the command then advances.
            var battleModel = model.SceneModel.FindModel<BattleModel>();
            new ScenarioUpdateBattleMedal().UpdateMedal(battleModel, squadNumber.ConvertStringToScenarioTargetOfSquadNumber(), medalType.ConvertStringToScenarioMedalType(), burstVal, target.ConvertStringToScenarioTargetOfMedalType());
            ToNextState();
        }
    }
}

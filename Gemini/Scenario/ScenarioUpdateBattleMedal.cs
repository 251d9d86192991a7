/*
 * Applies a tutorial medal change to a battle. It sets one squad's burst gauge and, for every type
 * except burst, that squad's skill medal, on either the player side or the enemy side. It then
 * refreshes the battle data and the medal board.
 */
using GeServerAgent.Model.Service;

using Gemini.Config;
using Gemini.Scenario;

namespace Gemini.Scenario
{

    /// <summary>
    /// チュートリアル専用 : メダルを操作するコマンド
    /// </summary>
    public class ScenarioUpdateBattleMedal
    {
        /// <summary>
        /// チュートリアル専用のメダルを操作する
        /// </summary>
        public void UpdateMedal(BattleModel battleModel, ScenarioTargetOfSquadNumber targetSquad, ScenarioMedalType medalType, int burstVal, ScenarioTargetOfMedalType target)
        {
            // Both delegates are chosen up front so that each medal case below is the same code
            // for either side; any target other than Unit goes to the enemy setters.
            System.Action<int, int> setBurstAction = null;
            System.Action<int, GeServerAgent.Model.Entity.Define.BattleMedalType> setSkillMedalAction = null;

            if (target == ScenarioTargetOfMedalType.Unit)
            {
                setBurstAction = BattleService.Instance.SetTutorialBurstGage;
                setSkillMedalAction = BattleService.Instance.SetTutorialSkillMedal;
            }
            else
            {
                setBurstAction = BattleService.Instance.SetTutorialEnemyBurstGage;
                setSkillMedalAction = BattleService.Instance.SetTutorialEnemySkillMedal;
            }

            // The enum's underlying integer is the squad number that the service setters receive.
            var squadNumber = (int)targetSquad;
            // The scenario names map onto battle medal types: power to Power, technic to Technic
            // and bless to Support. A medalType outside these four cases changes nothing and
            // refreshes nothing.
            switch (medalType)
            {
                // アクション設定
                case ScenarioMedalType.burst:
                    setBurstAction.Invoke(squadNumber, burstVal);
                    // In every case UpdateData runs before the board is refreshed.
                    battleModel.UpdateData();
                    // Only the burst case passes true to UpdateMedalBoard; the three medal cases
                    // below all pass false.
                    battleModel.View.UpdateMedalBoard(true);

                    break;

                // パワー設定
                case ScenarioMedalType.power:
                    setBurstAction.Invoke(squadNumber, burstVal);
                    setSkillMedalAction.Invoke(squadNumber, GeServerAgent.Model.Entity.Define.BattleMedalType.Power);
                    battleModel.UpdateData();
                    battleModel.View.UpdateMedalBoard(false);

                    break;
                // テクニック設定
                case ScenarioMedalType.technic:
                    setBurstAction.Invoke(squadNumber, burstVal);
                    setSkillMedalAction.Invoke(squadNumber, GeServerAgent.Model.Entity.Define.BattleMedalType.Technic);

                    battleModel.UpdateData();
                    battleModel.View.UpdateMedalBoard(false);
                    break;
                // ブレス設定
                case ScenarioMedalType.bless:
                    setBurstAction.Invoke(squadNumber, burstVal);
                    setSkillMedalAction.Invoke(squadNumber, GeServerAgent.Model.Entity.Define.BattleMedalType.Support);

                    battleModel.UpdateData();
                    battleModel.View.UpdateMedalBoard(false);
                    break;
            }
        }
    }
}

/*
 * Changes a battle slot's burst gauge and skill medal for tutorials. ScTutorialSetMedal acts only
 * in the battle scene. ScenarioCommand.Update skips it unless a tutorial flag is set. It finds and
 * caches the BattleModel, then passes its serialized values to ScenarioUpdateMedal.
 * ScenarioUpdateMedal writes those values through the BattleService tutorial setters and refreshes
 * the battle data and medal board.
 */
using Gemini.ScenarioEditor;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using UnityEngine;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Other",
        DisplayName = "BattleMedal MedalType and Burst Setting",
        SimpleDescription = "戦闘中のみ、メダルタイプとバースト量の設定を行う")]
    public class ScTutorialSetMedal : ScenarioCommand, ISetMedal
    {
        [SerializeField, Tooltip("バトル画面上での対象番号")]
        private int slot;
        [SerializeField, Tooltip("メダルタイプ"), ListAsEnum(typeof(ScenarioMedalType))]
        private string medalType;
        [SerializeField, Tooltip("バースト値")]
        private int burstVal;
        [SerializeField, Tooltip("敵かどうか")]
        private bool isEnemy;
        /// <summary>
        /// Found on the first battle-scene start and reused after that.
        /// </summary>
        private BattleModel _cacheBattleModel = null;

        /// <summary>
        /// Read-only views of the serialized values.
        /// </summary>
        public int TargetSlot { get { return slot; } }
        public string MedalType { get { return medalType; } }
        public int BurstValue { get { return burstVal; } }
        public bool IsEnemy { get { return isEnemy; } }
        protected override bool NonTutorialSkipCommand { get; } = true;

        public ScTutorialSetMedal() { }

        public ScTutorialSetMedal(int slot, string medalType, int burstVal, bool isEnemy = false)
        {
            this.slot = slot;
            this.medalType = medalType;
            this.burstVal = burstVal;
            this.isEnemy = isEnemy;
        }

        /// <summary>
        /// Unlike the base, this override only stores the loader. The R18 argument is ignored and
        /// gml keeps its value.
        /// </summary>
        public override CommandType Instance<CommandType>(CommandLoader command, bool isR18 = false)
        {
            this.commandLoader = command;
            return this as CommandType;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            // Outside the battle scene, nothing changes and the command just advances.
            if (model.SceneModel.Loader.CurrentScene != SceneFlag.Battle)
            {
                ToNextState();
                return;
            }

            if (_cacheBattleModel == null)
            {
                _cacheBattleModel = model.SceneModel.FindModel<BattleModel>();
            }

            var updateMedal = new ScenarioUpdateMedal();
            updateMedal.UpdateMedal(_cacheBattleModel, slot,medalType,burstVal,isEnemy);

            ToNextState();
        }
    }

    public class ScenarioUpdateMedal
    {
        public void UpdateMedal(BattleModel battleModel,int slot, string medalType, int burstVal, bool isEnemy)
        {
            System.Action<int, int> setBurstGageAct = null;
            System.Action<int, BattleMedalType> setMedalAct = null;
            // isEnemy selects the enemy-side setters instead of the player-side ones. Both sets
            // take the slot first.
            if (isEnemy == false)
            {
                setBurstGageAct = BattleService.Instance.SetTutorialBurstGage;
                setMedalAct = BattleService.Instance.SetTutorialSkillMedal;
            }
            else
            {
                setBurstGageAct = BattleService.Instance.SetTutorialEnemyBurstGage;
                setMedalAct = BattleService.Instance.SetTutorialEnemySkillMedal;
            }

            // burst sets only the gauge. power, technic and bless also set the medal, with bless
            // mapping to BattleMedalType.Luck. For example, slot 2, bless, 50 on the enemy side
            // calls SetTutorialEnemyBurstGage(2, 50), SetTutorialEnemySkillMedal(2, Luck),
            // UpdateData and UpdateMedalBoard(false).
            switch (medalType)
            {
                case "burst":
                    {
                        setBurstGageAct(slot, burstVal);
                        battleModel.UpdateData();
                        // Only the gauge-only case passes true to UpdateMedalBoard.
                        battleModel.View.UpdateMedalBoard(true);
                        break;
                    }

                case "power":
                    {
                        setBurstGageAct(slot, burstVal);
                        setMedalAct(slot, BattleMedalType.Power);
                        battleModel.UpdateData();
                        battleModel.View.UpdateMedalBoard(false);
                        break;
                    }

                case "technic":
                    {
                        setBurstGageAct(slot, burstVal);
                        setMedalAct(slot, BattleMedalType.Technic);
                        battleModel.UpdateData();
                        battleModel.View.UpdateMedalBoard(false);
                        break;
                    }

                case "bless":
                    {
                        setBurstGageAct(slot, burstVal);
                        setMedalAct(slot, BattleMedalType.Luck);
                        battleModel.UpdateData();
                        battleModel.View.UpdateMedalBoard(false);
                        break;
                    }
                // Any other medalType string changes nothing and skips the refresh.
                default: return;
            }


        }

    }
}

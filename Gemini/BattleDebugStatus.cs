/*
 * Debug display that writes a BattleUnit's name, HP, attack, defense, burst gauge and enmity into
 * six Text fields; the values are a snapshot, so SetParam must be called again to refresh them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class BattleDebugStatus : MonoBehaviour
    {
        [SerializeField]
        private Text unitName;
        [SerializeField]
        private Text hp;
        [SerializeField]
        private Text attack;
        [SerializeField]
        private Text defense;
        [SerializeField]
        private Text burst;
        [SerializeField]
        private Text enmity;

        public void SetParam(BattleUnit unit)
        {
            unitName.text = "Name:" + unit.Entity.Name;
            // Shows current over max HP, for example 350 of 1200 as HP:350/1200.
            hp.text = string.Format("HP:{0}/{1}", unit.Entity.CurrentHitPoint.Value, unit.Entity.MaxHitPoint);
            attack.text = string.Format("Attack:{0}", unit.Entity.CurrentAttack);
            defense.text = string.Format("Defense:{0}", unit.Entity.CurrentDefense);
            burst.text = string.Format("Burst:{0}", unit.Entity.CurrentBurstGage);
            enmity.text = string.Format("Enmity:{0}", unit.Entity.CurrentEnmity);
        }
    }
}

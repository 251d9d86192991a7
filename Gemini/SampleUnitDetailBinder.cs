/*
 * Binds the sample unit data from the scene's SampleUnitDetailModel to status texts and switches
 * between detail panels with toggles. Bind fills every text once and shows panel 0. It then
 * subscribes each toggle so that turning it on plays a button sound and shows the panel with the
 * same index.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Gemini.Resource.Sound;

namespace Gemini
{
    public class SampleUnitDetailBinder : DefaultBinder
    {
        [SerializeField]
        Toggle[] unitDetailToggles = new Toggle[4];
        [SerializeField]
        Image[] unitDetailRects = new Image[4];

        [Header("Status")]
        [SerializeField]
        Text unitName;
        [SerializeField]
        Text level;
        [SerializeField]
        Text limitBreak;
        [SerializeField]
        Text exp;
        [SerializeField]
        Slider expSlider;
        [SerializeField]
        Text closeness;
        [SerializeField]
        Text charaHp;
        [SerializeField]
        Text charaAttack;
        [SerializeField]
        Text charaDeffence;
        [SerializeField]
        Text charaMove;
        [SerializeField]
        Text equipA;
        [SerializeField]
        Text equipB;
        [SerializeField]
        Text equipC;
        [SerializeField]
        Text equipD;

        int currentListIndex;

        public override void Bind(SceneModel model)
        {
            SampleUnitDetailModel sampleModel = model.FindModel<SampleUnitDetailModel>();
            GenerateStatus(sampleModel);

            ShowUnitDetail(0);

            for (int i = 0; i < unitDetailToggles.Length; i++)
            {
                // Copies the loop index so that each closure keeps its own value rather than the
                // final one.
                int listIndex = i;

                unitDetailToggles[i]
                    .OnValueChangedAsObservable()
                    .Where(b => b)
                    .Subscribe(_ =>
                    {
                        // Only toggles turning on reach here. Reselecting the panel already shown
                        // is ignored and plays no sound.
                        if (currentListIndex == listIndex) { return; }
                        AudioManager.Instance.PlaySe(SystemSE.Button);
                        ShowUnitDetail(listIndex);

                    }).AddTo(unitDetailToggles[i]);
            }

        }
        void ShowUnitDetail(int index)
        {
            for (int i = 0; i < unitDetailRects.Length; i++)
            {
                // Panels are matched to toggles by index, and only the chosen panel stays active.
                unitDetailRects[i].gameObject.SetActive(i == index);
            }
        
            currentListIndex = index;
        }
        void GenerateStatus(SampleUnitDetailModel model)
        {
            // Three-section format: positive values and zero get a plus sign, and negatives get a
            // minus. So 9999 gives +9999, 0 gives +0 and -1234 gives -1234.
            var format = "+###0;-###0;+###0";
            var unitData = model.sampleData;

            unitName.text = unitData.name;
            level.text = string.Format("LV.{0}/{1}", unitData.level, unitData.maxLevel);
            limitBreak.text = string.Format("(限界突破 {0}/{1})", unitData.limitCount, unitData.limitMax);
            // Shows the experience still needed: 10000 - 1000 gives 9000.
            exp.text = "あと" + (unitData.nextExp - unitData.Exp);

            // Fill ratio of the slider: 1000 / 10000 gives 0.1.
            expSlider.value = (float)unitData.Exp / (float)unitData.nextExp;

            closeness.text = unitData.closeness + "%";
            // Each stat shows the base value plus its equipment bonus, with the signed bonus in
            // brackets. HP 90000 plus 9999 shows 99999(+9999).
            charaHp.text = string.Format("Ｈ\u3000Ｐ:{0}({1})", unitData.charaHp + unitData.equipA, unitData.equipA.ToString(format));
            charaAttack.text = string.Format("攻撃力:{0}({1})", unitData.charaAttack + unitData.equipB, unitData.equipB.ToString(format));
            charaDeffence.text = string.Format("防御力:{0}({1})", unitData.charaDeffence + unitData.equipC, unitData.equipC.ToString(format));
            charaMove.text = string.Format("行動力:{0}({1})", unitData.charaMove + unitData.equipD, unitData.equipD.ToString(format));

            // Each equipment line repeats the bonus that was added to the matching stat above.
            equipA.text = "HP" + unitData.equipA.ToString(format);
            equipB.text = "攻撃力" + unitData.equipB.ToString(format);
            equipC.text = "防御力" + unitData.equipC.ToString(format);
            equipD.text = "行動力" + unitData.equipD.ToString(format);
        }
    }
}

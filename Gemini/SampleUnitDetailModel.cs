/*
 * Scene model that supplies one fixed sample UnitData in Initialize for SampleUnitDetailBinder to
 * display. Finalize and Load do nothing.
 */
using UnityEngine;

namespace Gemini
{
    public class SampleUnitDetailModel : MonoBehaviour, ISceneModel
    {
        public UnitData sampleData;

        public void Initialize(SceneModel model)
        {
            // With these values, the binder shows bonuses of +9999, +0, -1234 and +6666, 9000
            // experience still needed, and a slider at 0.1.
            sampleData = new UnitData
            {
                name = "みやび",
                level = 100,
                maxLevel = 999,
                Exp = 1000,
                nextExp = 10000,
                limitCount = 5,
                limitMax = 9,
                closeness = 95,

                charaHp = 90000,
                charaAttack = 80000,
                charaDeffence = 70000,
                charaMove = 6000,

                equipA = 9999,
                equipB = 00,
                equipC = -1234,
                equipD = 6666,
            };
        }
        public void Finalize(SceneModel model) { }
        public void Load(SceneModel model) { }
    }
}

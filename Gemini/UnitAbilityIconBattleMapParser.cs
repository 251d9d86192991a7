/*
 * Turns a unit's battle-map abilities into icon entries for display. ParseUnitEntity checks the
 * unit against a fixed list of treasure abilities and then a list of blockade abilities. For each
 * ability the unit has, it builds a label and a sprite name chosen for the requested icon
 * position. Output order follows the two static lists, treasure first. A null unit yields an empty
 * list.
 */
using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini
{
    /// <summary>
    /// [攻略マップで使用するユニットアビリティーアイコンパーサー]
    /// 画面上に表示するアイコンパラメーターを生成します。
    /// </summary>
    public class UnitAbilityIconBattleMapParser
    {
        /// <summary>
        /// This list order, not enum order, decides icon order; e.g. a unit that can both mine and
        /// harvest gets the mine icon first.
        /// </summary>
        static List<BattleMapTreasureType> _tresureTypeList = new List<BattleMapTreasureType>()
        {
            BattleMapTreasureType.CanOpenTreasureBox,
            BattleMapTreasureType.CanTakeTreasure,
            BattleMapTreasureType.CanMineTreasure,
            BattleMapTreasureType.CanFruitTreasure,
            BattleMapTreasureType.CanExtractTreasure
        };

        // 宝箱オープン、採取、採掘、収穫、摘出

        static List<BattleMapBlockadeType> _blockadeTypeList = new List<BattleMapBlockadeType>()
        {
            BattleMapBlockadeType.CanFly,
            BattleMapBlockadeType.Break
        };

        // 飛行、破壊
        public List<UnitAbilityIconParam> ParseUnitEntity(UnitEntity unit, UnitAbilityIconPositionType positionType)
        {
            List<UnitAbilityIconParam> paramList = new List<UnitAbilityIconParam>();

            foreach (BattleMapTreasureType type in _tresureTypeList)
            {
                // The null check sits inside each loop, so a null unit simply adds nothing.
                if (null != unit && unit.HasTreasureAbility(type))
                {
                    paramList.Add(CreateTreasureAbilityParam(type, positionType));
                }
            }

            foreach (BattleMapBlockadeType type in _blockadeTypeList)
            {
                if (null != unit && unit.HasBlockadeAbility(type))
                {
                    paramList.Add(CreateBlockadeAbilityParam(type, positionType));
                }
            }

            // generate失敗した分は削除
            paramList.RemoveAll((a) => { return null == a;  });

            return paramList;
        }

        private UnitAbilityIconParam CreateTreasureAbilityParam(BattleMapTreasureType treasureType, UnitAbilityIconPositionType positionType)
        {
            // Each treasure type maps to its icon kind and a fixed label; any other type returns
            // null, which ParseUnitEntity removes.
            switch (treasureType)
            {
                case BattleMapTreasureType.CanOpenTreasureBox:
                    return CreateAbilityParam(UnitAbilityIconNameType.ExploringTreasureBox, positionType, "開錠");
                case BattleMapTreasureType.CanTakeTreasure:
                    return CreateAbilityParam(UnitAbilityIconNameType.ExploringTreasureTake, positionType, "採取");
                case BattleMapTreasureType.CanFruitTreasure:
                    return CreateAbilityParam(UnitAbilityIconNameType.ExploringTreasureFruit, positionType, "収穫");
                case BattleMapTreasureType.CanMineTreasure:
                    return CreateAbilityParam(UnitAbilityIconNameType.ExploringTreasureMine, positionType, "採掘");
                case BattleMapTreasureType.CanExtractTreasure:
                    return CreateAbilityParam(UnitAbilityIconNameType.ExploringTreasureExtract, positionType, "摘出");
            }
            return null;
        }

        private UnitAbilityIconParam CreateBlockadeAbilityParam(BattleMapBlockadeType blocadeType, UnitAbilityIconPositionType positionType)
        {
            switch (blocadeType)
            {
                case BattleMapBlockadeType.CanFly:
                    return CreateAbilityParam(UnitAbilityIconNameType.ExploringFly, positionType, "飛行");
                case BattleMapBlockadeType.CanOpenLock:
                    // Opening a lock reuses the treasure-box icon and the same label as opening a
                    // treasure box.
                    return CreateAbilityParam(UnitAbilityIconNameType.ExploringTreasureBox, positionType, "開錠");
                case BattleMapBlockadeType.Break:
                    return CreateAbilityParam(UnitAbilityIconNameType.ExploringDamage, positionType, "破壊");
            }
            return null;
        }

        private UnitAbilityIconParam CreateAbilityParam(
            UnitAbilityIconNameType iconNameType,
            UnitAbilityIconPositionType positionType,
            string label)
        {
            // The sprite name comes from the extension method, which returns an empty string for
            // an unmatched position or kind. Such entries are kept with an empty sprite name
            // rather than removed as null.
            return new UnitAbilityIconParam(label, UnitAbilityIconNameTypeEx.GetAbilitySpriteName(iconNameType, positionType));
        }
    }
}

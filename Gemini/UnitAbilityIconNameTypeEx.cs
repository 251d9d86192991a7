/*
 * Maps an ability icon kind and a screen position to a sprite name from
 * UnitAbilitySpriteNameConfig. GetAbilitySpriteName, an extension on the icon kind, picks the
 * table for the position, left-up or bottom, and that table's switch returns the configured name
 * for the kind. A position or kind not covered returns an empty string rather than throwing, so
 * callers receive an empty name instead of an error.
 */
using Gemini.Config;

namespace Gemini
{
    public static class UnitAbilityIconNameTypeEx
    {
        /// <summary>
        /// Example: ExploringFly at Bottom resolves to UnitAbilitySpriteNameConfig.BottomFly, and
        /// the same kind at LeftUp resolves to LeftUpFly.
        /// </summary>
        public static string GetAbilitySpriteName(this UnitAbilityIconNameType type, UnitAbilityIconPositionType positionType)
        {
            switch (positionType)
            {
                case UnitAbilityIconPositionType.LeftUp:
                    return GetAbilitySpriteNameLeftUp(type);
                case UnitAbilityIconPositionType.Bottom:
                    return GetAbilitySpriteNameBottom(type);
            }
            return "";
        }

        /// <summary>
        /// Both tables list the same seven kinds, so a kind handled at one position is handled at
        /// the other; a kind added to one table but not the other would give an empty name at that
        /// position.
        /// </summary>
        private static string GetAbilitySpriteNameLeftUp(UnitAbilityIconNameType type)
        {
            switch (type)
            {
                case UnitAbilityIconNameType.ExploringTreasureBox: return UnitAbilitySpriteNameConfig.LeftUpTreasureBox;
                case UnitAbilityIconNameType.ExploringTreasureTake: return UnitAbilitySpriteNameConfig.LeftUpTreasureTake;
                case UnitAbilityIconNameType.ExploringTreasureFruit: return UnitAbilitySpriteNameConfig.LeftUpTreasureFruit;
                case UnitAbilityIconNameType.ExploringTreasureMine: return UnitAbilitySpriteNameConfig.LeftUpTreasureMine;
                case UnitAbilityIconNameType.ExploringTreasureExtract: return UnitAbilitySpriteNameConfig.LeftUpTreasureExtract;
                case UnitAbilityIconNameType.ExploringFly: return UnitAbilitySpriteNameConfig.LeftUpFly;
                case UnitAbilityIconNameType.ExploringDamage: return UnitAbilitySpriteNameConfig.LeftUpDamage;
            }
            return "";
        }

        private static string GetAbilitySpriteNameBottom(UnitAbilityIconNameType type)
        {
            switch (type)
            {
                case UnitAbilityIconNameType.ExploringTreasureBox: return UnitAbilitySpriteNameConfig.BottomTreasureBox;
                case UnitAbilityIconNameType.ExploringTreasureTake: return UnitAbilitySpriteNameConfig.BottomTreasureTake;
                case UnitAbilityIconNameType.ExploringTreasureFruit: return UnitAbilitySpriteNameConfig.BottomTreasureFruit;
                case UnitAbilityIconNameType.ExploringTreasureMine: return UnitAbilitySpriteNameConfig.BottomTreasureMine;
                case UnitAbilityIconNameType.ExploringTreasureExtract: return UnitAbilitySpriteNameConfig.BottomTreasureExtract;
                case UnitAbilityIconNameType.ExploringFly: return UnitAbilitySpriteNameConfig.BottomFly;
                case UnitAbilityIconNameType.ExploringDamage: return UnitAbilitySpriteNameConfig.BottomDamage;
            }
            return "";
        }
    }
}

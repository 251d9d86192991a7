/*
 * Resolves pivot points for extra scenario images. GetEnumExtraName parses a string into
 * ScenarioExtraNameType and falls back to None. GetPivot then looks the result up in a fixed table
 * of hand-set normalized pivots. Every name not in the table, None included, gets
 * ScenarioConfig.BaseStandImagePivot. ScenarioExtraPivotConfig chains the two calls.
 */
using System;
using UnityEngine;
using Gemini.Config;
using Gemini.Scenario;

namespace Gemini.Scenario
{
    public static class ScenarioExtraNameTypeEx
    {
        /// <summary>
        /// Enum.TryParse is case-sensitive here, so "Extra_extra_10001001_extra_10001001" parses
        /// but a lowercase spelling does not. It also accepts a numeric string, which parses to
        /// that raw value even if no member has it.
        /// </summary>
        public static ScenarioExtraNameType GetEnumExtraName(this string str)
        {
            // TryParse overwrites this even on failure and sets it to the enum's zero value, so
            // the failure path returns None explicitly instead of this variable.
            ScenarioExtraNameType returnValue = ScenarioExtraNameType.None;
            if (Enum.TryParse(str, out returnValue))
            {
                return returnValue;
            }

            // Null, empty, whitespace and unknown names all end here.
            return ScenarioExtraNameType.None;
        }

        /// <summary>
        /// Shorthand so each table row reads as an x, y pair.
        /// </summary>
        static Vector2 Get(float x, float y)
        {
            return new Vector2(x, y);
        }

        /// <summary>
        /// Each returned pair is a normalized pivot with both coordinates between 0 and 1. Rows
        /// match exactly by enum value, so a new extra image needs its own case or it gets the base
        /// stand-image pivot.
        /// </summary>
        public static Vector2 GetPivot(this ScenarioExtraNameType type)
        {
            switch (type)
            {
                // The entries from here through 10001018 each have their own pair; changing one
                // moves only that image.
                case ScenarioExtraNameType.Extra_extra_10001001_extra_10001001:
                    return Get(0.440f, 0.92f);
                case ScenarioExtraNameType.Extra_extra_10001002_extra_10001002:
                    return Get(0.474f, 0.92f);
                case ScenarioExtraNameType.Extra_extra_10001003_extra_10001003:
                    return Get(0.43f, 0.88f);
                case ScenarioExtraNameType.Extra_extra_10001004_extra_10001004:
                    return Get(0.445f, 0.84f);
                case ScenarioExtraNameType.Extra_extra_10001005_extra_10001005:
                    return Get(0.445f, 0.925f);
                case ScenarioExtraNameType.Extra_extra_10001006_extra_10001006:
                    return Get(0.484f, 0.913f);
                case ScenarioExtraNameType.Extra_extra_10001007_extra_10001007:
                    return Get(0.512f, 0.9f);
                case ScenarioExtraNameType.Extra_extra_10001008_extra_10001008:
                    return Get(0.527f, 0.909f);
                case ScenarioExtraNameType.Extra_extra_10001010_extra_10001010:
                    return Get(0.452f, 0.909f);
                case ScenarioExtraNameType.Extra_extra_10001011_extra_10001011:
                    return Get(0.394f, 0.909f);
                case ScenarioExtraNameType.Extra_extra_10001012_extra_10001012:
                    return Get(0.500f, 0.925f);
                case ScenarioExtraNameType.Extra_extra_10001013_extra_10001013:
                    return Get(0.511f, 0.925f);
                case ScenarioExtraNameType.Extra_extra_10001014_extra_10001014:
                    return Get(0.489f, 0.910f);
                case ScenarioExtraNameType.Extra_extra_10001015_extra_10001015:
                    return Get(0.500f, 0.898f);
                case ScenarioExtraNameType.Extra_extra_10001016_extra_10001016:
                    return Get(0.423f, 0.923f);
                case ScenarioExtraNameType.Extra_extra_10001017_extra_10001017:
                    // Worked lookup: the string "Extra_extra_10001017_extra_10001017" parses to
                    // this member and returns (0.503, 0.734).
                    return Get(0.503f, 0.734f);
                case ScenarioExtraNameType.Extra_extra_10001018_extra_10001018:
                    return Get(0.467f, 0.907f);
                // All twelve 20001003 names (the plain one, the suffixes _0 to _9, and _b) fall
                // through to one shared pivot, so adjusting it moves every variant together.
                case ScenarioExtraNameType.Extra_extra_20001003_extra_20001003:
                case ScenarioExtraNameType.Extra_extra_20001003_extra_20001003_0:
                case ScenarioExtraNameType.Extra_extra_20001003_extra_20001003_1:
                case ScenarioExtraNameType.Extra_extra_20001003_extra_20001003_2:
                case ScenarioExtraNameType.Extra_extra_20001003_extra_20001003_3:
                case ScenarioExtraNameType.Extra_extra_20001003_extra_20001003_4:
                case ScenarioExtraNameType.Extra_extra_20001003_extra_20001003_5:
                case ScenarioExtraNameType.Extra_extra_20001003_extra_20001003_6:
                case ScenarioExtraNameType.Extra_extra_20001003_extra_20001003_7:
                case ScenarioExtraNameType.Extra_extra_20001003_extra_20001003_8:
                case ScenarioExtraNameType.Extra_extra_20001003_extra_20001003_9:
                case ScenarioExtraNameType.Extra_extra_20001003_extra_20001003_b:
                    return Get(0.405f, 0.805f);
                // The same grouping applies to 20001004: twelve names share (0.337, 0.908).
                case ScenarioExtraNameType.Extra_extra_20001004_extra_20001004:
                case ScenarioExtraNameType.Extra_extra_20001004_extra_20001004_0:
                case ScenarioExtraNameType.Extra_extra_20001004_extra_20001004_1:
                case ScenarioExtraNameType.Extra_extra_20001004_extra_20001004_2:
                case ScenarioExtraNameType.Extra_extra_20001004_extra_20001004_3:
                case ScenarioExtraNameType.Extra_extra_20001004_extra_20001004_4:
                case ScenarioExtraNameType.Extra_extra_20001004_extra_20001004_5:
                case ScenarioExtraNameType.Extra_extra_20001004_extra_20001004_6:
                case ScenarioExtraNameType.Extra_extra_20001004_extra_20001004_7:
                case ScenarioExtraNameType.Extra_extra_20001004_extra_20001004_8:
                case ScenarioExtraNameType.Extra_extra_20001004_extra_20001004_9:
                case ScenarioExtraNameType.Extra_extra_20001004_extra_20001004_b:
                    return Get(0.337f, 0.908f);
                // Twelve 20001005 names share (0.448, 0.773).
                case ScenarioExtraNameType.Extra_extra_20001005_extra_20001005:
                case ScenarioExtraNameType.Extra_extra_20001005_extra_20001005_0:
                case ScenarioExtraNameType.Extra_extra_20001005_extra_20001005_1:
                case ScenarioExtraNameType.Extra_extra_20001005_extra_20001005_2:
                case ScenarioExtraNameType.Extra_extra_20001005_extra_20001005_3:
                case ScenarioExtraNameType.Extra_extra_20001005_extra_20001005_4:
                case ScenarioExtraNameType.Extra_extra_20001005_extra_20001005_5:
                case ScenarioExtraNameType.Extra_extra_20001005_extra_20001005_6:
                case ScenarioExtraNameType.Extra_extra_20001005_extra_20001005_7:
                case ScenarioExtraNameType.Extra_extra_20001005_extra_20001005_8:
                case ScenarioExtraNameType.Extra_extra_20001005_extra_20001005_9:
                case ScenarioExtraNameType.Extra_extra_20001005_extra_20001005_b:
                    return Get(0.448f, 0.773f);
                // Twelve 20001006 names share (0.540, 0.913).
                case ScenarioExtraNameType.Extra_extra_20001006_extra_20001006:
                case ScenarioExtraNameType.Extra_extra_20001006_extra_20001006_0:
                case ScenarioExtraNameType.Extra_extra_20001006_extra_20001006_1:
                case ScenarioExtraNameType.Extra_extra_20001006_extra_20001006_2:
                case ScenarioExtraNameType.Extra_extra_20001006_extra_20001006_3:
                case ScenarioExtraNameType.Extra_extra_20001006_extra_20001006_4:
                case ScenarioExtraNameType.Extra_extra_20001006_extra_20001006_5:
                case ScenarioExtraNameType.Extra_extra_20001006_extra_20001006_6:
                case ScenarioExtraNameType.Extra_extra_20001006_extra_20001006_7:
                case ScenarioExtraNameType.Extra_extra_20001006_extra_20001006_8:
                case ScenarioExtraNameType.Extra_extra_20001006_extra_20001006_9:
                case ScenarioExtraNameType.Extra_extra_20001006_extra_20001006_b:
                    return Get(0.540f, 0.913f);
                // Only the four listed 20001009 names, _00 and _01 and their _b forms, are covered
                // here; any other name in that series drops to the default.
                case ScenarioExtraNameType.Extra_extra_20001009_extra_20001009_00:
                case ScenarioExtraNameType.Extra_extra_20001009_extra_20001009_01:
                case ScenarioExtraNameType.Extra_extra_20001009_extra_20001009_00_b:
                case ScenarioExtraNameType.Extra_extra_20001009_extra_20001009_01_b:
                        return Get(0.544f, 0.913f);
                // The remaining entries use ten-digit ids, and each maps to its own fixed pair.
                case ScenarioExtraNameType.Extra_extra_2001099700_extra_2001099700:
                    return Get(0.43f, 0.486f);
                case ScenarioExtraNameType.Extra_extra_2002099500_extra_2002099500:
                    return Get(0.647f, 0.459f);
                case ScenarioExtraNameType.Extra_extra_5003030600_extra_5003030600:
                    return Get(0.500f, 0.750f);
                // Unlisted members, None, and raw numeric values from TryParse all use the shared
                // base stand-image pivot from ScenarioConfig.
                default:
                    return ScenarioConfig.BaseStandImagePivot;
            }
        }
    }
}

/*
 * Names the extra identifiers a scenario can refer to, with None as the default zero value. No
 * member sets its value, so each takes its position: the first Extra member is 1 and the last, on
 * the final line, is 72, making 73 members. Inserting or reordering members shifts the values of
 * all later members.
 */
namespace Gemini.Scenario
{
    public enum ScenarioExtraNameType
    {
        /// <summary>
        /// None is zero, so a default-initialised field of this type holds None.
        /// </summary>
        None,
        Extra_extra_10001001_extra_10001001,
        Extra_extra_10001002_extra_10001002,
        Extra_extra_10001003_extra_10001003,
        Extra_extra_10001004_extra_10001004,
        Extra_extra_10001005_extra_10001005,
        Extra_extra_10001006_extra_10001006,
        Extra_extra_10001007_extra_10001007,
        Extra_extra_10001008_extra_10001008,
        Extra_extra_10001010_extra_10001010,
        Extra_extra_10001011_extra_10001011,
        Extra_extra_10001012_extra_10001012,
        Extra_extra_10001013_extra_10001013,
        Extra_extra_10001014_extra_10001014,
        Extra_extra_10001015_extra_10001015,
        Extra_extra_10001016_extra_10001016,
        Extra_extra_10001017_extra_10001017,
        Extra_extra_10001018_extra_10001018,
        /// <summary>
        /// From here each base name is followed by variants ending in a digit or b; for example
        /// this member is value 18 and its _0 variant below is 19.
        /// </summary>
        Extra_extra_20001003_extra_20001003,
        Extra_extra_20001003_extra_20001003_0,
        Extra_extra_20001003_extra_20001003_1,
        Extra_extra_20001003_extra_20001003_2,
        Extra_extra_20001003_extra_20001003_3,
        Extra_extra_20001003_extra_20001003_4,
        Extra_extra_20001003_extra_20001003_5,
        Extra_extra_20001003_extra_20001003_6,
        Extra_extra_20001003_extra_20001003_7,
        Extra_extra_20001003_extra_20001003_8,
        Extra_extra_20001003_extra_20001003_9,
        Extra_extra_20001003_extra_20001003_b,
        Extra_extra_20001004_extra_20001004,
        Extra_extra_20001004_extra_20001004_0,
        Extra_extra_20001004_extra_20001004_1,
        Extra_extra_20001004_extra_20001004_2,
        Extra_extra_20001004_extra_20001004_3,
        Extra_extra_20001004_extra_20001004_4,
        Extra_extra_20001004_extra_20001004_5,
        Extra_extra_20001004_extra_20001004_6,
        Extra_extra_20001004_extra_20001004_7,
        Extra_extra_20001004_extra_20001004_8,
        Extra_extra_20001004_extra_20001004_9,
        Extra_extra_20001004_extra_20001004_b,
        Extra_extra_20001005_extra_20001005,
        Extra_extra_20001005_extra_20001005_0,
        Extra_extra_20001005_extra_20001005_1,
        Extra_extra_20001005_extra_20001005_2,
        Extra_extra_20001005_extra_20001005_3,
        Extra_extra_20001005_extra_20001005_4,
        Extra_extra_20001005_extra_20001005_5,
        Extra_extra_20001005_extra_20001005_6,
        Extra_extra_20001005_extra_20001005_7,
        Extra_extra_20001005_extra_20001005_8,
        Extra_extra_20001005_extra_20001005_9,
        Extra_extra_20001005_extra_20001005_b,
        Extra_extra_20001006_extra_20001006,
        Extra_extra_20001006_extra_20001006_0,
        Extra_extra_20001006_extra_20001006_1,
        Extra_extra_20001006_extra_20001006_2,
        Extra_extra_20001006_extra_20001006_3,
        Extra_extra_20001006_extra_20001006_4,
        Extra_extra_20001006_extra_20001006_5,
        Extra_extra_20001006_extra_20001006_6,
        Extra_extra_20001006_extra_20001006_7,
        Extra_extra_20001006_extra_20001006_8,
        Extra_extra_20001006_extra_20001006_9,
        Extra_extra_20001006_extra_20001006_b,
        /// <summary>
        /// These members end in two-digit suffixes, and their b variants come after both plain
        /// ones, so this member is 66 and its _00_b form is 68.
        /// </summary>
        Extra_extra_20001009_extra_20001009_00,
        Extra_extra_20001009_extra_20001009_01,
        Extra_extra_20001009_extra_20001009_00_b,
        Extra_extra_20001009_extra_20001009_01_b,
        /// <summary>
        /// The last three members use longer numeric parts and have no suffixed variants; they take
        /// the values 70, 71 and 72.
        /// </summary>
        Extra_extra_2001099700_extra_2001099700,
        Extra_extra_2002099500_extra_2002099500,
        Extra_extra_5003030600_extra_5003030600,
    }
}

/*
 * Holds the fixed strings that a gacha animation timeline is wired with: stream (track) names,
 * display names, child search names and slash-separated hierarchy paths for each stage from C02 to
 * C09, plus sound-effect keys. All members are static, so no instance state exists and nothing has
 * to be called in any order. A few static helpers build the per-index names for the C06 and C09
 * stages by string interpolation. Two public static lists gather the sound keys into groups.
 */
using System.Collections.Generic;
using UnityEngine.Playables;

namespace Gemini.Gacha.Animation
{
    /// <summary>
    /// Has no instance members and is only useful through its static constants, fields and helpers.
    /// </summary>
    public class GachaTimelineConfig
    {
        public const string StreamNameC02 = "gacha_02";

        /// <summary>
        /// The stream name and the display name for this glow hold the same text, so a lookup by
        /// either finds the same string.
        /// </summary>
        public const string StreamNameC02SuimenGlow = "gacha_suimen_glow";
        public const string C02PositionRoot = "gacha_c02_pos";
        public const string C02SuimenDisplayName = "gacha_suimen_glow";

        public const string StreamNameC03LightAtsumaru = "gacha_c03_light_atsumaru";
        /// <summary>
        /// Verbatim (@) strings here hold no escapes or backslashes, so they equal the same text
        /// written as ordinary literals.
        /// </summary>
        public const string StreamNameC03Black = @"gacha_c03_black_1";

        public const string C03LightDisplayName = "gacha_c03_light";
        public const string C03Black1DisplayName = @"gacha_c03_black_1";

        public const string StreamNameC04Splash = "gacha_c04_splash";

        public const string StreamNameC04Groundspot = "gacha_c04_groundspot";

        public const string C04SplashDisplayName = "gacha_c04_splash";
        /// <summary>
        /// Unlike the splash pair above, this display name drops the "gacha_" prefix that the
        /// stream name carries.
        /// </summary>
        public const string C04GroundspotDisplayName = "c04_groundspot";

        public const string StreamNameC04TamaPos = "gacha_c04_tama_pos_1";
        public const string C04TamaPosDisplayName = "c04_tama";
        public const string C04TamaRootSearchChildName = "c04_tama_1_pos";

        public const string StreamNameC05CutinBlack = "gacha_05_cutin_black";
        public const string C05CutinBlackDisplayName = "gacha_c05_cutin_black";

        public const string StreamNameC05CutinPos = "_c05_cutin_pos_ef";

        public const string C05CutinPosSearchName = "c05_cutin_pos";

        public const string C05CutinPosDisplayName = "gacha_c05_cutin_ef_2";

        /// <summary>
        /// The " (1)" suffix is part of the literal, so the name must match exactly, including the
        /// space and parentheses.
        /// </summary>
        public const string C05CutinCharaDisplayName = "c05_cutin_chara (1)";
        public const string StreamNameC05CutinChara = "gacha_c05_cutin_chara";

        public const string StreamNameC05SuimenGrow = "gacha_c05_suimen_glow";

        public const string C05SuimenGrowDisplayName = "c05_suimen_glow";

        public const string StreamNameC05PillerR = "gacha_c05_piller_r";
        public const string C05PillerRDisplayName = "gacha_c05_piller_r";

        public const string StreamNameC05PillerSr = "gacha_c05_piller_sr";
        public const string C05PillerSrDisplayName = "gacha_c05_piller_sr";

        public const string StreamNameC05PillerSsr = "gacha_c05_piller_ssr";
        public const string C05PillerSsrDisplayName = "gacha_c05_piller_ssr";

        public const string StreamNameC05PillerUr = "gacha_c05_piller_ur";
        public const string C05PillerUrDisplayName = "gacha_c05_piller_ur";

        public const string C05PillerRootPillerPosSearchName = "gacha_c05_rankup_piller_pos";

        public const string StreamNameC05RankupR_Sr = "gacha_c05_tama_rankup_r-sr";
        public const string C05RankupR_SrDisplayName = "gacha_c05_rankup_tama_sr";

        /// <summary>
        /// The two Sr-to-Ssr rankup streams differ only by the " (1)" suffix and share the single
        /// display name declared below them.
        /// </summary>
        public const string StreamNameC05RankupSr_Ssr1 = @"gacha_c05_tama_rankup_sr-ssr";

        public const string StreamNameC05RankupSr_Ssr2 = @"gacha_c05_tama_rankup_sr-ssr (1)";
        public const string C05RankupSr_SsrDisplayName = "gacha_c05_rankup_tama_ssr";

        public const string StreamNameC05RankupSsr_Ur = @"gacha_c05_tama_rankup_ssr-ur";
        public const string C05RankupSsr_UrDisplayName = @"gacha_c05_rankup_tama_ur";

        public const string C05TamaRootPosSearchName = "gacha_c05_rankup_tama_pos";

        public const string StreamNameC06Tama = "c06_tama";

        /// <summary>
        /// Private, and used only as the first segment of the path built by GetC06TamaRootPath.
        /// </summary>
        private const string C06TamaCircle = "gacha_c06_tama_circle";

        /// <summary>
        /// Builds "key_type (num)" with no validation. For example, ("c06_tama", "x", 3) gives
        /// "c06_tama_x (3)", and a negative num gives "(-1)". A null argument interpolates as an
        /// empty string.
        /// </summary>
        public static string GetC06C09StreamName(string keyName, string typeName, int num)
        {
            return $@"{keyName}_{typeName} ({num})";
        }

        /// <summary>
        /// Puts an underscore and no space before the parenthesis, so index 2 gives "c06_tama_(2)".
        /// This is not the same form as GetC06C09StreamName's "name (n)".
        /// </summary>
        public static string GetC06DisplayName(int streamIndex)
        {
            return $@"{StreamNameC06Tama}_({streamIndex})";
        }

        /// <summary>
        /// Returns a three-level path under the circle root. Index 2 gives
        /// "gacha_c06_tama_circle/c06_tama_pos (2)/c06_tama (2)", with the same index used in both
        /// lower levels.
        /// </summary>
        public static string GetC06TamaRootPath(int streamIndex)
        {
            return $@"{C06TamaCircle}/{StreamNameC06Tama}_pos ({streamIndex})/{StreamNameC06Tama} ({streamIndex})";
        }

        public static string GetC09IconDisplayName(int streamIndex)
        {
            // Recomputed on each call. "c09_tama" minus "_tama" is "c09", so the prefix becomes
            // "gacha_c09", and index 4 yields "gacha_c09_icon (4)".
            return GetC06C09StreamName($@"gacha_{StreamNameC09Tama.Replace("_tama", "")}", "icon", streamIndex);
        }

        public const string StreamNameC07_1 = @"gacha_c07 (1)";
        public const string C07_1LightSearchName = "c07_light_1";
        public const string StreamNameC07_2 = @"gacha_c07 (2)";
        public const string C07_2LightSearchName = "c07_light_2";
        public const string StreamNameC07_3 = @"gacha_c07 (3)";
        public const string C07_3LightSearchName = "c07_light_3";
        public const string C07DisplayName = @"gacha_c07_light_1";

        /// <summary>
        /// Unlike the numbered C08 entries below, this stream and display pair does not follow the
        /// "gacha_c08 (n)" pattern.
        /// </summary>
        public const string StreamNameC08LightStart = "Control Track";
        public const string C08LightStartSearchName = "c08_light_start";
        public const string C08LightStartDisplayName = "ControlPlayableAsset";

        /// <summary>
        /// Each numbered C08 stream pairs with a search name and a display name. Display names
        /// repeat (1 and 2, 3 and 4), and some search names equal other entries' display names, so
        /// no single field identifies an entry alone.
        /// </summary>
        public const string StreamNameC08Light1 = @"gacha_c08 (1)";
        public const string C08Light1SearchName = "c08_light_top";
        public const string C08Light1DisplayName = "c08_light_side_1";
        public const string StreamNameC08Light2 = @"gacha_c08 (2)";
        public const string C08Light2SearchName = "c08_star";
        public const string C08Light2DisplayName = "c08_light_side_1";
        public const string StreamNameC08Light3 = @"gacha_c08 (3)";
        public const string C08Light3SearchName = "c08_light_side_1";
        public const string C08Light3DisplayName = "c08_light_side_2";
        public const string StreamNameC08Light4 = @"gacha_c08 (4)";
        public const string C08Light4SearchName = "c08_light_aura";
        public const string C08Light4DisplayName = "c08_light_side_2";
        public const string StreamNameC08Light5 = @"gacha_c08 (5)";
        public const string C08Light5SearchName = "c08_light_side_2";
        public const string C08Light5DisplayName = "c08_light_side_3";
        public const string StreamNameC08Light6 = @"gacha_c08 (6)";
        public const string C08Light6SearchName = "c08_light_whitout_1";
        public const string C08Light6DisplayName = "c08_light_3";
        public const string StreamNameC08Light7 = @"gacha_c08 (7)";
        public const string C08Light7SearchName = "c08_light_whitout_2";
        public const string C08Light7DisplayName = "c08_whiteout_2";
        public const string StreamNameC08Light8 = @"gacha_c08 (8)";
        public const string C08Light8SearchName = "c08_light_side_3";
        public const string C08Light8DisplayName = "c08_light_side_4";

        public const string StreamNameC09ResultBg = @"gacha_c09_result_bg";
        public const string C09ResultBgDisplayName = "gacha_c09";
        public const string StreamNameC09Tama = @"c09_tama";

        public const string C09Tama11DisplayName = @"c09_tama_stay_ur_2";
        /// <summary>
        /// The four white cut-in streams alternate between two search targets: 1 and 3 use
        /// c09_result_pos, while 2 and 4 use c09_cutin_bg_pos. All four share one display name.
        /// </summary>
        public const string StreamNameC09CutinWhite1 = @"gacha_c09_cutin_white (1)";
        public const string C09CutinWhite1SearchName = @"c09_result_pos";
        public const string C09CutinWhite1DisplayName = @"gacha_c09_cutin_white";
        public const string StreamNameC09CutinWhite2 = @"gacha_c09_cutin_white (2)";
        public const string C09CutinWhite2SearchName = "c09_cutin_bg_pos";
        public const string C09CutinWhite2DisplayName = "gacha_c09_cutin_white";
        public const string StreamNameC09CutinWhite3 = @"gacha_c09_cutin_white (3)";
        public const string C09CutinWhite3SearchName = @"c09_result_pos";
        public const string C09CutinWhite3DisplayName = "gacha_c09_cutin_white";
        public const string StreamNameC09CutinWhite4 = @"gacha_c09_cutin_white (4)";
        public const string C09CutinWhite4SearchName = "c09_cutin_bg_pos";
        public const string C09CutinWhite4DisplayName = "gacha_c09_cutin_white";
        public const string StreamNameC09CutinBg = @"gacha_c09_cutin_bg";
        public const string C09CutinBgDisplayName = "gacha_c09_cutin_bg";
        /// <summary>
        /// Holds the same path as UrCutinRoot below. UrCutin2Root differs only in its first
        /// segment.
        /// </summary>
        public const string C09CutinCharacter = @"c09_cutin_pos/c09_cutin_character_null/c09_cutin_character";
        public const string SeStream = "SoundEffect";

        public const string GachaTimelineMainRoot = "GachaTimelineMainRoot";
        public const string ParticleSystemRoot = "ParticleSystemMainRoot";
        public const string UrCutinRoot = "c09_cutin_pos/c09_cutin_character_null/c09_cutin_character";
        public const string UrCutin2Root = "c09_cutin_2_pos/c09_cutin_character_null/c09_cutin_character";
        /// <summary>
        /// A mutable static double rather than a const, so any code that assigns it changes the
        /// value for every later reader.
        /// </summary>
        public static double RankupSkipTime = 16.67;

        //gacha se

        public const string GachaSe1_TouchStart = "se_580";

        public const string GachaSe2_Particle1 = "se_571";

        public const string GachaSe3_Splash = "se_572";

        public const string GachaSe3_2_Spring = "se_581";

        public const string GachaSe4_Particle2 = "se_584";

        public const string GachaSe5_Rankup1 = "se_573";

        public const string GachaSe6_Rankup2 = "se_574";

        public const string GachaSe7_Rankup3_1 = "se_575";

        public const string GachaSe7_2_Spring_2 = "se_582";

        /// <summary>
        /// Holds the same key as GachaSe6_Rankup2, so GachaSeList contains "se_574" twice.
        /// </summary>
        public const string GachaSe8_Rankup3_2 = "se_574";

        public const string GachaSe9_FormationCircle = "se_577";

        public const string GachaSe10_Rising = "se_578";

        public const string GachaSe11_Rising2 = "se_583";

        public const string GachaSeOpen = "se_579";

        public const string GachaSeCutin = "se_576";
        /// <summary>
        /// The only sound key that carries a file extension. GachaSeNotUr is in neither list.
        /// </summary>
        public const string GachaSeUr = "se_809.mp3";
        public const string GachaSeNotUr = "se_505";
        public const float BaseStandScale = 3.5f;
        /// <summary>
        /// The integer literal converts implicitly to float for this const.
        /// </summary>
        public const float BaseStandSize = 1024;

        /// <summary>
        /// Lists the 15 stage sounds in declaration order, keeping the duplicate "se_574". The UR
        /// and non-UR keys are left out. The field is public, static and not readonly, so callers
        /// share one list whose contents and reference can both be changed.
        /// </summary>
        public static List<string> GachaSeList = new List<string>
        {
            GachaSe1_TouchStart,
            GachaSe2_Particle1,
            GachaSe3_Splash,
            GachaSe3_2_Spring,
            GachaSe4_Particle2,
            GachaSe5_Rankup1,
            GachaSe6_Rankup2,
            GachaSe7_Rankup3_1,
            GachaSe7_2_Spring_2,
            GachaSe8_Rankup3_2,
            GachaSe9_FormationCircle,
            GachaSe10_Rising,
            GachaSe11_Rising2,
            GachaSeOpen,
            GachaSeCutin
        };

        /// <summary>
        /// Contains only the UR key, which is kept separate from the stage sound list above.
        /// </summary>
        public static List<string> GachaJingleList = new List<string>
        {
            GachaSeUr
        };
    }
}

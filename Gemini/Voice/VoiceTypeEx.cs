/*
 * Turns a voice type and a unit id into a voice id string, and lists the voice types offered for
 * use. GetVoiceIdName picks one private helper per case. Each helper joins the unit id, a group
 * tag and, except for Title, a three-digit number, so unit "u01" with Touch gives "u01_hm_003".
 * Types without a case get an empty string. GetUsableList builds a fresh list on each call, and
 * every entry in it has a case in the switch.
 */
using System.Collections.Generic;

namespace Gemini.Voice
{
    /// <summary>
    /// ボイスタイプの拡張クラス
    /// </summary>
    public static class VoiceTypeEx
    {
        /// <summary>
        /// ボイスIDの名称を取得
        /// </summary>
        public static string GetVoiceIdName(this GeServerAgent.Model.Entity.Define.VoiceType voiceType, string unitId)
        {
            // No two cases share both a helper and a number, so for one unit every handled type
            // yields a distinct id. Numbers repeat only across helpers, and their tags keep them
            // apart: Touch gives "_hm_003", MyBattle gives "_b_003" and Touch_another_03 gives
            // "_ex_003".
            switch (voiceType)
            {
                // The home group under "_hm_" starts at 003 and rises by one per case, so Lock
                // with "u01" gives "u01_hm_004".
                case GeServerAgent.Model.Entity.Define.VoiceType.Touch:
                    return GetUnionVoiceIdHome(unitId, "003");
                case GeServerAgent.Model.Entity.Define.VoiceType.Lock:
                    return GetUnionVoiceIdHome(unitId, "004");
                case GeServerAgent.Model.Entity.Define.VoiceType.Birthday:
                    return GetUnionVoiceIdHome(unitId, "005");
                case GeServerAgent.Model.Entity.Define.VoiceType.Party:
                    return GetUnionVoiceIdHome(unitId, "006");
                case GeServerAgent.Model.Entity.Define.VoiceType.Quest:
                    return GetUnionVoiceIdHome(unitId, "007");
                // Numbers are passed as literal strings, so their leading zeros are kept exactly
                // as written; nothing pads, parses or validates them.
                case GeServerAgent.Model.Entity.Define.VoiceType.Echange:
                    return GetUnionVoiceIdHome(unitId, "008");
                case GeServerAgent.Model.Entity.Define.VoiceType.Rank:
                    return GetUnionVoiceIdHome(unitId, "009");
                case GeServerAgent.Model.Entity.Define.VoiceType.Mission:
                    return GetUnionVoiceIdHome(unitId, "010");
                case GeServerAgent.Model.Entity.Define.VoiceType.Gallery:
                    return GetUnionVoiceIdHome(unitId, "011");
                case GeServerAgent.Model.Entity.Define.VoiceType.Soup:
                    return GetUnionVoiceIdHome(unitId, "012");
                // This Dish is VoiceType.Dish, a separate enum from the ItemType.Dish used by the
                // item dialogs; the same holds for Accessory below.
                case GeServerAgent.Model.Entity.Define.VoiceType.Dish:
                    return GetUnionVoiceIdHome(unitId, "013");
                case GeServerAgent.Model.Entity.Define.VoiceType.Comfortable:
                    return GetUnionVoiceIdHome(unitId, "014");
                case GeServerAgent.Model.Entity.Define.VoiceType.Death:
                    return GetUnionVoiceIdHome(unitId, "015");
                case GeServerAgent.Model.Entity.Define.VoiceType.Buy:
                    return GetUnionVoiceIdHome(unitId, "016");
                case GeServerAgent.Model.Entity.Define.VoiceType.Accessory:
                    return GetUnionVoiceIdHome(unitId, "017");
                case GeServerAgent.Model.Entity.Define.VoiceType.Helpful:
                    return GetUnionVoiceIdHome(unitId, "018");
                case GeServerAgent.Model.Entity.Define.VoiceType.Samurais:
                    return GetUnionVoiceIdHome(unitId, "019");
                // Necromancers here maps to home 020, while Necromancers_WaitingForBattle further
                // down is a separate member that maps to battle 008.
                case GeServerAgent.Model.Entity.Define.VoiceType.Necromancers:
                    return GetUnionVoiceIdHome(unitId, "020");
                case GeServerAgent.Model.Entity.Define.VoiceType.Rangers:
                    return GetUnionVoiceIdHome(unitId, "021");
                case GeServerAgent.Model.Entity.Define.VoiceType.Alchemist:
                    return GetUnionVoiceIdHome(unitId, "022");
                case GeServerAgent.Model.Entity.Define.VoiceType.Rogues:
                    return GetUnionVoiceIdHome(unitId, "023");
                case GeServerAgent.Model.Entity.Define.VoiceType.DarkKnights:
                    return GetUnionVoiceIdHome(unitId, "024");
                case GeServerAgent.Model.Entity.Define.VoiceType.Dancers:
                    return GetUnionVoiceIdHome(unitId, "025");
                case GeServerAgent.Model.Entity.Define.VoiceType.Cook:
                    return GetUnionVoiceIdHome(unitId, "026");
                case GeServerAgent.Model.Entity.Define.VoiceType.Assassin:
                    return GetUnionVoiceIdHome(unitId, "027");
                case GeServerAgent.Model.Entity.Define.VoiceType.Scout:
                    return GetUnionVoiceIdHome(unitId, "028");
                case GeServerAgent.Model.Entity.Define.VoiceType.Princess:
                    return GetUnionVoiceIdHome(unitId, "029");
                case GeServerAgent.Model.Entity.Define.VoiceType.Fighter:
                    return GetUnionVoiceIdHome(unitId, "030");
                case GeServerAgent.Model.Entity.Define.VoiceType.Dragoon:
                    return GetUnionVoiceIdHome(unitId, "031");
                case GeServerAgent.Model.Entity.Define.VoiceType.Aruchamy:
                    return GetUnionVoiceIdHome(unitId, "032");
                case GeServerAgent.Model.Entity.Define.VoiceType.EdibleSea:
                    return GetUnionVoiceIdHome(unitId, "033");
                case GeServerAgent.Model.Entity.Define.VoiceType.EdibleVehicles:
                    return GetUnionVoiceIdHome(unitId, "034");
                case GeServerAgent.Model.Entity.Define.VoiceType.Gourmet:
                    return GetUnionVoiceIdHome(unitId, "035");
                case GeServerAgent.Model.Entity.Define.VoiceType.Sushiman:
                    return GetUnionVoiceIdHome(unitId, "036");
                case GeServerAgent.Model.Entity.Define.VoiceType.Chef:
                    return GetUnionVoiceIdHome(unitId, "037");
                case GeServerAgent.Model.Entity.Define.VoiceType.Greedy:
                    return GetUnionVoiceIdHome(unitId, "038");
                case GeServerAgent.Model.Entity.Define.VoiceType.EmployeeJob:
                    return GetUnionVoiceIdHome(unitId, "039");
                case GeServerAgent.Model.Entity.Define.VoiceType.HomelessJob:
                    return GetUnionVoiceIdHome(unitId, "040");
                case GeServerAgent.Model.Entity.Define.VoiceType.DependentsRestricted:
                    return GetUnionVoiceIdHome(unitId, "041");
                case GeServerAgent.Model.Entity.Define.VoiceType.ChatHelper:
                    return GetUnionVoiceIdHome(unitId, "042");
                case GeServerAgent.Model.Entity.Define.VoiceType.BrifingHelper:
                    return GetUnionVoiceIdHome(unitId, "043");
                case GeServerAgent.Model.Entity.Define.VoiceType.BeatBossHelper:
                    return GetUnionVoiceIdHome(unitId, "044");
                case GeServerAgent.Model.Entity.Define.VoiceType.AskHelpHelper:
                    return GetUnionVoiceIdHome(unitId, "045");
                case GeServerAgent.Model.Entity.Define.VoiceType.CelebHelper:
                    return GetUnionVoiceIdHome(unitId, "046");
                case GeServerAgent.Model.Entity.Define.VoiceType.TitleGreeting:
                    return GetUnionVoiceIdHome(unitId, "047");
                case GeServerAgent.Model.Entity.Define.VoiceType.LevelGreetingHelper:
                    return GetUnionVoiceIdHome(unitId, "048");
                case GeServerAgent.Model.Entity.Define.VoiceType.Dointhemission:
                    return GetUnionVoiceIdHome(unitId, "049");
                case GeServerAgent.Model.Entity.Define.VoiceType.Dependentparents:
                    return GetUnionVoiceIdHome(unitId, "050");
                case GeServerAgent.Model.Entity.Define.VoiceType.Riseup:
                    return GetUnionVoiceIdHome(unitId, "051");
                // Home numbering jumps from 051 to 067 here, so no voice type produces the home
                // ids 052 to 066.
                case GeServerAgent.Model.Entity.Define.VoiceType.Leafbackup:
                    return GetUnionVoiceIdHome(unitId, "067");
                // The battle group restarts at 001 under "_b_", so BattleStart with "u01" gives
                // "u01_b_001".
                case GeServerAgent.Model.Entity.Define.VoiceType.BattleStart:
                    return GetUnionVoiceIdBattle(unitId, "001");
                case GeServerAgent.Model.Entity.Define.VoiceType.magic:
                    return GetUnionVoiceIdBattle(unitId, "002");
                case GeServerAgent.Model.Entity.Define.VoiceType.MyBattle:
                    return GetUnionVoiceIdBattle(unitId, "003");
                case GeServerAgent.Model.Entity.Define.VoiceType.WaitingForBattle:
                    return GetUnionVoiceIdBattle(unitId, "004");
                case GeServerAgent.Model.Entity.Define.VoiceType.win:
                    return GetUnionVoiceIdBattle(unitId, "005");
                case GeServerAgent.Model.Entity.Define.VoiceType.lose:
                    return GetUnionVoiceIdBattle(unitId, "006");
                case GeServerAgent.Model.Entity.Define.VoiceType.Fatal:
                    return GetUnionVoiceIdBattle(unitId, "007");
                // Members with prefixed names such as Necromancers_* keep the same "_b_" tag and
                // just continue the battle numbering at 008. The name prefix does not change the
                // id format.
                case GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_WaitingForBattle:
                    return GetUnionVoiceIdBattle(unitId, "008");
                case GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Accessory01:
                    return GetUnionVoiceIdBattle(unitId, "009");
                case GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Helpful:
                    return GetUnionVoiceIdBattle(unitId, "010");
                case GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Rogue:
                    return GetUnionVoiceIdBattle(unitId, "011");
                case GeServerAgent.Model.Entity.Define.VoiceType.Myroom:
                    return GetUnionVoiceIdBattle(unitId, "012");
                case GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Cooking:
                    return GetUnionVoiceIdBattle(unitId, "013");
                case GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Greedy:
                    return GetUnionVoiceIdBattle(unitId, "014");
                case GeServerAgent.Model.Entity.Define.VoiceType.Feature:
                    return GetUnionVoiceIdBattle(unitId, "015");
                case GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Employee:
                    return GetUnionVoiceIdBattle(unitId, "016");
                case GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Homeless:
                    return GetUnionVoiceIdBattle(unitId, "017");
                case GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Dependents:
                    return GetUnionVoiceIdBattle(unitId, "018");
                case GeServerAgent.Model.Entity.Define.VoiceType.Rangers_Dependents:
                    return GetUnionVoiceIdBattle(unitId, "019");
                case GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Chat:
                    return GetUnionVoiceIdBattle(unitId, "020");
                case GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_BrifHelper:
                    return GetUnionVoiceIdBattle(unitId, "021");
                case GeServerAgent.Model.Entity.Define.VoiceType.Rangers_What:
                    return GetUnionVoiceIdBattle(unitId, "022");
                // A01 and A01_what are different members with different numbers, 023 and 027.
                case GeServerAgent.Model.Entity.Define.VoiceType.A01:
                    return GetUnionVoiceIdBattle(unitId, "023");
                case GeServerAgent.Model.Entity.Define.VoiceType.Rogue_What:
                    return GetUnionVoiceIdBattle(unitId, "024");
                case GeServerAgent.Model.Entity.Define.VoiceType.Rangers_Accessory00:
                    return GetUnionVoiceIdBattle(unitId, "025");
                case GeServerAgent.Model.Entity.Define.VoiceType.Necromaners_Celb:
                    return GetUnionVoiceIdBattle(unitId, "026");
                case GeServerAgent.Model.Entity.Define.VoiceType.A01_what:
                    return GetUnionVoiceIdBattle(unitId, "027");
                case GeServerAgent.Model.Entity.Define.VoiceType.Rogue_Myroom:
                    return GetUnionVoiceIdBattle(unitId, "028");
                case GeServerAgent.Model.Entity.Define.VoiceType.Rangers_Cooking:
                    return GetUnionVoiceIdBattle(unitId, "029");
                case GeServerAgent.Model.Entity.Define.VoiceType.Rogue_Cooking:
                    return GetUnionVoiceIdBattle(unitId, "030");
                // This is the last battle case; battle numbers run 001 to 031 with no gaps.
                case GeServerAgent.Model.Entity.Define.VoiceType.Rgoue_Gucchi:
                    return GetUnionVoiceIdBattle(unitId, "031");
                // Title is the only case with no number, so "u01" gives "u01_title".
                case GeServerAgent.Model.Entity.Define.VoiceType.Title:
                    return GetUnionVoiceIdTitle(unitId);
                // The Ex group under "_ex_" starts at 001. Its numbers have gaps: no case uses
                // 004, 008, 013 to 016, 030 to 032, 036 or 037 with this tag.
                case GeServerAgent.Model.Entity.Define.VoiceType.Touch_another_01:
                    return GetUnionVoiceIdEx(unitId, "001");
                case GeServerAgent.Model.Entity.Define.VoiceType.Touch_another_02:
                    return GetUnionVoiceIdEx(unitId, "002");
                case GeServerAgent.Model.Entity.Define.VoiceType.Touch_another_03:
                    return GetUnionVoiceIdEx(unitId, "003");
                // The three attack-check cases take 005 to 007, skipping 004.
                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlCheck_attack_01:
                    return GetUnionVoiceIdEx(unitId, "005");

                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlCheck_attack_02:
                    return GetUnionVoiceIdEx(unitId, "006");

                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlCheck_attack_03:
                    return GetUnionVoiceIdEx(unitId, "007");

                // Catchat takes 009, skipping 008.
                case GeServerAgent.Model.Entity.Define.VoiceType.Catchat:
                    return GetUnionVoiceIdEx(unitId, "009");

                // The three score cases run 010 to 012, straight after Catchat's 009.
                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlScore_01:
                    return GetUnionVoiceIdEx(unitId, "010");

                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlScore_02:
                    return GetUnionVoiceIdEx(unitId, "011");

                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlScore_03:
                    return GetUnionVoiceIdEx(unitId, "012");

                // Numbering jumps from 012 to 017 here.
                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlFight_01:
                    return GetUnionVoiceIdEx(unitId, "017");

                // The twelve cut-in cases run consecutively from 018 to 029, so cut-in n maps to
                // 017 plus n; for example, _cutin_05 gives "_ex_022".
                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlForceSkill_cutin_01:
                    return GetUnionVoiceIdEx(unitId, "018");

                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlForceSkill_cutin_02:
                    return GetUnionVoiceIdEx(unitId, "019");

                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlForceSkill_cutin_03:
                    return GetUnionVoiceIdEx(unitId, "020");

                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlForceSkill_cutin_04:
                    return GetUnionVoiceIdEx(unitId, "021");

                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlForceSkill_cutin_05:
                    return GetUnionVoiceIdEx(unitId, "022");

                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlForceSkill_cutin_06:
                    return GetUnionVoiceIdEx(unitId, "023");

                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlForceSkill_cutin_07:
                    return GetUnionVoiceIdEx(unitId, "024");

                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlForceSkill_cutin_08:
                    return GetUnionVoiceIdEx(unitId, "025");

                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlForceSkill_cutin_09:
                    return GetUnionVoiceIdEx(unitId, "026");

                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlForceSkill_cutin_10:
                    return GetUnionVoiceIdEx(unitId, "027");

                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlForceSkill_cutin_11:
                    return GetUnionVoiceIdEx(unitId, "028");

                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlForceSkill_cutin_12:
                    return GetUnionVoiceIdEx(unitId, "029");

                // These two cases switch to the "_exh_" tag with 031 and 032, so
                // OneGirlFight_R18_01 with "u01" gives "u01_exh_031", not "u01_ex_031".
                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlFight_R18_01:
                    return GetUnionVoiceIdExR18(unitId, "031");

                case GeServerAgent.Model.Entity.Define.VoiceType.OneGirlFight_R18_02:
                    return GetUnionVoiceIdExR18(unitId, "032");

                // Back under "_ex_", numbering continues at 033 after the two "_exh_" numbers. 030
                // is used by neither tag.
                case GeServerAgent.Model.Entity.Define.VoiceType.OnerGirlHowAreYou:
                    return GetUnionVoiceIdEx(unitId, "033");

                case GeServerAgent.Model.Entity.Define.VoiceType.OnerGirlBroken:
                    return GetUnionVoiceIdEx(unitId, "034");

                case GeServerAgent.Model.Entity.Define.VoiceType.OnerGirlKillU:
                    return GetUnionVoiceIdEx(unitId, "035");

                // Skips 036 and 037.
                case GeServerAgent.Model.Entity.Define.VoiceType.OnerGirlMorning:
                    return GetUnionVoiceIdEx(unitId, "038");

                case GeServerAgent.Model.Entity.Define.VoiceType.OnerGirlGoodNight:
                    return GetUnionVoiceIdEx(unitId, "039");

                // Resings and GiveUp use the "_a_" tag with 061 and 062, giving for example
                // "u01_a_061".
                case GeServerAgent.Model.Entity.Define.VoiceType.Resings:
                    return GetUnionVoiceIdGiveUp(unitId, "061");

                case GeServerAgent.Model.Entity.Define.VoiceType.GiveUp:
                    return GetUnionVoiceIdGiveUp(unitId, "062");

                // Any other value, including an undefined integer cast to VoiceType, returns an
                // empty string instead of throwing. An empty result therefore means this switch
                // has no mapping for the type.
                default:
                    return "";
            }
        }

        /// <summary>
        /// Joins the parts as given. A null unitId concatenates as empty, so Touch would give
        /// "_hm_003".
        /// </summary>
        private static string GetUnionVoiceIdHome(string unitId, string voiceNum)
        {
            return unitId + "_hm_" + voiceNum;
        }

        /// <summary>
        /// Battle tag "_b_", so ("u01", "007") gives "u01_b_007".
        /// </summary>
        private static string GetUnionVoiceIdBattle(string unitId, string voiceNum)
        {
            return unitId + "_b_" + voiceNum;
        }

        private static string GetUnionVoiceIdTimeSignal(string unitId, string voiceNum)
        {
            return unitId + "_t_" + voiceNum;
        }

        /// <summary>
        /// The only helper without a number; the Title case alone uses it.
        /// </summary>
        private static string GetUnionVoiceIdTitle(string unitId)
        {
            return unitId + "_title";
        }

        /// <summary>
        /// Used by every Touch_another_*, OneGirl* and OnerGirl* case except the two R18 fight
        /// cases, and by Catchat.
        /// </summary>
        private static string GetUnionVoiceIdEx(string unitId, string voiceNum)
        {
            return unitId + "_ex_" + voiceNum;
        }

        /// <summary>
        /// Tag "_exh_", used only by OneGirlFight_R18_01 and OneGirlFight_R18_02.
        /// </summary>
        private static string GetUnionVoiceIdExR18(string unitId, string voiceNum)
        {
            return unitId + "_exh_" + voiceNum;
        }

        /// <summary>
        /// Tag "_a_", used only by Resings and GiveUp.
        /// </summary>
        private static string GetUnionVoiceIdGiveUp(string unitId, string voiceNum)
        {
            return unitId + "_a_" + voiceNum;
        }

        /// <summary>
        /// 使用可能なボイスの一覧を取得
        /// </summary>
        public static List<GeServerAgent.Model.Entity.Define.VoiceType> GetUsableList()
        {
            // A new list is built on each call, so a caller can add or remove entries without
            // affecting later calls. It holds 35 types: 5 from the home group, 26 from the battle
            // group, 2 Ex types and the 2 "_a_" types. All of them are handled above, so none maps
            // to an empty id. Touch, Title and BattleStart are among the handled types left out.
            return new List<GeServerAgent.Model.Entity.Define.VoiceType>
            {
                GeServerAgent.Model.Entity.Define.VoiceType.Lock,
                GeServerAgent.Model.Entity.Define.VoiceType.Birthday,
                GeServerAgent.Model.Entity.Define.VoiceType.Soup,
                GeServerAgent.Model.Entity.Define.VoiceType.Dish,
                GeServerAgent.Model.Entity.Define.VoiceType.Rangers,
                GeServerAgent.Model.Entity.Define.VoiceType.magic,
                GeServerAgent.Model.Entity.Define.VoiceType.MyBattle,
                GeServerAgent.Model.Entity.Define.VoiceType.WaitingForBattle,
                GeServerAgent.Model.Entity.Define.VoiceType.win,
                GeServerAgent.Model.Entity.Define.VoiceType.lose,
                GeServerAgent.Model.Entity.Define.VoiceType.Fatal,
                GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_WaitingForBattle,
                GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Accessory01,
                GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Helpful,
                GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Rogue,
                GeServerAgent.Model.Entity.Define.VoiceType.Myroom,
                GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Cooking,
                GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Greedy,
                GeServerAgent.Model.Entity.Define.VoiceType.Feature,
                GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Employee,
                GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Homeless,
                GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Dependents,
                GeServerAgent.Model.Entity.Define.VoiceType.Rangers_Dependents,
                GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_Chat,
                GeServerAgent.Model.Entity.Define.VoiceType.Necromancers_BrifHelper,
                GeServerAgent.Model.Entity.Define.VoiceType.Rangers_What,
                GeServerAgent.Model.Entity.Define.VoiceType.A01,
                GeServerAgent.Model.Entity.Define.VoiceType.Rogue_What,
                GeServerAgent.Model.Entity.Define.VoiceType.Rangers_Accessory00,
                GeServerAgent.Model.Entity.Define.VoiceType.Necromaners_Celb,
                GeServerAgent.Model.Entity.Define.VoiceType.Rogue_Cooking,
                GeServerAgent.Model.Entity.Define.VoiceType.OneGirlFight_01,
                GeServerAgent.Model.Entity.Define.VoiceType.OneGirlForceSkill_cutin_01,
                GeServerAgent.Model.Entity.Define.VoiceType.Resings,
                GeServerAgent.Model.Entity.Define.VoiceType.GiveUp,
            };
        }
    }
}

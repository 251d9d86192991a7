using System.Linq;
using GeServerAgent.Core;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Config
{
    /// <summary>Unit settings from the master data.</summary>
    public static class UnitConfig
    {
        /// <summary>Whose a unit shown on a screen is.</summary>
        public enum UnitOwner
        {
            Own = 0,
            MySelf = Own,
            Friend = 1,
            Guest = 2,
            GUEST = Guest,
        }

        /// <summary>
        /// How far a status of a unit of this rarity may be raised: master status_raising_limit
        /// (status_type HitPoint/Attack/Defense/Activity, rarity, limit); 0 when not listed. The
        /// other names of a status (HP, HitPointPlus, Move, ActivityPlus...) read the same row.
        /// </summary>
        public static int GetLimitStatusRaising(StatusRaisingType statusType, Rarity rarity)
        {
            var status = Normalize(statusType);
            var row = MasterData.GetRows("status_raising_limit")
                .FirstOrDefault(r => r.GetEnum<StatusRaisingType>("status_type") == status && r.GetEnum<Rarity>("rarity") == rarity);
            return row?.GetInt("limit") ?? 0;
        }

        static StatusRaisingType Normalize(StatusRaisingType statusType)
        {
            switch (statusType)
            {
                case StatusRaisingType.HP:
                case StatusRaisingType.HitPointPlus:
                    return StatusRaisingType.HitPoint;
                case StatusRaisingType.AttackPlus:
                    return StatusRaisingType.Attack;
                case StatusRaisingType.DefensePlus:
                    return StatusRaisingType.Defense;
                case StatusRaisingType.Move:
                case StatusRaisingType.ActivityPlus:
                    return StatusRaisingType.Activity;
                default:
                    return statusType;
            }
        }
    }
}

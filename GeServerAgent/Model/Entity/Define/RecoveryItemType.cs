/*
 * ST and RP are other names for Stamina (0) and RaidPoint (1).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum RecoveryItemType
    {
        Stamina = 0,
        ST = 0,
        RaidPoint = 1,
        RP = 1,
    }
}

/*
 * Outcomes of entering a serial code, from Input (0) to UsedSerialCode (3).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum SerialCodeResultStatus
    {
        Input = 0,
        Empty = 1,
        TimeOut = 2,
        UsedSerialCode = 3,
    }
}
